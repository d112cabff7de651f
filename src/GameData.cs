/*
 * Keeps the first instance in s across scene loads; any later copy destroys its own game object.
 */
using UnityEngine;



public class GameData : MonoBehaviour{

	public static GameData s;

	public GameSettings settings;



	void Awake(){

		if(s){
			
			Destroy(gameObject);
			
		}else{
			
			s = this;
			DontDestroyOnLoad(gameObject);
		}

	}




}
