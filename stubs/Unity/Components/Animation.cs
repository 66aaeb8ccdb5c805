// Stands in for UnityEngine's legacy Animation (AnimationClip, AnimationState) and AnimationCurve/Keyframe: a blank clip plays for its length on the game clock.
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

	public struct Keyframe
	{
		public float time { get; set; }
		public float value { get; set; }
		public float inTangent { get; set; }
		public float outTangent { get; set; }

		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
		}
	}

	public sealed class AnimationCurve
	{
		Keyframe[] m_keys;

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public Keyframe[] keys
		{
			get { return (Keyframe[])m_keys.Clone(); }
			set { m_keys = (Keyframe[])(value ?? new Keyframe[0]).Clone(); System.Array.Sort(m_keys, (a, b) => a.time.CompareTo(b.time)); }
		}

		// Hermite interpolation between neighbouring keys, clamped outside them; infinite tangents step.
		public float Evaluate(float time)
		{
			if (m_keys.Length == 0) return 0f;
			if (time <= m_keys[0].time) return m_keys[0].value;
			for (int i = 1; i < m_keys.Length; i++)
			{
				Keyframe a = m_keys[i - 1], b = m_keys[i];
				if (time > b.time) continue;
				float dt = b.time - a.time;
				if (dt <= 0f) return b.value;
				if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
				float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
				return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * a.outTangent * dt
					+ (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * b.inTangent * dt;
			}
			return m_keys[m_keys.Length - 1].value;
		}
	}
}
