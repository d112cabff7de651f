/*
 * Turns the listed GameObjects and behaviours on when this object is within MaxDist of the main
 * camera, and off when it is farther away. With a positive checkRate the check repeats every
 * checkRate seconds; otherwise it runs once in Start.
 */
using UnityEngine;

namespace Zalritor {
	public class DisableDist : ExposableMonobehaviour {
		public GameObject[]    objs;
		public MonoBehaviour[] components;
		public float           checkRate = 1f;

		[SerializeField, HideInInspector]
		float maxDist;

		[ExposeProperty]
		public float MaxDist {
			get { return maxDist; }
			// Keeps the squared limit in step so that each check compares squared lengths without
			// a square root.
			set { maxDist = value; maxDistSqr = MaxDist * MaxDist; }
		}

		float     maxDistSqr;
		Transform tf;
		Transform camTF;

		void Start() {
			tf = transform; // slightly faster
			camTF = Camera.main.transform;
			maxDistSqr = MaxDist * MaxDist;
			pentity = GetComponent<PlayerEntity>();
			hasPentity = ( pentity != null );

			if ( checkRate > 0 ) {
				InvokeRepeating( "slowUpdate", 0, checkRate );
			} else {
				slowUpdate();
			}
		}
		PlayerEntity pentity;
		bool         hasPentity;

		void slowUpdate() {
			// While an attached PlayerEntity is inactive the check is skipped, leaving the objects
			// in their last state.
			if ( hasPentity && !pentity.isActive ) return;

			Vector3 v = tf.position - camTF.position;
			if ( v.sqrMagnitude > maxDistSqr ) { // far
				for ( int i = 0; i < objs.Length; i++ ) {
					objs[ i ].SetActive( false );
				}
				for ( int i = 0; i < components.Length; i++ ) {
					components[ i ].enabled = false;
				}
			} else { // not far
				for ( int i = 0; i < objs.Length; i++ ) {
					objs[ i ].SetActive( true );
				}
				for ( int i = 0; i < components.Length; i++ ) {
					components[ i ].enabled = true;
				}
			}
		}
	}
}
