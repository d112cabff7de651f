using System.Linq;
using UnityEngine;
using Zalritor;

namespace Start
{
	/// The other worlds: map scenes for a circuit, a city, a generative map and a planet, and the road editor's
	/// edit mode, each the map scene (MapScene.Build) with the map prefab (MapPrefab.Make) set for its road type.
	public static class Worlds
	{
		public static void Register()
		{
			Engine.RegisterScene("Circuit", () => Build(Circuit()));
			Engine.RegisterScene("City", () => Build(City()));
			Engine.RegisterScene("Generative", () => Build(Generative()));
			Engine.RegisterScene("Planet", BuildPlanet);
		}

		/// The road editor's edit mode: after the maps, as it is no map of mapNames. Its car on the "Player" spawn makes
		/// Game.Start play it offline, single player (RoadEditor.isActive then freezes the car).
		public static void RegisterEditor() => Engine.RegisterScene("RoadEditor", () =>
		{
			// the edited map stands in the scene, before the Game: its RoadEditor is on when Game.Start makes the client
			GameObject map = RoadEditorMap();
			Object.Instantiate(map);
			Game g = Build(map);
			g.GetComponent<GameManager>().mapManagers = new GameObject[0];
			Object.DestroyImmediate(g.GetComponent<Optimizer>()); // GameManager.startGame, at Game.Start, would start it on a tile not yet made
			Vector3 spawn = new Vector3(1350, 600, 1350);
			Kit.Obj("PlayerSpawn", spawn).tag = "Player";
			Object.Instantiate(Boot.settings.carPrefabs[0], spawn, Quaternion.identity);
		});

		/// The map scene with the map prefab at every map number up to the chosen one (GameManager.doStart takes
		/// mapManagers[chosenMapID - 1]); the quality optimizer GameManager starts with the game; the sky with its
		/// time of day and the materials it turns to night; a screen playing the video.
		static Game Build(GameObject map)
		{
			Game g = MapScene.Build(PlayMode.Arena, ArenaMode.TeamDeathMatch, map);
			var gm = g.GetComponent<GameManager>();
			gm.mapManagers = Enumerable.Repeat(map, Mathf.Max(1, ClientData.chosenMapID)).ToArray();
			gm.playerPrefab = PlayerPrefab.prefab; // the arena's player, no bots and HUD (MapScene.Arena)
			g.GetComponent<BotManager>().totalBots = 0;
			ArenaHud.Build(g, gm);
			g.gameObject.AddComponent<Optimizer>();

			var sky = new GameObject("Sky");
			sky.AddComponent<uSkyManager>();
			sky.AddComponent<uSky.uSkyTimeManager>();
			var night = sky.AddComponent<NightTexture>();
			night.materials = new[] { new Material(Shader.Find("Standard")) { name = "Windows" } };
			night.dayTextures = new Texture[] { new Texture2D(4, 4) { name = "WindowsDay" } };
			night.nightTextures = new Texture[] { new Texture2D(4, 4) { name = "WindowsNight" } };

			var screen = new GameObject("VideoScreen");
			screen.AddComponent<MeshRenderer>();
			screen.AddComponent<UnityEngine.Video.VideoPlayer>().playOnAwake = false;
			screen.AddComponent<VideoStream>();
			return g;
		}

		/// A closed circuit around the middle of a single tile.
		public static GameObject Circuit()
		{
			GameObject map = MapPrefab.Make();
			map.name = "MapCircuit";
			map.GetComponent<MapManager>().roadType = RoadType.Circuit;
			return map;
		}

		/// A city: a grid of intersections 2 × gridSize apart, the roads between them and buildings beside them.
		public static GameObject City()
		{
			// the finer heightmap (21 m cells) lets the narrower city roads sink into the ground
			GameObject map = MapPrefab.Make(128);
			map.name = "MapCity";
			var mm = map.GetComponent<MapManager>();
			mm.roadType = RoadType.City;
			mm.gridSize = 128;
			var road = map.GetComponent<ProcRoad>();
			road.width = 60;
			road.isectSteps = 4;
			return map;
		}

		/// The generative map: the graph's RoadGenerator shapes the tiles, no paved road.
		public static GameObject Generative()
		{
			GameObject map = MapPrefab.Make();
			map.name = "MapGenerative";
			var mm = map.GetComponent<MapManager>();
			mm.roadType = RoadType.Generative;
			// endless: the tiles around the camera (MapMagic's range) instead of flat extensions, the origin following the player
			mm.extendSingleTerrain = false;
			mm.centerOnPlayerDist = 2000;
			map.GetComponentInChildren<MapMagic.MapMagic>().generateInfinite = true;
			return map;
		}

		/// The planet: six cube-face tiles, generative, stitched side to side and meshed onto the planet.
		public static GameObject PlanetMap()
		{
			GameObject map = MapPrefab.Make();
			map.name = "MapPlanet";
			var mm = map.GetComponent<MapManager>();
			mm.planetMode = true;
			mm.roadType = RoadType.Generative;
			mm.extendSingleTerrain = false;
			map.GetComponentInChildren<MapMagic.MapMagic>().terrains.Nail(new MapMagic.Coord(0, 0)); // the pinned first tile, before the room is joined
			return map;
		}

		/// The planet scene: the map scene with the planet's gravity and atmosphere (mgPlanet, found by Game) at
		/// the planet's centre, where PlanetManager lifts the meshed faces (y = 3000).
		public static void BuildPlanet()
		{
			Build(PlanetMap());
			GameObject p = new GameObject("Planet");
			p.transform.position = Vector3.up * 3000;
			mgPlanet planet = p.AddComponent<mgPlanet>();
			planet.gravityEnabled = true;
			planet.radius = 1350;
			planet.mass = 1e6f;
			planet.atmosphereHeight = 200;
		}

		/// The road editor's edit mode: the tile shown at once, a top-down camera, a click places an intersection.
		public static GameObject RoadEditorMap()
		{
			GameObject map = MapPrefab.Make();
			map.name = "MapRoadEditor";
			map.AddComponent<RoadEditor>();
			var mm = map.GetComponent<MapManager>();
			mm.startInEditMode = true;
			mm.roadType = RoadType.City;
			mm.extendSingleTerrain = false;
			map.GetComponent<ProcRoad>().width = 40;
			return map;
		}
	}
}
