using System.Collections.Generic;
using UnityEngine;

namespace Zalritor {
	/// <summary>
	/// Meshes a terrain's heightmap onto a planet cube face: reverseVec is the face's outward side, rightVec and
	/// upVec the directions of the heightmap's x and z on it; the face is pushed out onto the sphere of radius
	/// size/2, each point raised by its height.
	/// </summary>
	public class Mesher {
		public GameObject createPlanetFromTerrain(Terrain terrain, Vector3 reverseVec, Vector3 rightVec, Vector3 upVec) {
			TerrainData td = terrain.terrainData;
			int res = td.heightmapResolution;
			float[,] heights = td.GetHeights(0, 0, res, res);
			float size = td.size.x, half = size * 0.5f;

			Vector3[] verts = new Vector3[res * res];
			Vector2[] uvs = new Vector2[res * res];
			for (int z = 0; z < res; z++) {
				for (int x = 0; x < res; x++) {
					float u = (float)x / (res - 1), v = (float)z / (res - 1);
					Vector3 onCube = reverseVec * half + rightVec * ((u - 0.5f) * size) + upVec * ((v - 0.5f) * size);
					verts[z * res + x] = onCube.normalized * (half + heights[z, x] * td.size.y);
					uvs[z * res + x] = new Vector2(u, v);
				}
			}

			// wound so that the face looks out of the planet
			bool flip = Vector3.Dot(Vector3.Cross(upVec, rightVec), reverseVec) < 0;
			List<int> tris = new List<int>();
			for (int z = 0; z < res - 1; z++) {
				for (int x = 0; x < res - 1; x++) {
					int a = z * res + x, b = a + res;
					if (flip) tris.AddRange(new int[] { a, a + 1, b, a + 1, b + 1, b });
					else tris.AddRange(new int[] { a, b, a + 1, a + 1, b, b + 1 });
				}
			}

			Mesh mesh = new Mesh();
			mesh.name = "Planet " + terrain.name;
			mesh.vertices = verts;
			mesh.uv = uvs;
			mesh.triangles = tris.ToArray();
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();

			GameObject go = new GameObject("Planet Tile " + terrain.name);
			go.AddComponent<MeshFilter>().sharedMesh = mesh;
			go.AddComponent<MeshRenderer>();
			go.AddComponent<MeshCollider>().sharedMesh = mesh;
			go.layer = terrain.gameObject.layer;
			return go;
		}
	}
}
