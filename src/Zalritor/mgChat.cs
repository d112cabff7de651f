/*
 * Runs a chat panel in two modes: on the Splash scene it polls a PHP chat endpoint and posts
 * queued lobby messages, and elsewhere it sends messages as Photon RPCs or shows locally added
 * lines. Start launches startLobbyChatUpdater, which every chatUpdateDelay seconds resets the send
 * counter and fetches both the chat text and the lobby nickname list. Outgoing lobby text builds
 * up in the static myMessagesTxt and is cleared only after a successful post. Every display change
 * goes through the messagesTxt setter, which writes the UI Text and scrolls to the bottom. Update
 * turns the Return key into focus and send actions.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic; //for List (messages)
using System.Text.RegularExpressions;

namespace Zalritor {
	public class mgChat : MonoBehaviour {
		public bool isEnabled = true;
		/// <summary>
		/// Seconds between lobby polls; its floor is also the send limit per interval, e.g. 10f
		/// lets sends 1 to 9 through and blocks the tenth.
		/// </summary>
		public float chatUpdateDelay = 10f;
		public bool allowFocusControl = true;
		
		#region Private Vars
		Game g;
		/// <summary>
		/// Static instance set in Awake; getLobbyNicknames reads isEnabled through it rather than
		/// through this.
		/// </summary>
		public static mgChat s;
		
		public bool isFocused;
		public UnityEngine.UI.Text chatText;
		public UnityEngine.UI.ScrollRect scrollRect;
		public UnityEngine.UI.InputField inputField;
		string _messagesTxt;
		/// <summary>
		/// The setter only touches the UI when chatText is assigned, so text set before the UI is
		/// wired is kept but not shown.
		/// </summary>
		public string messagesTxt { //NOTE: messagesTxt should reflect lobby ONLY!
			get {
				return _messagesTxt;
			}
			set {
				_messagesTxt = value;
				if (chatText) {
					chatText.text = _messagesTxt;
					forceScrollbarToBottom();
				}
			}
		}
		public List<string> messages = new List<string>();
		
		public GUISkin customSkin;
		
		int chatHeight;
		int chatWidth;
		int xpos;
		int ypos;
		public Vector2 size = new Vector2(0.23f, 0.55f);
		public Vector2 pos = new Vector2(0.04f, 0.01f);
		public Texture2D muteImg;
		public Vector2 muteImgPos = new Vector2(0f, 0.41f);
		
		bool isLobbyChat;
		int numSentSinceUpdate;
		public string[] lobbyNicknames;
		bool isRemovedFromLobby;
		public static bool connectedToLobby = false;
		/// <summary>
		/// Pending outgoing lobby text; each message is prefixed with "~", and SendChat turns any
		/// "~" typed by the user into "-" so the separator stays unambiguous.
		/// </summary>
		public static string myMessagesTxt = "";
		#endregion

		void Awake() {
			// With the network off this returns before s and g are set, so SendChat's RPC branch
			// would have no g.
			if (Game.netOff) {return;}
			g = Game.s;
			s = this;
			messagesTxt = "";
			connectedToLobby = false;
			
			// Disabling the component stops Update; OnJoinedRoom and OnCreatedRoom turn it back
			// on.
			if (!isEnabled) {
				enabled = false;
				return;
			}
		}

		void Start() {
			if (phpLogin.chatBanned) {
				messagesTxt = "You are banned from chat.";
			} else if (Application.loadedLevelName == "Splash") { //lobby
				isLobbyChat = true;
				connectedToLobby = true; //start getting/sending chat
				
				StartCoroutine(startLobbyChatUpdater()); //calls updater, which calls getLobbyChat and getLobbyNicknames
			}
			
			if (isLobbyChat) {
				inputField.Select ();
				inputField.ActivateInputField();
			}
		}
		
		void OnEnable() {
			print ("mgChat: OnEnable()");
			// Deferred by a second so the layout has built before scrolling.
			Invoke ("forceScrollbarToBottom", 1f);
		}
		
		void forceScrollbarToBottom() {
			// Canvases are forced before so the content size reflects new text, and after so the
			// zeroed scroll position (0 is the bottom) is applied immediately.
			UnityEngine.Canvas.ForceUpdateCanvases();
			scrollRect.verticalScrollbar.value = 0f; //scroll to bottom
			scrollRect.verticalNormalizedPosition = 0f; //scroll to bottom
			UnityEngine.Canvas.ForceUpdateCanvases();
		}

		IEnumerator startLobbyChatUpdater() {
			while (true) {
				numSentSinceUpdate = 0;
				
				// Polling only happens while logged in; otherwise the nickname list is cleared.
				if (phpLogin.logged && phpLogin.s) {
					startGetLobbyChat();
					startGetLobbyNicknames();
				} else if (SplashUI.s) {
					SplashUI.s.tLobbyNicknames.text = "";
				}
				
				yield return new WaitForSeconds(chatUpdateDelay);
			}
		}

		public void startGetLobbyChat() {
			StartCoroutine(getLobbyChat());
		}
		IEnumerator getLobbyChat() {
			if (!Game.chatEnabled) {
				messagesTxt = "";
				yield break;
			}

			WWWForm form = new WWWForm();
			form.AddField("formLogin", phpLogin.formLogin);
			form.AddField("formNickname", phpLogin.formNickname);
			form.AddField("callback", "getLobbyChat");
			
			UnityWebRequest www = UnityWebRequest.Post(phpLogin.phpChatPath+"callback.php", form);
			www.chunkedTransfer = false;
			www.useHttpContinue = false;
			yield return www.SendWebRequest();
			
			if (www.hasError()) {
				print (www.error+" > mgChat.getLobbyChat()");
				messagesTxt = "Cannot Connect";
				www.Dispose();
			} else {
				// Separators become blank lines; the text is reassigned only when it changed, so
				// an unchanged poll does not force a rescroll.
				string s = Regex.Replace(www.text(), "~", "\n\n");
				if (s != messagesTxt) {
					messagesTxt = s;
					// One frame lets the Text rebuild before scrolling, since the setter's own
					// scroll may run against the old size.
					yield return null; //wait for chatText to update
					forceScrollbarToBottom();
				}

				www.Dispose();
			}
		}

		IEnumerator sendLobbyChat() {
			numSentSinceUpdate++;
			// The counter is incremented before the check and reset only by the updater loop, so a
			// blocked attempt also counts.
			if (numSentSinceUpdate >= Mathf.FloorToInt(chatUpdateDelay)) {
				messagesTxt += "\n\n[MESSAGE BLOCKED]";
				messagesTxt += "\n\nYou are sending too many messages!";
				yield return null; //wait for chatText to update
				forceScrollbarToBottom();
				
				yield break;
			}
			
			WWWForm form = new WWWForm();
			form.AddField("callback", "sendLobbyChat");
			form.AddField("myMessagesTxt", myMessagesTxt);
			
			UnityWebRequest www = UnityWebRequest.Post(phpLogin.phpChatPath+"callback.php", form);
			www.chunkedTransfer = false;
			www.useHttpContinue = false;
			yield return www.SendWebRequest();
			
			if (www.hasError()) {
				print ("myMessagesTxt DB ERROR:" + www.error + ":" + www.text());
			} else {
				// Kept on failure, so the next send posts the unsent text together with the new
				// message.
				myMessagesTxt = ""; //this is the reset!
			}
			www.Dispose();
			
			// Fetches chat right away so the sender sees the message without waiting for the next
			// poll.
			StartCoroutine(getLobbyChat());
		}
		
		public void startAddLobbyPlayer() {
			// Unity's overloaded equality reports a destroyed component as null, so this catches
			// calls on a destroyed chat.
			if (this == null) {
				print ("WARNING: mgChat does not exist!");
			} else if (!Game.s.isPlayLevel) { //a match's player is removed from the lobby (GameManager.doStart), not added again
				StartCoroutine(addLobbyPlayer());
			}
		}
		
		IEnumerator addLobbyPlayer() {
			print("addLobbyPlayer: "+phpLogin.formNickname);
			
			//add multiplayer lobby user
			WWWForm form = new WWWForm();
			form.AddField("formLogin", phpLogin.formLogin);
			form.AddField("formNickname", phpLogin.formNickname);
			form.AddField("callback", "addLobbyPlayer");
			
			// Lobby player calls use phpPath, while chat text uses phpChatPath.
			UnityWebRequest www = UnityWebRequest.Post(phpLogin.phpPath+"callback.php", form);
			www.chunkedTransfer = false;
			www.useHttpContinue = false;
			yield return www.SendWebRequest();
			
			if (www.hasError()) {
				print ("www.error:"+www.error+" : "+www.text());
				
				www.Dispose();
				
				yield break;
			}

			startGetLobbyNicknames();
			startGetLobbyChat();
		}
		
		public void startGetLobbyNicknames() {
			StartCoroutine(getLobbyNicknames());
		}
		IEnumerator getLobbyNicknames() {
			if (mgChat.s.isEnabled == false) {
				SplashUI.s.tLobbyNicknames.text = "";
				yield break;
			}
			
			WWWForm form = new WWWForm();
			form.AddField("formLogin", phpLogin.formLogin);
			form.AddField("formNickname", phpLogin.formNickname);
			form.AddField("callback", "getLobbyNicknames");
			
			UnityWebRequest www = UnityWebRequest.Post(phpLogin.phpPath+"callback.php", form);
			www.chunkedTransfer = false;
			www.useHttpContinue = false;
			yield return www.SendWebRequest();
			
			if (www.hasError()) {
				print ("www.error:"+www.error);
				
				www.Dispose();
				
				yield break;
			}
			
			string s = www.text();
			// Splits on '~', skips empty entries and replaces spaces with underscores; "a b~c~"
			// becomes "a_b\n\nc\n\n".
			lobbyNicknames = s.Split("~"[0]);
			
			string buf = "";
			if (lobbyNicknames.Length > 0) {
				for (int i = 0; i < lobbyNicknames.Length; i++) {
					if (lobbyNicknames[i].Length > 0) {
						buf += Regex.Replace(lobbyNicknames[i], " ", "_") + "\n\n";
					}
				}
			}
			SplashUI.s.tLobbyNicknames.text = buf;
		}
		
		public void startRemoveLobbyPlayer() {
			// The flag is set before the null check, so even a skipped removal is never retried.
			if (!isRemovedFromLobby) { //don't let this get called more than once
				isRemovedFromLobby = true;
				
				//safety:
				if (this != null) {
					StartCoroutine(removeLobbyPlayer());
				}
			}
		}
		IEnumerator removeLobbyPlayer() {
			print ("removeLobbyPlayer");
			
			//remove multiplayer lobby user
			WWWForm form = new WWWForm();
			form.AddField("formLogin", phpLogin.formLogin);
			form.AddField("callback", "removeLobbyPlayer");
			
			UnityWebRequest www = UnityWebRequest.Post(phpLogin.phpPath+"callback.php", form);
			www.chunkedTransfer = false;
			www.useHttpContinue = false;
			yield return www.SendWebRequest();
			
			if (www.hasError()) {
				print ("www.error:"+www.error);
				
				www.Dispose();
				
				yield break;
			}
			
			print ("removeLobbyPlayer: DONE!");
		}
		
		public void AddMessage(string text) { //for offline purposes
			messages.Add(text);
			// Keeps only the newest 50 messages.
			if (messages.Count > 50) {
				messages.RemoveAt(0);
			}
			updateMessagesDisplay();
		}
		void updateMessagesDisplay() { //for offline purposes
			string txt = "";
			for (int i = 0; i < messages.Count; i++) {
				txt += messages[i] + "\n";
			}
			messagesTxt = txt;
			forceScrollbarToBottom();
		}

		void SendChat(PhotonTargets target) {
			string txt = inputField.text;
			inputField.text = "";
			if (txt.Length > 0) {
				txt = Regex.Replace(txt, "~", "-");
				txt = Badwords.Clean(txt, "♥");
				
				// Lobby mode queues the message for PHP; otherwise it goes over Photon, and never
				// while chat-banned.
				if (connectedToLobby) {
					if (phpLogin.formLogin == "zalritor") {
						// One specific login is tagged as admin instead of showing its level and
						// nickname.
						myMessagesTxt = myMessagesTxt + "~[ADMIN] [Warden] " + txt;
					} else {
						// Each entry takes the form "~[curLevel] [nickname] text".
						myMessagesTxt = myMessagesTxt + "~[" + phpLogin.curLevel + "] [" + phpLogin.formNickname + "] " + txt;
					}
					
					StartCoroutine(sendLobbyChat());
				} else if (PhotonNetwork.connected && !phpLogin.chatBanned) {
					g.client.netPlayer.photonView.RPC("SendChatMessage", target, "["+phpLogin.formNickname+"] "+txt);
				}
				txt = "";
			}
		}
		
		void OnLeftRoom() {
			// Leaving a room outside the lobby disables chat until a room is joined or created.
			if (Application.loadedLevelName != "Splash") {
				enabled = false;
			}
		}
		void OnJoinedRoom() {
			enabled = true;
		}
		void OnCreatedRoom() {
			enabled = true;
		}
		
		
		/// <summary>
		/// inputHadText records whether the Return press sent something, so the release only closes
		/// the field after a send.
		/// </summary>
		bool inputHadText;
		bool focusAllowed;
		void Update() {
			// Return first focuses the field; pressing it with text in the field sends.
			if (Input.GetKeyDown(KeyCode.Return)) {
				if (!inputField.isFocused) {
					inputField.Select ();
					inputField.ActivateInputField();
					focusAllowed = true;
				}
				inputHadText = inputField.text.Length > 0;
				if (inputHadText) {
					SendChat(PhotonTargets.All);
				}
			} else if (Input.GetKeyUp(KeyCode.Return)) {
				// In-match chat closes after sending; lobby chat stays focused.
				if (!isLobbyChat && inputHadText) {
					inputHadText = false;
					inputField.DeactivateInputField();
					focusAllowed = false;
				}
			}
			isFocused = inputField.isFocused;
			// Outside the lobby, focus not granted through Return (e.g. a click) is dropped and
			// the typed text cleared.
			if (!isLobbyChat && isFocused && !focusAllowed) {
				inputField.text = "";
				inputField.DeactivateInputField();
			}
		}
	}
}
