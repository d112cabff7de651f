/*
 * Drives the lobby's panel menu in the Splash scene by invoking button onClick handlers and
 * stepping engine frames. Each test then checks which panels are active, the static game flags,
 * the map and phase locks, and the scene that loads next. Every test first reaches a logged-in
 * lobby through Enter or EnterOnline. Progress is seeded through PlayerPrefs keys prefixed with
 * phpLogin.formLogin before the map panel is opened, because the panel reads them when it opens.
 * The shared static flags are reset both when each test starts and when it is disposed, so test
 * order does not matter.
 */
using System;
using System.Linq;
using Start;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zalritor;
using Xunit;

namespace Game.Tests
{
	/// The lobby's panel menu (MainMenuControler and its panels), played from the Splash scene.
	public class PanelMenuTests : GameTest, IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for every test, so this reset runs before each one.
		/// </summary>
		public PanelMenuTests() => ResetStatics();

		/// <summary>
		/// The class lists IDisposable itself, so this hiding method, not the base one, is what the
		/// interface call reaches; it must chain to base.Dispose.
		/// </summary>
		public new void Dispose()
		{
			// Resets before base teardown so the next test starts from these defaults even if this
			// one failed midway.
			ResetStatics();
			base.Dispose();
		}

		// A new process would start with these; the tests share one.
		static void ResetStatics()
		{
			// The multiplayer test expects chosenPhase to still be 1, and the flag tests expect
			// these starting values, so each field must match.
			Zalritor.Game.isSinglePlayer = false;
			Zalritor.Game.upgradesEnabled = true;
			Zalritor.Game.returnToLobbyState = "";
			Zalritor.Game.chosenPhase = 1;
			MainMenu.pIsHost = false;
		}

		/// <summary>
		/// Looked up by name on every access, so it returns the instance from the most recent
		/// Splash load rather than a destroyed one.
		/// </summary>
		static MainMenuControler Menu => GameObject.Find("PanelMenu").GetComponent<MainMenuControler>();

		static bool Shown(RectTransform panel) => panel.gameObject.activeSelf;

		/// Back in the lobby after a visit to the Profile tab: the panel menu shows a player who is logged in.
		static MainMenuControler BackInTheLobby()
		{
			GameObject.Find("Button_Profile").GetComponent<Button>().onClick.Invoke();
			// Each scene wait is capped at 5, and the two frames after it let the newly loaded
			// scene settle before its objects are queried.
			Until(() => Application.loadedLevelName == "Profile", 5);
			Engine.Frames(2);
			GameObject.Find("Button_Back").GetComponent<Button>().onClick.Invoke();
			Until(() => Application.loadedLevelName == "Splash", 5);
			Engine.Frames(2);
			return Menu;
		}

		/// Boots into the lobby, plays as a guest and comes back to the lobby.
		static MainMenuControler Enter()
		{
			Boot.Start("Splash");
			// Ten frames give the boot sequence time to show the guest button that GUI.Click looks
			// for by its label.
			Engine.Frames(10);
			GUI.Click("Play as Guest");
			Until(() => phpLogin.logged);
			return BackInTheLobby();
		}

		/// Signs in with an account, comes back to the lobby, then Multiplayer.
		MainMenuControler EnterOnline()
		{
			// The 2500 passed here is the value the multiplayer test later feeds to calcLevel to
			// predict curLevel.
			LogIn("AnnRacer", 2500);
			MainMenuControler menu = BackInTheLobby();
			menu.mainPanel.GetComponent<MainPanel>().multiPlayerButton.onClick.Invoke();
			// Waits until the online map panel is active, then allows one more frame before the
			// tests read its buttons.
			Until(() => Shown(menu.mapPanelMP));
			Engine.Frames(1);
			return menu;
		}

		static void Click(GameObject button) => button.GetComponent<Button>().onClick.Invoke();

		static string Text(GameObject go) => go.GetComponent<Text>().text;

		[Fact]
		public void NewGameStartsSinglePlayerOnTheMapPanel()
		{
			MainMenuControler menu = Enter();
			var main = menu.mainPanel.GetComponent<MainPanel>();
			// A fresh guest has no save, so only New Game is offered.
			Assert.True(main.newGame.gameObject.activeSelf);
			Assert.False(main.continueButton.gameObject.activeSelf);
			main.newGame.onClick.Invoke();
			Engine.Frames(2);
			Assert.True(Shown(menu.mapPanel));
			Assert.False(Shown(menu.mainPanel));
			Assert.True(Zalritor.Game.isSinglePlayer && Zalritor.Game.upgradesEnabled);
			Assert.Equal("offline", Zalritor.Game.returnToLobbyState);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void MultiplayerLogsInThenShowsTheOnlineMaps()
		{
			MainMenuControler menu = EnterOnline();
			Assert.True(phpLogin.logged);
			Assert.Equal(Zalritor.Game.calcLevel(2500), phpLogin.curLevel);
			Assert.False(Shown(menu.loadingMsgPanel));
			// Going online clears both flags, which New Game sets.
			Assert.False(Zalritor.Game.isSinglePlayer || Zalritor.Game.upgradesEnabled);
			Assert.Equal("online", Zalritor.Game.returnToLobbyState);
			Assert.Equal(1, Zalritor.Game.chosenPhase);
			// OnServer queries the test server, whose request log must show the login call.
			Assert.True(OnServer(sv => sv.RequestLog.Any(r => r.Contains("playerLogin.php"))));
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void MapCarouselLocksMapsAndPhasesByProgress()
		{
			MainMenuControler menu = Enter();
			// The key is the login, then map number 1, then the suffix. With one phase completed,
			// phases 1 and 2 are playable and phase 3 stays locked.
			PlayerPrefs.SetInt(phpLogin.formLogin + "1-phasesCompleted", 1);
			menu.mainPanel.GetComponent<MainPanel>().newGame.onClick.Invoke();
			Engine.Frames(2);
			var map = menu.mapPanel.GetComponent<MapPanel>();
			Assert.Equal(1, map.curMap);
			Assert.False(map.lockTxt.activeSelf);
			Assert.Equal("Finish primul!", Text(map.phaseDescriptionTxt));

			// phaseBtns is zero-based, so index 2 is phase 3.
			Click(map.phaseBtns[2]); // one phase done: phase 3 is locked
			Assert.True(map.lockTxtPhase.activeSelf);
			Assert.False(map.newRoomBtn.interactable);
			Assert.Equal("", Text(map.phaseDescriptionTxt));
			Click(map.phaseBtns[1]);
			// Index 1, which is phase 2, maps to kPhaseKillAll.
			Assert.Equal(Zalritor.Game.kPhaseKillAll, Zalritor.Game.chosenPhase);
			Assert.True(map.newRoomBtn.interactable);
			Assert.True(map.phaseBtns[1].transform.Find("selectedBG").gameObject.activeSelf);
			Assert.False(map.phaseBtns[2].transform.Find("selectedBG").gameObject.activeSelf);

			// curMap is one-based, so stepping left from 1 wraps to mapNames.Count, and the active
			// screen is mapScreens[curMap - 1]. With N maps, curMap goes from 1 to N and screen
			// N-1 is shown.
			map.arrowL.onClick.Invoke(); // wraps round to the last map, locked: no race done
			int last = Boot.settings.mapNames.Count;
			Assert.Equal(last, map.curMap);
			Assert.Equal(Boot.settings.mapNames[last - 1], Zalritor.Game.chosenMapName);
			Assert.True(map.mapScreens[last - 1].activeSelf && !map.mapScreens[0].activeSelf);
			Assert.True(map.lockTxt.activeSelf);
			Assert.False(map.newRoomBtn.interactable);
			// A locked map hides its phase buttons.
			Assert.False(map.phaseBtns[0].activeSelf);

			// Stepping right from N wraps to 1, and curPhase comes back as 2 from the earlier
			// click on phaseBtns[1].
			map.arrowR.onClick.Invoke(); // back on map 1 with its phase remembered
			Assert.Equal(1, map.curMap);
			Assert.Equal(2, map.curPhase);
			Assert.False(map.lockTxt.activeSelf);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void ANamedPlayerSignsInOnlineWithAKeptSecretNotTheNickname()
		{
			// Because the name is already stored before the boot, the Splash opens straight on
			// mainPanel with no guest click.
			PlayerPrefs.SetString("name", "Ann"); // a player known by name and nickname
			phpLogin.formNickname = "AnnRacer";
			Boot.Start("Splash");
			Engine.Frames(10);
			MainMenuControler menu = Menu;
			Assert.True(Shown(menu.mainPanel));
			menu.mainPanel.GetComponent<MainPanel>().multiPlayerButton.onClick.Invoke();
			// Read right after the click, this is the value the login request was built with.
			string sent = phpLogin.formPassword; // what the login request carries
			Assert.NotEqual("AnnRacer", sent);
			Assert.True(sent.Length >= 16);
		}

		[Fact]
		public void MapPanelOpensOnMap1ForAMapGoneAndKeepsALockedPhaseLocked()
		{
			MainMenuControler menu = Enter();
			// The map key has no map number, while the phase key carries map 1. The value 99 is
			// out of range, so curMap falls back to 1.
			PlayerPrefs.SetInt(phpLogin.formLogin + "-prevMapSelected", 99); // a map the build no longer has
			PlayerPrefs.SetInt(phpLogin.formLogin + "1-prevPhaseSelected", 3); // remembered, but no phase done yet
			menu.mainPanel.GetComponent<MainPanel>().newGame.onClick.Invoke();
			Engine.Frames(2);
			var map = menu.mapPanel.GetComponent<MapPanel>();
			Assert.Equal(1, map.curMap);
			// The remembered phase is restored even though no phase is completed, and the lock
			// stays on.
			Assert.Equal(3, map.curPhase);
			Assert.True(map.lockTxtPhase.activeSelf);
			Assert.False(map.newRoomBtn.interactable);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void GoHostsANewRoomInTheGarage()
		{
			MainMenuControler menu = EnterOnline();
			var map = menu.mapPanelMP.GetComponent<MapPanel>();
			Assert.True(map.newRoomBtn.gameObject.activeSelf);
			// One step right selects the map that the host is later expected to load, ArenaTDM.
			map.arrowR.onClick.Invoke();
			map.newRoomBtn.onClick.Invoke();
			Assert.True(Shown(menu.loadingMsgPanel));
			Until(() => SceneManager.GetActiveScene().name == "Garage");
			Assert.True(MainMenu.pIsHost);
			// A hosted room is named "Room " followed by four digits.
			Assert.Matches("^Room [0-9]{4}$", MainMenu.chosenRoomName);
			Assert.Equal("ArenaTDM", Zalritor.Game.chosenMapName);
			Assert.False(Zalritor.Game.isSinglePlayer);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void RoomButtonJoinsItsRoomInTheGarage()
		{
			MainMenuControler menu = EnterOnline();
			var map = menu.mapPanelMP.GetComponent<MapPanel>();
			// The room name is the button index plus one, so index 1 joins "Room 2".
			GameObject room = map.roomBtns[1];
			Assert.False(room.activeSelf);
			room.SetActive(true); // as a filled room list would show it; no code fills it
			Engine.Frames(1);
			// Once a room button is visible, the frame that follows hides the new-room button.
			Assert.False(map.newRoomBtn.gameObject.activeSelf);
			Click(room);
			Until(() => SceneManager.GetActiveScene().name == "Garage");
			Assert.False(MainMenu.pIsHost);
			Assert.Equal("Room 2", MainMenu.chosenRoomName);
			Assert.Equal("ArenaCTF", Zalritor.Game.chosenMapName);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void PanelsSwitchOneAtATime()
		{
			MainMenuControler menu = Enter();
			var main = menu.mainPanel.GetComponent<MainPanel>();
			main.settingsButton.onClick.Invoke();
			Assert.True(Shown(menu.settingsPanel));
			Assert.False(Shown(menu.mainPanel));
			// cPanel tracks the panel on show, which is slid to x 0.
			Assert.Same(menu.settingsPanel, menu.cPanel);
			Assert.Equal(0, menu.settingsPanel.localPosition.x);
			Click(menu.settingsPanel.Find("Button_Back").gameObject);
			Assert.True(Shown(menu.mainPanel));
			Assert.False(Shown(menu.settingsPanel));

			main.loadButton.onClick.Invoke();
			Engine.Frames(1);
			Assert.True(Shown(menu.loadPanel));
			menu.loadPanel.GetComponent<LoadPanel>().backBtn.onClick.Invoke();
			Assert.True(Shown(menu.mainPanel));
			Assert.False(Shown(menu.loadPanel));
			Assert.Same(menu.mainPanel, menu.cPanel);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void LoadSlotContinuesTheSavedSinglePlayerGame()
		{
			MainMenuControler menu = Enter();
			// One race done opens map 2's lock, and prevMapSelected 2 makes the panel open on it.
			PlayerPrefs.SetInt(phpLogin.formLogin + "-numberOfRacesDone", 1);
			PlayerPrefs.SetInt(phpLogin.formLogin + "-prevMapSelected", 2);
			menu.mainPanel.GetComponent<MainPanel>().loadButton.onClick.Invoke();
			Engine.Frames(1);
			var load = menu.loadPanel.GetComponent<LoadPanel>();
			load.saveSlots[0].onClick.Invoke(); // "Gol": an empty slot does nothing
			Assert.True(Shown(menu.loadPanel));

			// A saved race in slot 2 (nothing in the code writes the slots yet).
			load.saveSlots[1].transform.Find("raceField").GetComponent<Text>().text = "ArenaTDM";
			// A slot whose raceField has text continues single-player on the map panel.
			load.saveSlots[1].onClick.Invoke();
			Engine.Frames(2);
			Assert.True(Shown(menu.mapPanel));
			Assert.True(Zalritor.Game.isSinglePlayer);
			var map = menu.mapPanel.GetComponent<MapPanel>();
			Assert.Equal(2, map.curMap);
			Assert.False(map.lockTxt.activeSelf);
			Assert.Empty(Engine.errors);
		}
	}
}
