// Engine stand-in: Renderer's materials and bounds, MeshRenderer, SkinnedMeshRenderer, TrailRenderer,
// LineRenderer. Nothing is drawn. As in Unity, `material(s)` gives this renderer its own copy of a
// shared material on first use; bounds come from the MeshFilter's mesh and the transform.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace UnityEngine
{
	public partial class Renderer
	{
		Material[] shared = new Material[0];
		// Copies made by this renderer (readonly: a clone of the object makes its own again).
		readonly List<Material> own = new List<Material>();

		/// <summary>
		/// Visibility here follows only the enabled flag and the object's active state; in Unity,
		/// isVisible is true only while some camera, the scene view included, renders the object.
		/// </summary>
		public bool isVisible => enabled && gameObject != null && gameObject.activeInHierarchy;

		public Material sharedMaterial
		{
			get => shared.Length > 0 ? shared[0] : null;
			set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; }
		}

		public Material[] sharedMaterials
		{
			get => (Material[])shared.Clone();
			set => shared = value == null ? new Material[0] : (Material[])value.Clone();
		}

		public Material material
		{
			get { if (shared.Length == 0) shared = new Material[1]; return Own(0); }
			set => sharedMaterial = value;
		}

		public Material[] materials
		{
			get { for (int i = 0; i < shared.Length; i++) Own(i); return (Material[])shared.Clone(); }
			set => sharedMaterials = value;
		}

		Material Own(int i)
		{
			Material m = shared[i];
			if (m != null && own.Contains(m)) return m;
			m = m != null ? new Material(m) { name = m.name + " (Instance)" } : new Material(Shader.Find("Standard")) { name = "Default-Material (Instance)" };
			own.Add(m);
			return shared[i] = m;
		}

		public Bounds bounds
		{
			get
			{
				Mesh mesh = LocalMesh();
				if (mesh == null) return new Bounds(transform.position, Vector3.zero);
				Bounds local = mesh.bounds;
				Vector3 c = local.center, e = local.extents;
				var b = new Bounds(transform.TransformPoint(c), Vector3.zero);
				for (int i = 0; i < 8; i++)
					b.Encapsulate(transform.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
				return b;
			}
		}

		internal virtual Mesh LocalMesh()
		{
			MeshFilter mf = GetComponent<MeshFilter>();
			return mf != null ? mf.sharedMesh : null;
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
		public bool updateWhenOffscreen { get; set; }

		internal override Mesh LocalMesh() => sharedMesh;
	}

	public sealed class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public float widthMultiplier { get; set; } = 1f;
		/// <summary>
		/// This does nothing here, while Unity's Clear removes every point of the trail.
		/// </summary>
		public void Clear() { }
	}

	public sealed class LineRenderer : Renderer
	{
		Vector3[] points = new Vector3[0];

		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public float widthMultiplier { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;

		public Vector3 GetPosition(int index) => points[index];
	}
}
