/*
 * A single wake patch behind a boat. setParent sets its size and opacity from the boat's speed and
 * height above the water, then FixedUpdate grows and fades it each physics step until it destroys
 * itself. tf is assigned only in setParent, so setParent must run before the first FixedUpdate.
 */
using UnityEngine;

namespace Zalritor
{
	class WakeSeg : MonoBehaviour 
	{
		Transform tf;
		PlayerEntity boat;
		static GameObject water;
		float scaleCoef = 1.005f;
		float fadeCoef = 0.97f;
		Renderer renderer;

		void Awake()
		{
			renderer = gameObject.GetComponent<Renderer> ();

			if (!water)
				water = Game.s.water;
		}

		public void setParent(PlayerEntity _boat)
		{
			tf = transform;
			boat = _boat;

			//set scale
			float newSc = 3 + boat.curVelocityMag * 0.08f;
			// Height above waterY shrinks the wake. For example, speed 20 at 1 unit above gives 3
			// + 1.6 − 1 = 3.6, and alpha 0.36 + 0.1 = 0.46, which is capped to 0.4.
			newSc += -(boat.tf.position.y-Game.s.waterY);

			if (newSc < 0.1f) {
				Destroy(gameObject);
				return;
			}

			// The cast assumes every entity with isVehicle set is an mgCar.
			if (_boat.isVehicle && ((mgCar)_boat).hasFloatTires)
			{	
				tf.localScale = new Vector3(17,17,17);
				renderer.material.color = new Color (renderer.material.color.r, renderer.material.color.g, renderer.material.color.b, 0.6f);
				return;
			} 

			tf.localScale = new Vector3(newSc, newSc, newSc);

			//fade out
			newSc *= 0.1f;
			newSc += 0.1f;
			if (newSc > 0.4f)
				newSc = 0.4f;

			renderer.material.color = new Color(renderer.material.color.r, renderer.material.color.g, renderer.material.color.b, newSc);	
		}

		void FixedUpdate()
		{	
			// The scale grows by 0.5% and alpha drops by 3% each step, so an alpha of 0.4 falls
			// below 0.01 after about 122 steps.
			tf.localScale *= scaleCoef;

			//fade out
			renderer.material.color = new Color(renderer.material.color.r, 
			                                    renderer.material.color.g, 
			                                    renderer.material.color.b, 
			                                    renderer.material.color.a * fadeCoef);

			if (renderer.material.color.a < 0.01f)
				Destroy(gameObject);
		}		
	}
}
