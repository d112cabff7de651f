/*
 * Gives the Rigidbody one push and one spin at start, optionally randomised; objects without a
 * Rigidbody are left untouched.
 */
using UnityEngine;

public class AddForce : MonoBehaviour {

	public Vector3 Force = Vector3.zero;
	public bool RandomForce = false;
	public Vector3 TurqueForce = Vector3.zero;
	public bool RandomTurque = false;
	void Start () {
		if (!GetComponent<Rigidbody>())
			return;

		if (RandomForce)
		{
			// Each axis becomes a random value between minus and plus its set value; e.g. Force
			// (10,0,4) gives x in [-10,10], y 0, z in [-4,4].
			Force = new Vector3(Random.Range(-Force.x, Force.x) , Random.Range(-Force.y,Force.y) , Random.Range(-Force.z,Force.z));
		}
		GetComponent<Rigidbody>().AddForce(Force);

		if (RandomTurque)
		{
			TurqueForce = new Vector3(Random.Range(-TurqueForce.x, TurqueForce.x) , Random.Range(-TurqueForce.y,TurqueForce.y) , Random.Range(-TurqueForce.z,TurqueForce.z));
		}
		GetComponent<Rigidbody>().AddTorque(TurqueForce);
	}
}
