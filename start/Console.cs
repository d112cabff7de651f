using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
	/// The player's hands and eyes, since nothing is drawn: commands read from standard input,
	/// applied between frames. `screen` prints the IMGUI controls and the uGUI texts on show;
	/// `click TEXT`, `type FIELD = TEXT`, `button NAME` (a uGUI button), `key KEYCODE` (one frame), `hold KEYCODE` and
	/// `release KEYCODE`, `wait SECONDS` (of loop time, before the next command), `quit`.
	public static class PlayerConsole
	{
		static readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
		static float waitUntil;
		static KeyCode? released;

		public static void Listen()
		{
			var reader = new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Enqueue(l); }) { IsBackground = true };
			reader.Start();
		}

		/// Applies the commands that are due; called once a frame.
		public static void Apply()
		{
			if (released is KeyCode k) { Input.ReleaseKey(k); released = null; }
			while (Time.realtimeSinceStartup >= waitUntil && lines.TryDequeue(out string line))
				Run(line.Trim());
		}

		static void Run(string line)
		{
			int space = line.IndexOf(' ');
			string verb = space < 0 ? line : line.Substring(0, space), arg = space < 0 ? "" : line.Substring(space + 1);
			switch (verb)
			{
				case "screen":
					Console.WriteLine("[" + Application.loadedLevelName + "]");
					foreach (GUI.Drawn d in GUI.drawn) Console.WriteLine("  " + d.kind + ": " + d.text);
					foreach (Text t in UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.text != "")) Console.WriteLine("  text " + t.name + ": " + t.text);
					break;
				case "click": GUI.Click(arg); break;
				case "type":
					string[] parts = arg.Split(new[] { " = " }, 2, StringSplitOptions.None);
					GUI.Type(parts[0], parts.Length > 1 ? parts[1] : "");
					break;
				case "button":
					Button b = UnityEngine.Object.FindObjectsOfType<Button>().FirstOrDefault(x => x.name == arg);
					if (b != null) b.onClick.Invoke(); else Console.WriteLine("no button " + arg);
					break;
				case "key":
					var key = (KeyCode)Enum.Parse(typeof(KeyCode), arg);
					Input.PressKey(key);
					released = key;
					break;
				case "hold": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg)); break; // held down until "release"
				case "release": Input.ReleaseKey((KeyCode)Enum.Parse(typeof(KeyCode), arg)); break;
				case "wait": waitUntil = Time.realtimeSinceStartup + float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture); break;
				case "quit": Application.Quit(); break;
				case "": break;
				default: Console.WriteLine("commands: screen, click TEXT, type FIELD = TEXT, button NAME, key KEYCODE, hold KEYCODE, release KEYCODE, wait SECONDS, quit"); break;
			}
		}
	}
}
