// Stand-in for UnityEngine.Events (UnityEvent and UnityAction): listeners added in code, invoked for real.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
		/// <summary>
		/// Only code-added listeners exist here; Unity's RemoveAllListeners would leave persistent
		/// editor listeners in place.
		/// </summary>
		internal readonly List<Delegate> m_Calls = new List<Delegate>();

		public void RemoveAllListeners()
		{
			m_Calls.Clear();
		}
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call)
		{
			m_Calls.Add(call);
		}

		public void Invoke()
		{
			foreach (UnityAction call in m_Calls.ToArray())
				call();
		}
	}

	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call)
		{
			m_Calls.Add(call);
		}

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in m_Calls.ToArray())
				call(arg0);
		}
	}
}
