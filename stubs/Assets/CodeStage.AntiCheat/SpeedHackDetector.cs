// Stands in for the Anti-Cheat Toolkit package (CodeStage.AntiCheat): its SpeedHackDetector. Each
// interval of real time it compares the game time that passed (Time.time) with the real time
// (Time.realtimeSinceStartup) scaled by Time.timeScale, and reports once through the callback when the
// game time ran ahead by more than the threshold; detection then stops.
using System;
using UnityEngine;

namespace CodeStage.AntiCheat.Detectors
{
	public class SpeedHackDetector : MonoBehaviour
	{
		public static SpeedHackDetector Instance { get; private set; }

		/// Seconds of real time per check.
		public float interval = 1f;
		/// Allowed excess of game time over scaled real time, as a fraction of the interval.
		public float threshold = 0.1f;

		Action detected;
		bool running;
		int lastFrame;
		float lastReal, startGame, realElapsed, expected;

		public static void StartDetection(Action callback)
		{
			if (Instance == null)
			{
				var go = new GameObject("Anti-Cheat Toolkit Detectors");
				DontDestroyOnLoad(go);
				Instance = go.AddComponent<SpeedHackDetector>();
			}
			Instance.detected = callback;
			Instance.Begin();
		}

		public static void StopDetection()
		{
			if (Instance != null) Instance.running = false;
		}

		void Begin()
		{
			running = true;
			lastFrame = Time.frameCount;
			lastReal = Time.realtimeSinceStartup;
			startGame = Time.time;
			realElapsed = expected = 0;
		}

		void Update()
		{
			if (!running || Time.frameCount == lastFrame) return;
			lastFrame = Time.frameCount;
			float real = Time.realtimeSinceStartup - lastReal;
			lastReal = Time.realtimeSinceStartup;
			realElapsed += real;
			expected += real * Time.timeScale;
			if (realElapsed < interval) return;
			float ahead = Time.time - startGame - expected;
			bool hack = ahead > threshold * realElapsed;
			startGame = Time.time;
			realElapsed = expected = 0;
			if (!hack) return;
			running = false;
			detected?.Invoke();
		}

		void OnDestroy()
		{
			if (ReferenceEquals(Instance, this)) Instance = null;
		}
	}
}
