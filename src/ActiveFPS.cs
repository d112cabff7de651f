/*
 * Destroys its own game object on Awake when Game.s.fpsAvg is below minFPS.
 */
using UnityEngine;

using Zalritor;



public class ActiveFPS : MonoBehaviour{


	public int minFPS = 40;



	void Awake ()
	{

		if(Game.s.fpsAvg < minFPS){
			Destroy(gameObject);
		}

	}



}
