/*
 * Every 0.3 seconds, if the main camera has moved more than increment units since the last pass,
 * shows or hides each child renderer by its distance to the camera. The cutoff is minDist plus the
 * renderer's bounds size times a bias that grows with the average frame rate. This keeps larger
 * objects visible farther away, and does so on faster frame rates too. enablePhysics switches
 * collision detection on the same renderers' rigidbodies and their parents' rigidbodies, and only
 * acts when the requested state differs from the current one.
 */
using UnityEngine;
using System.Collections;

namespace Zalritor{
	
	internal class mgLOD : MonoBehaviour {
		bool isEnabled = true;
		public float minDist = 35;
		public int increment = 10;
		public float fpsInfluence = 0.3f;
		bool physicsEnabled = true;
		Vector3 lastCamPos;
		public float bias = 0.4f;
		Transform[] hideModels;
		Transform tf;
		Transform camTf;
		[HideInInspector]
		bool forceUpdate = false;

		Game g;
		void enablePhysics(bool _bool){
			if (physicsEnabled == _bool) { return; }
			updateHideModels ();
			foreach (var xform in hideModels) {
				if (xform.parent && xform.parent.GetComponent <Rigidbody> ()) {
					xform.parent.GetComponent <Rigidbody> ().detectCollisions = _bool;
				}
				if (xform.GetComponent <Rigidbody> ()) {
					xform.GetComponent <Rigidbody> ().detectCollisions = _bool;
				}
			}
			physicsEnabled = _bool;
		}
		void Start () {
			g = Game.s;
			tf = transform;
			camTf = Camera.main.transform;
			updateHideModels ();
			lastCamPos = camTf.position;
			StartCoroutine (startUpdate());
		}
			
		IEnumerator startUpdate() {
			while (isEnabled) {
				// forceUpdate makes the next pass run even when the camera has not moved.
				if (Vector3.Distance (lastCamPos, camTf.position) > increment || forceUpdate) {
					forceUpdate = false;
					// Example: with bias 0.4, fpsInfluence 0.3 and a 60 fps average, bias2 is
					// 0.4*(10+18) = 11.2. A renderer with an extent magnitude of 2 then stays
					// visible out to 35 + 22.4 = 57.4 units.
					float bias2 = bias * (10 + Game.s.fpsAvg * fpsInfluence);
					foreach (var xform in hideModels) {
						// A destroyed child leaves a null entry. The list is rebuilt and this pass
						// stops, and forceUpdate reruns it on the next tick.
						if (xform == null) { //Missing entry, update it
							updateHideModels ();
							forceUpdate = true;
							break;
						}

						if (Vector3.Distance (xform.position, camTf.position) > minDist + (xform.GetComponent<Renderer>().bounds.extents.magnitude * bias2)) {
							xform.GetComponent<Renderer>().enabled=false;
						}
						else if (xform.gameObject.GetComponent<Rigidbody> () && xform.gameObject.GetComponent<Rigidbody> ().IsSleeping ()) {
							xform.GetComponent<Renderer> ().enabled = true;
							xform.gameObject.GetComponent<Rigidbody> ().Sleep ();
						} else {
							xform.GetComponent<Renderer> ().enabled = true;
						}
					}
					lastCamPos = camTf.position;
				}
				yield return new WaitForSeconds (0.3f);
			}
		}
		void updateHideModels(){
			if(!isEnabled){
				return;
			}
			var r = GetComponentsInChildren <Renderer>();
			// The array is rebuilt from the current renderers in the children, including this
			// object's own renderer.
			hideModels = new Transform[r.Length];
			for (var i = 0; i < r.Length; i++) {
				hideModels[i] = r [i].transform;
			}
		}
	}
}
