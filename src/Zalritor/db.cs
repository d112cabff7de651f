using System.Diagnostics;
using Vector3 = UnityEngine.Vector3;

namespace Zalritor {
	/// <summary>Debug helpers: scene drawing (no-ops here: nothing is drawn) and a bench timer that logs elapsed time.</summary>
	public static class db {
		private static readonly Stopwatch bench = new Stopwatch();

		public static void line(Vector3 from, Vector3 to, float duration, string label) { }

		public static void lineFollow(int id, Vector3 from, Vector3 to, float duration, string label) { }

		public static void cube(Vector3 pos, float size) { }

		public static void benchStart() {
			bench.Restart();
		}

		/// <summary>Logs the time since benchStart in milliseconds.</summary>
		public static void benchStop(string label) {
			bench.Stop();
			UnityEngine.Debug.Log(label + ": " + bench.Elapsed.TotalMilliseconds.ToString("0.###") + " ms");
		}
	}
}
