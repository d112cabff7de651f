using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Zalritor {
	/// <summary>
	/// Builds road and intersection meshes. createRoad paves a tile's road along its spline, createIntersection
	/// and createIsectRoad a city's intersections and the roads between them; each conforms the terrain to it.
	/// </summary>
	public class RoadPave {
		public static float notAssigned = float.MinValue;
		public Material roadMat;

		public float maxBankingAngle = 12f;		// degrees
		public int crossSteps = 4;				// quads across the road
		public float conformDrop = 0.25f;		// the terrain is laid this far under the road surface

		/// <summary>
		/// The intersection's square of road: isect.size across, the road's cross shape on all four sides (so every
		/// connected road meets its profile), on the terrain at isect.pos. A new mesh replaces the old one (it is
		/// rebuilt when roads connect); the terrain is conformed under it once.
		/// </summary>
		public GameObject createIntersection(Intersection isect) {
			TerrainManager tm = isect.terrainManager;
			Transform ttf = tm.terrain.transform;
			Vector3 c = ttf.InverseTransformPoint(isect.pos);
			int n = Mathf.Max(2, crossSteps);
			List<Vector3> verts = new List<Vector3>();
			List<Vector2> uvs = new List<Vector2>();
			for (int iz = 0; iz <= n; iz++) {
				for (int ix = 0; ix <= n; ix++) {
					float u = (float)ix / n, v = (float)iz / n;
					float shapeY = isect.roadShape != null ? Mathf.Max(isect.roadShape.Evaluate(u), isect.roadShape.Evaluate(v)) * isect.roadShapeYcoef : 0f;
					verts.Add(c + new Vector3((u - 0.5f) * isect.size, shapeY, (v - 0.5f) * isect.size));
					uvs.Add(new Vector2(u, v));
				}
			}
			int[] tris = gridTriangles(n, n);

			if (isect.meshObj != null)
				Object.Destroy(isect.meshObj);
			GameObject go = meshObject("Intersection " + isect.pos, verts, uvs, tris, isect.mat != null ? isect.mat : roadMat, ttf);
			go.GetComponent<MeshRenderer>().enabled = true;
			isect.meshObj = go;

			if (!isect.terrainConformed) {
				conform(tm, verts, tris, null, 0, 0, Vector3.zero, Vector3.zero);
				isect.terrainConformed = true;
			}
			return go;
		}

		/// <summary>
		/// The road between two intersections along props.spline, meshed like createRoad and with the terrain
		/// conformed under it; its renderer is left for the caller to show.
		/// </summary>
		public GameObject createIsectRoad(RoadPaveProps props) {
			TerrainManager tm = props.terrainManager;
			Transform ttf = tm.terrain.transform;
			RoadMesh rm = meshAlong(props, ttf);
			GameObject road = meshObject("Isect Road", rm.verts, rm.uvs, rm.tris, roadMat, ttf);
			road.GetComponent<MeshRenderer>().enabled = false;
			placeLamps(tm, props.lampDist, rm.centers, rm.rights, rm.widths, ttf);
			conform(tm, rm.verts, rm.tris, props.spline, rm.segs, rm.cols, rm.dirs[0], rm.dirs[rm.segs]);
			return road;
		}

		/// <summary>
		/// Paves the road along props.spline: a mesh of the road with its hard shoulders (width × hardShoulderCoef),
		/// its cross shape (roadShape × roadShapeYcoef), banked into the curves (bankingCoef), widened in them
		/// (stretchWidthInfluence) and tiled along its length (uvTile); lamps every lampDist; then the terrain is
		/// conformed to it, the road's ends are left for the neighbours and the tile goes on to its buildings.
		/// </summary>
		public IEnumerator createRoad(RoadPaveProps props) {
			TerrainManager tm = props.terrainManager;
			BezierSpline spline = props.spline;
			if (tm == null || spline == null) {
				Debug.LogError("createRoad: no terrain or spline!");
				yield break;
			}
			Transform ttf = tm.terrain.transform;
			RoadMesh rm = meshAlong(props, ttf);
			tm.edgeBankingAngles[props.paveDir == 1 ? 1 : 0] = rm.firstBank;		// Back or Forward edge
			tm.edgeBankingAngles[props.paveDir == 1 ? 0 : 1] = rm.lastBank;

			GameObject road = meshObject("Road", rm.verts, rm.uvs, rm.tris, roadMat, ttf);
			road.GetComponent<MeshRenderer>().enabled = false;		// shown with the tile
			tm.roadObj = road;

			placeLamps(tm, props.lampDist, rm.centers, rm.rights, rm.widths, ttf);

			// where the road leaves the tile, for the neighbours to start theirs
			Vector3[] keys = spline.keyPoints;
			Vector3 first = keys[0], last = keys[keys.Length - 1];
			tm.bottomRoadPos = first.z <= last.z ? first : last;
			tm.topRoadPos = first.z <= last.z ? last : first;

			yield return null;

			conform(tm, rm.verts, rm.tris, spline, rm.segs, rm.cols, rm.dirs[0], rm.dirs[rm.segs]);
			tm.finishedPavingRoads();
		}

		class RoadMesh {
			public List<Vector3> verts = new List<Vector3>(), centers = new List<Vector3>(), rights = new List<Vector3>(), dirs = new List<Vector3>();
			public List<Vector2> uvs = new List<Vector2>();
			public List<float> widths = new List<float>();
			public int[] tris;
			public int segs, cols;
			public float firstBank, lastBank;
		}

		// the road's rows along the spline (tile-local), columns from its left to its right
		RoadMesh meshAlong(RoadPaveProps props, Transform ttf) {
			BezierSpline spline = props.spline;
			RoadMesh rm = new RoadMesh();
			rm.segs = Mathf.Max(1, props.splineSteps) * spline.CurveCount * 4;
			rm.cols = Mathf.Max(1, crossSteps);
			float dist = 0;
			Vector3 prevCenter = Vector3.zero;
			for (int i = 0; i <= rm.segs; i++) {
				float t = (float)i / rm.segs;
				Vector3 center = ttf.InverseTransformPoint(spline.GetPoint(t));
				Vector3 dir = ttf.InverseTransformDirection(spline.GetDirection(t));
				Vector3 right = Vector3.Cross(Vector3.up, dir).normalized;
				if (right == Vector3.zero) right = Vector3.right;

				float curve = spline.GetAtan(t);
				float endFade = Mathf.Clamp01(Mathf.Min(t, 1f - t) * 10f);		// level at the tile's edges so neighbours meet
				float bank = Mathf.Clamp(curve * props.bankingCoef, -maxBankingAngle, maxBankingAngle) * endFade;
				Vector3 bankedRight = Quaternion.AngleAxis(bank, dir) * right;
				float w = props.width * props.hardShoulderCoef * (1f + props.stretchWidthInfluence * Mathf.Clamp01(Mathf.Abs(curve) * 25f));

				if (i > 0) dist += (center - prevCenter).magnitude;
				prevCenter = center;
				for (int j = 0; j <= rm.cols; j++) {
					float u = (float)j / rm.cols;
					float shapeY = props.roadShape != null ? props.roadShape.Evaluate(u) * props.roadShapeYcoef : 0f;
					rm.verts.Add(center + bankedRight * ((u - 0.5f) * w) + Vector3.up * shapeY);
					rm.uvs.Add(new Vector2(u, dist * props.uvTile));
				}
				rm.centers.Add(center);
				rm.dirs.Add(dir);
				rm.rights.Add(bankedRight);
				rm.widths.Add(w);
				if (i == 0) rm.firstBank = bank;
				if (i == rm.segs) rm.lastBank = bank;
			}
			rm.tris = gridTriangles(rm.segs, rm.cols);
			return rm;
		}

		// rows × cols quads of a (rows+1) × (cols+1) vertex grid, facing up
		static int[] gridTriangles(int rows, int cols) {
			List<int> tris = new List<int>();
			for (int i = 0; i < rows; i++) {
				for (int j = 0; j < cols; j++) {
					int a = i * (cols + 1) + j, b = a + cols + 1;
					tris.AddRange(new int[] { a, b, a + 1, a + 1, b, b + 1 });
				}
			}
			return tris.ToArray();
		}

		static GameObject meshObject(string name, List<Vector3> verts, List<Vector2> uvs, int[] tris, Material mat, Transform parent) {
			Mesh mesh = new Mesh();
			mesh.name = name;
			mesh.vertices = verts.ToArray();
			mesh.uv = uvs.ToArray();
			mesh.triangles = tris;
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent, false);
			go.AddComponent<MeshFilter>().sharedMesh = mesh;
			go.AddComponent<MeshRenderer>().sharedMaterial = mat;
			go.AddComponent<MeshCollider>().sharedMesh = mesh;
			go.layer = LayerMask.NameToLayer("Collider_Road");	// its own layer, that TerrainManager.setVisible leaves
			return go;
		}

		/// <summary>
		/// The terrain takes the mesh's heights, a little under its surface; a road's rows reach a heightmap cell
		/// past both ends, so that the tile's edge samples take the road's height too.
		/// </summary>
		void conform(TerrainManager tm, List<Vector3> verts, int[] tris, BezierSpline spline, int segs, int cols, Vector3 firstDir, Vector3 lastDir) {
			Vector3[] conformVerts = new Vector3[verts.Count];
			for (int i = 0; i < conformVerts.Length; i++)
				conformVerts[i] = verts[i] - Vector3.up * conformDrop;
			if (segs > 0) {
				float cell = 1f / tm.tratio;
				for (int j = 0; j <= cols; j++) {
					conformVerts[j] -= firstDir * cell;
					conformVerts[segs * (cols + 1) + j] += lastDir * cell;
				}
			}
			Mesh conformMesh = new Mesh();
			conformMesh.vertices = conformVerts;
			conformMesh.triangles = tris;
			conformMesh.RecalculateBounds();
			GameObject conformObj = new GameObject("Road Conform");
			conformObj.transform.SetParent(tm.terrain.transform, false);
			MeshCollider conformCol = conformObj.AddComponent<MeshCollider>();
			conformCol.sharedMesh = conformMesh;
			tm.conformTerrain(conformCol, spline, true);
			Object.Destroy(conformObj);
		}

		void placeLamps(TerrainManager tm, float lampDist, List<Vector3> centers, List<Vector3> rights, List<float> widths, Transform ttf) {
			if (tm.tp == null || tm.tp.zone == null || tm.tp.zone.lamps.Length == 0)
				return;
			if (lampDist <= 0)
				return;
			GameObject[] lamps = tm.tp.zone.lamps;
			float dist = 0, nextLamp = lampDist / 2;
			int lampNum = 0;
			for (int i = 1; i < centers.Count; i++) {
				dist += (centers[i] - centers[i - 1]).magnitude;
				if (dist < nextLamp)
					continue;
				nextLamp += lampDist;
				float side = lampNum % 2 == 0 ? 1f : -1f;
				GameObject lamp = Object.Instantiate(lamps[lampNum % lamps.Length]);
				lamp.transform.SetParent(ttf, false);
				lamp.transform.localPosition = centers[i] + rights[i] * (side * widths[i] * 0.5f);
				lamp.transform.localRotation = Quaternion.LookRotation(-side * rights[i]);
				lampNum++;
			}
		}
	}
}
