using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zalritor;

namespace Start
{
	/// The panel menu of "Splash" (MainMenuControler with its panels): single player and online starts,
	/// the map carousels, the load slots and the name input. Its root runs the controller's Start,
	/// which shows the main panel only to a player it knows (logged in, or a saved name); every panel
	/// starts hidden, so the online lobby (SplashUI/MainMenu) is left as it is.
	public static class PanelMenu
	{
		public static MainMenuControler Build(Transform canvas, Game g)
		{
			GameObject root = Kit.Obj("PanelMenu", canvas, typeof(RectTransform));
			var c = root.AddComponent<MainMenuControler>();
			c.mainMenu = g.GetComponent<MainMenu>();
			Transform r = root.transform;

			GameObject main = Panel("MainPanel", r, out c.mainPanel);
			var mp = main.AddComponent<MainPanel>();
			mp.mainRef = c;
			mp.newGame = Btn("Button_New", main.transform, "New Game");
			mp.continueButton = Btn("Button_Continue", main.transform, "Continue");
			mp.multiPlayerButton = Btn("Button_Multiplayer", main.transform, "Multiplayer");
			mp.settingsButton = Btn("Button_Settings", main.transform, "Settings");
			mp.loadButton = Btn("Button_Load", main.transform, "Load");
			mp.exitButton = Btn("Button_Exit", main.transform, "Exit");
			c.cPanel = c.mainPanel;

			Map(c, Panel("MapPanel", r, out c.mapPanel), false);
			DefendScene.BuyMaps(c.mapPanel); // the defend maps' shop
			Map(c, Panel("MapPanelMP", r, out c.mapPanelMP), true);
			Panel("MsgPanel", r, out c.msgPanel);
			Kit.Text("Text_Loading", Panel("LoadingMsgPanel", r, out c.loadingMsgPanel).transform, "Loading...");
			// The settings panel has no script: its back button is wired in the editor.
			Btn("Button_Back", Panel("SettingsPanel", r, out c.settingsPanel).transform, "Back").onClick.AddListener(() => c.setCPanel(c.mainPanel));

			GameObject load = Panel("LoadPanel", r, out c.loadPanel);
			var lp = load.AddComponent<LoadPanel>();
			lp.mainRef = c;
			lp.backBtn = Btn("Button_Back", load.transform, "Back");
			lp.saveSlots = new Button[3];
			for (int i = 0; i < lp.saveSlots.Length; i++)
			{
				lp.saveSlots[i] = Btn("Slot" + (i + 1), load.transform, "");
				Kit.Text("raceField", lp.saveSlots[i].transform, "Gol"); // "Gol": an empty slot
			}

			GameObject name = Panel("NamePanel", r, out c.namePanel);
			var np = name.AddComponent<NameInputPanel>();
			np.mainRef = c;
			np.nameField = Field("InputField_Name", name.transform);
			np.nickField = Field("InputField_Nick", name.transform);
			np.okButton = Btn("Button_OK", name.transform, "OK");
			np.errorText = Kit.Text("Text_Error", name.transform, "Please enter your name and nickname");
			return c;
		}

		/// A map panel: the map screens of the build's maps, arrows, Go and back; single player adds
		/// the phase buttons (each with its "selectedBG") and the lock texts, online the room buttons.
		static void Map(MainMenuControler c, GameObject panel, bool online)
		{
			Transform t = panel.transform;
			var mp = panel.AddComponent<MapPanel>();
			mp.mainRef = c;
			List<string> maps = Boot.settings != null ? Boot.settings.mapNames : new List<string>();
			mp.mapScreens = new GameObject[maps.Count];
			for (int i = 0; i < maps.Count; i++) mp.mapScreens[i] = Kit.Text("MapScreen_" + maps[i], t, maps[i]).gameObject;
			mp.arrowL = Btn("Button_ArrowL", t, "<");
			mp.arrowR = Btn("Button_ArrowR", t, ">");
			mp.newRoomBtn = Btn("Button_Go", t, "Go");
			mp.exitButton = Btn("Button_Back", t, "Back");
			if (online)
			{
				mp.roomBtns = new GameObject[2];
				for (int i = 0; i < mp.roomBtns.Length; i++)
				{
					Button b = Btn("Button_Room" + (i + 1), t, "Room " + (i + 1));
					b.gameObject.AddComponent<uiJoinBtn>().roomName = "Room " + (i + 1);
					mp.roomBtns[i] = b.gameObject;
				}
				return;
			}
			Kit.Panel("lineBG", t);
			mp.phaseBtns = new GameObject[4];
			for (int i = 0; i < mp.phaseBtns.Length; i++)
			{
				mp.phaseBtns[i] = Btn("Button_Phase" + (i + 1), t, (i + 1).ToString()).gameObject;
				Kit.Panel("selectedBG", mp.phaseBtns[i].transform).SetActive(false);
			}
			mp.lockTxt = Kit.Text("Text_Lock", t, "Locked").gameObject;
			mp.lockTxtPhase = Kit.Text("Text_LockPhase", t, "Locked").gameObject;
			mp.phaseDescriptionTxt = Kit.Text("Text_PhaseDescription", t).gameObject;
		}

		/// A hidden panel and its RectTransform.
		static GameObject Panel(string name, Transform parent, out RectTransform rect)
		{
			GameObject p = Kit.Panel(name, parent);
			rect = p.GetComponent<RectTransform>();
			p.SetActive(false);
			return p;
		}

		static Button Btn(string name, Transform parent, string label)
		{
			Button b = Kit.Button(name, parent, label);
			b.gameObject.AddComponent<Image>();
			return b;
		}

		static InputField Field(string name, Transform parent)
		{
			var f = Kit.Obj(name, parent, typeof(RectTransform), typeof(Image), typeof(InputField)).GetComponent<InputField>();
			Kit.Text("Text", f.transform);
			return f;
		}
	}
}
