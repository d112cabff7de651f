/*
 * Runs a dust particle system under each wheel. Awake creates the smoke object at the tyre's
 * contact point; Start caches its modules and schedules slowUpdate every 0.3 s. slowUpdate builds
 * a dustiness value from the SuperWheel's dirtForce and the car's speed and side slip, decays it,
 * and sets the emission rates from it. The component turns itself off in the garage.
 */
using UnityEngine;

namespace Zalritor
{
	public class Skidsmoke : MonoBehaviour {

		public GameObject smokePrefab;
		public float smokeThresh = 1;
		public float dustinessCoef = 1;
		public float maxDustiness = 5;
		public float dampDustCoef = 0.97f;

		private GameObject smoke;
		private ParticleSystem pSys;
		private ParticleSystem.EmissionModule emitter;
		private ParticleSystem.MainModule pSysMain;
		private Transform tf;
		private float tireTadius;
		private mgCar car;
		private SuperWheel superWheel;
		private float dustiness;
		private Vector3 prevPos;

		void Awake ()
		{
			if (Game.s.isInGarage)
			{
				enabled = false;
			}

			// Checked on its own so that a component already disabled also skips setup; Start then
			// returns early too.
			if (!enabled)
			{
				return;
			}

			tf = transform;
			car = tf.root.GetComponent<mgCar> ();
			prevPos = car.transform.position;
			
			WheelCollider wheelCol = GetComponent<WheelCollider>();
			if (wheelCol == null)
			{
				// Falls back to a child of the root named "Collider_" plus this object's name.
				wheelCol = tf.root.Find ("Collider_" + tf.name).GetComponent<WheelCollider>();
			}
			tireTadius = wheelCol.radius;

			superWheel = GetComponent<SuperWheel> ();

			smoke = (GameObject)Instantiate (smokePrefab);
			smoke.transform.parent = tf;
			smoke.transform.localPosition = new Vector3 (0, -tireTadius, 0); // to attach smoke to wheels whenever car pitch
		}

		void Start ()
		{
			if (!enabled)
			{
				return;
			}

			pSys = smoke.GetComponent<ParticleSystem> ();
			emitter = pSys.emission;
			pSysMain = pSys.main;
			InvokeRepeating ("slowUpdate", 0.3f, 0.3f);
		}

		void OnDisable ()
		{
			if (pSys)
			{
				reset ();
			}
		}

		/// <summary>
		/// Zeroes dustiness and pushes it to the emitter, leaving only the minimal emission rate.
		/// </summary>
		void reset ()
		{
			dustiness = 0;
			updateSmoke (0);
		}

		void slowUpdate ()
		{
			if (car.tf == null)
			{
				return;
			}

			if (!car.tf.gameObject.activeInHierarchy)
			{
				return;
			}

			if (car.carType == CarType.Jet && car.jetParams.isOnRunway)
			{
				reset ();
				return;
			}

			// A jump of more than 400 units between samples is treated as a teleport: emission
			// pauses for that sample and the stored position catches up.
			if (Vector3.Distance (car.tf.position, prevPos) > 400)
			{
				emitter.enabled = false; //fix "flying emitter" on teleport
				prevPos = car.tf.position;

				return;
			}
			else
			{
				emitter.enabled = true;
			}


			prevPos = car.tf.position;

			if (superWheel.onGround)
			{
				if (car.relativeVelocity.magnitude > 1)
				{
					// With dirtForce 10, smokeThresh 1, dustinessCoef 1 and speed 20: (10*10*0.1 -
					// 1)*1 + 20*0.01 = 9.2, before side slip is added.
					float dustForce = (superWheel.dirtForce * superWheel.dirtForce * 0.1f - smokeThresh) * dustinessCoef + car.relativeVelocity.magnitude * 0.01f;

					// side skid adds smoke
					float sideVel = Mathf.Abs (car.relativeVelocity.x);
					dustForce += sideVel * dustinessCoef;

					dustiness += dustForce;
				}
				
				dustiness = Mathf.Clamp (dustiness, 0, maxDustiness);
			}

			// Decays on every sample; in the air it is multiplied again, e.g. 0.97 * 0.97 * 0.9 ≈
			// 0.85 per sample, and anything below 1 snaps to 0.
			dustiness *= dampDustCoef;

			if (!superWheel.onGround)
			{
				dustiness *= dampDustCoef * 0.9f;
			}

			if (dustiness < 1)
			{
				dustiness = 0;
			}

			updateSmoke (car.curVelocityMag);
		}

		void updateSmoke (float vel)
		{
			// The small constant keeps the rate above zero; e.g. vel 10 with dustiness 5 gives
			// 0.0001 + 10*0.005*5*2 = 0.5001, used for both time and distance rates.
			emitter.rateOverTimeMultiplier = 0.0001f + vel * 0.005f * dustiness * 2;
			emitter.rateOverDistanceMultiplier = emitter.rateOverTimeMultiplier;
		}
	}
}
