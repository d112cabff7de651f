// Stand-in for the game's web server and geoplugin's json.gp: the command line that runs GameServer
// (dotnet run --project stubs/GameServer -- --port 8080 --country DE [--news TEXT]) until Ctrl+C or termination.
using System;
using System.Globalization;
using System.Threading;

namespace Stubs.GameServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = 8080;
			string country = "US", news = "";
			for (int i = 0; i + 1 < args.Length; i++)
			{
				if (args[i] == "--port") port = int.Parse(args[++i], CultureInfo.InvariantCulture);
				else if (args[i] == "--country" || args[i] == "--location") country = args[++i];
				else if (args[i] == "--news") news = args[++i];
			}
			var stop = new ManualResetEventSlim();
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
			AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
			using GameServer server = GameServer.Start(port, country);
			server.News = news; // what the lobby's News tab shows (getNews)
			Console.WriteLine("GameServer on http://127.0.0.1:" + server.Port + " (json.gp answers " + server.Location.CountryCode + ")");
			stop.Wait();
			return 0;
		}
	}
}
