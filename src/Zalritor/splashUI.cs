/*
 * Runs the splash and lobby menu. Start wires the buttons, fills the resolution dropdown from
 * Game's list, adds PointerEventsController to every child button, and then either resets to the
 * logged-out layout or shows the lobby. Tab presses go through setTab, which restyles the tab
 * buttons and text, passes the tab name to MainMenu.s and asks it to refresh. updateUI copies
 * phpLogin's static player state into the labels and the XP slider. Update and slowUpdate poll the
 * login and fullscreen state to re-show the tabs panel and the fullscreen button.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Zalritor
{
    /*
        Root for Splash Screen menus. GUI for login and lobbies
    */
    public class SplashUI : MonoBehaviour
    {
        /// <summary>
        /// Taken from Game.s in Start, so Game's instance must exist by then.
        /// </summary>
        Game g;   // Game reference
        /// <summary>
        /// Set in Awake, before any Start runs, so other scripts can reach this instance during
        /// their Start.
        /// </summary>
        public static SplashUI s;
        //============== References to UI and UI elements ==============================
        public GameObject canvasSingleplayer;
        /// <summary>
        /// Shown only while logged in; init and the logged-out branch of showLobby hide them.
        /// </summary>
        public GameObject panel_PlayerInfo, panel_Tabs, countryFlagDisplay;
        public GameObject panel_login;      // panel for form and registration
        public GameObject[] idnetActiveOnStartObjs;
        public GameObject bQuadaRiaLogo;
        public GameObject inputField_NewNickname;
        public Button bEditNickname;
        /// <summary>
        /// Holds progress within the current level as a 0 to 1 fraction, computed in updateUI.
        /// </summary>
        public Slider slider_XP;   // Slider that indicate level progress

        // Content panels (active tab)
        public GameObject panel_RoomListing, panel_leaders, panel_news, panel_createRoom;
        public GameObject roomBtnPrefab, leaderBtnPrefab;
        public Transform roomBtnsParentTF, leaderBtnsParentTF;

        // Tabs / Menu
        public Sprite btnActiveSprite, btnOffSprite;
        public Button bLobby, bFind, bLeaders, bNews, bSingleplayer, bMultiplayer, bFullscreen, bBack, bQuit, bRegisterIDNET, bLoginIDNET, bPlayAsGuest;

        // Instructions
        public GameObject imgInstructions;

        // Some feedback
        public GameObject loadingObj      ;
        public Text tProg;

        // Player HUD info
        public Text tNickname;
        public Text tLevel, tXP, tNeed, tRank;

        // Player lobby Text
        public Text tLobbyNicknames;
        /// <summary>
        /// Its starting color is saved as the color for unselected tab labels.
        /// </summary>
        public Text tabTextColor;
        public Text newNicknameField;

        // version Number
        public Text tVersion;

        // playersRooms Text
        public Text playersRoomsTxt;

        // News Text
        public Text newsText;
        Color origTxtColor;

        // Debug info string
        public Text dbText;

        // Screen resolution choice
        public Dropdown ResolutionD;

        /// <summary>
        /// A 1920 by 1080 resolution becomes "1920x1080" for the dropdown entry.
        /// </summary>
        string ResToString(Resolution res)
        {
            return res.width.ToString() + "x" + res.height.ToString();
        }

        void Awake()
        {
            s = this;
        }

        // Use this for initialization
        void Start()
        {
            g = Game.s;
            origTxtColor = tabTextColor.color;

            // The version label is set once at start.
            tVersion.text = "v" + Game.displayVersion;

            // Back ends the session through phpLogin.
            bBack.onClick.AddListener(delegate () { phpLogin.logout(); });
            bQuit.onClick.AddListener(delegate () { Application.Quit(); });
            bLobby.onClick.AddListener(delegate () { setTab("Lobby"); });
            bFind.onClick.AddListener(delegate () { setTab("Find"); });
            bLeaders.onClick.AddListener(delegate () { setTab("Leaders"); });
            // bNews and bMultiplayer may be left unassigned; bSingleplayer is wired only when
            // bMultiplayer is set, so both must be assigned together.
            if (bNews)
                bNews.onClick.AddListener(delegate () { setTab("News"); });
            if (bMultiplayer)
            {
                bMultiplayer.onClick.AddListener(delegate () { setTab("Singleplayer"); });
                bSingleplayer.onClick.AddListener(delegate () { setTab("Multiplayer"); });
            }

            // Applies the preferred resolution in fullscreen and hides the button; slowUpdate
            // shows it again if the screen is still not fullscreen.
            bFullscreen.onClick.AddListener(delegate () { g.applyPlayerPreferredScreenResolutionToFullScreen(); bFullscreen.gameObject.SetActive(false); }); // also for slowUpdate's showing it later
            // Hidden at start when the feature is off or the game is already fullscreen.
            if (!Game.fullscreenBtnEnabled || Screen.fullScreen) // Don't show if cant (PLATFORM_Standalone)
                bFullscreen.gameObject.SetActive(false);

            // Each entry is appended and selected in turn, so the dropdown ends on the last one;
            // the listener is added afterwards, so this filling does not write a preference.
            for (int i = 0; i < g.screenResolutions.Length; i++)
            {
                ResolutionD.options.Add(new Dropdown.OptionData(ResToString(g.screenResolutions[i])));
                ResolutionD.value = i;
            }

            ResolutionD.onValueChanged.AddListener(delegate(int i){ updateResolutionPref(); });

            // The stored preference is the index plus one, with 0 meaning unset: a stored 3
            // selects index 2. If that changes the value, the listener saves it again and applies
            // it when fullscreen.
            if (g.playerPreferredScreenResolutionIndexPlusOne > 0)
            {
                ResolutionD.value = g.playerPreferredScreenResolutionIndexPlusOne - 1;
            }
            else
                Debug.LogError("OOPS! playerPreferredScreenResolutionIndexPlusOne is ZERO!");

            // Passing true includes inactive buttons, so buttons on hidden panels get the
            // component as well.
            Button[] buttons = this.gameObject.GetComponentsInChildren<Button>(true);
            foreach (Button b in buttons)
                b.gameObject.AddComponent<PointerEventsController>();

            // Element Initialization
            inputField_NewNickname.GetComponent<InputField>().characterLimit = g.nicknameMaxChars;

            // Logged-out players get the reset layout; logged-in players go straight to the lobby
            // tab.
            if (!phpLogin.logged) init();
            else showLobby();

            // Periodically check whether the fullscreen button should be shown again
            InvokeRepeating("slowUpdate", 0, 1.0f);

            updateUI();
        }

        void updateResolutionPref()
        {
            // The clamp keeps the index within the list: with 5 resolutions a value of 7 becomes
            // 4, stored as 5.
            int currentIndex = Mathf.Clamp(ResolutionD.value, 0, g.screenResolutions.Length - 1);
            
            g.setPlayerPreferredScreenResolutionIndex(currentIndex + 1);
            // if already fullscreen, apply resolution change
            if (Screen.fullScreen)
            {
                g.applyPlayerPreferredScreenResolutionToFullScreen();
            }
        }

        /// <summary>
        /// Appends the text as a new line when the debug label is assigned, and always prints it to
        /// the console.
        /// </summary>
        public void showdbTxt(string txt)
        {
            if (dbText)
                dbText.text += "\n" + txt;
            print(txt);
        }

        void slowUpdate()
        {
            // Runs once a second; it shows the button again whenever fullscreen is allowed but not
            // active.
            if (Game.fullscreenBtnEnabled && !Screen.fullScreen) // is activation missed?
                bFullscreen.gameObject.SetActive(true);
        }

        public void userPressedEsc()
        {
            // Unlocks the cursor and lets Game restore it.
            Cursor.lockState = CursorLockMode.None;
            Game.setCursor(true);
        }

        /// <summary>
        /// Resets to the logged-out layout: all content panels hidden, player labels and the
        /// nickname field cleared, and the edit button shown.
        /// </summary>
        public void init()
        {
            // panels
            panel_PlayerInfo.SetActive(false);
            panel_Tabs.SetActive(false);
            panel_RoomListing.SetActive(false);
            panel_leaders.SetActive(false);
            panel_news.SetActive(false);
            panel_createRoom.SetActive(false);
            tNickname.text = "";
            tLevel.text = "";
            tRank.text = "";
            tXP.text = "";
            inputField_NewNickname.SetActive(false);
            bEditNickname.gameObject.SetActive(true);
            inputField_NewNickname.GetComponent<InputField>().text = "";

            // what if the user is not logged?
            if (!phpLogin.logged)
            {
                tLobbyNicknames.text = "";
                bQuit.gameObject.SetActive(true);
            }
        }

        void Update()
        {
            // Polled every frame, so the tabs appear as soon as a login completes elsewhere.
            if (phpLogin.logged && !panel_Tabs.GetActive())
                panel_Tabs.SetActive(true);
        }

        public void restoreCursor()
        {
            Game.setCursor(true);
        }

        string assignNickname = "";

        /// <summary>
        /// Runs on every edit of the nickname field and saves the result right away, not only on
        /// submit.
        /// </summary>
        public void newNicknameFieldOnChange()
        {
            // Get the new nickname the player wants to use
            assignNickname = inputField_NewNickname.GetComponent<InputField>().text;
            // Only the cleaned result is used from here on.
            assignNickname = Badwords.CleanNickname(assignNickname);

            // No choosen name?
            if (assignNickname.Length == 0)
            {
                // An empty result clears the field, puts back the current nickname in the label
                // and saves nothing.
                inputField_NewNickname.GetComponent<InputField>().text = "";
                tNickname.text = phpLogin.formNickname;
                return;
            }

            string tmpNickname = assignNickname.Trim();

            // The length is checked after trimming, but the untrimmed text is wrapped: "ab"
            // becomes "-ab-", and " a" becomes "- a-".
            if (tmpNickname.Length < 3)
            {
                tmpNickname = "-" + assignNickname + "-";   //accept small nickname with the sourounding dashes
            }

            // assign new nickname
            phpLogin.formNickname = tmpNickname;
            // Stored under the "nickname" key, so it persists across sessions.
            PlayerPrefs.SetString("nickname", tmpNickname);
            // Writes the cleaned text back into the field, replacing whatever Badwords removed.
            inputField_NewNickname.GetComponent<InputField>().text = assignNickname;
            tNickname.text = tmpNickname;
        }

        // Called when the user pressed enter on text field to change nickname
        public void submitNickname()
        {
            // Only swaps the field back for the edit button; the nickname was already saved while
            // typing.
            inputField_NewNickname.SetActive(false);
            bEditNickname.gameObject.SetActive(true);
        }

        public void showLoginPanel()
        {
            // When player is not logged
            if (panel_login) panel_login.SetActive(true);
        }

        public void hideLoginPanel()
        {
            if (panel_login) panel_login.SetActive(false);
        }

        public void showLobby()
        {
            if (phpLogin.logged)
            {
                // activate controlers
                panel_PlayerInfo.SetActive(true);
                panel_Tabs.SetActive(true);
                countryFlagDisplay.SetActive(true);
                // A nickname of one character or none gets a placeholder "Noob" name with a random
                // number from 1 to 9998, since the integer Range excludes its maximum.
                if(phpLogin.formNickname.Length <= 1)
                {
                    print("WARNING: Nickname is missing! ");
                    //just a caution....
                    phpLogin.formNickname = "Noob " + UnityEngine.Random.Range(1, 9999).ToString();
                }
            }
            else
            {
                // Logged out: every panel of the lobby and the flag display are hidden.
                panel_PlayerInfo.SetActive(false);
                panel_Tabs.SetActive(false);
                panel_RoomListing.SetActive(false);
                panel_leaders.SetActive(false);
                panel_news.SetActive(false);
                countryFlagDisplay.SetActive(false);
            }

            (UnityEngine.Object.FindObjectOfType(typeof(EventSystem)) as EventSystem).SetSelectedGameObject(bLobby.gameObject);

            // Show tab
            setTab("Lobby");
        }

        // Show a URL in main window
        public void openURL(string url)
        {
            Application.OpenURL(url);
        }

        // Called when the user presses a tab button
        void setTab(string tabName)
        {
            print("setTab:" + tabName);

            // Painel do Player
            if (btnOffSprite)
            {
                // All tab buttons are reset to the off sprite before the chosen one is marked.
                bLobby.GetComponent<Image>().sprite = btnOffSprite;
                bFind.GetComponent<Image>().sprite = btnOffSprite;
                bLeaders.GetComponent<Image>().sprite = btnOffSprite;
                if (bNews)
                    bNews.GetComponent<Image>().sprite = btnOffSprite;
            }

            // Call the Menu GUI to change content
            MainMenu.s.setTab( tabName);

            // Found the selected tab
            Button btn = bLobby;
            // btn starts as bLobby, so "Lobby", "PlayAsGuest" and any unknown name highlight the
            // Lobby button.
            switch (tabName)
            {
                case "Find":
                    btn = bFind;
                    break;
                case "Leaders":
                    btn = bLeaders;
                    break;
                case "News":
                    btn = bNews;
                    break;
                // The mode cases swap which of the two mode buttons is visible and turn the
                // singleplayer canvas on or off.
                case "Singleplayer":
                    btn = bSingleplayer;
                    bSingleplayer.gameObject.SetActive(true);
                    bMultiplayer.gameObject.SetActive(false);
                    canvasSingleplayer.SetActive(true);
                    break;
                case "Multiplayer":
                    btn = bMultiplayer;
                    bSingleplayer.gameObject.SetActive(false);
                    bMultiplayer.gameObject.SetActive(true);
                    canvasSingleplayer.SetActive(false);
                    break;

                // MainMenu.s has already been given this name above; here a guest session is
                // started and the login panel is hidden.
                case "PlayAsGuest":
                    phpLogin.s.playAsGuest();
                    panel_login.SetActive(false);
                    break;
            }

            // Selecionado
            if (btnActiveSprite)
                btn.GetComponent<Image>().sprite = btnActiveSprite;

            // Restore Colors
            foreach (Text t in panel_Tabs.transform.GetComponentsInChildren<Text>())
                t.color = origTxtColor;

            // Selected color
            btn.transform.Find("Text").GetComponent<Text>().color = new Color(1, 1, 1);

            // MainMenu refreshes after the tab visuals have changed.
            MainMenu.s.updateGUI();
        }

        // Called when the user clicks [create] on the popup to create a new room for match
        public void createRoom(int mapIndex)
        {
            // Forwards the map index to MainMenu unchanged.
            MainMenu.s.createRoom(mapIndex);
        }

        // This is the most important function of this Class. Call this function to update all UI. Change players level, xp, chars, etc..
        public void updateUI()
        {
            // Logged out: only the Quit button is shown, and the labels are left as they were.
            if (!phpLogin.logged)
            {
                bQuit.gameObject.SetActive(true);
                return;
            }
            else
                bQuit.gameObject.SetActive(false);

            panel_PlayerInfo.SetActive(true);
            panel_Tabs.SetActive(true);
            hideLoginPanel();

            // Update Level panel in the upper right
            tNickname.text = phpLogin.formNickname;

            // The "#,#" format prints 1234 as "1,234" but prints 0 as an empty string, which the
            // next line replaces with "0".
            string curLevelString = phpLogin.curLevel.ToString("#,#");
            if (phpLogin.curLevel == 0) curLevelString = "0";
            tLevel.text = "Level: " + curLevelString;
            tRank.text = "Rank: " + phpLogin.curRank.commas();

            // The shown XP is scaled by Game.xpCoef, and zero or negative values show as "0".
            int iCurXP = Mathf.FloorToInt(((float)phpLogin.xp));
            string curXPString = iCurXP <= 0 ? "0" : (Mathf.FloorToInt(iCurXP * Game.xpCoef)).commas();
            tXP.text = "XP: " + curXPString;

            // The remaining XP is the threshold minus the current XP: 500 minus 350 gives 150
            // before scaling.
            int xNeed = Mathf.FloorToInt((float)(phpLogin.xpNeeded - phpLogin.xp));
            tNeed.text = "Need: " + Mathf.FloorToInt(xNeed * Game.xpCoef).commas();

            //Slider need to work with relative points
            int lowerlevelxp = Game.calcXPNeededForLevel(phpLogin.curLevel);
            // With a level threshold of 300, an XP of 350 and 500 needed, curxp is 50 over an
            // interval of 200, so the slider shows 0.25.
            int curxp = phpLogin.xp - lowerlevelxp;  // xp from lower level
            int xpNextLvl = phpLogin.xpNeeded - lowerlevelxp;  // interval between lvls (from current to next one)
            if (slider_XP)
            {
                slider_XP.gameObject.SetActive(true);
                slider_XP.value = (float)curxp / (float)xpNextLvl;
            }
        }
    }
}
