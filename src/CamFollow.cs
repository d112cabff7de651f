/*
 * Each physics step, moves the camera toward a point behind and above the target, then aims it
 * just above the target.
 */
using UnityEngine;

public class CamFollow : MonoBehaviour {

	[SerializeField] private float dist = 4, height = 4, speed = 1 , lookUp = 4;
	[SerializeField] public Transform target;
	
	private Transform tf;
	
	void Start () {
		tf = transform;
	}
	
	void FixedUpdate () {

		// Lerp clamps speed to [0,1], so the default 1 jumps straight to the goal point.
		tf.position = Vector3.Lerp(tf.position , target.position - target.forward*dist + Vector3.up*height , speed);
		tf.LookAt(target.position + Vector3.up*lookUp);
	}
}
