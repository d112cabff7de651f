using UnityEngine;
using UnityEngine.UI;
using Zalritor;

namespace Start
{
	/// The arena's HUD: the game canvas (Game.canvasUI) with CanvasGame's team kills, flags, clock, FPS and
	/// version, the dashboard (CarDash), the team lists (Infotags), the instructions overlay, the results panel GameManager fills,
	/// the name tags' prefab, and the IMGUI pause menu (PauseMenu) with its art and skin.
	public static class ArenaHud
	{
		public static void Build(Game g, GameManager gm)
		{
			GameObject canvas = Kit.Obj("CanvasGame", null, typeof(RectTransform), typeof(Canvas));
			g.canvasUI = canvas;
			Transform c = canvas.transform;
			var hud = canvas.AddComponent<CanvasGame>();
			hud.panelMoreGames = Kit.Panel("Panel_MoreGames", c);
			hud.panelMoreGames.SetActive(false);
			hud.panelTeamInfo = Kit.Panel("Panel_TeamInfo", c);
			Transform team = hud.panelTeamInfo.transform;
			hud.txtKillsRed = Kit.Text("Text_KillsRed", team);
			hud.txtFlagsRed = Kit.Text("Text_FlagsRed", team);
			hud.txtKillsBlue = Kit.Text("Text_KillsBlue", team);
			hud.txtFlagsBlue = Kit.Text("Text_FlagsBlue", team);
			hud.txtFlagsRed.transform.localPosition = new Vector3(-300, 200, 0);
			hud.txtFlagsBlue.transform.localPosition = new Vector3(300, 200, 0);
			hud.txtKillsRed.transform.localPosition = new Vector3(-300, 170, 0);
			hud.txtKillsBlue.transform.localPosition = new Vector3(300, 170, 0);
			hud.txtClock = Kit.Text("Text_Clock", c);
			hud.tVersion = Kit.Text("Text_Version", c);
			hud.tFPS = Kit.Text("Text_FPS", c);
			hud.bFullscreen = Kit.Button("Button_Fullscreen", c, "Fullscreen");
			hud.flagIconBluePrefab = Engine.Prefab("FlagIconBlue", typeof(RectTransform), typeof(Image));
			hud.flagIconRedPrefab = Engine.Prefab("FlagIconRed", typeof(RectTransform), typeof(Image));

			// the dashboard, whose turbo meter flashes when an orb refills it
			var dash = Kit.Panel("Panel_CarDash", c).AddComponent<CarDash>();
			dash.turboHighlight = Kit.Panel("TurboHighlight", dash.transform);
			dash.turboHighlight.SetActive(false);

			// the players of each team, one line a player (Infotags)
			var tags = canvas.AddComponent<Infotags>();
			tags.panelRedTeam = Kit.Panel("Panel_RedTeam", team).transform;
			tags.panelBlueTeam = Kit.Panel("Panel_BlueTeam", team).transform;
			for (int i = 1; i <= 9; i++)
			{
				Kit.Text("Text_Red" + i, tags.panelRedTeam);
				Kit.Text("Text_Blue" + i, tags.panelBlueTeam);
			}

			// the overlay with the keys, shrinking away once the player starts
			GameObject instructions = Kit.Panel("Panel_Instructions", c);
			Kit.Text("Text_Instructions", instructions.transform, "W/S drive, A/D steer, Shift turbo, Space jump, mouse to aim and fire");
			instructions.AddComponent<InstructionsPanel>();

			// the results: a row a player, the winner's line and the next round's countdown
			gm.panelResults = Kit.Panel("Panel_Results", c);
			gm.resultsMsgTxt = Kit.Text("Text_ResultsMsg", gm.panelResults.transform);
			gm.countdownTxt = Kit.Text("Text_Countdown", gm.panelResults.transform);
			gm.playerResultsParentTF = Kit.Panel("Results", gm.panelResults.transform).transform;
			gm.panelResults.SetActive(false);
			GameObject row = Engine.Prefab("PlayerResult", typeof(RectTransform), typeof(Image));
			Engine.Child(row, "Image_Flag", typeof(RectTransform), typeof(Image));
			foreach (string t in new[] { "Text_Rank", "Text_Name", "Text_Kills", "Text_XP", "Text_XPTotal", "Text_Level" })
				Engine.Child(row, t, typeof(RectTransform), typeof(Text));
			gm.playerResultPrefab = row;

			// the match's IMGUI: the kill banner's "huge" style, the team chooser's art
			gm.customSkin = Skin("MatchSkin", "huge");
			gm.customSkinChooseTeamBlue = Skin("ChooseTeamBlue");
			gm.customSkinChooseTeamRed = Skin("ChooseTeamRed");
			gm.bgChooseTeam = Tex("bgChooseTeam", 400, 420);
			gm.flagIconBlue = Tex("flagIconBlue", 22, 22);
			gm.flagIconRed = Tex("flagIconRed", 22, 22);

			g.nameTextPrefab = Engine.Prefab("NameText", typeof(RectTransform), typeof(Text));
			Pause();
		}

		/// The pause menu (Esc, ` or F1): its buttons are textures drawn at its layout, each with its
		/// hover image, and the skin's styles.
		static void Pause()
		{
			GameObject go = Kit.Obj("PauseMenu", null, typeof(AudioSource));
			var menu = go.AddComponent<PauseMenu>();
			menu.menuBackground = Tex("menuBackground", 400, 600);
			menu.windowBackground = Tex("windowBackground", 520, 420);
			menu.playGame = Tex("playGame", 200, 50);
			menu.playGameOver = Tex("playGameOver", 200, 50);
			menu.resume = Tex("resume", 200, 50);
			menu.resumeOver = Tex("resumeOver", 200, 50);
			menu.toLobby = Tex("toLobby", 200, 50);
			menu.toLobbyOver = Tex("toLobbyOver", 200, 50);
			menu.report = Tex("report", 200, 50);
			menu.reportOver = Tex("reportOver", 200, 50);
			menu.options = Tex("options", 200, 50);
			menu.optionsOver = Tex("optionsOver", 200, 50);
			menu.graphics = Tex("graphics", 200, 50);
			menu.graphicsOver = Tex("graphicsOver", 200, 50);
			menu.greenBar = Tex("greenBar", 200, 5);
			menu.checkOn = Tex("checkOn", 14, 14);
			menu.checkOff = Tex("checkOff", 14, 14);
			menu.whiteMarker = Tex("whiteMarker", 1, 5);
			menu.black = Tex("black", 2, 2);
			menu.overSound = AudioClip.Create("over", 4410, 1, 44100, false);
			menu.clickSound = AudioClip.Create("click", 4410, 1, 44100, false);
			menu.hudSkin = Skin("HudSkin", "TooltipStyle", "AquirisLogo", "UnityLogo", "textField", "Description", "Titles", "Big",
				"CustomBox", "PanelLeft", "PanelRight", "Conect");
		}

		static Texture2D Tex(string name, int w, int h) => new Texture2D(w, h) { name = name };

		static GUISkin Skin(string name, params string[] styles)
		{
			var skin = ScriptableObject.CreateInstance<GUISkin>();
			skin.name = name;
			var list = new GUIStyle[styles.Length];
			for (int i = 0; i < styles.Length; i++) list[i] = new GUIStyle { name = styles[i] };
			skin.customStyles = list;
			return skin;
		}
	}
}
