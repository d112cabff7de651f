/*
 * Handles the account login for multiplayer. An immediate-mode form collects login, password and
 * nickname, and a coroutine posts them to a PHP script whose address is built from the GameData
 * host settings. The reply text decides whether the player is logged in. Most state is static, so
 * other code reads login, XP, rank and currency directly, and updateXPstats recomputes level,
 * currency and rank after XP changes. FixedUpdate keeps retrying the Photon connection and returns
 * to the Splash scene when it gives up, and OnGUI hides the form until Photon is connected.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;

namespace Zalritor
{
	public class phpLogin : MonoBehaviour {

		public bool playAsGuestEnabled = true;
		public bool countryDataEnabled = true;

		/// <summary>
		/// Awake resets this to false, so the idnet branches in OnGUI and Login run only if other
		/// code sets it after Awake.
		/// </summary>
		public static bool useIdNet = false;
		[HideInInspector]  public bool newIdNetAccount = false;
		
		/// <summary>
		/// Set in single player or by a successful login; while true, OnGUI draws nothing.
		/// </summary>
		public static bool logged = false;
		/// <summary>
		/// Holds the first '~' field of a guest reply; when non-empty it is sent instead of
		/// formLogin for country and, with an empty formLogin, rank requests, and it stops
		/// savedLogin being stored.
		/// </summary>
		public static string loggedWithIP = "";
		public static bool isGuest = false;
		/// <summary>
		/// While true, OnGUI shows only the status box; Login sets it during a request and leaves
		/// it set after a success or a ban.
		/// </summary>
		public static bool lockForms = false;
		public static int curXP = 0;
		public static int initXP = 0;
		/// <summary>
		/// Starts at -1 so that the first updateXPstats after a reset sees a changed XP and
		/// requests a rank.
		/// </summary>
		public static int updateXPstats_prevXP = -1;
		/// <summary>
		/// Third '~' field of a login reply; the value 1 marks the player as chat banned.
		/// </summary>
		public static int accountStatusNum = 0;
		public static bool chatBanned = false;
		
		public static string formLogin = "";
		public static string formNickname = "";
		public static string formPassword = "";
		public static string hash = "YOUR_LOGIN_HASH";
		public static string savedLogin = "";
		public  Rect playasguestBtnRect = new Rect(0, 135, 300, 28);
		public  Rect quitBtnRect = new Rect(0, 145, 300, 28);

		public int width = 250;
		public int formTextWidth = 300;
		public int height = 170;
		public float statusBoxX = 1.0f;
		public float statusBoxXidnet = 1.14f;
		public float statusBoxY = 0.50f;	//0.5 * height of window = 50% of screen height 
		private Game g;
		public float PanelX;
		public float PanelY;
		public MainMenuControler mainRef;
		public GUISkin customSkin;
		
		//form window types:
		public string guiMode = "login";
		
		[HideInInspector]public string formText = "";
		private WWW www;
		/// <summary>
		/// Checked only when creating an account; Sign In only needs more than three characters.
		/// </summary>
		private int minPasswordLength = 5;
		
		string assignNickname = "";
		public static int curLevel = 0;
		public static int curRank = 0;
		public static int xp = 0;
		public static int xpNeeded = 0;
		public static int curMotorBucks = 0;
		public static int totalMotorBucks = 0;
		public static int curTecsiBucks = 0;
		
		public static int playerIDnum = 0;
		
		public static string phpPath;
		public static string phpChatPath;
		public static string URL_reportPlayer;
		public static string URL_playerUpdate;
		public static string URL_getLeaders;
		public static string URL_getRank;
		public static string URL_playerSetCountryCode;
		
		/// <summary>
		/// Counts consecutive FixedUpdate steps spent disconnected; reaching 700 returns to the
		/// Splash scene.
		/// </summary>
		private int cPhotonConnectAttempt = 0;
		
		public static phpLogin _phpLogin;
		public static SplashUI splashUI;
		
		public static phpLogin s;
		
		private bool waitingForPhotonConnect = false;
		/// <summary>
		/// Time.time of the last posted login, used to space attempts at least five seconds apart;
		/// zero means no spacing.
		/// </summary>
		private float timeOfLastLoginAttempt;
		
		/// <summary>
		/// Builds every PHP endpoint from host, title and folder; for example host h, title T and
		/// folder p give h/games/T/p/getRank.php. The static methods reach this component through s
		/// and _phpLogin.
		/// </summary>
		void Awake () {
			s = this;
			useIdNet = false;
			phpPath = GameData.s.settings.host + "/games/" + Game.title + "/" + Game.phpFolder + "/";
			phpChatPath = phpPath;

			URL_reportPlayer = phpPath + "reportPlayer.php";
			URL_playerUpdate = phpPath + "playerUpdate.php";
			URL_getLeaders = phpPath + "getLeaders.php";
			URL_getRank = phpPath + "getRank.php";
			URL_playerSetCountryCode = phpPath + "playerSetCountryCode.php";
			guiMode = "login";
			newIdNetAccount = false;
			
			_phpLogin = FindObjectOfType(typeof(phpLogin)) as phpLogin;
			splashUI = FindObjectOfType(typeof(SplashUI)) as SplashUI;
			
			if (useIdNet) guiMode = "loginIDNET";
			g = Game.s;
		}
		
		void Start () {
			init();
		}
		
		/// <summary>
		/// Single player skips the server and marks the player as a logged guest; otherwise the
		/// welcome text is shown. A random name "Noob 1" to "Noob 9998" becomes the Photon name
		/// until a login replaces it.
		/// </summary>
		public void init () {
			print("useIdNet=" + useIdNet);
			if (Game.isSinglePlayer) {
				phpLogin.logged = true;
				print("logged=" + phpLogin.logged);
				phpLogin.isGuest = true;
			} else {
				showWelcome();
			}
			if (useIdNet == false) {
				formLogin = PlayerPrefs.GetString("savedLogin");
			}
			assignNickname = "Noob " + UnityEngine.Random.Range(1,9999);
			PhotonNetwork.playerName = assignNickname;
			// logout calls init again, so the lobby player is added here only when still logged,
			// as in single player.
			if (phpLogin.logged) mgChat.s.startAddLobbyPlayer();
		}
		
		void showWelcome () {
			
			formText = "\nWelcome to " + Game.title + " !";
		}
		
		/// <summary>
		/// A connect request goes out on the first disconnected step and then on every 30th step
		/// (30, 60, ...), and only while the state is Disconnected. Step 700 disconnects and loads
		/// the Splash scene.
		/// </summary>
		void FixedUpdate () {
			if (Game.isSinglePlayer) return;
			
			if (!PhotonNetwork.connected) {
				cPhotonConnectAttempt += 1;
				if (cPhotonConnectAttempt == 700) {
					if (PhotonNetwork.connectionState != ConnectionState.Disconnecting) {
						PhotonNetwork.Disconnect();
					}
					UnityEngine.SceneManagement.SceneManager.LoadScene("Splash");
				} else {
					if (PhotonNetwork.connectionState != ConnectionState.Connecting &&
					PhotonNetwork.connectionState != ConnectionState.InitializingApplication &&
					PhotonNetwork.connectionState != ConnectionState.Disconnecting &&
					(cPhotonConnectAttempt <= 1 || cPhotonConnectAttempt % 30 == 0) &&
					PhotonNetwork.connectionState == ConnectionState.Disconnected) {
						PhotonNetwork.ConnectUsingSettings(Game.gameVersion);
					}
				}
			} else {
				// Any connected step resets the count, so only an unbroken disconnected stretch
				// leads back to Splash.
				cPhotonConnectAttempt = 0;
			}
		}
		
		/// <summary>
		/// Uses the email as both login and password and starts Login directly, without the form.
		/// </summary>
		public void initializeIDnetUser (string _email, string _nickname) {
			formText = "\n...Connecting...";
			formLogin = _email;
			formPassword = _email;
			formNickname = _nickname;
			PlayerPrefs.SetString("nickname", _nickname);
			StartCoroutine(Login());
		}
		
		/// <summary>
		/// Runs several times per frame; enterPress reads the raw KeyDown event so that Return acts
		/// like Sign In.
		/// </summary>
		void OnGUI () {
			if (logged) return;
			if (Game.isSinglePlayer) return;
				
			bool enterPress = (Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.Return);
			
			GUI.depth = 1;
			GUI.skin = customSkin;
			
			float xMod = statusBoxX;
			// Centres the status box on statusBoxX times the screen width and places it height
			// pixels below statusBoxY of the screen height; for example, a 1000-pixel screen with
			// formTextWidth 300 gives x = 350.
			GUILayout.BeginArea(new Rect((((Screen.width * xMod)) - formTextWidth) / 2, Screen.height*statusBoxY+height, formTextWidth, height/3));
				GUI.skin.textArea.alignment = TextAnchor.MiddleCenter;
				GUILayout.TextArea(formText, GUILayout.Width(formTextWidth), GUILayout.Height(height/3));
			GUILayout.EndArea();

			// Until Photon connects, the status box shows the connection state and the form is not
			// drawn; the welcome text comes back on the first connected pass.
			if (!PhotonNetwork.connected) {
				waitingForPhotonConnect = true;
				formText = "\n" + PhotonNetwork.connectionState;
				return;
			} else {
				cPhotonConnectAttempt = 0;
				if (waitingForPhotonConnect) {
					waitingForPhotonConnect = false;
					showWelcome();
				}
			}
			// While a request runs, or after success or a ban, only the status box stays visible.
			if (lockForms) return;			
			
			GUI.skin.textArea.alignment = TextAnchor.MiddleLeft;
			GUILayout.BeginArea(new Rect(PanelX + (Screen.width - width) / 2, PanelY + Screen.height*statusBoxY, width, height));
				GUILayout.BeginVertical("");
					switch (guiMode) {
						case "login":
							GUILayout.Space(20);
							if (!useIdNet) {
								GUILayout.BeginHorizontal();
									GUILayout.Label("Login:", GUILayout.Width(width/3));
									formLogin = GUILayout.TextArea(formLogin, 24);
									// After each edit, removes every character except ASCII
									// letters, digits and spaces; the text area caps input at 24
									// characters.
									formLogin = Regex.Replace(formLogin, "[^a-zA-Z0-9 ]", "");
								GUILayout.EndHorizontal();
								GUILayout.BeginHorizontal();
									GUILayout.Label("Pass:", GUILayout.Width(width/3));
									formPassword = GUILayout.TextArea(formPassword, 24, GUILayout.Height(25));
									formPassword = Regex.Replace(formPassword, "[^a-zA-Z0-9 ]", "");
								GUILayout.EndHorizontal();
								GUILayout.BeginHorizontal();
									if (GUILayout.Button("New Account", GUILayout.Width(width/2))) {
										guiMode = "newAccount";
										formText = "\nEnter a new Login and Password.";
									}
									if (enterPress || GUILayout.Button("Sign In")) {
										// Sign In needs at least four characters; for example,
										// "abc" shows the prompt instead of starting Login.
										if (formPassword.ToCharArray().Length <= 3) {
											formText = "\nPlease enter your Password!";
										} else {
											StartCoroutine(Login());
										}
									}
								GUILayout.EndHorizontal();
							} else {
								GUILayout.BeginHorizontal();
									GUILayout.Label("Login:", GUILayout.Width(width/2));
									formLogin = GUILayout.TextArea(formLogin, 24);
									formLogin = Regex.Replace(formLogin, "[^a-zA-Z0-9 ]", "");
								GUILayout.EndHorizontal();
								GUILayout.BeginHorizontal();
									GUILayout.Label("Pass:", GUILayout.Width(width/2));
									// The idnet form masks the password with '*' but applies the
									// same character filter.
									formPassword = GUILayout.PasswordField(formPassword, "*"[0], 24, GUILayout.Height(25));
									formPassword = Regex.Replace(formPassword, "[^a-zA-Z0-9 ]", "");
								GUILayout.EndHorizontal();
								GUILayout.BeginHorizontal();
									if (GUILayout.Button("New Account", GUILayout.Width(width/2))) {
										guiMode = "newAccount";
										formText = "\nEnter a new Login and Password.";
									}
									if (enterPress || GUILayout.Button("Sign In")) {
										if (formPassword.ToCharArray().Length <= 3) {
											formText = "\nPlease enter your Password!";
										} else {
											StartCoroutine(Login());
										}
									}
								GUILayout.EndHorizontal();
							}
							// The guest button appears only while the password box is empty and
							// outside the idnet form; it uses the fixed playasguestBtnRect instead
							// of the layout.
							if (playAsGuestEnabled && formPassword.ToCharArray().Length == 0) {
								GUILayout.Space(20);
								if (!useIdNet && GUI.Button (playasguestBtnRect, "Play as Guest")) {
									playAsGuest();
								}
							}
						break;
						case "newAccount":
							if (!useIdNet) {
								GUILayout.Space(10);
								GUILayout.BeginHorizontal();
									GUILayout.Label("Login:", GUILayout.Width(width/3));
									formLogin = GUILayout.TextArea(formLogin, 24);
									formLogin = Regex.Replace(formLogin, "[^a-zA-Z0-9 ]", "");
								GUILayout.EndHorizontal();
								GUILayout.BeginHorizontal();
									GUILayout.Label("Pass:", GUILayout.Width(width/3));
									formPassword = GUILayout.TextArea(formPassword, 24, GUILayout.Height(25));
									formPassword = Regex.Replace(formPassword, "[^a-zA-Z0-9 ]", "");
								GUILayout.EndHorizontal();
								GUILayout.BeginHorizontal();
									GUILayout.Label("Nickname:", GUILayout.Width(width/3));
									assignNickname = GUILayout.TextArea(assignNickname, g.nicknameMaxChars);
									// Each edit of more than one character passes through
									// Badwords.CleanNickname. A result that trims to under three
									// characters is wrapped in dashes, so a cleaned "ab" becomes
									// "-ab-". An empty result clears the field and leaves
									// formNickname unchanged.
									if (GUI.changed && assignNickname.Length > 1) {
										assignNickname = Badwords.CleanNickname(assignNickname);
										if (assignNickname.Length > 0) {
											string filteredNickname = assignNickname.Trim();
											if (filteredNickname.Length < 3) filteredNickname = "-" + assignNickname + "-";
											formNickname = filteredNickname;
											PlayerPrefs.SetString("nickname", filteredNickname);
										} else {
											assignNickname = "";
										}
									}
								GUILayout.EndHorizontal();
							}
							
							GUILayout.Space(20);
							GUILayout.BeginHorizontal();
								if (GUILayout.Button("Cancel")) {
									formText = "\nPlease Login or Create an Account";
									guiMode = "login";
								}
								if (GUILayout.Button("Create Account")) {
									// Creating an account needs minPasswordLength characters;
									// Login then posts guiMode "newAccount" and skips the
									// five-second spacing.
									if (formPassword.ToCharArray().Length < minPasswordLength) {
										formText = "PROBLEM!\nPassword must be at least " + minPasswordLength + " characters!";
									} else {
										StartCoroutine(Login());
									}
								}
							GUILayout.EndHorizontal();
							
						break;
						
					}
					
				GUILayout.EndVertical();
			GUILayout.EndArea();
			
		}
		
		/// <summary>
		/// Clears the form and starts a login that sends the fixed Guest credentials with
		/// requestNickname; the server's reply fills loggedWithIP.
		/// </summary>
		public void playAsGuest () {
			curXP = 0;
			formLogin = "";
			formPassword = "";
			lockForms = true;
			isGuest = true;
			StartCoroutine(Login());
		}
		
		public void startLogin () {
			StartCoroutine(Login());
		}
		
		/// <summary>
		/// Posts the form to playerLogin.php and interprets the reply text. A reply containing '~'
		/// is a player record and means success; any other text is matched against status words.
		/// Some branches start Login again, so several runs can queue behind the five-second
		/// spacing.
		/// </summary>
		IEnumerator Login () {
			print("Login()");
			formText = "\n...Connecting...";
			if (phpLogin.logged) {
				print("WARNING:  Already logged in!  (ABORT)");
				splashUI.updateUI ();
				splashUI.showLobby();
				yield break;
			}
			
			lockForms = true;
			// Apart from account creation, a new attempt waits until five seconds have passed
			// since the previous one, rechecking every second; a retry 3 s after the last attempt
			// waits about 2 s more.
			if (guiMode != "newAccount") {
				//limit time between login attempts:
				while (timeOfLastLoginAttempt > 0 && (Time.time - timeOfLastLoginAttempt) < 5) {
					print("WAITING FOR 5 SECONDS BEFORE CALLING ANOTHER LOGIN()...");
					formText = "\n...Connecting...";
					yield return new WaitForSeconds(1.0f);
				} 
			}
			timeOfLastLoginAttempt = Time.time;
      WWWForm form = new WWWForm(); //here you create a new form connection
			form.AddField("hash", hash);
			if (isGuest) {
				form.AddField("formLogin","Guest");
				form.AddField("formPassword","Guest");
				form.AddField("requestNickname","1");
			} else {
				form.AddField("formLogin",formLogin);
				form.AddField("formPassword",formPassword);
				form.AddField("formNickname", formNickname);
				print("AddField:formNickname=" + formNickname);
			}
			// A pending idnet account creation overrides guiMode for this one post and is then
			// cleared.
			if (newIdNetAccount) {
				form.AddField("guiMode","newAccount");
				newIdNetAccount = false;
			} else {
				form.AddField("guiMode",guiMode);
			}
			print(phpPath + "playerLogin.php");
			var www = UnityWebRequest.Post(phpPath + "playerLogin.php", form);
			www.chunkedTransfer=false;
			www.useHttpContinue=false;
			yield return www.SendWebRequest();
			
			print("www.downloadHandler.text=" + www.downloadHandler.text);
			// Forms unlock on any reply; the success and ban paths lock them again.
			lockForms = false;
			//check if there was a error downloading the data
			if (www.hasError()) {
				print("www.error=" + www.error + "   :   www.text()=" + www.text());
				formText = "Cannot Connect! (Sorry)\nEmail support at: support@game-studio.example\n";
				isGuest = false; //the next Sign In sends the typed login, not the guest's
				www.Dispose();
				yield break;
			}
			// readSavedPlayerData returns true for any reply containing '~', so the separator
			// alone selects this branch.
			if (readSavedPlayerData(www.text())) {
				// Guests skip storing savedLogin, since their login is the server-assigned
				// loggedWithIP.
				if (loggedWithIP.Length == 0) PlayerPrefs.SetString("savedLogin", formLogin);
				if (formNickname.Length > 0) formText = "Welcome Back, " + formNickname + "!";
				else formText = "";
				formText += "\n\n...Connecting...";

				lockForms = true;
				  yield return new WaitForSeconds(1.0f);
				//close window after 1.0 second....
				if (isGuest) {
					// A guest reply of seven or more characters is accepted: its first field
					// becomes login and password, and the guest flag is cleared so later requests
					// use it as a normal account.
					if (www.text().Length >= 7) {
						www.Dispose();
						phpLogin.formLogin = phpLogin.loggedWithIP;
						phpLogin.formPassword = phpLogin.loggedWithIP;
						Game.login = phpLogin.loggedWithIP;
						phpLogin.logged = true;
						phpLogin.isGuest = false;
						timeOfLastLoginAttempt = 0;
					} else {
						if (www.text() == "banned") {
							formText = "PROBLEM!\nYou have been banned!\nContact: support@game-studio.example";
							phpLogin.isGuest = false;
							phpLogin.logged = false;
							phpLogin.loggedWithIP = "";
							lockForms = true;
							yield break;
						} else {
							print("WARNING: www.text()=="+ www.text());
							phpLogin.loggedWithIP = "";
						}
					}
				} else {
					phpLogin.logged = true;
					phpLogin.isGuest = false;
					Game.login = phpLogin.formLogin;
				}
				// Every accepted login continues with XP stats, the country code, the lobby entry
				// and the splash UI.
				phpLogin.updateXPstats();
				StartCoroutine(savePlayerCountryCode());
				
				mgChat.s.startAddLobbyPlayer();
				if (splashUI) {
					splashUI.updateUI ();
					splashUI.showLobby();
				} 
				yield break;
			} else {
				print("readSavedPlayerData returned false!");
				print("formNickname=" + formNickname);
				
				//player does NOT exist?
				if (www.text() == "banned") {
					formText = "PROBLEM!\nYou have been banned!\nContact: support@game-studio.example";
					phpLogin.isGuest = false;
					phpLogin.logged = false;
					phpLogin.loggedWithIP = "";
					lockForms = true;
					yield break;
				} else if (www.text() == "missingLoginOrPass") {
					formText = "PROBLEM!\nYou must enter your Login and Password!";

				} else if (www.text() == "wrongPassword") {
					formText = "PROBLEM!\nYour Login or Password is wrong!";
					formPassword="";
					
				} else if (www.text() == "noAccount") {
					// With idnet, an unknown login becomes an account creation by starting Login
					// again with guiMode "newAccount".
					if (useIdNet) {
						print("noAccount, so Create new account:" + formLogin + ":" + formNickname);
						guiMode = "newAccount";
						startLogin ();
						yield break;
					} else {
						formPassword="";
						formText = "PROBLEM!\nWe cannot find that Login.\nHave you created an account?";
					}
				} else if (www.text() == "createdIPAccount") {
					// Starts a regular login with isGuest cleared, so the next post sends
					// formLogin and formPassword instead of the Guest credentials.
					guiMode = "login";
					isGuest = false;
					www.Dispose();
					StartCoroutine(Login());
					yield break;
				} else if (www.text() == "createdAccount") {
					// Stores login and nickname, waits a second, then marks the player logged in
					// and updates stats and country. This path neither adds the lobby player nor
					// updates the splash UI.
					formText = "\nWelcome To " + Game.title + "!";
					PlayerPrefs.SetString("savedLogin", formLogin);
					PlayerPrefs.SetString("nickname", formNickname.Trim());
					curXP = 0;
					if (formLogin != null && formLogin.Length > 0) {
						PhotonNetwork.playerName = formLogin;
					}
					lockForms = true;
					yield return new WaitForSeconds(1.0f);
					phpLogin.logged = true;
					phpLogin.isGuest = false;
					phpLogin.updateXPstats();
					StartCoroutine(savePlayerCountryCode());
				} else if (www.text() == "accountAlreadyExists") {
					formText = "PROBLEM!\nThat Login ID already exists!\n(Please choose another)";
				} else if (www.text() == "nicknameTaken") {
					formText = "PROBLEM!\nNickname \"" + formNickname + "\" already exists!\n(Please choose another)";
					// Clears the taken nickname both in memory and in PlayerPrefs so that it is
					// not sent again.
					formNickname = "";
					PlayerPrefs.SetString("nickname", "");
				} 
				www.Dispose();
				yield break;

			}
			
		}
		
		/// <summary>
		/// Resets all XP and rank state, then parses a reply of the form nickname~xp~status. For
		/// example, "Ace~1200~1" gives nickname Ace, initXP 1200 and chatBanned true. A reply
		/// without '~' returns false and leaves the reset values in place.
		/// </summary>
		bool readSavedPlayerData (string webdata) {
			curXP = 0;
			xp = 0;
			xpNeeded = 0;
			initXP = 0;
			curRank = 0;
			Game.curRank = curRank;
			curLevel = 0;
			Game.curPlayerLevel = curLevel;
			updateXPstats_prevXP = -1;
			
			// The Photon name is set to formLogin before parsing, even for replies that are later
			// rejected.
			PhotonNetwork.playerName = formLogin;

			string[] values = webdata.Split("~"[0]);
			if (values.Length > 1) {
				if (values[0] != null && values[0].Length > 0) {
					if (isGuest) {
						// For guests the first field is the account login; a non-empty third field
						// is the nickname and is blanked so that it is not parsed as status below.
						phpLogin.loggedWithIP = values[0];
						
						if (values.Length >= 3 && values[2].Length > 0) {
							assignNickname = values[2];
							values[2] = "";
						}
						formNickname = assignNickname;
						PlayerPrefs.SetString("nickname", assignNickname);
					} else {
						if (useIdNet) {
							// With idnet, the locally chosen nickname replaces the server's first
							// field.
							values[0] = formNickname;
						}
						PlayerPrefs.SetString("nickname", values[0]);
						formNickname = values[0];
						print ("values[0]=" + values[0]);
					}
					
				} else {
					print("WARNING!  nickname data is missing!");
				}
				if (values.Length > 1 && values[1].Length > 0) {
					initXP = int.Parse(values[1]);
					print ("FOUND initXP:" + initXP);
					curXP = initXP;
					updateXPstats();
					if (values.Length > 2 && values[2].Length > 0) {
						accountStatusNum = int.Parse(values[2]);
						chatBanned = (accountStatusNum == 1);
						print("accountStatusNum=" + accountStatusNum);
						print("chatBanned=" + chatBanned);
					}
				} else {
					initXP = 0;
					print("xp data is missing! RESET initXP=" + initXP);
				} 
				return true;
			} else {
				print("No Values found for:" + loggedWithIP);
				print ("webdata=" + webdata);
				print ("values.Length=" + values.Length);
				return false;
			}
		}
		
		/// <summary>
		/// Posts the login, or loggedWithIP when formLogin is empty, to getRank.php and stores the
		/// integer reply as curRank and Game.curRank.
		/// </summary>
		public static IEnumerator UpdateRank () {
			WWWForm form = new WWWForm();
			if (phpLogin.formLogin.Length == 0 && phpLogin.loggedWithIP.Length > 0) {
				form.AddField("loginName", phpLogin.loggedWithIP);
			} else {
				form.AddField("loginName", phpLogin.formLogin);
				print("getRank for: " + phpLogin.formLogin);
			}
			var www = UnityWebRequest.Post(phpLogin.URL_getRank, form);
			www.chunkedTransfer=false;
			www.useHttpContinue=false;

			yield return www.SendWebRequest();
			if (www.hasError()) {
				print("" + www.error);
			} 
			else {
				int result = int.Parse(www.text());
				www.Dispose();
				curRank = result;
				Game.curRank = curRank;
				if (splashUI) {
					splashUI.updateUI ();
				} 
			}	
		}
		
		/// <summary>
		/// Clears session flags, password and XP, and also the login for IP-based guests. init then
		/// reloads savedLogin from PlayerPrefs and picks a new Noob name.
		/// </summary>
		public static void logout () {
			formPassword = "";
			isGuest = false;
			logged = false;
			lockForms = false;
			initXP = 0;
			if (phpLogin.loggedWithIP.Length > 0) {
				phpLogin.loggedWithIP = "";
				phpLogin.formLogin = "";
				phpLogin.savedLogin = null;
			}
			Game.login = "";
			phpLogin._phpLogin.init();
			splashUI.init();
			phpLogin._phpLogin.guiMode = "login";
		}
		
		/// <summary>
		/// Derives level and currency from curXP and passes them to Game, the client and the splash
		/// UI. A rank request goes out only in multiplayer, when XP differs from the previous call,
		/// and when a login component exists.
		/// </summary>
		public static void updateXPstats () {
			if (formLogin == "Guest") {
				print("ABORT updateXPstats, waiting for formLogin...");
				return;
			}
			xp = curXP;
			xpNeeded = Game.calcXPNeededForNextLevel();
			curLevel = Game.calcLevel(xp);
			
			if (!Game.isSinglePlayer && curXP != updateXPstats_prevXP && phpLogin._phpLogin != null) {
				phpLogin._phpLogin.StartCoroutine(UpdateRank());
			}
			updateXPstats_prevXP = xp;
			
			// Currency is startCash plus bucksPerLevel times the triangular number of the level;
			// for example, level 4 gives startCash + 10 × bucksPerLevel.
			totalMotorBucks = Game.startCash + Mathf.FloorToInt(curLevel * (curLevel + 1) / 2) * Game.bucksPerLevel;

			curMotorBucks = 0;
			// With a chosen car, spending above the total resets that car's upgrades to zero, but
			// curMotorBucks keeps the negative value until the next call.
			if (Game.chosenCarNum > 0) {
				curMotorBucks = totalMotorBucks - getTotalBucksSpent();
				if (curMotorBucks < 0) {
					print("RESETTING UPGRADES!");
					resetCurUpgrades();
				}
			}
			
			Game.curPlayerLevel = curLevel;
			Game g = Game.s;
			if (g != null && g.client != null) g.client.assignLevel(xp);
			
			if (splashUI) splashUI.updateUI ();
		}
		
		/// <summary>
		/// Sums the cost of every level bought for each upgrade of the chosen car; a stored level 3
		/// adds costForUpgrade(2), (1) and (0). Keys are formLogin.car.index for indexes 1 to
		/// totalUpgrades, and missing keys read 0.
		/// </summary>
		public static int getTotalBucksSpent () {
			int value = 0;
			for (int i=1; i<=Game.totalUpgrades; i++) {
				string assignID = formLogin + "." + Game.chosenCarNum + "." + i;
				int bottom = 0;
				int curUpgradeLevel = PlayerPrefs.GetInt(assignID);
				for (int j=bottom+curUpgradeLevel; j>bottom; j--) {
					value += Game.costForUpgrade(j-1);
				}
			}
			return value;
		}
		
		
		
		/// <summary>
		/// Zeroes the same keys that getTotalBucksSpent reads, for the current login and car only.
		/// </summary>
		public static void resetCurUpgrades () {
			for (int i=1; i<=Game.totalUpgrades; i++) {
				string assignID = formLogin + "." + Game.chosenCarNum + "." + i;
				PlayerPrefs.SetInt(assignID, 0);
			}
		}
		
		/// <summary>
		/// Serialises the chosen car's upgrade levels as dot-terminated numbers, such as "2.0.1."
		/// for three upgrades. It refreshes stats first, which may reset those levels.
		/// </summary>
		public static string getUpgradesTxt(){
			string value = "";
			updateXPstats();
			for (int i=1; i<=Game.totalUpgrades; i++) {
				string assignID = formLogin +  "." + Game.chosenCarNum + "." + i;
				value += PlayerPrefs.GetInt(assignID) + ".";
			}
			return value;
		}
		
		/// <summary>
		/// Reverses getUpgradesTxt: splitting "2.0.1." on dots yields 2, 0 and 1 plus an empty
		/// trailing piece that is never read. The text must hold at least totalUpgrades numeric
		/// pieces.
		/// </summary>
		public static int[] getUpgradesList(string upgradesTxt) {
			int[] values = new int[Game.totalUpgrades];
			for (int i=1; i<=Game.totalUpgrades; i++) {
				string vString = upgradesTxt.Split("."[0])[i-1];
				values[i-1] = int.Parse(vString);
			}
			return values;
		}
		
		
		/// <summary>
		/// Sends the stored two-letter CountryCode with the login, preferring loggedWithIP, to
		/// playerSetCountryCode.php. Any other length skips the request, and errors are only
		/// printed.
		/// </summary>
		private IEnumerator savePlayerCountryCode () {
			if (!countryDataEnabled) yield break;

			string countryCodeTxt = PlayerPrefs.GetString("CountryCode").Trim();
			if (countryCodeTxt.Length != 2) {
				print("WARNING: countryCodeTxt:" + countryCodeTxt + " is missing.  (ABORT)");
				yield break;
			}
			
			WWWForm form = new WWWForm();
			if (phpLogin.loggedWithIP.Length > 0) {
				form.AddField("login", phpLogin.loggedWithIP);
			} else {
				form.AddField("login", formLogin);
			}
			form.AddField("countryCode", countryCodeTxt);

			var www = UnityWebRequest.Post(URL_playerSetCountryCode, form);
			www.chunkedTransfer=false;
			www.useHttpContinue=false;
			yield return www.SendWebRequest();
			if (www.hasError()) {
				print("countryCode DB ERROR:" + www.error + ":" + www.text());
			}
			
		}
		
		/// <summary>
		/// Builds a login from name, nickname and an ID kept per name and nickname pair. On first
		/// use it generates and stores a 20-hex-character password and an ID from 100000 to 999998.
		/// For example, name "a", nickname "b" and ID 123456 give formLogin "ab123456".
		/// </summary>
		public static void assignLogin (string name, string nick) {
			 print("assignLogin> name=" + name + "  nick=" + nick);
			 phpLogin.formNickname = nick;
			 phpLogin.formPassword = PlayerPrefs.GetString(name + nick + "-pass", ""); //a secret kept with the account's ID, not the public nickname
			 if (phpLogin.formPassword.Length == 0) {
			 	phpLogin.formPassword = Guid.NewGuid().ToString("N").Substring(0, 20);
				PlayerPrefs.SetString(name + nick + "-pass", phpLogin.formPassword);
			 }
			 phpLogin.playerIDnum = PlayerPrefs.GetInt(name + nick + "-ID" , 0);
			 if (phpLogin.playerIDnum == 0) {
			 	phpLogin.playerIDnum = UnityEngine.Random.Range(100000, 999999);
				PlayerPrefs.SetInt(name + nick + "-ID" , phpLogin.playerIDnum);
			 }
			 PlayerPrefs.SetString("name", name);
			 PlayerPrefs.SetString("nickname", nick);
			 PhotonNetwork.playerName = nick;
			 phpLogin.formLogin = name + nick + phpLogin.playerIDnum;
		}
		
		
	}
}
