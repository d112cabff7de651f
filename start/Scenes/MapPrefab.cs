using MapMagicExternalGenerators;
using UnityEngine;
using Zalritor;
using MM = MapMagic;

namespace Start
{
	/// The map prefab of GameManager.mapManagers (instantiated by GameManager.doStart): the MapManager with its
	/// ProcRoad at the root, a Zone child with the placeholder buildings, homes, trees and lamps it hands out, and
	/// the MapMagic child whose graph is FractalNoise → RoadMask → ApplyHeights, with the RoadGenerator that
	/// MapManager and TerrainManager run directly.
	public static class MapPrefab
	{
		/// resolution: heightmap cells per tile side (MapMagic's resolution); TerrainManager's edge search keeps
		/// 32 cells off the edges, so at least 64.
		public static GameObject Make(int resolution = 64)
		{
			GameObject map = Engine.Prefab("Map");
			var mm = map.AddComponent<MapManager>();
			mm.roadType = RoadType.Infinite;
			mm.extendSingleTerrain = true;
			mm.baseTerrainSize = 2400;
			mm.terrainHeight = 300;
			mm.terrainHeightRange = 150;
			mm.buildingsEnabled = true;

			var road = map.AddComponent<ProcRoad>();
			road.roadMat = Mat("Road");
			road.roadMatIntersect = Mat("RoadIntersect");
			road.debugMat = Mat("Debug");
			road.width = 100;
			// the cross shape: shoulders falling off at the edges, a slight crown (ProcRoad mirrors the left half)
			road.roadShape = new AnimationCurve(new Keyframe(0, -0.5f), new Keyframe(0.1f, 0), new Keyframe(0.5f, 0.05f));
			road.softShoulderBlend = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
			road.roadTextureBlend = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0));

			Zone(map);
			MapMagicObject(map, resolution);
			return map;
		}

		static void Zone(GameObject map)
		{
			var zone = Engine.Child(map, "Zone", typeof(Zone)).GetComponent<Zone>();
			zone.sunLight = Engine.Prefab("Sun", typeof(Light)).GetComponent<Light>();
			zone.sunLight.type = LightType.Directional;
			zone.fogColor = new Color(0.7f, 0.75f, 0.8f);
			zone.buildings = new[] { Building("Building1", 50, 120), Building("Building2", 40, 100) };
			zone.victimHomes = new[] { Building("VictimHome", 30, 100, true) };
			zone.centerBuildings = new[] { Building("CenterBuilding", 80, 0) };
			zone.sideRoadObjs = new[] { Engine.Prefab("SideRoadObj", typeof(MeshRenderer)) };
			zone.trees = new[] { Engine.Prefab("Tree1", typeof(MeshRenderer)), Engine.Prefab("Tree2", typeof(MeshRenderer)) };
			GameObject lamp = Engine.Prefab("Lamp", typeof(MeshRenderer));
			Engine.Child(lamp, "Light", typeof(Light));
			zone.lamps = new[] { lamp };
			zone.treeDensity = 60;
			zone.buildingDensity = 0.5f;
		}

		/// A building: the footprint collider first (TerrainManager flattens the ground under it), then the
		/// "Exploder" with its hidden pieces.
		static GameObject Building(string name, float size, float distFromRoad, bool victimHome = false)
		{
			GameObject b = Engine.Prefab(name, typeof(MeshRenderer), typeof(Building));
			var building = b.GetComponent<Building>();
			building.size = size;
			building.distFromRoad = distFromRoad;
			building.isVictimHome = victimHome;
			GameObject footprint = Engine.Child(b, "Footprint", typeof(MeshCollider));
			footprint.GetComponent<MeshCollider>().sharedMesh = Quad();
			footprint.transform.localScale = new Vector3(size, 1, size);
			GameObject exploder = Engine.Child(b, "Exploder", typeof(Exploder.ExploderObject));
			GameObject pieces = Engine.Child(exploder, "Pieces", typeof(Rigidbody), typeof(MeshRenderer));
			pieces.SetActive(false);
			return b;
		}

		static void MapMagicObject(GameObject map, int resolution)
		{
			var magic = Engine.Child(map, "MapMagic", typeof(MM.MapMagic)).GetComponent<MM.MapMagic>();
			magic.resolution = resolution;
			magic.generateInfinite = false;
			magic.generateRange = 1000;
			var noise = new FractalNoise { scale = 0.5f, octaves = 6 };
			var mask = new RoadMask();
			var heights = new MM.ApplyHeights();
			mask.input.link = noise.output;
			heights.input.link = mask.output;
			var gens = ScriptableObject.CreateInstance<MM.GeneratorsAsset>();
			gens.name = "MapGraph";
			gens.list.AddRange(new MM.Generator[] { noise, mask, heights, new MM.RoadGenerator() });
			magic.gens = gens;
		}

		static Material Mat(string name) => new Material(Shader.Find("Standard")) { name = name };

		/// A 1×1 quad on the ground (y = 0), facing up.
		static Mesh Quad()
		{
			var mesh = new Mesh { name = "Footprint" };
			mesh.vertices = new[] { new Vector3(-0.5f, 0, -0.5f), new Vector3(-0.5f, 0, 0.5f), new Vector3(0.5f, 0, -0.5f), new Vector3(0.5f, 0, 0.5f) };
			mesh.triangles = new[] { 0, 1, 2, 2, 1, 3 };
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();
			return mesh;
		}
	}
}
