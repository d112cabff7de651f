// Engine stand-in: IMGUI's GUILayout as a plain flow layout: a vertical group stacks its controls
// (stretching those whose style stretches to its width when known), a horizontal group lines them up
// and shares what its known width leaves between its stretching controls and FlexibleSpaces, as the
// Layout event before each event measured them; sizes come from GUIStyle.CalcSize, Width/Height
// options and the style's margins. Controls behave as their GUI forms.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class GUILayout
	{
		sealed class Group
		{
			public float x, y, width = -1, height = -1; // width/height < 0: not fixed
			public bool vertical;
			public float cursor, usedW, usedH;
			public int index = -1, flex;
			public float fixedSum, flexWidth = -1;
		}

		static readonly Stack<Group> groups = new Stack<Group>();
		static readonly Dictionary<MonoBehaviour, List<(float fixedSum, int flex)>> measured = new Dictionary<MonoBehaviour, List<(float, int)>>(ReferenceEqualityComparer.Instance);
		static List<(float fixedSum, int flex)> measures;
		static bool measuring;
		static int groupCount;
		static Group top;

		/// Each OnGUI call starts in a vertical group over the screen; a Layout call measures the
		/// horizontal groups, the other events lay them out from that.
		internal static void BeginCall(MonoBehaviour mb, bool layout)
		{
			groups.Clear();
			groupCount = 0;
			top = new Group { vertical = true, width = Screen.width, height = Screen.height };
			measuring = layout;
			if (layout) measured[mb] = measures = new List<(float, int)>();
			else measures = measured.TryGetValue(mb, out var m) ? m : null;
		}

		internal static void Reset() { measured.Clear(); measures = null; groups.Clear(); top = null; }

		static Group Top => top ?? (top = new Group { vertical = true, width = Screen.width, height = Screen.height });

		static void Options(GUILayoutOption[] options, ref float w, ref float h, ref bool stretch)
		{
			if (options == null) return;
			foreach (GUILayoutOption o in options)
			{
				if (o == null) continue;
				if (o.kind == GUILayoutOption.Kind.Width) { w = o.value; stretch = false; }
				else h = o.value;
			}
		}

		/// Places a block of the given size in the current group and moves on past it.
		static Rect Place(float w, float h, bool stretch, RectOffset m)
		{
			Group g = Top;
			Rect r;
			if (g.vertical)
			{
				if (stretch && g.width >= 0) w = Mathf.Max(0, g.width - m.horizontal);
				r = new Rect(g.x + m.left, g.y + g.cursor + m.top, w, h);
				g.cursor += h + m.vertical;
				g.usedW = Mathf.Max(g.usedW, w + m.horizontal);
				g.usedH = g.cursor;
			}
			else
			{
				if (stretch) { g.flex++; if (g.flexWidth >= 0) w = g.flexWidth; }
				else g.fixedSum += w;
				g.fixedSum += m.horizontal;
				r = new Rect(g.x + g.cursor + m.left, g.y + m.top, w, h);
				g.cursor += w + m.horizontal;
				g.usedW = g.cursor;
				g.usedH = Mathf.Max(g.usedH, h + m.vertical);
			}
			return r;
		}

		static Rect GetRect(GUIContent content, GUIStyle style, GUILayoutOption[] options)
		{
			style = style ?? GUIStyle.none;
			Vector2 size = style.CalcSize(content);
			float w = size.x, h = size.y;
			bool stretch = style.stretchWidth && style.fixedWidth <= 0;
			Options(options, ref w, ref h, ref stretch);
			return Place(w, h, stretch, style.margin);
		}

		static void BeginGroup(bool vertical, GUILayoutOption[] options, Vector2 scroll = default)
		{
			Group p = Top;
			float w = -1, h = -1;
			bool stretch = true;
			Options(options, ref w, ref h, ref stretch);
			if (w < 0 && p.vertical && p.width >= 0) w = p.width;
			var g = new Group
			{
				vertical = vertical, width = w, height = h, index = groupCount++,
				x = (p.vertical ? p.x : p.x + p.cursor) - scroll.x, y = (p.vertical ? p.y + p.cursor : p.y) - scroll.y
			};
			if (!vertical && w >= 0 && !measuring && measures != null && g.index < measures.Count && measures[g.index].flex > 0)
				g.flexWidth = Mathf.Max(0, (w - measures[g.index].fixedSum) / measures[g.index].flex);
			groups.Push(p);
			top = g;
		}

		static void EndGroup()
		{
			if (groups.Count == 0) return;
			Group g = Top;
			if (measuring && g.index >= 0)
			{
				while (measures.Count <= g.index) measures.Add((0, 0));
				measures[g.index] = (g.fixedSum, g.flex);
			}
			top = groups.Pop();
			Place(g.width >= 0 ? g.width : g.usedW, g.height >= 0 ? g.height : g.usedH, false, new RectOffset());
		}

		public static GUILayoutOption Width(float width) => new GUILayoutOption(GUILayoutOption.Kind.Width, width);
		public static GUILayoutOption Height(float height) => new GUILayoutOption(GUILayoutOption.Kind.Height, height);

		public static void BeginArea(Rect screenRect)
		{
			groups.Push(Top);
			top = new Group { vertical = true, x = screenRect.x, y = screenRect.y, width = screenRect.width, height = screenRect.height };
		}

		public static void EndArea() { if (groups.Count > 0) top = groups.Pop(); }

		public static void BeginHorizontal(params GUILayoutOption[] options) => BeginGroup(false, options);
		public static void EndHorizontal() => EndGroup();
		public static void BeginVertical(params GUILayoutOption[] options) => BeginGroup(true, options);
		public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) => BeginGroup(true, options);
		public static void EndVertical() => EndGroup();

		/// The scroll position stays where the script puts it (nothing scrolls by input).
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
		{
			BeginGroup(true, options, scrollPosition);
			return scrollPosition;
		}

		public static void EndScrollView() => EndGroup();

		public static void Space(float pixels)
		{
			Group g = Top;
			g.cursor += pixels;
			if (g.vertical) g.usedH = g.cursor;
			else { g.usedW = g.cursor; g.fixedSum += pixels; }
		}

		/// Takes its share of a horizontal group's free width (none in a vertical group).
		public static void FlexibleSpace()
		{
			Group g = Top;
			if (g.vertical) return;
			g.flex++;
			g.cursor += Mathf.Max(0, g.flexWidth);
			g.usedW = g.cursor;
		}

		public static void Label(string text, params GUILayoutOption[] options)
		{
			var c = new GUIContent(text);
			GUI.DoLabel("Label", GetRect(c, GUI.skin.label, options), c);
		}

		public static void Box(string text, params GUILayoutOption[] options)
		{
			var c = new GUIContent(text);
			GUI.DoLabel("Box", GetRect(c, GUI.skin.box, options), c);
		}

		public static bool Button(string text, params GUILayoutOption[] options)
		{
			var c = new GUIContent(text);
			return GUI.DoClickable("Button", GetRect(c, GUI.skin.button, options), c);
		}

		/// Clicking it flips the value (and sets GUI.changed).
		public static bool Toggle(bool value, Texture image, params GUILayoutOption[] options)
		{
			var c = new GUIContent(image);
			return GUI.DoClickable("Toggle", GetRect(c, GUI.skin.toggle, options), c) ? !value : value;
		}

		public static string TextArea(string text, params GUILayoutOption[] options) => TextArea(text, -1, options);

		public static string TextArea(string text, int maxLength, params GUILayoutOption[] options) =>
			GUI.DoTextField("TextArea", GetRect(new GUIContent(text), GUI.skin.textArea, options), text, maxLength, '\0');

		public static string PasswordField(string password, char maskChar, int maxLength, params GUILayoutOption[] options) =>
			GUI.DoTextField("PasswordField", GetRect(new GUIContent(new string(maskChar, (password ?? "").Length)), GUI.skin.textField, options), password, maxLength, maskChar);

		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) =>
			GUI.DoSlider(GetRect(GUIContent.none, GUI.skin.horizontalSlider, options), value);
	}
}
