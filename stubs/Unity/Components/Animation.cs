// Stands in for UnityEngine's legacy Animation (AnimationClip, AnimationState) and AnimationCurve: a blank clip plays for its length on the game clock.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length { get; set; } = 1f;
	}

	public sealed class AnimationState
	{
		internal AnimationClip m_clip;

		public float speed { get; set; } = 1f;
	}

	public sealed class Animation : Behaviour
	{
		AnimationClip m_clip;
		readonly Dictionary<string, AnimationState> m_states = new Dictionary<string, AnimationState>();
		AnimationState m_playing;
		float m_startTime;

		public AnimationClip clip
		{
			get { return m_clip ?? (m_clip = new AnimationClip { name = "clip" }); }
			set { m_clip = value; }
		}

		public AnimationState this[string name]
		{
			get
			{
				AnimationState s;
				if (!m_states.TryGetValue(name, out s) && name == clip.name)
					m_states[name] = s = new AnimationState { m_clip = clip };
				return s;
			}
		}

		public bool Play()
		{
			m_playing = this[clip.name];
			m_startTime = Time.time;
			return true;
		}

		public void Stop() { m_playing = null; }

		public bool isPlaying
		{
			get
			{
				if (m_playing == null) return false;
				if (m_playing.speed > 0f && (Time.time - m_startTime) * m_playing.speed >= m_playing.m_clip.length) m_playing = null;
				return m_playing != null;
			}
		}
	}

	// With no asset behind it a curve has no keys, so it evaluates to 0 everywhere.
	public sealed class AnimationCurve
	{
		public float Evaluate(float time) { return 0f; }
	}
}
