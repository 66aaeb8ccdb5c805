// Stand-in machinery: once a frame it advances the engine components that change over time (Animator, NavMeshAgent), from a hidden object kept across scene loads.
using System.Collections.Generic;
using UnityEngine;

namespace StandIn
{
	internal interface ITicking
	{
		void Tick();
	}

	internal sealed class Ticker : MonoBehaviour
	{
		static Ticker s_driver;
		static readonly List<Component> s_components = new List<Component>();

		internal static void Add(Component component)
		{
			if (!s_components.Contains(component)) s_components.Add(component);
			if (s_driver != null) return;
			GameObject go = new GameObject("StandIn.Ticker");
			DontDestroyOnLoad(go);
			s_driver = go.AddComponent<Ticker>();
		}

		void Update()
		{
			s_components.RemoveAll(c => c == null);
			foreach (Component c in s_components.ToArray())
				if (c != null && ((Behaviour)c).isActiveAndEnabled) ((ITicking)c).Tick();
		}
	}
}
