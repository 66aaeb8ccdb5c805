using UnityEngine;
using System.Collections;
using System.Collections.Concurrent;
using System;

/// <summary>
/// Runs actions queued from other threads, all of them in each Update.
/// </summary>
public class DoOnMainThread : MonoBehaviour
{
	public static readonly ConcurrentQueue<Action> ExecuteOnMainThread = new ConcurrentQueue<Action>();
    public void Update()
    {
		Action action;
		while (ExecuteOnMainThread.TryDequeue(out action))
			action.Invoke();
    }
}
