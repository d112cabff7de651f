/*
 * Pulls registered rigidbodies toward the planet every physics step, damps their velocity as
 * atmosphere drag, and can shift and spin the planet under the player. Start waits until Game.s
 * has a client before recording the player's position. The rigidbody given to assignPlayerRB gets
 * altitude-based drag and an optional gravity-zone direction, while other bodies get a flat drag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace Zalritor {
	public class mgPlanet : MonoBehaviour 
	{
		public float mass = 1500000000f;
		public float radius = 20000;
		public float atmosphereHeight = 200;
		[Range(0, 1)]
		public float atmosphereDensity = 0.1f;
		public bool rotateUnderPlayer;

		float G = 6.67408f;
		public bool gravityEnabled = false;
		[HideInInspector]
		public float waterRadius;
		[System.NonSerialized]
		public float playerFrict;

		Rigidbody playerRB;
		Game g;
		[HideInInspector]
		public Transform tf;
		List<Rigidbody> rbs;
		Vector3 prevPlayerPos;
		Vector3 origPlayerPos;

		void Awake()
		{
			g = Game.s;
			tf = transform;
			rbs = new List<Rigidbody>();
		}

		IEnumerator Start()
		{
			while (!g.client) yield return null; // the room's client comes after the scene's start
			prevPlayerPos = g.client.tf.position;
			origPlayerPos = g.client.tf.position;
		}

		public void assignPlayerRB(Rigidbody _rb)
		{
			playerRB = _rb;
		}

		void doRotateUnderPlayer()
		{
			Vector3 newPlayerPos = g.client.tf.position;
			float distPlayerToPlanet = (newPlayerPos - tf.position).magnitude;

			// The planet moves by the player's step and turns by the matching arc angle: a 10-unit
			// step 20000 units from the centre turns it 10/20000 rad, about 0.029 degrees.
			Vector3 playerMoveDelta = (newPlayerPos - prevPlayerPos);
			playerMoveDelta = playerMoveDelta.ClampY0();
			tf.Translate(playerMoveDelta, Space.World);

			Vector3 rotatePlanetAxis = Vector3.Cross (playerMoveDelta.normalized, Vector3.up);
			float degAngle = (playerMoveDelta.magnitude/distPlayerToPlanet)*Mathf.Rad2Deg;
			tf.RotateAround(tf.position, rotatePlanetAxis, degAngle);

			prevPlayerPos = g.client.tf.position;
		}

		public Vector3 getUpDir(Vector3 pos)
		{
			return (pos - tf.position).normalized;
		}

		public void addRigidbody(Rigidbody rb)
		{
			// Duplicates are refused, so no body is pulled twice in one step.
			if(rbs.Contains(rb))
				return;
			rbs.Add(rb);
		}

		public void removeRigidbody(Rigidbody rb)
		{
			rbs.Remove(rb);
		}

		void Update()
		{
			if(rotateUnderPlayer)
				doRotateUnderPlayer();
		}

		void FixedUpdate ()
		{
			if (!gravityEnabled)
				return;
			
			Vector3 myPos = tf.position;
			foreach (var rb in rbs) {
				if (rb==null || rb.IsSleeping()) continue;
				
				Vector3 forceDir = rb.position - myPos;
				Vector3 gravForceDir = -forceDir.normalized;
				float forceMag = 0;
				// Using the planet's radius instead of the body's distance makes the pull constant
				// outside the surface and linear inside it, so a body at half the radius gets half
				// the force.
				forceMag = G*(mass*rb.mass/radius/radius);
				if (forceDir.magnitude <= radius) {
					forceMag *= forceDir.magnitude/radius;
				}

				//gravity zone, change gravity effect towards player
				if (playerRB == rb && g.client.drivingCar.inGravZone) {
					gravForceDir = -g.client.drivingCar.inGravZone.up.normalized;
				}

				rb.AddForce(gravForceDir * forceMag);

				if (playerRB == rb) {
					if (atmosphereDensity > 0)
					{
						float distFromSurf = g.client.drivingCar.distToPlanetSeaLevel;
						// Friction runs from 1 at sea level to 0 at atmosphereHeight: 50 units up
						// with height 200 gives 0.75, and with density 0.1 velocity is scaled by
						// 0.99925 each step.
						playerFrict = Mathf.Clamp01(1 - (distFromSurf/atmosphereHeight));
						if (playerFrict > 0) {
							rb.velocity *= (1-playerFrict*atmosphereDensity*0.01f);
						}
					}
				} else {
					// Other bodies lose the same share every step whatever their height, so
					// density 0.1 keeps 99 percent of their velocity.
					rb.velocity *= (1-atmosphereDensity*0.1f);
				}
			}
		}
	}
}
