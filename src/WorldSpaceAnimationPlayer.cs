using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays a set of world-space animations together and tells when the last one has finished.
/// Skip stops them without telling.
/// </summary>
public class WorldSpaceAnimationPlayer : MonoBehaviour
{
	public event Action animationsWasPlayedEvent;

	[SerializeField]
	private List<WorldSpaceAnimation> animations = new List<WorldSpaceAnimation>();

	private int playing;

	public void Play()
	{
		playing = animations.Count;
		foreach (WorldSpaceAnimation animation in animations)
			animation.Play(OnAnimationDone);
		if (playing == 0 && animationsWasPlayedEvent != null)
			animationsWasPlayedEvent();
	}

	public void Skip()
	{
		playing = 0;
		foreach (WorldSpaceAnimation animation in animations)
			animation.Stop();
	}

	private void OnAnimationDone()
	{
		if (--playing == 0 && animationsWasPlayedEvent != null)
			animationsWasPlayedEvent();
	}
}
