/*
 * Each physics step, sets a lens flare's brightness from its depth along the camera's view axis,
 * and fades it beyond maxDist.
 */
using UnityEngine;

public class FlareFade : MonoBehaviour {

	public float brightnessCoef = 50;
	public float maxDist = 1000;

	private Transform tf,camTF;
	private LensFlare flare;
	private float brightness;

	// Use this for initialization
	void Start () 
	{
		camTF = Camera.main.transform;
		tf = transform;
		flare = GetComponent<LensFlare>();
		brightness = flare.brightness*brightnessCoef;
	}
	
	void FixedUpdate()
	{
		float viewDist = Vector3.Dot(tf.position-camTF.position , camTF.forward);
		if (viewDist < maxDist)
		{
			// E.g. base 1×50=50 at depth 200 gives 0.25×0.5=0.125.
			flare.brightness = Mathf.Clamp01(brightness/viewDist)*0.5f;
		}else
		{
			// Past maxDist the brightness loses 10% each step.
			flare.brightness *= 0.9f;
		}
	}
}
