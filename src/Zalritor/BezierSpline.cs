using UnityEngine;
using MapMagic;

namespace Zalritor {
	/// <summary>
	/// Road spline of a terrain tile: cubic Bézier curves joined at anchors, keys in the tile's local space
	/// (anchor, control, control, anchor, ...: 3n+1 points); points and directions are given in world space.
	/// </summary>
	public class BezierSpline : MonoBehaviour {
		Vector3[] points = new Vector3[0];
		BezierControlPointMode[] modes = new BezierControlPointMode[0];
		bool loop;
		[HideInInspector] public int steps = 16;

		const float atanStep = 0.01f;

		public void init(int pointCount, int steps, BezierControlPointMode mode) {
			this.steps = steps;
			points = new Vector3[Mathf.Max(pointCount, 4)];
			modes = new BezierControlPointMode[(points.Length - 1) / 3 + 1];
			for (int i = 0; i < modes.Length; i++)
				modes[i] = mode;
		}

		public Vector3[] keyPoints {
			get { return (Vector3[])points.Clone(); }
			set {
				BezierControlPointMode mode = modes.Length > 0 ? modes[0] : BezierControlPointMode.Free;
				points = (Vector3[])value.Clone();
				if (modes.Length != (points.Length - 1) / 3 + 1) {
					modes = new BezierControlPointMode[(points.Length - 1) / 3 + 1];
					for (int i = 0; i < modes.Length; i++)
						modes[i] = mode;
				}
			}
		}

		public bool Loop {
			get { return loop; }
			set {
				loop = value;
				if (loop && points.Length >= 4) {
					modes[modes.Length - 1] = modes[0];
					SetControlPoint(0, points[0]);
				}
			}
		}

		public int CurveCount {
			get { return (points.Length - 1) / 3; }
		}

		/// <summary>
		/// Moves a key point; an anchor takes its two controls along, and the mode of the nearest anchor is kept.
		/// </summary>
		public void SetControlPoint(int index, Vector3 point) {
			int last = points.Length - 1;
			if (index % 3 == 0) {
				Vector3 delta = point - points[index];
				if (loop && (index == 0 || index == last)) {
					points[1] += delta;
					points[last - 1] += delta;
					points[0] = point;
					points[last] = point;
				} else {
					if (index > 0)
						points[index - 1] += delta;
					if (index < last)
						points[index + 1] += delta;
					points[index] = point;
				}
			} else {
				points[index] = point;
			}
			enforceMode(index);
		}

		void enforceMode(int index) {
			int modeIndex = (index + 1) / 3;
			BezierControlPointMode mode = modes[modeIndex];
			int last = points.Length - 1;
			if (mode == BezierControlPointMode.Free || (!loop && (modeIndex == 0 || modeIndex == modes.Length - 1)))
				return;

			int anchor = modeIndex * 3;
			int fixedIndex, enforcedIndex;
			if (index <= anchor) {
				fixedIndex = anchor - 1;
				if (fixedIndex < 0) fixedIndex = last - 1;
				enforcedIndex = anchor + 1;
				if (enforcedIndex > last) enforcedIndex = 1;
			} else {
				fixedIndex = anchor + 1;
				if (fixedIndex > last) fixedIndex = 1;
				enforcedIndex = anchor - 1;
				if (enforcedIndex < 0) enforcedIndex = last - 1;
			}
			if (anchor == last && loop) anchor = 0;

			Vector3 middle = points[anchor];
			Vector3 tangent = middle - points[fixedIndex];
			if (mode == BezierControlPointMode.Aligned)
				tangent = tangent.normalized * Vector3.Distance(middle, points[enforcedIndex]);
			points[enforcedIndex] = middle + tangent;
		}

		// the curve t falls on and the t within it
		int curveAt(ref float t) {
			int count = CurveCount;
			if (t >= 1f) {
				t = 1f;
				return (count - 1) * 3;
			}
			t = Mathf.Clamp01(t) * count;
			int i = (int)t;
			t -= i;
			return i * 3;
		}

		public Vector3 GetPoint(float t) {
			int i = curveAt(ref t);
			return transform.TransformPoint(Bezier.GetPoint(points[i], points[i + 1], points[i + 2], points[i + 3], t));
		}

		public Vector3 GetVelocity(float t) {
			int i = curveAt(ref t);
			return transform.TransformPoint(Bezier.GetFirstDerivative(points[i], points[i + 1], points[i + 2], points[i + 3], t)) - transform.position;
		}

		public Vector3 GetDirection(float t) {
			return GetVelocity(t).normalized;
		}

		/// <summary>
		/// How much the road turns at t: the change of its heading on the ground (radians, signed: positive to the
		/// right) over the next hundredth of the spline; about 0 where it runs straight.
		/// </summary>
		public float GetAtan(float t) {
			t = Mathf.Clamp(t, 0f, 1f - atanStep);
			Vector3 a = GetVelocity(t), b = GetVelocity(t + atanStep);
			float change = Mathf.Atan2(b.x, b.z) - Mathf.Atan2(a.x, a.z);
			if (change > Mathf.PI) change -= 2f * Mathf.PI;
			if (change < -Mathf.PI) change += 2f * Mathf.PI;
			return change;
		}
	}
}
