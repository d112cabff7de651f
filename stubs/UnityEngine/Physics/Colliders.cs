// Engine stand-in: Collider and its shapes (box, sphere, capsule, mesh, terrain heightfield,
// character controller), each with a ray test, world bounds and the point tests the contact pass uses.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class PhysicMaterial : Object
	{
		public PhysicMaterial() { }
		public PhysicMaterial(string name) { this.name = name; }
		public float dynamicFriction { get; set; } = 0.6f;
		public float bounciness { get; set; }
	}

	public partial class Collider : Component
	{
		internal static readonly List<Collider> all = new List<Collider>();

		static Collider()
		{
			Physics.Hook();
			Engine.resetHooks += all.Clear;
		}

		public Collider() => all.Add(this);

		bool isOn = true;
		internal Bounds stepBounds;
		internal Rigidbody stepBody;

		public bool enabled { get => isOn; set => isOn = value; }
		public bool isTrigger { get; set; }
		public PhysicMaterial sharedMaterial { get; set; }

		/// <summary>
		/// In this stub the getter returns the shared material itself and only creates one when
		/// none is set, so a change made through material reaches every collider sharing it.
		/// Unity's getter gives the collider its own copy of a shared material.
		/// </summary>
		public PhysicMaterial material
		{
			get { if (sharedMaterial == null) sharedMaterial = new PhysicMaterial(); return sharedMaterial; }
			set => sharedMaterial = value;
		}

		public Rigidbody attachedRigidbody => gameObject == null ? null : gameObject.GetComponentInParent<Rigidbody>();

		/// <summary>
		/// In this stub the box is computed even when the collider is disabled or its GameObject is
		/// inactive. Unity returns empty bounds in those cases.
		/// </summary>
		public Bounds bounds => gameObject == null ? default : WorldBounds();

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default;
			if (!Active || !Cast(ray, maxDistance, out hitInfo)) return false;
			hitInfo.collider = this;
			return true;
		}

		internal bool Active => !destroyed && isOn && gameObject != null && gameObject.Live;

		/// Takes part in contacts and queries (a WheelCollider only casts its own ray).
		internal virtual bool Solid => true;
		internal virtual Bounds WorldBounds() => new Bounds(transform.position, Vector3.zero);
		internal virtual bool Cast(Ray ray, float max, out RaycastHit hit) { hit = default; return false; }
		/// The nearest point of the shape to p, or p itself when p is inside.
		internal virtual Vector3 Closest(Vector3 p, out bool inside) { inside = false; return transform.position; }
		/// For a point inside: the way out (normal) and how far.
		internal virtual void Depth(Vector3 p, out Vector3 normal, out float depth) { normal = Vector3.up; depth = 0; }
		/// Points with radii that stand for the shape when it moves against others.
		internal virtual void Features(List<Vector4> into) { }

		// ---- shape helpers ----

		internal struct Box
		{
			public Vector3 c, ax, ay, az, he;

			public Vector3 Local(Vector3 p) { Vector3 d = p - c; return new Vector3(Vector3.Dot(d, ax), Vector3.Dot(d, ay), Vector3.Dot(d, az)); }
			public Vector3 World(Vector3 l) => c + ax * l.x + ay * l.y + az * l.z;
			Vector3 Axis(int i) => i == 0 ? ax : i == 1 ? ay : az;

			public Bounds Bounds()
			{
				Vector3 e = new Vector3(
					Mathf.Abs(ax.x) * he.x + Mathf.Abs(ay.x) * he.y + Mathf.Abs(az.x) * he.z,
					Mathf.Abs(ax.y) * he.x + Mathf.Abs(ay.y) * he.y + Mathf.Abs(az.y) * he.z,
					Mathf.Abs(ax.z) * he.x + Mathf.Abs(ay.z) * he.y + Mathf.Abs(az.z) * he.z);
				return new Bounds(c, e * 2f);
			}

			public Vector3 Closest(Vector3 p, out bool inside)
			{
				Vector3 l = Local(p);
				inside = Mathf.Abs(l.x) <= he.x && Mathf.Abs(l.y) <= he.y && Mathf.Abs(l.z) <= he.z;
				if (inside) return p;
				return World(new Vector3(Mathf.Clamp(l.x, -he.x, he.x), Mathf.Clamp(l.y, -he.y, he.y), Mathf.Clamp(l.z, -he.z, he.z)));
			}

			public void Depth(Vector3 p, out Vector3 normal, out float depth)
			{
				Vector3 l = Local(p);
				depth = float.MaxValue; normal = ay;
				for (int i = 0; i < 3; i++)
				{
					float d = he[i] - Mathf.Abs(l[i]);
					if (d < depth) { depth = d; normal = Axis(i) * (l[i] < 0 ? -1f : 1f); }
				}
			}

			public bool Cast(Ray ray, float max, out RaycastHit hit)
			{
				hit = default;
				Vector3 o = Local(ray.origin), d = new Vector3(Vector3.Dot(ray.direction, ax), Vector3.Dot(ray.direction, ay), Vector3.Dot(ray.direction, az));
				float tmin = 0, tmax = max;
				int axis = -1; float sign = 0;
				for (int i = 0; i < 3; i++)
				{
					if (Mathf.Abs(d[i]) < 1e-9f)
					{
						if (Mathf.Abs(o[i]) > he[i]) return false;
						continue;
					}
					float t1 = (-he[i] - o[i]) / d[i], t2 = (he[i] - o[i]) / d[i];
					float s = -1f;
					if (t1 > t2) { float tt = t1; t1 = t2; t2 = tt; s = 1f; }
					if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
					if (t2 < tmax) tmax = t2;
					if (tmin > tmax) return false;
				}
				if (axis < 0) return false; // starts inside
				hit.point = ray.GetPoint(tmin);
				hit.distance = tmin;
				hit.normal = Axis(axis) * sign;
				return true;
			}

			public void Features(List<Vector4> into)
			{
				into.Add(P(c, 0));
				for (int x = -1; x <= 1; x += 2)
					for (int y = -1; y <= 1; y += 2)
						for (int z = -1; z <= 1; z += 2)
							into.Add(P(World(new Vector3(he.x * x, he.y * y, he.z * z)), 0));
				for (int i = 0; i < 3; i++)
					for (int s = -1; s <= 1; s += 2)
					{
						Vector3 l = Vector3.zero; l[i] = he[i] * s;
						into.Add(P(World(l), 0));
					}
			}
		}

		internal static Vector4 P(Vector3 p, float r) => new Vector4(p.x, p.y, p.z, r);

		internal static Box MakeBox(Transform t, Vector3 center, Vector3 size)
		{
			Quaternion r = t.rotation; Vector3 s = t.lossyScale;
			return new Box
			{
				c = t.TransformPoint(center), ax = r * Vector3.right, ay = r * Vector3.up, az = r * Vector3.forward,
				he = new Vector3(Mathf.Abs(s.x * size.x), Mathf.Abs(s.y * size.y), Mathf.Abs(s.z * size.z)) * 0.5f
			};
		}

		internal static bool SphereCast(Vector3 c, float r, Ray ray, float max, out RaycastHit hit)
		{
			hit = default;
			Vector3 m = ray.origin - c;
			float b = Vector3.Dot(m, ray.direction), cc = m.sqrMagnitude - r * r;
			if (cc <= 0 || b > 0) return false;
			float disc = b * b - cc;
			if (disc < 0) return false;
			float t = -b - Mathf.Sqrt(disc);
			if (t < 0 || t > max) return false;
			hit.distance = t; hit.point = ray.GetPoint(t); hit.normal = (hit.point - c).normalized;
			return true;
		}

		internal static Vector3 OnSegment(Vector3 a, Vector3 b, Vector3 p)
		{
			Vector3 ab = b - a;
			float len = ab.sqrMagnitude;
			return len < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
		}

		internal static bool CapsuleCast(Vector3 a, Vector3 b, float r, Ray ray, float max, out RaycastHit hit)
		{
			hit = default;
			Vector3 closest = OnSegment(a, b, ray.origin);
			if ((ray.origin - closest).sqrMagnitude <= r * r) return false; // starts inside
			bool found = false;
			if (SphereCast(a, r, ray, max, out RaycastHit h1)) { hit = h1; found = true; }
			if (SphereCast(b, r, ray, max, out RaycastHit h2) && (!found || h2.distance < hit.distance)) { hit = h2; found = true; }
			// The side: the ray against the infinite cylinder, kept between the caps.
			Vector3 axis = b - a; float len = axis.magnitude;
			if (len > 1e-6f)
			{
				axis /= len;
				Vector3 m = ray.origin - a;
				Vector3 dp = ray.direction - axis * Vector3.Dot(ray.direction, axis), mp = m - axis * Vector3.Dot(m, axis);
				float qa = dp.sqrMagnitude, qb = 2 * Vector3.Dot(dp, mp), qc = mp.sqrMagnitude - r * r;
				float disc = qb * qb - 4 * qa * qc;
				if (qa > 1e-12f && disc >= 0)
				{
					float t = (-qb - Mathf.Sqrt(disc)) / (2 * qa);
					if (t >= 0 && t <= max && (!found || t < hit.distance))
					{
						Vector3 p = ray.GetPoint(t);
						float along = Vector3.Dot(p - a, axis);
						if (along >= 0 && along <= len)
						{
							hit.distance = t; hit.point = p; hit.normal = (p - (a + axis * along)).normalized;
							found = true;
						}
					}
				}
			}
			return found;
		}
	}

	public sealed class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal Box Shape => MakeBox(transform, center, size);
		internal override Bounds WorldBounds() => Shape.Bounds();
		internal override bool Cast(Ray ray, float max, out RaycastHit hit) => Shape.Cast(ray, max, out hit);
		internal override Vector3 Closest(Vector3 p, out bool inside) => Shape.Closest(p, out inside);
		internal override void Depth(Vector3 p, out Vector3 normal, out float depth) => Shape.Depth(p, out normal, out depth);
		internal override void Features(List<Vector4> into) => Shape.Features(into);
	}

	public sealed class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		internal Vector3 WorldCenter => transform.TransformPoint(center);

		internal float WorldRadius
		{
			get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); }
		}

		internal override Bounds WorldBounds() => new Bounds(WorldCenter, Vector3.one * WorldRadius * 2f);
		internal override bool Cast(Ray ray, float max, out RaycastHit hit) => SphereCast(WorldCenter, WorldRadius, ray, max, out hit);

		internal override Vector3 Closest(Vector3 p, out bool inside)
		{
			Vector3 c = WorldCenter, d = p - c; float r = WorldRadius;
			inside = d.sqrMagnitude <= r * r;
			return inside ? p : c + d.normalized * r;
		}

		internal override void Depth(Vector3 p, out Vector3 normal, out float depth)
		{
			Vector3 d = p - WorldCenter;
			normal = d.sqrMagnitude < 1e-12f ? Vector3.up : d.normalized;
			depth = WorldRadius - d.magnitude;
		}

		internal override void Features(List<Vector4> into) => into.Add(P(WorldCenter, WorldRadius));
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		/// The axis: 0 X, 1 Y, 2 Z.
		public int direction { get; set; } = 1;

		internal void Segment(out Vector3 a, out Vector3 b, out float r) => CapsuleSegment(transform, center, radius, height, direction, out a, out b, out r);

		internal static void CapsuleSegment(Transform t, Vector3 center, float radius, float height, int dir, out Vector3 a, out Vector3 b, out float r)
		{
			Vector3 s = t.lossyScale;
			float along = Mathf.Abs(s[dir]);
			r = radius * Mathf.Max(Mathf.Abs(s[(dir + 1) % 3]), Mathf.Abs(s[(dir + 2) % 3]));
			float half = Mathf.Max(0, height * along * 0.5f - r);
			Vector3 axis = Vector3.zero; axis[dir] = 1;
			axis = t.rotation * axis;
			Vector3 c = t.TransformPoint(center);
			a = c - axis * half; b = c + axis * half;
		}

		internal override Bounds WorldBounds() { Segment(out var a, out var b, out float r); var bb = new Bounds(a, Vector3.one * r * 2); bb.Encapsulate(new Bounds(b, Vector3.one * r * 2)); return bb; }
		internal override bool Cast(Ray ray, float max, out RaycastHit hit) { Segment(out var a, out var b, out float r); return CapsuleCast(a, b, r, ray, max, out hit); }

		internal override Vector3 Closest(Vector3 p, out bool inside)
		{
			Segment(out var a, out var b, out float r);
			Vector3 q = OnSegment(a, b, p), d = p - q;
			inside = d.sqrMagnitude <= r * r;
			return inside ? p : q + d.normalized * r;
		}

		internal override void Depth(Vector3 p, out Vector3 normal, out float depth)
		{
			Segment(out var a, out var b, out float r);
			Vector3 d = p - OnSegment(a, b, p);
			normal = d.sqrMagnitude < 1e-12f ? transform.up : d.normalized;
			depth = r - d.magnitude;
		}

		internal override void Features(List<Vector4> into)
		{
			Segment(out var a, out var b, out float r);
			for (int i = 0; i <= 4; i++) into.Add(P(Vector3.Lerp(a, b, i / 4f), r));
		}
	}

	/// A character's capsule (Y axis); the game only switches it on and off.
	public sealed class CharacterController : CapsuleCollider
	{
		/// <summary>
		/// Here CharacterController derives from CapsuleCollider, so type tests and
		/// GetComponent&lt;CapsuleCollider&gt;() also find it. In Unity it derives directly from
		/// Collider, and this stub also has no Move or grounding members.
		/// </summary>
		public CharacterController() { radius = 0.5f; height = 2f; direction = 1; }
	}

	/// Rays hit the mesh's triangles (front faces); other shapes touch its triangles, or its bounds when
	/// convex (a hull stands in as the box).
	public sealed class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
		public bool convex { get; set; }

		internal override bool Solid => sharedMesh != null;

		Box Shape
		{
			get { Bounds b = sharedMesh != null ? sharedMesh.bounds : default; return MakeBox(transform, b.center, b.size); }
		}

		internal override Bounds WorldBounds() => Shape.Bounds();
		internal override Vector3 Closest(Vector3 p, out bool inside)
		{
			if (convex) return Shape.Closest(p, out inside);
			Vector3 q = Nearest(p, out Vector3 n);
			inside = Vector3.Dot(p - q, n) < 0; // behind the nearest triangle: under the surface
			return q;
		}

		/// The nearest point on any triangle, with that triangle's front normal (world space).
		Vector3 Nearest(Vector3 p, out Vector3 normal)
		{
			Vector3[] v = sharedMesh.verts;
			int[] tris = sharedMesh.AllTriangles();
			Vector3 lp = transform.InverseTransformPoint(p), best = lp, n = Vector3.up;
			float bestD = float.MaxValue;
			for (int i = 0; i + 2 < tris.Length; i += 3)
			{
				if (tris[i] >= v.Length || tris[i + 1] >= v.Length || tris[i + 2] >= v.Length) continue;
				Vector3 a = v[tris[i]], b = v[tris[i + 1]], c = v[tris[i + 2]];
				Vector3 q = ClosestOnTriangle(lp, a, b, c);
				float d = (q - lp).sqrMagnitude;
				if (d < bestD - 1e-6f || (d < bestD + 1e-6f && Vector3.Dot(lp - q, Vector3.Cross(b - a, c - a)) > 0)) { bestD = d; best = q; n = Vector3.Cross(b - a, c - a); }
			}
			normal = transform.TransformDirection(n).normalized;
			return transform.TransformPoint(best);
		}

		static Vector3 ClosestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
		{
			Vector3 ab = b - a, ac = c - a, ap = p - a;
			float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
			if (d1 <= 0 && d2 <= 0) return a;
			Vector3 bp = p - b;
			float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
			if (d3 >= 0 && d4 <= d3) return b;
			float vc = d1 * d4 - d3 * d2;
			if (vc <= 0 && d1 >= 0 && d3 <= 0) return a + ab * (d1 / (d1 - d3));
			Vector3 cp = p - c;
			float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
			if (d6 >= 0 && d5 <= d6) return c;
			float vb = d5 * d2 - d1 * d6;
			if (vb <= 0 && d2 >= 0 && d6 <= 0) return a + ac * (d2 / (d2 - d6));
			float va = d3 * d6 - d5 * d4;
			if (va <= 0 && d4 - d3 >= 0 && d5 - d6 >= 0) return b + (c - b) * ((d4 - d3) / (d4 - d3 + d5 - d6));
			float den = 1f / (va + vb + vc);
			return a + ab * (vb * den) + ac * (vc * den);
		}

		internal override void Depth(Vector3 p, out Vector3 normal, out float depth)
		{
			if (convex) { Shape.Depth(p, out normal, out depth); return; }
			Vector3 q = Nearest(p, out normal); // out through the nearest triangle's front
			depth = Mathf.Max(0, -Vector3.Dot(p - q, normal));
		}

		internal override void Features(List<Vector4> into) { if (convex) Shape.Features(into); }

		internal override bool Cast(Ray ray, float max, out RaycastHit hit)
		{
			hit = default;
			if (sharedMesh == null) return false;
			Vector3[] v = sharedMesh.verts;
			int[] tris = sharedMesh.AllTriangles();
			Transform t = transform;
			Vector3 lo = t.InverseTransformPoint(ray.origin);
			Vector3 ld = t.InverseTransformPoint(ray.origin + ray.direction) - lo;
			// Quick test against the local bounds first.
			Bounds lb = sharedMesh.bounds; lb.Expand(1e-3f);
			if (!new Box { c = lb.center, ax = Vector3.right, ay = Vector3.up, az = Vector3.forward, he = lb.extents }.Cast(new Ray(lo, ld), float.MaxValue, out _) && !lb.Contains(lo))
				return false;
			float best = max; int bestTri = -1; Vector3 bestN = Vector3.zero;
			for (int i = 0; i + 2 < tris.Length; i += 3)
			{
				if (tris[i] >= v.Length || tris[i + 1] >= v.Length || tris[i + 2] >= v.Length) continue;
				Vector3 a = v[tris[i]], e1 = v[tris[i + 1]] - a, e2 = v[tris[i + 2]] - a;
				Vector3 n = Vector3.Cross(e1, e2);
				if (Vector3.Dot(n, ld) >= 0) continue; // back face
				Vector3 pv = Vector3.Cross(ld, e2);
				float det = Vector3.Dot(e1, pv);
				if (Mathf.Abs(det) < 1e-12f) continue;
				float inv = 1f / det;
				Vector3 tv = lo - a;
				float u = Vector3.Dot(tv, pv) * inv;
				if (u < 0 || u > 1) continue;
				Vector3 qv = Vector3.Cross(tv, e1);
				float w = Vector3.Dot(ld, qv) * inv;
				if (w < 0 || u + w > 1) continue;
				float s = Vector3.Dot(e2, qv) * inv;
				if (s < 0 || s > best) continue;
				best = s; bestTri = i / 3; bestN = n;
			}
			if (bestTri < 0) return false;
			Vector3 sc = t.lossyScale;
			Vector3 wn = t.rotation * new Vector3(bestN.x / NonZero(sc.x), bestN.y / NonZero(sc.y), bestN.z / NonZero(sc.z));
			hit.distance = best; hit.point = ray.GetPoint(best); hit.normal = wn.normalized; hit.triangleIndex = bestTri;
			return true;
		}

		static float NonZero(float f) => Mathf.Abs(f) < 1e-9f ? 1e-9f : f;
	}

	/// The terrain's heightfield, at the object's position (rotation and scale ignored, as Unity does).
	public sealed class TerrainCollider : Collider
	{
		public TerrainData terrainData { get; set; }

		internal override bool Solid => terrainData != null;

		internal bool Over(Vector3 p, out float height, out Vector3 normal)
		{
			height = 0; normal = Vector3.up;
			TerrainData d = terrainData;
			if (d == null) return false;
			Vector3 o = transform.position, size = d.size;
			if (size.x <= 0 || size.z <= 0) return false;
			float nx = (p.x - o.x) / size.x, nz = (p.z - o.z) / size.z;
			if (nx < 0 || nx > 1 || nz < 0 || nz > 1) return false;
			height = o.y + d.GetInterpolatedHeight(nx, nz);
			normal = d.GetInterpolatedNormal(nx, nz);
			return true;
		}

		internal override Bounds WorldBounds()
		{
			if (terrainData == null) return new Bounds(transform.position, Vector3.zero);
			Vector3 size = terrainData.size;
			return new Bounds(transform.position + size * 0.5f, size);
		}

		internal override Vector3 Closest(Vector3 p, out bool inside)
		{
			inside = false;
			if (!Over(p, out float h, out _)) return WorldBounds().ClosestPoint(p);
			if (p.y <= h) { inside = true; return p; }
			return new Vector3(p.x, h, p.z);
		}

		internal override void Depth(Vector3 p, out Vector3 normal, out float depth)
		{
			Over(p, out float h, out normal);
			depth = (h - p.y) * normal.y;
		}

		internal override bool Cast(Ray ray, float max, out RaycastHit hit)
		{
			hit = default;
			if (terrainData == null) return false;
			Bounds b = WorldBounds(); b.Expand(new Vector3(0, 0.02f, 0));
			// Clip the ray to the terrain's box.
			Vector3 o = ray.origin, d = ray.direction;
			float t0 = 0, t1 = max;
			for (int i = 0; i < 3; i++)
			{
				if (Mathf.Abs(d[i]) < 1e-9f) { if (o[i] < b.min[i] || o[i] > b.max[i]) return false; continue; }
				float a = (b.min[i] - o[i]) / d[i], c = (b.max[i] - o[i]) / d[i];
				if (a > c) { float tt = a; a = c; c = tt; }
				t0 = Mathf.Max(t0, a); t1 = Mathf.Min(t1, c);
				if (t0 > t1) return false;
			}
			TerrainData data = terrainData;
			int res = Mathf.Max(2, data.heightmapResolution);
			float cell = Mathf.Max(0.05f, Mathf.Min(data.size.x, data.size.z) / (res - 1) * 0.5f);
			int steps = Mathf.Min(20000, Mathf.CeilToInt((t1 - t0) / cell) + 1);
			float step = (t1 - t0) / Mathf.Max(1, steps);
			float prevT = t0;
			float prevF = F(ray.GetPoint(Mathf.Min(t0 + 1e-4f, t1)), out bool prevOk);
			if (prevOk && prevF < 0)
			{
				if (t0 <= 0) return false; // starts under the surface
				// Comes in through the side of the terrain's box, under the surface.
				hit.distance = t0; hit.point = ray.GetPoint(t0); hit.normal = -ray.direction;
				return true;
			}
			for (int i = 1; i <= steps; i++)
			{
				float t = t0 + step * i;
				float f = F(ray.GetPoint(t), out bool ok);
				if (ok && f <= 0)
				{
					float lo = prevOk ? prevT : t, hi = t;
					for (int k = 0; k < 24; k++)
					{
						float mid = (lo + hi) * 0.5f;
						if (F(ray.GetPoint(mid), out _) > 0) lo = mid; else hi = mid;
					}
					hit.distance = hi; hit.point = ray.GetPoint(hi);
					Over(hit.point, out _, out Vector3 n);
					hit.normal = n;
					return true;
				}
				prevT = t; prevF = f; prevOk = ok;
			}
			return false;
		}

		float F(Vector3 p, out bool ok) { ok = Over(p, out float h, out _); return p.y - h; }
	}
}
