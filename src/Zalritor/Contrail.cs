/*
 * Scales the trail renderer's width with the root PlayerEntity's current speed every physics step,
 * at one tenth of curVelocityMag.
 */
using UnityEngine;

namespace Zalritor {
	public class Contrail : MonoBehaviour {
		private PlayerEntity pentity;
		private TrailRenderer trailRenderer;

		void Start () {
			pentity = transform.root.GetComponent<PlayerEntity>();
			trailRenderer = GetComponent<TrailRenderer>();
		}
		

		void FixedUpdate () {
			trailRenderer.widthMultiplier = pentity.curVelocityMag * 0.10f;
		}
	}
}
