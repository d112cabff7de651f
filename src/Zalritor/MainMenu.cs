/*
 * Drives the splash-scene lobby: it mirrors the Photon room list into UI buttons, switches panels
 * by a string menu mode, and loads scenes to create or join rooms. Awake and Start finish their
 * setup only in the "Splash" scene, and Start then calls updateGUI once per second; in Lobby or
 * Find mode that pass rebuilds the room list through updateRoomListing. Each listing pass first
 * marks every existing room button as unaccounted, getRoomBtn removes each one it reuses or
 * creates, and cleanRoomBtns destroys the rest. Static fields carry the chosen room, map and host
 * role into the next scene, and loadLevel ignores calls once a load has begun. OnGUI separately
 * draws the immediate-mode garage upgrade screen, with upgrade levels kept in PlayerPrefs per
 * login, car and stat.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Linq;
using System.Text;

namespace Zalritor
{
    public class MainMenu : MonoBehaviour
    {

        // GUI SIZES
        public float lobbyWidth = 800;
        public float lobbyHeight = 380;
        public float scrollPosWidth = 528;
        public int leftColWidth = 110;
        string levelReqStr = "0";

        Vector2 scrollPos = Vector2.zero;
        /// <summary>
        /// Picks which panel updateGUI shows; besides Awake it is only written by setTab.
        /// </summary>
        string menuMode = "Lobby";
        string curTab = "Lobby";
        string findName = "";

        /// <summary>
        /// Points at the last MainMenu to run Awake, so other code can reach the menu without a
        /// lookup.
        /// </summary>
        public static MainMenu s;
        private Game g;
        private SplashUI splashUI;
        public Text[] roomTxts;
        public Color[] _carColorChoices;
        /// <summary>
        /// Assigned from the inspector array in Awake, so the colours are reachable without an
        /// instance.
        /// </summary>
        public static Color[] carColorChoices;
        public static Color carColorChoice;
        public GameObject newRoomBtn;
        public GameObject loadingCanvas;
        public float lobbyX = 0;
        /// <summary>
        /// Static, like the fields below, so the choice is still readable after a scene load.
        /// </summary>
        public static string chosenRoomName; // the room chosen
        public static string chosenMapName; // the map chosen
        public static bool chosenRoomIsPrivate;
        public static int pLevelReq;
        public static bool pIsHost; // this client is hosting
        public static bool pIsAdmin; // this client is an admin

        /// <summary>
        /// True for about two seconds while waitForConnect runs; during that time OnGUI draws only
        /// the connecting label in multiplayer.
        /// </summary>
        bool attemptingToConnect;
        /// <summary>
        /// Set by loadLevel; it blocks further loads and stops OnGUI from drawing the garage and
        /// lobby.
        /// </summary>
        bool loadingLevel;

        bool mapLockEnabled;

        public GUISkin customSkin;
        public GUISkin customSkin_Locked;

        public GUIStyle activeStyle;
        public GUIStyle scrollViewStyle;

        public Texture2D btnActiveTex;
        public Texture2D btnActiveHoverTex;

        public Texture2D curStatsBG;
        public Rect curStatsBGRect;

        /// <summary>
        /// Leaderboard rows split on '~'; each row is comma-separated, with the name first, XP
        /// second and country code third.
        /// </summary>
        private string[] leaders;

        public Texture garageComingSoonImg;
        public Texture statsBG;
        public Texture2D statsBtnPlusOV;
        public Texture2D statsBtnMinusOV;
        public Texture2D statsBtnPlusNorm;
        public Texture2D statsBtnMinusNorm;
        public Texture[] statsDots;
        public Vector2 offsetAll;
        /// <summary>
        /// Top-left of the first upgrade row; each later row sits statsDotsYspace lower.
        /// </summary>
        public Vector2 statsDotsPosStart;
        public Vector2 motorBucksLabelPos;
        public Vector2 statsDotsDim;
        public float statsDotsYspace;
        /// <summary>
        /// Offset of the minus button from each row's cost label; the plus button sits just to its
        /// right.
        /// </summary>
        public Vector2 minusBtnPos;

        private CountryDetection countryDetection;
        
        public string carName = "";


        private phpLogin _phpLogin;
        
        /// <summary>
        /// Runs in every scene that holds a MainMenu; the shared setup comes first, and only the
        /// Splash scene goes on to reset the room defaults at the end.
        /// </summary>
        private void Awake()
        {
            s = this;
            g = Game.s;

            menuMode = "Lobby";

            _phpLogin = GetComponent<phpLogin>();

            carColorChoices = _carColorChoices;

            Cursor.lockState = CursorLockMode.None;
            Game.setCursor(true);

			if(Screen.width == 800) {
				// android small screen
				lobbyWidth = 714;
				lobbyHeight = 355;
			}

            // Stays null when the scene has no CountryDetection; updateLeadersPanel then shows
            // entries without flags.
            countryDetection =  FindObjectOfType(typeof (CountryDetection)) as CountryDetection;

            if (SceneManager.GetActiveScene().name != "Splash")
            {
                return;

            }

            pIsHost = false;
            // Integer Random.Range excludes its maximum, so the default name runs from Room 1000
            // to Room 9998.
            chosenRoomName = "Room " + UnityEngine.Random.Range(1000, 9999).ToString();
            pLevelReq = 0;
            if (newRoomBtn != null) newRoomBtn.SetActive(false);
           
            
        }

        public void updateXPstats()
        {
            phpLogin.updateXPstats();
        }

        // Use this for initialization
        void Start()
        {
            // Outside Splash nothing is polled, so the once-per-second updateGUI refresh runs only
            // on the splash screen.
            if (SceneManager.GetActiveScene().name != "Splash") return;

            splashUI = SplashUI.s;

            // Until a room is created or joined, the map is the first configured one.
            Game.chosenMapName = GameData.s.settings.mapNames[0];
            // Calls updateGUI now and then every second, looked up by name; renaming the method
            // would silently stop the refresh.
            InvokeRepeating("updateGUI", 0, 1);
            
        }

        void Update()
        {
            // In the editor, holding Shift turns the create button into a private-room one;
            // rebuilding on press and on release shows the change at once instead of at the next
            // poll.
            if (g.isInLobby)
            {
                bool isHoldingShiftDown = (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));
                if (!holdingShiftDown && isHoldingShiftDown)
                {
                    // pressed down
                    holdingShiftDown = true;
                    updateRoomListing();
                }
                else if (!isHoldingShiftDown && holdingShiftDown)
                {
                    // pressed up
                    holdingShiftDown = false;
                    updateRoomListing();
                }
            }

        }

        bool playerHasUpgradedBefore = false;
        /// <summary>
        /// Shift state seen on the previous frame, so only a change triggers a rebuild.
        /// </summary>
        bool holdingShiftDown;
        /// <summary>
        /// Counts logged-in updateGUI passes; the create-room button appears only after more than
        /// three.
        /// </summary>
        int cGUIupdate = 0;

        public void updateGUI()
        {

            // Single-player and logged-out sessions skip every panel update below.
            if (Game.isSinglePlayer) return;
            // only do the below if logged in already
            if (!phpLogin.logged) return;

            cGUIupdate++;

            // show back button if connected
            if (g.isInLobby)
            {
                splashUI.bBack.gameObject.SetActive(PhotonNetwork.connected);
            }

            // hide or show hidden stuff

            if (g.isInLobby && (menuMode == "Lobby" || menuMode == "Find"))
            {
                if (!splashUI.panel_RoomListing.activeInHierarchy)
                {
                    splashUI.panel_RoomListing.SetActive(true);
                }

                // Rebuilt on every poll while the room list is visible, so rooms that appear or
                // vanish show up within a second.
                updateRoomListing();
            }
            else
            {
                if (splashUI.panel_RoomListing.activeInHierarchy)
                {
                    splashUI.panel_RoomListing.SetActive(false);
                }
            }

            if (g.isInLobby && menuMode == "Leaders")
            {
                if (!splashUI.panel_leaders.activeInHierarchy)
                {
                    splashUI.panel_leaders.SetActive(true);
                }
            }
            else
            {
                if (splashUI.panel_leaders.activeInHierarchy)
                    splashUI.panel_leaders.SetActive(false);
            }

            if (g.isInLobby && menuMode == "News")
            {
                if (!splashUI.panel_news.activeInHierarchy)
                {
                    splashUI.panel_news.SetActive(true);
                }
            }
            else
            {
                if (splashUI.panel_news.activeInHierarchy)
                    splashUI.panel_news.SetActive(false);
            }
            
            // Word forms follow each count, e.g. 1 player and 3 rooms gives "1 Player" and "3
            // Rooms"; the player total also includes rooms the listing hides.
            if (g.isInLobby)
            {
                // PLAYERS/ROOMS ONLINE
                if (showTotalPlayers > 0)
                {
                    string strPlayers = "Players", strRooms = "Rooms";
                    if (showTotalPlayers == 1) strPlayers = "Player";
                    if (showTotalRooms == 1) strRooms = "Room";
                    splashUI.playersRoomsTxt.text = showTotalPlayers.ToString() + " " + strPlayers + "\n" + showTotalRooms.ToString() + " " + strRooms;
                }
                else
                {
                    // With no players counted, the room count is hidden as well.
                    splashUI.playersRoomsTxt.text = "";
                }
            }
        }

        /// <summary>
        /// Rebuilds the leaderboard from leaders: it destroys the old entries, then adds one entry
        /// per usable row, with ranks taken from the row's position in the list.
        /// </summary>
        void updateLeadersPanel() {
            mgExtensions.DestroyChildren( splashUI.leaderBtnsParentTF );

            if( leaders == null || leaders.Length == 0 ) return;

            int curRank = 0;

            foreach( string l in leaders ) {
                // The rank goes up before the field check, so a short row still uses a rank; at
                // most 199 rows are shown.
                if (++curRank > 199) break; // cap the number of leaders shown

                // Rows need a name, XP and country; rows with fewer fields get no entry.
                if (l.Split(","[0]).Length > 2)
                {
                    string countryCodeCJ = l.Split(","[0])[2];

                    string username = l.Split(","[0])[0];

                    Sprite flagImg = null;
                    if (countryDetection != null)
                    {

                        flagImg = countryDetection.LoadFlagSprite(countryCodeCJ);

                        if (flagImg == null)
                        {
                            // load no flag image if we couldnt find one
                            flagImg = countryDetection.LoadFlagSprite("XX");
                        }
                    }
                    GameObject leaderEntry = Instantiate(splashUI.leaderBtnPrefab);

                    // FLAG
                    if (flagImg != null)
                    {
                        leaderEntry.transform.Find("Image_Flag").GetComponent<Image>().sprite = flagImg;
                    }

                    // RANK
                    leaderEntry.transform.Find("Text_Rank").GetComponent<Text>().text = curRank.ToString();

                    // USERNAME
                    leaderEntry.transform.Find("Text_Name").GetComponent<Text>().text = username;

                    // XP
                    int xp = Mathf.FloorToInt(Game.xpCoef * int.Parse(l.Split(","[0])[1]));
                    // The shown XP is the raw second field scaled by Game.xpCoef and floored,
                    // while the level below is computed from the unscaled value; int.Parse throws
                    // on a non-numeric field.
                    leaderEntry.transform.Find("Text_XP").GetComponent<Text>().text = xp.commas();

                    // LEVEL
                    leaderEntry.transform.Find("Text_Level").GetComponent<Text>().text = Game.calcLevel(int.Parse(l.Split(","[0])[1])).ToString();

                    // Passing false keeps the prefab's local layout instead of its world position.
                    leaderEntry.transform.SetParent(splashUI.leaderBtnsParentTF,false);

                }
            }

        }

        /// <summary>
        /// Children of the room-button parent not yet matched in the current pass; cleanRoomBtns
        /// destroys whatever remains.
        /// </summary>
        List<GameObject> roomBtnsNotAccountedFor;
        int showTotalRooms = 0, showTotalPlayers = 0;

        void updateRoomListing()
        {
            // REMOVE ROOMBTNS THAT DISCONNECTED

            int showRoomCount = 0;
            int showRoomCountAvailableOnly = 0;
            showTotalPlayers = 0;

            // Each existing button starts out unaccounted; getRoomBtn removes the ones it returns.
            roomBtnsNotAccountedFor = mgExtensions.GetAllChildren(splashUI.roomBtnsParentTF.gameObject);

            foreach (RoomInfo room in PhotonNetwork.GetRoomList())
            {
                string mapNameForServer;
                int levelToShow;

                // Players are added before any filter, so hidden rooms still count toward the
                // online total.
                showTotalPlayers += room.PlayerCount;


                // A local copy per iteration, so each button's listener captures its own room's
                // name.
                string roomName = room.Name;

                // if the race is in progress do not show
                if (room.CustomProperties["countdownToRace"] != null && ((int)(double)room.CustomProperties["countdownToRace"] < 11))
                {
                    // countdownToRace is stored as a double and truncated: 10.7 becomes 10 and
                    // hides the room, while 11.2 becomes 11 and keeps it; hidden rooms are left
                    // out of the room total.
                    continue;
                }

                // dont allow users with a newer version to join
                int curNetVersion = 0;
                // A room without netVersion is treated as matching this build; only rooms with a
                // higher netVersion are hidden.
                if (room.CustomProperties["netVersion"] != null)
                {
                    curNetVersion = (int)room.CustomProperties["netVersion"];
                }
                else
                {
                    curNetVersion = Game.netVersion;
                }

                if (curNetVersion > Game.netVersion)
                {
                    continue;
                }

                // only show rooms with a level mode not 0
                if ((GameState)room.CustomProperties["curGameState"] == GameState.unavailable)
                {
                    // Rooms whose curGameState is unavailable are dropped before they are counted.
                    continue;
                }

                levelToShow = (int)room.CustomProperties["levelReq"];
                // A room with levelReq -1, or above the player's level (e.g. 5 when curLevel is
                // 3), counts toward the total but gets no button.
                if (levelToShow == -1 || levelToShow > phpLogin.curLevel)
                {
                    showRoomCount++;
                    continue;
                }

                showRoomCount++;
                // This count is stored only in prevAvailableRoomCount.
                showRoomCountAvailableOnly++;

                mapNameForServer = (string)room.CustomProperties["levelName"];

                // Find mode gives each player nickname its own button so players can be found by
                // name; other modes give one button per room.
                if (menuMode == "Find")
                {
                    // load all players one by one
                    string pNicknames = room.CustomProperties["roomNicknames"] as string;
                    // roomNicknames is a comma-separated string; empty pieces from stray commas
                    // are skipped.
                    if (pNicknames != null)
                    {
                        foreach (string nickname in pNicknames.Split(",".ToCharArray()))
                        {
                            if (nickname == "") continue;
                            // The match uses the room name plus the nickname in Text_Players, so
                            // the same player's button is reused on each pass.
                            Button btn = getRoomBtn(room.Name, mapNameForServer, "CTF", nickname).GetComponent<Button>();
                            // Reused buttons would otherwise gain one more join listener on every
                            // pass.
                            btn.onClick.RemoveAllListeners();

                            Text modeBox = btn.transform.Find("Text_Mode").GetComponent<Text>();
                            // The full threshold here is MaxPlayers minus 1, against minus 2 in
                            // room mode; with MaxPlayers 10 a button is disabled at 9 players in
                            // Find and at 8 in Lobby.
                            if (room.PlayerCount >= (room.MaxPlayers - 1))
                            {
                                modeBox.text = "[FULL]";
                                btn.interactable = false;
                            }
                            else
                            {
                                btn.interactable = true;
                                btn.onClick.AddListener(() => joinRoom(roomName, mapNameForServer));
                            }


                        }
                    }


                }
                else
                {
                    Button btn = getRoomBtn(room.Name, mapNameForServer, "CTF").GetComponent<Button>();
                    btn.onClick.RemoveAllListeners();
                    Text playersText = btn.transform.Find("Text_Players").GetComponent<Text>();
                    // Shown capacity is MaxPlayers minus 2, e.g. 3 players in a 10-slot room read
                    // "3 / 8" and 8 players disable the button.
                    if (room.PlayerCount >= (room.MaxPlayers - 2))
                    {
                        playersText.text = "[FULL]";
                        btn.interactable = false;
                    }
                    else
                    {
                        playersText.text = room.PlayerCount.ToString() + " / " + (room.MaxPlayers - 2).ToString();
                        btn.interactable = true;
                        btn.onClick.AddListener(() => joinRoom(roomName, mapNameForServer));

                    }

                }


            }

            prevRoomCount = showRoomCount;
            prevAvailableRoomCount = showRoomCountAvailableOnly;

            showTotalRooms = showRoomCount;

            // The create button appears only in Lobby mode and only after more than three polls;
            // because it comes from getRoomBtn it is accounted for and survives cleanup.
            if (menuMode == "Lobby" && cGUIupdate > 3)
            {
                // and, show add room
                GameObject newRoomBtn;
                // Private rooms are offered only in the editor while Shift is held; the static
                // flag follows whichever label was built on the latest pass.
                if (Application.isEditor && holdingShiftDown)
                {
                    chosenRoomIsPrivate = true;
                    // The two labels differ, so on a switch the other label's button is unmatched
                    // and destroyed by cleanRoomBtns.
                    newRoomBtn = getRoomBtn("[ CREATE PRIVATE ]", "", "");
                }
                else
                {
                    chosenRoomIsPrivate = false;
                    newRoomBtn = getRoomBtn("[ CREATE NEW ]", "", "");
                }

                // Keeps the create button below every room button.
                newRoomBtn.transform.SetAsLastSibling();
                // Clears the player text that the new button takes from the prefab.
                newRoomBtn.transform.Find("Text_Players").GetComponent<Text>().text = "";
                newRoomBtn.GetComponent<Button>().onClick.RemoveAllListeners();
                newRoomBtn.GetComponent<Button>().onClick.AddListener(() => setTab("CreateRoom"));


            }

            cleanRoomBtns();
        }




        /// <summary>
        /// Filled with a random name by the first createRoom call that finds it empty, then reused
        /// on later calls.
        /// </summary>
        string newRoomName = "";

        /// <summary>
        /// Takes an index into the configured map names, hides the create panel, stores the room,
        /// map and host role in statics, and goes to the garage first when the game has one.
        /// </summary>
        public void createRoom(int mapIndex)
        {
            // CREATE ROOM
            SplashUI.s.panel_createRoom.SetActive(false);


            string strMap = GameData.s.settings.mapNames[mapIndex];

            if (newRoomName.Length == 0)
            {
                // fake new room, created a default
                newRoomName = "Room " + UnityEngine.Random.Range(1000, 9999).ToString();
            }

            chosenRoomName = newRoomName;
            Game.chosenMapName = strMap;
            chosenMapName = strMap;
            pIsHost = true;

                     

            // With a garage, loadLevel stores "Garage" in chosenMapName, while Game.chosenMapName
            // keeps the map to play.
            if(g.hasGarage) {
                loadLevel("Garage");
            }
            else {
                loadLevel(chosenMapName);
            }
        }

        void lu() // called from UI
        {
            setTab("CreateRoom");
        }

      

        /// <summary>
        /// Destroys the buttons no current room claimed; it must run after a full listing pass,
        /// because the list is rebuilt at the start of each pass.
        /// </summary>
        void cleanRoomBtns()
        {
            foreach (GameObject btn in roomBtnsNotAccountedFor)
            {
                Destroy(btn);
            }
        }

        /// <summary>
        /// A button not in the list passes through unchanged, so newly created buttons can use the
        /// same path.
        /// </summary>
        GameObject accountRoomBtn(GameObject roomBtnObj)
        {
            if (roomBtnsNotAccountedFor.Contains(roomBtnObj))
            {
                roomBtnsNotAccountedFor.Remove(roomBtnObj);
            }

            return roomBtnObj;
        }

        /// <summary>
        /// Matches by Text_Room: with no playerName the first room match wins, and with one the
        /// Text_Players text must match too. A new button takes its texts from the arguments, but
        /// Text_Players keeps the prefab text when playerName is empty.
        /// </summary>
        GameObject getRoomBtn(string roomName, string levelName, string mode, string playerName = "")
        {
            GameObject btnObj; 

            // CHECK FOR BTN THAT ALREADY EXISTS?
            foreach (Transform btn in splashUI.roomBtnsParentTF) {
                if (btn.Find("Text_Room").GetComponent<Text>().text == roomName) {
                    if (playerName.Length == 0) {
                        return accountRoomBtn(btn.gameObject);
                    }
                    if (btn.Find("Text_Players").GetComponent<Text>().text == playerName) {
                        return accountRoomBtn(btn.gameObject);
                    }
                }
            }

            // NEW BTN
            btnObj = Instantiate(splashUI.roomBtnPrefab);

            btnObj.transform.Find("Text_Room").GetComponent<Text>().text = roomName;

            if (playerName.Length > 0)
            {
                btnObj.transform.Find("Text_Players").GetComponent<Text>().text = playerName;
            }
            
            btnObj.transform.Find("Text_Map").GetComponent<Text>().text = levelName;
            btnObj.transform.Find("Text_Mode").GetComponent<Text>().text = mode;
            btnObj.transform.SetParent(splashUI.roomBtnsParentTF, false);

            // Adds the pointer handler only when the prefab lacks it, so a button never gets two.
            if (btnObj.gameObject.GetComponent<PointerEventsController>() == null)
            {
                btnObj.gameObject.AddComponent<PointerEventsController>();
            }

            return accountRoomBtn(btnObj);
        }

        /// <summary>
        /// Marks this client as a joiner rather than the host; MainMenu.chosenMapName is left for
        /// loadLevel to set.
        /// </summary>
        void joinRoom(string _roomName, string _chosenMapName)
        {
            pIsHost = false;
            chosenRoomName = _roomName;
            Game.chosenMapName = _chosenMapName;

            if (g.hasGarage) {
                loadLevel("Garage");
            }
            else {
                // join room directly and skip garage
                loadChosenMap();
            }
        }


        /// <summary>
        /// Hides both the room-listing and create panels, then reopens only the one the tab needs,
        /// so an unknown tab name leaves both hidden. The panels are refreshed straight away rather
        /// than at the next poll.
        /// </summary>
        public void setTab(string newTab)
        {
            curTab = newTab;
            menuMode = newTab;

            // A tab can be chosen before Start has cached SplashUI.
            if (!splashUI)
            {
                splashUI = SplashUI.s;
            }

            splashUI.panel_RoomListing.SetActive(false);
            splashUI.panel_createRoom.SetActive(false);

            switch (newTab)
            {
                case "CreateRoom":
                    splashUI.panel_createRoom.SetActive(true);
                    break;
                case "Lobby":
                    splashUI.panel_RoomListing.SetActive(true);
                    // Lobby and Find buttons have different shapes (one per room against one per
                    // player), so switching between them starts from an empty list.
                    mgExtensions.DestroyChildren(splashUI.roomBtnsParentTF);
                    break;
                case "Garage":
                    // The garage and profile scenes are entered from the splash screen, so the map
                    // is recorded as "Splash".
                    Game.chosenMapName = "Splash";
                    chosenMapName = Game.chosenMapName;
                    loadLevel("Garage");
                    break;
                case "Profile":
                    Game.chosenMapName = "Splash";
                    chosenMapName = Game.chosenMapName;
                    if (PlayerPrefs.GetString(MTAvatar.prefName).Length == 0)
                    {
                        // NEW AVATAR
                        PlayerPrefs.SetString(MTAvatar.prefName, mgNetPlayer.getRndAvatarConfig());
                    }
                    loadLevel("Profile");
                    break;
                case "Find":
                    mgExtensions.DestroyChildren(splashUI.roomBtnsParentTF);
                    break;
                case "Leaders":
                    // Leader and news data load in coroutines; the panels themselves are shown by
                    // updateGUI.
                    StartCoroutine(ShowLeaders());
                    break;
                case "News":
                    StartCoroutine(ShowNews());
                    break;
            }

            splashUI.updateUI();
            updateGUI();

        }

        int prevRoomCount = 999;
        int prevAvailableRoomCount = 999;

        /// <summary>
        /// Unity calls this for each GUI event, often several times a frame. It either draws the
        /// garage upgrade screen and returns, or, in multiplayer, shows the connection state before
        /// drawing the lobby area with one blank spacer label.
        /// </summary>
        void OnGUI()
        {
            GUI.skin = customSkin;
            
			// Nothing is drawn in the lobby until login completes.
			if(g.isInLobby && !phpLogin.logged) {
				return;
            }

            int width = 110;
			GUI.skin.textArea.alignment = TextAnchor.UpperLeft;
			GUI.skin.verticalScrollbar.fixedWidth = 15;
			GUI.skin.label.fixedHeight = 0;
            
            // CREATE GUIstyle FROM ONE GIVEN
            activeStyle = new GUIStyle(GUI.skin.button);
            activeStyle.normal.background = btnActiveTex;
            activeStyle.hover.background = btnActiveHoverTex;

            Rect newRect;


            // The garage screen appears only with upgrades enabled, no scene load pending and the
            // player in the garage; a locked car choice draws nothing, and the method returns in
            // both cases.
            if (Game.upgradesEnabled && !loadingLevel && g.isInGarage)
            {
                if (!Game.curChoiceLocked)
                {
                    // SHOW STATS

                    // CUSTOM LABEL STYLE
                    GUIStyle bigBucksStyle = GUI.skin.GetStyle("bigBucks");
                    GUIStyle smallBucksStyle = GUI.skin.GetStyle("smallBucks");

                    // STATS BTNS
                  
                    GUIStyle minusBtnStyle = new GUIStyle();
                    minusBtnStyle.normal.background = statsBtnMinusNorm;
                    minusBtnStyle.onActive.background = null;
                    minusBtnStyle.onFocused.background = null;
                    minusBtnStyle.hover.background = statsBtnMinusOV;

                    GUIStyle plusBtnStyle = new GUIStyle();
                    plusBtnStyle.normal.background = statsBtnPlusNorm;
                    plusBtnStyle.onActive.background = null;
                    plusBtnStyle.onFocused.background = null;
                    plusBtnStyle.hover.background = statsBtnPlusOV;


                    GUI.Label(new Rect(0, 0, 1060, 600), statsBG);
                   
                    // MOTOR BUCKS LABEL
                    GUI.Label(new Rect(motorBucksLabelPos.x+20, motorBucksLabelPos.y-35, 300, 100), carName);
                    GUI.Label(new Rect(motorBucksLabelPos.x, motorBucksLabelPos.y, 300, 100), "$" + phpLogin.curMotorBucks.ToString(), bigBucksStyle);

                    int curUpgradeNum=0;
                    Texture activeIcon;

                    // Reads every level first, so the drawing loop works from one snapshot even if
                    // a button changes a level partway through.
                    int[] upgrades = new int[Game.totalUpgrades];
                    string upgradeTypeStr;
                    for (int i = 1; i <= Game.totalUpgrades; i++)
                    {
                        // UPGRADE DOTS
                        upgradeTypeStr = phpLogin.formLogin + "." + Game.chosenCarNum.ToString() + "." + i.ToString();
                        upgrades[i - 1] = PlayerPrefs.GetInt(upgradeTypeStr);
                        if (upgrades[i - 1] > 0) playerHasUpgradedBefore = true;
                    }

                    for (int i = 1; i <= Game.totalUpgrades; i++)
                    {

                        // UPGRADE DOTS
                        upgradeTypeStr = phpLogin.formLogin + "." + Game.chosenCarNum.ToString() + "." + i.ToString();
                        int curUpgrade = upgrades[i - 1];
                       
                        curUpgradeNum = curUpgrade;
                        // The level indexes statsDots directly, so the array needs one texture for
                        // each level from 0 to Game.maxUpgradeLevelPerStat.
                        activeIcon = statsDots[curUpgradeNum];
                        // Row i sits (i - 1) spacings below the start, e.g. row 3 is two spacings
                        // down.
                        newRect = new Rect(statsDotsPosStart.x, statsDotsPosStart.y + ((i - 1) * statsDotsYspace), statsDotsDim.x, statsDotsDim.y);
                        GUI.Label(newRect, activeIcon);

                        // UPGRADE COST LABEL 
                        newRect.y -= 10;
                        newRect.x += statsDotsDim.x - 10;
                        // Buying costs costForUpgrade(level) and selling refunds
                        // costForUpgrade(level - 1), the price paid to reach the current level; at
                        // level 2 a buy costs costForUpgrade(2) and a sale returns
                        // costForUpgrade(1).
                        int upgradeCost = Game.costForUpgrade(curUpgradeNum);
                        int refundAmount = 0;
                        if (curUpgradeNum > 0) refundAmount = Game.costForUpgrade(curUpgradeNum - 1);
                        string upgradeCostStr = "$" + upgradeCost.ToString();
                        // maxed?
                        if (curUpgradeNum >= Game.maxUpgradeLevelPerStat) upgradeCostStr = "Maxed";
                        GUI.Label(newRect, upgradeCostStr, smallBucksStyle);


                        // UPGRADE MINUS
                        Rect minusRole = new Rect(newRect.x + minusBtnPos.x, newRect.y + minusBtnPos.y, statsBtnMinusOV.width, statsBtnMinusOV.height);
                        // GUI.Button both draws and reports a click, so the short-circuit leaves
                        // the minus button undrawn at level 0.
                        if (curUpgrade > 0 && GUI.Button(minusRole, "", minusBtnStyle))
                        {
                            PlayerPrefs.SetInt(upgradeTypeStr, curUpgrade - 1);
                            phpLogin.curMotorBucks += refundAmount;
                        }
                        // UPGRADE PLUS
                        Rect plusRole = new Rect(minusRole.x + minusRole.width, minusRole.y, statsBtnPlusOV.width, statsBtnPlusOV.height);
                        // The plus button is not drawn when it is unaffordable or the stat is
                        // maxed.
                        if (phpLogin.curMotorBucks >= upgradeCost && curUpgradeNum < Game.maxUpgradeLevelPerStat)
                        {
                            if (GUI.Button(plusRole, "", plusBtnStyle)) {
                                PlayerPrefs.SetInt(upgradeTypeStr, curUpgrade + 1);
                                phpLogin.curMotorBucks -= upgradeCost;
                            }
                        }

                       
                    }
                }
                // Returning here keeps the network and lobby GUI off the garage screen.
                return;
            }
            else
            {

                //NETWORK
                if (!Game.isSinglePlayer)
                {
                    if (!PhotonNetwork.connected)
                    {
                        GUI.Label(new Rect((Screen.width / 2) - 100, (Screen.height / 2), 300, 40), "... Connecting To Network ...");
                    }

                    // While waitForConnect runs, the connecting label above is all that is drawn.
                    if (attemptingToConnect)
                        return;

                    // ShowConnectingGUI starts waitForConnect, so this branch pauses for two
                    // seconds between attempts.
                    if (!PhotonNetwork.connected)
                    {
                        ShowConnectingGUI();
                        return;
                    }

                    // Once this client is in a room, no lobby GUI is drawn.
                    if (PhotonNetwork.room != null) return;
                }


                if (loadingLevel)
                    return;

                //LOBBY MENU

                if (!g.isInLobby) return;


                // lobbyX is a fraction of screen width; the area is centred vertically and moved
                // 50 pixels down, e.g. a height of 380 on a 1080 screen gives y = 540 - 190 + 50 =
                // 400.
                newRect = new Rect((lobbyX * Screen.width), Screen.height / 2 - lobbyHeight / 2 + 50, lobbyWidth, lobbyHeight);
           
 
                // Each Begin call must be matched by its End call in the same event, or Unity
                // reports a layout error.
                GUILayout.BeginArea(newRect);
                GUILayout.Space(5);
                GUILayout.BeginHorizontal();
                GUILayout.Label("", GUILayout.Width(width));

                GUILayout.EndHorizontal();


                GUILayout.EndArea();
            }


        }

        /// <summary>
        /// Picks the first room with space and a countdownToRace other than 0, and makes this
        /// client host when the list is empty or no room fits; levelReq is fixed at 0, so the level
        /// test passes whenever curLevel is at least 0.
        /// </summary>
        private void getRaceRoom()
        {
            /// GET RACE ROOM
            RoomInfo closestRoom = null;
            if (PhotonNetwork.GetRoomList().Length == 0)
            {
                print("..no races available..");
                pIsHost = true; // host any created room

            }
            else
            {

                foreach (RoomInfo room in PhotonNetwork.GetRoomList())
                {
                    int levelReq;
                    levelReq = 0; // cant find levels so just join lobby for now
                    if (room.PlayerCount < room.MaxPlayers && levelReq != -1 && levelReq <= phpLogin.curLevel && (double)room.CustomProperties["countdownToRace"] != 0)
                    {   // if a room is not empty, not full
                        closestRoom = room;
                        // The map comes from the room, so joining loads the same level the room
                        // uses.
                        Game.chosenMapName = closestRoom.CustomProperties["levelName"] as string;
                        break;
                    }
                }

                if (closestRoom != null)
                {
                    // found
                    pIsHost = false; // client

                    chosenRoomName = closestRoom.Name;
                }
                else
                {
                    // not found
                    pIsHost = true; // host
                }
            }
        }

        void ShowConnectingGUI()
        {
            GUILayout.BeginArea(new Rect((Screen.width - 400) / 2, (Screen.height - 300) / 2, 400, 300));
            GUILayout.Label("Connecting to server...");
            // Runs on every OnGUI call that reaches here; waitForConnect sets attemptingToConnect
            // before its first yield, so later calls return earlier in OnGUI.
            StartCoroutine(waitForConnect());


            GUILayout.EndArea();
        }


        public void loadChosenMap()
        {
            // An empty map name falls back to the first configured map.
            if (Game.chosenMapName.Length == 0)
            {
                // default map
                Game.chosenMapName = GameData.s.settings.mapNames[0];
            }
            Debug.Log("loadChosenMap: Game.chosenMapName=" + Game.chosenMapName);
            loadLevel(Game.chosenMapName);
        }

        public void loadLevel(string mapName)
        {
            // Once a load has started, further calls on this instance are ignored.
            if( loadingLevel ) return;

            // Records the scene actually loaded, e.g. "Garage" rather than the map to play.
            chosenMapName = mapName;

            loadingLevel = true;

            // SplashUI may be absent outside the splash scene, so each part is checked first.
            if (SplashUI.s)
            {
                if (SplashUI.s.panel_RoomListing)
                {
                    SplashUI.s.panel_RoomListing.SetActive(false);
                }
                SplashUI.s.loadingObj.SetActive(true);
            }
            // LoadScene finishes on a later frame, which is why the loading indicator is shown
            // first.
            SceneManager.LoadScene(mapName);
        }

        /// <summary>
        /// Stops a second leaderboard request from starting while one is pending.
        /// </summary>
        bool wwwBusy_ShowLeaders;

        /// <summary>
        /// Polls the request every 0.2 seconds instead of yielding on it; on success the
        /// '~'-separated body becomes leaders and the panel is rebuilt, and on error the previous
        /// leaders stay.
        /// </summary>
        IEnumerator ShowLeaders() {
            if (wwwBusy_ShowLeaders) yield break;
            wwwBusy_ShowLeaders = true;

            WWW www = new WWW(phpLogin.URL_getLeaders);
            
            while (!www.isFinished()) {
                yield return new WaitForSeconds(.2f);
            }

            if (www.hasError()) {
                print("www error: " + www.error + ":" + mgExtensions.text(www));
            }
            else {
                string wwwtext = mgExtensions.text(www);

                leaders = wwwtext.Split("~"[0]);
                updateLeadersPanel();
            }
            // Disposed on both paths once the body has been read.
            www.Dispose();

            wwwBusy_ShowLeaders = false;
        }

        /// <summary>
        /// Posts the login hash with callback "getNews" to callback.php and shows the reply, or an
        /// error notice, in the news text; each News tab click starts its own request, and the last
        /// reply to arrive sets the text.
        /// </summary>
        IEnumerator ShowNews() {
            splashUI.newsText.text = "\n...Connecting...";
            WWWForm form = new WWWForm();
            form.AddField("hash", phpLogin.hash);
            form.AddField("callback", "getNews");


            UnityWebRequest www = UnityWebRequest.Post(phpLogin.phpPath + "callback.php", form);
            // Chunked transfer and "Expect: 100-continue" are turned off, so the form is sent as
            // one plain POST body.
            www.chunkedTransfer = false;
            www.useHttpContinue = false;
            yield return www.SendWebRequest();

            if (www.hasError()) {
                splashUI.newsText.text = www.error + "\n(Sorry)" + "\n Cannot connect at this time.\nPlease try again later.";
                www.Dispose();
            }
            else {
                string wwwtext = mgExtensions.text(www);

                splashUI.newsText.text = wwwtext;
                
                www.Dispose();
            }
            
        }




        /// <summary>
        /// Holds attemptingToConnect true for two seconds, which spaces out the connecting GUI's
        /// restarts.
        /// </summary>
        IEnumerator waitForConnect()
        {
            attemptingToConnect = true;
            yield return StartCoroutine(wait(2));   // wait 2 seconds
            attemptingToConnect = false;
        }

        /// <summary>
        /// Checks every 0.1 seconds against scaled game time, so it can end up to about 0.1 seconds
        /// after the delay.
        /// </summary>
        IEnumerator wait(float delay)
        {
            float timer = Time.time + delay;
            while (Time.time < timer)
                yield return new WaitForSeconds(0.1f);
        }
    }
}
