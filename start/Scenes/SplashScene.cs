using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zalritor;

namespace Start
{
	/// "Splash": the lobby, with the login form (phpLogin's IMGUI), the lobby canvas (SplashUI with
	/// MainMenu's room list, leaders and news), the lobby chat (mgChat) and the country flag and globe.
	public static class SplashScene
	{
		public static void Build()
		{
			Kit.GameData();
			Camera cam = Kit.MainCamera(new Vector3(0, 0, -10));
			Kit.Obj("EventSystem", null, typeof(EventSystem));
			var skin = ScriptableObject.CreateInstance<GUISkin>();
			skin.name = "LobbySkin";

			// The match manager stays off in the lobby: its Start sends a player who is not logged
			// in back to "Splash" after 0.5 s (GameManager.doStart), which would reload the lobby
			// under the login form again and again; it only runs in the match scenes.
			Game g = Kit.Managers(skin, false);
			g.name = "Photon"; // where MainMenuControler finds the phpLogin (beside MainMenu, as MainMenu looks it up)
			mgChat chat = g.GetComponent<mgChat>();

			GameObject canvas = Kit.Obj("Canvas", null, typeof(RectTransform), typeof(Canvas));
			g.canvasUI = canvas;
			var ui = canvas.AddComponent<SplashUI>();
			Transform c = canvas.transform;

			// Before login: the panel behind the IMGUI form, with the guest button (wired in the
			// editor to what SplashUI.setTab("PlayAsGuest") does).
			ui.panel_login = Kit.Panel("Panel_Login", c);
			ui.bPlayAsGuest = Btn("Button_PlayAsGuest", ui.panel_login.transform, "Play As Guest");
			ui.bPlayAsGuest.onClick.AddListener(() => phpLogin.s.playAsGuest());
			GameObject loginPanel = ui.panel_login;
			ui.bPlayAsGuest.onClick.AddListener(() => loginPanel.SetActive(false));

			// The player's panel (nickname, level, rank, XP), shown once logged in.
			Transform info = Kit.PlayerPanel(ui, c);
			ui.bEditNickname = Btn("Button_EditNickname", info, "Edit");
			ui.inputField_NewNickname = Kit.Obj("InputField_NewNickname", info, typeof(RectTransform), typeof(Image), typeof(InputField));
			Kit.Text("Text", ui.inputField_NewNickname.transform);
			GameObject nickField = ui.inputField_NewNickname;
			Button editNick = ui.bEditNickname;
			editNick.onClick.AddListener(() => nickField.SetActive(true));
			editNick.onClick.AddListener(() => editNick.gameObject.SetActive(false));
			var nickInput = nickField.GetComponent<InputField>();
			nickInput.onValueChanged.AddListener(_ => ui.newNicknameFieldOnChange());
			nickInput.onEndEdit.AddListener(_ => ui.submitNickname());

			// The tabs; their labels' colour is the "off" colour SplashUI restores.
			ui.panel_Tabs = Kit.Panel("Panel_Tabs", c);
			Transform tabs = ui.panel_Tabs.transform;
			ui.bLobby = Btn("Button_Lobby", tabs, "Lobby");
			ui.bFind = Btn("Button_Find", tabs, "Find");
			ui.bLeaders = Btn("Button_Leaders", tabs, "Leaders");
			ui.bNews = Btn("Button_News", tabs, "News");
			MainMenu menu = g.GetComponent<MainMenu>();
			Btn("Button_Profile", tabs, "Profile").onClick.AddListener(() => menu.setTab("Profile")); // the avatar editor
			foreach (Text t in ui.panel_Tabs.GetComponentsInChildren<Text>(true)) t.color = new Color(0.6f, 0.6f, 0.6f);
			ui.tabTextColor = ui.bLobby.transform.Find("Text").GetComponent<Text>();

			// Tab contents: the room list, the leaders, the news, the new-room map choice.
			ui.panel_RoomListing = Kit.Panel("Panel_RoomListing", c);
			ui.roomBtnsParentTF = ScrollContent(ui.panel_RoomListing.transform);
			ui.panel_leaders = Kit.Panel("Panel_Leaders", c);
			ui.leaderBtnsParentTF = ScrollContent(ui.panel_leaders.transform);
			ui.panel_news = Kit.Panel("Panel_News", c);
			ui.newsText = Kit.Text("Text_News", ui.panel_news.transform);
			ui.panel_createRoom = Kit.Panel("Panel_CreateRoom", c);
			Kit.Text("Text_Title", ui.panel_createRoom.transform, "Choose a Map");
			List<string> maps = Boot.settings != null ? Boot.settings.mapNames : null;
			for (int i = 0; maps != null && i < maps.Count; i++)
			{
				int mapIndex = i;
				Btn("Button_Map" + (i + 1), ui.panel_createRoom.transform, maps[i]).onClick.AddListener(() => SplashUI.s.createRoom(mapIndex));
			}
			ui.roomBtnPrefab = RowPrefab("RoomBtn", true, "Text_Room", "Text_Players", "Text_Map", "Text_Mode");
			ui.leaderBtnPrefab = RowPrefab("LeaderBtn", false, "Text_Rank", "Text_Name", "Text_XP", "Text_Level");
			Engine.Child(ui.leaderBtnPrefab, "Image_Flag", typeof(RectTransform), typeof(Image));

			ui.countryFlagDisplay = Kit.Obj("CountryFlagDisplay", c, typeof(RectTransform));
			Kit.Obj("Image_Flag", ui.countryFlagDisplay.transform, typeof(RectTransform), typeof(Image));
			ui.countryFlagDisplay.SetActive(false);

			// The corner buttons, the version, the counts, the lobby's players and the scene-load overlay.
			ui.bBack = Btn("Button_Back", c, "Back");
			ui.bBack.gameObject.SetActive(false);
			ui.bQuit = Btn("Button_Quit", c, "Quit");
			ui.bFullscreen = Btn("Button_Fullscreen", c, "Fullscreen");
			ui.ResolutionD = Kit.Obj("Dropdown_Resolution", c, typeof(RectTransform), typeof(Image), typeof(Dropdown)).GetComponent<Dropdown>();
			Kit.Text("Label", ui.ResolutionD.transform);
			ui.tVersion = Kit.Text("Text_Version", c);
			ui.playersRoomsTxt = Kit.Text("Text_PlayersRooms", c);
			ui.tLobbyNicknames = Kit.Text("Text_LobbyNicknames", c);
			ui.dbText = Kit.Text("Text_Debug", c);
			ui.loadingObj = Kit.Panel("Loading", c);
			ui.tProg = Kit.Text("Text_Prog", ui.loadingObj.transform, "Loading...");
			ui.loadingObj.SetActive(false);
			PanelMenu.Build(c, g);
			Kit.Obj("SceneLoader", c).AddComponent<LoadScene>().loadingObj = ui.loadingObj;

			// The label hover colours of the corner buttons (their labels in the tabs' grey), and the hand cursor over buttons.
			foreach (Button b in new[] { ui.bQuit, ui.bBack, ui.bFullscreen })
			{
				b.GetComponentInChildren<Text>(true).color = ui.tabTextColor.color;
				var hover = b.gameObject.AddComponent<ButtonTextPointer>();
				hover.hoverClr = Color.white;
				hover.disabledClr = Color.gray;
			}
			g.cursorHover = new Texture2D(2, 2) { name = "CursorHover" };

			// The sponsor's 3D link in front of the camera.
			GameObject sponsor = GameObject.CreatePrimitive(PrimitiveType.Cube);
			sponsor.name = "SponsorLink";
			sponsor.transform.position = new Vector3(3, -2, 0);
			sponsor.AddComponent<BtnSponsorLink>();

			// The lobby chat: a scroll view with its text and scrollbar, and the input line.
			Kit.ChatBox(chat, c);

			// Country detection (IP lookup, flag, "country, continent" label, spinner) and the
			// DPI scale it loads its assets by.
			Kit.Obj("ScreenCtrl", null, typeof(ScreenCtrl));
			GameObject country = Kit.Obj("CountryDetection");
			var data = country.AddComponent<CountryData>();
			data.countryInfo = CountryTable.Load(Boot.DataPath("Data/countries.csv"));
			var detection = country.AddComponent<CountryDetection>();
			detection.countryData = data;
			detection.autoStart = false; // DisplayCountry.Start kicks the detection off
			var spinner = country.AddComponent<LoadingIndicator>();
			spinner.loadingIndicatorTex = ScaledResource("LoadingIndicator", () => new Texture2D(2, 2));
			var display = country.AddComponent<DisplayCountry>();
			display.countryDetection = detection;
			display.loadingIndicator = spinner;
			display.showCountryName = true;
			display.labelStyle = ScaledResource("CountryLabelStyle", () => Style("CountryLabelStyle"));
			display.inputfieldStyle = ScaledResource("CountryInputStyle", () => Style("CountryInputStyle"));

			// The globe with the marker turned to the detected country.
			GameObject globe = Kit.Obj("Globe", new Vector3(0, 0, 20));
			GameObject locator = Kit.Obj("Locator", globe.transform);
			Kit.Obj("Marker", locator.transform).transform.localPosition = new Vector3(0, 0, -5);
			var place = locator.AddComponent<PlaceLocatorOnGlobe>();
			place.countryDetection = detection;
			place.updateAutomatically = true;
			if (Boot.settings != null && Boot.settings.title == "SoccerCow") SoccerScene.StartCanvas(); // the soccer cow title's start button
		}

		/// A uGUI button as the editor makes it: an Image, the Button and its "Text" child.
		static Button Btn(string name, Transform parent, string label)
		{
			Button b = Kit.Button(name, parent, label);
			b.gameObject.AddComponent<Image>();
			return b;
		}

		static Transform ScrollContent(Transform panel)
		{
			GameObject view = Kit.Obj("ScrollView", panel, typeof(RectTransform), typeof(ScrollRect));
			return Kit.Panel("Content", Kit.Panel("Viewport", view.transform).transform).transform;
		}

		/// A list row prefab: an Image (and a Button when clickable) with the named Text children.
		static GameObject RowPrefab(string name, bool button, params string[] texts)
		{
			GameObject row = button ? Engine.Prefab(name, typeof(RectTransform), typeof(Image), typeof(Button))
				: Engine.Prefab(name, typeof(RectTransform), typeof(Image));
			foreach (string t in texts) Engine.Child(row, t, typeof(RectTransform), typeof(Text));
			return row;
		}

		static SingleGUIStyle Style(string name)
		{
			var s = Engine.Prefab(name).AddComponent<SingleGUIStyle>();
			s.style = new GUIStyle { name = name };
			return s;
		}

		/// An asset of the Resources folders "100percent/" and "200percent/" (ScreenCtrl's scales),
		/// found there by name; the scene references the 100 % one.
		static T ScaledResource<T>(string name, Func<T> make) where T : UnityEngine.Object
		{
			T first = null;
			foreach (string scale in new[] { "100percent/", "200percent/" })
			{
				T asset = make();
				asset.name = name;
				Engine.AddResource(scale + name, asset);
				if (first == null) first = asset;
			}
			return first;
		}
	}
}
