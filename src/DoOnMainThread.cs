using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Runs actions queued from other threads, all of them in each Update. The Queue itself has no
/// locking.
/// </summary>
public class DoOnMainThread : MonoBehaviour
{
	public static readonly Queue<Action> ExecuteOnMainThread = new Queue<Action>();
    public void Update()
    {
		while (ExecuteOnMainThread.Count > 0)
		{
			ExecuteOnMainThread.Dequeue().Invoke();
		}
    }
}
