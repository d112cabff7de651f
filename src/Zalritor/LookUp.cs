/*
 * On Awake, turns the object so it faces down: opposite the planet's up direction if there is a
 * planet, otherwise world down.
 */
using UnityEngine;

namespace Zalritor {
	public class LookUp : MonoBehaviour {
		void Awake () {
			if (Game.s.hasPlanet) {
				transform.LookAt (transform.position - Game.s.planet.getUpDir (transform.position));
			} else {
				transform.LookAt (transform.position + Vector3.down);
			}
		}
	}
}
