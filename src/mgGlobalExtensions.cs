using UnityEngine;

/// <summary>The extension helpers that files outside namespace Zalritor call (same behaviour as Zalritor.mgExtensions).</summary>
public static class mgGlobalExtensions {
	public static Vector3 RoundToInts(this Vector3 v) {
		return Zalritor.mgExtensions.RoundToInts(v);
	}

	public static string text(this WWW www) {
		return Zalritor.mgExtensions.text(www);
	}
}
