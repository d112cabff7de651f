using System;
using System.Linq;
using Start;
using UnityEngine;
using Zalritor;
using Xunit;
using MM = MapMagic.MapMagic;

namespace Game.Tests
{
	/// The other worlds as a player reaches them (start/Scenes/Worlds.cs): circuit, city, generative and planet maps
	/// hosted from the lobby, the road editor started by its scene's name; rivers, the quality optimizer, day and night.
	public class MoreWorldsTests : GameTest
	{
		static (Player player, mgCar car) StartWorld(string scene, Action<MapManager, MM> adjust = null) => WorldTests.StartWorld(scene, adjust);

		static TerrainManager Tile(int x, int z) => WorldTests.Tile(x, z);

		static bool Done(int x, int z) => Tile(x, z) != null && Tile(x, z).buildingCompleted;

		/// Hosts a room on the world (its index in mapNames) from the lobby and the garage: the client's car once the
		/// world has placed it.
		mgCar InWorld(int map)
		{
			mgCar car = Host("driver", map).drivingCar;
			Until(() => ProcRoad.s.hasSetCarPos, 60);
			return car;
		}

		/// Holds W for the seconds; how far the car went.
		static float Drive(mgCar car, float seconds)
		{
			Vector3 from = car.tf.position;
			Input.PressKey(KeyCode.W);
			Engine.Run(seconds);
			Input.ReleaseKey(KeyCode.W);
			return (car.tf.position - from).magnitude;
		}

		/// The car stands on the given road or ground object.
		static void OnGround(mgCar car, GameObject ground)
		{
			Assert.Equal(RigidbodyConstraints.None, car.rb.constraints);
			Assert.True(Physics.Raycast(car.tf.position + Vector3.up, Vector3.down, out RaycastHit hit, 100), "nothing under the car at " + car.tf.position);
			Assert.Same(ground, hit.collider.gameObject);
		}

		[Fact]
		public void CircuitIsAClosedRoadAroundTheTileStitchedToItsExtensionsAndTheCarDrivesOnIt()
		{
			mgCar car = InWorld(2);
			Until(() => Done(0, 0));
			TerrainManager tm = Tile(0, 0);
			Assert.True(tm.containsRoad && tm.hasPavedRoads);
			BezierSpline spline = tm.GetComponent<BezierSpline>();
			Near(spline.GetPoint(0), spline.GetPoint(1), 0.01f);
			Vector3 centre = new Vector3(1350, 0, 1350);
			foreach (float t in new[] { 0f, 0.25f, 0.5f, 0.75f })
			{
				Vector3 p = spline.GetPoint(t);
				float r = new Vector3(p.x - centre.x, 0, p.z - centre.z).magnitude;
				Assert.True(r > 200 && r < 1350, $"circuit at {t}: {p}");
				Assert.True(Mathf.Abs(tm.terrain.SampleHeight(p) - p.y) < 8, $"terrain {tm.terrain.SampleHeight(p)} under road {p.y} at {t}");
			}
			OnGround(car, tm.roadObj);
			Assert.True(tm.roadObj.GetComponent<MeshRenderer>().enabled);
			// the flat extension beyond the far edge meets the tile as the road's heights left it (no step to fall down)
			Terrain ext = UnityEngine.Object.FindObjectsOfType<Terrain>().Single(t => t.GetPosition() == new Vector3(0, 0, 2700));
			for (float x = 10; x < 2700; x += 100)
				Assert.True(Mathf.Abs(tm.terrain.SampleHeight(new Vector3(x, 0, 2699.9f)) - ext.SampleHeight(new Vector3(x, 0, 2700.1f))) < 1, "step at x " + x);
			Assert.True(Drive(car, 4) > 50);
			Assert.True(car.tf.position.y > tm.terrain.SampleHeight(car.tf.position) - 1);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void CityIsAGridOfIntersectionsWithRoadsAndBuildings()
		{
			mgCar car = InWorld(3);
			Until(() => Done(0, 0));
			TerrainManager tm = Tile(0, 0);
			ProcRoad road = ProcRoad.s;
			Assert.Equal(16, road.intersections.Count);
			Intersection corner = road.intersections[new Vector3(256, 0, 256)];
			Intersection next = road.intersections[new Vector3(256, 0, 512)];
			Assert.Same(next, corner.connectedSects[(int)MapNode.Dir.Forward]);
			Assert.Same(corner, next.connectedSects[(int)MapNode.Dir.Back]);
			GameObject between = corner.connectedRoads[(int)MapNode.Dir.Forward];
			Assert.Same(between, next.connectedRoads[(int)MapNode.Dir.Back]);
			Assert.True(between.GetComponent<MeshRenderer>().enabled && between.GetComponent<MeshFilter>().sharedMesh.triangles.Length > 0);
			Assert.NotNull(corner.meshObj);
			Assert.True(corner.terrainConformed);
			// the road between them lies on the conformed terrain
			Vector3 mid = (corner.pos + next.pos) / 2;
			Assert.True(Physics.Raycast(mid + Vector3.up * 50, Vector3.down, out RaycastHit hit, 200));
			Assert.Same(between, hit.collider.gameObject);
			Assert.True(Mathf.Abs(tm.terrain.SampleHeight(hit.point) - hit.point.y) < 8);
			// the queued buildings stand beside the roads, on the ground
			Building[] buildings = tm.GetComponentsInChildren<Building>();
			Assert.NotEmpty(buildings);
			Assert.Contains(buildings, b => b.idNum == tm.tp.zone.buildings.Length - 1); // each of the zone's buildings, the last too
			foreach (Building b in buildings)
				Assert.True(Mathf.Abs(b.transform.position.y - tm.terrain.SampleHeight(b.transform.position)) < 2, b.name + " off the ground");
			// the car starts on the first intersection, once the room's client is in, and drives up its road
			OnGround(car, road.intersections.Values.First().meshObj);
			Assert.True(Drive(car, 4) > 50);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void GenerativeWorldMakesAndStitchesTheTilesAheadAndMovesTheOriginToTheCar()
		{
			mgCar car = InWorld(4);
			TerrainManager first = Tile(0, 0);
			Assert.False(first.containsRoad);
			Near(new Vector3(1350, 0, 1350), new Vector3(car.tf.position.x, 0, car.tf.position.z), 50); // the tile's centre
			OnGround(car, first.terrain.gameObject);
			int n = first.terrain.terrainData.heightmapResolution;
			Assert.Equal(first.allHeights[n / 2, n / 3], first.terrain.terrainData.GetHeights(0, 0, n, n)[n / 2, n / 3], 4); // the RoadGenerator's

			// north over the tile's edge: the origin follows the car, the tile ahead is made and stitched to this one
			Input.PressKey(KeyCode.W);
			Until(() => MapManager.s.getTilePosAtWorldPos(car.tf.position).z == 1, 60);
			Engine.Run(2);
			Input.ReleaseKey(KeyCode.W);
			Assert.True(MapManager.s.worldTF.position.z < -1000, "world at " + MapManager.s.worldTF.position);
			Assert.True(car.tf.position.magnitude < 2000, "car at " + car.tf.position);
			TerrainManager ahead = Tile(0, 1);
			Assert.True(ahead.buildingCompleted && MapManager.s.queueStitchTerrainPairs.Count == 0);
			float[,] ha = first.terrain.terrainData.GetHeights(0, 0, n, n), hb = ahead.terrain.terrainData.GetHeights(0, 0, n, n);
			for (int x = 0; x < n; x++)
				Assert.True(Math.Abs(ha[n - 1, x] - hb[0, x]) < 0.001f, $"seam at x {x}: {ha[n - 1, x]} / {hb[0, x]}");
			Assert.True(car.tf.position.y > ahead.terrain.SampleHeight(car.tf.position) - 1, "fell to " + car.tf.position);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void ProceduralMapPavesARoadOnEveryTile()
		{
			// unlike the infinite road (every third column), a procedural map paves each tile
			StartWorld("Generative", (mm, magic) =>
			{
				mm.roadType = RoadType.Procedural;
				mm.randomSeed = 5;
				magic.terrains.Nail(new MapMagic.Coord(0, 0));
				magic.terrains.Nail(new MapMagic.Coord(1, 0));
			});
			Until(() => Done(0, 0) && Done(1, 0));
			Assert.True(Tile(1, 0).containsRoad && Tile(1, 0).hasPavedRoads && !Tile(1, 0).isBusyBuilding);
			Assert.True(Tile(1, 0).roadObj.GetComponent<MeshRenderer>().enabled);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void RoadEditorLooksDownAndAClickPlacesAnIntersectionOnTheGrid()
		{
			try { EditOneIntersection(); }
			finally { RoadEditor.isActive = false; } // a new process starts out of edit mode; the tests share one
		}

		static void EditOneIntersection()
		{
			Boot.Start("RoadEditor"); // as the README's command starts it
			Until(() => Tile(0, 0) != null);
			Engine.Frames(2);
			// the scene's "Player" car plays it offline, frozen for editing
			Assert.True(Zalritor.Game.netOff && Zalritor.Game.s.client.drivingCar.rb.isKinematic);
			Transform cam = Camera.main.transform;
			Near(new Vector3(512, 1024, 512), cam.position);
			Near(Vector3.down, cam.forward);
			Assert.Equal(LayerMask.NameToLayer("Ground"), Tile(0, 0).terrain.gameObject.layer); // shown at once in edit mode

			// the screen's middle looks down at (512, 512): snapped to the 64 m grid
			Input.SetMousePosition(new Vector3(Screen.width / 2f + 10, Screen.height / 2f + 5, 0));
			Input.PressMouse(0);
			Engine.Frames(2);
			Input.ReleaseMouse(0);
			Intersection isect = Assert.Single(ProcRoad.s.intersections.Values);
			Assert.Equal(512, isect.pos.x, 3);
			Assert.Equal(512, isect.pos.z, 3);
			Assert.True(Mathf.Abs(Tile(0, 0).terrain.SampleHeight(isect.pos) - isect.pos.y) < 2, "intersection off the ground");
			Assert.NotNull(isect.meshObj);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void PlanetIsSixStitchedCubeFacesMeshedOntoASphereWithGravityAndDrag()
		{
			mgCar car = InWorld(5);
			Until(() => MapManager.s.planets.Count == 1 && MapManager.s.planets[Vector3.zero].transform.childCount == 6, 120);
			Transform planetTF = MapManager.s.planets[Vector3.zero].transform;
			Assert.Equal(new Vector3(0, 3000, 0), planetTF.position);
			Assert.Equal(6, MapManager.s.terrains.Count);
			// each face bulges out on its own side of the sphere: radius half the tile plus the heights
			float half = MapManager.s.terrainSize / 2, height = MM.instance.terrainHeight;
			var sides = new System.Collections.Generic.List<Vector3>();
			foreach (Transform face in planetTF)
			{
				Mesh mesh = face.GetComponent<MeshFilter>().sharedMesh;
				Assert.All(mesh.vertices, v => Assert.InRange(v.magnitude, half - 0.01f, half + height + 0.01f));
				Vector3 mid = mesh.vertices[mesh.vertices.Length / 2];
				Vector3 side = new Vector3(Mathf.Round(mid.normalized.x), Mathf.Round(mid.normalized.y), Mathf.Round(mid.normalized.z));
				sides.Add(side);
				Assert.True(Vector3.Dot(mesh.normals[mesh.vertices.Length / 2], side) > 0.5f, face.name + " faces inwards");
				// a ray from above the face lands on it
				Vector3 above = planetTF.position + side * (half + height + 100);
				Assert.True(Physics.Raycast(above, -side, out RaycastHit hit, 1000) && hit.collider.transform == face, face.name + " not hit");
			}
			Assert.Equal(6, sides.Distinct().Count());
			// the faces are stitched: along the edge shared by the Forward and Up faces the heights meet (away from the
			// corners, which the side-to-side stitches blend afterwards)
			TerrainManager forward = Tile(0, 0), up = Tile(0, 1);
			int n = forward.allHeights.GetLength(0);
			for (int x = 16; x < n - 16; x += 8)
				Assert.Equal(forward.allHeights[n - 1, x], up.allHeights[0, x], 3);
			// the car starts on the ground of the first tile finished
			Assert.True(ProcRoad.s.hasSetCarPos);
			TerrainManager first = MapManager.s.getTerrainManagerAtWorldPos(car.tf.position);
			OnGround(car, first.terrain.gameObject);
			Assert.True(Drive(car, 4) > 50);

			// the planet's gravity pulls a body towards its centre; the atmosphere slows it
			mgPlanet planet = Zalritor.Game.s.planet;
			Assert.True(Zalritor.Game.s.hasPlanet);
			GameObject rock = Make("Rock", planetTF.position + new Vector3(0, 2000, 0));
			Rigidbody rb = rock.AddComponent<Rigidbody>();
			rb.useGravity = false;
			rb.velocity = new Vector3(10, 0, 0);
			planet.addRigidbody(rb);
			Engine.Frames(1);
			Assert.True(rb.velocity.y < 0);
			Assert.True(rb.velocity.x < 10 && rb.velocity.x > 9);
			Near(Vector3.up, planet.getUpDir(rock.transform.position));
			// something that looks up from the planet's surface faces the planet (its ground)
			GameObject lamp = Make("Lamp", planetTF.position + new Vector3(0, 0, 1500));
			lamp.AddComponent<LookUp>();
			Near(Vector3.back, lamp.transform.forward);
			Assert.Empty(Engine.errors);
		}

		/// A test input: heights falling from 0.6 by 0.01 a cell along x (chunk-relative), flat at 0 past x = 60.
		class Slope : MapMagic.Generator
		{
			public Output output = new Output("Output", MapMagic.InoutType.Map);
			public override System.Collections.Generic.IEnumerable<Output> Outputs() { yield return output; }
			public static float At(int relX) => Mathf.Max(0, 0.6f - relX * 0.01f);
			public override void Generate(MapMagic.Chunk chunk, MapMagic.Biome biome = null)
			{
				MapMagic.Matrix m = chunk.defaultMatrix;
				for (int x = m.rect.Min.x; x < m.rect.Max.x; x++)
					for (int z = m.rect.Min.z; z < m.rect.Max.z; z++)
						m[x, z] = At(x - m.rect.Min.x);
				output.SetObject(chunk, m);
			}
		}

		/// Keeps the matrix an output hands over, per chunk coord.
		class Probe : MapMagic.Generator
		{
			public Input input = new Input("Input", MapMagic.InoutType.Map, false, false);
			public MapMagic.Matrix got;
			public MapMagic.Coord at;
			public override System.Collections.Generic.IEnumerable<Input> Inputs() { yield return input; }
			public override void Generate(MapMagic.Chunk chunk, MapMagic.Biome biome = null) { if (chunk.coord == at) got = (MapMagic.Matrix)input.GetObject(chunk); }
		}

		[Fact]
		public void WatershedCarvesAnAStarRiverAndMapsTheHighGroundAndItsEdgeOnATileLeftOfTheOrigin()
		{
			var shed = new MapMagicExternalGenerators.Watershed();
			var left = new MapMagic.Coord(-1, 0);
			Probe carved = new Probe { at = left }, source = new Probe { at = left }, river = new Probe { at = left };
			StartWorld("Generative", (mm, magic) =>
			{
				mm.randomSeed = 8;
				mm.extendSingleTerrain = false;
				magic.terrains.Nail(new MapMagic.Coord(0, 0));
				magic.terrains.Nail(left); // chunk cells from x = -64
				var slope = new Slope();
				typeof(MapMagicExternalGenerators.Watershed).GetField("start", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(shed, new Vector2(10, 40));
				typeof(MapMagicExternalGenerators.Watershed).GetField("end", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(shed, new Vector2(63, 63));
				shed.input.link = slope.output;
				carved.input.link = shed.output;
				source.input.link = shed.sourceOut;
				river.input.link = shed.riverOut;
				var list = magic.gens.list;
				var mask = list.OfType<MapMagicExternalGenerators.RoadMask>().First();
				mask.input.link = shed.output;
				list.InsertRange(0, new MapMagic.Generator[] { slope, shed, carved, source, river });
			});
			Until(() => Done(-1, 0) && Done(0, 0));
			Assert.Equal(-64, carved.got.rect.Min.x);
			float level = shed.sourceLevel / MM.instance.terrainHeight;
			int x0 = -64;
			// the river runs from (10,40) to the tile's far corner (63,63), a riverbed carved along it
			Assert.True(carved.got[x0 + 10, 40] < Slope.At(10) - 0.02f);
			Assert.True(carved.got[x0 + 63, 63] < Slope.At(63) - 0.02f);
			Assert.True(carved.got[x0 + 62, 63] < Slope.At(62));
			Assert.Equal(Slope.At(2), carved.got[x0 + 2, 5], 5); // away from the river
			// the high ground (above the source level) and its edge
			for (int x = 0; x < 64; x += 3)
				Assert.Equal(Slope.At(x) >= level ? 1 : 0, source.got[x0 + x, 20]);
			int edge = Enumerable.Range(0, 64).First(x => Slope.At(x) < level);
			Assert.True(river.got[x0 + edge, 20] > 0);
			Assert.Equal(0, river.got[x0 + 20, 20]);
			// the terrain takes the carved heights
			TerrainManager tm = Tile(-1, 0);
			Assert.True(tm.allHeights[40, 10] < Slope.At(10) - 0.02f);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void FractalNoiseGivesEachNoiseTypeAndModeItsOwnTerrain()
		{
			var maps = new System.Collections.Generic.List<float[,]>();
			foreach (var module in new[] { MapMagicExternalGenerators.FractalNoise.Base.Perlin, MapMagicExternalGenerators.FractalNoise.Base.Simplex })
				foreach (var type in new[] { MapMagicExternalGenerators.FractalNoise.Type.Fractal, MapMagicExternalGenerators.FractalNoise.Type.Billow, MapMagicExternalGenerators.FractalNoise.Type.Ridged })
				{
					Engine.Reset();
					StartWorld("Generative", (mm, magic) =>
					{
						mm.randomSeed = 12;
						mm.extendSingleTerrain = false;
						var noise = magic.gens.GetGenerator<MapMagicExternalGenerators.FractalNoise>();
						noise.module = module;
						noise.type = type;
						noise.seed = 1;
					});
					Until(() => Done(0, 0));
					TerrainData td = Tile(0, 0).terrain.terrainData;
					float[,] h = td.GetHeights(0, 0, td.heightmapResolution, td.heightmapResolution);
					float min = h.Cast<float>().Min(), max = h.Cast<float>().Max();
					Assert.True(max - min > 0.01f && min >= 0 && max <= 1, $"{module} {type}: {min}..{max}");
					Assert.Empty(Engine.errors);
					maps.Add(h);
				}
			for (int a = 0; a < maps.Count; a++)
				for (int b = a + 1; b < maps.Count; b++)
					Assert.True(maps[a].Cast<float>().Zip(maps[b].Cast<float>(), (x, y) => Math.Abs(x - y)).Max() > 0.01f, $"maps {a} and {b} alike");
		}

		[Fact]
		public void RidgedNoiseScalesWithItsFrequencyAndTheRoadMaskLeavesTheNoiseItReads()
		{
			var got = new MapMagic.Matrix[2];
			for (int run = 0; run < 2; run++)
			{
				Engine.Reset();
				var probe = new Probe { at = new MapMagic.Coord(0, 0) };
				StartWorld("Generative", (mm, magic) =>
				{
					mm.roadType = RoadType.Procedural;
					mm.randomSeed = 5;
					magic.terrains.Nail(new MapMagic.Coord(0, 0));
					var noise = magic.gens.GetGenerator<MapMagicExternalGenerators.FractalNoise>();
					noise.type = MapMagicExternalGenerators.FractalNoise.Type.Ridged;
					noise.seed = 1;
					noise.frequency = 1.25f * (run + 1);
					probe.input.link = noise.output;
					magic.gens.list.Add(probe);
				});
				Until(() => Done(0, 0));
				Assert.NotEmpty(Tile(0, 0).solidHeights);
				got[run] = probe.got;
				Assert.DoesNotContain(0f, got[run].array); // the road's cells are cut into the mask's output, not into the noise
			}
			// at twice the frequency every octave is twice as fine: the noise at (x,z) is the first run's at (2x,2z)
			for (int x = 0; x < 32; x += 3)
				for (int z = 0; z < 32; z += 3)
					Assert.Equal(got[0][2 * x, 2 * z], got[1][x, z], 5);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void ArrayToolsAddRemoveResizeAndSort()
		{
			string a = "a", b = "b", c = "c";
			string[] arr = { a, b };
			MapMagic.ArrayTools.Add(ref arr, c);
			Assert.Equal(new[] { a, b, c }, arr);
			Assert.Equal(new[] { a, c, b }, MapMagic.ArrayTools.Add(new[] { a, b }, 0, c));
			Assert.Equal(1, MapMagic.ArrayTools.Find(arr, b));
			MapMagic.ArrayTools.Remove(ref arr, b);
			Assert.Equal(new[] { a, c }, arr);
			MapMagic.ArrayTools.Remove(ref arr, "missing"); // nothing to remove: the array stays
			Assert.Equal(new[] { a, c }, arr);
			Assert.Equal(new[] { 1, 7, 7, 7 }, MapMagic.ArrayTools.Resize(new[] { 1 }, 4, 7)); // every new slot gets the element
			Assert.Equal(new[] { 1, 2 }, MapMagic.ArrayTools.Resize(new[] { 1, 2, 3 }, 2));
			float[] f = { 3, 1, 2 };
			MapMagic.ArrayTools.QSort(f);
			Assert.Equal(new float[] { 1, 2, 3 }, f);
		}

		[Fact]
		public void OptimizerLowersQualityWhenTheFrameRateDropsAndRaisesItAgain()
		{
			StartWorld("Generative", (mm, magic) => mm.randomSeed = 9);
			Make("Probe").AddComponent<ReflectionProbe>();
			GameObject water = Make("Water"); // water without a planar reflection
			water.tag = "Water";
			water.AddComponent<UnityStandardAssets.Water.WaterBase>();
			QualitySettings.SetQualityLevel(4);
			Until(() => Done(0, 0));
			Terrain t = Tile(0, 0).terrain;
			t.treeDistance = 2000;
			t.castShadows = true;
			float tree = t.treeDistance, pixelError = t.heightmapPixelError;
			Assert.Equal(2000, t.basemapDistance); // raised to the optimizer's minimum

			Zalritor.Game.s.displayFps = false; // the frame rate is given here, not measured
			Zalritor.Game.s.fpsAvg = 20; // a slow machine
			Engine.Run(12);
			Assert.True(QualitySettings.GetQualityLevel() < 4);
			Assert.True(t.treeDistance < tree && t.heightmapPixelError > pixelError);
			Assert.False(UnityEngine.Object.FindObjectOfType<ReflectionProbe>().enabled);

			Zalritor.Game.s.fpsAvg = 90; // fast again
			Engine.Run(30);
			Assert.Equal(4, QualitySettings.GetQualityLevel());
			Assert.True(UnityEngine.Object.FindObjectOfType<ReflectionProbe>().enabled);
			Assert.True(t.drawTreesAndFoliage);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void DistanceAndFrameRateComponentsHideCullAndDisableFarThings()
		{
			StartWorld("Generative", (mm, magic) => mm.randomSeed = 9);
			Until(() => Done(0, 0));
			Transform cam = Camera.main.transform;
			cam.position = new Vector3(0, 500, 0);

			// mgLOD hides its far renderers once the camera moves
			GameObject props = Make("Props", new Vector3(0, 500, 0));
			GameObject near = Make("Near", new Vector3(0, 500, 40)), far = Make("Far", new Vector3(0, 500, 400));
			near.AddComponent<MeshRenderer>(); far.AddComponent<MeshRenderer>();
			near.transform.SetParent(props.transform); far.transform.SetParent(props.transform);
			props.AddComponent(typeof(Optimizer).Assembly.GetType("Zalritor.mgLOD"));
			// CullRB: no collisions for a body beyond 150 × the quality level
			GameObject farBody = Make("FarBody", new Vector3(0, 500, 150 * Zalritor.Game.qualityLevel + 100)), nearBody = Make("NearBody", new Vector3(0, 500, 50));
			farBody.AddComponent<Rigidbody>(); nearBody.AddComponent<Rigidbody>();
			farBody.AddComponent<CullRB>(); nearBody.AddComponent<CullRB>();
			// DisableDist: its objects and components off beyond MaxDist
			GameObject sign = Make("Sign", new Vector3(0, 500, 300));
			GameObject signLight = Make("SignLight");
			signLight.transform.SetParent(sign.transform);
			var dd = sign.AddComponent<DisableDist>();
			dd.MaxDist = 200;
			dd.checkRate = 0.5f;
			dd.objs = new[] { signLight };
			var flare = sign.AddComponent<BasemapDistanceSet>(); // any behaviour of the sign
			dd.components = new UnityEngine.MonoBehaviour[] { flare };
			// BasemapDistanceSet holds the terrain's basemap distance
			Terrain t = Tile(0, 0).terrain;
			t.gameObject.AddComponent<BasemapDistanceSet>().BasemapDistance = 1234;
			Engine.Frames(2);
			cam.position = new Vector3(0, 500, 20);
			Engine.Run(0.7f);
			Assert.True(near.GetComponent<Renderer>().enabled);
			Assert.False(far.GetComponent<Renderer>().enabled);
			Assert.False(farBody.GetComponent<Rigidbody>().detectCollisions);
			Assert.True(nearBody.GetComponent<Rigidbody>().detectCollisions);
			Assert.False(signLight.activeSelf);
			Assert.False(flare.enabled);
			Assert.Equal(1234, t.basemapDistance);
			cam.position = new Vector3(0, 500, 380);
			Engine.Run(0.7f);
			Assert.True(signLight.activeSelf && flare.enabled);
			Assert.True(far.GetComponent<Renderer>().enabled);

			// ActiveFPS: an object that needs a frame rate goes when the average is below it
			Zalritor.Game.s.displayFps = false;
			Zalritor.Game.s.fpsAvg = 30;
			GameObject fancy = new GameObject("Fancy");
			fancy.SetActive(false);
			fancy.AddComponent<ActiveFPS>().minFPS = 40;
			fancy.SetActive(true);
			Engine.Frames(1);
			Assert.True(fancy == null);
			Zalritor.Game.s.fpsAvg = 60;
			GameObject kept = new GameObject("Kept");
			kept.AddComponent<ActiveFPS>().minFPS = 40;
			Engine.Frames(1);
			Assert.True(kept != null);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void SkyTurnsTheMaterialsToNightAndBackAndTheScreenPlaysItsVideo()
		{
			StartWorld("Generative", (mm, magic) => mm.randomSeed = 9);
			Engine.Frames(2);
			float fog = RenderSettings.fogColor.r; // the zone's, at noon
			var night = UnityEngine.Object.FindObjectOfType<NightTexture>();
			Material m = night.materials[0];
			Assert.Same(night.dayTextures[0], m.mainTexture);
			// late evening (21:36): the night texture lights up, the fog darkens
			uSky.uSkyTimeManager.s.setTime(21.6f);
			Engine.Run(1.1f);
			Assert.Same(night.nightTextures[0], m.GetTexture("_EmissionMap"));
			Assert.Equal(0.8f * 0.8f, m.GetColor("_EmissionColor").r, 3);
			Assert.Equal(fog * (1 - 0.8f * 0.8f), RenderSettings.fogColor.r, 3);
			// noon: day again, full fog colour
			uSky.uSkyTimeManager.s.setTime(12);
			Engine.Run(1.1f);
			Assert.Same(night.dayTextures[0], m.GetTexture("_EmissionMap"));
			Assert.Equal(fog, RenderSettings.fogColor.r, 3);

			var video = UnityEngine.Object.FindObjectOfType<UnityEngine.Video.VideoPlayer>();
			Assert.Equal(System.IO.Path.Combine(Application.streamingAssetsPath, "air-wars-2.mp4"), video.url);
			Assert.True(video.isPlaying);
			Assert.Empty(Engine.errors);
		}
	}
}
