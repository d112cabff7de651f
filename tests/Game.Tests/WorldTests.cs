using System;
using System.Linq;
using MapMagic;
using Start;
using UnityEngine;
using Zalritor;
using Xunit;
using MM = MapMagic.MapMagic;

namespace Game.Tests
{
	/// World generation through the "ArenaCTF" map scene: MapMagic's tiles, the infinite road, the zone's
	/// buildings and trees, the finished tile, out-of-bounds and water.
	public class WorldTests : GameTest
	{
		static (Player player, mgCar car) StartMap(Action<MapManager, MM> adjust = null) => StartWorld("ArenaCTF", adjust);

		/// Starts a map scene as a single player offline would have it: map 1, no network, a stand-in player
		/// with its car (the real car prefab comes with the arena match). Before the first frame the map prefab
		/// can be adjusted (it is the scene's own asset).
		internal static (Player player, mgCar car) StartWorld(string scene, Action<MapManager, MM> adjust = null)
		{
			Zalritor.Game.netOff = false;
			Zalritor.Game.isSinglePlayer = false;
			ClientData.chosenMapID = 1;
			Boot.Start(scene);
			Zalritor.Game.netOff = true; // as Game.Start sets it for a map played offline
			Zalritor.Game.playMode = PlayMode.None; // the arena rules (flags, bases, rooms) come with the arena match
			GameObject map = GameManager.s.mapManagers[0];
			adjust?.Invoke(map.GetComponent<MapManager>(), map.GetComponentInChildren<MM>(true));

			var carGO = new GameObject("Car");
			carGO.SetActive(false);
			carGO.AddComponent<Rigidbody>();
			mgCar car = carGO.AddComponent<mgCar>();
			car.tf = carGO.transform;
			car.rb = carGO.GetComponent<Rigidbody>();
			car.rb.constraints = RigidbodyConstraints.FreezeAll;
			var playerGO = new GameObject("Player");
			playerGO.SetActive(false);
			Player player = playerGO.AddComponent<Player>();
			PlayerEntity entity = playerGO.AddComponent<PlayerEntity>();
			entity.init();
			entity.player = player;
			player.curEntity = entity;
			player.drivingCar = car;
			player.isClient = true;
			player.tf = car.tf;
			Zalritor.Game.s.client = player;
			return (player, car);
		}

		internal static void Until(Func<bool> condition, float seconds = 60) =>
			Assert.True(Engine.RunUntil(condition, seconds), "timed out; " + string.Join(" | ", Engine.errors.Take(2)));

		internal static TerrainManager Tile(int x, int z) => MapManager.s != null && MapManager.s.terrains != null ? MapManager.s.getTerrainManagerAtTilePos(new TilePos(x, z)) : null;

		[Fact]
		public void TileIsGeneratedWithNoiseHeightsFromTheSeed()
		{
			StartMap((mm, magic) => { mm.randomSeed = 77; mm.extendSingleTerrain = false; });
			Until(() => Tile(0, 0) != null);
			MM magic = MM.instance;
			Assert.Equal(2700, magic.terrainSize);
			Assert.Equal(77, magic.seed);
			TerrainData td = Tile(0, 0).terrain.terrainData;
			Assert.Equal(magic.resolution + 1, td.heightmapResolution);
			Assert.Equal(new Vector3(2700, magic.terrainHeight, 2700), td.size);
			float[,] h = td.GetHeights(0, 0, td.heightmapResolution, td.heightmapResolution);
			float min = h.Cast<float>().Min(), max = h.Cast<float>().Max();
			Assert.True(max - min > 0.02f && max < 1, $"noise heights {min}..{max}");
			Assert.Equal("0,0", Tile(0, 0).name);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void InfiniteRoadIsPavedAcrossTheTileAndTheTerrainTakesItsHeights()
		{
			int applies = 0;
			StartMap();
			MM.OnApplyCompleted += (t, c) => { if (c.coord == new Coord(0, 0)) applies++; };
			Until(() => Tile(0, 0) != null && Tile(0, 0).buildingCompleted);
			TerrainManager tm = Tile(0, 0);
			Assert.True(tm.containsRoad && tm.hasPavedRoads && !tm.isBusyBuilding);
			Assert.Equal(2, applies); // generated, then generated again with the road's heights

			Mesh mesh = tm.roadObj.GetComponent<MeshFilter>().sharedMesh;
			Assert.True(mesh.triangles.Length > 0);
			Assert.True(tm.roadObj.GetComponent<MeshRenderer>().enabled);
			BezierSpline spline = tm.GetComponent<BezierSpline>();
			Assert.Equal(0, spline.GetPoint(0).z, 1);
			Assert.Equal(2700, spline.GetPoint(1).z, 1);
			Assert.Equal(tm.bottomRoadPos.z, 0, 1);
			Assert.Equal(tm.topRoadPos.z, 2700, 1);
			Assert.NotEmpty(tm.solidHeights);
			foreach (float t in new[] { 0.2f, 0.5f, 0.8f })
			{
				Vector3 p = spline.GetPoint(t);
				Assert.True(Mathf.Abs(tm.terrain.SampleHeight(p) - p.y) < 8, $"terrain {tm.terrain.SampleHeight(p)} under road {p.y} at {t}");
				Assert.True(Physics.Raycast(p + Vector3.up * 50, Vector3.down, out RaycastHit hit, 100) && hit.collider.gameObject == tm.roadObj);
			}
			Assert.Empty(Engine.errors);
		}

		static bool InTile(Vector3 p, int x, int z) => p.x >= x * 2700 && p.x <= (x + 1) * 2700 && p.z >= z * 2700 && p.z <= (z + 1) * 2700;

		[Fact]
		public void ZoneBuildingsHomesSideObjectsLampsAndTreesArePlacedOnTheGroundOfTheirTile()
		{
			// one tile away from the origin, so tile-local and world positions differ
			StartMap((mm, magic) => { mm.extendSingleTerrain = false; mm.randomSeed = 5; magic.terrains.Nail(new Coord(0, 1)); });
			Until(() => Tile(0, 1) != null && Tile(0, 1).buildingCompleted);
			TerrainManager tm = Tile(0, 1);
			Terrain terrain = tm.terrain;
			Building[] placed = tm.GetComponentsInChildren<Building>();
			Console.WriteLine("buildings " + string.Join(", ", placed.Select(b => b.name + b.transform.position)));
			Assert.Contains(placed, b => b.name.StartsWith("Building"));
			Assert.Contains(placed, b => b.name.StartsWith("CenterBuilding"));
			Building center = placed.First(b => b.name.StartsWith("CenterBuilding"));
			Assert.Equal(new Vector3(1350, 0, 4050), new Vector3(center.transform.position.x, 0, center.transform.position.z));
			foreach (Building b in placed)
			{
				Assert.True(InTile(b.transform.position, 0, 1), b.name + " at " + b.transform.position);
				Assert.True(Mathf.Abs(b.transform.position.y - terrain.SampleHeight(b.transform.position)) < 2, b.name + " off the ground");
			}
			GameObject[] sideObjs = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name.StartsWith("SideRoadObj")).Select(t => t.gameObject).ToArray();
			GameObject[] trees = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name.StartsWith("Tree")).Select(t => t.gameObject).ToArray();
			GameObject[] lamps = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name.StartsWith("Lamp")).Select(t => t.gameObject).ToArray();
			Console.WriteLine($"side {sideObjs.Length} trees {trees.Length} lamps {lamps.Length}");
			Assert.NotEmpty(sideObjs);
			Assert.NotEmpty(trees);
			Assert.NotEmpty(lamps);
			foreach (GameObject go in sideObjs.Concat(trees))
			{
				Assert.True(InTile(go.transform.position, 0, 1), go.name + " at " + go.transform.position);
				Assert.True(Mathf.Abs(go.transform.position.y - terrain.SampleHeight(go.transform.position)) < 2, go.name + " off the ground");
			}
			Assert.Equal(2, terrain.terrainData.treePrototypes.Length);

			// the zone pools its buildings: a removed tile gives them back, and they are handed out again
			Zone zone = MapManager.s.zones[0];
			Building first = placed.First(b => b.name.StartsWith("Building"));
			MapManager.s.removeTerrainAt(tm.tilePos);
			Assert.Null(first.transform.parent);
			Assert.False(first.gameObject.activeSelf);
			Building again = zone.getBuilding(first.idNum);
			Assert.Same(first, again);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void FinishedTileHasTheCarOnItsRoadIsShownAndStartsTheGame()
		{
			var log = new System.IO.StringWriter();
			System.IO.TextWriter stdout = Console.Out;
			Console.SetOut(log);
			try
			{
				var (player, car) = StartMap();
				Until(() => Tile(0, 0) != null && Tile(0, 0).buildingCompleted);
				TerrainManager tm = Tile(0, 0);
				Assert.True(ProcRoad.s.hasSetCarPos);
				Assert.Equal(RigidbodyConstraints.None, car.rb.constraints);
				Vector3 onRoad = car.tf.position - Vector3.up * car.heightFromGround;
				Assert.True(Physics.Raycast(car.tf.position, Vector3.down, out RaycastHit hit, 100) && hit.collider.gameObject == tm.roadObj);
				Assert.True(Mathf.Abs(hit.point.y - onRoad.y) < 1.5f, $"car {onRoad} above road {hit.point}");
				Assert.True(Vector3.Angle(car.tf.forward, Vector3.forward) < 30); // along the road
				Assert.Same(tm, MapManager.s.getTerrainManagerAtWorldPos(car.tf.position));
				// shown: the terrain on the Ground layer, the road drawn, the buildings out of the Invisible layer
				Assert.Equal(LayerMask.NameToLayer("Ground"), tm.terrain.gameObject.layer);
				Assert.True(tm.roadObj.GetComponent<MeshRenderer>().enabled);
				Assert.All(tm.GetComponentsInChildren<Building>(), b => Assert.Equal(0, b.gameObject.layer));
				Assert.Contains("GameManager:StartGame", log.ToString());
				// the flat extension tiles around the single tile
				Assert.Equal(9, UnityEngine.Object.FindObjectsOfType<Terrain>().Length);
				Assert.Empty(Engine.errors);
			}
			finally { Console.SetOut(stdout); }
		}

		[Fact]
		public void LeavingTheSingleTileHurts()
		{
			var (player, car) = StartMap();
			Until(() => Tile(0, 0) != null && Tile(0, 0).buildingCompleted);
			PlayerEntity entity = player.curEntity;
			Engine.Run(1);
			Assert.False(player.isOutOfBounds);
			Assert.Equal(100, entity.health);

			// far beyond the tile, facing away from it
			car.tf.position = new Vector3(1350 + 2500, 200, 1350);
			car.tf.rotation = Quaternion.LookRotation(Vector3.right);
			Engine.Run(0.6f);
			Assert.True(player.isOutOfBounds);
			Assert.True(entity.health < 100);
			car.tf.position = new Vector3(1350, 200, 1350);
			Engine.Run(0.6f);
			Assert.False(player.isOutOfBounds);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void LakeTakesTheCarByItsNetSphereHoldsItNearTheSurfaceSplashesBulletsAndTunnelsMarkTheirEntity()
		{
			mgCar car = Host("swimmer").drivingCar; // on its base in the arena
			Engine.Run(1);
			Vector3 at = car.tf.position;
			Zalritor.Game.s.waterY = at.y + 10;

			// a lake (no scene places one) where the car stands: a trigger box with its surface 10 m above the car
			GameObject lakeGO = Make("Lake", at);
			BoxCollider box = lakeGO.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = new Vector3(200, 20, 200);
			Lake lake = lakeGO.AddComponent<Lake>();
			lake.waterSurfaceTF = Make("Surface", at + Vector3.up * 10).transform;
			lake.minCamHeight = 4;
			lake.maxDepth = 3;
			// the car's NetSphere takes it in; under water it is held at maxDepth
			Engine.Frames(3);
			Assert.True(car.isInLake);
			Assert.Equal(at.y + 7, car.tf.position.y, 0);
			Assert.Equal(3, car.underwaterDepth, 0);
			car.tf.position = at + Vector3.up * 200;
			Engine.Frames(3);
			Assert.False(car.isInLake);
			// the car he leaves (E) keeps his tag: in and out of another lake it marks neither him on foot nor the
			// pick-up car he takes next (E)
			Action pressE = () => { Input.PressKey(KeyCode.E); Engine.Frames(1); Input.ReleaseKey(KeyCode.E); Engine.Frames(1); };
			pressE();
			Vector3 side = at + Vector3.right * 400;
			car.tf.position = side;
			GameObject lake2GO = Make("Lake2", side);
			BoxCollider box2 = lake2GO.AddComponent<BoxCollider>();
			box2.isTrigger = true;
			box2.size = new Vector3(100, 300, 100);
			lake2GO.AddComponent<Lake>().waterSurfaceTF = Make("Surface2", side + Vector3.up * 150).transform;
			Engine.Frames(3);
			pressE();
			mgCar pickUp = Zalritor.Game.s.client.drivingCar;
			Assert.True(pickUp != null && pickUp != car);
			car.tf.position = side + Vector3.up * 1000;
			Engine.Frames(3);
			car.tf.position = side;
			Engine.Frames(3);
			Assert.False(pickUp.isInLake);
			Assert.Empty(Engine.errors);

			// a bullet falling in splashes
			GameObject bullet = Make("Bullet", at + new Vector3(50, 5, 50));
			bullet.tag = "Bullet";
			bullet.SetActive(false);
			mgProjectile shot = bullet.AddComponent<mgProjectile>();
			shot.enabled = false;
			shot.fx_splash = Engine.Prefab("Splash");
			shot.blueFX = Make("BlueFX");
			shot.blueFX.AddComponent<TrailRenderer>();
			shot.redFX = Make("RedFX");
			shot.redFX.AddComponent<TrailRenderer>();
			bullet.SetActive(true);
			bullet.AddComponent<SphereCollider>().radius = 0.5f;
			bullet.AddComponent<Rigidbody>().isKinematic = true;
			Engine.Frames(1);
			Assert.Contains(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("Splash"));

			// an underwater tunnel marks the entity inside it
			GameObject tunnel = Make("Tunnel", new Vector3(900, 40, 900));
			BoxCollider tbox = tunnel.AddComponent<BoxCollider>();
			tbox.isTrigger = true;
			tbox.size = new Vector3(50, 20, 50);
			tunnel.AddComponent<UnderwaterTunnelZone>();
			GameObject boat = Make("Boat", new Vector3(900, 100, 900));
			boat.AddComponent<Rigidbody>().isKinematic = true;
			boat.AddComponent<SphereCollider>().radius = 2;
			PlayerEntity boatEntity = boat.AddComponent<PlayerEntity>();
			boatEntity.enabled = false;
			Engine.Frames(2);
			Assert.False(boatEntity.insideUnderwaterTunnel);
			boat.transform.position = new Vector3(900, 40, 900);
			Engine.Frames(2);
			Assert.True(boatEntity.insideUnderwaterTunnel);
			boat.transform.position = new Vector3(900, 100, 900);
			Engine.Frames(2);
			Assert.False(boatEntity.insideUnderwaterTunnel);

			// a wake segment behind it grows and fades until it is gone
			GameObject wake = Make("WakeSeg", new Vector3(900, at.y + 10, 900));
			wake.AddComponent<MeshRenderer>();
			wake.AddComponent(typeof(Lake).Assembly.GetType("Zalritor.WakeSeg"));
			boatEntity.tf = boat.transform;
			boatEntity.curVelocityMag = 10;
			boat.transform.position = new Vector3(900, at.y + 9, 900);
			wake.SendMessage("setParent", boatEntity);
			Assert.Equal(4.8f, wake.transform.localScale.x, 3);
			Renderer wr = wake.GetComponent<Renderer>();
			Assert.Equal(0.4f, wr.material.color.a, 3);
			Engine.Frames(3);
			Assert.True(wake.transform.localScale.x > 4.8f && wr.material.color.a < 0.4f);
			Assert.True(Engine.RunUntil(() => wake == null, 10));
			Assert.Empty(Engine.errors);
		}
	}
}
