// Engine stand-in: Rigidbody, integrating forces, torque, gravity and drag on each physics step
// (Physics.Step in World.cs runs the step: wheels, integration, contacts, messages).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32,
		FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
	}

	public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2, ContinuousSpeculative = 3 }

	public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }

	public partial class Rigidbody : Component
	{
		internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();

		static Rigidbody()
		{
			Physics.Hook();
			Engine.resetHooks += bodies.Clear;
		}

		public Rigidbody() => bodies.Add(this);

		Vector3 force, torque, vel, angVel;
		Vector3? com, inertia;
		internal int calmSteps;

		public Vector3 velocity { get => vel; set { vel = value; WakeUp(); } }
		public Vector3 angularVelocity { get => angVel; set { angVel = value; WakeUp(); } }
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public bool useGravity { get; set; } = true;
		public bool isKinematic { get; set; }
		public bool detectCollisions { get; set; } = true;
		public float maxAngularVelocity { get; set; } = 7f;
		public RigidbodyConstraints constraints { get; set; }
		public CollisionDetectionMode collisionDetectionMode { get; set; }
		public RigidbodyInterpolation interpolation { get; set; }

		/// Local centre of mass: set, or the centre of the body's colliders' bounds.
		public Vector3 centerOfMass
		{
			get
			{
				// Unity derives an unset centre of mass from the colliders' shapes and volumes,
				// whereas this stub takes the middle of their bounding box, or zero when the body
				// has no colliders.
				if (com.HasValue) return com.Value;
				Bounds? b = Physics.LocalBounds(this);
				return b.HasValue ? b.Value.center : Vector3.zero;
			}
			set => com = value;
		}

		public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);

		/// Diagonal inertia: set, or that of a solid box the size of the body's colliders (1,1,1 without).
		public Vector3 inertiaTensor
		{
			get
			{
				// Unity computes an unset tensor from the colliders' real shapes, whereas this
				// stub uses a solid box the size of their scaled bounds, each side at least 0.1.
				// For example, mass 12 and size 1, 2, 3 give (13, 10, 5).
				if (inertia.HasValue) return inertia.Value;
				Bounds? b = Physics.LocalBounds(this);
				if (!b.HasValue) return Vector3.one; // no colliders: Unity's unit tensor
				Vector3 s = Vector3.Scale(b.Value.size, transform.lossyScale);
				s = new Vector3(Mathf.Max(Mathf.Abs(s.x), 0.1f), Mathf.Max(Mathf.Abs(s.y), 0.1f), Mathf.Max(Mathf.Abs(s.z), 0.1f));
				float k = mass / 12f;
				return new Vector3(k * (s.y * s.y + s.z * s.z), k * (s.x * s.x + s.z * s.z), k * (s.x * s.x + s.y * s.y));
			}
			set => inertia = value;
		}

		public Vector3 position { get => transform.position; set => transform.position = value; }
		public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

		/// <summary>
		/// Sleep here is a count of 15 calm steps, kept by the physics step against one fixed
		/// energy for every body, whereas Unity compares each body's energy with that body's own
		/// sleepThreshold.
		/// </summary>
		public bool IsSleeping() => calmSteps >= Physics.StepsToSleep;
		public void Sleep() { calmSteps = Physics.StepsToSleep; vel = angVel = force = torque = Vector3.zero; }
		public void WakeUp() => calmSteps = 0;

		public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force) { force += ToVelocity(f, mode, mass); WakeUp(); }
		public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddForce(new Vector3(x, y, z), mode);
		public void AddRelativeForce(Vector3 f, ForceMode mode = ForceMode.Force) => AddForce(transform.TransformDirection(f), mode);
		public void AddRelativeForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddRelativeForce(new Vector3(x, y, z), mode);

		/// World torque; the angular acceleration is the inertia's inverse applied in the body's axes.
		public void AddTorque(Vector3 t, ForceMode mode = ForceMode.Force)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * t;
			Vector3 i = inertiaTensor;
			Vector3 scaled = new Vector3(local.x / i.x, local.y / i.y, local.z / i.z);
			if (mode == ForceMode.Acceleration || mode == ForceMode.VelocityChange) scaled = local;
			torque += ToVelocity(transform.rotation * scaled, mode, 1f);
			WakeUp();
		}

		public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddTorque(new Vector3(x, y, z), mode);
		public void AddRelativeTorque(Vector3 t, ForceMode mode = ForceMode.Force) => AddTorque(transform.TransformDirection(t), mode);
		public void AddRelativeTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddRelativeTorque(new Vector3(x, y, z), mode);

		public void AddForceAtPosition(Vector3 f, Vector3 position, ForceMode mode = ForceMode.Force)
		{
			AddForce(f, mode);
			AddTorque(Vector3.Cross(position - worldCenterOfMass, f), mode);
		}

		/// A push away from the explosion (its centre lowered by upwardsModifier), fading to nothing at
		/// the radius (a radius of 0 reaches everywhere at full force).
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
		{
			Vector3 c = worldCenterOfMass;
			float dist = Vector3.Distance(c, explosionPosition);
			if (explosionRadius > 0 && dist > explosionRadius) return;
			Vector3 dir = c - (explosionPosition - Vector3.up * upwardsModifier);
			dir = dir.sqrMagnitude < 1e-8f ? Vector3.up : dir.normalized;
			float k = explosionRadius > 0 ? 1f - dist / explosionRadius : 1f;
			AddForce(dir * explosionForce * k, mode);
		}

		public Vector3 GetPointVelocity(Vector3 worldPoint) => vel + Vector3.Cross(angVel, worldPoint - worldCenterOfMass);

		/// The change of velocity a push makes; continuous ones are per second, applied at the step.
		static Vector3 ToVelocity(Vector3 f, ForceMode mode, float m)
		{
			switch (mode)
			{
				case ForceMode.Impulse: return f / m / Time.fixedDeltaTime;
				case ForceMode.VelocityChange: return f / Time.fixedDeltaTime;
				case ForceMode.Acceleration: return f;
				default: return f / m;
			}
		}

		internal bool Simulated => !destroyed && gameObject != null && gameObject.Live;
		internal bool Dynamic => Simulated && !isKinematic;

		internal void SetVelocities(Vector3 v, Vector3 w) { vel = v; angVel = w; }

		internal void Step(float dt)
		{
			// A kinematic body moves only when scripts move it; a sleeping one stays put until woken.
			if (isKinematic || IsSleeping()) { force = torque = Vector3.zero; return; }
			vel += (force + (useGravity ? Physics.gravity : Vector3.zero)) * dt;
			angVel += torque * dt;
			force = torque = Vector3.zero;
			vel *= Mathf.Clamp01(1f - drag * dt);
			angVel *= Mathf.Clamp01(1f - angularDrag * dt);
			RigidbodyConstraints c = constraints;
			if ((c & RigidbodyConstraints.FreezePositionX) != 0) vel.x = 0;
			if ((c & RigidbodyConstraints.FreezePositionY) != 0) vel.y = 0;
			if ((c & RigidbodyConstraints.FreezePositionZ) != 0) vel.z = 0;
			if ((c & RigidbodyConstraints.FreezeRotationX) != 0) angVel.x = 0;
			if ((c & RigidbodyConstraints.FreezeRotationY) != 0) angVel.y = 0;
			if ((c & RigidbodyConstraints.FreezeRotationZ) != 0) angVel.z = 0;
			if (angVel.magnitude > maxAngularVelocity) angVel = angVel.normalized * maxAngularVelocity;
			float angle = angVel.magnitude * dt * Mathf.Rad2Deg;
			if (angle > 0)
			{
				// Turn about the centre of mass.
				Vector3 centre = worldCenterOfMass;
				Quaternion q = Quaternion.AngleAxis(angle, angVel.normalized);
				transform.position = centre + q * (transform.position - centre);
				transform.rotation = q * transform.rotation;
			}
			transform.position += vel * dt;
		}
	}
}
