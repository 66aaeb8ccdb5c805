using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// UI colours set in the scene: the background and gradient colour of each beast chapter,
/// indexed by chapter number.
/// </summary>
public class UISetingsHolder : MonoBehaviour
{
	public static UISetingsHolder Instance;

	public List<Color> backgroundColors = new List<Color>();

	public List<Color> backgroundGradientColors = new List<Color>();

	private void Awake()
	{
		Instance = this;
	}
}
