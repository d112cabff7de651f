// Engine stand-in: IMGUI's GUI and its per-frame pass. OnGUI runs every frame (after LateUpdate):
// a Layout event, then each mouse/key event of the frame (from Input, and from the stand-in
// Click), each after its own Layout, then a Repaint; scripts with a lower GUI.depth get input first
// and are drawn last. The Repaint records the controls drawn (GUI.drawn: kind, text, screen rect
// through GUI.matrix); GUI.Click and GUI.Type are the stand-in's way to use them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public static class GUI
	{
		/// A control drawn by the last Repaint (stand-in API).
		public sealed class Drawn
		{
			public readonly string kind, text, name;
			public readonly Rect rect;
			public readonly Texture image;
			public readonly MonoBehaviour owner;
			internal readonly int id;

			internal Drawn(string kind, string text, string name, Rect rect, Texture image, MonoBehaviour owner, int id)
			{
				this.kind = kind; this.text = text; this.name = name; this.rect = rect; this.image = image; this.owner = owner; this.id = id;
			}

			public override string ToString() => kind + " \"" + text + "\" " + rect;
		}

		static GUISkin currentSkin, defaultSkin;
		static List<Drawn> drawnList = new List<Drawn>(), recording;
		static readonly Dictionary<MonoBehaviour, int> depths = new Dictionary<MonoBehaviour, int>(ReferenceEqualityComparer.Instance);
		static readonly Dictionary<MonoBehaviour, int> ownerIds = new Dictionary<MonoBehaviour, int>(ReferenceEqualityComparer.Instance);
		static readonly List<Vector2> pendingClicks = new List<Vector2>();
		static readonly List<(MonoBehaviour owner, int id, string text)> pendingTypes = new List<(MonoBehaviour, int, string)>();
		static MonoBehaviour owner;
		static int controlCount, hotControl;
		static string nextControlName, focusedName;

		public static GUISkin skin
		{
			get
			{
				if (currentSkin != null) return currentSkin;
				if (defaultSkin == null) { defaultSkin = ScriptableObject.CreateInstance<GUISkin>(); defaultSkin.name = "GameSkin"; }
				return defaultSkin;
			}
			set => currentSkin = value;
		}

		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static bool enabled { get; set; } = true;
		public static bool changed { get; set; }
		public static int depth { get; set; }

		// ---- stand-in API ----

		/// The controls the last Repaint drew, back to front.
		public static IReadOnlyList<Drawn> drawn => drawnList;

		/// Clicks the control drawn with that text (buttons and toggles first, then any control; the
		/// n-th of them with occurrence): the next pass sends MouseDown and MouseUp at its centre.
		public static bool Click(string text, int occurrence = 0)
		{
			Drawn d = Find(text, occurrence, k => k == "Button" || k == "Toggle") ?? Find(text, occurrence, k => true);
			if (d == null) { Debug.LogWarning("GUI.Click: no control \"" + text + "\" was drawn"); return false; }
			pendingClicks.Add(d.rect.center);
			return true;
		}

		/// Types text into a text field: the one named so (SetNextControlName), else the one showing
		/// that text, else the one after the label with that text. The field's content becomes text
		/// (cut to its maxLength) at the next pass, and GUI.changed is set there.
		public static bool Type(string target, string text)
		{
			Func<string, bool> field = k => k == "TextField" || k == "TextArea" || k == "PasswordField";
			Drawn d = drawnList.FirstOrDefault(x => field(x.kind) && x.name == target) ?? Find(target, 0, field);
			if (d == null)
			{
				int i = drawnList.FindIndex(x => x.kind == "Label" && x.text == target);
				if (i >= 0) d = drawnList.Skip(i + 1).FirstOrDefault(x => field(x.kind) && x.owner == drawnList[i].owner);
			}
			if (d == null) { Debug.LogWarning("GUI.Type: no text field \"" + target + "\" was drawn"); return false; }
			pendingTypes.Add((d.owner, d.id, text ?? ""));
			return true;
		}

		static Drawn Find(string text, int occurrence, Func<string, bool> kind) =>
			drawnList.Where(d => kind(d.kind) && d.text == text).Skip(occurrence).FirstOrDefault();

		// ---- the pass ----

#pragma warning disable CA2255 // the stand-in hooks itself into the loop when the assembly loads
		[ModuleInitializer]
		internal static void Hook()
		{
			Engine.guiPass += Pass;
			Engine.resetHooks += () =>
			{
				currentSkin = null; defaultSkin = null; drawnList = new List<Drawn>(); recording = null;
				depths.Clear(); ownerIds.Clear(); pendingClicks.Clear(); pendingTypes.Clear(); GUILayout.Reset();
				owner = null; hotControl = 0; nextControlName = focusedName = null; Event.current = null;
			};
		}
#pragma warning restore CA2255

		static void Pass()
		{
			var events = new List<Event>();
			foreach (Vector2 p in pendingClicks)
			{
				events.Add(new Event(EventType.MouseDown, p));
				events.Add(new Event(EventType.MouseUp, p));
			}
			pendingClicks.Clear();
			var mouse = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
			for (int b = 0; b < 3; b++)
			{
				if (Input.GetMouseButtonDown(b)) events.Add(new Event(EventType.MouseDown, mouse, b));
				if (Input.GetMouseButtonUp(b)) events.Add(new Event(EventType.MouseUp, mouse, b));
			}
			foreach (KeyCode k in Enum.GetValues(typeof(KeyCode)))
				if (k != KeyCode.None && k < KeyCode.Mouse0 && Input.GetKeyDown(k)) events.Add(new Event(EventType.KeyDown, mouse, 0, k));
			events.Add(new Event(EventType.Repaint, mouse));

			foreach (Event e in events)
			{
				EventType type = e.type;
				Dispatch(new Event(EventType.Layout, mouse));
				Dispatch(e);
				if (type == EventType.MouseUp) hotControl = 0;
			}
			pendingTypes.Clear();
		}

		static void Dispatch(Event e)
		{
			bool input = e.type != EventType.Layout && e.type != EventType.Repaint;
			var running = Engine.Running().Where(mb => Messages.Has(mb, "OnGUI"));
			running = input ? running.OrderBy(DepthOf) : running.OrderByDescending(DepthOf);
			if (e.type == EventType.Repaint) recording = new List<Drawn>();
			foreach (MonoBehaviour mb in running.ToList())
			{
				if (mb.destroyed || !mb.enabled || !mb.gameObject.Live) continue;
				if (e.type == EventType.Layout && !mb.useGUILayout) continue;
				Event.current = input ? e : e.Copy();
				Begin(mb);
				try { Messages.Call(mb, "OnGUI"); }
				finally { depths[mb] = depth; owner = null; }
			}
			Event.current = null;
			matrix = Matrix4x4.identity;
			if (recording != null) { drawnList = recording; recording = null; }
		}

		static int DepthOf(MonoBehaviour mb) => depths.TryGetValue(mb, out int d) ? d : 0;

		/// The state each OnGUI call starts from, as Unity resets it.
		static void Begin(MonoBehaviour mb)
		{
			owner = mb;
			if (!ownerIds.ContainsKey(mb)) ownerIds[mb] = ownerIds.Count + 1;
			controlCount = 0;
			currentSkin = null; matrix = Matrix4x4.identity; enabled = true; changed = false;
			depth = DepthOf(mb);
			nextControlName = null;
			GUILayout.BeginCall(mb, Event.current.type == EventType.Layout);
		}

		// ---- controls' plumbing ----

		static Event Current => Event.current ?? new Event(EventType.Repaint, Vector2.zero);

		static int NextId(out string name)
		{
			name = nextControlName;
			nextControlName = null;
			return (owner != null ? ownerIds[owner] : 0) * 100000 + ++controlCount;
		}

		static bool Inside(Rect r) => r.Contains(Current.mousePosition);

		static Rect ToScreen(Rect r)
		{
			Matrix4x4 m = matrix;
			Vector3 a = m.MultiplyPoint3x4(new Vector3(r.xMin, r.yMin)), b = m.MultiplyPoint3x4(new Vector3(r.xMax, r.yMin));
			Vector3 c = m.MultiplyPoint3x4(new Vector3(r.xMin, r.yMax)), d = m.MultiplyPoint3x4(new Vector3(r.xMax, r.yMax));
			float x0 = Mathf.Min(Mathf.Min(a.x, b.x), Mathf.Min(c.x, d.x)), x1 = Mathf.Max(Mathf.Max(a.x, b.x), Mathf.Max(c.x, d.x));
			float y0 = Mathf.Min(Mathf.Min(a.y, b.y), Mathf.Min(c.y, d.y)), y1 = Mathf.Max(Mathf.Max(a.y, b.y), Mathf.Max(c.y, d.y));
			return new Rect(x0, y0, x1 - x0, y1 - y0);
		}

		static void Record(string kind, Rect r, GUIContent content, string name, int id)
		{
			if (Current.type == EventType.Repaint && recording != null)
				recording.Add(new Drawn(kind, content?.text ?? "", name, ToScreen(r), content?.image, owner, id));
		}

		/// A button's or toggle's answer to the event: true on MouseUp inside after MouseDown in it.
		internal static bool DoClickable(string kind, Rect r, GUIContent content)
		{
			int id = NextId(out string name);
			Event e = Current;
			switch (e.type)
			{
				case EventType.MouseDown:
					if (enabled && e.button == 0 && Inside(r)) { hotControl = id; e.Use(); }
					break;
				case EventType.MouseUp:
					if (hotControl == id)
					{
						hotControl = 0;
						e.Use();
						if (Inside(r)) { changed = true; return true; }
					}
					break;
				case EventType.Repaint:
					Record(kind, r, content, name, id);
					break;
			}
			return false;
		}

		internal static void DoLabel(string kind, Rect r, GUIContent content) => Record(kind, r, content, null, 0);

		internal static string DoTextField(string kind, Rect r, string text, int maxLength, char mask)
		{
			int id = NextId(out string name);
			text = text ?? "";
			int typed = pendingTypes.FindIndex(t => t.owner == owner && t.id == id);
			if (typed >= 0)
			{
				string s = pendingTypes[typed].text;
				pendingTypes.RemoveAt(typed);
				if (maxLength >= 0 && s.Length > maxLength) s = s.Substring(0, maxLength);
				if (s != text) changed = true;
				text = s;
			}
			Record(kind, r, new GUIContent(mask != '\0' ? new string(mask, text.Length) : text), name, id);
			return text;
		}

		internal static float DoSlider(Rect r, float value)
		{
			int id = NextId(out string name);
			Record("Slider", r, new GUIContent(value.ToString(System.Globalization.CultureInfo.InvariantCulture)), name, id);
			return value;
		}

		// ---- Unity's API ----

		public static void Label(Rect position, string text) => DoLabel("Label", position, new GUIContent(text));
		public static void Label(Rect position, Texture image) => DoLabel("Label", position, new GUIContent(image));
		public static void Label(Rect position, string text, GUIStyle style) => DoLabel("Label", position, new GUIContent(text));

		public static void Box(Rect position, string text, GUIStyle style) => DoLabel("Box", position, new GUIContent(text));

		public static void DrawTexture(Rect position, Texture image) => DoLabel("Texture", position, new GUIContent(image));

		public static bool Button(Rect position, string text) => DoClickable("Button", position, new GUIContent(text));
		public static bool Button(Rect position, string text, GUIStyle style) => DoClickable("Button", position, new GUIContent(text));
		public static bool Button(Rect position, GUIContent content, GUIStyle style) => DoClickable("Button", position, content);

		public static string TextField(Rect position, string text, GUIStyle style) => DoTextField("TextField", position, text, -1, '\0');

		/// Names the next control (for FocusControl and the stand-in's Type).
		public static void SetNextControlName(string name) => nextControlName = name;

		public static void FocusControl(string name) => focusedName = name;
	}
}
