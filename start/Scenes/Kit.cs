using System;
using UnityEngine;
using UnityEngine.UI;
using Zalritor;

namespace Start
{
	/// Builds the objects of a scene the way the editor would have saved them.
	public static class Kit
	{
		public static GameObject Obj(string name, Transform parent = null, params Type[] components)
		{
			var go = new GameObject(name);
			if (parent != null) go.transform.SetParent(parent, false);
			foreach (Type t in components) go.AddComponent(t);
			return go;
		}

		public static GameObject Obj(string name, Vector3 position, Transform parent = null, params Type[] components)
		{
			GameObject go = Obj(name, parent, components);
			go.transform.position = position;
			return go;
		}

		/// The persistent settings holder, in every scene so that each can be played on its own.
		public static GameData GameData()
		{
			var data = Obj("GameData").AddComponent<GameData>();
			data.settings = Boot.settings;
			return data;
		}

		public static Camera MainCamera(Vector3 position)
		{
			GameObject go = Obj("Main Camera", position, null, typeof(Camera), typeof(AudioListener));
			go.tag = "MainCamera";
			return go.GetComponent<Camera>();
		}

		public static Text Text(string name, Transform parent, string text = "")
		{
			var t = Obj(name, parent).AddComponent<Text>();
			t.text = text;
			return t;
		}

		/// A uGUI button with its "Text" child, as the editor makes one.
		public static Button Button(string name, Transform parent, string label = "")
		{
			var b = Obj(name, parent).AddComponent<Button>();
			Text(nameof(Text), b.transform, label);
			return b;
		}

		public static GameObject Panel(string name, Transform parent) => Obj(name, parent, typeof(RectTransform));

		/// The "Game" object with its managers, Game first: its Awake sets Game.s and the statics
		/// the others read.
		public static Game Managers(GUISkin skin, bool withGameManager = true)
		{
			GameObject game = Obj("Game");
			var g = game.AddComponent<Game>();
			// the blank placeholder clips of the lists the game picks its sounds from (RandomSound, DoorHingeAudio)
			g.sndHitBlasts = g.sndHitBlastMix = new[] { AudioClip.Create("hitBlast", 44100, 1, 44100, false) };
			game.AddComponent<GameManager>().enabled = withGameManager;
			game.AddComponent<PhotonView>();
			game.AddComponent<CarManager>();
			game.AddComponent<BotManager>();
			game.AddComponent<DebriManager>().skidChunkPrefab = Engine.Prefab("SkidChunk", typeof(Rigidbody));
			game.AddComponent<mgChat>().customSkin = skin;
			MainMenu menu = game.AddComponent<MainMenu>();
			menu.customSkin = skin;
			menu._carColorChoices = GarageScene.colors; // each scene's MainMenu holds the colours its Awake shares
			game.AddComponent<phpLogin>().customSkin = skin;
			game.AddComponent<GameAudio>().doorHingeClips = new[] { AudioClip.Create("doorHinge", 44100, 1, 44100, false) };
			return g;
		}

		/// A play level's start: the settings, the camera with the message lines Game.inform copies, and the
		/// managers with the game skin.
		public static Game PlayLevel(Vector3 cameraPosition)
		{
			GameData();
			Camera cam = MainCamera(cameraPosition);
			Obj("infoTxt", cam.transform, typeof(MeshRenderer), typeof(TextMesh));
			Obj("infoTxtBottom", cam.transform, typeof(MeshRenderer), typeof(TextMesh));
			var skin = ScriptableObject.CreateInstance<GUISkin>();
			skin.name = "GameSkin";
			Game g = Managers(skin);
			g.isPlayLevel = true;
			return g;
		}

		/// A mode's HUD in place of the arena's CanvasGame on the game's canvas, the CanvasGame fields kept.
		public static T ModeHud<T>(Game g) where T : CanvasGame
		{
			CanvasGame old = g.canvasUI.GetComponent<CanvasGame>();
			var hud = g.canvasUI.AddComponent<T>();
			foreach (System.Reflection.FieldInfo f in typeof(CanvasGame).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
				if (f.DeclaringType == typeof(CanvasGame)) f.SetValue(hud, f.GetValue(old));
			UnityEngine.Object.DestroyImmediate(old);
			return hud;
		}

		/// The chat box mgChat keeps: its scroll view with the text and scrollbar, and the input line.
		public static void ChatBox(mgChat chat, Transform parent)
		{
			GameObject chatPanel = Panel("Panel_Chat", parent);
			GameObject view = Obj("ScrollView_Chat", chatPanel.transform, typeof(RectTransform), typeof(Image), typeof(ScrollRect));
			chat.scrollRect = view.GetComponent<ScrollRect>();
			chat.scrollRect.verticalScrollbar = Obj("Scrollbar Vertical", view.transform, typeof(RectTransform), typeof(Image), typeof(Scrollbar)).GetComponent<Scrollbar>();
			chat.chatText = Text("Text_Chat", Panel("Content", Panel("Viewport", view.transform).transform).transform);
			chat.inputField = Obj("InputField_Chat", chatPanel.transform, typeof(RectTransform), typeof(Image), typeof(InputField)).GetComponent<InputField>();
			Text(nameof(Text), chat.inputField.transform);
		}

		/// The player's panel (nickname, level, rank, XP, need, the XP slider) that SplashUI.updateUI fills.
		public static Transform PlayerPanel(SplashUI ui, Transform parent)
		{
			ui.panel_PlayerInfo = Panel("Panel_PlayerInfo", parent);
			Transform info = ui.panel_PlayerInfo.transform;
			ui.tNickname = Text("Text_Nickname", info);
			ui.tLevel = Text("Text_Level", info);
			ui.tRank = Text("Text_Rank", info);
			ui.tXP = Text("Text_XP", info);
			ui.tNeed = Text("Text_Need", info);
			ui.slider_XP = Obj("Slider_XP", info, typeof(RectTransform), typeof(Slider)).GetComponent<Slider>();
			return info;
		}
	}
}
