/*
 * Menu panel listing save slots: clicking a filled slot starts a single-player game, and Back
 * returns to the main panel.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor{
public class LoadPanel : MenuPanelBase{
	


  
  public MainMenuControler mainRef;
  public Button backBtn;
  public Button[] saveSlots;



	void Start(){
	
	backBtn.onClick.AddListener(doBackClick);
	
	
	for(int i =0; i<saveSlots.Length; i++){
			Button btn=saveSlots[i];
			// Each lambda captures its own copy; capturing i directly would give every slot the
			// final loop value.
			int tempI=i;
			btn.onClick.AddListener(() =>slotClicked(tempI));
		}
	
	}
	
	public void slotClicked(int index){
	
	 string racename=saveSlots[index].transform.Find("raceField").GetComponent<Text>().text;
	
	if(racename!="Gol"){//is not empty
		mainRef.startSingleplayerGame();
	}
	
	
	}
	

  public override void Init() {
		Debug.Log("LoadPanel>Init()");

	}
	

	
	void doBackClick() {
		mainRef.setCPanel(mainRef.mainPanel);
    }
	
	

	
}
}
