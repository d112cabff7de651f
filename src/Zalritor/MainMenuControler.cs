/*
 * Runs the main menu. On start it either resumes the mode recorded in Game.returnToLobbyState for
 * a player who is already logged in, or moves the side panels off-screen and shows the main panel.
 * Mode buttons set Game's single-player, upgrade and phase flags, then switch panels through
 * setCPanel, which hides the current panel and shows the target at x = 0. Online play without a
 * login starts one and polls for success before opening the multiplayer map panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Zalritor{
public class MainMenuControler : MonoBehaviour
{


    public RectTransform mainPanel;
    public RectTransform mapPanel;
    public RectTransform mapPanelMP;
    public RectTransform msgPanel;
    public RectTransform loadingMsgPanel;
    public RectTransform settingsPanel;
    public RectTransform loadPanel;
    public RectTransform namePanel;
    public RectTransform cPanel;



    private RectTransform fromPanel;
    private RectTransform toPanel;

    private bool _isAnimating;
    public bool isAnimating {
        get {
            return _isAnimating;
        }
    }

  


public MainMenu mainMenu;
    
    
    public void Start() {

        
        
        bool isLoggedAlreadyOnHTML=false;

        // An existing login skips all the layout below; "offline" or "online" from an earlier
        // match reopens that mode's map selection.
        if(phpLogin.logged){
            //autostart
            if(Game.returnToLobbyState=="offline"){
                startSingleplayerGame();
            }else if(Game.returnToLobbyState=="online"){
                startOnlineGame();
            }else{
                mainPanel.gameObject.SetActive(true);
            }

            isLoggedAlreadyOnHTML=true;
            return;
            
        }


        // A stored name plus a nickname are passed to assignLogin, which sets the flag that makes
        // the main panel show below.
        if(PlayerPrefs.GetString("name", "")!="" && phpLogin.formNickname!=""){
            print("HURRAY!  YOU HAVE ALREADY CREATED AN ACCOUNT!");
            phpLogin.assignLogin(PlayerPrefs.GetString("name"),phpLogin.formNickname);
            isLoggedAlreadyOnHTML=true;
            
        }
 

        Game.returnToLobbyState="";

        // Moves these panels one width to the left of the origin, out of view until setCPanel
        // moves one to x = 0.
        loadPanel.localPosition=new Vector3(-loadPanel.rect.width,0,0);
        settingsPanel.localPosition=new Vector3(-settingsPanel.rect.width,0,0);
		namePanel.localPosition=new Vector3(-namePanel.rect.width,0,0);

        cPanel=mainPanel;

        if(!isLoggedAlreadyOnHTML){
            print("DEPRECATED:  InteropEventDispatcher > dispatchShowNameInputEvent()");
        }else{        
            mainPanel.gameObject.SetActive(true);
        }


    }

    public void startSingleplayerGame(){
        print("startSingleplayerGame");
        Game.returnToLobbyState="offline";
        Game.isSinglePlayer=true;
        Game.upgradesEnabled=true;
        setCPanel(mapPanel);
    }

    public void startOnlineGame(){
        print("startOnlineGame");
        Game.returnToLobbyState="online";
        Game.isSinglePlayer=false;
        Game.upgradesEnabled=false;
        Game.chosenPhase=1;
        
        if(phpLogin.logged){
            setCPanel(mapPanelMP);
            return;
        }
        
        setCPanel(loadingMsgPanel);
        
        
        phpLogin.formPassword=PlayerPrefs.GetString(PlayerPrefs.GetString("name")+phpLogin.formNickname+"-pass"); //the secret assignLogin keeps, not the public nickname
        GameObject.Find("Photon").GetComponent<phpLogin>().startLogin();
        
        StartCoroutine(openMapPanelAfterLogin());
        return;
    }
	
	
	/// <summary>
	/// timeWaited counts polls, not real time: at 0.1 per pass it exceeds 5 after roughly 50
	/// checks, about five seconds, and the menu then falls back to the main panel.
	/// </summary>
	IEnumerator openMapPanelAfterLogin() {
     float timeWaited = 0;
     while (!phpLogin.logged) {
         timeWaited +=0.1f;
         if(timeWaited >5) {
            setCPanel(mainPanel);
            yield break;
         }
         yield return new WaitForSeconds(0.1f);
     }
    setCPanel(mapPanelMP);
}
	
	void backToMenuButtonClicked() {
		setCPanel(mainPanel);
	}
	
	
	public void showConnectError(string msg){
		print("TODO showConnectError:"+msg);
		setCPanel(msgPanel);
	}
	
	void doShowNameInput() {
		setCPanel(namePanel);
	}
	
	
	
	public void queueLoadLevel(string levelName,float _delay){
		
		StartCoroutine(startLoadLevel(levelName,_delay));
		
    }
	
	IEnumerator startLoadLevel(string levelName,float _delay){
		yield return new WaitForSeconds(_delay);
		SceneManager.LoadScene(levelName);
	}
	

 

    /// <summary>
    /// Null targets and calls made during an animation are ignored; doneAnim runs before the target
    /// is positioned, so the old panel is hidden and cPanel is updated first.
    /// </summary>
    public void setCPanel(RectTransform panel) {
        
        if (_isAnimating) {
            return;
        }

        if (panel == null) {
            print("WARNING: panel is null> "+panel);
            return;
        }
        toPanel = panel;
        doneAnim();
        setSettingsXValue(0);
        toPanel.gameObject.SetActive(true);
    }

    void setMainXValue(float val) {
        fromPanel.localPosition = new Vector3(val, 0, 0);
    }

    void setSettingsXValue(float val) {
        toPanel.localPosition = new Vector3(val, 0, 0);
    }

    /// <summary>
    /// cPanel is hidden before it is replaced, so switching to the panel already shown hides it,
    /// and setCPanel then turns it back on.
    /// </summary>
    void doneAnim() {
        _isAnimating = false;
        cPanel.gameObject.SetActive(false);
        cPanel = toPanel;
    }



}
}
