/*
 * Evaluates a cubic curve from four local-space control points and returns positions and
 * directions in world space through the object's transform.
 */
using MapMagic;
using UnityEngine;

namespace Spline {
	public class BezierCurve : MonoBehaviour {

		public Vector3[] points;

		public Vector3 GetPoint (float t) {
			return transform.TransformPoint(Bezier.GetPoint(points[0], points[1], points[2], points[3], t));
		}

		public Vector3 GetVelocity (float t) {
			// Transforming the derivative as a point and then subtracting the position removes the
			// translation, leaving only rotation and scale applied to the vector.
			return transform.TransformPoint(Bezier.GetFirstDerivative(points[0], points[1], points[2], points[3], t)) - transform.position;
		}
		
		public Vector3 GetDirection (float t) {
			return GetVelocity(t).normalized;
		}
		
		/// <summary>
		/// Unity calls this when the component is added or reset; it places the points in a
		/// straight line along local x.
		/// </summary>
		public void Reset () {
			points = new Vector3[] {
				new Vector3(1f, 0f, 0f),
				new Vector3(2f, 0f, 0f),
				new Vector3(3f, 0f, 0f),
				new Vector3(4f, 0f, 0f)
			};
		}
	}
}
