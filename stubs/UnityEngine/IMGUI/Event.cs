// Engine stand-in: IMGUI's Event. The GUI pass (GUI.cs) makes the events: Layout, then each mouse
// or key event of the frame, then Repaint; Event.current is null outside OnGUI as in Unity.
namespace UnityEngine
{
	public enum EventType { MouseDown = 0, MouseUp = 1, KeyDown = 4, Repaint = 7, Layout = 8, Used = 12 }

	public sealed class Event
	{
		public static Event current { get; set; }

		Vector2 screenMouse;

		public EventType type { get; set; }
		public int button { get; set; }
		public KeyCode keyCode { get; set; }

		/// The mouse in GUI space: screen pixels (top left origin) through the inverse of GUI.matrix.
		public Vector2 mousePosition
		{
			get => GUI.matrix.inverse.MultiplyPoint3x4(screenMouse);
			set => screenMouse = GUI.matrix.MultiplyPoint3x4(value);
		}

		public Event() { }

		internal Event(EventType type, Vector2 screenMouse, int button = 0, KeyCode keyCode = KeyCode.None)
		{
			this.type = type; this.screenMouse = screenMouse; this.button = button; this.keyCode = keyCode;
		}

		internal Event Copy() => new Event(type, screenMouse, button, keyCode);

		/// Marks the event as handled: later controls and scripts see EventType.Used.
		public void Use() => type = EventType.Used;
	}
}
