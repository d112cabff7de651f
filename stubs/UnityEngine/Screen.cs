// Engine stand-in: Screen, a 1280x720 window by default; SetResolution changes what it reports.
namespace UnityEngine
{
	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
		public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
	}

	public static class Screen
	{
		static Screen() => Engine.resetHooks += Reset;

		static readonly int[,] modes = { { 640, 480 }, { 800, 600 }, { 1024, 768 }, { 1280, 720 }, { 1280, 800 }, { 1366, 768 }, { 1600, 900 }, { 1920, 1080 } };

		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;
		public static float dpi => 96f;
		public static bool fullScreen { get; set; }
		public static bool lockCursor { get; set; }

		public static Resolution[] resolutions
		{
			get
			{
				var r = new Resolution[modes.GetLength(0)];
				for (int i = 0; i < r.Length; i++) r[i] = new Resolution { width = modes[i, 0], height = modes[i, 1], refreshRate = 60 };
				return r;
			}
		}

		public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen, 0);

		/// <summary>
		/// The refresh rate is ignored and the new size takes effect at once, while Unity applies a
		/// resolution switch when the current frame ends.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
		{
			Screen.width = width; Screen.height = height; fullScreen = fullscreen;
		}

		static void Reset() { width = 1280; height = 720; fullScreen = false; lockCursor = false; }
	}
}
