namespace Zalritor {
	public enum BezierControlPointMode { Free, Aligned }
}
