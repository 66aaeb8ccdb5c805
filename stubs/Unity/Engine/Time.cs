// Stands in for UnityEngine.Time: a real clock (since start or Host.Reset), scaled by timeScale, read once a frame.
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		static Stopwatch s_clock = Stopwatch.StartNew();
		static double s_lastReal;
		static float s_time, s_deltaTime, s_unscaledDeltaTime, s_levelLoadTime;
		static int s_frameCount;

		public static float timeScale = 1f;
		public static float fixedDeltaTime = 0.02f;
		/// <summary>
		/// This is fixed at Unity's default here, while Unity lets Time.maximumDeltaTime be set.
		/// </summary>
		const float maximumDeltaTime = 0.3333333f;

		public static float time { get { return s_time; } }
		public static float deltaTime { get { return s_deltaTime; } }
		public static float unscaledDeltaTime { get { return s_unscaledDeltaTime; } }
		public static float realtimeSinceStartup { get { return (float)s_clock.Elapsed.TotalSeconds; } }
		public static float timeSinceLevelLoad { get { return s_time - s_levelLoadTime; } }
		public static int frameCount { get { return s_frameCount; } }

		internal static void BeginFrame()
		{
			double now = s_clock.Elapsed.TotalSeconds;
			s_unscaledDeltaTime = (float)(now - s_lastReal);
			s_lastReal = now;
			s_deltaTime = System.Math.Min(s_unscaledDeltaTime, maximumDeltaTime) * timeScale;
			s_time += s_deltaTime;
			s_frameCount++;
		}

		internal static void LevelLoaded() { s_levelLoadTime = s_time; }

		internal static void Reset()
		{
			s_clock = Stopwatch.StartNew();
			s_lastReal = 0;
			s_time = s_deltaTime = s_unscaledDeltaTime = s_levelLoadTime = 0f;
			s_frameCount = 0;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
		}
	}
}
