/*
 * Runs a match for the local player inside a Photon room. On scene start it either sets up an
 * offline or single-player game, or creates or joins the room chosen in the menu, then publishes
 * the player's properties, places them on a team and starts the round clock. The master client
 * writes the remaining time and time of day into room properties once per second and the other
 * clients read them back, leaving if the clock stops moving or the player is idle too long. At
 * round end the players are ranked into a results table that the results panel draws before the
 * next round starts. Most exits go through LeaveRoom, which saves earned XP to the web service and
 * only loads Splash once the savingData flag clears; the static singleton s, the Game instance g
 * and the savingData and leavingRoom flags are the state shared across these steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace Zalritor {

    public class GameManager : Photon.MonoBehaviour {
        /// <summary>
        /// When set, doShowResults forces a blue win with a fixed message, the results countdown
        /// runs ten times longer, and the next round is not started.
        /// </summary>
        public bool dbResultsScreen = false;
        //for singe player testing
        public TeamName singlePlayerTeam = TeamName.Red;
        /// <summary>
        /// Read only by the team-choice buttons: blue sets Game.chosenCarNum to 1 and red sets it
        /// to 2 before startClient runs.
        /// </summary>
        public bool assignEntityChoiceByTeamChoice;
        /// <summary>
        /// Cached from Game.s in doAwake, so every method that touches g relies on Awake having run
        /// first.
        /// </summary>
        internal Game g;
        /// <summary>
        /// Singleton set in Awake; the last GameManager to wake wins.
        /// </summary>
        public static GameManager s;
        /// <summary>
        /// True while XP is being saved; OnLeftRoom and Reconnect poll it and only load the Splash
        /// scene after it returns to false.
        /// </summary>
        bool savingData = false;
        /// <summary>
        /// Counts failed web saves in a row; savePlayerData gives up after the third and resets it
        /// to 0.
        /// </summary>
        int saveTries = 0;
        /// <summary>
        /// Guards LeaveRoom against re-entry, makes OnJoinedRoom leave again if a join completes
        /// mid-exit, and is cleared in OnLeftRoom after saving ends.
        /// </summary>
        [HideInInspector]
        public bool leavingRoom = false;
        /// <summary>
        /// Indexed by ClientData.chosenMapID minus one in doStart, so map IDs start at 1.
        /// </summary>
        [Space(10)]
        public GameObject[] mapManagers;
        public GameObject playerPrefab;
        /// <summary>
        /// Holds the loaded scene name; it is published as the room's levelName property when
        /// hosting.
        /// </summary>
        [HideInInspector]
        public string sceneName = "";
        [HideInInspector]
        public mgCar car;
        [HideInInspector]
        public BotManager botManager;
        internal GameObject photon;
        /// <summary>
        /// The local player's Photon properties, created in startClient; setMyCustomProp and
        /// resetMyBattleProps change entries and re-send the whole table, so they need startClient
        /// to have run first.
        /// </summary>
        internal ExitGames.Client.Photon.Hashtable myProps;
        /// <summary>
        /// Seconds without activity before the logout warning starts; the room is left ten seconds
        /// after this.
        /// </summary>
        internal float inactivityLogout = 200f;
        /// <summary>
        /// Whole seconds left before an inactivity logout, recomputed each second by
        /// slowPhotonUpdate.
        /// </summary>
        internal float logoutCountdown = 10;
        public static Color clr_brightRed = new Color(1f, 0.4f, 0.4f);
        public static Color clr_brightRed2 = new Color(1.0f, 0.4f, 0.4f);
        public static Color clr_brightBlue = new Color(0.4f, 0.4f, 1f);
        public static Color clr_brightBlue2 = new Color(0.4f, 0.4f, 1f);
        public static Color clr_brightBlue3 = new Color(0.7f, 0.7f, 1f);

        public GUISkin customSkin;
        public GUISkin customSkinChooseTeamBlue;
        public GUISkin customSkinChooseTeamRed;
        public Texture flagIconRed;
        public Texture flagIconBlue;
        public Texture bgChooseTeam;
        public Texture informKillTextureMap;
        /// <summary>
        /// XP shown by the floating "+N xp" text that OnGUI draws while cInformKillTexture is above
        /// zero.
        /// </summary>
        public int curInformKillTextureXP = 0;
        string curInformType = "Kill";
        /// <summary>
        /// Last countdown value shown, so the inactivity warning only appears when the whole-second
        /// value changes.
        /// </summary>
        internal float prevLogoutCountdown = 0;
        /// <summary>
        /// Seconds left for the floating XP text; informKillTexture sets it to 3.5 and OnGUI counts
        /// it down.
        /// </summary>
        internal float cInformKillTexture;

        /// <summary>
        /// Static copy of g.winningTeam taken when the player list is sorted.
        /// </summary>
        public static string winningTeam = "";
        /// <summary>
        /// Players sorted by PlayerCompare in sortThePlayerList.
        /// </summary>
        internal Player[] sortedPlayerList;
        /// <summary>
        /// Base position indexes read from room properties in startGame; 0 leaves the bases where
        /// the scene placed them.
        /// </summary>
        internal int basePosNum_red = 0;
        internal int basePosNum_blue = 0;
        /// <summary>
        /// One table of display strings per ranked player, in the same order as sortedPlayerList,
        /// read by showResults.
        /// </summary>
        internal ExitGames.Client.Photon.Hashtable[] sortedPlayerListResults;
        /// <summary>
        /// While true, OnGUI draws the team-choice buttons.
        /// </summary>
        internal bool isChoosingTeam = false;
        internal PauseMenu pauseMenu;
        [HideInInspector]
        public int totalEnemiesKilled = 0;

        /// <summary>
        /// UI used by showResults: one prefab row per ranked player is parented under
        /// playerResultsParentTF inside panelResults.
        /// </summary>
        [Header("Results Screen")]
        public GameObject playerResultPrefab;
        public Transform playerResultsParentTF;
        public GameObject panelResults;
        public Text countdownTxt;
        public Text resultsMsgTxt;


        internal double prevRankTime = 999999;
        internal int totalBots = 5;
        /// <summary>
        /// Set by checkConnection while a join is pending, and cleared in OnJoinedRoom; OnGUI shows
        /// the unavailable message based on it.
        /// </summary>
        internal bool attemptingRoomConnection = false;
        /// <summary>
        /// Seconds spent so far waiting for the joined room.
        /// </summary>
        internal float attemptingRoomConnectionSecs = 0;
        /// <summary>
        /// After this many seconds without a room, checkConnection leaves; OnGUI starts warning
        /// three seconds earlier.
        /// </summary>
        internal float attemptingRoomConnectionTimeout = 14;
        /// <summary>
        /// Becomes true once the clock is known to be running (master client, or a positive time
        /// read from the room), so a time of 0 before the first update cannot end the round.
        /// </summary>
        bool masterClientIsReady = false;

        /// <summary>
        /// Empty hook that a derived manager can override.
        /// </summary>
        public virtual void updateCarInfo(PlayerEntity _car) {
        }

        /// <summary>
        /// Counts kills by the local player over the whole manager's life, and forwards the running
        /// total to the Defend manager in Defend mode.
        /// </summary>
        public void playerKilledEnemy(Player enemyKilled) {
            totalEnemiesKilled += 1;

            if (Game.playMode == PlayMode.Defend) {
                GameManagerDefend.s.incrementTotalEnemiesKIlled(totalEnemiesKilled);
            }
        }

        /// <summary>
        /// Decides the local player's team from the other players' teamName properties. With at
        /// least two others and team sizes within one of each other, the player chooses through the
        /// GUI; otherwise the smaller team is assigned, with ties going to blue. For example, 3 red
        /// and 1 blue gives a gap of 2, so the player is sent to blue.
        /// </summary>
        void startChooseTeam() {
            string chooseTeamName = "";
            int numRed = 0;
            int numBlue = 0;

            Game.setCursor(true);
            Screen.lockCursor = false;
            // Players with any other or missing team value are not counted.
            foreach (PhotonPlayer pp in PhotonNetwork.otherPlayers) {
                string tn = (string)pp.CustomProperties["teamName"];
                if (tn == "red") numRed += 1;
                else if (tn == "blue") numBlue += 1;
            }
            // Example: 2 red and 1 blue with 3 others gives a gap of 1, so the choice screen is
            // shown instead of starting the client.
            if (Mathf.Abs(numRed - numBlue) <= 1 && PhotonNetwork.otherPlayers.Length >= 2) {
                isChoosingTeam = true;
                print("isChoosingTeam=" + isChoosingTeam);
                return;
            }
            // A single other player on red leaves only one other, so this branch runs and picks
            // blue.
            if (numRed >= numBlue) chooseTeamName = "blue";
            else chooseTeamName = "red";
            isChoosingTeam = false;
            startClient(chooseTeamName);
        }

        /// <summary>
        /// Photon callback for a completed join. Outside single-player and an ongoing exit, it
        /// starts the game, and for modes other than Race it assigns or offers a team, which in
        /// turn calls startClient.
        /// </summary>
        void OnJoinedRoom() {
            if (!this.enabled)
                return;
            print("GameManager:OnJoinedRoom() : " + PhotonNetwork.room);
            if (Game.isSinglePlayer) {
                print("WARNING: OnJoinedRoom() > Game.isSinglePlayer=" + Game.isSinglePlayer);
                return;
            }
            // A join that finishes after LeaveRoom started is left again right away.
            if (leavingRoom) {
                print("WARNING: OnJoinedRoom() : already leaving!");
                LeaveRoom();
                return;
            }
            if (Application.isEditor) print(PhotonNetwork.room.CustomProperties);
            attemptingRoomConnection = false;
            // Only play levels may hold a room; any other scene leaves and returns to Splash.
            if (g.isPlayLevel) {
                startGame();
                if (Game.playMode != PlayMode.Race) {
                    startChooseTeam();
                }
            }
            else {
                print("WARNING: is NOT PlayLevel .. so Leaving Room to try again...!");
                LeaveRoom();
            }
        }
        /// <summary>
        /// Photon callback after leaving. It saves XP if no save is running, waits in 0.4 s steps
        /// until saving ends, clears leavingRoom, then loads Splash unless Splash is already
        /// loaded.
        /// </summary>
        IEnumerator OnLeftRoom() {
            print("LEFT ROOM!");
            if (!this.enabled)
                yield break;

            // saveClientXP returns early without saving if the client was never created or XP was
            // already saved this round.
            if (!savingData) {
                saveClientXP();
            }


            // Covers both the save started just above and one already started by LeaveRoom.
            while (savingData) {
				print("OnLeftRoom:savingData...");
                yield return new WaitForSeconds(0.4f);
            }
            print("DONE SAVING");
            leavingRoom = false;
            if (Application.loadedLevelName != "Splash") {
                print("Load Splash!");
                SceneManager.LoadScene("Splash");
            }
        }


        /// <summary>
        /// Sets the singleton before doAwake so other objects' Start methods can find it.
        /// </summary>
        void Awake() {
            s = this;
            doAwake();
        }

        /// <summary>
        /// Caches Game.s; on play levels it pauses audio until something else resumes it.
        /// </summary>
        protected void doAwake() {
            g = Game.s;
            if (g.isPlayLevel)
                AudioListener.pause = true;       //helps load faster
        }

        // Use this for initialization
        void Start() {
            doStart();
        }

        void returnToLobby() {
            SceneManager.LoadScene("Splash");
		}

        /// <summary>
        /// Entry point for a scene, overridable by derived managers. It returns to the lobby when
        /// not logged in online, spawns the chosen map manager, wires the canvas, and then either
        /// sets up offline or single-player play or creates or joins the network room.
        /// </summary>
        public virtual void doStart() {
			// The lobby is reloaded half a second later through Invoke rather than at once.
			if (phpLogin.logged == false && !Game.netOff && !Game.isSinglePlayer && !Game.inEditorTestMapMode) {
				print("Game.inEditorTestMapMode=" + Game.inEditorTestMapMode);
				Invoke("returnToLobby", 0.5f);
				return;
			}

			// chosenMapID of 1 selects the first entry; a value of 0 or above the array length
			// would be out of range.
			if (mapManagers.Length > 0) Instantiate(mapManagers[ClientData.chosenMapID - 1]);

            if (g.canvasUI)
                Game.s.canvasUI.GetComponent<CanvasGame>().init(this);

            pauseMenu = PauseMenu.s;
            botManager = BotManager.s;

            // Bot debug mode stops setup here, before any room or client work.
            if (botManager && botManager.dbMode) return;

            // Offline and single-player paths end at the return below and never create or join a
            // room.
            if (g.isPlayLevel && g.client) {
                if (Game.netOff || Game.isSinglePlayer) {
                    if (Game.playMode == PlayMode.Arena || Game.playMode == PlayMode.Defend) {
                        // Editor test maps start the client, bots and first round directly; other
                        // offline runs only assign the existing client to the configured team.
                        if (Game.inEditorTestMapMode) {
                            Game.s.gameManager.startClient(singlePlayerTeam.ToString());
                            if (botManager)
                                botManager.startSpawnBots();
                            g.startFirstRound();
                        }
                        else {
                            g.client.assignTeam(singlePlayerTeam);
                        }
                        // Jets are bound to their aircraft carrier once the driver's team is
                        // known.
                        if (g.client.drivingCar && g.client.drivingCar.carType == CarType.Jet) {
                            g.client.drivingCar.jetParams.aircraftCarrier.init(g.client.drivingCar);
                        }


                    }
                    return;
                }
            }


            // Without a chosen room outside the editor, a play scene goes back to Splash; if
            // Splash is already loaded setup carries on and stops at the scene check below.
            if (MainMenu.chosenRoomName == null && !Application.isEditor) {
                print("WARNING: MainMenu.pRoomName is null!");
                if (Application.loadedLevelName != "Splash") {
                    SceneManager.LoadScene("Splash");
                    return;
                }
            }
            sceneName = Application.loadedLevelName;
            if (sceneName == "Splash") {
                print("We are still in lobby!  Aborting!");
                return;
            }
            // Starting a room here removes this player from the lobby chat list.
            mgChat.s.startRemoveLobbyPlayer();

            // The host creates the room with all shared state already initialised: kill and flag
            // counters, flag owners, time left, game state, level and base positions, so joining
            // clients can read them without null checks.
            if (MainMenu.pIsHost) {
                int _maxPlayers = Game.maxPlayers;          //we could make this changeable in MainMenu
                string _roomNicknames = "";
                string _roomLogins = "";

                ExitGames.Client.Photon.Hashtable customPropsEdit = new ExitGames.Client.Photon.Hashtable();
                customPropsEdit.Add("roomNicknames", _roomNicknames);
                customPropsEdit.Add("roomLogins", _roomLogins);
                customPropsEdit.Add("levelName", sceneName);
                customPropsEdit.Add("levelReq", MainMenu.pLevelReq);
                // Private rooms get the same netVersion of 999999 that startCountdown writes to
                // de-list a room with a stalled clock.
                if (MainMenu.chosenRoomIsPrivate) {
                    print("MainMenu.chosenRoomIsPrivate!!!");
                    customPropsEdit.Add("netVersion", 999999);
                } else {
                    customPropsEdit.Add("netVersion", Game.netVersion);
                }
                customPropsEdit.Add("blueKills", 0);
                customPropsEdit.Add("redKills", 0);
                customPropsEdit.Add("blueFlags", 0);
                customPropsEdit.Add("redFlags", 0);
                customPropsEdit.Add("flagOwner_red", "");
                customPropsEdit.Add("flagOwner_blue", "");
                // Stored as a double because startClient and startCountdown unbox it as double.
                customPropsEdit.Add("curTimeLeft", 0.0);
                customPropsEdit.Add("curGameState", 0);
                customPropsEdit.Add("createdByLevel", phpLogin.curLevel);
                if (uSky.uSkyTimeManager.s) {
                    customPropsEdit.Add("timeOfDay", uSky.uSkyTimeManager.s.getTime());
                }
                customPropsEdit.Add("flagCapturesDropBothFlags", g.flagCapturesDropBothFlags);
				// Children of basePos are counted in pairs, so 6 children give 3 positions per
				// team.
				int childCount = 0;
				GameObject basePosE = GameObject.Find("basePos");
				if (basePosE) childCount = basePosE.transform.childCount / 2;

				// Random.Range with int bounds excludes the maximum, so 3 positions give a value
				// from 1 to 3; with no basePos object both become 1.
				customPropsEdit.Add("basePosNum_red", UnityEngine.Random.Range(1, childCount + 1));
				customPropsEdit.Add("basePosNum_blue", UnityEngine.Random.Range(1, childCount + 1));

				// Only these keys appear in the lobby listing; counters, clock and base positions
				// are seen only after joining.
				List<string> roomPropsInLobby = new List<string>();
				roomPropsInLobby.Add("levelName");
				roomPropsInLobby.Add("roomNicknames");
				roomPropsInLobby.Add("roomLogins");
				roomPropsInLobby.Add("levelReq");
				roomPropsInLobby.Add("netVersion");
				roomPropsInLobby.Add("curGameState");
				roomPropsInLobby.Add("createdByLevel");
				if (uSky.uSkyTimeManager.s) roomPropsInLobby.Add("timeOfDay");
				string[] roomPropsInLobbyA = roomPropsInLobby.ToArray();
				RoomOptions roomOptions = new RoomOptions();
				roomOptions.CustomRoomProperties = customPropsEdit;
				roomOptions.CustomRoomPropertiesForLobby = roomPropsInLobbyA;      //name of variables viewable in Lobby
				// Game.maxPlayers is cast to byte, so only values up to 255 keep their meaning.
				roomOptions.MaxPlayers = (byte)_maxPlayers;
				PhotonNetwork.CreateRoom(MainMenu.chosenRoomName, roomOptions, TypedLobby.Default);
			}
			else {     //CLIENT MODE  (JOINING ENMTY ROOM
                print("...PhotonNetwork.JoinRoom");
                // The client joins by name and checkConnection gives up if no room appears within
                // the timeout.
                PhotonNetwork.JoinRoom(MainMenu.chosenRoomName);
                StartCoroutine(checkConnection());
            }
        }

        int clockStuckTime = 0;
        /// <summary>
        /// Polls every 0.4 s until a room exists. After attemptingRoomConnectionTimeout seconds (14
        /// by default) it calls LeaveRoom, which goes back to Splash.
        /// </summary>
        internal IEnumerator checkConnection() {
            attemptingRoomConnection = true;
            float startTime = Time.time;
            while (PhotonNetwork.room == null) {
                attemptingRoomConnectionSecs = Time.time - startTime;
                if (Time.time - startTime > attemptingRoomConnectionTimeout) {
                    LeaveRoom();
                    break;
                }
                yield return new WaitForSeconds(0.4f);
            }
        }

        /// <summary>
        /// Sets up the local player for a team. It publishes their properties, spawns their
        /// networked prefab, assigns the team and places their vehicle, starts the camera, and then
        /// either starts the room clock as master or copies the shared score, clock and game state
        /// as a joining client. Overridable by derived managers.
        /// </summary>
        public virtual void startClient(string chooseTeamName) {
            // Without a garage and no entity chosen, blue gets entity 1 and any other team name
            // gets entity 2; this check runs before the name is lower-cased.
            if (!g.hasGarage && Game.chosenCarNum == 0) {
                Game.chosenCarNum = chooseTeamName == "blue" ? 1 : 2;
                print("No Garage, so choosing entity Num based on team choice: " + Game.chosenCarNum);
            }
            chooseTeamName = chooseTeamName.ToLower();
            print("startClient()");
            // A fresh table is built on every call, so earlier property changes made through
            // setMyCustomProp are replaced.
            myProps = new ExitGames.Client.Photon.Hashtable();
            myProps.Add("teamName", chooseTeamName);
            myProps.Add("xpEarned", "0");
            myProps.Add("killsWon", "0");
            myProps.Add("flagsWon", "0");
            // All values are sent as strings; readers such as roomNicknames_updateForLobby parse
            // xp back with int.Parse.
            myProps.Add("xp", phpLogin.curXP.ToString() ?? "");     //singleplayer number
            myProps.Add("login", phpLogin.formLogin ?? "");
            myProps.Add("nickname", phpLogin.formNickname ?? "");
            myProps.Add("upgrades", phpLogin.getUpgradesTxt());
            myProps.Add("drivingCarID", "0");
            myProps.Add("chosenCarNum", Game.chosenCarNum.ToString() ?? "");
            print(" Game.chosenCarNum)="+ Game.chosenCarNum);
            myProps.Add("isBot", "0");

            // The avatar setup is only attached when an avatar preference key is defined.
            if (MTAvatar.prefName.Length > 0)
                myProps.Add("avatarConfig", PlayerPrefs.GetString(MTAvatar.prefName));

            // Online only: properties are sent and the player prefab is spawned 20 units behind
            // and 20 units above the main camera, facing the camera's direction.
            if (!Game.isSinglePlayer) {
                PhotonNetwork.player.SetCustomProperties(myProps);
                print("my props: "+(PhotonNetwork.player.CustomProperties).ToStringFull());
                //EVERY CAR DRIVER MUST BE rigid body
                PhotonNetwork.Instantiate(playerPrefab.name, Camera.main.transform.position - Camera.main.transform.forward * 20 + Camera.main.transform.up * 20, Camera.main.transform.rotation, 0);
            }

            if (g.canvasGame)
                g.canvasGame.init(null);


            // Team assignment comes before reading drivingCar, which the code reads from the
            // client right after.
            g.client.assignTeam(chooseTeamName);

            car = g.client.drivingCar;
            if (car) {
                // Single player starts from the car's current pose by giving initPos a new object
                // at that position and rotation; online uses the default spawn.
                if (Game.isSinglePlayer) {
                    //SINGLE PLAYER - CUSTOM STARTING POSITION
                    Transform spawnTF = new GameObject("spawnTF").transform;
                    spawnTF.position = car.tf.position;
                    spawnTF.rotation = car.tf.rotation;
                    car.initPos(spawnTF);
                } else {
                    car.initPos();
                }

                if (car.carType == CarType.Jet) {
                    car.jetParams.aircraftCarrier.init(car);
                }
            }

            // Unfreezes the client's entity, shows the speedometer only when in a car, and marks
            // enemies before the clock starts.
            g.client.curEntity.stopFreezeMode();
            g.showChildren(g.speedometer, g.client.isInCar);
            assignEnemiesOfLocalPlayer();


            // startCountdown measures elapsed time from this moment.
            g.startTime = Time.time;
            g.cam.startCam();

            // Single player has no room, so the clock and room state are not used.
            if (Game.isSinglePlayer) {
                return;
            }
            if (PhotonNetwork.isMasterClient) {
                // The master restarts the full round time and publishes it before the countdown
                // runs.
                g.curTimeLeft = Game.totalTimePerRound * 1;
                g.beganTimeLeft = Game.totalTimePerRound * 1;
                PhotonNetwork.room.CustomProperties["curTimeLeft"] = g.curTimeLeft;
                PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.CustomProperties);
                startClock();
            } else {
                // A missing time falls back to a full round.
                if (PhotonNetwork.room.CustomProperties["curTimeLeft"] != null) {
                    g.beganTimeLeft = (double)PhotonNetwork.room.CustomProperties["curTimeLeft"];
                }
                else {
                    g.beganTimeLeft = Game.totalTimePerRound;
                }
                g.curTimeLeft = g.beganTimeLeft;
                // These casts need the counters the host created in doStart; they are read as int.
                g.teamBlueKills = (int)PhotonNetwork.room.CustomProperties["blueKills"];
                g.teamRedKills = (int)PhotonNetwork.room.CustomProperties["redKills"];
                g.teamBlueFlags = (int)PhotonNetwork.room.CustomProperties["blueFlags"];
                g.teamRedFlags = (int)PhotonNetwork.room.CustomProperties["redFlags"];
                if (uSky.uSkyTimeManager.s)
                    uSky.uSkyTimeManager.s.setTime((float)PhotonNetwork.room.CustomProperties["timeOfDay"]);
                g.updateTeamStats();

                //CHECK FOR MATCH RESULTS
                print("JOING MODE: room CustomProperties: GameState: " + ((GameState)PhotonNetwork.room.CustomProperties["curGameState"]));
                // A room in Battle starts the local clock; otherwise the room's state is applied,
                // Nothing is treated as broken and left, and Results also builds the ranking.
                if ((GameState)PhotonNetwork.room.CustomProperties["curGameState"] == GameState.Battle) {
                    startClock();
                }
                else {
                    GameState curRoomMode = (GameState)PhotonNetwork.room.CustomProperties["curGameState"];
                    print("curRoomMode=" + curRoomMode);
                    if (curRoomMode == GameState.Nothing) {
                        print("WARNING ROOM MODE IS NOTHING!");
                        LeaveRoom();
                    }
                    else {
                        StartCoroutine(g.setGameState((GameState)PhotonNetwork.room.CustomProperties["curGameState"]));
                        if (g.gameState == GameState.Results) sortThePlayerList();
                    }
                }
            }

            //INSTANTIATE BOTS?
            if (botManager && g.otherPlayers.Count == 0) {
                // Bots spawn only when no other players are in the game.
                print("startPlayer() > g.otherPlayers.Count==0 so spawnBots()");
                botManager.startSpawnBots();
            }

        }

        /// <summary>
        /// Calls assignIsEnemy on each player entity's player except the local client and pickup
        /// cars; entities without a player are only logged.
        /// </summary>
        void assignEnemiesOfLocalPlayer() {
            foreach (PlayerEntity p in GameObject.FindObjectsOfType<PlayerEntity>()) {
                Player oPlayer = p.player;
                if (!oPlayer)
                    print("OOPS! otherPlayer is missing! " + p.name);
                else if (oPlayer != g.client && oPlayer.tag != "PickUpCar") {
                    oPlayer.assignIsEnemy();
                }
            }
        }

        /// <summary>
        /// Starts a round's scene state: Defend mode setup, the single-player client, enemy marking
        /// and the optimizer, then for Arena mode applies room flags and base positions.
        /// Overridable by derived managers.
        /// </summary>
        public virtual void startGame() {
            print("GameManager:StartGame");
            if (Game.playMode == PlayMode.Defend) {
                GameManagerDefend.s.startGame();
            }

            // Single player always starts on red.
            if (Game.isSinglePlayer) Game.s.gameManager.startClient("red");

            assignEnemiesOfLocalPlayer();

            // The optimizer gets the terrain at key Vector3.zero when a MapManager exists, or null
            // otherwise.
            Optimizer optimizer = GetComponent<Optimizer>();
            if (optimizer)
                optimizer.startOptimizer((MapManager.s != null) ? MapManager.s.terrains[Vector3.zero].terrain : null);

            // Everything below applies only to Arena mode.
            if (Game.playMode != PlayMode.Arena) return;

            if (!Game.isSinglePlayer && PhotonNetwork.room.CustomProperties["flagCapturesDropBothFlags"] != null){
                print("This room flagCapturesDropBothFlags!");
                g.flagCapturesDropBothFlags = (bool)PhotonNetwork.room.CustomProperties["flagCapturesDropBothFlags"];
            }

            //randomly choose base posisitions, unless base positions already exist (meaning these games previously) .. but useful for multiple rounds
            if (
                !Game.isSinglePlayer &&
                PhotonNetwork.room.CustomProperties["basePosNum_red"] != null &&
                GameObject.Find("BaseTeam-blue-pos1") != null
                ) {
                // Room base indexes are used only when the scene has a BaseTeam-blue-pos1 object,
                // so maps without alternative bases keep their placement.
                basePosNum_red = (int)(PhotonNetwork.room.CustomProperties["basePosNum_red"]);
                basePosNum_blue = (int)(PhotonNetwork.room.CustomProperties["basePosNum_blue"]);
            }
            // Example: basePosNum_blue 2 moves the blue base to the position and rotation of
            // "BaseTeam-blue-pos2". Both bases are moved if either index is set.
            if (basePosNum_red > 0 || basePosNum_blue > 0) {
                g.baseBlue.transform.position = GameObject.Find("BaseTeam-blue-pos" + basePosNum_blue).transform.position;
                g.baseBlue.transform.rotation = GameObject.Find("BaseTeam-blue-pos" + basePosNum_blue).transform.rotation;
                g.baseRed.transform.position = GameObject.Find("BaseTeam-red-pos" + basePosNum_red).transform.position;
                g.baseRed.transform.rotation = GameObject.Find("BaseTeam-red-pos" + basePosNum_red).transform.rotation;
            }

            if (Game.arenaMode == ArenaMode.CaptureTheFlag) {
                g.flagRed.updateStartPos();
                g.flagBlue.updateStartPos();
            }
            // Trigger positions are read after any base move so they follow the new placement.
            if (g.baseBlue) {
                g.baseTrigBluePos = g.baseBlue.transform.Find("baseTrig-blue").position;
                g.baseTrigRedPos = g.baseRed.transform.Find("baseTrig-red").position;
            }

            if (Game.isSinglePlayer) {
                g.startFirstRound();
            }

        }

        /// <summary>
        /// Runs the round clock and the once-a-second network watchdog side by side.
        /// </summary>
        public void startClock() {
            StartCoroutine(startCountdown());
            StartCoroutine(slowPhotonUpdate());
        }

        /// <summary>
        /// Checks once a second while connected: it leaves if the room is lost, and during Battle
        /// warns and then logs out an idle client.
        /// </summary>
        IEnumerator slowPhotonUpdate() {
            while (PhotonNetwork.connected) {
                // Inactivity is only checked during Battle, but a missing room is checked every
                // tick.
                if (g.gameState == GameState.Battle) {
                    if (PhotonNetwork.room != null) {
                        //TIMEOUT
                        if (g.client) {
                            if (Time.time - g.client.timeOfLastActivity > inactivityLogout) {
                                // Example: 203 idle seconds with inactivityLogout 200 gives
                                // ceil(210 - 203) = 7 seconds shown; at 210 or more it reaches 0
                                // and the room is left.
                                logoutCountdown = Mathf.CeilToInt((inactivityLogout + 10) - (Time.time - g.client.timeOfLastActivity));
                                if (logoutCountdown != prevLogoutCountdown) {
                                    if (logoutCountdown > 0) {
                                        g.informBottom("[INACTIVE] You will be logged out in:" + logoutCountdown, 2f);
                                    } else {
                                        LeaveRoom();
                                    }
                                    prevLogoutCountdown = logoutCountdown;
                                }
                            }
                        }

                    } else {
                        LeaveRoom();
                    }
                }
                // Catches a lost room in any game state, including Results.
                if (PhotonNetwork.room == null) LeaveRoom();      //this should get rid of a stuck state where curGameState is results, but you remain stuck

                yield return new WaitForSeconds(1);
            }
            // Runs after the loop ends because the connection dropped.
            if (PhotonNetwork.room == null) {
                print("WARNING:  PhotonNetwork.room is NULL!");
                LeaveRoom();
            }
        }

        /// <summary>
        /// Starts the round and ticks the clock once a second until the round ends or the room is
        /// lost. The master computes the time and publishes it with the time of day; other clients
        /// read it back and leave if it stays unchanged too long.
        /// </summary>
        IEnumerator startCountdown() {
            print("startCountdown:  (startClock and g.StartBattle)");
            // Each call starts a round, so startClock should run once per round.
            g.startFirstRound();
            while (PhotonNetwork.connected && PhotonNetwork.room != null) {
                if (PhotonNetwork.isMasterClient) {
                    masterClientIsReady = true;
                    // Example: beganTimeLeft 300 and 12.5 s since startTime gives curTimeLeft
                    // 287.5.
                    g.elapsedTime = (Time.time - g.startTime);
                    g.curTimeLeft = g.beganTimeLeft - g.elapsedTime;
                    PhotonNetwork.room.CustomProperties["curTimeLeft"] = g.curTimeLeft;   //this will remain unchanged until first player gets to checkpoint

                    if (uSky.uSkyTimeManager.s)
                        PhotonNetwork.room.CustomProperties["timeOfDay"] = uSky.uSkyTimeManager.s.getTime();
                    PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.CustomProperties);
                } else {
                    // A missing value is written back as 0.0 so the double unbox below works.
                    if (PhotonNetwork.room.CustomProperties["curTimeLeft"] == null) {
                        print("WARNING: CustomProperties[curTimeLeft]==null !!!  (RESETING to 0.0)");
                        PhotonNetwork.room.CustomProperties["curTimeLeft"] = 0.0;
                        PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.CustomProperties);
                    }
                    g.curTimeLeft = (double)PhotonNetwork.room.CustomProperties["curTimeLeft"];

                    // Counts one-second ticks with exactly the same value; any change resets the
                    // count.
                    if (g.curTimeLeft == g.prevTimeLeft) {
                        clockStuckTime += 1;
                        // After more than 100 stalled ticks (about 100 seconds) the room is
                        // de-listed and left.
                        if (clockStuckTime > 100) {             //TEMP FIX FOR HOST THAT GRAB TEMPORARY CONTROL AND THEN LEAVES
                            PhotonNetwork.room.CustomProperties["netVersion"] = 999999;     //De-List the room so no one can join
                            PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.CustomProperties);
                            print("WARNING: Host seems to be not updating the clock, therefore De-List Room and Leave!  (TEMP FIX)");

                            LeaveRoom();
                            yield break;
                        }
                    } else {
                        clockStuckTime = 0;
                    }

                    // Clients only arm the end-of-round check after seeing a positive time, so an
                    // early 0 from the room does not end the round.
                    if (g.curTimeLeft > 0) {
                        masterClientIsReady = true;
                    }
                }

                // Ends the round once and stops this coroutine; masterClientIsReady is cleared for
                // the next round.
                if (masterClientIsReady && g.curTimeLeft <= 0) {                   //NO PLAYER ALLOWED TO SET BACK TO 0.. meaning battle is over
                    g.canvasGame.txtClock.text = "";
                    g.curTimeLeft = 0;
                    g.endRound();
                    masterClientIsReady = false;
                    break;
                }

                if (g.curTimeLeft <= 0) {
                    g.canvasGame.txtClock.text = "";
                } else {
                    g.canvasGame.txtClock.text = Game.getClockTxt((float)g.curTimeLeft, false);
                }
                // Kept for the stalled-clock comparison on the next tick.
                g.prevTimeLeft = g.curTimeLeft;
                yield return new WaitForSeconds(1);
            }
        }

        /// <summary>
        /// RPC that only does work on the master client. It rebuilds the lobby lists of nicknames
        /// with levels and logins from every player's properties and writes them to the room.
        /// </summary>
        [PunRPC]
        public void roomNicknames_updateForLobby() {
            if (PhotonNetwork.isMasterClient) {
                string _roomNicknames = "";
                string _roomLogins = "";
                // Example: players Ana with a level of 4 and Bo with no xp property give "Ana
                // [4],Bo  [0]," with two spaces before each bracket and a trailing comma.
                for (int i = 0; i < PhotonNetwork.playerList.Count(); i++) {
                    PhotonPlayer p = PhotonNetwork.playerList[i];
                    if (p.CustomProperties["nickname"] != null) {
                        int _pLevel = 0;
                        if (p.CustomProperties["xp"] != null) {
                            // xp is stored as a string in the player properties, so it is parsed
                            // back to int before computing the level.
                            _pLevel = Game.calcLevel(int.Parse((string)p.CustomProperties["xp"]));
                        }
                        _roomNicknames += (p.CustomProperties["nickname"]) + "  [" + _pLevel + "],";
                    }

					// Logins are listed separately, so a player can appear in one list and not the
					// other.
					if (p.CustomProperties["login"] != null) {
						_roomLogins += (p.CustomProperties["login"]) + ",";
					}
				}
                // The room's own property table is edited and sent back whole.
                PhotonNetwork.room.CustomProperties["roomNicknames"] = _roomNicknames;
                PhotonNetwork.room.CustomProperties["roomLogins"] = _roomLogins;
                PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.CustomProperties);
            }
        }

        /// <summary>
        /// Stores the current XP. Single player writes it to PlayerPrefs, guests only get a
        /// warning, and logged-in players post to the web service when XP grew since the last save.
        /// savingData stays true only while a web save runs.
        /// </summary>
        public void startSavePlayerData() {
            print("startSavePlayerData() .. phpLogin.isGuest=" + phpLogin.isGuest);

            // Set before branching so waiting coroutines cannot slip through; each non-web branch
            // clears it at once.
            savingData = true;
            if (Game.isSinglePlayer) {
                print("isSinglePlayer: curXP=" + phpLogin.curXP);
                PlayerPrefs.SetInt("xp", phpLogin.curXP);
                savingData = false;
            } else if (phpLogin.isGuest) {
                print("WARNING: phpLogin Failed to login with IP, so unable to save data!");
                g.informBottom("You must Login to save XP!", 2f);
                savingData = false;
            } else {
                print("phpLogin.curXP=" + phpLogin.curXP + "   phpLogin.initXP=" + phpLogin.initXP);
                // Example: initXP 1000 and curXP 1150 posts a save; equal values just report
                // saved.
                if (phpLogin.curXP > phpLogin.initXP) {     //dont waste webservice reads and data is XP earned
                    StartCoroutine(savePlayerData());
                } else {
                    g.informBottom("Data Saved", 2f);
                    print("No XP Earned");
                    savingData = false;
                }
            }
        }

        /// <summary>
        /// Posts login, nickname, XP and a check string to the update URL. On success initXP
        /// catches up to curXP; on failure it waits 4 s and restarts through startSavePlayerData,
        /// giving up after the third failure in a row.
        /// </summary>
        IEnumerator savePlayerData() {
            if (phpLogin.isGuest) {
                yield break;
            } else {
                savingData = true;
                g.informBottom("..Saving Data..", 2f);

                WWWForm form = new WWWForm();

                string myHash = "";

                // Example: curXP 12 and initXP 10 give "12" followed by 10 + 24 = 34, so "1234".
                string _myStr = phpLogin.curXP + "" + (phpLogin.initXP + (phpLogin.curXP * 2));        //if curXP == initXP, therefore no gameplay occurred so dont waste a save
                char[] _myStrChar = _myStr.ToCharArray();
                // The running total below indexes this pool, so its length sets the range the
                // total is reduced into.
                char[] char_hashpool = "YOUR_HASH_KEY_HERE".ToCharArray();

                // The running total is seeded with the first digit, which is then counted again on
                // the first pass. A non-digit character such as a minus sign would make int.Parse
                // throw.
                int prevNumTotal = int.Parse(_myStrChar[0] + "");
                int prevNum = prevNumTotal;
                // For each digit the total adds the digit, seven times the previous digit, 1 if
                // the previous digit is over 5, 3 if the digit is under 5, and thirteen times the
                // digit. Example: the first '1' of "1234" takes the total from 1 to 25 before it
                // is reduced.
                foreach (char c in _myStrChar) {
                    int num = int.Parse(c + "");
                    prevNumTotal += num;
                    prevNumTotal += prevNum * 7;
                    if (prevNum > 5) prevNumTotal += 1;
                    if (num < 5) prevNumTotal += 3;     //make it tougher to hack this
                    prevNumTotal += num * 13;
                    // Repeated subtraction reduces the total into the pool's index range; this
                    // reduced total carries over to the next digit.
                    for (; prevNumTotal >= char_hashpool.Length;) prevNumTotal -= char_hashpool.Length;
                    myHash += char_hashpool[prevNumTotal];
                    prevNum = num;
                }
                char_hashpool = null;

                // The check string has one character per digit of _myStr.
                form.AddField("hash", myHash);
                // An IP-based login, when present, is used in place of the form login.
                if (phpLogin.loggedWithIP.Length > 0)
                    form.AddField("login", phpLogin.loggedWithIP);
                else
                    form.AddField("login", phpLogin.formLogin);
                form.AddField("nickname", phpLogin.formNickname);

                form.AddField("xp", phpLogin.curXP);

                UnityWebRequest webRequest = UnityWebRequest.Post(phpLogin.URL_playerUpdate, form);
                webRequest.chunkedTransfer = false;
                webRequest.useHttpContinue = false;
                yield return webRequest.SendWebRequest();
                // Only a response body of exactly "success" counts as saved.
                if (webRequest.hasError() || webRequest.text() != "success") {
                    g.informBottom("** ERROR: Save Failed! **", 2f);
                    print("savePlayerData DB ERROR:" + webRequest.error + ":" + webRequest.text());
                    if (++saveTries >= 3) {     //the server keeps failing: give up, the XP stays above initXP for the next save
                        saveTries = 0;
                        savingData = false;
                        yield break;
                    }
                    // savingData stays true during this wait, so anything waiting for the save
                    // keeps waiting.
                    yield return new WaitForSeconds(4);
                    startSavePlayerData();
                    yield break;
                }

            }
            // Keeping initXP equal to curXP makes the next startSavePlayerData skip the web call
            // until more XP is earned.
            phpLogin.initXP = phpLogin.curXP;
            saveTries = 0;
            g.informBottom("Data Saved", 2f);
            savingData = false;
            print("DONE!  savingData=" + savingData);
        }

        /// <summary>
        /// Bot kills only matter in Defend mode, where they go to its manager.
        /// </summary>
        public void botKill(Player bot, Player playerKilled) {
            print("GameManager: botKill: " + bot.name + ":" + playerKilled.name);
            if (Game.playMode == PlayMode.Defend) {
                GameManagerDefend.s.botKill(bot, playerKilled);
            }
        }

        /// <summary>
        /// Shows "+xp" for 3.5 seconds; any informType other than "Kill" is shown before the
        /// number.
        /// </summary>
        public void informKillTexture(int xp, string informType) {
            cInformKillTexture = 3.5f;
            curInformKillTextureXP = xp;
            curInformType = informType;
        }

        /// <summary>
        /// Race-mode XP for a finishing rank; this base version gives 0 and a derived manager can
        /// override it.
        /// </summary>
        public virtual int getMyRankPointsEarned(int rankWon) {
            return 0;
        }

        /// <summary>
        /// Orders players by XP earned, highest first; ties fall back to ordinal nickname order.
        /// </summary>
        public class PlayerCompare : Comparer<Player> {
            /// <summary>
            /// Example: X earned 50 and Y earned 80 gives 30, so Y sorts before X; equal XP
            /// compares nicknames, so "Ann" comes before "Bob".
            /// </summary>
            public override int Compare(Player playerX, Player playerY) {
                int sortByInt = 0;      //this will return a value saying which player is higher in rank

                int teamXPX = playerX.getXPearned();
                int teamXPY = playerY.getXPearned();

                // Returns the difference itself, so very large XP gaps of opposite sign could
                // overflow int.
                if (teamXPY - teamXPX == 0) {
                    return string.CompareOrdinal(playerX.nickname, playerY.nickname);
                } else {
                    return teamXPY - teamXPX;
                }
            }

        }

        /// <summary>
        /// Refreshes remote players' result properties, sorts all players and fills
        /// sortedPlayerListResults with display strings for showResults. Overridable by derived
        /// managers.
        /// </summary>
        public virtual void sortThePlayerList() {
            // Remote players' XP, kills and flags come from their network properties, so they are
            // read before sorting.
            readAllPlayerBattleProps();
            sortedPlayerList = g.getAllPlayers().ToArray();

            winningTeam = g.winningTeam;

            // Sorting uses XP earned before the winner bonus, so members of the winning team are
            // not moved up by the doubling below.
            Array.Sort(sortedPlayerList, new PlayerCompare());

            // A fresh array is made on each call, so the null check inside the loop always passes.
            sortedPlayerListResults = new ExitGames.Client.Photon.Hashtable[sortedPlayerList.Length];
            int order = 0;
            foreach (Player p in sortedPlayerList) {
                if (sortedPlayerListResults[order] == null) {
                    int xpTotal = p.curXP;
                    int pXPearned = p.getXPearned();
                    // Example: 40 XP earned on the winning team with xpCoef 1 shows "+80"; on the
                    // losing team it shows "+40".
                    if(p.teamName==g.winningTeam) pXPearned *= 2;

                    string pName = p.nickname;
                    string pFlags = ""+p.flagsWon;
                    string pKills = ""+p.killsWon;
                    // The sign is part of the string; showResults parses it back with int.Parse,
                    // which accepts a leading plus.
                    string xp = "+" + Mathf.FloorToInt((pXPearned * Game.xpCoef));
                    string total = "" + xpTotal;
                    string level = "" + Game.calcLevel(xpTotal);

                    sortedPlayerListResults[order] = new ExitGames.Client.Photon.Hashtable();
                    sortedPlayerListResults[order]["name"] = pName;
                    sortedPlayerListResults[order]["flags"] = pFlags;
                    sortedPlayerListResults[order]["kills"] = pKills;
                    sortedPlayerListResults[order]["xp"] = xp;
                    sortedPlayerListResults[order]["total"] = total;
                    sortedPlayerListResults[order]["level"] = level;
                    sortedPlayerListResults[order]["teamName"] = p.teamName;
                    if (p)
                        sortedPlayerListResults[order]["isClient"] = (p == g.client);
                    else
                        sortedPlayerListResults[order]["isClient"] = false;
                }
                order += 1;
            }
        }

        /// <summary>
        /// Commits this round's XP once. In Race mode it first adds rank points, then adds earned
        /// XP only for a member of the winning team, updates stats and starts saving.
        /// </summary>
        public void saveClientXP() {
            print("saveClientXP: " + g.client);
            if (g.client == null) {
                print("WARNING: g.player was never created, probably because room was NULL (empty or full)");
                return;
            }
            // savedClientXP is cleared again by resetMyBattleProps at the next round reset.
            if (g.client.savedClientXP) {
                print("ERROR:  saveClientXP must only be called once!  ABORT!!");
                return;
            }

            // Rank points go into XP earned, but they are still only added below if the client's
            // team matches winningTeam.
            if (Game.playMode == PlayMode.Race) {
                print("car.rankWon=" + car.player.rankWon);
                g.client.addXPearned(getMyRankPointsEarned(g.client.rankWon));
                print("-- RACE MODE -->>> saveClientXP  client.xpEarned:" + g.client.getXPearned());
			}

            int myXPtoAdd = 0;
            // An empty winningTeam means no team gets XP. Example: curXP 5000 on the winning team
            // with 300 earned gives phpLogin.curXP 5300.
            if (g.winningTeam.Length > 0 && g.client.teamName == g.winningTeam)
                myXPtoAdd = g.client.getXPearned();
            // Sets phpLogin.curXP from the client's curXP rather than adding to the existing
            // phpLogin value.
            phpLogin.curXP = g.client.curXP + myXPtoAdd;
	        g.client.savedClientXP = true;
            phpLogin.updateXPstats();
            startSavePlayerData();
        }

        /// <summary>
        /// Single exit path for the room. It saves XP, destroys the client's entity, asks the
        /// master to refresh the lobby list when this is not the master, leaves the Photon room,
        /// and reloads Splash through Reconnect once saving finishes.
        /// </summary>
        public void LeaveRoom() {
            if (!this.enabled)
                return;

            // Repeat calls from the watchdog, the clock or callbacks do nothing after the first.
            if (leavingRoom)
                return;
            print("___gameManager.LeaveRoom()");
            leavingRoom = true;

            // saveClientXP guards against a second save in the same round.
            if (g.client != null) {
                saveClientXP();
            }

            if (PhotonNetwork.room != null) {
                if (g.client) g.client.selfDestruct("Departed!");
                // The RPC goes to the master so the lobby list drops this player, since the master
                // is the one that writes the room properties.
                if (!PhotonNetwork.isMasterClient) {
                    photonView.RPC("roomNicknames_updateForLobby", PhotonTargets.MasterClient);
                }    //if this is a client NOT a masterclient update the host

                // PhotonNetwork.LeaveRoom later triggers OnLeftRoom, which also waits for saving
                // and then loads Splash.
                PhotonNetwork.LeaveRoom();
            }
            PhotonNetwork.SendMonoMessageTargets = null;      //IMPORTANT: This causes Disconnect to exit à la mgLevelLobby.Lobby:OnJoinedRoom
            print("RESETING SendMonoMessageTargets to NULL");
            if (GameObject.Find("StreamBundle"))
                GameObject.Find("StreamBundle").GetComponent<StreamBundle>().kill();      //we may be using a different bundle now .. remove used bundles

            // Reconnect loads Splash even when no room was joined.
            StartCoroutine(Reconnect());
        }

        /// <summary>
        /// Waits in 0.4 s steps until no save is running, then loads the Splash menu.
        /// </summary>
        IEnumerator Reconnect() {

            while (savingData) {
                print("savingData...");
                yield return new WaitForSeconds(0.4f);
            }
            //load back to menu
            print("RELOADING SPLASH..");
            SceneManager.LoadScene("Splash");
        }
        /// <summary>
        /// Photon callback after a disconnect; it runs the normal exit and clears
        /// SendMonoMessageTargets as LeaveRoom does.
        /// </summary>
        void OnDisconnectedFromPhoton() {
            print("OnDisconnectedFromPhoton");
            LeaveRoom();
            PhotonNetwork.SendMonoMessageTargets = null;      //IMPORTANT: This causes Disconnect to exit à la mgLevelLobby.Lobby:OnJoinedRoom
            print("RESETING SendMonoMessageTargets to NULL");
        }
        /// <summary>
        /// Photon callback for a failed connection; it leaves any room directly without saving or
        /// loading Splash.
        /// </summary>
        void OnFailedToConnectToPhoton() {
            if (PhotonNetwork.room != null) {
                print("LEAVING Room because we are disconnected!");
                PhotonNetwork.LeaveRoom();
            }
        }

        /// <summary>
        /// Changes one of the local player's properties and re-sends the whole table. This needs
        /// startClient to have created myProps and does nothing in single player.
        /// </summary>
        public void setMyCustomProp(string propName, string propValue) {
            if (!this.enabled)
                return;
            if (Game.isSinglePlayer) {
                return;
            }
            // Assigning by key adds the entry if it is new.
            myProps[propName] = propValue;
            PhotonNetwork.player.SetCustomProperties(myProps);
            print(PhotonNetwork.player + " - setMyCustomProp: " + propName + " = " + propValue);
            print(PhotonNetwork.player.CustomProperties.ToStringFull());
        }

        /// <summary>
        /// Pulls result properties of every remote player that has a network player; the local
        /// client's values are already local.
        /// </summary>
        public void readAllPlayerBattleProps() {
            foreach (Player p in g.getAllPlayers()) {
                // Bots and other players without netPlayer keep their local values.
                if (!p.isClient && p.netPlayer) {
                    p.netPlayer.readBattleResultProps();
                }
            }
        }

        /// <summary>
        /// Clears XP earned, kills and flags for every player before a new round.
        /// </summary>
        public void resetAllPlayerBattleProps() {
            foreach (Player p in g.getAllPlayers()) {
                resetMyBattleProps(p);
            }

        }

        /// <summary>
        /// Zeroes one player's round stats; for the local client it also re-arms saveClientXP and
        /// publishes the zeroed counters.
        /// </summary>
        void resetMyBattleProps(Player player) {
            print("RESET:"+player.nickname);
            player.resetXPearned();
            player.killsWon  = 0;
            player.flagsWon = 0;
            // Only the local client's properties are sent, because each client owns only its own
            // player properties.
            if (player.isClient) {
                player.savedClientXP = false;
                //commit nonimportant custom props to us
                myProps["xpEarned"] = "0";
                myProps["killsWon"] = "0";
                myProps["flagsWon"] = "0";

                PhotonNetwork.player.SetCustomProperties(myProps);

                print("*** resetMyProps ***");
            }
        }

        /// <summary>
        /// Overloads for string, int, float and double write one value into the room's table and
        /// send the whole table back, so the stored type follows the overload called: curTimeLeft
        /// is read as double elsewhere and needs the double overload.
        /// </summary>
        public void setMyRoomProp(string propName, string propValue) {
            PhotonNetwork.room.CustomProperties[propName] = propValue;
            PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.CustomProperties);
        }
        //called by host only
        public void setMyRoomProp(string propName, int propValue) {
            PhotonNetwork.room.CustomProperties[propName] = propValue;
            PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.CustomProperties);
        }
        public void setMyRoomProp(string propName, float propValue) {
            PhotonNetwork.room.CustomProperties[propName] = propValue;
            PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.CustomProperties);
        }
        //called by host only
        public void setMyRoomProp(string propName, double propValue) {
            PhotonNetwork.room.CustomProperties[propName] = propValue;
            PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.CustomProperties);
        }

        /// <summary>
        /// Draws the team-choice panel centred horizontally and 45 px below a quarter of the screen
        /// height, with a blue and a red button 128 by 256 px; each button clears the choice state
        /// and starts the client on its team.
        /// </summary>
        void drawChoosingTeamGUI() {
            GUI.skin = customSkinChooseTeamBlue;

            // Example: a 1920 px wide screen and a 512 px wide background give boxX 704.
            float boxX = Screen.width / 2 - bgChooseTeam.width / 2;
            float boxY = 45 + (Screen.height / 4) - bgChooseTeam.height / 2;
            Rect rt = new Rect(boxX, boxY, bgChooseTeam.width, 600);
            GUI.Label(rt, bgChooseTeam);
            GUILayout.BeginArea(rt);
            GUILayout.BeginVertical();
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUILayout.Space(105);
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();

            GUI.skin.label.alignment = TextAnchor.UpperCenter;
            GUI.skin = customSkinChooseTeamBlue;
            // The button has no text; its look comes from the blue skin set just before it.
            if (GUILayout.Button("", GUILayout.Width(128), GUILayout.Height(256))) {
                isChoosingTeam = false;
                if (assignEntityChoiceByTeamChoice) {
                    Game.chosenCarNum = 1;
                }
                startClient("blue");
            }
            GUILayout.Space(50);
            GUI.skin = customSkinChooseTeamRed;
            if (GUILayout.Button("", GUILayout.Width(128), GUILayout.Height(256))) {
                isChoosingTeam = false;
                if (assignEntityChoiceByTeamChoice) {
                    Game.chosenCarNum = 2;
                }
                startClient("red");
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
            GUILayout.EndArea();
        }

        /// <summary>
        /// Immediate-mode GUI: while a join is pending it only shows the connection message,
        /// otherwise it draws the team picker when needed and the floating XP text.
        /// </summary>
        void OnGUI() {
            // Nothing else is drawn while waiting for the room.
            if (attemptingRoomConnection && PhotonNetwork.room == null) {
                Rect rt0 = new Rect(Screen.width * 0.5f - 60, Screen.height * 0.3f, 150, 50);
                // With a 14 s timeout the message appears from 11 s on, before checkConnection
                // leaves.
                if (attemptingRoomConnectionSecs >= (attemptingRoomConnectionTimeout - 3f))
                    GUI.Label(rt0, "Room is Unavailable!");
                return;
            }
            // The team picker is drawn with its own skins before the main skin is restored.
            if (isChoosingTeam) drawChoosingTeamGUI();

            GUI.skin = customSkin;


            // The timer drops by the frame time on each OnGUI call, so the text fades out after
            // about 3.5 seconds of calls.
            if (cInformKillTexture > 0) {
                cInformKillTexture -= Time.deltaTime;
                string _text = "+" + curInformKillTextureXP + "xp";
                if(curInformType!="Kill"){
                    _text = curInformType+ " "+_text;
                }
                GUIStyle style = GUI.skin.GetStyle("huge");

                float aX = 0;
                float aY = Screen.height * 0.25f;
                // Three copies give a dark shadow 4 px down and right, a dark red copy 2 px up and
                // left, and the green text on top.
                Rect rt0 = new Rect(aX + 4, aY + 4, Screen.width, Screen.height);
                style.normal.textColor = new Color(0.1f, 0.15f, 0.1f);
                GUI.Label(rt0, _text, style);
                Rect rt = new Rect(aX - 2, aY - 2, Screen.width, Screen.height);
                style.normal.textColor = new Color(0.5f, 0.0f, 0.0f);
                GUI.Label(rt, _text, style);
                Rect rt2 = new Rect(aX, aY, Screen.width, Screen.height);
                style.normal.textColor = new Color(0.4f, 1.0f, 0.4f);
                GUI.Label(rt2, _text, style);
            }
        }

        /// <summary>
        /// Starts the results coroutine; in debug results mode the winner and message are fixed
        /// first.
        /// </summary>
        public void doShowResults(string resultsMsg) {
            if(dbResultsScreen){
                g.winningTeam = "blue";
                resultsMsg = "BLUE Won most Kills! (x2 XP)";
            }
            StartCoroutine(showResults(resultsMsg));
        }

        /// <summary>
        /// Fills the results panel with one row per ranked player and then counts down to the next
        /// round. Single player outside debug mode stops after drawing and waits for the player.
        /// The rows are removed and the panel hidden before beginNextRound.
        /// </summary>
        public IEnumerator showResults(string resultsMsg) {

            if (sortedPlayerListResults == null)
                yield return null;
            // The rows below need sortThePlayerList to have filled sortedPlayerListResults.
            panelResults.SetActive(true);
            if (g.winningTeam == "red") resultsMsgTxt.color = clr_brightRed;
            else if (g.winningTeam == "blue") resultsMsgTxt.color = clr_brightBlue;
            else resultsMsgTxt.color = Color.white;
            resultsMsgTxt.text = resultsMsg;

            for (int p = 0; p < sortedPlayerListResults.Length; p++) {
                string name = (string)sortedPlayerListResults[p]["name"];
                string flags = (string)sortedPlayerListResults[p]["flags"];
				string kills = (string)sortedPlayerListResults[p]["kills"];
                string xp = (string)sortedPlayerListResults[p]["xp"];
                // Total XP is shown in thousands. Example: 12345 with xpCoef 1 gives 12.345
                // rounded to "12 k".
                string total = Mathf.RoundToInt(int.Parse((string)sortedPlayerListResults[p]["total"]) * 0.001f *Game.xpCoef) + " k";
                string level = (string)sortedPlayerListResults[p]["level"];
                string teamName = (string)sortedPlayerListResults[p]["teamName"];
                bool isClient = (bool)sortedPlayerListResults[p]["isClient"];
                Color color = Color.white;

                // Any team other than red is coloured blue.
                if (teamName == "red") color = clr_brightRed2;
                else color = clr_brightBlue2;

                Sprite spr = null;

                // spr stays null here, so the flag image keeps the prefab's sprite.
                GameObject resultsGO = (GameObject)Instantiate(playerResultPrefab);
                if (spr != null) resultsGO.transform.Find("Image_Flag").GetComponent<Image>().sprite = spr;
                resultsGO.transform.Find("Text_Rank").GetComponent<Text>().text = (p + 1) + ".";
                resultsGO.transform.Find("Text_Rank").GetComponent<Text>().color = color;
                resultsGO.transform.Find("Text_Name").GetComponent<Text>().text = name;
                resultsGO.transform.Find("Text_Name").GetComponent<Text>().color = color;

                resultsGO.transform.Find("Text_Kills").GetComponent<Text>().text = kills;
                resultsGO.transform.Find("Text_Kills").GetComponent<Text>().color = color;
                // Parses the "+N" string back to an int so commas can be added.
                int iXP = Mathf.FloorToInt(int.Parse(xp));
                resultsGO.transform.Find("Text_XP").GetComponent<Text>().text = mgExtensions.commas(iXP);
                resultsGO.transform.Find("Text_XP").GetComponent<Text>().color = color;
                resultsGO.transform.Find("Text_XPTotal").GetComponent<Text>().text = total;
                resultsGO.transform.Find("Text_XPTotal").GetComponent<Text>().color = color;
                resultsGO.transform.Find("Text_Level").GetComponent<Text>().text = level;
                resultsGO.transform.Find("Text_Level").GetComponent<Text>().color = color;

                // Passing false keeps the prefab's local layout instead of its world position.
                resultsGO.transform.SetParent(playerResultsParentTF, false);
                // The local player's row gets a quarter-opacity white background.
                if (isClient) {
                    resultsGO.GetComponent<Image>().color = new Color(1, 1, 1, 0.25f);
                }


            }

            // Single player returns here, so beginNextRound is not called by this coroutine.
            if (Game.isSinglePlayer && !dbResultsScreen) {
                print("SINGLEPLAYER: ignoring countdown, waiting for player continue");
                yield break;
            }
            // Example: waitBetweenRounds 10 gives a countdown from 10 down to 1, one second apart;
            // debug mode makes it 100.
            float countdownToNextRound = Game.waitBetweenRounds;
            if(dbResultsScreen){
                countdownToNextRound *= 10;
            }
            // Fractional values count down by whole seconds and stop once they reach zero or
            // below.
            while (countdownToNextRound > 0) {
                countdownTxt.text = "Next Round In: " + countdownToNextRound + " seconds...";

                yield return new WaitForSeconds(1f);
                countdownToNextRound -= 1;
            }

            countdownTxt.text = "";
            // Fireworks on the winning base are reset before the next round.
            if (g.winningBase)
                g.winningBase.transform.Find("Fireworks").GetComponent<FinishBox>().reset();
            // Rows are destroyed so the next round's results start from an empty list.
            playerResultsParentTF.DestroyChildren();
            panelResults.SetActive(false);

            // Debug results mode only redraws and never advances the round.
            if(!dbResultsScreen)
                g.beginNextRound();
        }

        /// <summary>
        /// Empty hook that a derived manager can override.
        /// </summary>
        public virtual void finish() {

        }
    }
}
