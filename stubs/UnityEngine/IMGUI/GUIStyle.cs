// Engine stand-in: IMGUI's styles and contents (GUIStyle, GUIStyleState, GUISkin, GUIContent,
// RectOffset, TextAnchor, GUILayoutOption). Nothing is drawn; CalcSize measures text plainly (a
// character is 0.55 of the font size wide, a line 1.2 of it high) for the layout.
using System;
using System.Linq;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }

	[Serializable]
	public class RectOffset
	{
		public int left, right, top, bottom;
		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
		public int horizontal => left + right;
		public int vertical => top + bottom;
		internal RectOffset Copy() => new RectOffset(left, right, top, bottom);
	}

	[Serializable]
	public class GUIStyleState
	{
		public Texture2D background;
		public Color textColor = Color.black;
		internal GUIStyleState Copy() => new GUIStyleState { background = background, textColor = textColor };
	}

	[Serializable]
	public class GUIContent
	{
		public string text = "";
		public Texture image;

		/// <summary>
		/// This gives a new empty content on each read. In Unity, GUIContent.none is a single
		/// shared instance.
		/// </summary>
		public static GUIContent none => new GUIContent();

		public GUIContent() { }
		public GUIContent(string text) => this.text = text ?? "";
		public GUIContent(Texture image) => this.image = image;
		public GUIContent(string text, Texture image) : this(text) => this.image = image;
	}

	[Serializable]
	public class GUIStyle
	{
		public string name = "";
		public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), onActive = new GUIStyleState(), onFocused = new GUIStyleState();
		public RectOffset margin = new RectOffset(), padding = new RectOffset();
		public int fontSize;
		public TextAnchor alignment;
		public float fixedWidth, fixedHeight;
		public bool stretchWidth = true;

		/// <summary>
		/// This gives a new style on each read. In Unity, GUIStyle.none returns one cached
		/// instance, so a change made to it here does not carry over to the next read.
		/// </summary>
		public static GUIStyle none => new GUIStyle();

		public GUIStyle() { }

		public GUIStyle(GUIStyle other)
		{
			if (other == null) return;
			name = other.name;
			normal = other.normal.Copy(); hover = other.hover.Copy(); onActive = other.onActive.Copy(); onFocused = other.onFocused.Copy();
			margin = other.margin.Copy(); padding = other.padding.Copy();
			fontSize = other.fontSize; alignment = other.alignment;
			fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight; stretchWidth = other.stretchWidth;
		}

		/// A style of the current skin by name, as Unity converts a string to a GUIStyle.
		public static implicit operator GUIStyle(string str) => string.IsNullOrEmpty(str) ? none : GUI.skin.GetStyle(str);

		public Vector2 CalcSize(GUIContent content)
		{
			float size = fontSize > 0 ? fontSize : 13;
			string[] lines = (content?.text ?? "").Split('\n');
			float w = lines.Max(l => l.Length) * size * 0.55f;
			float h = content?.text?.Length > 0 ? lines.Length * size * 1.2f : 0;
			if (content?.image != null) { w += content.image.width; h = Mathf.Max(h, content.image.height); }
			if (h == 0) h = size * 1.2f;
			w = Mathf.Ceil(w) + padding.horizontal;
			h = Mathf.Ceil(h) + padding.vertical;
			return new Vector2(fixedWidth > 0 ? fixedWidth : w, fixedHeight > 0 ? fixedHeight : h);
		}
	}

	/// Layout options (GUILayout.Width, Height).
	public sealed class GUILayoutOption
	{
		internal enum Kind { Width, Height }
		internal readonly Kind kind;
		internal readonly float value;
		internal GUILayoutOption(Kind kind, float value) { this.kind = kind; this.value = value; }
	}

	public sealed class GUISkin : ScriptableObject
	{
		public GUIStyle box = Style("box", 4, 4, TextAnchor.UpperCenter);
		public GUIStyle label = Style("label", 2, 1, TextAnchor.UpperLeft);
		public GUIStyle button = Style("button", 6, 3, TextAnchor.MiddleCenter);
		public GUIStyle toggle = Style("toggle", 0, 0, TextAnchor.UpperLeft, left: 15);
		public GUIStyle textField = Style("textfield", 3, 3, TextAnchor.UpperLeft);
		public GUIStyle textArea = Style("textarea", 3, 3, TextAnchor.UpperLeft);
		public GUIStyle horizontalSlider = Style("horizontalslider", 0, 0, TextAnchor.UpperLeft, fixedHeight: 12);
		public GUIStyle verticalScrollbar = Style("verticalscrollbar", 0, 0, TextAnchor.UpperLeft, fixedWidth: 15);
		public GUIStyle[] customStyles = new GUIStyle[0];

		static GUIStyle Style(string name, int padX, int padY, TextAnchor alignment, int left = -1, float fixedWidth = 0, float fixedHeight = 0) => new GUIStyle
		{
			name = name, alignment = alignment, fixedWidth = fixedWidth, fixedHeight = fixedHeight,
			padding = new RectOffset(left >= 0 ? left : padX, padX, padY, padY), margin = new RectOffset(4, 4, 2, 2),
			stretchWidth = name != "toggle"
		};

		/// The built-in style or custom style of that name (case ignored), or null.
		public GUIStyle FindStyle(string styleName)
		{
			// This stub searches only these eight built-in names before customStyles. Unity's
			// default skin also has styles such as window, verticalSlider and horizontalScrollbar.
			// Here those names are not found unless a custom style has them, and GetStyle then
			// warns and gives GUIStyle.none.
			foreach (GUIStyle s in new[] { box, label, button, toggle, textField, textArea, horizontalSlider, verticalScrollbar })
				if (string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
			return customStyles?.FirstOrDefault(s => s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase));
		}

		public GUIStyle GetStyle(string styleName)
		{
			GUIStyle s = FindStyle(styleName);
			if (s != null) return s;
			Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + name + "' " + (Event.current != null ? Event.current.type.ToString() : "<called outside OnGUI>"));
			return GUIStyle.none;
		}
	}
}
