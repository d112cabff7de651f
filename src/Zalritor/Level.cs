namespace Level {
	/// <summary>Holds namespace Level, which BotManager and Minion import; nothing in it is used.</summary>
	internal static class LevelNamespace {
	}
}
