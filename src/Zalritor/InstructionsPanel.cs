/*
 * Shows an instructions panel until the countdown starts or the player presses W, S, left shift or
 * the left mouse button, then shrinks it away.
 */
using UnityEngine;

namespace Zalritor{
public class InstructionsPanel : MonoBehaviour {
	
	float scaleOut;
	RectTransform rectTF;
	

	// Use this for initialization
	void Start () {

		rectTF=GetComponent<RectTransform>();

	}
	
	// Update is called once per frame
	void Update () {
	    
		if(scaleOut==0){
			if(Game.s.gameState==GameState.Countdown || Input.GetKeyDown(KeyCode.W) ||  Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown(KeyCode.LeftShift) || Input.GetMouseButtonDown(0)){
				scaleOut=1;
			}
		}else{
			// Scale falls from 1 at two units per second, so the panel is gone after about half a
			// second.
			scaleOut-=Time.deltaTime*2;
		

			if(scaleOut>0){
				rectTF.localScale=new Vector3(scaleOut,scaleOut,scaleOut);
			}else{
				gameObject.SetActive(false);
			}
		}

	}
}
}
