/*
 * Holds the match-wide state for one scene and drives it through its stages: the per-title
 * settings, the team scores, the players, the flags and bases, and the round flow. Awake stores
 * this instance in the static s field so every other script reaches it as Game.s, then fills that
 * state from GameData and from objects found in the scene by name or tag. Round flow runs through
 * the setGameState coroutine. startFirstRound, endRound, flagCaptured and resetFlagRound each
 * switch state by starting that coroutine, and each switch updates the cursor, the UI panels and
 * the music. Score changes go through updateTeamStats, which refreshes the canvas and, on the
 * Photon master client, copies the counters into room properties. Update handles per-frame FPS
 * sampling and the Esc, E and M keys.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;


using UnityEngine.SceneManagement;

namespace Zalritor
{
#pragma warning disable 0618

	///@brief  The Game class is the central hub or host of the game.  
    ///It contains many globally-accessible variables & methods. 
    ///This class is instantiated at the start of the game with the Game script attached.
    ///All methods & variables can be accessed as:  Game.s
    public class Game : MonoBehaviour {
        
    //Game object
		static public string title; 
        static public string gameVersion;
        static public string displayVersion;
		/// <summary>
		/// The single live instance, assigned first thing in Awake; static members that read
		/// s.cursorReticle or s.cursorHover check it for null because they can run before any Game
		/// has woken.
		/// </summary>
		static public Game s;
		public bool allowMusicInEditor = true;
		
		static public string phpFolder="php";
		static public bool isWebBuild=false;
		static public string sponsor="studio.example";
		
		public int nicknameMaxChars=16;

		//gameMode
		public bool startInEditorTestMapMode;
		/// <summary>
		/// Copied from startInEditorTestMapMode in Awake, so static code can read the inspector
		/// choice without an instance.
		/// </summary>
		static public bool inEditorTestMapMode = false;

		//Network
		[Space(10)]
		public bool isSoccerGame=false;
		
        static public bool isSinglePlayer = false;
		
		static public string returnToLobbyState="";
		
		public int _targetFrameRate=60;
		/// <summary>
		/// Last rate pushed to Application.targetFrameRate; OnValidate compares it with
		/// _targetFrameRate to spot inspector edits that bypassed the setter.
		/// </summary>
		private int prevTargetFrameRate=0;
		/// <summary>
		/// Setting this both stores the rate and applies it to the engine at once; writing
		/// _targetFrameRate directly changes nothing at runtime until OnValidate or Awake runs.
		/// </summary>
		public int targetFrameRate{
			get { return _targetFrameRate; }
			set{
					_targetFrameRate = value;
					prevTargetFrameRate=value;
					UnityEngine.Application.targetFrameRate = _targetFrameRate; 
			}
		}
		
		void OnValidate(){
			// An inspector edit writes _targetFrameRate straight into the field, so the mismatch
			// with the last applied value is the only sign of a change; routing it through the
			// setter applies the new rate.
			if(_targetFrameRate!= prevTargetFrameRate){
				targetFrameRate=_targetFrameRate;
				prevTargetFrameRate=targetFrameRate;
			}
		}

		//Game Modes
		public bool alwaysShowNicknames = false;

        /// <summary>
        /// Parenthesised alternation patterns in regular-expression syntax; the second one holds
        /// shorter stems, and both are read by code outside this class.
        /// </summary>
        static public string badWords ="(hitl|hiti|hltl|hlti|bitch|bich|asshole|fag|niger|niga|fucku|fcku|fucky|fcky|fuck|dick|cunt)";
        static public string badWordsRemovePortion="(hitl|hiti|hltl|hlti|bitch|bich|asshole|fag|nig|fuk|fuck|dick|cunt)";
        public bool playerResetEnabled = false;
		public bool flagCapturesDropBothFlags=true;
	    public bool skidmarksEnabled=true;
		public bool arrowPointerEnabled=true;
	    public bool hasSculptableTerrain=false;

		/// <summary>
		/// Awake can override this value per title, so other code reading it should do so after
		/// Awake has run.
		/// </summary>
		static public int netVersion=2;  
		

		public Resolution[] screenResolutions;
		public float nametagYPos = 4.0F;
		public float nametagDistYcoef = 0.03F; //the greater the distance to target, the higher the nametag

		//Car Handling
		public Transform assignWaterY;


		//Teams
		public GameObject canvasUI;
		public GameObject nameTextPrefab;
		public bool hideBotNames;
		/// <summary>
		/// Sets how XP maps to level in calcLevel and calcXPNeededForLevel; one title's Awake
		/// branch lowers it to 50, which makes every level need a quarter of the XP.
		/// </summary>
		static public float calcLevelDivider=100.0F;
		static public float xpCoef=1.0F;
		
		public float speedUpgradeInfluence=0.025F; 
		public float rechargeGunUpgradeInfluence=0.15F;
		public float damageUpgradeInfluence=0.15F;
		public float armorUpgradeInfluence=0.025F;
		public float armorRechargeUpgradeInfluence=0.25F;
		public float turboRechargeInfluence=0.20F;
		/// <summary>
		/// Base price unit for costForUpgrade; the cost of every level scales linearly with it.
		/// </summary>
		static public int costForUpgradeCoef=10;
		public float topSpeedCoef = 1.0F;  //1.0 is normal max 
		public float superTurboCoef = 1.2F;  //1.0 is normal max 
		public float carHandlingCoef = 1.0F;
		public float slowerOffroadCoef = 0.995F; //0.999 = minius 25%speed off road
		public bool isSlowerOffroad=false; 
		public float jetHeightLimit; //planets only
		public bool jetsCanGrabFlag=false;
		public bool carsCanGrabFlag=true;
		
		
		//Physics
		public float assignGravity = -20F;
		public float spawnProtectionSecs = 5.0F;
		public float assignMaxDistToTrack = 0;
		public bool worldHasWater=false;
		
		
		
		public bool resetCarOnRoadOnly = true;
		
		
		public Texture2D cursorReticle;
		public Texture2D cursorHover;
		
		//Canvas
		public static bool showMenu=false;
		static public int startCash = 500;


		//Game Rules
		static public bool upgradesEnabled=true;
		/// <summary>
		/// Cap on the upgrade level of a single stat; with costForUpgradeCoef 10, buying the top
		/// level 7 costs 2550.
		/// </summary>
		static public int maxUpgradeLevelPerStat=8;
		static public bool chatEnabled=true; 
		/// <summary>
		/// Stays at this far-below-any-map value unless Awake finds an active assignWaterY marker;
		/// on planets Awake sets it to a radius rather than a height.
		/// </summary>
		public float waterY=-999999;
		static public bool carPickupEnabled=false;
		static public int chosenCarNum = 0;
		static public string chosenMapName = "";
		static public int curPlayerLevel = 0;
		static public float playerOptimizeDist = 0;
		static public int curMapLevelNum = 0;

        //New login system vars
        public static string login = "";
        static public int bucksPerLevel = 5;  //each level gained, earns 5 bucks
		static public int maxPlayers =14;
		static public int curRank = 0;
		static public int totalRacers = 6;
		//Level Timing
		[HideInInspector] public double beganTimeLeft;
		/// <summary>
		/// Awake shortens this for test builds of some titles and sets it to 300 for one title;
		/// startFirstRound copies it into beganTimeLeft.
		/// </summary>
		static public double totalTimePerRound = 480; //8 minutes
		[HideInInspector] public double elapsedTime;
		[HideInInspector] public double curTimeLeft;
		[HideInInspector] public double prevTimeLeft;
		static public double totalTimeRaceCountdown = 30;
		static public int waitBetweenRounds = 10;
        static public float respawnDelay = 2.0F;
        static public int mainMenuNum = 1;
        static public int speedometerVers=0;

        static public bool netOff = false;
        public static int cframe = 0;
		public bool hasGarage=true;
		[HideInInspector] public GameObject winningBase;

		//END DISTANCE BONUS
		static public float maxDistToTrack=250.0F;
		static public float flagWinBonusCoef=150.0F;
		static public float distBetweenBasesFlagWinBonusCoef=0.0001F;
		static public float xpEarnedForKillingFlagHolderCoef=2.5F;


		[HideInInspector] public bool isInGarage  = false;
		[HideInInspector] public bool isInLobby  = false;
		public string groundType = "Mud";

		[HideInInspector] public float distBetweenBases;
		[HideInInspector] public Flag flagRed;
		[HideInInspector] public Flag flagBlue;
		[HideInInspector] public GameObject baseRed;
		[HideInInspector] public GameObject baseBlue;
		[HideInInspector] public Vector3 baseTrigBluePos;
		[HideInInspector] public Vector3 baseTrigRedPos;
		static public int qualityLevel=5;
		static public int chosenPhase=1;
		/// <summary>
		/// Number of scenes in the build that come before the first map: 2 when there is a garage
		/// scene, 1 without. Awake subtracts it from the loaded scene index to get curMapLevelNum.
		/// </summary>
		static public int offsetLevelNum=2;

		/// <summary>
		/// Phase ids compared against chosenPhase; for example, setGameState blanks the clock and
		/// hides the rank text for kPhaseFreeRoam, and hides the arrow pointer for kPhaseKillAll.
		/// </summary>
		static public int kPhaseFinishFirst=1;
		static public int kPhaseKillAll=2;
		static public int kPhaseKillBoss=3;
		static public int kPhaseFreeRoam=4;

		public PlayMode assignPlayMode;
		public ArenaMode assignArenaMode;
        /// <summary>
        /// Static copies of assignPlayMode and assignArenaMode, taken in Awake so that static and
        /// other-class code can branch on the mode without an instance.
        /// </summary>
        public static PlayMode playMode;
        public static ArenaMode arenaMode;
        [HideInInspector] public GameAudio gaudio;
        [HideInInspector] public GameState gameState;
        [HideInInspector] public int trackNum;
		[HideInInspector] public int unlockLevel=0;
        [HideInInspector] public Player client;
        /// <summary>
        /// Every non-client participant, remote players and bots alike; created empty in Awake and
        /// changed only through addOtherPlayer and removeOtherPlayer.
        /// </summary>
        [HideInInspector] public List<Player> otherPlayers;

        public bool isPlayLevel;
		public bool dbFinish=false;
		public bool inAuthoring=false;
		public bool generateMarkers=false;
		public FinishBox finishBox;
		[HideInInspector] public GameObject water;
		
        [HideInInspector] public bool paused;
        [HideInInspector] private GameObject screen_bg;
        [HideInInspector] private GameObject screen_Continue;
        private GameObject screen_finish;
		private GameObject screen_finish_completed;
        public GameObject screen_inst;
        [HideInInspector] public GameObject speedometer;
        [HideInInspector] public TextMesh infoTxt;
        [HideInInspector] public TextMesh infoTxtBottom;
        [HideInInspector] public TextMesh txt_rank;
        [HideInInspector] public bool gameActive = false;

        [HideInInspector] public double lapTime = 0;
        [HideInInspector] public double startTime;
        [HideInInspector] public double startTimeRaceCountdown = 0;
        
        public static bool curChoiceLocked = false;
        //Score
        [HideInInspector] public int teamRedKills = 0;
        [HideInInspector] public int teamRedFlags = 0;
        [HideInInspector] public int teamBlueKills = 0;
        [HideInInspector] public int teamBlueFlags = 0;
		
		[HideInInspector] public GameManager gameManager;
		[HideInInspector] public BotManager botManager;
		[HideInInspector] public CarManager carManager;
		[HideInInspector] public DebriManager debriManager;
		[HideInInspector] public mgChat chat;
		[HideInInspector] public MainMenu mainMenu;
		[HideInInspector] public CanvasGame canvasGame;

		[HideInInspector] public phpLogin _phpLogin;
		
		static public bool hasPressedJump=false;
        [HideInInspector] public string winningTeam="";
        [HideInInspector] public int countdownToNextRound;
		[HideInInspector] public GameObject turboMeter;
		[HideInInspector] public CarCam cam;
		[HideInInspector] public Camera weaponCam;
		[HideInInspector] public Transform infantryCam;
		[HideInInspector] public Transform ragCam;
		
		[HideInInspector] public static int rankCount = 0;
		[HideInInspector] public mgPlanet planet;
        [HideInInspector] public bool hasPlanet;

		public Paths paths;

		public static bool optionsMenuVisible = false;
		static public bool fullscreenBtnEnabled = false;
		[HideInInspector] public bool autoReportHackOff;
		/// <summary>
		/// Stat indices 0 to 6 for the seven upgradable stats; totalUpgrades has to match the
		/// number of these indices.
		/// </summary>
		static public int totalUpgrades=7;
		static public int kSpeed=0;
		static public int kGunDamage=1;
		static public int kGunRecharge=2;
		static public int kShield=3;
		static public int kShieldRecharge=4;
		static public int kTurbo=5;
		static public int kTurboRecharge=6;

		//Client
		static public int costForUpgrade(int upgradeLevel){
			// Cost doubles per level minus one base unit. With coefficient 10: level 0 costs
			// 10*2-10=10, level 1 costs 10*4-10=30, level 2 costs 70, level 7 costs
			// 10*256-10=2550.
			return (costForUpgradeCoef*Mathf.FloorToInt(Mathf.Pow(2,upgradeLevel+1))) - costForUpgradeCoef;
		}
		public void setChosenCarNum(int curChosenNum){
			// Stores the choice under CarChoiceNum so a later session can restore it, then sends
			// the XP stats to the server.
			print("setChosenCarNum="+curChosenNum);
			chosenCarNum = curChosenNum;
			PlayerPrefs.SetInt("CarChoiceNum", chosenCarNum);
			phpLogin.updateXPstats();
		}


		//Related to player XP and level
		static public int calcLevel(int _xp){
			// Zero or negative XP maps to level 0, which also keeps a negative value away from
			// Mathf.Sqrt.
			if(_xp<=0){
				return 0;
			}

			// Level is floor(sqrt(xp)/divider). With divider 100, 40000 XP gives sqrt 200, so
			// level 2, and 39999 XP gives level 1, which is the inverse of calcXPNeededForLevel.
			return  Mathf.FloorToInt(Mathf.Sqrt(_xp)/calcLevelDivider);
		}

		/// <summary>
		/// Reads the logged-in XP from phpLogin, so it only makes sense after login has filled that
		/// value.
		/// </summary>
		static public int calcXPNeededForNextLevel (){
			return calcXPNeededForLevel(calcLevel(phpLogin.xp)+1);
		}
		/// <summary>
		/// XP at which a level begins: (level*divider) squared. Level 3 with divider 100 needs
		/// 300^2 = 90000; with divider 50 it needs 22500.
		/// </summary>
		static public int calcXPNeededForLevel(int _level){
			return Mathf.FloorToInt( Mathf.Pow((_level*calcLevelDivider),2) );
		}

		/// <summary>
		/// Text of the message on screen right now; inform skips a repeat of the same text while it
		/// is shown and clears this field when the message is gone.
		/// </summary>
		public string lastInformMsg="";
        /// <summary>
        /// Coroutine that shows one floating message. It clears the previous one, holds the new
        /// one, then fades and shrinks it. During the finish screen it shows nothing and cuts short
        /// any message already showing.
        /// </summary>
        [Obsolete]
        public IEnumerator inform(string txt, float dur, Color clr, bool informBottom)
		{
			print("inform: "+txt+":"+dur);
			
			if(gameState==GameState.FinishRace){
				yield break; //no point in displaying other 
			}
			
			if(lastInformMsg==txt) yield break;
			lastInformMsg=txt;
			
			float yOffset=0.3F;
			
			// Only one message shows at a time: every earlier copy carries this tag and is
			// destroyed here. Because of this, passing an empty text (as setGameState does)
			// removes the message currently on screen.
			GameObject[] prevInformTxts = GameObject.FindGameObjectsWithTag("informTxt");
			foreach(GameObject prevInformTxt in prevInformTxts){
				Destroy(prevInformTxt);
			}
			
			TextMesh informTxt;
			// Clones the top or the bottom template text, both found under the main camera in
			// Awake, and parents the clone under the top template's parent so it follows the
			// camera.
			if(informBottom){
				informTxt = Instantiate(infoTxtBottom, infoTxtBottom.transform.position, infoTxtBottom.transform.rotation ) as TextMesh;
			}else{
				informTxt = Instantiate(infoTxt, infoTxt.transform.position, infoTxt.transform.rotation ) as TextMesh;
			}

			Vector3 moveDown = informTxt.transform.localPosition;
			moveDown.y-=yOffset;
			informTxt.transform.localPosition=moveDown;

			
			informTxt.transform.parent= infoTxt.transform.parent;
			informTxt.gameObject.SetActive(true);
			
			Color originalC = informTxt.GetComponent<Renderer>().material.color;
			originalC.a=100;
			informTxt.GetComponent<Renderer>().material.color=originalC;
			
			informTxt.transform.localScale =new Vector3(0.5F,0.5F,0.5F);
			informTxt.text = txt;
			
			informTxt.GetComponent<Renderer>().material.color=clr;
			
			informTxt.tag="informTxt";
			
			float timeElapsed=0;
			while(true){
				// Adds five frame-deltas per 0.1 s wake-up, not the real time waited. At 60 fps
				// each pass adds about 0.083, so a dur of 2 holds the text for about 24 passes,
				// roughly 2.4 s, and the hold gets longer at higher frame rates.
				timeElapsed+=Time.deltaTime*5;
				if(timeElapsed>dur || gameState==GameState.FinishRace){
					break;
				}
				yield return new WaitForSeconds(0.1F);
			}
            
            while (true)
            {
                if (gameState == GameState.FinishRace)
                {
                    break;
                }  //no point in displaying other 

                if (informTxt == null) yield break; //no point in displaying if the text object has been destroyed

                if (informTxt.GetComponent<Renderer>().material.color.a > 0)
                {
                    Color clrTemp = informTxt.GetComponent<Renderer>().material.color;
                    // Each pass scales alpha by 0.9 and the size by 0.9 every 0.02 s. From the 0.5
                    // scale set above (magnitude about 0.87), it takes about 21 passes to drop to
                    // 0.1 and end the loop.
                    clrTemp.a *= 0.9F;
                    informTxt.GetComponent<Renderer>().material.color = clrTemp;
                }
                if (informTxt.transform.localScale.magnitude <= 0.1F) break;
                informTxt.transform.localScale *= 0.9F;
                yield return new WaitForSeconds(0.02F);
            }
			
			if(informTxt){
				Destroy(informTxt.gameObject);		
			}
			
			// Cleared only here at the end, so the same text can be shown again once this copy has
			// gone.
			lastInformMsg="";

		}
		
        [Obsolete]
        public void inform(string txt, int dur){
			StartCoroutine(inform(txt,dur,Color.white,false));
		}
        [Obsolete]
        public void inform (string txt)
		{
			StartCoroutine(inform(txt,2.0F,Color.white,false));
		}
        [Obsolete]
		public void informBottom(string txt,float dur=2.0F){
			StartCoroutine(inform(txt,dur,Color.white,true));
		}
		
		/// <summary>
		/// Starts the floating damage number as a coroutine, so callers do not wait for its
		/// animation.
		/// </summary>
		public void informDmg (int dmg, Vector3 pos, Vector3 vel)
		{
			StartCoroutine(informDmgThread(dmg,pos,vel)); 
		}
		/// <summary>
		/// Shows a damage number in world space at pos that drifts with vel. Its size grows with
		/// camera distance and with damage, and it is coloured against the local team.
		/// </summary>
		public IEnumerator informDmgThread (int dmg, Vector3 pos, Vector3 vel)
		{
			if(client==null)
				yield break;
			
			// A negative damage value still reads as a minus sign followed by its absolute amount.
			string dmgTxt = "-"+Mathf.Abs(dmg);
			
			TextMesh informTxt = Instantiate(infoTxt, infoTxt.transform.position, infoTxt.transform.rotation) as TextMesh;
			
			if(vel != Vector3.zero){
				InheritVelocity iv = informTxt.gameObject.AddComponent<InheritVelocity>();
				iv.init(vel,0.98F);
			}
			
			informTxt.transform.position = pos + Vector3.up*2.0F;
			informTxt.transform.rotation = infoTxt.transform.parent.rotation;
			informTxt.gameObject.SetActive(true);
			
			Color originalC = informTxt.GetComponent<Renderer>().material.color;
			originalC.a=100;
			informTxt.GetComponent<Renderer>().material.color=originalC;
			
			informTxt.gameObject.layer = LayerMask.NameToLayer("Default");
			
			
			// Scale example: 100 units from the camera car and a settings scale of 1 give 5+3=8;
			// 50 damage then adds 0.5, for 8.5.
			float extraScale = 5.0F+Vector3.Distance(cam.carTF.position, informTxt.transform.position) *0.03F; //if informDmg, then changeScale depending on amount.
			extraScale*=GameData.s.settings.dmgInfoTxtScale;
			
			
			// The number takes a colour opposite to the local player's team: orange-ish for a blue
			// client, light blue for any other team.
			if(client.teamName=="blue"){
				informTxt.GetComponent<Renderer>().material.color=new Color(1,0.7F,0.3F);
			}else{
				informTxt.GetComponent<Renderer>().material.color=new Color(0.3F,0.7F,1);
			}
			
	
			// This value marks a hit on a teammate: it shows a label instead of a number and gets
			// no damage-based growth.
			if(dmg==-999999){
				dmgTxt="(TeamMate)";
			}else{
				extraScale += Mathf.Abs(dmg) *0.01F;
			}
			
			informTxt.transform.localScale =new Vector3(extraScale, extraScale, extraScale); //Distance from screen & Amt of damage
			informTxt.text = dmgTxt;
			
			//SHIFT UPWARDS FOR A FEW SECONDS
			informTxt.transform.Translate(0,extraScale*0.4F,0);
			
			// Remaining lifetime in seconds. Each step lifts the text by cTime*extraScale*0.25, so
			// it rises fast at first and slows to a stop as cTime runs out, and then it is
			// destroyed.
			float cTime=0.4F; //LIFETIME
			
			while(true){
				Vector3 moveUp = informTxt.transform.localPosition;
				moveUp.y+=cTime*extraScale*0.25F;
				informTxt.transform.localPosition=moveUp;
				
				cTime-=Time.deltaTime;
				
				if(cTime<=0){
					Destroy(informTxt.gameObject); 
					break;
				}
				yield return new WaitForSeconds(0.02F);
			}
			
		}
		
		//Score
		public void addTeamKill (TeamName teamNameEnum) {
			// Only Blue and Red count; any other team value changes no score but still refreshes
			// the stats display.
			if (teamNameEnum==TeamName.Blue) {
				Game.s.teamBlueKills++;
			} else if (teamNameEnum == TeamName.Red) {
				Game.s.teamRedKills ++;
			}
			
			Game.s.updateTeamStats();
		}
		
        public void updateTeamStats()
        {
            // The canvas refresh happens on every client. Only the master client writes the shared
            // room properties, so the counters in the room have one writer.
            if (canvasGame)
                canvasGame.updateStats();

            if (!isSinglePlayer)
            {
                print("PhotonNetwork.room="+PhotonNetwork.room);
                if (PhotonNetwork.isMasterClient)
                {
                    PhotonNetwork.room.CustomProperties["blueKills"] = Game.s.teamBlueKills;
                    PhotonNetwork.room.CustomProperties["redKills"] = Game.s.teamRedKills;

                    PhotonNetwork.room.CustomProperties["blueFlags"] = Game.s.teamBlueFlags;
                    PhotonNetwork.room.CustomProperties["redFlags"] = Game.s.teamRedFlags;

                    // The indexer only edits the local property table; SetCustomProperties is the
                    // call that sends it to the room.
                    PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.CustomProperties);
                }
            }
        }

        public void flagCaptured(PlayerEntity winPlayerEntity)
		{
			// Credits the capture to the player first, then switches to FlagCaptured, which after
			// 1.5 s starts the next battle through resetFlagRound.
			winPlayerEntity.player.flagsWon++;
			
			StartCoroutine(setGameState(GameState.FlagCaptured));

			if( winPlayerEntity != null && winPlayerEntity.flagAttached != null){
				// When captures do not drop both flags, only the carried flag is dropped and the
				// method returns before dropAllFlags.
				if(!flagCapturesDropBothFlags){
					winPlayerEntity.flagAttached.drop();
					return;
				}
				
				//DROP EVERY FLAG IN THE MAP
				
				dropAllFlags();
				
				print("flagCaptured:dropAllFlags()");
			}
			
			
		}
		
		public void dropAllFlags(){
			// Both flags must exist; Awake assigns them only when an object named flag-blue is in
			// the scene.
			flagBlue.drop();
			flagRed.drop();
			
		}

        public AudioClip[] sndHitBlasts;
        public AudioClip[] sndHitBlastMix;
        public void playRandomSoundtype(SoundType type, AudioSource audioSrc)
        {
            if (type == SoundType.HitBlast)
            {
                // Plays one random hit clip at full volume and one random mix clip at quarter
                // volume together; both arrays need at least one clip, and sound types other than
                // HitBlast play nothing.
                audioSrc.PlayOneShot(sndHitBlasts[UnityEngine.Random.Range(0, sndHitBlasts.Length)]);
                audioSrc.PlayOneShot(sndHitBlastMix[UnityEngine.Random.Range(0, sndHitBlastMix.Length)], 0.25F);
            }
        }

        #region	//ROUND INFO
        /// <summary>
        /// Switches the match stage. Every call first clears pause and gameActive, stamps client
        /// activity, publishes the state in multiplayer and clears the current message. Then it
        /// runs the per-state setup, and only Battle and Racing set gameActive back to true.
        /// </summary>
        public IEnumerator setGameState (GameState newGameState){
            
            // Waiting one frame lets this be started from Awake and still run after other
            // components have finished their own Awake.
            yield return null; //return to allow super calls in Awake
            gameState = newGameState;
			
            paused = false;
            gameActive = false;
			
			print("<<<<<<<<<<<<<<<<<<<<<< NEW GameState: "+gameState+" >>>>>>>>>>>>>>>>>>>>>>>");
			
			if(client){
				client.timeOfLastActivity = Time.time;
			}
			
			if(!isSinglePlayer){
            	// In multiplayer the new state goes into a room property through the client's
            	// network player, so the other clients can follow it.
            	client.netPlayer.updateGameStateRoomProp(newGameState);
			}

			Game.s.informBottom("");

			switch (gameState) {
			case GameState.Results:
				//SHOW RESULTS SCREEN
		
		
				if (client && client.curEntity) {
					client.curEntity.startFreezeMode();
				}
				Game.setCursor(true);
		
				showChildren(screen_bg, true);
				canvasGame.showPanelTeamInfo(false);
				canvasGame.panelMoreGames.SetActive(true);		

				cam.healthBar.SetActive(false);		

				string winnerMsg="";


				if(arenaMode==ArenaMode.CaptureTheFlag){
					dropAllFlags();//drop client flag
				}				
		
				// Flags decide first and kills only break a flag tie. Example: flags 2 to 2 with
				// blue on 5 kills and red on 3 gives a blue win; equal flags and equal kills give
				// a tie.
				if (teamRedFlags>teamBlueFlags) {
					winningTeam = "red";	
					winnerMsg="Team RED Wins! (x2 XP)";
				}else if (teamBlueFlags>teamRedFlags) {
					winningTeam = "blue";
					winnerMsg="Team BLUE Wins! (x2 XP)";
				}else if (teamBlueKills>teamRedKills) {
					winningTeam = "blue";
					winnerMsg="BLUE Won most Kills! (x2 XP)";
				}else if (teamRedKills>teamBlueKills) {
					winningTeam = "red";
					winnerMsg="RED Won most Kills! (x2 XP)";
				}else{
					winningTeam="";
					winnerMsg="It's a TIE!";
				}
				
				
				if(winningTeam.Length>0){
					// Bases are found by the name BaseTeam- plus the team, and each needs a
					// Fireworks child holding a FinishBox for the celebration.
					winningBase = GameObject.Find("BaseTeam-"+winningTeam);
				}else{
					winningBase=null;
				}
				
				if(winningBase){
					winningBase.transform.Find("Fireworks").GetComponent<FinishBox>().activate();
				}

				// XP is saved before the player list is sorted and the results are shown.
				gameManager.saveClientXP();
		
				gameManager.sortThePlayerList();
				gameManager.doShowResults(winnerMsg);
				break;
			case GameState.FinishRace:
				Game.setCursor(true);
				if(arrowPointerEnabled)cam.arrowPointer.SetActive(false);
				client.curEntity.startFreezeMode();
				client.drivingCar.netcar.rankWon();

				cam.healthBar.SetActive(false);	
				canvasGame.panelMoreGames.SetActive(true);		

				gameManager.doShowResults("");
				
				break;
	
			case GameState.Countdown:

				gameManager.saveClientXP();

				Game.setCursor(true);

				Transform mgLogo = cam.transform.Find("MGlogo");

				if (mgLogo) mgLogo.gameObject.SetActive (false);
		
				break;
			case GameState.Battle:
				gameActive = true;
				Game.setCursor(false);

				showChildren(screen_bg, false);
				canvasGame.panelMoreGames.SetActive(false);
		
				if (cam != null) {
					if(cam.healthBar)cam.healthBar.SetActive(true);
				} else {
					print ("WARNING: cam does not exist yet!");
				}
				if (canvasGame) {canvasGame.showPanelTeamInfo(true);}
				// Music starts only when it is not already playing, so moving between rounds does
				// not restart the track.
				if (src_music && !src_music.isPlaying) {
					src_music.volume=musicVol;
					src_music.loop=loopMusic;

					src_music.Play();			
				}
				break;
			case GameState.Racing:
				// Resets the static finish-order counter for a new race.
				rankCount=0;
				gameActive = true;
				Game.setCursor(false);

				showChildren(speedometer,true);
				canvasGame.panelMoreGames.SetActive(false);
	
		        //RACE MODE
	
		        if(chosenPhase == Game.kPhaseFreeRoam){
					//FREE ROAM
		            canvasGame.txtClock.text = "";
		            if(txt_rank) showChildren(txt_rank.gameObject, false);

		        }else {
	
					if(txt_rank) showChildren(txt_rank.gameObject, true);
				}
				
				showChildren(screen_bg,false);
				cam.healthBar.SetActive(true);
				if(arrowPointerEnabled && Game.chosenPhase != Game.kPhaseKillAll){
					cam.arrowPointer.SetActive(true);
				}
				
				canvasGame.showPanelTeamInfo(false);
				
				if (src_music && !src_music.isPlaying) {
					src_music.volume=musicVol;
					src_music.loop=loopMusic;
					
					src_music.Play();			
				}
				

				break;			
                  
			case GameState.FlagCaptured:	
				// The capture pause lasts 1.5 s. Another setGameState call can change the state
				// during it, so the check below resumes battle only if the state is still
				// FlagCaptured.
				yield return new WaitForSeconds(1.5F);

	            if(gameState==GameState.FlagCaptured){
	                Game.s.resetFlagRound();                
	            }else{
				
					print("After the flagCaptured freezeMode, we are now in:"+gameState+" mode, so we abort calling nextRound()");
				}

				break;
	        }//end switch
            yield break;
        }
		
		public void startFirstRound(){
			// Round timing starts here before the guard. A repeated call while already in Battle
			// still resets startTime and beganTimeLeft but does not switch state again.
			startTime = Time.time;
			beganTimeLeft = Game.totalTimePerRound;

			if(arrowPointerEnabled && cam!=null && cam.arrowPointer){
				cam.arrowPointer.SetActive(true);
			}

			if (gameState == GameState.Battle) {
				print ("WARNING: startBattle() called while battle is current mode!  ABORTing");
				return;
			}
			print("setGameState>battle");
			StartCoroutine(setGameState(GameState.Battle));
		}
		
		public void endRound() {
			// Guards against a second Results switch, which would save XP and show results twice.
			if(gameState==GameState.Results){
				print("WARNING:resetRound() called while round is already current mode!  ABORTing");
				return;
			}
			StartCoroutine(setGameState(GameState.Results));
		}

		public void beginNextRound ()
		{
			
			print("NEXT ROUND!!! beginNextRound() " );
			
			winningTeam="";
	    
		      if(client){
		          client.curEntity.stopFreezeMode(); //unfreeze my car!
		      }
		    // Defend matches only unfreeze the car. The other modes also drop flags, clear the
		    // score and the room counters, reset player battle props and restart the clock.
		    if(playMode==PlayMode.Defend){ 
				print("Defend game: beginNextRound!");
		    }else{
				if(arenaMode==ArenaMode.CaptureTheFlag){
					s.dropAllFlags();		
				}
				else if(arenaMode==ArenaMode.TeamDeathMatch){
					canvasGame.showPanelTeamInfo(true);
				}
				
				gameManager.sortedPlayerList=null;
                teamBlueKills=0;
                teamRedKills=0;
                
				teamBlueFlags=0;
                teamRedFlags=0;
                // Zeroes the local copy of the room properties; updateTeamStats below sends them
                // only when this client is the master.
                PhotonNetwork.room.CustomProperties["blueKills"] = 0;
                PhotonNetwork.room.CustomProperties["redKills"] = 0;

                PhotonNetwork.room.CustomProperties["blueFlags"] = 0;
                PhotonNetwork.room.CustomProperties["redFlags"] = 0;

                updateTeamStats();
    
				gameManager.resetAllPlayerBattleProps();	
				gameManager.startClock();
				
				
		    }
		
		}
		
		/// <summary>
		/// Formats seconds as mm:ss, or mm:ss:cc with hundredths. Example: 125.37 gives hundredths
		/// floor(12537)%100=37, 125 whole seconds, 2 minutes and 5 seconds, so "02:05:37". Each
		/// part is padded to two digits only, so 6000 s shows as "100:00".
		/// </summary>
		public static string getClockTxt(float secs, bool showMillisecs){ //takes any numbner in seconds and formats it
			
			   float roundTimeLeft = secs;
			  
		      int millisecs=0;
		      if(showMillisecs){
		      	millisecs = Mathf.FloorToInt(roundTimeLeft*100) % 100;
		      }
		      
		      int seconds = Mathf.FloorToInt(roundTimeLeft);
		
		      int mins = seconds / 60; //minutes
		      int secs2 = seconds % 60; //seconds
		      
		      string minsTxt ="";
		      string secsTxt ="";
		      
		      minsTxt = Mathf.FloorToInt(mins).ToString();
		      secsTxt = Mathf.FloorToInt(secs2).ToString();
		      
		      if(minsTxt.Length<2) minsTxt="0"+minsTxt;
		      if(secsTxt.Length<2) secsTxt="0"+secsTxt;

		      
		      string clockTxt = minsTxt+":"+secsTxt;
		      if(showMillisecs){
		      	String msecTxt=Mathf.FloorToInt(millisecs).ToString();
		      	if(msecTxt.Length<2) msecTxt="0"+msecTxt;
		      	
		      	clockTxt=minsTxt+":"+secsTxt+":"+msecTxt;
		      }
		  
		    return clockTxt;
		}
        #endregion

		/// <summary>
		/// Checks the local client first, then the remote humans; bots never match, and null means
		/// no player has that id.
		/// </summary>
		public Player getPlayerWithPhotonID(int _photonID){
			if(client!=null && 
				_photonID== client.photonID){
				return client;
			}
			foreach(Player _player in otherPlayers){
				if(!_player.isBot && _player.photonID == _photonID){
					return _player;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Same search as getPlayerWithPhotonID, keyed on the actor id; bots are skipped and null
		/// means no match.
		/// </summary>
		public Player getPlayerWithActorID(int _actorID){
			if(client!=null && 
				_actorID== client.actorID){
				return client;
			}
			foreach(Player _player in otherPlayers){
				if(!_player.isBot && _player.actorID == _actorID){
					return _player;
				}
			}
			return null;
		}

		public List<Player> getAllPlayers(){
			// Works on a copy, so adding the client here leaves otherPlayers unchanged; the client
			// comes last in the list.
			List<Player> allPlayers = getOtherPlayersAndBots();
			if(client){
				allPlayers.Add(client);
				print ("ADDING CLIENT");
			}
			print ("allPlayers.Count="+allPlayers.Count);
			return allPlayers;
		}

		public List<Player> getOtherPlayersAndBots(){
			// Returns a new list, so callers can sort or add to it without touching otherPlayers.
			return otherPlayers.AsEnumerable().ToList();
		}
		
		public void addOtherPlayer(Player addPlayer){
				// The list allows duplicates; adding the same player twice gives two entries, and
				// Remove takes out only the first.
				otherPlayers.Add(addPlayer);
		}
		public void removeOtherPlayer(Player removePlayer){
				otherPlayers.Remove(removePlayer);
		}

        public void resetFlagRound () {
			// Returning to Battle when the state is already Battle is refused, so a late second
			// call does not reset the round again.
			if (gameState== GameState.Battle) {
				print("WARNING:resetRound() called while round has already been reset (ABORT)");
				return;
			}
			
			if(arenaMode == ArenaMode.CaptureTheFlag){
				s.dropAllFlags();
			}
			
			updateTeamStats();
			
			StartCoroutine(setGameState(GameState.Battle));
			
        }
				
		/// <summary>
		/// Transform overload; a null or missing transform is ignored.
		/// </summary>
		public void showChildren(Transform t, bool _bool) {
			if(t && t.gameObject){
		    showChildren (t.gameObject, _bool);
		  }
		}
		
		/// <summary>
		/// Turns visibility on or off two levels deep. The object's own Renderer and Collider are
		/// toggled when present, but children and grandchildren only have their Renderer toggled;
		/// deeper descendants are not touched.
		/// </summary>
		public void showChildren(GameObject obj, bool _bool) {
			if(obj==null) return;
			if(obj.GetComponent<Renderer>()){ obj.GetComponent<Renderer>().enabled = _bool;}
		  if(obj.GetComponent<Collider>()){ obj.GetComponent<Collider>().enabled = _bool;}
		  for(int i=0;i<obj.transform.childCount;i++){
		    Transform curTrans = obj.transform.GetChild(i);
		    curTrans.GetComponent<Renderer>().enabled = _bool;
		    for(int ii=0;ii<curTrans.transform.childCount;ii++){
		      curTrans.transform.GetChild(ii).GetComponent<Renderer>().enabled = _bool;
		    }
		  }
		}
		
		/// <summary>
		/// Enemies are matched by team name string among otherPlayers only, so the local client is
		/// never in the result, even when the argument is another player.
		/// </summary>
		public Player[] getTeamEnemies (Player _player) {
			List<Player> enemyPlayers = new List<Player>();
	
			foreach(Player _remotePlayer in otherPlayers){
				if(_remotePlayer.teamName!=_player.teamName){
					enemyPlayers.Add(_remotePlayer);
				}
			}
			
	  
			return enemyPlayers.ToArray();
		}
		
		public PlayerEntity getTeamFlagger (string teamName) {
			// Looks up the flag object by the name flag- plus the team and returns the car
			// carrying it.
			return GameObject.Find("flag-"+teamName).GetComponent<Flag>().ownerCar;
		}
		
		
		
		public void exitCar () {
			print ("exitCar");
			// Leaving the car is refused when the client is not driving or its canExitCar flag is
			// false.
			if (!client.drivingCar) {
				print ("NOT drivingCar, ABORT");
				return;
			}
	
			if (!client.canExitCar) {
				print ("NOT player.canExitCar, ABORT");
				return;
			}
	  
			if(weaponCam) weaponCam.enabled=true;

			
			client.drivingCar.ejectPlayer();
			client.drivingCar.netcar.exitCar(client.drivingCar);
			// Puts the player 4 units to the car's left and 2 units up, and keeps only the yaw so
			// the body stands upright.
			client.tf.position = client.drivingCar.tf.position - (client.drivingCar.tf.right*4) + (Vector3.up*2);
			client.tf.localEulerAngles = new Vector3 ( 0,client.tf.localEulerAngles.y,0);
			
			showChildren(speedometer,false);
			
			// Cleared after the car calls above, because they still read client.drivingCar.
			client.drivingCar = null;
			
			Screen.lockCursor=true;
			
			
		}
		
		public void enterCar (PlayerEntity newDrivingCar) {
			print(">>>>>>>>>>>>>>>>>>>>>. enterCar <<<<<<<<<<<<<<<<<<<<<<<<");
	
			// Objects tagged DisableInCar become triggers while driving, so a car can pass through
			// them.
			if(GameObject.FindGameObjectsWithTag("DisableInCar").Length!=0){
		        foreach(GameObject disableInCarObj in GameObject.FindGameObjectsWithTag("DisableInCar") ){
					disableInCarObj.gameObject.GetComponent<Collider>().isTrigger=true;
				}
			}
	
				
			if(weaponCam)weaponCam.enabled=false;
	
			newDrivingCar.insertPlayer(client);
	
			
			// client.drivingCar must point at the new car by this line, since it is read straight
			// after insertPlayer.
			client.drivingCar.netcar.enterCar(client.drivingCar);
			showChildren(speedometer,true);
			Screen.lockCursor=false;
			Game.setCursor(false);
			print("HIDE CURSOR");
		}
		
		/// <summary>
		/// Saves the volume to PlayerPrefs and applies it at once if music is playing.
		/// </summary>
		public void setMusicVol(float newVol){
			musicVol = newVol;
			PlayerPrefs.SetFloat("musicVol",musicVol);
			if(src_music){
				src_music.volume=musicVol;
			}
		}
		/// <summary>
		/// Saved the same way as music volume; it is applied only to the ambient source, and only
		/// when that source exists.
		/// </summary>
		public void setSfxVol(float newVol){
			sfxVol = newVol;
			PlayerPrefs.SetFloat("sfxVol",sfxVol);
			if(src_ambient){
				src_ambient.volume=sfxVol;
			}
		}

		/// <summary>
		/// Random offset inside a cube of half-size sc on every axis.
		/// </summary>
		public static Vector3 getRndVector(float sc){
			return new Vector3 (UnityEngine.Random.Range(-sc,sc), UnityEngine.Random.Range(-sc,sc), UnityEngine.Random.Range(-sc,sc));
		}
		/// <summary>
		/// As above but the vertical range is scaled; sc 10 with yCoef 0.2 gives x and z in -10..10
		/// and y in -2..2.
		/// </summary>
		public static Vector3 getRndVector(float sc, float yCoef){
			return new Vector3 (UnityEngine.Random.Range(-sc,sc), UnityEngine.Random.Range(-sc*yCoef,sc*yCoef), UnityEngine.Random.Range(-sc,sc));
		}
		
		/// <summary>
		/// Makes a new unparented empty object with the same world position and rotation; the
		/// caller owns it and must destroy it.
		/// </summary>
		public static Transform dupTrans(Transform origTF){
			
			Transform newTf = new GameObject("dupTrans").transform;
			newTf.position = origTF.position;
			newTf.rotation = origTF.rotation;
			
			return newTf;
			
		}

		/// <summary>
		/// With no custom reticle assigned, only cursor visibility changes. With a reticle,
		/// gameplay uses it with its hot spot at 16,16 pixels, and default mode restores the system
		/// cursor and unlocks it.
		/// </summary>
		public static void setCursor(bool asDefault){
			cursorIsDefault=asDefault;
			
			if(s && s.cursorReticle==null){ //if no preset custom cursors are found
				Cursor.visible = asDefault;
				Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
				Cursor.lockState = CursorLockMode.None;
				return;
			}
			
			
			if(!asDefault){
				if(s)Cursor.SetCursor(s.cursorReticle, Vector2.one*16F, CursorMode.Auto);
			}else{
				Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
				Cursor.lockState = CursorLockMode.None;
			}
			
		}
		/// <summary>
		/// Hover shows the hover texture with its hot spot at the top-left corner; leaving hover
		/// always restores the system cursor, even during gameplay.
		/// </summary>
		public static void setCursorHover(bool isHovering){
			if(isHovering){
				if(s)Cursor.SetCursor(s.cursorHover, Vector2.zero, CursorMode.Auto);
			}else{
				Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
			}
		}

		 static public bool cursorIsDefault=true;

		[HideInInspector] public Vector2 screenCenter;
		
        private void Awake() {
			
			// s is assigned before anything else so components reached below, and coroutines
			// started here, can already use Game.s.
			s = this;
			inEditorTestMapMode = startInEditorTestMapMode;
			

            // The title and version fields below read GameData.s, so that data has to exist before
            // this Awake runs.
            new ClientData();

			title = GameData.s.settings.title;
		    gameVersion = GameData.s.settings.gameVersion;
		    displayVersion = GameData.s.settings.displayVersion;
			
			phpFolder=GameData.s.settings.phpFolder;
			
			print ("GameData>> "+title +" : "+ gameVersion+" : "+ displayVersion+" : "+ phpFolder);

			// The history is seeded with 60 in every slot so fpsAvg starts at 60 instead of being
			// dragged down by zeros.
			fpsHistory = new float[20];
			for (int i = 0; i < fpsHistory.Length; i++) {
				fpsHistory[i] = 60;
			}
			
		CodeStage.AntiCheat.Detectors.SpeedHackDetector.StopDetection();
		
		// Zero or a negative inspector value means no cap, passed to the engine as -1.
		if (_targetFrameRate > 0)
		{
			UnityEngine.Application.targetFrameRate=_targetFrameRate; 
		}else{
			UnityEngine.Application.targetFrameRate=-1; 
		}
		print("targetFrameRate="+UnityEngine.Application.targetFrameRate);
		
		prevTargetFrameRate = _targetFrameRate;
		
			
		//MAIN            
		        isInGarage = SceneManager.GetActiveScene().name == "Garage";
				isInLobby = SceneManager.GetActiveScene().name == "Splash";

          	    if(canvasUI!=null){
                    canvasUI.SetActive(true);
					canvasGame = canvasUI.GetComponent<CanvasGame>();
          	    } 
		
				gaudio =  GetComponent<GameAudio>();

                planet = UnityEngine.Object.FindObjectOfType<mgPlanet>();

                hasPlanet = planet != null;
                water = GameObject.FindGameObjectWithTag("Water");
                // The water height comes from a marker object only when it is active. On planets
                // its y scale is used as a radius and shared with the planet; elsewhere its world
                // y is the water level.
                if ((assignWaterY!=null)
                    && (assignWaterY.gameObject.activeSelf))
                {
					worldHasWater=true;
					
                    if (hasPlanet)
                    {
                        waterY = assignWaterY.localScale.y;
                        planet.waterRadius = waterY;
                    }
                    else
                    {
                        waterY = assignWaterY.position.y;
                    }
                }

                if (Camera.main.transform.Find("infoTxt")) {
                    infoTxt = Camera.main.transform.Find("infoTxt").GetComponent<TextMesh>();
                }

				if (Camera.main.transform.Find("infoTxtBottom")) {
                    infoTxtBottom = Camera.main.transform.Find("infoTxtBottom").GetComponent<TextMesh>();
                }
					
		//MANAGERS

				gameManager = GetComponent<GameManager>();
				carManager = GetComponent<CarManager>();
				botManager = GetComponent<BotManager>(); 
		        debriManager = GetComponent<DebriManager>();
				chat = GetComponent<mgChat>();
				mainMenu = GetComponent<MainMenu>();
				
				_phpLogin = GetComponent<phpLogin>();
	
		//SETUP      

				otherPlayers = new List<Player>();
		   
        
				// Gravity points along world up scaled by assignGravity, so a negative value pulls
				// down.
				Physics.gravity = Vector3.up * assignGravity;
				
				playMode = assignPlayMode;
				arenaMode = assignArenaMode;

       	//ASSIGN FLAGS & BASES
		if(GameObject.Find("flag-blue")){
      	   // flag-red is assumed to exist whenever flag-blue does, and BaseTeam-red whenever
      	   // BaseTeam-blue does.
      	   flagBlue = GameObject.Find("flag-blue").GetComponent<Flag>();
      	   flagRed = GameObject.Find("flag-red").GetComponent<Flag>();
		   }
		   if(GameObject.Find("BaseTeam-blue")){
      	   baseBlue = GameObject.Find("BaseTeam-blue").gameObject;
      	   baseRed = GameObject.Find("BaseTeam-red").gameObject;
            
		   distBetweenBases = Vector3.Distance(baseBlue.transform.position,baseRed.transform.position);
		   }

        	    if (snd_music != null) {
					if(!Application.isEditor || allowMusicInEditor){
						src_music = gameObject.AddComponent<AudioSource>();
	
			            src_music.clip = snd_music;
			            src_music.volume = musicVol;
			            
			            src_music.loop = loopMusic;
			            src_music.Play();
					}
        	    }

			if(hasGarage){
				offsetLevelNum=2;
			}else{
				offsetLevelNum=1;
			}
			
			// Per-title overrides of the static defaults declared above; a title not listed keeps
			// those defaults.
			switch(title){
			case "MotorWars2":
				if(gameVersion=="TEST"){
					totalTimePerRound = 30;
				}
				netVersion=1;
				autoReportHackOff=true;
				alwaysShowNicknames=true;
				respawnDelay=2.0F;
				xpCoef=0.1F;
				maxPlayers=10;

			break;
			case "AirWars2":
				if(gameVersion=="TEST"){
					totalTimePerRound = 60;
				}
				netVersion=3;
				autoReportHackOff=true;
				alwaysShowNicknames=true;
				respawnDelay=2.0F;
				xpCoef=0.1F;
				maxPlayers=10;
			break;
			case "Socrage":
				isSoccerGame=true;
				respawnDelay=1.0F;
				xpCoef=0.1F;
				maxPlayers=6;
			break;
			case "SoccerCow":
				isSoccerGame=true;
				respawnDelay=1.0F;
				xpCoef=0.1F;
			break;
			case "MoonWars":
				autoReportHackOff=true;
				upgradesEnabled=true;
				respawnDelay=1.0F;
				xpCoef=0.1F;
				maxPlayers=14;
			break;
			case "MotorWars3":
				autoReportHackOff=true;
				upgradesEnabled=true;
				respawnDelay=1.0F;
				xpCoef=0.1F;
				maxPlayers=14;
			break;
			case "ToonOffensive":
				upgradesEnabled=false;
				totalTimePerRound =300;
				respawnDelay=3.0F;
				xpCoef=0.1F;
				maxPlayers=10;
				break;
			case "TankOff":
				distBetweenBasesFlagWinBonusCoef=0.0005F;
				respawnDelay=2.0F;
				xpCoef=1.0F;
				calcLevelDivider=50.0F;
				maxPlayers=8;
				break;
			case "ZalritorWars":
				respawnDelay=4.0F;
				xpCoef=0.1F;
				maxPlayers=18;
				break;
			}

            // Map number counted from the first map scene. Example: scene index 5 with a garage
            // (offset 2) gives map 3.
            curMapLevelNum = Application.loadedLevel - offsetLevelNum;

            initScreenResolutions();
        }//end Awake


		void initScreenResolutions(){
			List<Resolution>resolutions16x9 = new List<Resolution>();
			foreach(Resolution res in Screen.resolutions){
				// Keeps 16:9 modes only: 1920x1080 gives 1.77778 and passes, while 1920x1200 gives
				// 1.6 and is dropped.
				if(Mathf.Abs(((float)res.width/(float)res.height)-1.777777F)<0.001F){
				   resolutions16x9.Add(res);
				}
			}
			screenResolutions=resolutions16x9.ToArray();
			
			//chech if playerPrefs has an existing setting:
			int existingPrefRes = PlayerPrefs.GetInt("ScreenResIndexPlusOne"+title);
			if( existingPrefRes==0 ){
				// With no saved choice, the last 16:9 entry becomes the default and is saved; an
				// empty list saves 0, which reads as unset again next time.
				setPlayerPreferredScreenResolutionIndex( screenResolutions.Length );
			}else{
				playerPreferredScreenResolutionIndexPlusOne = existingPrefRes;			
			}
		}
		[HideInInspector] public int playerPreferredScreenResolutionIndexPlusOne;
		
		/// <summary>
		/// Stores the one-based choice in memory and in PlayerPrefs;
		/// applyPlayerPreferredScreenResolutionToFullScreen is what actually applies it.
		/// </summary>
		public void setPlayerPreferredScreenResolutionIndex(int resIndexPlusOne){
			playerPreferredScreenResolutionIndexPlusOne = resIndexPlusOne;
			PlayerPrefs.SetInt("ScreenResIndexPlusOne"+title,resIndexPlusOne);
		}
		
		public void applyPlayerPreferredScreenResolutionToFullScreen(){ //called from CarCanvasUI
			if( s.screenResolutions.Length==0 ){ Screen.fullScreen=true; return; } // no 16:9 resolution: full screen as it is
			// Example: a saved value of 9 with 6 modes available clamps to index 5.
			int i=Mathf.Clamp( playerPreferredScreenResolutionIndexPlusOne-1, 0, s.screenResolutions.Length-1 ); // a stored choice the display no longer offers
			Screen.SetResolution( s.screenResolutions[i].width
				, s.screenResolutions[i].height, true);
		}
		
		
        void Start() {
			

            // Starts the first FPS sampling window from the real start time.
            fpsLastInterval = Time.realtimeSinceStartup;

            if (isPlayLevel) {

                // A scene holding this component forces offline single-player mode.
                if (UnityEngine.Object.FindObjectOfType<Renvofen.UniCraft>() != null) { //UniCraft
                    netOff = true;
					print("ASSIGN NET OFF = TRUE");
					isSinglePlayer=true;
					print("TEMP: Assuming singleplayer while UniCraft has no implementation for multiplayer yet!");
                }
        
				GameObject spawn = GameObject.FindGameObjectWithTag("Player");
                // An active Player-tagged object in a play level starts an offline test session:
                // it gets a Player component, is frozen and the game is started. A play level
                // without one starts none of this here.
                if (spawn != null && spawn.gameObject.GetActive()) {
                    GameObject spawnPos = new GameObject("spawnPos_");
                    spawnPos.transform.position = spawn.transform.position;

                    netOff = true;
					isSinglePlayer=true;


                    client = spawn.AddComponent<Player>();
                    client.init(true, 0, 0, Game.chosenCarNum,false);
					
					//EDIT MODE
					if(RoadEditor.isActive){
						print ("EDIT MODE!  (Freeze Player)");
	
						client.drivingCar.rb.isKinematic=true;
						cam.enabled=false;
					}
					client.curEntity.startFreezeMode();

                    gameManager.startGame();
                }			
            } else {
				setCursor(true);
			}

            
        }

		
		
		private List<string> getListForTxt(TextAsset txtAsset){
			// Splits the text into lines and strips carriage returns, so Windows line endings do
			// not leave a trailing \r on each entry.
			List<string> titleAuthors = new List<string>(txtAsset.text.Split('\n'));
			for(int i=0;i<titleAuthors.Count;i++){
				titleAuthors[i]=titleAuthors[i].Replace("\r","");
			}
			return titleAuthors;
		}

		//returns the flag with the given team name
		public Flag getFlagNamed(string name) {
			// Matches by the flag's own teamNameTxt, blue first; any other name returns null.
			if (name == flagBlue.teamNameTxt) {
		  		return flagBlue;
			} else if(name == flagRed.teamNameTxt) {
		  		return flagRed;
			}
			return null;
		}
		
		public void showInfoTxt (string txt, float dur) {
			infoTxt.text = txt;
			// The clear is scheduled by method name through Invoke, so clearInfoTxt must keep that
			// exact name.
			Invoke("clearInfoTxt", dur);
		}
		
		public void clearInfoTxt() {
			infoTxt.text = "";
		}

        public void updateQualityLevel(int newLevel) {
            qualityLevel=newLevel;
        }


        void Update() {
			
			// Counts every frame since the class was loaded; the field is static, so the count
			// carries across scenes.
			cframe++;
			
			screenCenter = new Vector2(Screen.width/2F, Screen.height/2F);
			
            if (displayFps) {
				fpsFrames++;
				float timeNow = Time.realtimeSinceStartup;
				if (timeNow > fpsLastInterval + updateInterval){
					// FPS is frames divided by real time since the last sample, taken about once a
					// second. Example: 58 frames over 1.02 s gives 56.
					fps = Mathf.FloorToInt(fpsFrames / (timeNow - fpsLastInterval));
					fpsFrames = 0;
					fpsLastInterval = timeNow;
					
					// fpsHistory is a ring buffer of 20 samples, so fpsAvg is the mean of about
					// the last 20 seconds.
					if(cfpsHistory>=fpsHistory.Length){
						cfpsHistory=0;
					}
					fpsHistory[cfpsHistory] = fps;
					cfpsHistory++;
					
					fpsAvg = fpsHistory.Average();
				}
			}
			
			// Hotkeys are ignored while the chat input has focus, so typed letters do not trigger
			// them.
			if (!mgChat.s.isFocused) { // SINGLETON
				
				if(Input.GetKeyDown(KeyCode.Escape) && canvasUI){
					canvasUI.SendMessage("userPressedEsc",SendMessageOptions.DontRequireReceiver);
				}
				// E leaves the current car when driving; otherwise it enters a free car from the
				// car manager, if one is available.
				if (isPlayLevel && client && client.isActive && Input.GetKeyDown(KeyCode.E)) { // alive: leave the car, or get into a free pick-up car
					if (client.drivingCar) exitCar();
					else { PlayerEntity free = carManager.getAvailableCar(); if (free) enterCar(free); }
				}
				if (isPlayLevel && Input.GetKeyDown(KeyCode.M)) {
					
					// M toggles the global listener volume between 0 and 1, muting every sound
					// source at once, and shows a message.
					if(AudioListener.volume==0){
							AudioListener.volume=1;
							s.inform("Audio On");
					}else{
							AudioListener.volume=0;
							s.inform("Audio Off");
					}
				
					
				}
			}
        }

        private AudioSource src_music, src_ambient;
        public AudioClip snd_music;
        public AudioClip snd_ambient;
        private int curAudioSrc;

	    public float musicVol = 1F;
	    public float sfxVol = 1F;
		
		public bool loopMusic=true;
		
		//DEBUG MODE LOGGING
		private float fps = 60F;
		/// <summary>
		/// Mean of fpsHistory, updated only when a new sample is taken.
		/// </summary>
		[HideInInspector] public float fpsAvg =60; 
		private float updateInterval = 1.0F;  // How often should the number update?
		[HideInInspector] public bool displayFps = true;

		/// <summary>
		/// Ring buffer of FPS samples, created and filled with 60 in Awake.
		/// </summary>
		private float[] fpsHistory = null;
		private float fpsLastInterval;
		private int fpsFrames = 0;
		/// <summary>
		/// Next slot to write in fpsHistory; Update wraps it to 0 when it reaches the buffer
		/// length.
		/// </summary>
		private int cfpsHistory = 0;

    }//END class
}//END namespace
