namespace Zalritor {
	/// <summary>
	/// How a spline keeps the two control points beside an anchor: Free leaves them, Aligned keeps them on one line
	/// through the anchor (each its own distance), Mirrored also at the same distance.
	/// </summary>
	public enum BezierControlPointMode { Free, Aligned, Mirrored }
}
