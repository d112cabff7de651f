/*
 * Trigger component that looks up the Player on colliders entering it.
 */
using UnityEngine;

namespace Zalritor {
	public class EscapeZoneTrigger : MonoBehaviour {
		void OnTriggerEnter( Collider col ) {
			col.GetComponentInParent<Player>();
		}
	}
}
