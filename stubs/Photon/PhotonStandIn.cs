// Photon stand-in: the stand-in API (not PUN's) that plays the other clients: remote players joining
// and leaving, their networked objects and RPCs, rooms made by others, a refused connection.
// Its calls stand for the arrival of the network's message: state changes at once, the callbacks
// (OnPhotonPlayerConnected, ...) come at the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public static class PhotonStandIn
{
	/// An RPC that went to other clients (recorded only: no other client runs here).
	public sealed class SentRpc
	{
		public readonly PhotonView view;
		public readonly string method;
		public readonly PhotonTargets? target;
		public readonly PhotonPlayer player;
		public readonly object[] args;
		internal SentRpc(PhotonView view, string method, PhotonTargets? target, PhotonPlayer player, object[] args) { this.view = view; this.method = method; this.target = target; this.player = player; this.args = args; }
		public override string ToString() => method + " -> " + (player != null ? player.ToString() : target.ToString()) + " (" + string.Join(", ", args) + ")";
	}

	/// The RPCs sent to others (targets Others, All, MasterClient when the master is remote, a remote player).
	public static readonly List<SentRpc> rpcsToOthers = new List<SentRpc>();

	/// False: ConnectUsingSettings fails with OnFailedToConnectToPhoton.
	public static bool serverReachable = true;

	static PhotonStandIn() { PhotonNetwork.Init(); }

	/// Back to a fresh, disconnected client with no rooms (Engine.Reset does this too).
	public static void Reset() => PhotonNetwork.ResetAll();

	internal static void ResetState() { rpcsToOthers.Clear(); serverReachable = true; }

	/// A remote player joins the local client's room.
	public static PhotonPlayer AddRemotePlayer(string nickName, Hashtable properties = null)
	{
		Room room = PhotonNetwork.room;
		if (room == null) throw new InvalidOperationException("AddRemotePlayer: the local client is in no room.");
		PhotonPlayer p = Join(room, nickName, properties);
		PhotonNetwork.Enqueue(() => PhotonNetwork.SendToAll("OnPhotonPlayerConnected", p));
		return p;
	}

	static PhotonPlayer Join(Room room, string nickName, Hashtable properties)
	{
		var p = new PhotonPlayer(false, 0, nickName);
		if (properties != null) PhotonNetwork.MergeInto(p.CustomProperties, PhotonNetwork.Cleaned(properties));
		room.Add(p);
		PhotonNetwork.RoomListChanged();
		return p;
	}

	/// A remote player leaves its room: its objects go, the master passes on if it was the master.
	public static void RemoveRemotePlayer(PhotonPlayer player)
	{
		Room room = PhotonNetwork.room != null && PhotonNetwork.room.Has(player) ? PhotonNetwork.room : PhotonNetwork.rooms.FirstOrDefault(r => r.Has(player));
		if (room == null || player.IsLocal) return;
		bool wasMaster = room.masterId == player.ID;
		room.Remove(player);
		if (room.players.Count == 0) PhotonNetwork.rooms.Remove(room);
		PhotonNetwork.RoomListChanged();
		if (room != PhotonNetwork.room) return;
		PhotonNetwork.DestroyOwnedBy(player.ID);
		PhotonNetwork.Enqueue(() => PhotonNetwork.SendToAll("OnPhotonPlayerDisconnected", player));
		PhotonPlayer master = PhotonNetwork.masterClient;
		if (wasMaster) PhotonNetwork.Enqueue(() => PhotonNetwork.SendToAll("OnMasterClientSwitched", master));
	}

	/// A remote player's PhotonNetwork.Instantiate arriving here: the copy is owned by it.
	public static GameObject InstantiateFor(PhotonPlayer owner, string prefabName, Vector3 position, Quaternion rotation, object[] data = null)
	{
		if (owner == null || PhotonNetwork.room == null || !PhotonNetwork.room.Has(owner)) throw new InvalidOperationException("InstantiateFor: the owner is not in the local client's room.");
		return PhotonNetwork.DoInstantiate(prefabName, position, rotation, data, owner, owner.ID);
	}

	/// A remote player's RPC arriving at the view: its [PunRPC] method runs, info.sender being that player.
	public static void DeliverRpc(PhotonPlayer sender, PhotonView view, string methodName, params object[] args) =>
		view.ExecuteRpc(methodName, args ?? new object[0], sender);

	/// A room someone else made, with playerCount remote players in it (the first is its master).
	public static Room AddRoom(string name, Hashtable properties = null, string[] propertiesListedInLobby = null, byte maxPlayers = 0, int playerCount = 1, bool isOpen = true, bool isVisible = true)
	{
		if (PhotonNetwork.rooms.Any(r => r.Name == name)) throw new InvalidOperationException("AddRoom: a room named " + name + " exists.");
		var room = new Room(name, new RoomOptions { MaxPlayers = maxPlayers, IsOpen = isOpen, IsVisible = isVisible, CustomRoomProperties = properties, CustomRoomPropertiesForLobby = propertiesListedInLobby });
		PhotonNetwork.rooms.Add(room);
		for (int i = 0; i < Math.Max(1, playerCount); i++) Join(room, "Player " + (i + 1), null);
		return room;
	}
}
