namespace Zalritor {
	/// <summary>Which local axis of a transform serves as the up hint when aiming.</summary>
	public enum Axis {
		Forward,
		Right,
		Up
	}
}
