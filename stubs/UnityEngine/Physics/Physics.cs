// Engine stand-in: Physics queries (Raycast, SphereCast, OverlapSphere, ...) over the scene's
// colliders with layer masks and triggers, RaycastHit and LayerMask (layer names are project
// settings: the built-in ones, plus those a scene defines with Engine.DefineLayer).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public int triangleIndex { get; internal set; }
		public Collider collider { get; internal set; }
		public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;

		public Transform transform
		{
			get
			{
				if (collider == null) return null;
				Rigidbody rb = collider.attachedRigidbody;
				return rb != null ? rb.transform : collider.transform;
			}
		}
	}

	public struct LayerMask
	{
		int m_Mask;

		static readonly string[] names = new string[32];

		static LayerMask()
		{
			names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[4] = "Water"; names[5] = "UI";
		}

		public int value { get => m_Mask; set => m_Mask = value; }

		public static implicit operator int(LayerMask mask) => mask.m_Mask;
		public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

		public static int NameToLayer(string layerName) => System.Array.IndexOf(names, layerName);

		public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? names[layer] ?? "" : "";

		internal static void Define(int layer, string name) => names[layer] = name;
	}

	public static partial class Engine
	{
		/// Names a user layer (8-31), as the project's tag manager does.
		public static void DefineLayer(int layer, string name) => LayerMask.Define(layer, name);
	}

	public static partial class Physics
	{
		public const int DefaultRaycastLayers = -5;
		public const int AllLayers = -1;

		public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
		public static bool queriesHitTriggers { get; set; } = true;

		static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();

		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
		{
			if (collider1 is null || collider2 is null) return;
			if (ignore) { ignored.Add((collider1, collider2)); ignored.Add((collider2, collider1)); }
			else { ignored.Remove((collider1, collider2)); ignored.Remove((collider2, collider1)); }
		}

		// The layer collision matrix: bit l2 of row l1 set when the layers ignore each other.
		static readonly int[] layerIgnores = new int[32];

		public static bool GetIgnoreLayerCollision(int layer1, int layer2) =>
			layer1 >= 0 && layer1 < 32 && layer2 >= 0 && layer2 < 32 && (layerIgnores[layer1] & (1 << layer2)) != 0;

		/// Whether the two never touch (IgnoreCollision or their layers).
		internal static bool Ignored(Collider a, Collider b) =>
			ignored.Contains((a, b)) || GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer);

		static void ClearIgnores() { ignored.Clear(); System.Array.Clear(layerIgnores, 0, 32); }

		// ---- rays ----

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			Raycast(new Ray(origin, direction), out _, maxDistance, layerMask, queryTriggerInteraction);

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

		public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			Raycast(ray, out _, maxDistance, layerMask, queryTriggerInteraction);

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			hitInfo = default;
			bool found = false;
			foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
			{
				if (c.Cast(ray, found ? hitInfo.distance : maxDistance, out RaycastHit h) && (!found || h.distance < hitInfo.distance))
				{
					h.collider = c; hitInfo = h; found = true;
				}
			}
			return found;
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			var hits = new List<RaycastHit>();
			foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
				if (c.Cast(ray, maxDistance, out RaycastHit h)) { h.collider = c; hits.Add(h); }
			// This stub sorts the hits nearest first, while Unity gives RaycastAll results in no
			// set order.
			return hits.OrderBy(h => h.distance).ToArray();
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			RaycastAll(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction);

		public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			Linecast(start, end, out _, layerMask, queryTriggerInteraction);

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			Vector3 d = end - start;
			return Raycast(new Ray(start, d), out hitInfo, d.magnitude, layerMask, queryTriggerInteraction);
		}

		// ---- spheres ----

		/// A sphere swept along the direction: rays from the points of its front half, the nearest hit
		/// of each collider kept (colliders the sphere already overlaps at the start are not hit).
		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			var best = new Dictionary<Collider, RaycastHit>();
			Vector3 dir = direction.normalized;
			if (dir == Vector3.zero) return new RaycastHit[0];
			List<Collider> cands = Candidates(layerMask, queryTriggerInteraction).ToList();
			// This stub leaves out colliders the sphere already overlaps at the start. Unity's
			// SphereCastAll returns them with distance zero, a zero point and a normal opposite
			// the sweep, and only SphereCast leaves them out.
			var starting = new HashSet<Collider>(cands.Where(c => Overlaps(c, origin, radius)));
			foreach (Vector3 p in SweepPoints(origin, radius, dir))
			{
				var ray = new Ray(p, dir);
				foreach (Collider c in cands)
				{
					if (starting.Contains(c)) continue;
					if (c.Cast(ray, maxDistance, out RaycastHit h) && (!best.TryGetValue(c, out RaycastHit old) || h.distance < old.distance))
					{
						h.collider = c; best[c] = h;
					}
				}
			}
			return best.Values.OrderBy(h => h.distance).ToArray();
		}

		public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			SphereCastAll(ray.origin, radius, ray.direction, maxDistance, layerMask, queryTriggerInteraction);

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			RaycastHit[] all = SphereCastAll(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction);
			hitInfo = all.Length > 0 ? all[0] : default;
			return all.Length > 0;
		}

		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

		static IEnumerable<Vector3> SweepPoints(Vector3 c, float r, Vector3 dir)
		{
			yield return c + dir * r;
			Vector3 a = Vector3.Cross(dir, Mathf.Abs(dir.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
			Vector3 b = Vector3.Cross(dir, a);
			for (int ring = 1; ring <= 2; ring++)
			{
				float tilt = ring * 45f * Mathf.Deg2Rad;
				for (int k = 0; k < 8; k++)
				{
					float ang = k * Mathf.PI / 4f;
					Vector3 side = a * Mathf.Cos(ang) + b * Mathf.Sin(ang);
					yield return c + (dir * Mathf.Cos(tilt) + side * Mathf.Sin(tilt)) * r;
				}
			}
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			Candidates(layerMask, queryTriggerInteraction).Where(c => Overlaps(c, position, radius)).ToArray();

		static bool Overlaps(Collider c, Vector3 p, float r)
		{
			Bounds b = c.WorldBounds(); b.Expand(r * 2f);
			if (!b.Contains(p)) return false;
			Vector3 q = c.Closest(p, out bool inside);
			return inside || (q - p).sqrMagnitude <= r * r;
		}

		/// The live colliders a query looks at.
		static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction q)
		{
			bool triggers = q == QueryTriggerInteraction.Collide || q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers;
			foreach (Collider c in Collider.all.ToArray())
			{
				if (!c.Solid || !c.Active || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
				if (c.isTrigger && !triggers) continue;
				yield return c;
			}
		}

		/// Whether the ray passes through the box within max.
		static bool Crosses(Ray ray, float max, Bounds b)
		{
			Vector3 o = ray.origin, d = ray.direction, min = b.min, mx = b.max;
			float t0 = 0, t1 = max;
			for (int i = 0; i < 3; i++)
			{
				if (Mathf.Abs(d[i]) < 1e-9f) { if (o[i] < min[i] || o[i] > mx[i]) return false; continue; }
				float a = (min[i] - o[i]) / d[i], c = (mx[i] - o[i]) / d[i];
				if (a > c) { float t = a; a = c; c = t; }
				if (a > t0) t0 = a;
				if (c < t1) t1 = c;
				if (t0 > t1) return false;
			}
			return true;
		}

		/// A wheel's ray (during the step, on the step's bounds): solid colliders not of its own body.
		internal static bool WheelRay(Ray ray, float max, Rigidbody body, WheelCollider wheel, out RaycastHit hitInfo)
		{
			hitInfo = default;
			bool found = false;
			foreach (Collider c in Collider.all)
			{
				if (!c.Solid || c.isTrigger || !c.Active || ReferenceEquals(c.stepBody, body) || !Crosses(ray, max, c.stepBounds) || Ignored(wheel, c)) continue;
				if (c.Cast(ray, found ? hitInfo.distance : max, out RaycastHit h) && (!found || h.distance < hitInfo.distance))
				{
					h.collider = c; hitInfo = h; found = true;
				}
			}
			return found;
		}
	}
}
