// Stands in for UnityEngine.Animator, AnimatorStateInfo and StateMachineBehaviour: parameters are held; with no controller asset, a trigger or a bool turned on enters the state of that name, which lasts one second (its clip's time).
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal int m_hash;

		public int shortNameHash { get { return m_hash; } }
	}

	public class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }

		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	public sealed class Animator : Behaviour, StandIn.ITicking
	{
		const float StateLength = 1f;

		readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
		readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();
		readonly Dictionary<int, bool> m_bools = new Dictionary<int, bool>();
		readonly List<int> m_triggers = new List<int>(), m_boolsTurnedOn = new List<int>();
		// The behaviours a controller asset would attach to its states; whoever builds the object adds them (Host.AddStateBehaviour).
		internal readonly List<StateMachineBehaviour> m_behaviours = new List<StateMachineBehaviour>();
		// As in Unity, each animator runs copies of its own, made at its first state.
		[System.NonSerialized] StateMachineBehaviour[] m_running;
		int m_state;
		bool m_heldByBool;
		float m_enterTime;

		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in Encoding.UTF8.GetBytes(name))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
			}
			return (int)~crc;
		}

		public void SetTrigger(string name) { int h = StringToHash(name); if (!m_triggers.Contains(h)) m_triggers.Add(h); StandIn.Ticker.Add(this); }

		public void ResetTrigger(string name) { m_triggers.Remove(StringToHash(name)); }

		public void SetBool(string name, bool value)
		{
			int h = StringToHash(name);
			if (value && !GetBool(name)) m_boolsTurnedOn.Add(h);
			m_bools[h] = value;
			StandIn.Ticker.Add(this);
		}

		public bool GetBool(string name) { bool v; return m_bools.TryGetValue(StringToHash(name), out v) && v; }

		public void SetFloat(string name, float value) { m_floats[StringToHash(name)] = value; }

		public float GetFloat(string name) { float v; return m_floats.TryGetValue(StringToHash(name), out v) ? v : 0f; }

		public void SetInteger(string name, int value) { m_ints[StringToHash(name)] = value; }

		static AnimatorStateInfo Info(int hash) { return new AnimatorStateInfo { m_hash = hash }; }

		void Enter(int hash, bool heldByBool)
		{
			if (m_running == null) m_running = m_behaviours.Select(b => Instantiate(b)).ToArray();
			if (m_state != 0)
				foreach (StateMachineBehaviour b in m_running) b.OnStateExit(this, Info(m_state), 0);
			m_state = hash;
			m_heldByBool = heldByBool;
			m_enterTime = Time.time;
			if (hash != 0)
				foreach (StateMachineBehaviour b in m_running) b.OnStateEnter(this, Info(hash), 0);
		}

		// Once a frame: a trigger (consumed) or a bool just turned on leads to its state; a state ends after one
		// length, one entered by a bool sooner when the bool goes off; then the entry state (hash 0) is current again.
		void StandIn.ITicking.Tick()
		{
			if (m_triggers.Count > 0) { int h = m_triggers[0]; m_triggers.RemoveAt(0); Enter(h, false); return; }
			if (m_boolsTurnedOn.Count > 0) { int h = m_boolsTurnedOn[0]; m_boolsTurnedOn.RemoveAt(0); if (m_bools[h]) Enter(h, true); return; }
			if (m_state == 0) return;
			bool held;
			if ((m_heldByBool && !(m_bools.TryGetValue(m_state, out held) && held)) || Time.time - m_enterTime >= StateLength) Enter(0, false);
		}
	}
}

namespace StandIn
{
	public static partial class Host
	{
		/// <summary>Attaches a behaviour to the states of the animator's controller, as its controller asset holds it.</summary>
		public static void AddStateBehaviour(UnityEngine.Animator animator, UnityEngine.StateMachineBehaviour behaviour) { animator.m_behaviours.Add(behaviour); }
	}
}
