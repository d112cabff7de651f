/*
 * Draws the detected flag and country text near the top-left of the IMGUI layer and lets the
 * player type a code instead. Start kicks off detection. OnGUI polls the detector's done flag each
 * frame to hide or show the spinner. Clicking the flag switches to a two-letter text field, and
 * pressing Return there restarts detection with the typed code. Nothing is drawn until the login
 * flag is set.
 */
using UnityEngine;

public class DisplayCountry: MonoBehaviour
{	
	public bool showCountryName;
	
	public CountryDetection countryDetection;
	
	public SingleGUIStyle labelStyle;
		
	public SingleGUIStyle inputfieldStyle;


	public LoadingIndicator loadingIndicator;
	
	/// <summary>
	/// Fractions of the screen size: 0.1 on a 1000 px wide screen puts the flag's left edge at 100
	/// before scaling.
	/// </summary>
	public Vector2 offset = new Vector2(0.1f,0.1f);
	
	
	public Texture2D vignette;



	void Start()
	{
		if (loadingIndicator)
		{
			// Centres the spinner on the flag; with that 1000 px screen and a 56 px wide flag, x =
			// 100 + 28 = 128.
			loadingIndicator.Show(new Vector2(Screen.width * offset.x + 0.5f*countryDetection.flagDimensions.x,Screen.height * offset.y + 0.5f*countryDetection.flagDimensions.y));
		}
		
		StartCoroutine(countryDetection.Locate()); //This will kick off the country detection
	
		
		
		if (showCountryName)
		{
			// Swaps the assigned style for the asset of the same name in the ScreenCtrl resolution
			// folder, so the inspector reference must be set even though it gets replaced.
			labelStyle  = Resources.Load(ScreenCtrl.instance.ResourcePath + labelStyle.name, typeof(SingleGUIStyle)) as SingleGUIStyle;
		}
		
		inputfieldStyle  = Resources.Load(ScreenCtrl.instance.ResourcePath + inputfieldStyle.name, typeof(SingleGUIStyle)) as SingleGUIStyle;
		
	}
	
		
	private string inputCC = "";
	/// <summary>
	/// Switches OnGUI between showing the result and showing the code entry field.
	/// </summary>
	private bool inputManually;
	
	void ProcessManualInput()
	{
		Debug.Log("ProcessManualInput");
		
		if (loadingIndicator)
			loadingIndicator.Show(new Vector2(Screen.width * offset.x + 0.5f*countryDetection.flagDimensions.x,Screen.height * offset.y + 0.5f*countryDetection.flagDimensions.y));
		
		// Only the first two characters count, upper-cased, so "gb" becomes "GB"; shorter input is
		// sent as "XX".
		if (inputCC.Length >= 2)
		{			
			StartCoroutine(countryDetection.Locate(inputCC.Substring(0,2).ToUpper()));
		}
		else
		{
			StartCoroutine(countryDetection.Locate("XX"));
		}
		
		inputManually = false;
		
	}
	
	
	void OnGUI()
	{		
		if (!Zalritor.phpLogin.logged)
			return;
		GUI.matrix = ScreenCtrl.instance.matrix;
		
		// The vignette covers the whole screen and sits under everything else drawn here.
		GUI.DrawTexture(ScreenCtrl.instance.FullScreenRect(),vignette);
		
		if (countryDetection.done)
		{	
			if (loadingIndicator && loadingIndicator.on)
			{
				loadingIndicator.Hide();					
			}	
			
			if (!inputManually)
			{
				if (countryDetection.flagTexture != null)			
				{
					GUI.DrawTexture(ScreenCtrl.instance.ScaledRectTopLeft(Screen.width * offset.x,Screen.height * offset.y,countryDetection.flagDimensions.x,countryDetection.flagDimensions.y),countryDetection.flagTexture);			
				}	
				
				if (showCountryName && countryDetection.countryName != "")
				{
					GUI.Label(ScreenCtrl.instance.ScaledRectTopLeft(Screen.width * offset.x + countryDetection.flagDimensions.x + 5,Screen.height * offset.y,400,countryDetection.flagDimensions.y), countryDetection.countryName + ", " + countryDetection.continentName  ,labelStyle.style);
				}
				else
				{
					GUI.Label(ScreenCtrl.instance.ScaledRectTopLeft(Screen.width * offset.x + countryDetection.flagDimensions.x + 5, Screen.height * offset.y,400,countryDetection.flagDimensions.y),countryDetection.statusMessage,labelStyle.style);			
				}
			
			
				// An invisible button over the flag starts manual entry with an empty field.
				if (GUI.Button(ScreenCtrl.instance.ScaledRectTopLeft(Screen.width * offset.x,Screen.height * offset.y,countryDetection.flagDimensions.x,countryDetection.flagDimensions.y), GUIContent.none, GUIStyle.none) )
				{
					inputManually = true;
					inputCC = "";
				}
			}
			else
			{
			
				// Return is checked before the field is drawn, so the field is not drawn in the
				// event that submits.
				if (Event.current.keyCode == KeyCode.Return)
				{
					ProcessManualInput();
				}
				else
				{
				
					GUI.SetNextControlName ("CCField");
					inputCC = GUI.TextField(ScreenCtrl.instance.ScaledRectTopLeft(Screen.width * offset.x,Screen.height * offset.y,countryDetection.flagDimensions.x,countryDetection.flagDimensions.y),inputCC,inputfieldStyle.style);
					// Trimming on every GUI pass keeps the field at two characters as the player
					// types.
					if (inputCC.Length > 2)
					{
						inputCC = inputCC.Substring(0,2);
					}
					GUI.FocusControl ("CCField");
					
					GUI.Label(ScreenCtrl.instance.ScaledRectTopLeft(Screen.width * offset.x + countryDetection.flagDimensions.x + 5, Screen.height * offset.y,400,countryDetection.flagDimensions.y),"Enter Country Code", labelStyle.style);
				}
			}			 
		}
		else
		{
			if (loadingIndicator && !loadingIndicator.on)
			{
				// While detection runs, the spinner is shown again if something has hidden it.
				loadingIndicator.Show(new Vector2(0,-20));
			}
		}		
	}
}
