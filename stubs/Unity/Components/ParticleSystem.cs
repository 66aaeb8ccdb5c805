// Stands in for UnityEngine.ParticleSystem (legacy start* properties, emission module, Particle): it plays and stops on the game clock and keeps the particles a script sets; it emits none itself.
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		bool m_playing, m_emissionEnabled = true;
		float m_startTime;
		Particle[] m_particles = new Particle[0];

		public Color startColor { get; set; } = Color.white;
		public float startDelay { get; set; }
		public float startLifetime { get; set; } = 5f;
		public float startRotation { get; set; }
		public float startSize { get; set; } = 1f;
		public float startSpeed { get; set; } = 5f;
		public bool loop { get; set; } = true;
		/// <summary>
		/// Fixed at 5 s, Unity's default; in Unity it is the duration set on the system's main
		/// module.
		/// </summary>
		public float duration { get { return 5f; } }

		public EmissionModule emission { get { return new EmissionModule(this); } }

		// A system that does not loop is playing until its last particle could have died.
		public bool isPlaying
		{
			get
			{
				if (m_playing && !loop && Time.time - m_startTime >= startDelay + duration + startLifetime) m_playing = false;
				return m_playing;
			}
		}

		public float time
		{
			get
			{
				if (!m_playing) return 0f;
				float t = Mathf.Max(0f, Time.time - m_startTime - startDelay);
				return loop ? t % duration : Mathf.Min(t, duration);
			}
		}

		public int particleCount { get { return m_particles.Length; } }

		public void Play() { Play(true); }

		public void Play(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
				if (!ps.isPlaying) { ps.m_playing = true; ps.m_startTime = Time.time; }
		}

		public void Stop() { Stop(true); }

		public void Stop(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren)) ps.m_playing = false;
		}

		public void Clear() { Clear(true); }

		public void Clear(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren)) ps.m_particles = new Particle[0];
		}

		ParticleSystem[] Systems(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }; }

		public int GetParticles(Particle[] particles)
		{
			int n = Mathf.Min(particles.Length, m_particles.Length);
			System.Array.Copy(m_particles, particles, n);
			return n;
		}

		public void SetParticles(Particle[] particles, int size)
		{
			m_particles = new Particle[Mathf.Min(size, particles.Length)];
			System.Array.Copy(particles, m_particles, m_particles.Length);
		}

		public struct EmissionModule
		{
			readonly ParticleSystem m_system;

			internal EmissionModule(ParticleSystem system) { m_system = system; }

			/// <summary>
			/// Turning emission off changes nothing here, since nothing is emitted; in Unity it
			/// stops new particles being born while the system plays.
			/// </summary>
			public bool enabled { get { return m_system.m_emissionEnabled; } set { m_system.m_emissionEnabled = value; } }
		}

		public struct Particle
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public float lifetime { get; set; }
			public float startLifetime { get; set; }
		}
	}
}
