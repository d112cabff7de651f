// Engine stand-in: Input, read by the scripts, with a stand-in API (PressKey, ReleaseKey, PressMouse,
// ReleaseMouse, SetAxis, SetMousePosition, SetScroll) that a player's test drives. GetKeyDown and
// GetKeyUp hold for the one frame after the change.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, BackQuote = 96,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
		Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
	}

	public static partial class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		static readonly Dictionary<KeyCode, int> downFrame = new Dictionary<KeyCode, int>(), upFrame = new Dictionary<KeyCode, int>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

		public static Vector3 mousePosition { get; private set; }
		/// <summary>
		/// The value set by SetScroll stays until SetScroll is called again. Unity's
		/// mouseScrollDelta is a per-frame delta that returns to zero on frames with no scrolling.
		/// </summary>
		public static Vector2 mouseScrollDelta { get; private set; }
		public static bool anyKey => held.Count > 0;

		// ---- stand-in API ----
		public static void PressKey(KeyCode key) { if (held.Add(key)) downFrame[key] = Time.frameCount + 1; }
		public static void ReleaseKey(KeyCode key) { if (held.Remove(key)) upFrame[key] = Time.frameCount + 1; }
		public static void PressMouse(int button) => PressKey(KeyCode.Mouse0 + button);
		public static void ReleaseMouse(int button) => ReleaseKey(KeyCode.Mouse0 + button);
		public static void SetAxis(string axisName, float value) => axes[axisName] = value;
		public static void SetMousePosition(Vector3 position) => mousePosition = position;
		public static void SetScroll(Vector2 delta) => mouseScrollDelta = delta;

		internal static void Reset()
		{
			held.Clear(); downFrame.Clear(); upFrame.Clear(); axes.Clear();
			mousePosition = Vector3.zero; mouseScrollDelta = Vector2.zero;
		}

		// ---- Unity's API ----
		public static bool GetKey(KeyCode key) => held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => downFrame.TryGetValue(key, out int f) && f == Time.frameCount;
		public static bool GetKeyUp(KeyCode key) => upFrame.TryGetValue(key, out int f) && f == Time.frameCount;
		public static bool GetKey(string name) => GetKey(KeyOf(name));
		public static bool GetKeyDown(string name) => GetKeyDown(KeyOf(name));
		public static bool GetKeyUp(string name) => GetKeyUp(KeyOf(name));
		public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

		public static float GetAxisRaw(string axisName)
		{
			if (axes.TryGetValue(axisName, out float v)) return v;
			switch (axisName)
			{
				case "Horizontal": return Pair(KeyCode.D, KeyCode.RightArrow) - Pair(KeyCode.A, KeyCode.LeftArrow);
				case "Vertical": return Pair(KeyCode.W, KeyCode.UpArrow) - Pair(KeyCode.S, KeyCode.DownArrow);
				// An axis name that is neither set by SetAxis nor Horizontal or Vertical gives 0
				// here. Unity throws an ArgumentException for an axis that is not set up.
				default: return 0;
			}
		}

		/// <summary>
		/// This stub applies no smoothing. Unity's GetAxis eases keyboard axes toward the raw value
		/// using sensitivity and gravity, while here it jumps straight to the raw value.
		/// </summary>
		public static float GetAxis(string axisName) => GetAxisRaw(axisName);

		static float Pair(KeyCode a, KeyCode b) => GetKey(a) || GetKey(b) ? 1 : 0;

		static KeyCode KeyOf(string name)
		{
			switch (name)
			{
				case "`": return KeyCode.BackQuote;
				case "space": return KeyCode.Space;
				case "return": case "enter": return KeyCode.Return;
				case "escape": return KeyCode.Escape;
				case "tab": return KeyCode.Tab;
				case "left shift": return KeyCode.LeftShift;
				case "right shift": return KeyCode.RightShift;
				case "left ctrl": return KeyCode.LeftControl;
				case "right ctrl": return KeyCode.RightControl;
				case "up": return KeyCode.UpArrow;
				case "down": return KeyCode.DownArrow;
				case "left": return KeyCode.LeftArrow;
				case "right": return KeyCode.RightArrow;
			}
			if (name.Length == 1 && char.IsLetterOrDigit(name[0]))
				return char.IsDigit(name[0]) ? KeyCode.Alpha0 + (name[0] - '0') : KeyCode.A + (char.ToLowerInvariant(name[0]) - 'a');
			// Only the names above and single letters or digits are known here. Unity also accepts
			// names such as backspace, delete, f1 or mouse 0, which throw in this stub.
			throw new System.ArgumentException("Input Key named: " + name + " is unknown");
		}
	}
}
