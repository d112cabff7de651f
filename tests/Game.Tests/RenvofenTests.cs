using System;
using System.Linq;
using Renvofen;
using Start;
using UnityEngine;
using Zalritor;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
	/// The "Renvofen" block and voxel world from its start: streaming, building with the tools, sculpting,
	/// blueprints, the vehicle and the heat ray.
	public class RenvofenTests : EngineTest, IDisposable
	{
		public void Dispose()
		{
			Zalritor.Game.netOff = Zalritor.Game.isSinglePlayer = false;
			PlayerPrefs.DeleteAll();
		}

		static void Until(Func<bool> condition, float seconds = 10) =>
			Assert.True(Engine.RunUntil(condition, seconds), "timed out; " + string.Join(" | ", Engine.errors.Take(2)));

		/// Boots into the scene; the world is kept small (before the first frame, as the scene's own values).
		static UniCraft Start(Action adjust = null)
		{
			PlayerPrefs.DeleteAll();
			RoadEditor.isActive = false; // a new process starts with it off (a road-editing map leaves it on)
			Boot.Start("Renvofen");
			adjust?.Invoke();
			Engine.Frames(2);
			return UniCraft.s;
		}

		static Chunk[] Chunks() => Object.FindObjectsOfType<Chunk>().Where(c => !c.isChunkfab).ToArray();

		[Fact]
		public void BlockWorldStreamsAroundThePlayer()
		{
			UniCraft uc = Start();
			Until(() => Chunks().Length >= 9);
			Engine.Frames(5);
			Chunk ground = uc.chunkManager.getChunkContaining(new Vector3(1, uc.getHeight(1, 1), 1));
			Assert.NotNull(ground);
			var types = ground.blocks.Cast<Block>().Where(b => b != null).Select(b => b.type).Distinct().ToList();
			Assert.Contains(BlockType.cube, types);
			Assert.Contains(BlockType.wedge, types);
			var all = Chunks().Where(c => c.blocks != null).SelectMany(c => c.blocks.Cast<Block>()).Where(b => b != null).Select(b => b.type).Distinct().ToList();
			Assert.Contains(BlockType.corner, all);
			Assert.Contains(BlockType.tridge, all);
			Mesh mesh = ground.GetComponent<MeshFilter>().mesh;
			Assert.True(mesh.triangles.Length > 0);
			Assert.Same(mesh, ground.GetComponent<MeshCollider>().sharedMesh);

			// far away the chunks are built anew around the player and the old ones go
			uc.uniPlayer.transform.position = new Vector3(160, 20, 160);
			uc.uniPlayer.GetComponent<Rigidbody>().position = new Vector3(160, 20, 160);
			Until(() => uc.chunkManager.getChunkAt(Vector3.zero) == null && uc.chunkManager.getChunkContaining(new Vector3(160, uc.getHeight(160, 160), 160)) != null);
			Assert.True(mesh is not null && mesh == null); // the chunks that went took their meshes with them
			Assert.Empty(Engine.errors);
		}

		/// Looks down through the mouse, as the player does, and gives where the aim ray meets the world.
		static RaycastHit LookDown(UniCraft uc)
		{
			Until(() => Chunks().Length >= 9);
			Engine.Run(1.5f); // the player lands
			Tap(KeyCode.Tab); // the menu and back: the cursor locks and the mouse looks
			Tap(KeyCode.Tab);
			Input.SetAxis("Mouse Y", -40);
			Engine.Frames(1);
			Input.SetAxis("Mouse Y", 0);
			Engine.Frames(2);
			Transform cam = Camera.main.transform;
			Assert.True(Physics.Raycast(new Ray(cam.position, cam.forward), out RaycastHit hit, 64, 1 << RenvofenScene.UniShapeLayer), $"aim ray hits nothing from {cam.position} {cam.forward} player {uc.uniPlayer.transform.position} cursor {Zalritor.Game.cursorIsDefault}");
			return hit;
		}

		static void Tap(KeyCode key, int frames = 2)
		{
			Input.PressKey(key);
			Engine.Frames(frames);
			Input.ReleaseKey(key);
			Engine.Frames(1);
		}

		/// Holds the heat ray (the right button) on what the player aims at until the block at cell vaporizes.
		static void HeatAway(UniCraft uc, Vector3 cell)
		{
			Input.PressMouse(1);
			Until(() => uc.getSolidBlock(cell) == null, 3);
			Input.ReleaseMouse(1);
			Engine.Frames(2);
		}

		[Fact]
		public void PlayerPlacesAndHeatsAwayBlocks()
		{
			UniCraft uc = Start();
			RaycastHit hit = LookDown(uc);
			Tap(KeyCode.Alpha2); // the cube (the terraform tool in slot 1 sculpts rather than heats)
			Assert.Equal(BlockType.cube, uc.uniPlayer.curBlockType);
			Vector3 cell = new int3(hit.point - hit.normal * 0.2f).v(); // the ground block aimed at, the first heated away in its chunk
			HeatAway(uc, cell);
			Assert.Equal(cell, AimCell()); // its cell is free: a block goes there
			Mesh drawn = uc.chunkManager.getChunkContaining(cell).GetComponent<MeshFilter>().sharedMesh;
			Tap(KeyCode.Mouse0);
			Block placed = uc.getSolidBlock(cell);
			Assert.NotNull(placed);
			Assert.Equal(BlockType.cube, placed.type);
			Assert.True(placed.isPlayerCreated);
			Chunk ch = uc.chunkManager.getChunkContaining(cell);
			Assert.Same(placed, ch.blocks[(int)(cell.x - ch.pos.x), (int)(cell.y - ch.pos.y), (int)(cell.z - ch.pos.z)]);
			Assert.True(drawn is not null && drawn == null); // the redraw's new mesh took the place of the one before, which is gone

			HeatAway(uc, cell); // the heat ray on it vaporizes it
			Assert.Equal(BlockType.air, uc.getBlockAt(cell).type);
			Assert.Null(ch.blocks[(int)(cell.x - ch.pos.x), (int)(cell.y - ch.pos.y), (int)(cell.z - ch.pos.z)]);

			Tap(KeyCode.Alpha6); // an axel there: its object goes with its block
			Tap(KeyCode.Mouse0);
			Assert.Equal(BlockType.axel, uc.getSolidBlock(cell)?.type);
			Assert.Single(ch.GetComponentsInChildren<BlockObj>());
			HeatAway(uc, cell);
			Assert.Empty(ch.GetComponentsInChildren<BlockObj>());
			Assert.Empty(Engine.errors);
		}
	
		[Fact]
		public void PlayerSculptsTheMarchingCubesTerrain()
		{
			UniCraft uc = Start();
			Until(() => Chunks().Length >= 9);
			Engine.Run(1.5f);
			TerraGen tg = TerraGen.s;
			Assert.True(uc.uniPlayer.isActiveAndEnabled && tg.isActiveAndEnabled);
			// the terraform tool (slot 1) aimed with the mouse at the ground a few steps ahead
			Vector3 target = new Vector3(0, uc.getHeight(0, 6) + 0.5f, 6);
			Input.SetMousePosition(Camera.main.WorldToScreenPoint(target));
			Assert.True(Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit));
			int x = Mathf.RoundToInt(hit.point.x), y = Mathf.RoundToInt(hit.point.y), z = Mathf.RoundToInt(hit.point.z);
			float before = tg.getDensity(x, y, z);
			Assert.Equal(-999999f, uc.getMarchingDensityAt(new Vector3(x, y, z)));

			Input.PressMouse(0); // add
			Engine.Frames(10);
			Input.ReleaseMouse(0);
			Engine.Frames(2);
			float added = tg.getDensity(x, y, z);
			Assert.True(added > before, $"{before} -> {added}");
			Assert.Equal(added, uc.getMarchingDensityAt(new Vector3(x, y, z)));
			DynamicChunk dc = Object.FindObjectsOfType<DynamicChunk>().First(c => c.GetComponent<MeshCollider>().bounds.Contains(hit.point));
			Assert.Contains(dc.GetComponent<MeshFilter>().mesh.vertices, v => (dc.transform.TransformPoint(v) - hit.point).magnitude < 3);

			Assert.True(Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit)); // now on the raised ground
			x = Mathf.RoundToInt(hit.point.x); y = Mathf.RoundToInt(hit.point.y); z = Mathf.RoundToInt(hit.point.z);
			added = tg.getDensity(x, y, z);
			Mesh meshed = dc.GetComponent<MeshFilter>().sharedMesh;
			Input.PressMouse(1); // subtract
			Engine.Frames(10);
			Input.ReleaseMouse(1);
			Engine.Frames(2);
			Assert.True(tg.getDensity(x, y, z) < added, $"{added} -> {tg.getDensity(x, y, z)}");
			Assert.True(meshed == null); // each rebuild lets the chunk's mesh before it go

			Vector3 ground = new Vector3(-6, 0.5f, -6); // crater and flatten on the marching ground far from the blocks
			float floor = tg.getDensity(-6, 1, -6);
			tg.digCrater(ground, 3, 10);
			Assert.True(tg.getDensity(-6, 1, -6) < floor);
			tg.flatten(new Vector3(-6, 1, -6), 3, 10);
			Engine.Run(1);
			// once sculpting stops the edited chunk gets its ambient occlusion: darker where the raised ground hides the sky
			Color32[] ao = dc.GetComponent<MeshFilter>().mesh.colors32;
			Assert.Equal(dc.GetComponent<MeshFilter>().mesh.vertexCount, ao.Length);
			Assert.Contains(ao, col => col.a < 255);

			// just outside the grid's low corner the density is the generated one, and setting it there changes nothing
			int ox = (int)tg.worldStartPosition.x, oz = (int)tg.worldStartPosition.z;
			tg.setDensity(ox, 1, oz, 0.7f);
			Assert.Equal(0.7f, tg.getDensity(ox, 1, oz));
			Assert.NotEqual(0.7f, tg.getDensity(ox - 1, 1, oz));
			tg.setDensity(ox - 1, 1, oz - 1, 0.7f);
			tg.setDensity(ox, tg.chunkHeight, oz, 0.7f);
			Assert.NotEqual(0.7f, tg.getDensity(ox - 1, 1, oz - 1));
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void FillMeshContoursADensityVolumeWithOutwardNormals()
		{
			const int n = 12;
			var data = new float[n, n, n];
			var c = new Vector3(5.5f, 5.5f, 5.5f);
			for (int x = 0; x < n; x++) for (int y = 0; y < n; y++) for (int z = 0; z < n; z++)
				data[x, y, z] = 4 - (new Vector3(x, y, z) - c).magnitude; // a solid ball of radius 4
			var mesh = new Mesh();
			TerrainMeshGenerator.FillMesh(ref mesh, data, n, n, 0);
			Assert.True(mesh.triangles.Length > 100);
			Vector3[] v = mesh.vertices, nr = mesh.normals;
			Assert.All(v, p => Assert.InRange((p - c).magnitude, 3.5f, 4.5f));
			// normals point toward air, out of the ball
			Assert.True(Enumerable.Range(0, v.Length).Count(i => Vector3.Dot(nr[i], v[i] - c) > 0) > v.Length * 0.95f);
		}
	
		/// Where the player's aim ray meets the world now, as the cell a block would go in.
		static Vector3 AimCell()
		{
			Transform cam = Camera.main.transform;
			Assert.True(Physics.Raycast(new Ray(cam.position, cam.forward), out RaycastHit hit, 64, 1 << RenvofenScene.UniShapeLayer));
			Vector3 cell = hit.point + hit.normal * 0.5f;
			return new Vector3(Mathf.RoundToInt(cell.x), Mathf.RoundToInt(cell.y), Mathf.RoundToInt(cell.z));
		}

		[Fact]
		public void BuiltBlocksAreSavedAsABlueprintAndBuiltAgain()
		{
			UniCraft uc = Start();
			LookDown(uc);
			Tap(KeyCode.Alpha2);
			Vector3 a = AimCell();
			Tap(KeyCode.Mouse0);
			Vector3 b = AimCell(); // on top of the first
			Tap(KeyCode.Mouse0);
			Assert.NotNull(uc.getSolidBlock(a));
			Assert.NotNull(uc.getSolidBlock(b));

			Tap(KeyCode.B); // the built blocks of this chunk become blueprint #1, a tool in the next free slot
			Assert.Equal(1, PlayerPrefs.GetInt("numBluePrints"));
			Assert.Equal((int)BlockType.cube, PlayerPrefs.GetInt("1-1type"));
			Assert.Equal((int)BlockType.cube, PlayerPrefs.GetInt("1-2type"));
			Assert.Equal(BlockType.blueprint, uc.uniPlayer.toolInventory[8].blockType);
			var canvas = Object.FindObjectOfType<UniCanvas>();
			Assert.Contains("Blueprint", canvas.toolBtns[8].transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text);

			Tap(KeyCode.Alpha9); // the blueprint tool: its ghost shows the two blocks
			Assert.Equal(BlockType.blueprint, uc.uniPlayer.curBlockType);
			GameObject ghost = GameObject.Find("blueprint-1");
			Assert.NotNull(ghost);
			Assert.Equal(2, uc.nonPhysicalBlueprint.blocks.Count);
			Assert.True(ghost.transform.GetChild(0).GetComponent<MeshFilter>().mesh.triangles.Length > 0);

			Input.SetAxis("Mouse X", 30); // turn away and build it there
			Engine.Frames(1);
			Input.SetAxis("Mouse X", 0);
			Engine.Frames(2);
			Vector3 c = AimCell();
			Assert.NotEqual(a, c);
			Tap(KeyCode.Mouse0);
			Assert.Equal(BlockType.cube, uc.getSolidBlock(c)?.type);
			Assert.Equal(BlockType.cube, uc.getSolidBlock(c + (b - a))?.type);
			Assert.Empty(Engine.errors);
		}
	
		[Fact]
		public void PlayerWalksToTheVehicleBuildsItFromBlocksAndDrivesIt()
		{
			UniCraft uc = Start();
			Until(() => Chunks().Length >= 9);
			// the vehicle frame on a flat stretch near the world origin (its body is meshed from there), the player behind it
			var spot = (from x in Enumerable.Range(3, 10) from z in Enumerable.Range(3, 4)
				let hs = (from dx in Enumerable.Range(-2, 5) from dz in Enumerable.Range(-2, 12) select uc.getHeight(x + dx, z + dz)).ToList()
				where hs.Min() == hs.Max() orderby x * x + z * z select (x, z, y: hs[0] + 1)).First();
			var vehicle = Object.FindObjectsOfType<mgCar>().First(e => e.name == "Vehicle");
			int vz = spot.z + 5;
			vehicle.transform.position = new Vector3(spot.x, spot.y + 2, vz);
			UniPlayer up = uc.uniPlayer;
			up.GetComponent<Rigidbody>().position = new Vector3(spot.x, spot.y + 1, spot.z - 2);
			Engine.Run(1);
			Input.SetAxis("Vertical", 1); // walk up to it
			Until(() => up.txtPressKey.text == "Press 'B' to Build Vehicle", 5);
			Input.SetAxis("Vertical", 0);

			// the driver's seat, a cube before and behind it and four wheels beside those, placed inside its sphere
			void Place(int dx, int dz, BlockType type)
			{
				var block = new Block(1, type) { isPlayerCreated = true };
				uc.addBlock(new Vector3(spot.x + dx, spot.y, vz + dz), Quaternion.identity, ref block, true, type == BlockType.cube);
			}
			Place(0, 0, BlockType.driver);
			Place(0, -1, BlockType.cube);
			Place(0, 1, BlockType.cube);
			foreach (int dx in new[] { -1, 1 })
				foreach (int dz in new[] { -1, 1 })
					Place(dx, dz, BlockType.wheel);
			Assert.Equal(4, vehicle.GetComponentsInChildren<SuperWheel>().Length);

			Tap(KeyCode.B); // the blocks become the vehicle's body
			Assert.True(vehicle.isBuilt);
			Assert.Null(uc.getSolidBlock(new Vector3(spot.x, spot.y, vz + 1)));
			Assert.Same(vehicle.transform, up.curDriverBlock.parent);
			Assert.True(vehicle.transform.Find("Chunkfab").GetComponent<MeshFilter>().mesh.triangles.Length > 0);
			Engine.Run(1.5f); // it lands on its wheels

			Tap(KeyCode.E); // in: the client drives it
			Assert.False(up.gameObject.activeSelf);
			Player driver = vehicle.GetComponent<Player>();
			Assert.Same(driver, Zalritor.Game.s.client);
			Assert.Same(vehicle, driver.curEntity);
			Assert.True(vehicle.GetComponent<CarCam>().enabled);
			Vector3 from = vehicle.transform.position;
			Input.SetAxis("Vertical", 1);
			Engine.Run(1);
			Input.SetAxis("Vertical", 0);
			Assert.True(vehicle.transform.position.z - from.z > 3, $"{from} -> {vehicle.transform.position}");
			Assert.True(vehicle.transform.up.y > 0.9f);
			Assert.Empty(Engine.errors);
		}
	
		[Fact]
		public void TerrainSetToGenerateNothingOnStartStaysIdle()
		{
			UniCraft uc = Start(() => TerraGen.s.generateOnStart = false);
			Until(() => Chunks().Length >= 9);
			Camera.main.transform.parent.position += new Vector3(40, 0, 0); // the camera moves on: nothing to stream
			Engine.Run(1);
			Assert.True(TerraGen.s.enabled);
			Assert.Empty(Object.FindObjectsOfType<DynamicChunk>());
			Input.SetMousePosition(Camera.main.WorldToScreenPoint(new Vector3(40, uc.getHeight(40, 6), 6))); // the terraform tool on the ground: nothing to sculpt
			Input.PressMouse(0);
			Engine.Frames(3);
			Input.ReleaseMouse(0);
			Assert.Empty(Engine.errors);
		}
	
		[Fact]
		public void BlockLosingItsSupportFallsAndSettlesBackIntoTheGrid()
		{
			UniCraft uc = Start();
			LookDown(uc);
			Tap(KeyCode.Alpha2);
			Vector3 a = AimCell();
			Tap(KeyCode.Mouse0);
			Vector3 b = AimCell();
			Tap(KeyCode.Mouse0);
			Block lower = uc.getSolidBlock(a), upper = uc.getSolidBlock(b);
			Assert.Equal(b, a + Vector3.up);
			Assert.Contains(lower, upper.supportBlocks);

			uc.blockStateManager.addTemperature(lower, 1000f); // what the heat ray gives it: it vaporizes
			Assert.Null(uc.getSolidBlock(a));
			Assert.Null(uc.getSolidBlock(b)); // the upper one lost its support and falls
			Assert.NotNull(Object.FindObjectOfType<FallingBlock>());
			Until(() => Object.FindObjectOfType<FallingBlock>() == null, 8);
			Assert.Equal(BlockType.cube, uc.getSolidBlock(a)?.type); // settled where the lower one was
			Assert.Empty(Engine.errors);
		}
	}
}
