// Stands in for UnityEngine.Screen, Resolution and SleepTimeout: a fixed phone-sized screen that SetResolution changes.
namespace UnityEngine
{
	public sealed class Screen
	{
		static int s_width = 1920, s_height = 1080;

		static Screen() { StandIn.Host.Resetting += () => { SetResolution(1920, 1080, true); sleepTimeout = SleepTimeout.SystemSetting; }; }

		public static int width { get { return s_width; } }

		public static int height { get { return s_height; } }

		/// <summary>
		/// Fixed here; Unity reports the display's own dots per inch.
		/// </summary>
		public static float dpi { get { return 440f; } }

		public static bool fullScreen { get; set; } = true;

		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		public static Resolution[] resolutions
		{
			get
			{
				return new[] {
					new Resolution { width = 1280, height = 720 },
					new Resolution { width = 1920, height = 1080 },
					new Resolution { width = 2560, height = 1440 } };
			}
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			s_width = width; s_height = height; fullScreen = fullscreen;
		}
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}
}
