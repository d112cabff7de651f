// Engine stand-in: Time, driven by the deterministic loop in Engine. Inside FixedUpdate, time and
// deltaTime are the fixed step's, as in Unity.
namespace UnityEngine
{
	public static class Time
	{
		internal static float frameTime, fixedTimeNow, realTime, unscaledDelta, smoothDelta;
		internal static bool inFixedStep;
		static float scaledDelta;

		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
		public static int frameCount { get; internal set; }

		public static float time => inFixedStep ? fixedTimeNow : frameTime;
		public static float deltaTime { get => inFixedStep ? fixedDeltaTime : scaledDelta; internal set => scaledDelta = value; }
		public static float smoothDeltaTime => smoothDelta;
		public static float unscaledTime => realTime;
		public static float realtimeSinceStartup => realTime;

		internal static void Reset()
		{
			frameTime = fixedTimeNow = realTime = unscaledDelta = smoothDelta = scaledDelta = 0;
			inFixedStep = false;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
			frameCount = 0;
		}
	}
}
