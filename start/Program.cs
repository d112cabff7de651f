using System;
using System.Globalization;
using System.Threading;
using UnityEngine;

namespace Start
{
	/// The program: boots the game and runs the loop until Application.Quit, or for the seconds of
	/// loop time given on the command line (then as fast as it can, without waiting on the clock), from scene 0 or
	/// the scene named after the seconds.
	/// Standard input takes the player's commands (PlayerConsole).
	public static class Program
	{
		static Program() => UnityEngine.Random.InitState(Environment.TickCount); // each launch its own random world, as Unity seeds anew (Engine.Reset keeps the tests' fixed seed)
		public static int Main(string[] args)
		{
			float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : float.PositiveInfinity;
			Boot.Start(args.Length > 1 ? args[1] : null); // a scene's name after the seconds: that scene first, as the editor plays an open scene
			PlayerConsole.Listen();
			var clock = System.Diagnostics.Stopwatch.StartNew();
			while (!Engine.quitRequested && Time.realtimeSinceStartup < seconds)
			{
				PlayerConsole.Apply();
				Engine.Frame();
				int ahead = (int)(Time.realtimeSinceStartup * 1000 - clock.ElapsedMilliseconds);
				if (float.IsPositiveInfinity(seconds) && ahead > 0) Thread.Sleep(ahead);
			}
			return 0;
		}
	}
}
