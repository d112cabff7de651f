using System.Linq;
using ExitGames.Client.Photon;
using Start;
using UnityEngine;
using UnityEngine.UI;
using Zalritor;
using Xunit;

namespace Game.Tests
{
	public class LobbyTests : GameTest
	{
		/// <summary>
		/// Unlike the base LogIn, this waits only for login and the connection, not for the room
		/// list. That lets a test add rooms before the list fills.
		/// </summary>
		void LogIn()
		{
			server.AddAccount("tester1", "secret1", "Tester", 2500);
			Boot.Start("Splash");
			Engine.Frames(10);
			SignIn("tester1", "secret1");
			Until(() => phpLogin.logged && PhotonNetwork.connected);
		}

		static Hashtable RoomProps(int state, int levelReq, int netVersion = 0) => new Hashtable
		{
			{ "curGameState", state }, { "levelReq", levelReq }, { "levelName", "ArenaCTF" },
			{ "netVersion", netVersion }, { "roomNicknames", "Ann,Bob" }
		};

		/// <summary>
		/// These property names match RoomProps' keys; they are the ones exposed to the lobby list,
		/// so the filters below can read them.
		/// </summary>
		static readonly string[] listed = { "curGameState", "levelReq", "levelName", "netVersion", "roomNicknames" };

		[Fact]
		public void RoomListShowsOpenRoomsFindListsPlayersAndJoinLeadsToTheGarage()
		{
			LogIn();
			// This is the only room meant to show: it is in battle, needs level 0 and has
			// netVersion 0.
			PhotonStandIn.AddRoom("Open", RoomProps((int)GameState.Battle, 0), listed, 12, 2);
			// Each of the next three rooms differs from "Open" in exactly one property — the net
			// version, a game state that is not Battle, or a level requirement above the tester's
			// — and each must be hidden.
			PhotonStandIn.AddRoom("Newer", RoomProps((int)GameState.Battle, 0, 99), listed, 12);
			PhotonStandIn.AddRoom("Starting", RoomProps(0, 0), listed, 12);
			PhotonStandIn.AddRoom("Veterans", RoomProps((int)GameState.Battle, 50), listed, 12);
			Until(() => RoomButton("Open") != null);
			Assert.Equal("2 / 10", RoomButton("Open").Find("Text_Players").GetComponent<Text>().text);
			Assert.Null(RoomButton("Newer"));
			Assert.Null(RoomButton("Starting"));
			Assert.Null(RoomButton("Veterans"));
			// The create entry may arrive a refresh after the rooms, so it is waited for
			// separately.
			Until(() => RoomButton("[ CREATE NEW ]") != null);

			SplashUI.s.bFind.onClick.Invoke();
			// The Find view lists a row per player, from the room's comma-separated roomNicknames,
			// so "Bob" appears as a row's Text_Players.
			Until(() => RoomButton("Bob") != null);

			SplashUI.s.bLobby.onClick.Invoke();
			Until(() => RoomButton("Open") != null);
			RoomButton("Open").GetComponent<Button>().onClick.Invoke();
			Until(() => Application.loadedLevelName == "Garage");
			Assert.Equal("Open", MainMenu.chosenRoomName);
			Assert.False(MainMenu.pIsHost);
			// Joining a listed room takes its map from the room's levelName property.
			Assert.Equal("ArenaCTF", Zalritor.Game.chosenMapName);
		}

		[Fact]
		public void CreateRoomPicksTheMapAndHostsFromTheGarage()
		{
			LogIn();
			Until(() => RoomButton("[ CREATE NEW ]") != null);
			RoomButton("[ CREATE NEW ]").GetComponent<Button>().onClick.Invoke();
			Assert.True(SplashUI.s.panel_createRoom.activeSelf);
			SplashUI.s.createRoom(1);
			Until(() => Application.loadedLevelName == "Garage");
			Assert.True(MainMenu.pIsHost);
			Assert.StartsWith("Room ", MainMenu.chosenRoomName);
			// createRoom's argument indexes the map list: 1 is ArenaTDM, while 0 (used elsewhere)
			// is ArenaCTF.
			Assert.Equal("ArenaTDM", Zalritor.Game.chosenMapName);
		}

		[Fact]
		public void LobbyChatAndPlayersGoThroughTheServer()
		{
			LogIn();
			Until(() => OnServer(sv => sv.LobbyPlayers.ContainsKey("tester1")));
			Until(() => SplashUI.s.tLobbyNicknames.text.Contains("Tester"));
			InputField input = mgChat.s.inputField;
			input.text = "hello racers";
			// Return sends what is in the input field; the server should store it prefixed with
			// the nickname in brackets.
			Input.PressKey(KeyCode.Return);
			Until(() => OnServer(sv => sv.ChatLines.Any(l => l.Contains("[Tester] hello racers"))));
			// The line is written under the server's lock, as its request threads read the same
			// list; the client should pick it up on a later poll, hence the longer 15-second wait.
			lock (server.Sync) server.ChatLines.Add("[3] [Bob] hi Tester");
			Until(() => mgChat.s.chatText.text.Contains("[Bob] hi Tester"), 15);
		}

		[Fact]
		public void LeadersAndNewsTabsShowTheServersLists()
		{
			server.AddAccount("champ", "secret1", "Champ", 90000).CountryCode = "FR";
			server.News = "Season two starts";
			LogIn();
			SplashUI.s.bLeaders.onClick.Invoke();
			// There are two rows: "champ" and the signed-in tester1, with Champ's 90000 XP ranking
			// first.
			Until(() => SplashUI.s.leaderBtnsParentTF.childCount == 2);
			Transform first = SplashUI.s.leaderBtnsParentTF.GetChild(0);
			Assert.Equal("Champ", first.Find("Text_Name").GetComponent<Text>().text);
			Assert.Equal("1", first.Find("Text_Rank").GetComponent<Text>().text);
			// The shown XP is the stored value divided by ten, so 90000 appears as "9,000".
			Assert.Equal("9,000", first.Find("Text_XP").GetComponent<Text>().text);
			Assert.Equal("FR", first.Find("Image_Flag").GetComponent<Image>().sprite.name);

			SplashUI.s.bNews.onClick.Invoke();
			Until(() => SplashUI.s.newsText.text.Contains("Season two starts"));
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void ResolutionChoiceAppliesInFullScreenAndQuitEnds()
		{
			Boot.Start("Splash");
			Engine.Frames(5);
			Dropdown choice = SplashUI.s.ResolutionD;
			Resolution[] wide = Zalritor.Game.s.screenResolutions;
			Assert.Equal(wide.Length, choice.options.Count);
			Assert.True(wide.Length > 1);
			Screen.fullScreen = true;
			choice.value = 0;
			// The preference stores the chosen index plus one, so index 0 is saved as 1.
			Assert.Equal(1, PlayerPrefs.GetInt("ScreenResIndexPlusOneZalritorWars"));
			Assert.Equal(wide[0].width, Screen.width);
			Assert.Equal(wide[0].height, Screen.height);

			SplashUI.s.bQuit.onClick.Invoke();
			Assert.True(Engine.quitRequested);
		}

		[Fact]
		public void ButtonLabelsAndCursorFollowThePointer()
		{
			Boot.Start("Splash");
			Engine.Frames(2);
			Button quit = SplashUI.s.bQuit;
			Text label = quit.GetComponentInChildren<Text>();
			Color orig = label.color;
			Assert.NotEqual(Color.white, orig);
			// The handlers are called directly with a bare PointerEventData, rather than going
			// through an EventSystem raycast.
			var pointer = new UnityEngine.EventSystems.PointerEventData(null);
			foreach (var h in quit.GetComponents<UnityEngine.EventSystems.IPointerEnterHandler>()) h.OnPointerEnter(pointer);
			Assert.Equal(Color.white, label.color);
			Assert.Same(Zalritor.Game.s.cursorHover, Cursor.texture);
			foreach (var h in quit.GetComponents<UnityEngine.EventSystems.IPointerExitHandler>()) h.OnPointerExit(pointer);
			Assert.Equal(orig, label.color);
			// Leaving the button restores the label's own colour and clears the cursor texture to
			// the default.
			Assert.Null(Cursor.texture);
			quit.interactable = false;
			// The gray for a disabled button only appears after a frame, so it is checked after
			// one update.
			Engine.Frames(1);
			Assert.Equal(Color.gray, label.color);
		}

		[Fact]
		public void SponsorLinkLightsUpAndOpensTheSponsorsSite()
		{
			Boot.Start("Splash");
			Engine.Frames(2);
			GameObject link = GameObject.Find("SponsorLink");
			Renderer look = link.GetComponent<Renderer>();
			Assert.NotEqual(Color.white, look.material.color);
			// Hovering is simulated by placing the mouse at the link's projected screen position.
			Input.SetMousePosition(Camera.main.WorldToScreenPoint(link.transform.position));
			Engine.Frames(2);
			Assert.Equal(Color.white, look.material.color);
			var output = new System.IO.StringWriter();
			System.IO.TextWriter stdout = System.Console.Out;
			// The URL opening is observed through what it writes to Console. Standard output is
			// restored in finally, so a failing click does not swallow later tests' output.
			System.Console.SetOut(output);
			try
			{
				Input.PressMouse(0);
				Engine.Frames(2);
				Input.ReleaseMouse(0);
				Engine.Frames(2);
			}
			finally { System.Console.SetOut(stdout); }
			Assert.Contains("OpenURL: http://" + Zalritor.Game.sponsor, output.ToString());
		}

		[Fact]
		public void LoadSceneShowsTheLoaderThenLoads()
		{
			Boot.Start("Splash");
			Engine.Frames(2);
			LoadScene.s.loadSceneName("Garage");
			Assert.True(SplashUI.s.loadingObj.activeSelf);
			// Loading is delayed: after 0.3 s the loader is showing but the scene is still Splash,
			// and it must reach Garage within a further second.
			Engine.Run(0.3f);
			Assert.Equal("Splash", Application.loadedLevelName);
			Until(() => Application.loadedLevelName == "Garage", 1);
		}
	}
}
