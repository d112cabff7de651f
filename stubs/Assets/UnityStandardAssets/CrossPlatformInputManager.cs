// Stands in for Unity's Standard Assets: CrossPlatformInput's CrossPlatformInputManager, read from
// UnityEngine.Input (axes as Input has them; buttons on their default keys).
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput
{
	public static class CrossPlatformInputManager
	{
		public static float GetAxis(string name) => Input.GetAxis(name);
		public static float GetAxisRaw(string name) => Input.GetAxisRaw(name);
		public static bool GetButtonDown(string name) => Keys(name, Input.GetKeyDown);

		/// The default input manager's buttons and their keys.
		static bool Keys(string name, System.Func<KeyCode, bool> test)
		{
			switch (name)
			{
				case "Jump": return test(KeyCode.Space);
				case "Fire1": return test(KeyCode.Mouse0) || test(KeyCode.LeftControl);
				case "Fire2": return test(KeyCode.Mouse1) || test(KeyCode.LeftAlt);
				case "Fire3": return test(KeyCode.Mouse2) || test(KeyCode.LeftShift);
				case "Submit": return test(KeyCode.Return);
				case "Cancel": return test(KeyCode.Escape);
				default: return false;
			}
		}
	}
}
