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
			phpLogin.logged = phpLogin.isGuest = phpLogin.lockForms = phpLogin.chatBanned = false;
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

		/// A row of the lobby's list by its room name, or by the player a Find row shows.
		protected static Transform RoomButton(string text) => SplashUI.s.roomBtnsParentTF.Cast<Transform>()
			.FirstOrDefault(b => b.Find("Text_Room").GetComponent<UnityEngine.UI.Text>().text == text || b.Find("Text_Players").GetComponent<UnityEngine.UI.Text>().text == text);

		/// Makes the account, boots into the lobby, signs in and waits for the room list.
		protected void LogIn(string login, int xp = 0, int status = 0)
		{
			server.AddAccount(login, "secret1", "Driver", xp).Status = status;
			Boot.Start("Splash");
			Engine.Frames(10);
			SignIn(login, "secret1");
			Until(() => phpLogin.logged && PhotonNetwork.connected && RoomButton("[ CREATE NEW ]") != null);
		}

		/// From the garage, the Play button.
		protected static void Play()
		{
			Until(() => Application.loadedLevelName == "Garage");
			Engine.Frames(2);
			GameObject.Find("Button_Play").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		}

		/// Logs in, hosts a room on the map of mapNames' index through the lobby and the garage, and waits
		/// for the client's car in the map.
		protected Player Host(string login, int map = 0, int xp = 0, int status = 0)
		{
			LogIn(login, xp, status);
			SplashUI.s.createRoom(map);
			Play();
			Until(() => Zalritor.Game.s != null && Zalritor.Game.s.isPlayLevel && Zalritor.Game.s.client != null);
			return Zalritor.Game.s.client;
		}

		/// Hosts a room on the map (0 = ArenaCTF, 1 = ArenaTDM) and waits for the battle.
		protected Player InBattle(string login, int map = 0)
		{
			Player me = Host(login, map);
			Until(() => Zalritor.Game.s.gameState == GameState.Battle);
			return me;
		}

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
