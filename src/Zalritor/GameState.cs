namespace Zalritor {
	/// <summary>Round state; stored in the room property "curGameState" as its int. A new room's 0 reads as Nothing (not yet playable).</summary>
	public enum GameState {
		Nothing = 0,
		Countdown,
		Battle,
		Racing,
		FinishRace,
		FlagCaptured,
		Results,
		unavailable = Nothing
	}
}
