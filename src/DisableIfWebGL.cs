/*
 * Holds inspector-assigned arrays of game objects and volumetric lights for this component.
 */
using UnityEngine;



public class DisableIfWebGL : MonoBehaviour{

	public GameObject[] objs;
	public VolumetricLight[] volLights;



	void Awake () {

	}

}
