// Photon stand-in: PUN classic's PhotonNetwork, in process: one local client, a room registry in
// memory, callbacks sent as messages to the running behaviours.
// Timing: answers of the "server" (connect, create/join/leave room, disconnect) and the property-change
// and player callbacks are queued and delivered on the next frame, after its Starts (while
// isMessageQueueRunning), as the network would. Synchronous, as in PUN: the local property caches,
// Instantiate with its OnPhotonInstantiate, RPCs that run on this client (All, MasterClient when master,
// to the local player; the *ViaServer targets come back on the next frame).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Object = UnityEngine.Object;

public static class PhotonNetwork
{
	public const int MAX_VIEW_IDS = 1000;

	static ConnectionState state = ConnectionState.Disconnected;
	static bool lobby, offline;
	static Room current;
	static string version;
	internal static readonly List<Room> rooms = new List<Room>();
	internal static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
	internal static readonly List<(GameObject go, int ownerId)> instantiated = new List<(GameObject, int)>();
	static readonly List<Action> queue = new List<Action>();
	static PhotonPlayer local = new PhotonPlayer(true, -1, "");

	internal static void Init() { }

	static PhotonNetwork()
	{
		Engine.frameStart += Deliver;
		Engine.resetHooks += ResetAll;
	}

	// ---- settings held as set ----
	public static bool autoJoinLobby = true;
	public static bool automaticallySyncScene;
	public static int sendRate = 20;
	public static int sendRateOnSerialize = 10;
	public static bool isMessageQueueRunning = true;
	/// GameObjects the callbacks go to; null: every running behaviour.
	public static HashSet<GameObject> SendMonoMessageTargets;

	// ---- state ----
	public static ConnectionState connectionState => state;
	public static bool connected => state == ConnectionState.Connected;
	public static bool offlineMode
	{
		get => offline;
		set
		{
			if (value == offline) return;
			if (value && state != ConnectionState.Disconnected) { Debug.LogError("Can't start OFFLINE mode while connected!"); return; }
			offline = value;
			if (value) { state = ConnectionState.Connected; Enqueue(() => SendToAll("OnConnectedToMaster")); }
			else { Leave(); state = ConnectionState.Disconnected; }
		}
	}
	public static string gameVersion => version;
	public static bool insideLobby => lobby && current == null;
	public static bool inRoom => current != null;
	public static Room room => current;
	public static PhotonPlayer player => local;
	public static string playerName { get => local.NickName; set => local.NickName = value ?? ""; }
	public static PhotonPlayer masterClient => offline ? local : current?.players.FirstOrDefault(p => p.ID == current.masterId);
	public static bool isMasterClient => offline || (current != null && current.masterId == local.ID);
	public static PhotonPlayer[] playerList => current == null ? new[] { local } : current.players.ToArray();
	public static PhotonPlayer[] otherPlayers => current == null ? new PhotonPlayer[0] : current.players.Where(p => !p.IsLocal).ToArray();
	/// <summary>
	/// PUN's time is the Photon server's synchronized clock, so all clients share it; this stub
	/// returns local Time.realtimeSinceStartup, so the value starts near zero for each process.
	/// </summary>
	public static double time => Time.realtimeSinceStartup;

	/// The lobby's room list: visible rooms with their lobby-visible properties.
	public static RoomInfo[] GetRoomList() => insideLobby ? rooms.Where(r => r.IsVisible).Select(r => r.Listing()).ToArray() : new RoomInfo[0];

	// ---- connection ----
	public static bool ConnectUsingSettings(string gameVersion)
	{
		if (state != ConnectionState.Disconnected || offline) { Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + state); return false; }
		version = gameVersion;
		state = ConnectionState.Connecting;
		Enqueue(() =>
		{
			if (state != ConnectionState.Connecting) return;
			if (!PhotonStandIn.serverReachable)
			{
				state = ConnectionState.Disconnected;
				SendToAll("OnFailedToConnectToPhoton", DisconnectCause.ExceptionOnConnect);
				SendToAll("OnDisconnectedFromPhoton");
				return;
			}
			state = ConnectionState.Connected;
			SendToAll("OnConnectedToPhoton");
			ReachMaster();
		});
		return true;
	}

	static void ReachMaster()
	{
		if (autoJoinLobby) { lobby = true; SendToAll("OnJoinedLobby"); SendToAll("OnReceivedRoomListUpdate"); }
		else SendToAll("OnConnectedToMaster");
	}

	public static void Disconnect()
	{
		if (offline) { offline = false; Leave(); state = ConnectionState.Disconnected; Enqueue(() => SendToAll("OnDisconnectedFromPhoton")); return; }
		if (state == ConnectionState.Disconnected) return;
		state = ConnectionState.Disconnecting;
		Enqueue(() => Drop(null));
	}

	/// The connection ends: leaves the room, then OnConnectionFail (when a cause is given) and OnDisconnectedFromPhoton.
	internal static void Drop(DisconnectCause? cause)
	{
		bool wasIn = Leave();
		lobby = false;
		state = ConnectionState.Disconnected;
		if (wasIn) SendToAll("OnLeftRoom");
		if (cause.HasValue) SendToAll("OnConnectionFail", cause.Value);
		SendToAll("OnDisconnectedFromPhoton");
	}

	// ---- rooms ----
	static bool CanEnter(string what)
	{
		if (offline || (connected && current == null)) return true;
		Debug.LogError(what + " failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster.");
		return false;
	}

	public static bool CreateRoom(string roomName) => CreateRoom(roomName, null, null);
	/// <summary>
	/// typedLobby is ignored here, and every room goes into the one registry; in PUN it picks the
	/// lobby that lists the room.
	/// </summary>
	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		if (!CanEnter("CreateRoom")) return false;
		Enqueue(() =>
		{
			if (current != null || !connected) return;
			string n = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
			if (!offline && rooms.Any(r => r.Name == n)) { SendToAll("OnPhotonCreateRoomFailed", new object[] { (short)32766, "A game with the specified id already exist." }); return; }
			var r2 = new Room(n, roomOptions);
			if (!offline) rooms.Add(r2);
			Enter(r2, true);
		});
		return true;
	}

	public static bool JoinRoom(string roomName)
	{
		if (!CanEnter("JoinRoom")) return false;
		Enqueue(() =>
		{
			if (current != null || !connected) return;
			if (offline) { Enter(new Room(roomName, null), true); return; }
			Room r = rooms.FirstOrDefault(x => x.Name == roomName);
			object[] failure = r == null ? new object[] { (short)32758, "Game does not exist" }
				: !r.IsOpen ? new object[] { (short)32764, "Game closed" }
				: r.MaxPlayers > 0 && r.players.Count >= r.MaxPlayers ? new object[] { (short)32765, "Game full" } : null;
			if (failure != null) SendToAll("OnPhotonJoinRoomFailed", failure);
			else Enter(r, false);
		});
		return true;
	}

	public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		if (!CanEnter("JoinOrCreateRoom")) return false;
		Enqueue(() =>
		{
			if (current != null || !connected) return;
			Room r = offline ? null : rooms.FirstOrDefault(x => x.Name == roomName);
			if (r != null && Joinable(r)) { Enter(r, false); return; }
			if (r != null) { SendToAll("OnPhotonJoinRoomFailed", new object[] { (short)32765, "Game full or closed" }); return; }
			r = new Room(roomName, roomOptions);
			if (!offline) rooms.Add(r);
			Enter(r, true);
		});
		return true;
	}

	public static bool JoinRandomRoom() => JoinRandomRoom(null, 0);
	public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
	{
		if (!CanEnter("JoinRandomRoom")) return false;
		Enqueue(() =>
		{
			if (current != null || !connected) return;
			if (offline) { Enter(new Room("offline room", null), true); return; }
			Room r = rooms.FirstOrDefault(x => x.IsVisible && Joinable(x) && (expectedMaxPlayers == 0 || x.MaxPlayers == expectedMaxPlayers)
				&& (expectedCustomRoomProperties == null || expectedCustomRoomProperties.All(kv => Equals(x.props[kv.Key], kv.Value))));
			if (r == null) SendToAll("OnPhotonRandomJoinFailed", new object[] { (short)32760, "No match found" });
			else Enter(r, false);
		});
		return true;
	}

	static bool Joinable(Room r) => r.IsOpen && (r.MaxPlayers == 0 || r.players.Count < r.MaxPlayers);

	static void Enter(Room r, bool created)
	{
		lobby = false;
		r.Add(local);
		current = r;
		RoomListChanged();
		if (created) SendToAll("OnCreatedRoom");
		SendToAll("OnJoinedRoom");
	}

	public static bool LeaveRoom()
	{
		if (current == null) { Debug.LogWarning("PhotonNetwork.room is null. You don't have to call LeaveRoom() when you're not in one. State: " + connectionState); return false; }
		Room leaving = current;
		Enqueue(() =>
		{
			if (current != leaving) return;
			Leave();
			SendToAll("OnLeftRoom");
			if (connected && !offline) ReachMaster();
		});
		return true;
	}

	/// Takes the local client out of its room: its networked objects go, the room empties out of the registry.
	static bool Leave()
	{
		if (current == null) return false;
		foreach (var (go, _) in instantiated.ToArray()) if (go) Object.Destroy(go);
		instantiated.Clear();
		Room r = current;
		r.Remove(local);
		local.ID = -1;
		current = null;
		if (!r.players.Any()) rooms.Remove(r);
		RoomListChanged();
		return true;
	}

	// ---- networked objects ----
	public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group) => Instantiate(prefabName, position, rotation, group, null);
	/// <summary>
	/// group is ignored here; in PUN it is the interest group that the object's updates are sent
	/// in.
	/// </summary>
	public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
	{
		if (!connected || current == null) { Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. Current connectionState: " + connectionState); return null; }
		return DoInstantiate(prefabName, position, rotation, data, local, local.ID);
	}

	public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
	{
		if (!connected || current == null) { Debug.LogError("Failed to InstantiateSceneObject prefab: " + prefabName + ". Client should be in a room."); return null; }
		if (!isMasterClient) { Debug.LogError("Failed to InstantiateSceneObject prefab: " + prefabName + ". Client is not the MasterClient in this room."); return null; }
		return DoInstantiate(prefabName, position, rotation, data, local, 0);
	}

	/// Resources.Load, the copy's PhotonViews numbered and owned before its Awake, then OnPhotonInstantiate.
	internal static GameObject DoInstantiate(string prefabName, Vector3 position, Quaternion rotation, object[] data, PhotonPlayer creator, int ownerId)
	{
		GameObject prefab = Resources.Load(prefabName) as GameObject;
		if (prefab == null) { Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder (and not in a subfolder)"); return null; }
		if (prefab.GetComponent<PhotonView>() == null) { Debug.LogError("Failed to 'network-instantiate' GameObject because it's missing a PhotonView component. Prefab: " + prefabName); return null; }
		GameObject go = null;
		Engine.Build(() =>
		{
			go = (GameObject)Object.Instantiate(prefab, position, rotation);
			int creatorId = ownerId == 0 ? 0 : creator.ID;
			foreach (PhotonView v in go.GetComponentsInChildren<PhotonView>(true))
			{
				v.viewID = 0;
				v.viewID = AllocateViewID(creatorId);
				v.ownerId = ownerId;
				v.instantiationData = data;
			}
		});
		instantiated.Add((go, ownerId));
		var info = new PhotonMessageInfo(creator, (int)(time * 1000), null);
		foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>()) Messages.Call(mb, "OnPhotonInstantiate", info, true);
		return go;
	}

	/// The first free view id of the owner's range (scene views: 1..999).
	internal static int AllocateViewID(int ownerId)
	{
		int start = Math.Max(ownerId, 0) * MAX_VIEW_IDS;
		for (int i = 1; i < MAX_VIEW_IDS; i++)
			if (!views.TryGetValue(start + i, out PhotonView v) || !v) return start + i;
		Debug.LogError("AllocateViewID() failed. Out of view ids for owner " + ownerId);
		return 0;
	}

	public static void Destroy(PhotonView targetView) { if (targetView != null) Destroy(targetView.gameObject); }
	public static void Destroy(GameObject targetGo)
	{
		if (targetGo == null) return;
		PhotonView view = targetGo.GetComponent<PhotonView>();
		if (view != null && !view.isMine && !isMasterClient) { Debug.LogError("Failed to 'network-remove' GameObject. Client is neither owner nor masterClient taking over for owner who left: " + view); return; }
		instantiated.RemoveAll(e => e.go == targetGo);
		Object.Destroy(targetGo);
	}

	internal static void DestroyOwnedBy(int ownerId)
	{
		foreach (var (go, owner) in instantiated.Where(e => e.ownerId == ownerId).ToArray()) { if (go) Object.Destroy(go); instantiated.Remove((go, owner)); }
	}

	// ---- RPCs ----
	internal static void SendRpc(PhotonView view, string methodName, PhotonTargets? target, PhotonPlayer targetPlayer, object[] args)
	{
		if (!connected) { Debug.LogError("Could not execute RPC " + methodName + ". Cannot send messages when not connected. Either connect to Photon OR use offline mode!"); return; }
		if (view.viewID == 0) { Debug.LogError("Illegal view ID:0 method: " + methodName + " GO:" + view.gameObject.name); return; }
		if (current == null) Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all.");
		bool runHere, toOthers;
		if (targetPlayer != null) { runHere = targetPlayer.IsLocal; toOthers = !runHere; }
		else switch (target.Value)
		{
			case PhotonTargets.Others: case PhotonTargets.OthersBuffered: runHere = false; toOthers = true; break;
			case PhotonTargets.MasterClient: runHere = isMasterClient; toOthers = !runHere; break;
			default: runHere = true; toOthers = true; break;
		}
		if (toOthers && current != null && !offline && current.players.Any(p => !p.IsLocal))
			PhotonStandIn.rpcsToOthers.Add(new PhotonStandIn.SentRpc(view, methodName, target, targetPlayer, args));
		if (!runHere) return;
		if (target == PhotonTargets.AllViaServer || target == PhotonTargets.AllBufferedViaServer) Enqueue(() => { if (view) view.ExecuteRpc(methodName, args, local); });
		else view.ExecuteRpc(methodName, args, local);
	}

	// ---- callbacks ----
	internal static void Enqueue(Action a) => queue.Add(a);

	static void Deliver()
	{
		if (!isMessageQueueRunning || queue.Count == 0) return;
		Engine.StartPending();
		Action[] due = queue.ToArray();
		queue.Clear();
		foreach (Action a in due)
		{
			try { a(); }
			catch (Exception e) { Engine.ReportException(e); }
		}
	}

	/// Sends a PUN callback to every running behaviour (or to SendMonoMessageTargets').
	internal static void SendToAll(string message, object arg = null)
	{
		foreach (MonoBehaviour mb in Engine.Running().ToArray())
			if (mb && (SendMonoMessageTargets == null || SendMonoMessageTargets.Contains(mb.gameObject)))
				Messages.Call(mb, message, arg, arg != null);
	}

	static bool listUpdateDue;
	internal static void RoomListChanged()
	{
		if (!insideLobby || listUpdateDue) return;
		listUpdateDue = true;
		Enqueue(() => { listUpdateDue = false; if (insideLobby) SendToAll("OnReceivedRoomListUpdate"); });
	}

	/// Property keys PUN sends: the string ones.
	internal static Hashtable Cleaned(Hashtable h)
	{
		var c = new Hashtable();
		foreach (var kv in h) if (kv.Key is string) c[kv.Key] = kv.Value;
		return c;
	}

	internal static void MergeInto(Hashtable target, Hashtable changes)
	{
		foreach (var kv in changes) { if (kv.Value == null) target.Remove(kv.Key); else target[kv.Key] = kv.Value; }
	}

	internal static void ResetAll()
	{
		queue.Clear(); listUpdateDue = false; rooms.Clear(); views.Clear(); instantiated.Clear();
		state = ConnectionState.Disconnected; lobby = offline = false; current = null; version = null;
		local = new PhotonPlayer(true, -1, "");
		autoJoinLobby = true; automaticallySyncScene = false; isMessageQueueRunning = true;
		sendRate = 20; sendRateOnSerialize = 10; SendMonoMessageTargets = null;
		PhotonStandIn.ResetState();
	}
}
