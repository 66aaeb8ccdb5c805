using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A timed move of a target in world space: after startTime it carries the target from where it
/// stands to the destination over animationLength seconds and, at the trigger time, sets the
/// animator trigger (a walk or jump clip timed with the move).
/// </summary>
public class WorldSpaceAnimation : MonoBehaviour
{
	public float animationLength = 1f;

	public float startTime;

	[SerializeField]
	private Transform destination;

	[SerializeField]
	private string animatorTrigger;

	[SerializeField]
	private float triggerTime;

	private Transform target;

	private Animator animator;

	public bool IsPlaying { get; private set; }

	public void Initialize(Transform target, Animator animator)
	{
		this.target = target;
		this.animator = animator;
	}

	public void Reset()
	{
		Stop();
	}

	/// <summary>
	/// Stretches the trigger time with the animation, in place.
	/// </summary>
	public void UpdateTimeForAnimationTriggering(float multiplier)
	{
		triggerTime *= multiplier;
	}

	public void Play(Action onDone)
	{
		Stop();
		IsPlaying = true;
		StartCoroutine(Run(onDone));
	}

	public void Stop()
	{
		StopAllCoroutines();
		IsPlaying = false;
	}

	private IEnumerator Run(Action onDone)
	{
		if (startTime > 0)
			yield return new WaitForSeconds(startTime);
		Transform moved = target != null ? target : transform;
		Vector3 from = moved.position;
		bool triggered = string.IsNullOrEmpty(animatorTrigger) || animator == null;
		float time = 0f;
		while (time < animationLength)
		{
			if (destination != null)
				moved.position = Vector3.Lerp(from, destination.position, time / animationLength);
			if (!triggered && time >= triggerTime)
			{
				animator.SetTrigger(animatorTrigger);
				triggered = true;
			}
			yield return null;
			time += Time.deltaTime;
		}
		if (destination != null)
			moved.position = destination.position;
		IsPlaying = false;
		if (onDone != null)
			onDone();
	}
}
