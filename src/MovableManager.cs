using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows floating texts ("+100", "Stunned"): each rises and fades over its life time, a new one
/// pushes the ones still showing up by its height. Labels are pooled and reused.
/// </summary>
public class MovableManager : MonoBehaviour
{
	[SerializeField]
	private MovableText movableTextPrefab;

	[SerializeField]
	private float lifeTime = 1.5f;

	[SerializeField]
	private float riseSpeed = 60f;

	private readonly List<MovableText> texts = new List<MovableText>();

	public void ShowNewMovableText(string text, Color color)
	{
		MovableText item = texts.Find(t => !t.gameObject.activeSelf);
		if (item == null)
		{
			item = Instantiate(movableTextPrefab, transform, false);
			texts.Add(item);
		}
		item.gameObject.SetActive(true);
		item.Reset();
		item.InitText(text, color);
		foreach (MovableText other in texts)
		{
			if (other != item && other.gameObject.activeSelf)
				other.Offset += item.Height;
		}
		item.CachedTransform.localPosition = Vector3.zero;
	}

	private void Update()
	{
		foreach (MovableText item in texts)
		{
			if (!item.gameObject.activeSelf)
				continue;
			if (item.LifeTime > lifeTime)
			{
				item.gameObject.SetActive(false);
				continue;
			}
			item.Alpha = 1f - item.LifeTime / lifeTime;
			item.CachedTransform.localPosition = new Vector3(0f, item.Offset + item.LifeTime * riseSpeed, 0f);
		}
	}
}
