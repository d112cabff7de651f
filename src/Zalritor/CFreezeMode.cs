namespace Zalritor {
	/// <summary>Values of Player.cFreezeMode (an int counter: 0 = not frozen).</summary>
	public static class CFreezeMode {
		public const int None = 0;
	}
}
