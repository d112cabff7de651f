/*
 * Login prompt that requires a non-blank name and nickname, hands both trimmed to
 * phpLogin.assignLogin and returns to the main panel; holding Escape quits.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor
{

public class NameInputPanel : MenuPanelBase {
	public MainMenuControler mainRef;
	public InputField	nameField;
	public InputField	nickField;
	public Button		okButton;
	public Text			errorText;
	
	public void Update() {
		if ( Input.GetKey(KeyCode.Escape) ) {
			Application.Quit();
		}
	}

	public void Start() {
		okButton.onClick.AddListener( doOkClick );
	}

	/// <summary>
	/// Runs each time the panel is shown, so an earlier error message does not linger.
	/// </summary>
	public void OnEnable() {
		errorText.enabled = false;
	}
	
	void doOkClick() {
		if ( nameField.text.Trim() == "" || nickField.text.Trim() == "" ) {
			errorText.enabled = true;
			return;
		}
		
		print( "DEPRECATED: InteropEventDispatcher > dispatchNameInputDoneEvent()" );
		phpLogin.assignLogin( nameField.text.Trim(), nickField.text.Trim() );
		mainRef.setCPanel( mainRef.mainPanel );
	}
}
}
