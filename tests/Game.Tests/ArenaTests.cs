using System;
using System.Linq;
using ExitGames.Client.Photon;
using Start;
using UnityEngine;
using UnityEngine.UI;
using Zalritor;
using Xunit;

namespace Game.Tests
{
	/// The arena match from the start: login, lobby, garage, the map scene's room, the round and the way back.
	public class ArenaTests : GameTest
	{
		[Fact]
		public void HostingEntersTheMatchOnItsTeamAtItsBase()
		{
			Player me = Host("host1");
			var g = Zalritor.Game.s;
			Assert.Equal("ArenaCTF", Application.loadedLevelName);
			Assert.True(PhotonNetwork.inRoom && PhotonNetwork.isMasterClient);
			Room room = PhotonNetwork.room;
			Assert.Equal(MainMenu.chosenRoomName, room.Name);
			Assert.Equal("ArenaCTF", room.CustomProperties["levelName"]);
			Assert.Equal(0, room.CustomProperties["blueKills"]);
			Assert.Equal(Zalritor.Game.maxPlayers, room.MaxPlayers);
			// alone in the room: the smaller team, blue
			Assert.Equal("blue", me.teamName);
			Assert.Equal("blue", PhotonNetwork.player.CustomProperties["teamName"]);
			Assert.Equal("Driver", PhotonNetwork.player.CustomProperties["nickname"]);
			Assert.Same(g.cam, me.drivingCar.carCam);
			// the host's base positions, each team at its own
			int red = (int)room.CustomProperties["basePosNum_red"], blue = (int)room.CustomProperties["basePosNum_blue"];
			Near(GameObject.Find("BaseTeam-red-pos" + red).transform.position, g.baseRed.transform.position);
			Near(GameObject.Find("BaseTeam-blue-pos" + blue).transform.position, g.baseBlue.transform.position);
			// the vacant pick-up cars at their spawns, by net ID; an exit from a vacant one is refused
			CarManager cars = g.carManager;
			Assert.Equal(new[] { 1, 2 }, cars.cars.Select(c => c.netID));
			Assert.All(cars.cars, c => Assert.True(c.isPickUp && c.player == null));
			Assert.Equal(CarType.Jet, ((mgCar)cars.cars[1]).carType); // the "jet" spawn's prefab
			// the bases with their flags, the places they may move to and the pick-up cars stand on the ground
			foreach (Transform t in new[] { g.baseRed.transform, g.baseBlue.transform, cars.cars[0].tf, cars.cars[1].tf }.Concat(GameObject.Find("basePos").transform.Cast<Transform>()))
				Assert.Equal(MapManager.s.getTerrainManagerAtWorldPos(t.position).terrain.SampleHeight(t.position), t.position.y, 0.5f);
			Assert.Equal(g.baseRed.transform.position.y + 2, g.flagRed.tf.position.y, 0.1f);
			Assert.False(cars.exitPlayer(1, 999));
			// gone from the lobby's players
			Until(() => OnServer(sv => !sv.LobbyPlayers.ContainsKey("host1")));
			Engine.Frames(3);
			Assert.Equal(GameState.Battle, g.gameState);
			Assert.Equal((int)GameState.Battle, room.CustomProperties["curGameState"]);
			Assert.Empty(Engine.errors);
		}

		/// A remote player joining the room with its player object and car, as PUN brings them.
		static Player Join(string nick, string team, int xp = 0)
		{
			PhotonPlayer p = PhotonStandIn.AddRemotePlayer(nick, new Hashtable
			{
				{ "teamName", team }, { "nickname", nick }, { "chosenCarNum", "1" }, { "xp", xp.ToString() }, { "xpEarned", "0" }, { "killsWon", "0" }
			});
			return PhotonStandIn.InstantiateFor(p, PlayerPrefab.Name, new Vector3(1350, 330, 1500), Quaternion.identity).GetComponent<Player>();
		}

		[Fact]
		public void TheRoundRunsOutToSortedResultsSavesTheXPAndStartsAgain()
		{
			Zalritor.Game.totalTimePerRound = 6;
			Player me = Host("racer1", 0, 2500);
			var g = Zalritor.Game.s;
			CanvasGame hud = g.canvasGame;
			Player ann = Join("Ann", "red"), bob = Join("Bob", "red");

			// the player drives off; the instructions shrink away at the first key
			Assert.NotNull(GameObject.Find("Panel_Instructions"));
			Input.PressKey(KeyCode.W);
			Engine.Run(1);
			Assert.Null(GameObject.Find("Panel_Instructions"));
			Assert.True(Vector3.Dot(me.drivingCar.rb.velocity, me.drivingCar.tf.forward) > 3, "not driving: " + me.drivingCar.rb.velocity + " at " + me.drivingCar.tf.position);
			Input.ReleaseKey(KeyCode.W);
			Assert.Matches(@"^00:0[0-5]$", hud.txtClock.text);
			Assert.True((double)PhotonNetwork.room.CustomProperties["curTimeLeft"] < 6);
			Assert.NotEqual("", hud.tFPS.text);

			// a kill: the banner, the team's kills on the HUD and in the room
			me.doDamage(ann, -150, Vector3.zero);
			int killXP = me.getXPearned();
			Assert.True(killXP > 0);
			Engine.Frames(2);
			Assert.True(Shows("+" + Mathf.FloorToInt(killXP * Zalritor.Game.xpCoef) + "xp"));
			Assert.Equal("Kills: 1", hud.txtKillsBlue.text);
			Assert.Equal("Kills: 0", hud.txtKillsRed.text);
			Assert.Equal(1, PhotonNetwork.room.CustomProperties["blueKills"]);
			// her car is down until its respawn, antenna and all
			Assert.False(ann.drivingCar.isActive);
			Assert.False(ann.drivingCar.transform.Find("Antennae").GetComponent<Renderer>().enabled);

			// a capture: the team's flags, a short pause, then the battle goes on
			me.netPlayer.flagWon();
			Engine.Frames(2);
			Assert.Equal(GameState.FlagCaptured, g.gameState);
			Assert.Equal("Flags: 1", hud.txtFlagsBlue.text);
			Assert.Equal(1, PhotonNetwork.room.CustomProperties["blueFlags"]);
			Assert.Equal("1", PhotonNetwork.player.CustomProperties["flagsWon"]);
			int earned = me.getXPearned();
			Assert.True(earned > killXP);
			Until(() => g.gameState == GameState.Battle, 2);

			// time is up: the results, the winners' XP doubled and saved
			Until(() => g.gameState == GameState.Results, 10);
			Assert.Equal("", hud.txtClock.text);
			Engine.Frames(2);
			Assert.True(g.GetComponent<GameManager>().panelResults.activeSelf);
			Assert.Equal("Team BLUE Wins! (x2 XP)", g.GetComponent<GameManager>().resultsMsgTxt.text);
			Transform rows = g.GetComponent<GameManager>().playerResultsParentTF;
			Assert.Equal(new[] { "Driver", "Ann", "Bob" }, rows.Cast<Transform>().Select(r => r.Find("Text_Name").GetComponent<Text>().text));
			Assert.Equal("1", rows.GetChild(0).Find("Text_Kills").GetComponent<Text>().text);
			Assert.Equal(2500 + 2 * earned, phpLogin.curXP);
			Until(() => OnServer(sv => sv.Accounts["racer1"].XP) == 2500 + 2 * earned);
			Assert.StartsWith("Next Round In: ", g.GetComponent<GameManager>().countdownTxt.text);

			// ten seconds on, the next round with the scores back at 0
			Until(() => g.gameState == GameState.Battle, 12);
			Assert.False(g.GetComponent<GameManager>().panelResults.activeSelf);
			Assert.Equal(0, rows.childCount);
			Assert.Equal("Kills: 0", hud.txtKillsBlue.text);
			Assert.Equal(0, me.getXPearned());
			Assert.Equal(0, PhotonNetwork.room.CustomProperties["blueKills"]);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void JoiningAnothersRoomTakesItsClockScoresAndBasesOnTheSmallerTeam()
		{
			LogIn("joiner1");
			var props = new Hashtable
			{
				{ "levelName", "ArenaTDM" }, { "levelReq", 0 }, { "netVersion", 0 }, { "roomNicknames", "Ann  [0],Bob  [0]," },
				{ "curGameState", (int)GameState.Battle }, { "curTimeLeft", 100.0 }, { "blueKills", 3 }, { "redKills", 1 },
				{ "blueFlags", 0 }, { "redFlags", 0 }, { "basePosNum_red", 2 }, { "basePosNum_blue", 2 }, { "flagCapturesDropBothFlags", true }
			};
			PhotonStandIn.AddRoom("Their Room", props, new[] { "levelName", "levelReq", "netVersion", "roomNicknames", "curGameState" }, 12, 1);
			Until(() => RoomButton("Their Room") != null);
			RoomButton("Their Room").GetComponent<Button>().onClick.Invoke();
			Play();
			Until(() => Application.loadedLevelName == "ArenaTDM" && PhotonNetwork.inRoom);
			Assert.False(PhotonNetwork.isMasterClient);
			// one other, on no team yet: the smaller team, blue
			Until(() => Zalritor.Game.s.client != null);
			var g = Zalritor.Game.s;
			Assert.Equal("blue", g.client.teamName);
			Assert.Equal(ArenaMode.TeamDeathMatch, Zalritor.Game.arenaMode);
			// the room's state: the bases where the host put them, its clock and kills
			Near(GameObject.Find("BaseTeam-red-pos2").transform.position, g.baseRed.transform.position);
			Engine.Frames(3);
			Assert.Equal(GameState.Battle, g.gameState);
			Assert.Equal("01:40", g.canvasGame.txtClock.text);
			Assert.Equal("Kills: 3", g.canvasGame.txtKillsBlue.text);
			Assert.False(g.canvasGame.txtFlagsBlue.gameObject.activeSelf);
			PhotonNetwork.room.CustomProperties["curTimeLeft"] = 42.0;
			Engine.Run(1.1f);
			Assert.Equal("00:42", g.canvasGame.txtClock.text);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void JoiningEvenTeamsOfTwoOrMoreChoosesTheTeamOnTheChooser()
		{
			LogIn("joiner2");
			var props = new Hashtable
			{
				{ "levelName", "ArenaTDM" }, { "levelReq", 0 }, { "netVersion", 0 }, { "curGameState", (int)GameState.Battle },
				{ "curTimeLeft", 100.0 }, { "blueKills", 0 }, { "redKills", 0 }, { "blueFlags", 0 }, { "redFlags", 0 }
			};
			PhotonStandIn.AddRoom("Even Room", props, new[] { "levelName", "levelReq", "netVersion", "curGameState" }, 12, 2);
			Until(() => RoomButton("Even Room") != null);
			RoomButton("Even Room").GetComponent<Button>().onClick.Invoke();
			Play();
			Until(() => Application.loadedLevelName == "ArenaTDM" && PhotonNetwork.inRoom);
			Engine.Run(2);
			Assert.Null(Zalritor.Game.s.client);
			GUI.Click("", GUI.drawn.Count(d => d.kind == "Button" && d.text == "") - 1);
			Until(() => Zalritor.Game.s.client != null);
			Assert.Equal("red", Zalritor.Game.s.client.teamName);
			Assert.Empty(Engine.errors);
		}

		/// Clicks a pause menu entry: the pointer over its texture, the mouse button down and up.
		static void ClickMenu(string texture)
		{
			GUI.Drawn d = GUI.drawn.Last(x => x.kind == "Texture" && x.image != null && x.image.name == texture);
			Input.SetMousePosition(new Vector3(d.rect.center.x, Screen.height - d.rect.center.y, 0));
			Engine.Frames(1);
			Input.PressMouse(0);
			Engine.Frames(1);
			Input.ReleaseMouse(0);
			Engine.Frames(1);
			Input.SetMousePosition(new Vector3(Screen.width - 1, Screen.height - 1, 0)); // off the menu
			Engine.Frames(1);
		}

		static void Esc()
		{
			Input.PressKey(KeyCode.Escape);
			Engine.Frames(1);
			Input.ReleaseKey(KeyCode.Escape);
			Engine.Frames(1);
		}

		/// Types the text in the room's chat and sends it with Return.
		static void Say(string text)
		{
			mgChat.s.inputField.text = text;
			Input.PressKey(KeyCode.Return);
			Engine.Frames(1);
			Input.ReleaseKey(KeyCode.Return);
			Engine.Frames(1);
		}

		[Fact]
		public void RoomChatPauseMenuReportAndBackToTheLobby()
		{
			Player me = Host("pauser1");
			Player ann = Join("Ann", "red");
			Engine.Frames(2);

			// the room's chat: mine to all, hers arriving
			Say("gg all");
			Assert.Contains("[Driver] gg all", mgChat.s.messages);
			Assert.Contains(PhotonStandIn.rpcsToOthers, r => r.method == "SendChatMessage" && (string)r.args[0] == "[Driver] gg all");
			PhotonStandIn.DeliverRpc(ann.netPlayer.photonView.owner, ann.netPlayer.photonView, "SendChatMessage", "[Ann] hi Driver");
			Assert.Contains("[Ann] hi Driver", mgChat.s.chatText.text);

			// Esc pauses, Resume goes back to the game
			Esc();
			Assert.True(PauseMenu.isVisible && Zalritor.Game.showMenu);
			ClickMenu("resume");
			Assert.False(PauseMenu.isVisible);

			// Graphics: the chat toggle
			Esc();
			ClickMenu("graphics");
			Assert.Equal(PauseMenuState.GRAPHICS, PauseMenu.s.state);
			Assert.True(Shows("Chat Enabled"));
			GUI.Click("");
			Engine.Frames(1);
			Assert.False(Zalritor.Game.chatEnabled);

			// Report a player: who, then why; the report goes to the server with the room's chat
			ClickMenu("report");
			Assert.Equal(PauseMenuState.REPORT, PauseMenu.s.state);
			Assert.True(GUI.Click("Ann - 0"));
			Engine.Frames(1);
			Assert.True(GUI.Click("Is Cheating"));
			Engine.Frames(1);
			Assert.True(ann.reported);
			Assert.False(PauseMenu.isVisible);
			Until(() => OnServer(sv => sv.Reports.Count) == 1);
			var report = OnServer(sv => sv.Reports[0]);
			Assert.Equal(("cheating", "pauser1", "Ann", "ArenaCTF"), (report["type"], report["login"], report["reportNickname"], "ArenaCTF"));
			Assert.Equal(PhotonNetwork.room.Name, report["room"]);
			Assert.Contains("[Driver] gg all", report["chat"]);

			// To Lobby: out of the room, back in the lobby's list of players, though the server refuses to save a kill's XP
			me.doDamage(ann, -150, Vector3.zero);
			lock (server.Sync) server.BannedLogins.Add("pauser1");
			Esc();
			ClickMenu("toLobby");
			Until(() => Application.loadedLevelName == "Splash" && !PhotonNetwork.inRoom);
			Assert.Contains(PhotonStandIn.rpcsToOthers, r => r.method == "RPCselfDestruct");
			Until(() => OnServer(sv => sv.LobbyPlayers.ContainsKey("pauser1")));
			Assert.True(phpLogin.logged);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void AChatBannedPlayersRoomMessageReachesNoOne()
		{
			Host("muted1", status: 1); // the server's account status 1: banned from chat
			Join("Ann", "red");
			Engine.Frames(2);
			Say("hello all");
			Assert.DoesNotContain("[Driver] hello all", mgChat.s.messages);
			Assert.DoesNotContain(PhotonStandIn.rpcsToOthers, r => r.method == "SendChatMessage");
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void ASpeedingPlayerIsReportedToTheServer()
		{
			Player me = Host("watcher1");
			Zalritor.Game.s.autoReportHackOff = true; // as the titles that watch for speeders set it
			Player ann = Join("Ann", "red");
			PhotonView view = ann.netPlayer.photonView;
			// her car races along at 300 units a second, the pose arriving twice a second
			var pos = new Vector3(1350, 330, 300);
			var vel = new Vector3(0, 0, 300);
			for (int i = 0; i < 26 && OnServer(sv => sv.Reports.Count) == 0; i++)
			{
				PhotonStandIn.DeliverRpc(view.owner, view, "RPCsyncCar", pos, Quaternion.identity, vel, Vector3.zero, 1f, 0f, false);
				Engine.Run(0.5f);
				pos += vel * 0.5f;
			}
			Until(() => OnServer(sv => sv.Reports.Count) == 1);
			var report = OnServer(sv => sv.Reports[0]);
			Assert.Equal(("Speeding", "watcher1", "Ann"), (report["type"], report["login"], report["reportNickname"]));
			Assert.InRange(int.Parse(report["reportSpeed"]), 261, 400);
			Assert.True(ann.reported);
			Assert.False(me.reported);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void ASpeedHackedClockReportsThePlayerItself()
		{
			Host("hasty1");
			Engine.Run(2);
			Assert.Equal(0, OnServer(sv => sv.Reports.Count));
			Engine.speedHack = 2;
			Until(() => OnServer(sv => sv.Reports.Count) == 1, 10);
			var report = OnServer(sv => sv.Reports[0]);
			Assert.Equal(("SpeedHack", "hasty1"), (report["type"], report["login"]));
			Assert.Empty(Engine.errors);
		}
	}
}
