using UnityEngine;
using UnityEngine.UI;
using Zalritor;

namespace Start
{
	/// "Race": the race map. A map scene (MapScene.Build) played with PlayMode.Race and GameManagerRace in place of
	/// GameManager, on a flat ground with a circuit: its path points (Paths), the start grid behind the
	/// line, the "FinishBox" trigger across the line, and CanvasRace on the arena's HUD.
	public static class RaceScene
	{
		/// The circuit's corners (x, z), cut at 45° for the cars' speed; the line is at the first, halfway up a straight,
		/// and the path runs about every 100 units.
		static readonly Vector2[] Corners = { new Vector2(0, 0), new Vector2(0, 400), new Vector2(100, 500), new Vector2(300, 500),
			new Vector2(400, 400), new Vector2(400, -400), new Vector2(300, -500), new Vector2(100, -500), new Vector2(0, -400) };

		public static void Build()
		{
			Game g = MapScene.Build(PlayMode.Race, ArenaMode.TeamDeathMatch, null); // no flags in a race
			GameObject game = g.gameObject;
			Object.DestroyImmediate(game.GetComponent<GameManager>());
			var gm = game.AddComponent<GameManagerRace>();
			gm.mapManagers = new GameObject[0];
			gm.playerPrefab = PlayerPrefab.prefab;
			gm.totalLaps = 2;
			gm.baseBotSpeedCoef = 0.9f;
			gm.botSpeedSeparation = 0.02f;
			gm.countdownSecs = 3;
			var bots = game.GetComponent<BotManager>();
			bots.botSpawnDelay = 0;
			bots.blueSpawnTF = bots.redSpawnTF = null; // bots take their places on the grid

			ArenaHud.Build(g, gm);
			RaceHud(g, gm);

			GameObject ground = Kit.Obj("Ground", new Vector3(100, -1, 200), null, typeof(BoxCollider));
			ground.GetComponent<BoxCollider>().size = new Vector3(3000, 2, 3000);
			ground.layer = MapScene.GroundLayer;

			// the path, point 0 on the line, driven clockwise seen from above: up x = 0, back down x = 400
			GameObject paths = Kit.Obj("Paths");
			int n = 0;
			for (int c = 0; c < Corners.Length; c++)
			{
				Vector2 a = Corners[c], b = Corners[(c + 1) % Corners.Length];
				int steps = Mathf.RoundToInt((b - a).magnitude / 100);
				Quaternion rot = Quaternion.LookRotation(new Vector3(b.x - a.x, 0, b.y - a.y));
				for (int i = 0; i < steps; i++)
				{
					Vector2 p = Vector2.Lerp(a, b, (float)i / steps);
					Kit.Obj("Path" + n++, new Vector3(p.x, 0, p.y), paths.transform).transform.rotation = rot;
				}
			}
			paths.AddComponent<Paths>();

			// the grid: two columns behind the line, facing up the first straight
			GameObject grid = Kit.Obj("StartPositions");
			for (int i = 0; i < 8; i++)
				Kit.Obj("StartPos" + (i + 1), new Vector3(i % 2 == 0 ? -8 : 8, 1, -30 - 14 * (i / 2)), grid.transform);
			gm.startPositionsTF = grid.transform;

			// the line: a trigger across the first straight, as wide as the cars stray, with the winner's sparks
			GameObject finish = Kit.Obj("FinishBox", new Vector3(0, 3, 0), null, typeof(BoxCollider), typeof(FinishBox));
			finish.GetComponent<BoxCollider>().isTrigger = true;
			finish.GetComponent<BoxCollider>().size = new Vector3(200, 8, 6);
			Kit.Obj("Sparks", finish.transform, typeof(ParticleSystem)).SetActive(false);
		}

		/// The arena's HUD with CanvasRace in place of CanvasGame (its fields kept): the countdown's info line, and the
		/// results GameManager fills, left through Continue.
		static void RaceHud(Game g, GameManager gm)
		{
			var hud = Kit.ModeHud<CanvasRace>(g);
			hud.infoTxt = Kit.Text("Text_Info", g.canvasUI.transform);
			hud.panelResults = gm.panelResults;
			Button next = Kit.Button("Button_Continue", hud.panelResults.transform, "Continue");
			next.onClick.AddListener(gm.LeaveRoom); // out of the race's room too, as the pause menu's "to lobby"
			next.onClick.AddListener(hud.doResultsContinueBtn);
		}
	}
}
