using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Zalritor {
	/// <summary>
	/// Builds road and intersection meshes. createRoad paves a tile's road along its spline and conforms the
	/// terrain to it; the intersection members are declared for the city roads that come later.
	/// </summary>
	public class RoadPave {
		public static float notAssigned = float.MinValue;
		public Material roadMat;

		public float maxBankingAngle = 12f;		// degrees
		public int crossSteps = 4;				// quads across the road
		public float conformDrop = 0.25f;		// the terrain is laid this far under the road surface

		public void createIntersection(Intersection isect) { }
		public GameObject createIsectRoad(RoadPaveProps props) { return null; }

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

			int segs = Mathf.Max(1, props.splineSteps) * spline.CurveCount * 4;
			int cols = Mathf.Max(1, crossSteps);
			List<Vector3> verts = new List<Vector3>();
			List<Vector2> uvs = new List<Vector2>();
			List<int> tris = new List<int>();
			List<Vector3> centers = new List<Vector3>();
			List<Vector3> rights = new List<Vector3>();
			List<float> widths = new List<float>();
			List<Vector3> dirs = new List<Vector3>();

			float dist = 0;
			Vector3 prevCenter = Vector3.zero;
			for (int i = 0; i <= segs; i++) {
				float t = (float)i / segs;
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
				for (int j = 0; j <= cols; j++) {
					float u = (float)j / cols;
					float shapeY = props.roadShape != null ? props.roadShape.Evaluate(u) * props.roadShapeYcoef : 0f;
					verts.Add(center + bankedRight * ((u - 0.5f) * w) + Vector3.up * shapeY);
					uvs.Add(new Vector2(u, dist * props.uvTile));
				}
				centers.Add(center);
				dirs.Add(dir);
				rights.Add(bankedRight);
				widths.Add(w);
				if (i == 0)
					tm.edgeBankingAngles[props.paveDir == 1 ? 1 : 0] = bank;		// Back or Forward edge
				if (i == segs)
					tm.edgeBankingAngles[props.paveDir == 1 ? 0 : 1] = bank;
			}
			// rows run along the road, columns from its left to its right: triangles face up
			for (int i = 0; i < segs; i++) {
				for (int j = 0; j < cols; j++) {
					int a = i * (cols + 1) + j, b = a + cols + 1;
					tris.AddRange(new int[] { a, b, a + 1, a + 1, b, b + 1 });
				}
			}

			Mesh mesh = new Mesh();
			mesh.name = "Road " + tm.tilePos;
			mesh.vertices = verts.ToArray();
			mesh.uv = uvs.ToArray();
			mesh.triangles = tris.ToArray();
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();

			GameObject road = new GameObject("Road");
			road.transform.SetParent(ttf, false);
			road.AddComponent<MeshFilter>().sharedMesh = mesh;
			MeshRenderer mr = road.AddComponent<MeshRenderer>();
			mr.sharedMaterial = roadMat;
			mr.enabled = false;		// shown with the tile
			road.AddComponent<MeshCollider>().sharedMesh = mesh;
			tm.roadObj = road;

			placeLamps(tm, props.lampDist, centers, rights, widths, ttf);

			// where the road leaves the tile, for the neighbours to start theirs
			Vector3[] keys = spline.keyPoints;
			Vector3 first = keys[0], last = keys[keys.Length - 1];
			tm.bottomRoadPos = first.z <= last.z ? first : last;
			tm.topRoadPos = first.z <= last.z ? last : first;

			yield return null;

			// the terrain takes the road's heights, a little under its surface
			Vector3[] conformVerts = new Vector3[verts.Count];
			for (int i = 0; i < conformVerts.Length; i++)
				conformVerts[i] = verts[i] - Vector3.up * conformDrop;
			// reaching a heightmap cell past both ends, so that the tile's edge samples take the road's height too
			float cell = 1f / tm.tratio;
			for (int j = 0; j <= cols; j++) {
				conformVerts[j] -= dirs[0] * cell;
				conformVerts[segs * (cols + 1) + j] += dirs[segs] * cell;
			}
			Mesh conformMesh = new Mesh();
			conformMesh.vertices = conformVerts;
			conformMesh.triangles = tris.ToArray();
			conformMesh.RecalculateBounds();
			GameObject conformObj = new GameObject("Road Conform");
			conformObj.transform.SetParent(ttf, false);
			MeshCollider conformCol = conformObj.AddComponent<MeshCollider>();
			conformCol.sharedMesh = conformMesh;
			tm.conformTerrain(conformCol, spline, true);
			Object.Destroy(conformObj);

			tm.finishedPavingRoads();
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
