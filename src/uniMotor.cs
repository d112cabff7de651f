/*
 * Applies a constant torque around this Rigidbody's local x axis every physics step. isClockwise
 * picks the sign.
 */
using UnityEngine;

public class uniMotor : MonoBehaviour {

	public float energy = 100.0f;
	public bool isClockwise = true;

	private Rigidbody rb;

	void Start () {
		// A Rigidbody must be on the same object; otherwise rb is null and FixedUpdate throws.
		rb = GetComponent<Rigidbody>();
	}
	
	void FixedUpdate () {
		if (isClockwise) {
			rb.AddRelativeTorque(energy, 0.0f, 0.0f);
		}
		else {
			rb.AddRelativeTorque(-energy, 0.0f, 0.0f);
		}
	}
}
