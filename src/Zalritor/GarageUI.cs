using UnityEngine;
using UnityEngine.SceneManagement;

namespace Zalritor{
public class GarageUI : SplashUI  {
	
	
	
    // Use this for initialization
    void Start () {

	}
	
	// Update is called once per frame
	void Update () {
	    

	}
	
	
	 public void exitToLobby(){
    	StopAllCoroutines();
		SceneManager.LoadScene("Splash");
  }
}
}
