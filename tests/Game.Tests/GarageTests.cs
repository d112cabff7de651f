/*
 * Garage tests start from a fresh account, go through the lobby into the Garage scene, and drive
 * it by invoking uGUI button handlers or by clicking IMGUI shop buttons found in the recorded draw
 * list. Each test then checks the static game state, PlayerPrefs and what is drawn. The shop tests
 * locate a stat's blank − or + button by recomputing its rectangle from MainMenu's layout fields,
 * since those buttons carry no text to search for.
 */
using System;
using System.IO;
using System.Linq;
using ExitGames.Client.Photon;
using Start;
using UnityEngine;
using UnityEngine.UI;
using Zalritor;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
	public class GarageTests : GameTest
	{
		/// Logs in from the lobby (an account with no XP: Game.startCash motor bucks) and waits for the lobby's room list.
		void LogIn(string login)
		{
			server.AddAccount(login, "secret1", "Driver");
			Boot.Start("Splash");
			Engine.Frames(10);
			SignIn(login, "secret1");
			Until(() => phpLogin.logged && PhotonNetwork.connected && RoomButton("[ CREATE NEW ]") != null);
		}

		/// Hosts a new room on the first map (what the map buttons of the lobby do) and enters the garage.
		void ToGarage(string login)
		{
			// createRoom(0) makes this client the host on map index 0; the room itself is only
			// created later, by the map scene.
			LogIn(login);
			SplashUI.s.createRoom(0);
			Until(() => Application.loadedLevelName == "Garage");
			// The two extra frames let the Garage scene's objects start before any button is
			// looked up.
			Engine.Frames(2);
		}

		static void Press(string button)
		{
			// GameObject.Find throws a NullReferenceException here if no active object has that
			// name.
			GameObject.Find(button).GetComponent<Button>().onClick.Invoke();
			Engine.Frames(2);
		}

		/// The shop's − or + button of a stat (1..7) as last drawn, by MainMenu's layout; -1 when not drawn.
		static int ShopButton(int stat, bool plus)
		{
			MainMenu m = MainMenu.s;
			// This mirrors MainMenu's drawing arithmetic, so the comparison below uses exact float
			// equality; if MainMenu's layout changes, this must change with it. The + button sits
			// one statsBtnMinusOV width to the right of the − button.
			float x = m.statsDotsPosStart.x + m.statsDotsDim.x - 10 + m.minusBtnPos.x + (plus ? m.statsBtnMinusOV.width : 0);
			// Stats are rows starting at 1, so stat 1 sits at statsDotsPosStart.y and each further
			// stat adds statsDotsYspace.
			float y = m.statsDotsPosStart.y + (stat - 1) * m.statsDotsYspace - 10 + m.minusBtnPos.y;
			// The result is an index into only the blank-labelled buttons and toggles, in draw
			// order. Shop passes it with an empty label to GUI.Click, so both must count the same
			// controls.
			return GUI.drawn.Where(d => (d.kind == "Button" || d.kind == "Toggle") && d.text == "").ToList()
				.FindIndex(d => d.rect.x == x && d.rect.y == y);
		}

		static void Shop(int stat, bool plus)
		{
			int i = ShopButton(stat, plus);
			Assert.True(i >= 0, "no " + (plus ? "+" : "-") + " button for stat " + stat);
			GUI.Click("", i);
			Engine.Frames(1);
		}

		[Fact]
		public void UpgradesAreBoughtWithMotorBucksKeptPerCarAndRefusedWhenShort()
		{
			ToGarage("shopper");
			Press("Button_Car1");
			// An account with no XP starts with exactly Game.startCash motor bucks on car 1.
			Assert.Equal(Zalritor.Game.startCash, phpLogin.curMotorBucks);
			Assert.True(Shows("$" + Zalritor.Game.startCash));
			// At level 0 there is nothing to refund, so no − button is drawn.
			Assert.Equal(-1, ShopButton(1, false));

			for (int i = 0; i < 4; i++) Shop(1, true); // 10 + 30 + 70 + 150
			Shop(2, true);                              // 10
			// PlayerPrefs keys read here take the form login.car.stat, holding the bought level.
			Assert.Equal(4, PlayerPrefs.GetInt("shopper.1.1"));
			Assert.Equal(1, PlayerPrefs.GetInt("shopper.1.2"));
			// 10 + 30 + 70 + 150 for stat 1, plus 10 for stat 2, comes to 270 spent.
			Assert.Equal(Zalritor.Game.startCash - 270, phpLogin.curMotorBucks);
			Assert.True(Shows("$" + (Zalritor.Game.startCash - 270)));
			// A button that is refused is simply not drawn, so the shortfall shows up as the index
			// -1.
			Assert.Equal(-1, ShopButton(1, true)); // the next level costs 310
			Assert.True(ShopButton(2, true) >= 0);

			Shop(1, false); // refunds the last level's 150
			Assert.Equal(3, PlayerPrefs.GetInt("shopper.1.1"));
			// Refunding the last level's 150 from the 270 spent leaves startCash − 120.
			Assert.Equal(Zalritor.Game.startCash - 120, phpLogin.curMotorBucks);

			Press("Button_Car2");
			// Cash is kept per car: car 2 still has its full startCash, and car 1 gets its own
			// balance back.
			Assert.Equal(Zalritor.Game.startCash, phpLogin.curMotorBucks);
			Press("Button_Car1");
			Assert.Equal(Zalritor.Game.startCash - 120, phpLogin.curMotorBucks);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void ColourButtonPaintsTheCarOnShowSavesTheColourAndThePaintedCarPlays()
		{
			ToGarage("painter");
			Press("Button_Car2");
			Press("Button_Color2");
			mgCar car = Object.FindObjectOfType<mgCar>();
			Assert.Equal(2, car.typeNum);
			// colors is zero-based, so Button_Color2 corresponds to colors[1]. The saved value is
			// the button number 2, under a key built from the login and the car number.
			Assert.Equal(GarageScene.colors[1], car.transform.Find("Body").GetComponent<MeshRenderer>().sharedMaterial.color);
			Assert.Equal(2, PlayerPrefs.GetInt("painter-carColor2"));

			// the painted car plays in the match, the player named
			Play();
			Until(() => Zalritor.Game.s.isPlayLevel && Zalritor.Game.s.client != null);
			Assert.Equal("Driver", Zalritor.Game.s.client.nickname);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void CarChoiceSetsTheCarNumberAndShowsThatCar()
		{
			ToGarage("chooser");
			Press("Button_Car2");
			Assert.Equal(2, Zalritor.Game.chosenCarNum);
			Assert.Equal(2, PlayerPrefs.GetInt("CarChoiceNum"));
			Assert.Equal(2, Object.FindObjectOfType<mgCar>().typeNum);
			Assert.True(Shows("Car 2"));
			Press("Button_Car1");
			Assert.Equal(1, Zalritor.Game.chosenCarNum);
			Assert.Equal(1, Object.FindObjectOfType<mgCar>().typeNum);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void PlayAsksForTheChosenMapOfTheHostedRoom()
		{
			ToGarage("host1");
			Assert.True(MainMenu.pIsHost);
			Assert.StartsWith("Room ", MainMenu.chosenRoomName);
			// Hosting from the lobby only records the room name; PhotonNetwork is not in a room
			// until the map scene loads.
			Assert.False(PhotonNetwork.inRoom); // the map scene creates it

			Press("Button_Play");
			Assert.Equal("ArenaCTF", MainMenu.chosenMapName);
			Assert.True(SplashUI.s.loadingObj.activeSelf);
			// The garage's cash label is no longer drawn once Play has started loading.
			Assert.False(Shows("$"));
			Until(() => Application.loadedLevelName == "ArenaCTF", 5);
		}

		[Fact]
		public void JoiningFromTheRoomListKeepsTheRoomAndItsMapForPlay()
		{
			LogIn("joiner");
			var props = new Hashtable
			{
				{ "curGameState", (int)GameState.Battle }, { "levelReq", 0 }, { "levelName", "ArenaTDM" },
				{ "netVersion", 0 }, { "roomNicknames", "Ann" }
			};
			// The property names are passed as the lobby-listed ones, so the room list can read
			// the state, map and names of rooms.
			PhotonStandIn.AddRoom("Open", props, props.Keys.Cast<string>().ToArray(), 12);
			Until(() => RoomButton("Open") != null);
			RoomButton("Open").GetComponent<Button>().onClick.Invoke();
			Until(() => Application.loadedLevelName == "Garage");
			Engine.Frames(2);
			Assert.False(MainMenu.pIsHost);
			Assert.Equal("Open", MainMenu.chosenRoomName);

			Press("Button_Play");
			// For a joined room, Play takes the map from the room's levelName property rather than
			// from a lobby choice.
			Assert.Equal("ArenaTDM", MainMenu.chosenMapName);
			Assert.Equal("Open", MainMenu.chosenRoomName);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void BackReturnsToTheLobby()
		{
			ToGarage("returner");
			Press("Button_Back");
			Until(() => Application.loadedLevelName == "Splash" && RoomButton("[ CREATE NEW ]") != null);
			Assert.True(phpLogin.logged);
			Assert.True(SplashUI.s.panel_RoomListing.activeSelf);
			Assert.Empty(Engine.errors);
		}
	}
}
