using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Networking;

namespace Zalritor {
	/// <summary>The game's extension helpers on engine and system types.</summary>
	public static class mgExtensions {
		/// <summary>The number with thousands separated by commas, e.g. 12345 gives "12,345".</summary>
		public static string commas(this int n) {
			return n.ToString("#,0", CultureInfo.InvariantCulture);
		}

		/// <summary>The vector moved by a random amount in [-r, r] on each axis.</summary>
		public static Vector3 rnd(this Vector3 v, float r) {
			return v + new Vector3(Random.Range(-r, r), Random.Range(-r, r), Random.Range(-r, r));
		}

		public static Vector3 ClampY0(this Vector3 v) {
			return new Vector3(v.x, 0, v.z);
		}

		public static Vector3 RoundToInts(this Vector3 v) {
			return new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));
		}

		public static bool Approx(this float a, float b) {
			return Mathf.Approximately(a, b);
		}

		public static bool GetActive(this GameObject go) {
			return go.activeSelf;
		}

		/// <summary>A new detached transform with the same position, rotation and local scale.</summary>
		public static Transform Copy(this Transform t) {
			Transform copy = new GameObject(t.name + "-copy").transform;
			copy.position = t.position;
			copy.rotation = t.rotation;
			copy.localScale = t.localScale;
			return copy;
		}

		/// <summary>The direct children's game objects.</summary>
		public static List<GameObject> GetAllChildren(this GameObject go) {
			List<GameObject> children = new List<GameObject>();
			foreach (Transform child in go.transform) children.Add(child.gameObject);
			return children;
		}

		/// <summary>Destroys every child (at the end of the frame, as Destroy does).</summary>
		public static void DestroyChildren(this Transform t) {
			foreach (Transform child in t) Object.Destroy(child.gameObject);
		}

		/// <summary>Detaches every child at once and destroys it.</summary>
		public static void RemoveChildren(this Transform t) {
			List<Transform> children = new List<Transform>();
			foreach (Transform child in t) children.Add(child);
			foreach (Transform child in children) {
				child.SetParent(null);
				Object.Destroy(child.gameObject);
			}
		}

		/// <summary>Gives the terrain's data a heightmap resolution and a size.</summary>
		public static void Resize(this Terrain terrain, int heightmapResolution, Vector3 size) {
			terrain.terrainData.heightmapResolution = heightmapResolution;
			terrain.terrainData.size = size;
		}

		public static string text(this UnityWebRequest www) {
			return www.downloadHandler == null ? "" : www.downloadHandler.text;
		}

		public static bool hasError(this UnityWebRequest www) {
			return !string.IsNullOrEmpty(www.error);
		}

		public static string text(this WWW www) {
			return www.text;
		}

		public static bool hasError(this WWW www) {
			return !string.IsNullOrEmpty(www.error);
		}

		public static bool isFinished(this WWW www) {
			return www.isDone;
		}
	}
}
