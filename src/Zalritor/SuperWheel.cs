/*
 * Handles per-wheel physics for an mgCar. Each FixedUpdate samples the WheelCollider contact,
 * classifies the surface by layer, and turns the contact force into springPressure. springPressure
 * feeds traction, a forward throttle push, and the dirtForce that Skidsmoke reads. The same step
 * plays skid sound for the local client, steadies the car when only some wheels touch down, may
 * deform terrain or spawn debris chunks, and finally spins, steers and lowers the wheel graphic.
 * Optimized remote cars skip the work with dirtForce set to zero.
 */
using System;
using UnityEngine;
using Renvofen;
using Random = UnityEngine.Random;

namespace Zalritor
{
	public class SuperWheel : MonoBehaviour
	{
		Game g;

		public float downwardVelForce = 3; //cars fall smoothly when in 50% air & in 90% air!
		public float angularDamping = 0.1f;
		public float skidChunkVelMag = 5;
		public float skidSoundVol = 0.01f;
		public float debriChunkFreq = 1; //multiplier like 1.5
		public bool pushTerrain;

		float LOD1 = 200;

		[HideInInspector] public float groundPressure;
		public float damper = 1;
		public float radius = 0.5f;
		float curTraction;
		public float springPressureCoef = 1;
		public float wheelDampingRate = 100;
		public bool controlWheelsEnabled = true;
		bool isSteerWheel;

		Vector3 addForce = Vector3.zero;
		Vector3 wheelPosGoal = Vector3.zero;
		public bool skidChunksEnabled = true;
		Vector3 lastEmitPosition = Vector3.zero;
		int lastSkidmark = -1;
		int rotDir = 1;
		Vector3 localVel = Vector3.zero;
		Vector3 wheelVelo = Vector3.zero;
		mgCar car;
		public WheelCollider wheelCol;
		Skidmarks skidmarks;

		Transform wheelGraphic;
		Transform tf;
		Transform tiresPushPoint;
		float maxReach;

		float springPressure;
		[HideInInspector] public bool isGrounded; //ground behind wheel
		bool isLeftWheel;
		float skidGroundSpeed;
		[HideInInspector] public float dirtForce;
		public float skidThresh;
		TerrainManager terrainManager;

		bool isTouchingGround;
		GameObject curGroundObj;
		GameObject prevGroundObj;

		[HideInInspector] public bool onRoadOrGround;
		[HideInInspector] public bool onRoad;
		[HideInInspector] public bool onGround;

		void Awake ()
		{
			g = Game.s;

			tf = transform;
			terrainManager = FindObjectOfType<TerrainManager> ();
			car = tf.root.GetComponent<mgCar> ();
			tiresPushPoint = tf.parent.Find ("TiresPushPoint");

			if (!car.useRayCol)
			{
				if (wheelCol == null)
				{
					wheelCol = GetComponent<WheelCollider> ();

					if (wheelCol == null)
					{
						wheelCol = tf.root.Find ("Collider_" + tf.name).GetComponent<WheelCollider> ();
					}
				}

				if (wheelCol != null)
				{
					radius = wheelCol.radius;
				}
			}

			// The wheel graphic may sink at most half the radius below rest; radius comes from the
			// WheelCollider when one is used.
			maxReach = radius / 2;

			skidmarks = GetComponent<Skidmarks> ();

			if (!g.isPlayLevel)
			{
				skidChunksEnabled = false;
			}

			// The first child is taken as the visible wheel; with no children the wheel object
			// itself is moved and rotated.
			if (tf.childCount > 0)
			{
				wheelGraphic = transform.GetChild (0);
			}
			else
			{
				wheelGraphic = transform;
			}

			rotDir = 1;

			// Wheels whose names end in FL or FR are steered in updateWheelGraphic and keep
			// spinning while braking.
			if (tf.name.EndsWith ("FL") || tf.name.EndsWith ("FR"))
			{
				isSteerWheel = true;
			}
		}


		void Start ()
		{
			wheelCol.wheelDampingRate = wheelDampingRate;
		}

		void FixedUpdate ()
		{
			if (g.isInGarage)
			{
				return;
			}

			// A positive maxForwardStiffness means the car's own forward friction curve is
			// reapplied every step.
			if (car.maxForwardStiffness > 0)
			{
				wheelCol.forwardFriction = car.frictCurve;
			}

			// Optimized non-client cars return before the per-step reset below, so other fields
			// keep their last values.
			if (car.player && !car.player.isClient && car.optimized)
			{
				dirtForce = 0;
				return;
			}

			// Per-step values are cleared so a wheel without contact this step reports no grip,
			// pressure or dirt.
			wheelPosGoal = Vector3.zero;
			isGrounded = false;
			curTraction = 0; //traction contains friction coef
			springPressure = 0;
			dirtForce = 0;

			wheelVelo = car.rb.GetPointVelocity (wheelGraphic.transform.position);
			localVel = tf.InverseTransformDirection (wheelVelo);
			// Sideways speed in wheel space is the skid speed.
			skidGroundSpeed = Mathf.Abs (localVel.x);

			Vector3 groundPoint = Vector3.zero;
			Vector3 hitNormal = Vector3.zero;
			float hitForce = 0;
			onRoadOrGround = false;
			onGround = false;
			onRoad = false;

			bool useWheelColSculptDeformed = false;
			// While the gun fires or pans on sculptable terrain the collider contact is ignored,
			// so grounding and pressure stay zero that step.
			if (g.hasSculptableTerrain && (car.gun.isFiring || car.gun.isPanning))
			{
				useWheelColSculptDeformed = true;
			}

			if (!useWheelColSculptDeformed && !car.useRayCol)
			{
				WheelHit wheelHit = new WheelHit ();

				if (wheelCol.GetGroundHit (out wheelHit))
				{
					isGrounded = true;

					//if ground is null, cannot get tag
					if (wheelHit.collider != null)
					{
						int lay = wheelHit.collider.gameObject.layer;

						onGround = (lay == LayerMask.NameToLayer ("Ground"));
						onRoad = (lay == LayerMask.NameToLayer ("Collider_Road"));
						bool onUniShape = (lay == LayerMask.NameToLayer ("UniShape"));

						if ((onGround || onRoad) || onUniShape)
						{
							onRoadOrGround = true;
						}

						groundPoint = wheelHit.point;
						hitForce = wheelHit.force;
						hitNormal = wheelHit.normal;

						if (car.carType == CarType.Jet && !car.jetParams.isOnRunway)
						{
							// Damage scales with contact force, damage coefficient, speed and step
							// time; e.g. force 10000, coef 1, speed 50, dt 0.02 gives
							// -(10000*1*50*0.02)*0.000001 = -0.01, applied only past the
							// threshold.
							float dmg = -(hitForce * car.colliderDamageCoef * car.curVelocityMag * Time.deltaTime) * 0.000001f;

							if (dmg < -car.jetParams.wheelDmgThresh)
							{
								car.addHealth (dmg * car.jetParams.wheelDmgCoef, PlayerEntity.InjuryCause.Suicide);
							}
						}

						// isTouchingGround is only updated when a collider is hit, so it keeps its
						// previous value on steps without contact.
						isTouchingGround = (LayerMask.LayerToName (wheelHit.collider.gameObject.layer) == "Ground");

						if (isTouchingGround)
						{
							curGroundObj = wheelHit.collider.gameObject;

							// The TerrainManager lookup is cached and repeated only when the wheel
							// moves onto another ground object.
							if (curGroundObj != prevGroundObj)
							{
								terrainManager = curGroundObj.GetComponent<TerrainManager> ();
								prevGroundObj = curGroundObj;
							}
						}

						if (controlWheelsEnabled)
						{
							//~~~~~~1. find wheel suspension point by clamping it in collider - collider is always up+radius from ground!!!
							wheelPosGoal = tf.InverseTransformPoint (groundPoint + tf.up * wheelCol.radius);
							// The goal is one radius above the contact point in wheel space,
							// clamped between rest height 0 and -maxReach; e.g. radius 0.5 lets it
							// sink to -0.25.
							wheelPosGoal.y = Mathf.Clamp (wheelPosGoal.y, -maxReach, 0);

							if (car.isUniCar)
							{
								wheelPosGoal.y += wheelCol.radius * 0.4f;
							}
							//~~~~~~1. end
						}

						if (wheelHit.force > 0)
						{
							// Pressure is 1 for any contact plus 0.001 per unit of force; e.g.
							// force 3000 with coef 1 gives 4.
							springPressure = 1 + wheelHit.force * 0.001f * springPressureCoef;
						}
						else
						{
							springPressure = 1;
						}
					}
				}

			}


			//
			//SKIDMARKS/SOUNDS/FRICTIONS
			if (isGrounded)
			{
				if (car.curVelocityMag > 0)
				{
					// By operator precedence this means skid speed at or above the threshold, or
					// braking with forward speed above 1.
					if (skidGroundSpeed >= skidThresh || car.isBraking && Mathf.Abs (car.relativeVelocity.z) > 1)
					{
						if (car.player && car.player.isClient)
						{
							car.carSound.Skid (Mathf.Clamp01 (skidGroundSpeed * skidSoundVol));
						}
					}
				}
			}


			//traction works only when spring is touching ground - no matter if the tire is touching or not
			if (springPressure > 0)
			{
				curTraction = springPressure; //based on wheelCollider force

				dirtForce += springPressure * 1.2f;

				//static acceleration upon throttle
				if (car.applyForces && car.engineThrottle != 0)
				{
					if (car.carType != CarType.Jet || car.jetParams.isOnRunway)
					{
						// Push is the car's mass plus traction along its forward, scaled by
						// throttle; e.g. mass 1000, pressure 4, throttle 0.5 gives 502.
						Vector3 push = car.tf.forward * (car.rb.mass + curTraction);

						if (!isTouchingGround)
						{
							push *= 0.9f; //10% drag
						}

						car.rb.AddForce (push * car.engineThrottle, ForceMode.Force);
					}
				}
			}

			//
			//if far from ground and not flying in the AIR - float flat(tries to), smoothly. accounts for uneven terrain.
			//
			if (!isGrounded && car.wheelsOnGround > 0 && car.wheelsOnGround < 4)
			{
				car.rb.AddForceAtPosition (-tf.up 	* car.rb.angularVelocity.magnitude * car.rb.mass * downwardVelForce, tf.position);
				car.rb.angularVelocity *= (1-angularDamping);
			}


			// KICKDUST
			dirtForce += skidGroundSpeed * 0.03f;
			dirtForce -= Mathf.Abs(localVel.z) * 0.03f; // skidding on side is skidding locally

			// The fixed offset often leaves dirtForce negative; the terrain and debris branches
			// act only above 16 and 20.
			dirtForce -= 7;

			// Terrain is pushed only while the car falls faster than 5 units per second; TerraGen
			// takes priority over a TerrainManager.
			if (pushTerrain && car.rb.velocity.y < -5)
			{
				if (TerraGen.s != null && dirtForce > 16)
				{
					TerraGen.s.subtractDensity (tf.position, 0.2f + dirtForce*0.01f, dirtForce*0.0005f);
				}
				else if (terrainManager != null && dirtForce > 16)
				{
					// Depth grows with dirtForce squared and mass; e.g. dirtForce 20, mass 1000:
					// -0.0000002*400*1000 = -0.08, over a radius of radius*3 cast to int.
					StartCoroutine (terrainManager.push (tf.position, -0.0000002f * dirtForce*dirtForce * car.rb.mass, (int)(radius * 3)));
				}
			}

			// At debriChunkFreq 1 a chunk appears roughly dirtForce times in 1000 steps, so denser
			// dirt spawns more debris.
			if (isTouchingGround && skidChunksEnabled && localVel.magnitude > 3 && dirtForce > 20 && Random.Range (1, 1000 / debriChunkFreq) < (int)dirtForce) //random formula, for best look and performance
			{
				Vector3 pos = Game.getRndVector (radius*0.5f, 0.4f) + wheelGraphic.transform.position - tf.up * radius * 0.25f - car.tf.forward * radius;
				float rad = Random.Range (0.01f, 0.1f);
				rad += dirtForce * car.rb.mass * 0.000001f;
				Vector3 vel = wheelVelo * 0.9f + wheelVelo * skidGroundSpeed * 0.005f + car.tf.up * springPressure * 0.1f;
				g.debriManager.createSkidChunk (pos, rad, vel * skidChunkVelMag);
			}


			if (controlWheelsEnabled && wheelGraphic.gameObject.activeInHierarchy)
			{
				updateWheelGraphic ();
			}
		}


		/// <summary>
		/// Spin follows forward speed over radius, converted to degrees, and stops while braking
		/// except on steer wheels; steer wheels ease their parent's yaw toward steer*40 degrees.
		/// </summary>
		void updateWheelGraphic ()
		{
			//-----------X rotation ----------
			if (!car.isBraking || isSteerWheel)
				wheelGraphic.Rotate (rotDir * Vector3.right * (localVel.z / radius) * Time.deltaTime * Mathf.Rad2Deg);
			//-----------end

			//-----------Y rotation ----------
			if (isSteerWheel)
			{
				
				Vector3 locEul = wheelGraphic.parent.localEulerAngles;
				locEul.y = car.steer * 40;
				wheelGraphic.parent.localRotation = Quaternion.Slerp (Quaternion.Euler (wheelGraphic.parent.localEulerAngles), Quaternion.Euler (locEul), Time.deltaTime * 5); //slow steering turn
			}
			//-----------end Y rotation ----------


			//position graphic wheel based on suspension
			wheelPosGoal.x = wheelGraphic.localPosition.x; //do not alter x - it's needed for wheel widening
			wheelPosGoal.z = wheelGraphic.localPosition.z;
			wheelGraphic.localPosition = wheelPosGoal; //updates graphics wheel position based on suspension
		}


		bool isGroundTag (string _tag)
		{
			return (_tag == "Mud" || _tag == "Ground" || _tag == "Dirt" || _tag == "Sculptable");
		}

		bool isGroundLayer (int _layer)
		{
			return (LayerMask.LayerToName (_layer) == "Ground" || LayerMask.LayerToName (_layer) == "Collider_Road");
		}
	}
}
