/*
 * Drives the in-match HUD canvas. init wires up the fullscreen button, the version label and a
 * score layout that depends on the mode, then a once-a-second tick refreshes the FPS label and
 * offers the fullscreen button again. updateStats copies the team kill and flag totals from Game
 * into the four score texts whenever it is called. init must run before anything uses the static
 * instance or the infotags reference.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor{
public class CanvasGame : MonoBehaviour {


   /// <summary>
   /// Set by init, not Awake, so it stays null until init has run.
   /// </summary>
   public static CanvasGame s;
    Game g;
    
    [HideInInspector] public Infotags infotags;

    
    public GameObject panelMoreGames;
    public GameObject panelTeamInfo;
    public Button bFullscreen;

	
	public GameObject flagIconBluePrefab;
	public GameObject flagIconRedPrefab;


    public Text txtKillsRed;
    public Text txtFlagsRed;
    public Text txtKillsBlue;
    public Text txtFlagsBlue;
    public Text txtClock;
    public Text tVersion;
    public Text tFPS;


    
    private GameManager gman;

    public void init(GameManager gameManager=null){
        
        gman=gameManager;

        s=this;
        g=Game.s;
        infotags=GetComponent<Infotags>();


    if(tVersion){
        tVersion.text="v"+Game.displayVersion;
    }

    txtClock.text = "";

    bFullscreen.onClick.AddListener(() => setFullScreen()); // also for slowUpdate's showing it later
    // Hidden when disabled or already fullscreen; slowUpdate turns it back on each second while
    // fullscreen is off.
    if (!Game.fullscreenBtnEnabled || Screen.fullScreen)
    {        
        bFullscreen.gameObject.SetActive(false);
    }
    
        // Team deathmatch has no flags, so the kill labels take over the flag labels' positions
        // and the flag labels are hidden.
        if(Game.arenaMode==ArenaMode.TeamDeathMatch){
            
            txtKillsRed.gameObject.transform.position=txtFlagsRed.gameObject.transform.position;
            txtKillsBlue.gameObject.transform.position=txtFlagsBlue.gameObject.transform.position;
            
            txtFlagsRed.gameObject.SetActive(false);
            txtFlagsBlue.gameObject.SetActive(false);
            
            }
    
        InvokeRepeating("slowUpdate",0,1);
    }

    void slowUpdate(){

        if (Game.fullscreenBtnEnabled && !Screen.fullScreen){
            bFullscreen.gameObject.SetActive(true);
        }


        tFPS.text=Mathf.RoundToInt(Game.s.fpsAvg)+"";

        }






    public void setFullScreen(){

        g.applyPlayerPreferredScreenResolutionToFullScreen();


        // Hidden right after the switch; if the game leaves fullscreen later, slowUpdate shows it
        // again.
        bFullscreen.gameObject.SetActive(false);
    }

    public void userPressedEsc(){

        Cursor.lockState=CursorLockMode.None;      
        Game.setCursor(true);

    }

    public void showPanelTeamInfo(bool _bool){
        
        
        panelTeamInfo.SetActive(_bool);
        
        }
    


    public virtual void updateStats() {

        txtKillsRed.text = "Kills: " + g.teamRedKills;
        txtFlagsRed.text = "Flags: " + g.teamRedFlags;

        txtKillsBlue.text = "Kills: " + g.teamBlueKills;
        txtFlagsBlue.text = "Flags: " + g.teamBlueFlags;

    }

}
}
