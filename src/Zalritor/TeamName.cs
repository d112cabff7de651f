namespace Zalritor {
	/// <summary>None is the unset default; ToString().ToLower() gives the "blue"/"red" used in names and props.</summary>
	public enum TeamName {
		None,
		Blue,
		Red
	}
}
