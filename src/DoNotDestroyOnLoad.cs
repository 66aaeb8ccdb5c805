/*
 * A component whose Awake has an empty body, so it adds no runtime behaviour.
 */
using UnityEngine;

public class DoNotDestroyOnLoad : MonoBehaviour
{
	void Awake ()
	{
    }
}
