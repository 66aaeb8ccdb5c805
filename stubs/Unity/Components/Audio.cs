// Stands in for UnityEngine.AudioClip, AudioListener and AudioSource: nothing is heard; a source plays its clip for the clip's length on the game clock.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public float length { get; internal set; } = 1f;
	}

	public sealed class AudioListener : Behaviour { }

	public sealed class AudioSource : Behaviour
	{
		bool m_playing;
		float m_startTime;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;

		public bool isPlaying
		{
			get
			{
				if (m_playing && !loop && (clip == null || Time.time - m_startTime >= clip.length)) m_playing = false;
				return m_playing;
			}
		}

		public void Play()
		{
			m_playing = clip != null;
			m_startTime = Time.time;
		}

		public void Stop() { m_playing = false; }

		public void PlayOneShot(AudioClip clip, float volumeScale) { }
	}
}
