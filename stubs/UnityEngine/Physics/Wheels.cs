// Engine stand-in: WheelCollider (a ray to the ground, a spring that holds the body up, motor, brake
// and tyre grip), its WheelHit and curves, and the joints the scripts name (held as data).
namespace UnityEngine
{
	public struct JointSpring
	{
		public float spring, damper, targetPosition;
	}

	public struct JointMotor
	{
		public float targetVelocity, force;
	}

	public struct JointLimits
	{
		public float min, max, bounciness;
	}

	public struct WheelFrictionCurve
	{
		public float extremumSlip { get; set; }
		public float extremumValue { get; set; }
		public float asymptoteSlip { get; set; }
		public float asymptoteValue { get; set; }
		public float stiffness { get; set; }
	}

	public struct WheelHit
	{
		public Collider collider { get; set; }
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public Vector3 forwardDir { get; set; }
		public Vector3 sidewaysDir { get; set; }
		public float force { get; set; }
		public float forwardSlip { get; set; }
		public float sidewaysSlip { get; set; }
	}

	public sealed class WheelCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float suspensionDistance { get; set; } = 0.3f;
		public JointSpring suspensionSpring { get; set; } = new JointSpring { spring = 35000f, damper = 4500f, targetPosition = 0.5f };
		public WheelFrictionCurve forwardFriction { get; set; } = new WheelFrictionCurve { extremumSlip = 0.4f, extremumValue = 1f, asymptoteSlip = 0.8f, asymptoteValue = 0.5f, stiffness = 1f };
		public WheelFrictionCurve sidewaysFriction { get; set; } = new WheelFrictionCurve { extremumSlip = 0.2f, extremumValue = 1f, asymptoteSlip = 0.5f, asymptoteValue = 0.75f, stiffness = 1f };
		public float mass { get; set; } = 20f;
		public float wheelDampingRate { get; set; } = 0.25f;
		public float forceAppPointDistance { get; set; }
		public float motorTorque { get; set; }
		public float brakeTorque { get; set; }
		public float steerAngle { get; set; }
		public float rpm { get; private set; }
		public bool isGrounded => grounded;

		bool grounded;
		WheelHit lastHit;
		float travel, spin;

		public bool GetGroundHit(out WheelHit hit)
		{
			hit = grounded ? lastHit : default;
			return grounded && Active;
		}

		internal override bool Solid => false;
		internal override Bounds WorldBounds() => new Bounds(transform.TransformPoint(center), Vector3.one * radius * 2f);

		/// One physics step: finds the ground with a ray and pushes the body (before it integrates).
		internal void Simulate(float dt, Rigidbody rb, int wheelsOnBody)
		{
			Transform t = transform;
			Vector3 up = t.up, top = t.TransformPoint(center);
			float reach = suspensionDistance + radius;
			grounded = Physics.WheelRay(new Ray(top, -up), reach, rb, this, out RaycastHit h);
			if (!grounded)
			{
				travel = suspensionDistance;
				float inertia = Mathf.Max(0.01f, mass * radius * radius * 0.5f);
				float omega = rpm / 60f * 2f * Mathf.PI;
				omega += (motorTorque - Mathf.Sign(omega) * brakeTorque) / inertia * dt;
				omega *= Mathf.Clamp01(1f - wheelDampingRate * dt);
				rpm = omega * 60f / (2f * Mathf.PI);
				spin += rpm / 60f * 360f * dt;
				return;
			}
			float compression = reach - h.distance;
			travel = Mathf.Max(0, h.distance - radius);
			Vector3 pointVel = rb.GetPointVelocity(h.point);
			Rigidbody other = h.collider != null ? h.collider.stepBody : null;
			if (other != null) pointVel -= other.GetPointVelocity(h.point);
			float compressionSpeed = -Vector3.Dot(pointVel, up);
			// Unity divides the body's mass among its wheels by where they sit around the centre
			// of mass, whereas this stub gives each wheel an equal share, so a 1200 kg car on 4
			// wheels puts 300 kg on each.
			float sprung = rb.mass / Mathf.Max(1, wheelsOnBody);
			float g = Mathf.Max(0, Vector3.Dot(-Physics.gravity, up));
			JointSpring s = suspensionSpring;
			float load = sprung * g + s.spring * (compression - s.targetPosition * suspensionDistance) + s.damper * compressionSpeed;
			if (compression > suspensionDistance)
			{
				// Bottomed out: the rim stops the fall.
				load += s.spring * 10f * (compression - suspensionDistance);
				if (compressionSpeed > 0) load += sprung * compressionSpeed / dt;
			}
			load = Mathf.Max(0, load);

			Vector3 n = h.normal;
			Vector3 fwd = Vector3.ProjectOnPlane(Quaternion.AngleAxis(steerAngle, up) * t.forward, n).normalized;
			Vector3 side = Vector3.Cross(n, fwd).normalized;
			float vf = Vector3.Dot(pointVel, fwd), vs = Vector3.Dot(pointVel, side);

			// Along the wheel: motor and brake, within the tyre's grip.
			float wanted = motorTorque / radius - Mathf.Sign(vf) * Mathf.Min(brakeTorque / radius, Mathf.Abs(vf) * sprung / dt);
			WheelFrictionCurve ff = forwardFriction, sf = sidewaysFriction;
			// Only the curve's peak value and stiffness cap the grip here, whereas Unity reads the
			// force off the whole slip curve, falling towards asymptoteValue past extremumSlip, so
			// a sliding tyre in this stub keeps its full peak grip.
			float longLimit = load * ff.extremumValue * ff.stiffness;
			float longForce = Mathf.Clamp(wanted, -longLimit, longLimit);
			// Across: the grip cancels the sideways slide.
			float sideLimit = load * sf.extremumValue * sf.stiffness;
			float sideForce = Mathf.Clamp(-vs * sprung / dt, -sideLimit, sideLimit);

			Vector3 at = h.point + up * forceAppPointDistance;
			rb.AddForceAtPosition(up * load + fwd * longForce + side * sideForce, at);
			if (other != null && !other.isKinematic) other.AddForceAtPosition(-(up * load + fwd * longForce + side * sideForce), h.point);

			float longRatio = longLimit > 0 ? Mathf.Abs(wanted) / longLimit : (wanted != 0 ? 2f : 0f);
			float forwardSlip = Mathf.Sign(wanted) * (longRatio <= 1 ? longRatio * ff.extremumSlip : ff.extremumSlip + (longRatio - 1));
			float sidewaysSlip = vs / Mathf.Max(1f, Mathf.Abs(vf));
			rpm = (vf + (longRatio > 1 ? Mathf.Sign(wanted) * (longRatio - 1) : 0)) / (2f * Mathf.PI * radius) * 60f;
			spin += rpm / 60f * 360f * dt;
			lastHit = new WheelHit
			{
				collider = h.collider, point = h.point, normal = n, forwardDir = fwd, sidewaysDir = side, force = load,
				forwardSlip = forwardSlip, sidewaysSlip = sidewaysSlip
			};
		}
	}

	/// <summary>
	/// In Unity a joint ties its body to connectedBody at the anchor, and a hinge's spring, motor
	/// and limits drive and bound its turning, whereas this stub's joints only store these values.
	/// </summary>
	public class Joint : Component
	{
		public Rigidbody connectedBody { get; set; }
		public Vector3 anchor { get; set; }
		public Vector3 axis { get; set; } = Vector3.right;
	}

	/// Held as data; velocity and angle are read from the bodies' motion about the axis.
	public sealed class HingeJoint : Joint
	{
		public JointSpring spring { get; set; }
		public JointMotor motor { get; set; }
		public JointLimits limits { get; set; }

		/// Degrees per second about the hinge axis, relative to the connected body.
		public float velocity
		{
			get
			{
				Rigidbody rb = GetComponent<Rigidbody>();
				if (rb == null) return 0;
				Vector3 w = rb.angularVelocity - (connectedBody != null ? connectedBody.angularVelocity : Vector3.zero);
				return Vector3.Dot(w, transform.TransformDirection(axis).normalized) * Mathf.Rad2Deg;
			}
		}
	}
}
