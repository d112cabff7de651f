// Engine stand-in: Rigidbody, integrating forces, torque, gravity and drag on each physics step.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

	public static partial class Physics
	{
		public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
	}

	public partial class Rigidbody : Component
	{
		static readonly List<Rigidbody> bodies = new List<Rigidbody>();

		static Rigidbody()
		{
			Engine.physicsStep += dt => { foreach (Rigidbody rb in bodies.ToArray()) if (!rb.destroyed && rb.gameObject.Live) rb.Step(dt); };
			Engine.resetHooks += bodies.Clear;
		}

		public Rigidbody() => bodies.Add(this);

		Vector3 force, torque;

		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public bool useGravity { get; set; } = true;
		public bool isKinematic { get; set; }
		public Vector3 inertiaTensor { get; set; } = Vector3.one;

		public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force) => force += ToVelocity(f, mode, mass);
		public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddForce(new Vector3(x, y, z), mode);
		public void AddRelativeForce(Vector3 f, ForceMode mode = ForceMode.Force) => AddForce(transform.TransformDirection(f), mode);

		public void AddTorque(Vector3 t, ForceMode mode = ForceMode.Force)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * t;
			Vector3 scaled = new Vector3(local.x / inertiaTensor.x, local.y / inertiaTensor.y, local.z / inertiaTensor.z);
			torque += ToVelocity(transform.rotation * scaled, mode, 1f);
		}

		public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddTorque(new Vector3(x, y, z), mode);
		public void AddRelativeTorque(Vector3 t, ForceMode mode = ForceMode.Force) => AddTorque(transform.TransformDirection(t), mode);
		public void AddRelativeTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddRelativeTorque(new Vector3(x, y, z), mode);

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

		internal void Step(float dt)
		{
			if (isKinematic) { force = torque = Vector3.zero; return; }
			velocity += (force + (useGravity ? Physics.gravity : Vector3.zero)) * dt;
			angularVelocity += torque * dt;
			force = torque = Vector3.zero;
			velocity *= Mathf.Clamp01(1f - drag * dt);
			angularVelocity *= Mathf.Clamp01(1f - angularDrag * dt);
			transform.position += velocity * dt;
			float angle = angularVelocity.magnitude * dt * Mathf.Rad2Deg;
			if (angle > 0) transform.rotation = Quaternion.AngleAxis(angle, angularVelocity.normalized) * transform.rotation;
		}
	}
}
