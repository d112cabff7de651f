/*
 * Map and phase picker that cycles through map screens and locks maps and phases by saved
 * progress. It remembers the last map, and the last phase for each map, in PlayerPrefs keyed by
 * login. Start restores the saved map by stepping shiftMap and then runs checkLock and
 * setPrevPhase; each later map change repeats that chain. That keeps Game.chosenMapName,
 * Game.chosenPhase and the start button's state in step with the visible map, and the start button
 * loads the Garage level as host.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Zalritor {

public class MapPanel : MenuPanelBase {
	public Button	newRoomBtn;
	public Button	exitButton;
	public Button	arrowL;
	public Button	arrowR;
	public GameObject	lockTxt;
	public GameObject	lockTxtPhase;
	public GameObject	phaseDescriptionTxt;

	public GameObject[]	roomBtns;
	public GameObject[]	phaseBtns;
	public MainMenuControler mainRef;

	
	public GameObject[]	mapScreens;
	
	public int		curMap = 1;
	int				totalMaps;
	bool			curMapLocked = false;
	int				prevMapSelected = 1;

	public int		curPhase = 1;
	int				prevPhaseSelected = 1;
	
	void Start() {
		totalMaps = mapScreens.Length;
		
		// Read previous select map
		prevMapSelected = PlayerPrefs.GetInt(phpLogin.formLogin+"-prevMapSelected", 1);
		while(curMap != prevMapSelected && prevMapSelected >= 1 && prevMapSelected <= totalMaps){ // a map no longer there keeps map 1
			shiftMap( 1 );
		}
		
		checkLock(); // before the remembered phase, whose lock has the last word on the start button (as in shiftMap)
		
		// Listeners are bound to indices 0 to 2 unconditionally, so a non-empty phaseBtns needs at
		// least three buttons; a fourth is optional.
		if(phaseBtns.Length != 0){
			((Button)phaseBtns[0].GetComponent(typeof(Button))).onClick.AddListener(()=>{
				this.setPhase(1);
			});
			((Button)phaseBtns[1].GetComponent(typeof(Button))).onClick.AddListener(()=>{
				this.setPhase(2);
			});
			((Button)phaseBtns[2].GetComponent(typeof(Button))).onClick.AddListener(()=>{
				this.setPhase(3);
			});
			if(phaseBtns.Length > 3){
				((Button)phaseBtns[3].GetComponent(typeof(Button))).onClick.AddListener(()=>{
					this.setPhase(4);
				});
			}
			
			setPrevPhase();
		}
		
		exitButton.onClick.AddListener( exitButtonClicked );
		newRoomBtn.onClick.AddListener( goClicked );
		arrowL.onClick.AddListener( shiftMapL );
		arrowR.onClick.AddListener( shiftMapR );

		foreach( GameObject go in mapScreens ) {
			go.SetActive( false );
		}
		mapScreens[curMap-1].SetActive( true );
		
		// Room buttons start disabled
		if(roomBtns.Length != 0){
			foreach( GameObject go in roomBtns ) {
				go.SetActive( false );
			}
		}
	}
	
	void setPrevPhase(){		
		prevPhaseSelected = PlayerPrefs.GetInt(phpLogin.formLogin+curMap.ToString()+"-prevPhaseSelected", 1);
		setPhase(prevPhaseSelected);
	}
	
	/// <summary>
	/// Highlights one phase button, publishes it to Game.chosenPhase and saves it under a key that
	/// includes the map number. The goal text is shown only when the phase is unlocked.
	/// </summary>
	void setPhase(int newPhase){
		foreach(GameObject go in phaseBtns)
        {
            go.transform.Find("selectedBG").gameObject.SetActive(false);					
        }
        this.curPhase = newPhase;
		// A saved phase past the button count falls back to 1, e.g. phase 4 saved for a map with
		// three buttons.
		if(curPhase > phaseBtns.Length){
			curPhase = 1;
		}
		phaseBtns[curPhase-1].transform.Find("selectedBG").gameObject.SetActive(true);					
		
		Game.chosenPhase = curPhase;
		
		PlayerPrefs.SetInt(phpLogin.formLogin+curMap.ToString()+"-prevPhaseSelected", this.curPhase);
		
		if(!checkLockPhase()){
			string curPhaseDescription = "";
			switch(this.curPhase){
			case 1:
				curPhaseDescription = "Finish primul!";break;
			case 2:
				curPhaseDescription = "Distruge toate masinile inainte linia de sosire!";break;
			case 3:
				curPhaseDescription = "Distruge seful Înainte de linia de sosire!";break;
			case 4:
				curPhaseDescription = "Roam gratuit!";break;
			}
			
			phaseDescriptionTxt.GetComponent<Text>().text = curPhaseDescription;
		}
		else{
			phaseDescriptionTxt.GetComponent<Text>().text = "";
		}
	}
	
	/// <summary>
	/// Returns true when either the whole map or this phase is locked; a locked map skips the phase
	/// check and leaves the button state set by checkLock. A phase is open once the completed count
	/// reaches curPhase-1: with 1 completed, phase 2 is open (1 &lt; 1 is false) but phase 3 is
	/// locked (1 &lt; 2).
	/// </summary>
	private bool checkLockPhase(){
		if(this.curMapLocked)
		{ 
			lockTxtPhase.SetActive( false );
			return true;
		}
		bool	prevPhaseLocked = false;
		int		prevPhaseCompleted = 0;
		
		// Check for locks	
		prevPhaseCompleted = PlayerPrefs.GetInt(phpLogin.formLogin+curMap.ToString()+"-phasesCompleted", 0);
		if ( prevPhaseCompleted < curPhase-1 ) 
			prevPhaseLocked = true;

		newRoomBtn.interactable = ! prevPhaseLocked;
		lockTxtPhase.SetActive( prevPhaseLocked );
		return prevPhaseLocked;
	}
	
	/// <summary>
	/// Polled every frame: the new-room button is hidden while any room button is active and shown
	/// again when none are.
	/// </summary>
	void Update() {
		// Check if any room exists:
		if(roomBtns.Length != 0){
			int roomActiveCount = 0;
			foreach( GameObject go in roomBtns ) {
				if(go.GetActive()) roomActiveCount++;
			}
			
			// Set New Room btn Inactive if there are active rooms:
			if(roomActiveCount > 0){
				if(newRoomBtn.gameObject.GetActive()) newRoomBtn.gameObject.SetActive(false);
			}
			// Set New Room btn Active if there are no active rooms:
			else{
				if(! newRoomBtn.gameObject.GetActive())newRoomBtn.gameObject.SetActive(true);
			}
		}
	}
	
	void shiftMapR() {
		shiftMap( 1 );
	}
	
	void shiftMapL() {
		shiftMap( -1 );
	}
	
	/// <summary>
	/// Wraps at both ends: from map 1 going left lands on totalMaps, and from the last map going
	/// right lands on 1.
	/// </summary>
	void shiftMap( int dir ) {
		mapScreens[curMap-1].SetActive( false );

		curMap += dir;
		if ( curMap < 1 ) curMap = totalMaps;
		if ( curMap > totalMaps ) curMap = 1;
		
		mapScreens[curMap-1].SetActive( true );

		Game.chosenMapName = GameData.s.settings.mapNames[curMap-1];
		
		// Record this so we can default here next time
		PlayerPrefs.SetInt(phpLogin.formLogin+"-prevMapSelected", curMap);
		
		checkLock();
		
		if(phaseBtns.Length != 0){
			setPrevPhase();
		}
		
	}
	
	/// <summary>
	/// Only in singleplayer: map n needs at least n-1 races done, so with 2 races map 3 is open and
	/// map 4 is locked. Locking hides the phase buttons and lineBG and disables the start button.
	/// </summary>
	void checkLock() {
		if(Game.isSinglePlayer){
			curMapLocked = false;
			int racesDone = PlayerPrefs.GetInt(phpLogin.formLogin+"-numberOfRacesDone", 0);
			// Map is locked if not already finished.
			if ( racesDone < curMap-1 ) curMapLocked = true;
			
			foreach(GameObject go in phaseBtns)
			{
				go.gameObject.SetActive( ! curMapLocked );
				transform.Find("lineBG").gameObject.SetActive( ! curMapLocked );
			}
			
			newRoomBtn.interactable = ! curMapLocked;
			lockTxt.SetActive( curMapLocked );
		}
	}
	
	void goClicked() {
		MainMenu.pIsHost = true;
		// Range with integer bounds excludes the maximum, so names run from Room 1000 to Room
		// 9998.
		MainMenu.chosenRoomName = "Room "+UnityEngine.Random.Range(1000,9999).ToString();
		print("goClicked() ASSIGN MainMenu.pRoomName:"+MainMenu.chosenRoomName);
		
		Game.chosenMapName = GameData.s.settings.mapNames[curMap-1];
		
		mainRef.setCPanel( mainRef.loadingMsgPanel );
		mainRef.queueLoadLevel( "Garage", 1f );
	}
	
	void exitButtonClicked() {
		mainRef.setCPanel( mainRef.mainPanel );
	}
}
}
