using UnityEngine;
using UnityEngine.UI;
using Zalritor;

namespace Start
{
	/// "Race": the race map. A map scene (MapScene.Build) played with PlayMode.Race and GameManagerRace in place of
	/// GameManager, on a flat ground with a rectangular circuit: its path points (Paths), the start grid behind the
	/// line, the "FinishBox" trigger across the line, and the race HUD (CanvasRace) on the arena's HUD.
	public static class RaceScene
	{
		/// The circuit's corners (x, z); the line is at the first, the path runs every 100 units.
		static readonly Vector2[] Corners = { new Vector2(0, 0), new Vector2(0, 400), new Vector2(200, 400), new Vector2(200, 0) };

		public static void Build()
		{
			Game g = MapScene.Build(PlayMode.Race, ArenaMode.CaptureTheFlag, null);
			GameObject game = g.gameObject;
			Object.DestroyImmediate(game.GetComponent<GameManager>());
			var gm = game.AddComponent<GameManagerRace>();
			gm.mapManagers = new GameObject[0];
			gm.playerPrefab = PlayerPrefab.prefab;
			gm.totalLaps = 2;
			gm.numBotLookAheadPathPoints = 1;
			gm.baseBotSpeedCoef = 0.9f;
			gm.botSpeedSeparation = 0.02f;
			gm.countdownSecs = 3;
			var bots = game.GetComponent<BotManager>();
			bots.botSpawnDelay = 0;
			bots.blueSpawnTF = bots.redSpawnTF = null; // bots take their places on the grid

			ArenaHud.Build(g, gm);
			RaceHud(g);

			GameObject ground = Kit.Obj("Ground", new Vector3(100, -1, 200), null, typeof(BoxCollider));
			ground.GetComponent<BoxCollider>().size = new Vector3(3000, 2, 3000);
			ground.layer = MapScene.GroundLayer;

			// the path, point 0 on the line, driven clockwise seen from above: up x = 0, back down x = 200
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

			// the line: a trigger across the last straight's end, with the winner's sparks
			GameObject finish = Kit.Obj("FinishBox", new Vector3(0, 3, 0), null, typeof(BoxCollider), typeof(FinishBox));
			finish.GetComponent<BoxCollider>().isTrigger = true;
			finish.GetComponent<BoxCollider>().size = new Vector3(60, 8, 6);
			Kit.Obj("Sparks", finish.transform, typeof(ParticleSystem)).SetActive(false);
		}

		/// The arena's HUD with CanvasRace in place of CanvasGame (its fields kept), and the race's own lines and panels.
		static void RaceHud(Game g)
		{
			var hud = Kit.ModeHud<CanvasRace>(g);
			Transform c = g.canvasUI.transform;
			hud.infoTxt = Kit.Text("Text_Info", c);
			hud.panelStats = Kit.Panel("Panel_RaceStats", c);
			hud.lapTxt = Kit.Text("Text_Lap", hud.panelStats.transform);
			hud.rankTxt = Kit.Text("Text_Rank", hud.panelStats.transform);
			hud.timeTxt = Kit.Text("Text_Time", hud.panelStats.transform);
			hud.panelResults = Kit.Panel("Panel_RaceResults", c);
			hud.resultTxt = Kit.Text("Text_Result", hud.panelResults.transform);
			hud.resultTimeTxt = Kit.Text("Text_ResultTime", hud.panelResults.transform);
			hud.resultXPTxt = Kit.Text("Text_ResultXP", hud.panelResults.transform);
			hud.panelResults.SetActive(false);
		}
	}
}
