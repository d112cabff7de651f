using System;
using System.Linq;
using Start;
using UnityEngine;
using Zalritor;
using Xunit;

namespace Game.Tests
{
	/// A test of the game from its start, with the game server stand-in in this process and the
	/// geo-IP service reached through it as the proxy.
	public abstract class GameTest : EngineTest, IDisposable
	{
		protected readonly Stubs.GameServer.GameServer server;

		protected GameTest(string country = "DE")
		{
			server = Stubs.GameServer.GameServer.Start(0, country);
			Environment.SetEnvironmentVariable("GAME_HOST", "http://127.0.0.1:" + server.Port);
			Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + server.Port);
			// A new process would start with these; the tests share one.
			phpLogin.logged = phpLogin.isGuest = phpLogin.lockForms = false;
			phpLogin.loggedWithIP = phpLogin.formLogin = phpLogin.formPassword = phpLogin.formNickname = "";
			phpLogin.curXP = phpLogin.initXP = 0;
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("GAME_HOST", null);
			Environment.SetEnvironmentVariable("http_proxy", null);
			server.Dispose();
		}

		/// Reads the server's data under its lock, as its request threads write it.
		protected T OnServer<T>(Func<Stubs.GameServer.GameServer, T> read) { lock (server.Sync) return read(server); }

		/// Whether some IMGUI control on screen shows the text.
		protected static bool Shows(string text) => GUI.drawn.Any(d => d.text != null && d.text.Contains(text));

		protected static void Until(Func<bool> condition, float seconds = 30) => Assert.True(Engine.RunUntil(condition, seconds), "timed out; " + string.Join(" | ", Engine.errors.Take(2)));

		/// Boots into the lobby and signs in through the login form.
		protected static void SignIn(string login, string password)
		{
			GUI.Type("Login:", login);
			GUI.Type("Pass:", password);
			Engine.Frames(2);
			GUI.Click("Sign In");
		}
	}
}
