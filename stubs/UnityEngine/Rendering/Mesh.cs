// Engine stand-in: Mesh (vertices, triangles per sub-mesh, normals computed for real, bounds),
// MeshFilter and GameObject.CreatePrimitive with Unity's primitive shapes and colliders.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine.Rendering
{
	public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
}

namespace UnityEngine
{
	public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

	public sealed class Mesh : Object
	{
		internal Vector3[] verts = new Vector3[0];
		Vector3[] norms = new Vector3[0];
		Vector4[] tans = new Vector4[0];
		Vector2[] uv0 = new Vector2[0], uv1 = new Vector2[0];
		Color[] cols = new Color[0];
		int[][] subs = { new int[0] };
		Bounds box;
		int[] flat;

		public Mesh() { }

		public int vertexCount => verts.Length;
		public Bounds bounds { get => box; set => box = value; }

		public Vector3[] vertices
		{
			get => (Vector3[])verts.Clone();
			set { verts = value == null ? new Vector3[0] : (Vector3[])value.Clone(); box = Compute(verts); }
		}

		public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = Copy(value); }
		public Vector4[] tangents { get => (Vector4[])tans.Clone(); set => tans = Copy(value); }
		public Vector2[] uv { get => (Vector2[])uv0.Clone(); set => uv0 = Copy(value); }
		public Vector2[] uv2 { get => (Vector2[])uv1.Clone(); set => uv1 = Copy(value); }
		public Color[] colors { get => (Color[])cols.Clone(); set => cols = Copy(value); }

		public Color32[] colors32
		{
			get => cols.Select(c => (Color32)c).ToArray();
			set => cols = value == null ? new Color[0] : value.Select(c => (Color)c).ToArray();
		}

		static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

		/// All sub-meshes' triangles; setting makes one sub-mesh (and recomputes the bounds).
		public int[] triangles
		{
			get => (int[])AllTriangles().Clone();
			set { SetTriangles(value, 0); subs = new[] { subs[0] }; }
		}

		internal int[] AllTriangles() => flat ?? (flat = subs.SelectMany(s => s).ToArray());

		public int subMeshCount
		{
			get => subs.Length;
			set
			{
				var n = new int[Mathf.Max(1, value)][];
				for (int i = 0; i < n.Length; i++) n[i] = i < subs.Length ? subs[i] : new int[0];
				subs = n; flat = null;
			}
		}

		public int[] GetTriangles(int submesh) => (int[])subs[submesh].Clone();

		public void SetTriangles(int[] tris, int submesh) => SetTriangles(tris, submesh, true);

		public void SetTriangles(int[] tris, int submesh, bool calculateBounds)
		{
			tris = tris ?? new int[0];
			if (tris.Any(i => i < 0 || i >= verts.Length))
			{
				Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
				return;
			}
			// A sub-mesh index past the last one grows subMeshCount to fit, where Unity logs an
			// error and leaves the mesh unchanged.
			if (submesh >= subs.Length) subMeshCount = submesh + 1;
			subs[submesh] = (int[])tris.Clone();
			flat = null;
			if (calculateBounds) RecalculateBounds();
		}

		public void SetTriangles(List<int> tris, int submesh) => SetTriangles(tris?.ToArray(), submesh, true);

		public void SetColors(List<Color> inColors) => colors = inColors?.ToArray();
		public void SetColors(List<Color32> inColors) => colors32 = inColors?.ToArray();

		public void Clear() => Clear(true);

		/// <summary>
		/// keepVertexLayout is ignored; in Unity it only keeps the vertex attribute layout, and
		/// both forms empty the vertex data and triangles here as there.
		/// </summary>
		public void Clear(bool keepVertexLayout)
		{
			verts = new Vector3[0]; norms = new Vector3[0]; tans = new Vector4[0];
			uv0 = new Vector2[0]; uv1 = new Vector2[0]; cols = new Color[0];
			subs = new[] { new int[0] }; flat = null; box = default;
		}

		public void RecalculateBounds() => box = Compute(verts);

		static Bounds Compute(Vector3[] v)
		{
			if (v.Length == 0) return default;
			Vector3 min = v[0], max = v[0];
			foreach (Vector3 p in v) { min = Vector3.Min(min, p); max = Vector3.Max(max, p); }
			return new Bounds((min + max) * 0.5f, max - min);
		}

		/// Each vertex gets the normalized sum of the normals of the triangles that use it, weighted
		/// by their area.
		public void RecalculateNormals()
		{
			var n = new Vector3[verts.Length];
			int[] t = AllTriangles();
			for (int i = 0; i + 2 < t.Length; i += 3)
			{
				Vector3 a = verts[t[i]], b = verts[t[i + 1]], c = verts[t[i + 2]];
				Vector3 face = Vector3.Cross(b - a, c - a);
				n[t[i]] += face; n[t[i + 1]] += face; n[t[i + 2]] += face;
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			norms = n;
		}
	}

	public sealed class MeshFilter : Component
	{
		// The mesh each filter made for itself (a copied filter shares the reference but not the claim).
		static readonly ConditionalWeakTable<Mesh, MeshFilter> owners = new ConditionalWeakTable<Mesh, MeshFilter>();

		Mesh shared;

		public Mesh sharedMesh { get => shared; set => shared = value; }

		/// As in Unity, the first read gives this filter its own copy of the shared mesh.
		public Mesh mesh
		{
			get
			{
				if (shared == null) Own(new Mesh());
				else if (!owners.TryGetValue(shared, out MeshFilter f) || !ReferenceEquals(f, this)) Own(Instantiate(shared));
				return shared;
			}
			set { if (value != null) Own(value); else shared = null; }
		}

		void Own(Mesh m) { shared = m; owners.AddOrUpdate(m, this); }
	}

	public sealed partial class GameObject
	{
		static readonly Dictionary<PrimitiveType, Mesh> primitives = new Dictionary<PrimitiveType, Mesh>();

		/// A new object with the primitive's mesh, a MeshRenderer and the matching collider.
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			var go = new GameObject(type.ToString());
			Engine.Build(() =>
			{
				go.AddComponent<MeshFilter>().sharedMesh = PrimitiveMesh(type);
				go.AddComponent<MeshRenderer>();
				switch (type)
				{
					case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
					case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
					case PrimitiveType.Capsule: go.AddComponent<CapsuleCollider>(); break;
					case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
					default: go.AddComponent<MeshCollider>().sharedMesh = PrimitiveMesh(type); break;
				}
			});
			return go;
		}

		static Mesh PrimitiveMesh(PrimitiveType type)
		{
			if (primitives.TryGetValue(type, out Mesh m)) return m;
			var v = new List<Vector3>(); var uv = new List<Vector2>(); var t = new List<int>();
			void Quad(Vector3 c, Vector3 right, Vector3 up)
			{
				int b = v.Count;
				v.Add(c - right - up); v.Add(c - right + up); v.Add(c + right + up); v.Add(c + right - up);
				uv.Add(new Vector2(0, 0)); uv.Add(new Vector2(0, 1)); uv.Add(new Vector2(1, 1)); uv.Add(new Vector2(1, 0));
				t.AddRange(new[] { b, b + 1, b + 2, b, b + 2, b + 3 });
			}
			// A surface of revolution about Y: radius and height per ring.
			void Lathe(IList<Vector2> profile, int segments)
			{
				int b = v.Count;
				for (int r = 0; r < profile.Count; r++)
					for (int s = 0; s <= segments; s++)
					{
						float a = s * 2f * Mathf.PI / segments;
						v.Add(new Vector3(Mathf.Cos(a) * profile[r].x, profile[r].y, Mathf.Sin(a) * profile[r].x));
						uv.Add(new Vector2((float)s / segments, (float)r / (profile.Count - 1)));
					}
				for (int r = 0; r + 1 < profile.Count; r++)
					for (int s = 0; s < segments; s++)
					{
						int i0 = b + r * (segments + 1) + s, i1 = i0 + segments + 1;
						t.AddRange(new[] { i0, i1, i0 + 1, i0 + 1, i1, i1 + 1 });
					}
			}
			var prof = new List<Vector2>();
			switch (type)
			{
				case PrimitiveType.Cube:
					Quad(new Vector3(0, 0, -0.5f), Vector3.right * 0.5f, Vector3.up * 0.5f);
					Quad(new Vector3(0, 0, 0.5f), Vector3.left * 0.5f, Vector3.up * 0.5f);
					Quad(new Vector3(0.5f, 0, 0), Vector3.forward * 0.5f, Vector3.up * 0.5f);
					Quad(new Vector3(-0.5f, 0, 0), Vector3.back * 0.5f, Vector3.up * 0.5f);
					Quad(new Vector3(0, 0.5f, 0), Vector3.right * 0.5f, Vector3.forward * 0.5f);
					Quad(new Vector3(0, -0.5f, 0), Vector3.right * 0.5f, Vector3.back * 0.5f);
					break;
				case PrimitiveType.Quad:
					Quad(Vector3.zero, Vector3.right * 0.5f, Vector3.up * 0.5f);
					break;
				case PrimitiveType.Plane:
					for (int z = 0; z <= 10; z++)
						for (int x = 0; x <= 10; x++) { v.Add(new Vector3(5 - x, 0, 5 - z)); uv.Add(new Vector2(1 - x / 10f, 1 - z / 10f)); }
					for (int z = 0; z < 10; z++)
						for (int x = 0; x < 10; x++)
						{
							int i = z * 11 + x;
							t.AddRange(new[] { i, i + 11, i + 1, i + 1, i + 11, i + 12 });
						}
					break;
				case PrimitiveType.Sphere:
					// Thirteen rings of 25 vertices each (the seam doubled) give 325 vertices on a
					// sphere of diameter 1: the size matches Unity's sphere, but its vertex and
					// triangle counts do not.
					for (int r = 0; r <= 12; r++) { float a = Mathf.PI * r / 12f - Mathf.PI / 2f; prof.Add(new Vector2(Mathf.Cos(a) * 0.5f, Mathf.Sin(a) * 0.5f)); }
					Lathe(prof, 24);
					break;
				case PrimitiveType.Capsule:
					for (int r = 0; r <= 6; r++) { float a = Mathf.PI / 2f * r / 6f - Mathf.PI / 2f; prof.Add(new Vector2(Mathf.Cos(a) * 0.5f, Mathf.Sin(a) * 0.5f - 0.5f)); }
					for (int r = 0; r <= 6; r++) { float a = Mathf.PI / 2f * r / 6f; prof.Add(new Vector2(Mathf.Cos(a) * 0.5f, Mathf.Sin(a) * 0.5f + 0.5f)); }
					Lathe(prof, 24);
					break;
				case PrimitiveType.Cylinder:
					// The caps share their rim rings with the side, so RecalculateNormals blends
					// the normals there into a rounded edge, where Unity's cylinder has separate
					// cap vertices and a hard edge; the height of 2 and radius of 0.5 match
					// Unity's.
					prof.Add(new Vector2(0, -1)); prof.Add(new Vector2(0.5f, -1)); prof.Add(new Vector2(0.5f, 1)); prof.Add(new Vector2(0, 1));
					Lathe(prof, 24);
					break;
			}
			m = new Mesh { name = type.ToString() };
			m.vertices = v.ToArray();
			m.uv = uv.ToArray();
			m.triangles = t.ToArray();
			m.RecalculateNormals();
			return primitives[type] = m;
		}
	}
}
