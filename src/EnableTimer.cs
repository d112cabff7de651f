/*
 * Hides obj at Awake and re-enables it after time seconds, once, or repeatedly when loop is set.
 */
using UnityEngine;



public class EnableTimer : MonoBehaviour{

	public float time = 1;

	public bool loop;

	public GameObject obj;



	void Awake(){

		obj.SetActive(false);

	}

	void Start () {

		if(loop){

			InvokeRepeating("enable", 0, time);

		}else{
		

			Invoke("enable", time);

		}

	}



	void enable(){

		// Turning obj off first makes an already active obj run its OnEnable again.
		obj.SetActive(false);

		obj.SetActive(true);

	}



}
