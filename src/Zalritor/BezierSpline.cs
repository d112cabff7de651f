using UnityEngine;

namespace Zalritor {
	/// <summary>
	/// Road spline of a terrain tile. Declared with the members its callers use; the behaviour comes later.
	/// </summary>
	public class BezierSpline : MonoBehaviour {
		public Vector3[] keyPoints { get; set; }
		public bool Loop { get; set; }

		public void init(int pointCount, int steps, BezierControlPointMode mode) { }
		public void SetControlPoint(int index, Vector3 point) { }
		public Vector3 GetPoint(float t) { return Vector3.zero; }
		public Vector3 GetVelocity(float t) { return Vector3.zero; }
		public Vector3 GetDirection(float t) { return Vector3.zero; }
		public float GetAtan(float t) { return 0f; }
	}
}
