/*
 * Snaps the object to moveFrom on Awake, then eases it toward moveTo each frame while spinning it.
 */
using UnityEngine;



public class MoveTo : MonoBehaviour{

	public float speed = 1;

	public Transform moveFrom;
	public Transform moveTo;

	public Vector3 rotate = Vector3.zero;

	private Transform tf;


	void Awake(){

		tf = transform;
		tf.position = moveFrom.position;

	}

	// Update is called once per frame
	void Update () {
		
		// Each frame covers speed*deltaTime of the remaining gap, so motion slows near moveTo.
		tf.position = Vector3.Lerp( tf.position, moveTo.position, speed*Time.deltaTime);



		tf.Rotate(rotate * Time.deltaTime);



	}
}
