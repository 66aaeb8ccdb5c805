// Stands in for UnityEngine.Component, Behaviour and MonoBehaviour (coroutines, Invoke).
using System;
using System.Collections;
using StandIn;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_gameObject;
		internal bool m_awoken, m_started, m_onEnableCalled;
		internal Host.FrameMessages m_messages;

		public Component() { m_gameObject = GameObject.s_constructing; }

		public GameObject gameObject { get { return m_gameObject; } }

		public Transform transform { get { return m_gameObject?.m_transform; } }

		public override string name { get { return m_gameObject != null ? m_gameObject.name : base.name; } set { if (m_gameObject != null) m_gameObject.name = value; else base.name = value; } }

		public bool CompareTag(string tag) { return m_gameObject.CompareTag(tag); }

		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }
	}

	public class Behaviour : Component
	{
		bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value) return;
				m_enabled = value;
				Host.EnabledChanged(this);
			}
		}

		public bool isActiveAndEnabled { get { return m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) { return Host.StartCoroutine(this, routine, null); }

		/// <summary>
		/// Only the no-argument form exists; Unity also has StartCoroutine(string, object).
		/// </summary>
		public Coroutine StartCoroutine(string methodName)
		{
			IEnumerator routine = Host.CallByName(this, methodName) as IEnumerator;
			if (routine == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			return Host.StartCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(IEnumerator routine) { Host.StopCoroutines(this, c => c.m_routine == routine); }

		public void StopCoroutine(Coroutine routine) { Host.StopCoroutines(this, c => c == routine); }

		public void StopCoroutine(string methodName) { Host.StopCoroutines(this, c => c.m_methodName == methodName); }

		public void StopAllCoroutines() { Host.StopCoroutines(this, c => true); }

		public void Invoke(string methodName, float time) { Host.AddInvoke(this, methodName, time); }

		/// <summary>
		/// Cancels one method name only; Unity also offers a parameterless CancelInvoke that
		/// cancels every pending invoke.
		/// </summary>
		public void CancelInvoke(string methodName) { Host.CancelInvoke(this, methodName); }
	}
}
