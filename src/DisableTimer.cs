/*
 * Deactivates its game object time seconds after every enable, restarting any pending countdown.
 */
using UnityEngine;



public class DisableTimer : MonoBehaviour{

	public float time = 1;



	void OnEnable () {
		
		CancelInvoke();
		Invoke("disable", time);

	}



	void disable(){
		gameObject.SetActive(false);
	}



}
