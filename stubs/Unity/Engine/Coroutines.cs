// Stands in for UnityEngine's yield instructions: YieldInstruction, Coroutine, WaitForSeconds, WaitForEndOfFrame, CustomYieldInstruction, AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_owner;
		internal IEnumerator m_routine;
		internal string m_methodName;
		internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal object m_wait;
		internal float m_resumeTime;
		internal int m_resumeFrame;
		internal bool m_done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	/// <summary>
	/// Lacks Unity's completed event and priority; isDone and progress change only through the
	/// internal fields.
	/// </summary>
	public class AsyncOperation : YieldInstruction
	{
		internal float m_progress;
		internal bool m_isDone;
		bool m_allow = true;
		internal Action m_activate;

		public bool isDone { get { return m_isDone; } }
		public float progress { get { return m_progress; } }
		public bool allowSceneActivation { get { return m_allow; } set { m_allow = value; } }
	}
}
