// Engine stand-in: the physics step (wheels, integration, contacts pushing bodies out of solid
// colliders and terrain, trigger and collision enter/stay/exit messages), Collision and ContactPoint,
// and the OnMouse* messages sent each frame from a ray under the mouse.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public struct ContactPoint
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public float separation { get; internal set; }
		public Collider thisCollider { get; internal set; }
		public Collider otherCollider { get; internal set; }
	}

	public class Collision
	{
		internal Collider other;
		internal ContactPoint[] contactList = new ContactPoint[0];

		public Collider collider => other;
		public Rigidbody rigidbody => other != null ? other.stepBody ?? other.attachedRigidbody : null;
		public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : other?.gameObject;
		public Transform transform => gameObject?.transform;
		public Vector3 relativeVelocity { get; internal set; }
		public Vector3 impulse { get; internal set; }
		public ContactPoint[] contacts => contactList;
	}

	public static partial class Physics
	{
		internal const int StepsToSleep = 15;
		const float SleepEnergy = 0.005f;
		static bool hooked;
		static int stepIndex;

		// The touching pairs of the last step; a pair's key is ordered by instance id.
		static Dictionary<(Collider, Collider), PairState> pairs = new Dictionary<(Collider, Collider), PairState>();

		sealed class PairState
		{
			public bool trigger;
			public Collider a, b;
			public List<ContactPoint> contacts = new List<ContactPoint>();
			public Vector3 relVelAtoB; // velocity of b relative to a, before the push
			public Vector3 impulse;
		}

		internal static void Hook()
		{
			if (hooked) return;
			hooked = true;
			Engine.physicsStep += Step;
			Engine.frameStart += MouseEvents;
			Engine.resetHooks += () => { pairs.Clear(); ClearIgnores(); mouseOver = mouseDown = null; };
		}

		static readonly Dictionary<Rigidbody, (int step, Bounds? b)> boundsCache = new Dictionary<Rigidbody, (int, Bounds?)>();

		/// The body's colliders' bounds in its local space (for the centre of mass and inertia).
		internal static Bounds? LocalBounds(Rigidbody rb)
		{
			if (boundsCache.TryGetValue(rb, out var cached) && cached.step == stepIndex) return cached.b;
			Bounds? result = null;
			if (rb.gameObject != null)
			{
				Transform t = rb.transform;
				foreach (Collider c in rb.gameObject.GetComponentsInChildren<Collider>())
				{
					if (!c.enabled || c.isTrigger || c.attachedRigidbody != rb) continue; // triggers have no mass
					Bounds wb = c.WorldBounds();
					for (int i = 0; i < 8; i++)
					{
						Vector3 corner = wb.center + Vector3.Scale(wb.extents, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1));
						Vector3 l = t.InverseTransformPoint(corner);
						if (result == null) result = new Bounds(l, Vector3.zero);
						else { Bounds bb = result.Value; bb.Encapsulate(l); result = bb; }
					}
				}
			}
			boundsCache[rb] = (stepIndex, result);
			return result;
		}

		// ---- the step ----

		static void Step(float dt)
		{
			stepIndex++;
			Collider.all.RemoveAll(c => c.destroyed);
			Rigidbody.bodies.RemoveAll(b => b.destroyed);
			if (boundsCache.Count > 256) boundsCache.Clear();
			List<Collider> live = Collider.all.Where(c => c.Active).ToList();
			List<Rigidbody> simulated = Rigidbody.bodies.Where(b => b.Simulated).ToList();
			// Each collider's body: the nearest one above it (outer bodies first, inner ones win).
			foreach (Collider c in live) c.stepBody = null;
			foreach (Rigidbody rb in simulated.OrderBy(Depth))
				foreach (Collider c in rb.gameObject.GetComponentsInChildren<Collider>()) c.stepBody = rb;
			List<Collider> solid = live.Where(c => c.Solid).ToList();
			foreach (Collider c in solid) c.stepBounds = c.WorldBounds();

			// Wheels push their bodies first.
			var wheelsOf = live.OfType<WheelCollider>().Where(w => w.stepBody != null && w.stepBody.Dynamic).GroupBy(w => w.stepBody);
			foreach (var group in wheelsOf)
			{
				int count = group.Count();
				foreach (WheelCollider w in group) w.Simulate(dt, group.Key, count);
			}

			var before = new Dictionary<Rigidbody, (Vector3 p, Quaternion r, Vector3 v, Vector3 w)>();
			foreach (Rigidbody rb in simulated)
			{
				before[rb] = (rb.transform.position, rb.transform.rotation, rb.velocity, rb.angularVelocity);
				rb.Step(dt);
			}

			foreach (Collider c in solid) if (!(c.stepBody is null) && c.stepBody.Simulated) c.stepBounds = c.WorldBounds();

			var now = new Dictionary<(Collider, Collider), PairState>();
			// Each collider of a body against everything else it may touch.
			foreach (Collider a in solid)
			{
				Rigidbody ra = a.stepBody;
				// A character controller without a body still meets triggers, as in Unity.
				bool character = ra is null && a is CharacterController;
				if (!character && (ra is null || !ra.detectCollisions)) continue;
				Bounds aBounds = a.stepBounds;
				aBounds.Expand(0.02f);
				foreach (Collider b in solid)
				{
					if (ReferenceEquals(a, b) || !character && ReferenceEquals(b.stepBody, ra)) continue;
					Bounds bb = b.stepBounds;
					if (!Near(ref aBounds, ref bb)) continue;
					Rigidbody rb = b.stepBody;
					if (!(rb is null) && !rb.detectCollisions) continue;
					var key = Key(a, b);
					if (now.ContainsKey(key) || Ignored(a, b)) continue;
					bool trigger = a.isTrigger || b.isTrigger;
					if (character && !trigger) continue;
					bool aDyn = !character && ra.Dynamic, bDyn = !(rb is null) && rb.Dynamic;
					if (!trigger && !aDyn && !bDyn) continue; // kinematic against static or kinematic: nothing
					var contacts = new List<ContactPoint>();
					if (!Touch(a, b, contacts)) continue;
					var state = new PairState { trigger = trigger, a = a, b = b };
					if (!trigger)
					{
						Vector3 va = before.TryGetValue(ra, out var sa) ? sa.v : ra.velocity;
						Vector3 vb = rb != null && before.TryGetValue(rb, out var sb) ? sb.v : Vector3.zero;
						state.relVelAtoB = vb - va;
						state.contacts = contacts;
						state.impulse = Resolve(a, ra, aDyn, b, rb, bDyn, contacts);
						a.stepBounds = aBounds = a.WorldBounds();
						aBounds.Expand(0.02f);
					}
					now[key] = state;
				}
			}

			// Rest: a calm body falls asleep; a sleeping one keeps its pose unless pushed hard.
			foreach (Rigidbody rb in simulated)
			{
				if (rb.isKinematic) continue;
				float energy = 0.5f * (rb.velocity.sqrMagnitude + rb.angularVelocity.sqrMagnitude);
				bool wasAsleep = rb.IsSleeping();
				if (energy < SleepEnergy)
				{
					if (rb.calmSteps < StepsToSleep) rb.calmSteps++;
					if (rb.IsSleeping())
					{
						if (wasAsleep) { var s = before[rb]; rb.transform.position = s.p; rb.transform.rotation = s.r; }
						rb.SetVelocities(Vector3.zero, Vector3.zero);
					}
				}
				else rb.calmSteps = 0;
			}

			Send(now);
		}

		static int Depth(Rigidbody rb) { int d = 0; for (Transform t = rb.transform; t != null; t = t.parent) d++; return d; }

		static bool Near(ref Bounds a, ref Bounds b)
		{
			Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
			return amin.x <= bmax.x && amax.x >= bmin.x && amin.y <= bmax.y && amax.y >= bmin.y && amin.z <= bmax.z && amax.z >= bmin.z;
		}

		static (Collider, Collider) Key(Collider a, Collider b) => a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);

		/// Whether the shapes touch; the contacts' normals point from b towards a.
		static bool Touch(Collider a, Collider b, List<ContactPoint> contacts)
		{
			var fa = new List<Vector4>();
			a.Features(fa);
			foreach (Vector4 f in fa) Probe(f, a, b, contacts, 1f);
			if (!(b is TerrainCollider))
			{
				var fb = new List<Vector4>();
				b.Features(fb);
				foreach (Vector4 f in fb) Probe(f, b, a, contacts, -1f);
			}
			return contacts.Count > 0;
		}

		/// Shapes this close count as touching (so resting and sleeping bodies keep their contacts).
		const float ContactOffset = 0.01f;

		/// A point with a radius of one shape against the other; sign turns the normal to face a.
		static void Probe(Vector4 f, Collider self, Collider other, List<ContactPoint> contacts, float sign)
		{
			Vector3 c = f; float r = f.w;
			Vector3 n; float depth; Vector3 at;
			if (other is TerrainCollider tc)
			{
				if (!tc.Over(c, out float h, out n)) return;
				float above = (c.y - h) * n.y;
				depth = r - above; at = c - n * above;
			}
			else
			{
				Vector3 q = other.Closest(c, out bool inside);
				Vector3 diff = c - q; float dist = diff.magnitude;
				if (inside || dist < 1e-6f)
				{
					other.Depth(c, out n, out float d);
					depth = d + r; at = c + n * d;
				}
				else
				{
					if (dist >= r + ContactOffset) return;
					n = diff / dist; depth = r - dist; at = q;
				}
			}
			if (depth <= -ContactOffset) return;
			contacts.Add(new ContactPoint
			{
				point = at, normal = n * sign, separation = -depth,
				thisCollider = sign > 0 ? self : other, otherCollider = sign > 0 ? other : self
			});
		}

		/// Pushes the bodies apart along the deepest contact and takes away the closing speed at the
		/// contact (an impulse that also turns them, with the materials' bounce and friction). Gives the
		/// impulse on a.
		static Vector3 Resolve(Collider a, Rigidbody ra, bool aDyn, Collider b, Rigidbody rb, bool bDyn, List<ContactPoint> contacts)
		{
			ContactPoint deepest = contacts[0];
			foreach (ContactPoint c in contacts) if (c.separation < deepest.separation) deepest = c;
			Vector3 n = deepest.normal; float depth = -deepest.separation;
			// Where it touches: the middle of the contacts about as deep as the deepest.
			Vector3 p = Vector3.zero; int count = 0;
			foreach (ContactPoint c in contacts)
				if (-c.separation >= depth - Mathf.Max(Mathf.Abs(depth) * 0.25f, 0.005f) && Vector3.Dot(c.normal, n) > 0.7f) { p += c.point; count++; }
			p /= Mathf.Max(1, count);
			float ia = aDyn ? 1f / Mathf.Max(ra.mass, 1e-4f) : 0, ib = bDyn ? 1f / Mathf.Max(rb.mass, 1e-4f) : 0;
			if (ia + ib <= 0) return Vector3.zero;
			float push = Mathf.Max(0, depth);
			if (aDyn) ra.transform.position += Linear(ra, n * push * (ia / (ia + ib)));
			if (bDyn) rb.transform.position -= Linear(rb, n * push * (ib / (ia + ib)));
			Vector3 armA = aDyn ? p - ra.worldCenterOfMass : Vector3.zero, armB = bDyn ? p - rb.worldCenterOfMass : Vector3.zero;
			Vector3 va = ra != null ? ra.GetPointVelocity(p) : Vector3.zero;
			Vector3 vb = rb != null ? rb.GetPointVelocity(p) : Vector3.zero;
			Vector3 rel = va - vb;
			float vn = Vector3.Dot(rel, n);
			// A body pressed by an awake (or kinematic) one wakes up.
			if (depth > 0 || vn < 0)
			{
				if (aDyn && !(rb is null) && !(bDyn && rb.IsSleeping())) ra.WakeUp();
				if (bDyn && !(ra is null) && !(aDyn && ra.IsSleeping())) rb.WakeUp();
			}
			if (vn >= 0) return Vector3.zero;
			PhysicMaterial ma = a.sharedMaterial, mb = b.sharedMaterial;
			float bounce = ((ma != null ? ma.bounciness : 0) + (mb != null ? mb.bounciness : 0)) * 0.5f;
			float mu = ((ma != null ? ma.dynamicFriction : 0.6f) + (mb != null ? mb.dynamicFriction : 0.6f)) * 0.5f;
			float Effective(Vector3 dir) =>
				ia + ib + (aDyn ? Vector3.Dot(dir, Vector3.Cross(Angular(ra, Vector3.Cross(armA, dir)), armA)) : 0)
				+ (bDyn ? Vector3.Dot(dir, Vector3.Cross(Angular(rb, Vector3.Cross(armB, dir)), armB)) : 0);
			float j = -(1f + bounce) * vn / Effective(n);
			Vector3 imp = n * j;
			Vector3 vt = rel - n * vn;
			float vtLen = vt.magnitude;
			if (vtLen > 1e-6f)
			{
				Vector3 t = vt / vtLen;
				imp -= t * Mathf.Min(vtLen / Effective(t), mu * j);
			}
			if (aDyn) Apply(ra, imp, armA, ia);
			if (bDyn) Apply(rb, -imp, armB, ib);
			return imp;
		}

		static void Apply(Rigidbody body, Vector3 impulse, Vector3 arm, float invMass) =>
			body.SetVelocities(body.velocity + Linear(body, impulse * invMass), body.angularVelocity + Angular(body, Vector3.Cross(arm, impulse)));

		/// A change of position or velocity without the frozen axes.
		static Vector3 Linear(Rigidbody body, Vector3 v)
		{
			RigidbodyConstraints c = body.constraints;
			if ((c & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0;
			if ((c & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0;
			if ((c & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;
			return v;
		}

		/// The inverse inertia (in the body's axes) applied to a world angular impulse, frozen axes kept still.
		static Vector3 Angular(Rigidbody body, Vector3 v)
		{
			Quaternion q = body.transform.rotation;
			Vector3 l = Quaternion.Inverse(q) * v, i = body.inertiaTensor;
			Vector3 w = q * new Vector3(l.x / i.x, l.y / i.y, l.z / i.z);
			RigidbodyConstraints c = body.constraints;
			if ((c & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0;
			if ((c & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0;
			if ((c & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0;
			return w;
		}

		// ---- messages ----

		static void Send(Dictionary<(Collider, Collider), PairState> now)
		{
			var old = pairs;
			pairs = now;
			foreach (var kv in now)
			{
				bool stay = old.TryGetValue(kv.Key, out PairState prev) && prev.trigger == kv.Value.trigger;
				Deliver(kv.Value, stay ? "Stay" : "Enter");
			}
			foreach (var kv in old)
			{
				if (now.ContainsKey(kv.Key)) continue;
				PairState s = kv.Value;
				if (s.a.destroyed || s.b.destroyed || !s.a.Active || !s.b.Active) continue;
				Deliver(s, "Exit");
			}
		}

		static void Deliver(PairState s, string phase)
		{
			if (s.trigger)
			{
				foreach (MonoBehaviour mb in Receivers(s.a)) if (!mb.destroyed) Messages.Call(mb, "OnTrigger" + phase, s.b, true);
				foreach (MonoBehaviour mb in Receivers(s.b)) if (!mb.destroyed) Messages.Call(mb, "OnTrigger" + phase, s.a, true);
				return;
			}
			var forA = new Collision { other = s.b, relativeVelocity = s.relVelAtoB, impulse = s.impulse, contactList = s.contacts.ToArray() };
			var forB = new Collision
			{
				other = s.a, relativeVelocity = -s.relVelAtoB, impulse = -s.impulse,
				contactList = s.contacts.Select(c => new ContactPoint { point = c.point, normal = -c.normal, separation = c.separation, thisCollider = c.otherCollider, otherCollider = c.thisCollider }).ToArray()
			};
			foreach (MonoBehaviour mb in Receivers(s.a)) if (!mb.destroyed) Messages.Call(mb, "OnCollision" + phase, forA, true);
			foreach (MonoBehaviour mb in Receivers(s.b)) if (!mb.destroyed) Messages.Call(mb, "OnCollision" + phase, forB, true);
		}

		/// The scripts that hear about a collider: on its object, and on its body's object.
		static List<MonoBehaviour> Receivers(Collider c)
		{
			var list = new List<MonoBehaviour>();
			if (c.gameObject == null) return list;
			list.AddRange(c.gameObject.GetComponents<MonoBehaviour>().Where(m => m.awakened));
			Rigidbody rb = c.stepBody;
			if (rb != null && rb.gameObject != c.gameObject && rb.gameObject != null)
				list.AddRange(rb.gameObject.GetComponents<MonoBehaviour>().Where(m => m.awakened));
			return list;
		}

		// ---- mouse ----

		static Collider mouseOver, mouseDown;
		static readonly string[] mouseNames = { "OnMouseEnter", "OnMouseOver", "OnMouseExit", "OnMouseDown", "OnMouseUp", "OnMouseUpAsButton", "OnMouseDrag" };

		/// OnMouseEnter/Over/Exit/Down/Drag/Up/UpAsButton for the collider under the mouse.
		static void MouseEvents()
		{
			Collider hit = null;
			Camera cam = mouseNames.Any(m => Engine.Running().Any(mb => Messages.Has(mb, m))) ? Camera.main : null;
			if (cam != null && Raycast(cam.ScreenPointToRay(Input.mousePosition), out RaycastHit h, cam.farClipPlane, DefaultRaycastLayers))
				hit = h.collider;
			if (mouseOver != null && mouseOver != hit) Mouse(mouseOver, "OnMouseExit");
			if (hit != null && hit != mouseOver) Mouse(hit, "OnMouseEnter");
			mouseOver = hit;
			if (hit != null) Mouse(hit, "OnMouseOver");
			if (Input.GetMouseButtonDown(0) && hit != null) { mouseDown = hit; Mouse(hit, "OnMouseDown"); }
			if (mouseDown != null)
			{
				if (Input.GetMouseButton(0) && !Input.GetMouseButtonDown(0)) Mouse(mouseDown, "OnMouseDrag");
				if (!Input.GetMouseButton(0))
				{
					Collider was = mouseDown;
					mouseDown = null;
					Mouse(was, "OnMouseUp");
					if (was == hit) Mouse(was, "OnMouseUpAsButton");
				}
			}
		}

		static void Mouse(Collider c, string message)
		{
			if (c == null || c.gameObject == null) return;
			foreach (MonoBehaviour mb in c.gameObject.GetComponents<MonoBehaviour>())
				if (mb.awakened && mb.enabled && !mb.destroyed) Messages.Call(mb, message);
		}
	}
}
