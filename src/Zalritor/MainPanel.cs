/*
 * Main menu panel that sends button clicks to the shared menu controller. Game starts go to its
 * singleplayer or online entry points, settings and load swap the visible panel, and exit quits.
 * Start reads a per-login saved race count once to decide whether New Game or Continue is shown.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor
{

public class MainPanel : MenuPanelBase {
	public Button	settingsButton;
	public Button	loadButton;
	public Button	newGame;
	public Button	continueButton;
	public Button	multiPlayerButton;
	public Button	exitButton;

	public MainMenuControler mainRef;
	
	private void Start() {
		newGame.onClick.AddListener( newGameClicked );
		settingsButton.onClick.AddListener( doSettingsClick );
		multiPlayerButton.onClick.AddListener( onlineGameClicked );
		loadButton.onClick.AddListener( doLoadClick );
		exitButton.onClick.AddListener( exitButtonClicked );

		// The key is the login name plus a suffix, so each login keeps its own count; a missing
		// key reads as 0 and shows New Game.
		if( PlayerPrefs.GetInt(phpLogin.formLogin + "-numberOfRacesDone") > 0 ) {
			newGame.gameObject.SetActive( false );
			continueButton.gameObject.SetActive( true );
			continueButton.onClick.AddListener( continueClicked );			
		}
		else{
			continueButton.gameObject.SetActive( false );
			newGame.gameObject.SetActive( true );			
		}
	}
	
	void continueClicked() {
		mainRef.startSingleplayerGame();
	}
	
	void newGameClicked() {
		mainRef.startSingleplayerGame();
	}
	
	void onlineGameClicked() {
		mainRef.startOnlineGame();
	}
	
	void exitButtonClicked() {
		Application.Quit();
	}

	void doSettingsClick() {
		mainRef.setCPanel( mainRef.settingsPanel );
	}

	void doLoadClick() {
		mainRef.setCPanel( mainRef.loadPanel );
	}
}
}
