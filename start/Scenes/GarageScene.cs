using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zalritor;

namespace Start
{
	/// "Garage": the upgrade shop (MainMenu's IMGUI), the car on show with its colour buttons
	/// (uiColorBtn) and the car choice, then the map (Play) or back to the lobby (Back).
	public static class GarageScene
	{
		/// The car colours on offer (MainMenu.carColorChoices; uiColorBtn's colorID is 1-based).
		public static readonly Color[] colors =
		{
			Color.red, Color.blue, Color.green, Color.yellow, Color.white, Color.black
		};

		public static void Build()
		{
			Kit.GameData();
			Kit.MainCamera(new Vector3(0, 2, -8));
			Kit.Obj("EventSystem", null, typeof(EventSystem));
			var skin = ScriptableObject.CreateInstance<GUISkin>();
			skin.name = "GarageSkin";
			skin.customStyles = new[] { new GUIStyle { name = "bigBucks" }, new GUIStyle { name = "smallBucks" } };

			// The match manager stays off here as in the lobby: its doStart wants a CanvasGame on
			// canvasUI, the room it makes is left again at once in a scene that is no play level
			// (OnJoinedRoom, then back to "Splash"), and it would name the room's levelName "Garage".
			// The map scene creates or joins the room MainMenu chose.
			Game g = Kit.Managers(skin, false);
			MainMenu menu = g.GetComponent<MainMenu>();
			Shop(menu);

			GameObject canvas = Kit.Obj("Canvas", null, typeof(RectTransform), typeof(Canvas));
			g.canvasUI = canvas;
			var ui = canvas.AddComponent<GarageUI>();
			Transform c = canvas.transform;

			// The player's panel, which phpLogin.updateXPstats refreshes (SplashUI.updateUI).
			Kit.PlayerPanel(ui, c);
			ui.panel_Tabs = Kit.Panel("Panel_Tabs", c);
			ui.tLobbyNicknames = Kit.Text("Text_LobbyNicknames", c); // the lobby's players (mgChat)
			ui.bQuit = Btn("Button_Quit", c, "Quit");
			ui.bQuit.gameObject.SetActive(false);
			ui.loadingObj = Kit.Panel("Loading", c);
			ui.tProg = Kit.Text("Text_Prog", ui.loadingObj.transform, "Loading...");
			ui.loadingObj.SetActive(false);

			// The cars on show, one a car number, the chosen one active (car 1 at first); the flyers after the
			// cars (the defend mode's escape plane and UFO) are no garage's.
			GameObject stand = Kit.Obj("CarStand", Vector3.zero);
			var cars = new List<GameObject>();
			GameObject[] prefabs = Boot.settings != null ? Boot.settings.carPrefabs : null;
			for (int i = 0; prefabs != null && i < prefabs.Length && prefabs[i].GetComponent<mgCar>().carType == CarType.Car; i++)
			{
				GameObject car = Object.Instantiate(prefabs[i], stand.transform.position, stand.transform.rotation);
				car.name = prefabs[i].name;
				// a scene root at the stand, as the car's parts find the car at their root (SuperWheel)
				car.SetActive(i == 0);
				cars.Add(car);
			}

			// The car choice: the car number for the match (and its upgrades), and that car on show.
			Transform choice = Kit.Panel("Panel_Cars", c).transform;
			for (int i = 0; i < cars.Count; i++)
			{
				int carNum = i + 1;
				Btn("Button_Car" + carNum, choice, "Car " + carNum).onClick.AddListener(() =>
				{
					g.setChosenCarNum(carNum);
					for (int k = 0; k < cars.Count; k++) if (k != carNum - 1) cars[k].SetActive(false);
					cars[carNum - 1].SetActive(true);
				});
			}

			// The colour buttons: uiColorBtn paints the car on show and saves the colour.
			Transform paint = Kit.Panel("Panel_Colors", c).transform;
			for (int i = 1; i <= colors.Length; i++)
				Btn("Button_Color" + i, paint, "").gameObject.AddComponent<uiColorBtn>().colorID = i;

			Btn("Button_Play", c, "Play").onClick.AddListener(() => menu.loadChosenMap());
			Btn("Button_Back", c, "Back").onClick.AddListener(() => ui.exitToLobby());

			// The in-room chat box that mgChat keeps (its text, scroll view and input line).
			mgChat chat = g.GetComponent<mgChat>();
			Kit.ChatBox(chat, c);
		}

		/// The upgrade shop's art (blank placeholders: the dots of upgrade levels 0..8 and the −/+
		/// buttons, whose size sets the buttons') and its layout: one row a stat.
		static void Shop(MainMenu menu)
		{
			menu.statsBG = new Texture2D(2, 2) { name = "statsBG" };
			menu.statsDots = new Texture[Game.maxUpgradeLevelPerStat + 1];
			for (int i = 0; i < menu.statsDots.Length; i++) menu.statsDots[i] = new Texture2D(140, 20) { name = "statsDots" + i };
			menu.statsBtnMinusNorm = new Texture2D(30, 30) { name = "statsBtnMinusNorm" };
			menu.statsBtnMinusOV = new Texture2D(30, 30) { name = "statsBtnMinusOV" };
			menu.statsBtnPlusNorm = new Texture2D(30, 30) { name = "statsBtnPlusNorm" };
			menu.statsBtnPlusOV = new Texture2D(30, 30) { name = "statsBtnPlusOV" };
			menu.motorBucksLabelPos = new Vector2(600, 60);
			menu.statsDotsPosStart = new Vector2(600, 140);
			menu.statsDotsDim = new Vector2(140, 20);
			menu.statsDotsYspace = 50;
			menu.minusBtnPos = new Vector2(80, 5);
		}

		/// A uGUI button as the editor makes it: an Image, the Button and its "Text" child.
		static Button Btn(string name, Transform parent, string label)
		{
			Button b = Kit.Button(name, parent, label);
			b.gameObject.AddComponent<Image>();
			return b;
		}
	}
}
