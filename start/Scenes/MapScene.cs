using UnityEngine;
using UnityEngine.UI;
using Zalritor;

namespace Start
{
	/// A play map scene: the settings holder, the main camera, the Game object with its managers set up for a
	/// play level, and the map prefab GameManager instantiates (GameManager.mapManagers). The arena, race and
	/// defend scenes build on it with their players, HUD and props.
	public static class MapScene
	{
		public const int GroundLayer = 8, InvisibleLayer = 9, TrackWallLayer = 10;

		/// "ArenaCTF": the first arena map, capture the flag.
		public static void BuildArenaCTF() => Build(PlayMode.Arena, ArenaMode.CaptureTheFlag, MapPrefab.Make());

		public static Game Build(PlayMode playMode, ArenaMode arenaMode, GameObject mapPrefab)
		{
			// the project's layers that the map's code sets by name
			Engine.DefineLayer(GroundLayer, "Ground");
			Engine.DefineLayer(InvisibleLayer, "Invisible");
			Engine.DefineLayer(TrackWallLayer, "TrackWall");

			Kit.GameData();
			Camera cam = Kit.MainCamera(new Vector3(0, 600, 0));
			// the message lines Game.inform copies
			Kit.Obj("infoTxt", cam.transform, typeof(MeshRenderer), typeof(TextMesh));
			Kit.Obj("infoTxtBottom", cam.transform, typeof(MeshRenderer), typeof(TextMesh));
			var skin = ScriptableObject.CreateInstance<GUISkin>();
			skin.name = "GameSkin";
			Game g = Kit.Managers(skin);
			g.isPlayLevel = true;
			g.assignPlayMode = playMode;
			g.assignArenaMode = arenaMode;
			g.hasGarage = true;
			g.GetComponent<GameManager>().mapManagers = new[] { mapPrefab };

			// the in-game chat line mgChat reads
			mgChat chat = g.GetComponent<mgChat>();
			GameObject chatPanel = Kit.Panel("Panel_Chat", Kit.Obj("Canvas_Chat", null, typeof(RectTransform), typeof(Canvas)).transform);
			GameObject view = Kit.Obj("ScrollView_Chat", chatPanel.transform, typeof(RectTransform), typeof(Image), typeof(ScrollRect));
			chat.scrollRect = view.GetComponent<ScrollRect>();
			chat.scrollRect.verticalScrollbar = Kit.Obj("Scrollbar Vertical", view.transform, typeof(RectTransform), typeof(Image), typeof(Scrollbar)).GetComponent<Scrollbar>();
			chat.chatText = Kit.Text("Text_Chat", Kit.Panel("Content", Kit.Panel("Viewport", view.transform).transform).transform);
			chat.inputField = Kit.Obj("InputField_Chat", chatPanel.transform, typeof(RectTransform), typeof(Image), typeof(InputField)).GetComponent<InputField>();
			Kit.Text("Text", chat.inputField.transform);
			return g;
		}
	}
}
