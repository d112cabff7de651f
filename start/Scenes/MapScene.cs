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
		public const int RoadLayer = 13; // RoadPave's road, ground to the wheels and the cows

		/// "ArenaCTF": the first arena map, capture the flag.
		public static void BuildArenaCTF() => Arena(Build(PlayMode.Arena, ArenaMode.CaptureTheFlag, MapPrefab.Make()));

		/// "ArenaTDM": the second arena map, team deathmatch (the same ground, bases without the flags' game).
		public static void BuildArenaTDM() => Arena(Build(PlayMode.Arena, ArenaMode.TeamDeathMatch, MapPrefab.Make()));

		/// The arena match on a map scene: the player prefab GameManager instantiates through Photon, the HUD,
		/// the two teams' bases with their flags, capture triggers, spawns and fireworks, the positions a room may
		/// move them to ("basePos": BaseTeam-<team>-pos<N>, chosen by the host), and the pick-up cars' spawns.
		public static Game Arena(Game g)
		{
			var gm = g.GetComponent<GameManager>();
			gm.playerPrefab = PlayerPrefab.prefab;
			g.playerResetEnabled = true; // R (or X) resets an upturned car
			ArenaHud.Build(g, gm);

			var icon = new Texture2D(22, 22) { name = "BaseIcon" };
			Base("blue", TeamName.Blue, new Vector3(1350, 320, 700), 0, icon);
			Base("red", TeamName.Red, new Vector3(1350, 320, 2000), 180, icon);
			GameObject basePos = Kit.Obj("basePos");
			for (int n = 1; n <= 2; n++)
			{
				float x = n == 1 ? 1350 : 1100;
				Kit.Obj("BaseTeam-blue-pos" + n, new Vector3(x, 320, 700), basePos.transform);
				Kit.Obj("BaseTeam-red-pos" + n, new Vector3(x, 320, 2000), basePos.transform).transform.rotation = Quaternion.Euler(0, 180, 0);
			}
			// the pick-up cars CarManager spawns at "SpawnCar1", "SpawnCar2", ... (a "jet" TypeTag takes its second prefab)
			if (Boot.settings != null && Boot.settings.carPrefabs.Length > 1)
			{
				g.GetComponent<CarManager>().carPrefabs = new[] { Boot.settings.carPrefabs[0], CombatParts.jet };
				Kit.Obj("SpawnCar1", new Vector3(1320, 330, 800), null, typeof(TypeTag)).tag = "SpawnCar";
				GameObject jet = Kit.Obj("SpawnCar2", new Vector3(1380, 330, 1900), null, typeof(TypeTag));
				jet.tag = "SpawnCar";
				jet.GetComponent<TypeTag>().ttag = "jet";
			}
			return g;
		}

		/// A team's base (a scene root: its flag's home is its root): the capture trigger "baseTrig-<team>", the
		/// flag "flag-<team>" with its cloth, trail and tag icon, the team's spawn, the winner's "Fireworks" and the base's tag icon.
		static void Base(string team, TeamName teamName, Vector3 position, float yaw, Texture icon)
		{
			GameObject b = Kit.Obj("BaseTeam-" + team, position);
			b.transform.rotation = Quaternion.Euler(0, yaw, 0);
			GameObject trig = Kit.Obj("baseTrig-" + team, b.transform, typeof(BoxCollider));
			trig.GetComponent<BoxCollider>().isTrigger = true;
			trig.GetComponent<BoxCollider>().size = new Vector3(30, 10, 30);
			Kit.Obj("spawnPos_" + team, b.transform).transform.localPosition = new Vector3(0, 3, 40);

			GameObject fireworks = Kit.Obj("Fireworks", b.transform, typeof(FinishBox));
			Kit.Obj("Sparks", fireworks.transform, typeof(ParticleSystem)).SetActive(false);

			GameObject flag = Kit.Obj("flag-" + team, b.transform);
			flag.transform.localPosition = new Vector3(0, 2, 0);
			var col = flag.AddComponent<SphereCollider>();
			col.isTrigger = true;
			col.radius = 4;
			Kit.Obj("Cloth", flag.transform, typeof(MeshRenderer), typeof(Cloth));
			Kit.Obj("Trail", flag.transform, typeof(ParticleSystem));
			flag.AddComponent<Flag>().teamName = teamName;
			flag.AddComponent<Flagtag>().icon = new Texture2D(22, 22) { name = "FlagIcon" };

			Kit.Obj("Basetag", b.transform).AddComponent<Basetag>().icon = icon;
		}

		public static Game Build(PlayMode playMode, ArenaMode arenaMode, GameObject mapPrefab)
		{
			// the project's layers that the map's code sets by name
			Engine.DefineLayer(GroundLayer, "Ground");
			Engine.DefineLayer(InvisibleLayer, "Invisible");
			Engine.DefineLayer(TrackWallLayer, "TrackWall");
			Engine.DefineLayer(RoadLayer, "Collider_Road");

			Game g = Kit.PlayLevel(new Vector3(0, 600, 0));
			g.assignPlayMode = playMode;
			g.assignArenaMode = arenaMode;
			g.hasGarage = true;
			g.GetComponent<GameManager>().mapManagers = new[] { mapPrefab };

			// the in-game chat line mgChat reads
			mgChat chat = g.GetComponent<mgChat>();
			Kit.ChatBox(chat, Kit.Obj("Canvas_Chat", null, typeof(RectTransform), typeof(Canvas)).transform);
			return g;
		}
	}
}
