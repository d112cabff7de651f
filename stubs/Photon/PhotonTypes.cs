// Photon stand-in: PUN classic's data types (rooms, players, options, enums, PunRPC, PhotonStream),
// Photon.MonoBehaviour and an empty Photon.Pun namespace.
using System;
using System.Collections.Generic;
using System.Linq;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public enum ConnectionState { Disconnected, Connecting, Connected, Disconnecting, InitializingApplication }
public enum DisconnectCause { ExceptionOnConnect = 1023, SecurityExceptionOnConnect = 1022, Exception = 1026, DisconnectByServerTimeout = 1041, DisconnectByClientTimeout = 1040, DisconnectByServerLogic = 1043, DisconnectByServerUserLimit = 1042, InvalidAuthentication = 32767, MaxCcuReached = 32757, InvalidRegion = 32756 }
public enum PhotonLogLevel { ErrorsOnly, Informational, Full }
public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }
public enum LobbyType : byte { Default = 0, SqlLobby = 2, AsyncRandomLobby = 3 }
public enum ViewSynchronization { Off, ReliableDeltaCompressed, Unreliable, UnreliableOnChange }
public enum OwnershipOption { Fixed, Takeover, Request }

/// Marks a method that RPC calls can reach.
[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public class TypedLobby
{
	public string name;
	public LobbyType type;
	public static readonly TypedLobby Default = new TypedLobby();
	public TypedLobby() { name = ""; }
	public TypedLobby(string name, LobbyType type) { this.name = name; this.type = type; }
}

/// <summary>
/// PUN's RoomOptions also has fields such as PlayerTtl, EmptyRoomTtl, CleanupCacheOnLeave and
/// PublishUserId. This stub keeps only the player limit, visibility, openness and the custom
/// properties.
/// </summary>
public class RoomOptions
{
	public byte MaxPlayers;
	public bool IsVisible = true;
	public bool IsOpen = true;
	public Hashtable CustomRoomProperties;
	public string[] CustomRoomPropertiesForLobby = new string[0];
	public byte maxPlayers { get => MaxPlayers; set => MaxPlayers = value; }
	public bool isVisible { get => IsVisible; set => IsVisible = value; }
	public bool isOpen { get => IsOpen; set => IsOpen = value; }
}

/// A room as the lobby lists it: only its lobby-visible custom properties.
public class RoomInfo
{
	internal string roomName;
	internal byte maxPlayersField;
	internal bool openField = true, visibleField = true;
	internal int playerCountField;
	internal Hashtable props = new Hashtable();

	internal RoomInfo(string name) { roomName = name; }

	public string Name => roomName;
	public int PlayerCount => playerCountField;
	public byte MaxPlayers => maxPlayersField;
	public bool IsOpen => openField;
	public bool IsVisible => visibleField;
	public Hashtable CustomProperties => props;
	public string name => Name;
	public int playerCount => PlayerCount;
	public byte maxPlayers => MaxPlayers;
	public bool open => IsOpen;
	public bool visible => IsVisible;
	public Hashtable customProperties => CustomProperties;

	public override bool Equals(object other) => other is RoomInfo r && r.roomName == roomName;
	public override int GetHashCode() => roomName?.GetHashCode() ?? 0;
	public override string ToString() => string.Format("Room: '{0}' {1},{2} {3}/{4} players.", roomName, visibleField ? "visible" : "hidden", openField ? "open" : "closed", PlayerCount, MaxPlayers);
	public string ToStringFull() => ToString() + "\ncustomProps: " + props.ToStringFull();
}

/// The room the client is in (also the registry's record of it).
public class Room : RoomInfo
{
	internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
	internal int masterId, nextActor = 1;
	internal bool Has(PhotonPlayer p) => players.Any(x => ReferenceEquals(x, p));
	internal string[] lobbyProps = new string[0];

	internal Room(string name, RoomOptions options) : base(name)
	{
		options = options ?? new RoomOptions();
		maxPlayersField = options.MaxPlayers;
		openField = options.IsOpen;
		visibleField = options.IsVisible;
		if (options.CustomRoomProperties != null) PhotonNetwork.MergeInto(props, PhotonNetwork.Cleaned(options.CustomRoomProperties));
		lobbyProps = options.CustomRoomPropertiesForLobby ?? new string[0];
	}

	public new bool IsOpen { get => openField; set { openField = value; PhotonNetwork.RoomListChanged(); } }
	public new bool IsVisible { get => visibleField; set { visibleField = value; PhotonNetwork.RoomListChanged(); } }
	public new bool open { get => IsOpen; set => IsOpen = value; }
	public new bool visible { get => IsVisible; set => IsVisible = value; }
	public string[] propertiesListedInLobby => lobbyProps;

	/// Merges the properties (a null value removes its key) and tells everyone.
	public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
	{
		if (propertiesToSet == null) return;
		// With expectedValues, PUN leaves the comparison to the server and sets the values only
		// once the server confirms. This stub compares against the local copy and merges at once,
		// and a mismatch silently does nothing.
		if (expectedValues != null && expectedValues.Any(kv => !Equals(props[kv.Key], kv.Value))) return;
		Hashtable changed = PhotonNetwork.Cleaned(propertiesToSet);
		PhotonNetwork.MergeInto(props, changed);
		PhotonNetwork.RoomListChanged();
		if (PhotonNetwork.room == this) PhotonNetwork.Enqueue(() => PhotonNetwork.SendToAll("OnPhotonCustomRoomPropertiesChanged", changed));
	}

	internal void Add(PhotonPlayer p)
	{
		p.ID = nextActor++;
		players.Add(p);
		if (masterId == 0) masterId = p.ID;
		playerCountField = players.Count;
	}

	internal void Remove(PhotonPlayer p)
	{
		players.RemoveAll(x => ReferenceEquals(x, p));
		playerCountField = players.Count;
		if (masterId == p.ID) masterId = players.Count > 0 ? players.Min(x => x.ID) : 0;
	}

	/// The lobby's view of this room.
	internal RoomInfo Listing()
	{
		var info = new RoomInfo(roomName) { maxPlayersField = maxPlayersField, openField = openField, visibleField = visibleField, playerCountField = players.Count };
		foreach (string key in lobbyProps) if (props.ContainsKey(key)) info.props[key] = props[key];
		return info;
	}
}

public class PhotonPlayer
{
	public int ID { get; internal set; }
	public string NickName { get; set; } = "";
	public Hashtable CustomProperties { get; internal set; } = new Hashtable();
	public bool IsLocal { get; }

	public PhotonPlayer(bool isLocal, int actorID, string name) { IsLocal = isLocal; ID = actorID; NickName = name ?? ""; }

	public string name { get => NickName; set => NickName = value; }
	public Hashtable customProperties => CustomProperties;
	public bool isLocal => IsLocal;
	public bool IsMasterClient => PhotonNetwork.masterClient == this;
	public bool isMasterClient => IsMasterClient;

	/// Merges the properties (a null value removes its key) and tells everyone in the room.
	public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
	{
		if (propertiesToSet == null) return;
		if (expectedValues != null && expectedValues.Any(kv => !Equals(CustomProperties[kv.Key], kv.Value))) return;
		Hashtable changed = PhotonNetwork.Cleaned(propertiesToSet);
		PhotonNetwork.MergeInto(CustomProperties, changed);
		if (PhotonNetwork.inRoom) PhotonNetwork.Enqueue(() => PhotonNetwork.SendToAll("OnPhotonPlayerPropertiesChanged", new object[] { this, changed }));
	}

	public static PhotonPlayer Find(int ID) => PhotonNetwork.playerList.FirstOrDefault(p => p.ID == ID);

	public override bool Equals(object p) => p is PhotonPlayer pp && pp.ID == ID;
	public override int GetHashCode() => ID;
	public override string ToString() => string.Format("#{0:00} '{1}'{2}", ID, NickName, IsMasterClient ? "(master)" : "");
}

public struct PhotonMessageInfo
{
	readonly int timeInt;
	public readonly PhotonPlayer sender;
	public readonly PhotonView photonView;

	public PhotonMessageInfo(PhotonPlayer player, int timestamp, PhotonView view) { sender = player; timeInt = timestamp; photonView = view; }

	public double timestamp => (uint)timeInt / 1000.0;
	public override string ToString() => string.Format("[PhotonMessageInfo: Sender='{1}' Senttime={0}]", timestamp, sender);
}

/// The values OnPhotonSerializeView writes (owner) or reads (others), in order.
public class PhotonStream
{
	/// <summary>
	/// Unlike PUN's PhotonStream, this one offers only Serialize: SendNext, ReceiveNext, PeekNext
	/// and Count are absent.
	/// </summary>
	readonly List<object> data;
	int readPos;
	public bool isWriting { get; }
	public bool isReading => !isWriting;

	public PhotonStream(bool write, object[] incomingData) { isWriting = write; data = incomingData == null ? new List<object>() : new List<object>(incomingData); }

	public void Serialize<T>(ref T value)
	{
		if (isWriting) data.Add(value);
		else if (readPos < data.Count) value = (T)data[readPos++];
	}
}

namespace Photon
{
	/// A MonoBehaviour with its object's PhotonView.
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
		/// <summary>
		/// PUN caches the view found on first read. This stub looks it up on every read, so a
		/// PhotonView added or removed later shows up here.
		/// </summary>
		public PhotonView photonView => PhotonView.Get(this);
	}
}

namespace Photon.Pun
{
	/// Only makes `using Photon.Pun;` resolve; PUN classic code uses none of PUN 2.
	public static class PunNamespace { }
}
