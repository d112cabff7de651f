// Photon stand-in: PUN classic's PhotonView. Ids as PUN gives them (owner*1000+n, scene views 1..999);
// RPCs go by name to the [PunRPC] methods of the object's behaviours.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class PhotonView : Photon.MonoBehaviour
{
	int id;
	public int ownerId;
	public object[] instantiationData;
	public OwnershipOption ownershipTransfer = OwnershipOption.Fixed;

	public int viewID
	{
		get => id;
		set
		{
			if (id != 0 && PhotonNetwork.views.TryGetValue(id, out PhotonView old) && old == this) PhotonNetwork.views.Remove(id);
			id = value;
			if (value != 0) PhotonNetwork.views[value] = this;
		}
	}

	public int CreatorActorNr => id / PhotonNetwork.MAX_VIEW_IDS;
	public bool isSceneView => CreatorActorNr == 0;
	public PhotonPlayer owner => PhotonPlayer.Find(ownerId);
	public bool isOwnerActive => ownerId != 0 && owner != null;
	public bool isMine => ownerId == PhotonNetwork.player.ID || (!isOwnerActive && PhotonNetwork.isMasterClient);

	void Awake()
	{
		if (id == 0) viewID = PhotonNetwork.AllocateViewID(0);
		else PhotonNetwork.views[id] = this;
	}

	void OnDestroy()
	{
		if (id != 0 && PhotonNetwork.views.TryGetValue(id, out PhotonView v) && v == this) PhotonNetwork.views.Remove(id);
	}

	public static PhotonView Get(Component component) => component == null ? null : component.GetComponent<PhotonView>();
	public static PhotonView Get(GameObject gameObj) => gameObj == null ? null : gameObj.GetComponent<PhotonView>();
	public static PhotonView Find(int viewID) => PhotonNetwork.views.TryGetValue(viewID, out PhotonView v) && v ? v : null;

	public void TransferOwnership(PhotonPlayer newOwner) => TransferOwnership(newOwner == null ? 0 : newOwner.ID);
	/// <summary>
	/// Only the local ownerId changes; PUN also sends the new owner to the other clients, and
	/// nothing about it is recorded in PhotonStandIn.rpcsToOthers here.
	/// </summary>
	public void TransferOwnership(int newOwnerId) => ownerId = newOwnerId;

	public void RPC(string methodName, PhotonTargets target, params object[] parameters) => PhotonNetwork.SendRpc(this, methodName, target, null, parameters ?? new object[0]);
	public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters) => PhotonNetwork.SendRpc(this, methodName, null, targetPlayer, parameters ?? new object[0]);

	static readonly Dictionary<(Type, string), MethodInfo[]> rpcCache = new Dictionary<(Type, string), MethodInfo[]>();

	/// Runs the named [PunRPC] method on every behaviour of this object that has it, as sent by sender.
	internal void ExecuteRpc(string methodName, object[] args, PhotonPlayer sender)
	{
		var info = new PhotonMessageInfo(sender, (int)(PhotonNetwork.time * 1000), this);
		bool named = false, ran = false;
		foreach (UnityEngine.MonoBehaviour mb in GetComponents<UnityEngine.MonoBehaviour>())
		{
			foreach (MethodInfo m in RpcMethods(mb.GetType(), methodName))
			{
				named = true;
				ParameterInfo[] ps = m.GetParameters();
				bool withInfo = ps.Length == args.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo);
				if (ps.Length != args.Length && !withInfo) continue;
				bool match = true;
				for (int i = 0; i < args.Length; i++)
					if (args[i] == null ? ps[i].ParameterType.IsValueType : !ps[i].ParameterType.IsInstanceOfType(args[i])) match = false;
				if (!match) continue;
				ran = true;
				object[] call = withInfo ? args.Concat(new object[] { info }).ToArray() : args;
				try
				{
					if (m.Invoke(mb, call) is IEnumerator e) mb.StartCoroutine(e);
				}
				catch (TargetInvocationException ex) { Engine.ReportException(ex.InnerException ?? ex); }
				break;
			}
		}
		if (!ran)
			Debug.LogError(named
				? string.Format("PhotonView with ID {0} has no method \"{1}\" that takes {2} argument(s): {3}", id, methodName, args.Length, string.Join(",", args.Select(a => a?.GetType().Name ?? "null")))
				: string.Format("PhotonView with ID {0} has no method \"{1}\" marked with the [PunRPC](C#) or @PunRPC(JS) property! Args: {2}", id, methodName, string.Join(",", args.Select(a => a?.GetType().Name ?? "null"))));
	}

	/// The [PunRPC] methods of that name, private ones and ones of base classes too, most derived first.
	static MethodInfo[] RpcMethods(Type type, string name)
	{
		if (rpcCache.TryGetValue((type, name), out MethodInfo[] found)) return found;
		var list = new List<MethodInfo>();
		for (Type t = type; t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (m.Name == name && m.IsDefined(typeof(PunRPC), true) && !list.Any(x => x.GetBaseDefinition() == m.GetBaseDefinition())) list.Add(m);
		return rpcCache[(type, name)] = list.ToArray();
	}

	public override string ToString() => string.Format("View {0} on {1} {2}", id, gameObject != null ? gameObject.name : "GO==null", isSceneView ? "(scene)" : "");
}
