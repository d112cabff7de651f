using System;
using System.Collections.Generic;
using System.Linq;
using Renvofen;
using UnityEngine;
using UnityEngine.UI;
using Zalritor;

namespace Start
{
	/// "Renvofen": the block and voxel world. The Game object (a play level, no match rules), the block world
	/// (MeshGen, BlockStateManager, ChunkManager with its chunk prefab, UniCraft with its block prefabs in type
	/// order), the edit UI (UniCanvas, ten tool buttons), the "Player" with UniPlayer and the first-person
	/// controller, an unbuilt vehicle frame with its EntrySphere, and the marching-cubes terrain (TerraGen).
	/// UniCraft is made after Game, MeshGen and BlockStateManager so that its Start runs after theirs.
	public static class RenvofenScene
	{
		public const int GroundLayer = 8, UniShapeLayer = 12;

		public static void Build()
		{
			Engine.DefineLayer(GroundLayer, "Ground");
			Engine.DefineLayer(UniShapeLayer, "UniShape");
			Game g = Kit.PlayLevel(new Vector3(0, 12, 0));
			g.assignPlayMode = PlayMode.None;
			// the in-game chat line mgChat reads (as in the map scene)
			mgChat chat = g.GetComponent<mgChat>();
			Kit.ChatBox(chat, Kit.Obj("Canvas_Chat", null, typeof(RectTransform), typeof(Canvas)).transform);

			var world = Kit.Obj("Renvofen");
			world.AddComponent<MeshGen>();
			var states = world.AddComponent<BlockStateManager>();
			states.vaporFX = Engine.Prefab("VaporFX", typeof(ParticleSystem));
			var chunks = Kit.Obj("ChunkManager", world.transform).AddComponent<ChunkManager>();
			chunks.renderDist = 4;
			chunks.altitudeCoef = 6f;
			chunks.tp = new TerrainProto();
			chunks.chunkPrefab = ChunkPrefab();

			var canvas = Kit.Obj("UniCanvas", null, typeof(RectTransform), typeof(Canvas));
			var uniCanvas = canvas.AddComponent<UniCanvas>();
			uniCanvas.toolPanel = Kit.Panel("ToolPanel", canvas.transform);
			uniCanvas.btnColor = new Color(0.5f, 0.5f, 0.5f, 1f);
			uniCanvas.toolBtns = new GameObject[10];
			for (int i = 0; i < 10; i++)
			{
				Button b = Kit.Button("ToolBtn" + (i + 1), uniCanvas.toolPanel.transform);
				b.gameObject.AddComponent<Image>();
				uniCanvas.toolBtns[i] = b.gameObject;
			}
			Text pressKey = Kit.Text("TxtPressKey", canvas.transform);

			var uc = world.AddComponent<UniCraft>();
			uc.worldTF = Kit.Obj("World", world.transform).transform;
			uc.blockPrefabs = BlockPrefabs();
			uc.buildMeshes = true;
			uc.buildSurfaceGroundOnly = true;
			uc.worldIsInfinite = true;
			uc.terraGenSculptEnabled = true;

			// the player: UniPlayer beside the first-person controller; Game.Start adds its Player
			var player = Kit.Obj("Player", new Vector3(0, 12, 0));
			player.tag = "Player";
			player.layer = CarPrefabs.PlayerLayer;
			player.AddComponent<Rigidbody>().mass = 10; // a walking push (8 × the slope helper 10) gives 8 m/s
			player.AddComponent<CapsuleCollider>().height = 2;
			player.AddComponent<mgRigidbodyFirstPersonController>();
			player.AddComponent<PlayerEntity>(); // the client's entity (the first one Player.init finds, net off)
			player.AddComponent<CarCam>().enabled = false; // Game.cam for the match start; the camera stays on the player
			var up = player.AddComponent<UniPlayer>();
			up.camPos = new Vector3(0, 0.8f, 0);
			up.rayFX = Kit.Obj("RayFX", player.transform, typeof(LineRenderer));
			up.rayFX.SetActive(false);
			up.toolGhostMat = new Material(Shader.Find("Transparent/Diffuse"));
			up.txtPressKey = pressKey;
			BlockType[] tools = { BlockType.terraform, BlockType.cube, BlockType.wedge, BlockType.corner, BlockType.tridge, BlockType.axel, BlockType.wheel, BlockType.driver };
			up.startInventoryBlocks = tools.Select(t => uc.blockPrefabs[(int)t - 1].GetComponent<BlockObj>()).ToList();

			// the vehicle frame to build on: built (B) and entered (E) inside its EntrySphere
			// its wheels and driver's seat are the blocks placed inside the sphere; B makes the blocks its body
			var vehicle = Kit.Obj("Vehicle", new Vector3(8, 8, 8)); // its body is meshed from the world origin (ChunkManager.buildChunkfabFromBlocks): within one chunk of it
			var vrb = vehicle.AddComponent<Rigidbody>();
			vrb.isKinematic = true;
			vrb.mass = 1000;
			Kit.Obj("Body", vehicle.transform);
			Kit.Obj("TiresPushPoint", vehicle.transform);
			var sound = vehicle.AddComponent<CarSound>();
			sound.engineReg = new[] { Clip("engine") };
			sound.windClip = sound.jumpSound = sound.skidSound_Street = sound.skidSound_Dirt = sound.skidSound_Snow = Clip("sound");
			sound.snd_Turbo = sound.snd_TurboOff = sound.snd_Explode = Clip("sound");
			var car = vehicle.AddComponent<mgCar>();
			car.isUniCar = true;
			car.throttleCoef = 0.45f;
			car.steerCoef = 0.5f;
			car.enabled = false; // driverless until entered
			vehicle.AddComponent<CarCam>().enabled = false;
			var sphere = Kit.Obj("EntrySphere", vehicle.transform).AddComponent<SphereCollider>();
			sphere.isTrigger = true;
			sphere.radius = 6;

			var terra = Kit.Obj("TerraGen").AddComponent<TerraGen>();
			terra.viewDist = 4;
			terra.terrainMaterial = new Material(Shader.Find("Standard"));
			terra.chunkPhysMat = new PhysicMaterial();
		}

		static AudioClip Clip(string name) => AudioClip.Create(name, 44100, 1, 44100, false);

		static GameObject ChunkPrefab()
		{
			GameObject p = Engine.Prefab("Chunk", typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider), typeof(Chunk));
			p.GetComponent<Chunk>().hasMeshCollider = true;
			p.layer = UniShapeLayer;
			return p;
		}

		/// The block prefabs at (int)type-1: cube, wedge, axel, wheel, driver, tridge, corner, water, (air: none), terraform.
		static GameObject[] BlockPrefabs()
		{
			var c = new[] { -0.5f, 0.5f };
			Vector3[] cube = (from x in c from y in c from z in c select new Vector3(x, y, z)).ToArray();
			Vector3[] wedge = cube.Where(v => v.y < 0 || v.x > 0).ToArray();                                    // high side east
			Vector3[] corner = cube.Where(v => v.y < 0).Append(new Vector3(0.5f, 0.5f, 0.5f)).ToArray();          // outer corner
			Vector3[] tridge = cube.Where(v => !(v.y > 0 && v.x < 0 && v.z > 0)).ToArray();                       // inner corner
			var prefabs = new GameObject[10];
			prefabs[0] = MeshBlock("Cube", BlockType.cube, cube);
			prefabs[1] = MeshBlock("Wedge", BlockType.wedge, wedge);
			prefabs[2] = PartBlock("Axel", BlockType.axel);
			prefabs[3] = PartBlock("Wheel", BlockType.wheel);
			prefabs[3].GetComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
			var wheel = prefabs[3].AddComponent<WheelCollider>(); // a wheel larger than a block lifts the body off the ground
			wheel.radius = 0.8f;
			wheel.suspensionDistance = 0.2f;
			prefabs[3].AddComponent<SuperWheel>();
			Engine.Child(prefabs[3], "Graphic"); // what SuperWheel moves with the suspension
			prefabs[4] = PartBlock("Driver", BlockType.driver);
			prefabs[5] = MeshBlock("Tridge", BlockType.tridge, tridge);
			prefabs[6] = MeshBlock("Corner", BlockType.corner, corner);
			prefabs[7] = PartBlock("Water", BlockType.water);
			prefabs[7].GetComponent<BoxCollider>().isTrigger = true;
			prefabs[9] = Engine.Prefab("Terra", typeof(MeshRenderer), typeof(SphereCollider), typeof(BlockObj));
			prefabs[9].GetComponent<BlockObj>().type = BlockType.terraform;
			return prefabs;
		}

		static GameObject MeshBlock(string name, BlockType type, Vector3[] points)
		{
			GameObject p = Engine.Prefab(name, typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider), typeof(BlockObj));
			p.GetComponent<MeshFilter>().sharedMesh = HullMesh(name, points);
			var bo = p.GetComponent<BlockObj>();
			bo.isChunkMesh = true;
			bo.type = type;
			bo.name = name;
			p.layer = UniShapeLayer;
			return p;
		}

		static GameObject PartBlock(string name, BlockType type)
		{
			GameObject p = Engine.Prefab(name, typeof(MeshRenderer), typeof(BoxCollider), typeof(BlockObj));
			var bo = p.GetComponent<BlockObj>();
			bo.type = type;
			bo.name = name;
			p.layer = UniShapeLayer;
			return p;
		}

		/// The convex hull of the points as a mesh whose triangles own their vertices (faces share none),
		/// wound so that normals point outward, with unit uvs per face.
		static Mesh HullMesh(string name, Vector3[] pts)
		{
			Vector3 centre = pts.Aggregate(Vector3.zero, (a, b) => a + b) / pts.Length;
			var faces = new List<(Vector3 n, float d)>();
			var verts = new List<Vector3>();
			var uvs = new List<Vector2>();
			var tris = new List<int>();
			for (int i = 0; i < pts.Length; i++)
				for (int j = i + 1; j < pts.Length; j++)
					for (int k = j + 1; k < pts.Length; k++)
					{
						Vector3 n = Vector3.Cross(pts[j] - pts[i], pts[k] - pts[i]);
						if (n.sqrMagnitude < 1e-6f) continue;
						n = n.normalized;
						float d = Vector3.Dot(n, pts[i]);
						if (Vector3.Dot(n, centre) > d) { n = -n; d = -d; }
						if (pts.Any(p => Vector3.Dot(n, p) > d + 1e-4f)) continue;
						if (faces.Any(f => (f.n - n).sqrMagnitude < 1e-4f)) continue;
						faces.Add((n, d));
						// the face's points in order around its centre, fanned
						Vector3[] fp = pts.Where(p => Mathf.Abs(Vector3.Dot(n, p) - d) < 1e-4f).ToArray();
						Vector3 fc = fp.Aggregate(Vector3.zero, (a, b) => a + b) / fp.Length;
						Vector3 ax = (fp[0] - fc).normalized, ay = Vector3.Cross(n, ax);
						fp = fp.OrderBy(p => Mathf.Atan2(Vector3.Dot(p - fc, ay), Vector3.Dot(p - fc, ax))).ToArray();
						for (int t = 1; t < fp.Length - 1; t++)
						{
							Vector3 a = fp[0], b = fp[t], e = fp[t + 1];
							if (Vector3.Dot(Vector3.Cross(b - a, e - a), n) < 0) { Vector3 s = b; b = e; e = s; }
							foreach (Vector3 v in new[] { a, b, e })
							{
								tris.Add(verts.Count);
								verts.Add(v);
								uvs.Add(new Vector2(Vector3.Dot(v, ax) + 0.5f, Vector3.Dot(v, ay) + 0.5f));
							}
						}
					}
			var mesh = new Mesh { name = name, vertices = verts.ToArray(), triangles = tris.ToArray(), uv = uvs.ToArray() };
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();
			return mesh;
		}
	}
}
