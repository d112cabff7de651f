// Engine stand-in: Component, Behaviour and MonoBehaviour (Invoke, coroutines, print). The messages
// themselves (Awake, Start, Update, ...) are found by reflection in Messages and sent by Engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Component : Object
	{
		GameObject owner;

		internal void Attach(GameObject go) => owner = go;

		public GameObject gameObject => owner;
		public Transform transform => owner?.transform;
		public override string name { get => owner?.name ?? ""; set { if (owner != null) owner.name = value; } }
		public string tag { get => owner.tag; set => owner.tag = value; }

		public bool CompareTag(string t) => owner.CompareTag(t);
		public T GetComponent<T>() => owner.GetComponent<T>();
		public Component GetComponent(Type type) => owner.GetComponent(type);
		public Component GetComponent(string type) => owner.GetComponent(type);
		public T[] GetComponents<T>() => owner.GetComponents<T>();
		public Component[] GetComponents(Type type) => owner.GetComponents(type);
		public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
		public Component GetComponentInChildren(Type type, bool includeInactive = false) => owner.GetComponentInChildren(type, includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => owner.GetComponentsInChildren(type, includeInactive);
		public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
		public T[] GetComponentsInParent<T>(bool includeInactive = false) => owner.GetComponentsInParent<T>(includeInactive);
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => owner.SendMessage(methodName, value, options);
		public void SendMessage(string methodName, SendMessageOptions options) => owner.SendMessage(methodName, null, options);
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => owner.BroadcastMessage(methodName, parameter, options);
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => owner.SendMessageUpwards(methodName, value, options);

		internal override void DestroyNow()
		{
			if (destroyed) return;
			// Destroying a Transform destroys its whole GameObject in this stub, unlike Unity,
			// which refuses to destroy a Transform and logs an error saying to destroy the
			// GameObject instead.
			if (this is Transform) { owner.DestroyNow(); return; }
			if (this is Behaviour b && owner.Live && b.enabled && b is MonoBehaviour mb0 && mb0.awakened) Messages.Call(mb0, "OnDisable");
			if (this is MonoBehaviour mb)
			{
				mb.StopAllCoroutines();
				mb.CancelInvoke();
				if (mb.awakened) Messages.Call(mb, "OnDestroy");
			}
			destroyed = true;
			owner.components.Remove(this);
			Engine.ComponentRemoved(this);
		}
	}

	public partial class Behaviour : Component
	{
		bool isEnabled = true;

		public bool enabled
		{
			get => isEnabled;
			set
			{
				if (isEnabled == value) return;
				isEnabled = value;
				if (this is MonoBehaviour mb && gameObject != null && gameObject.Live)
				{
					if (value) Engine.Wake(mb); else if (mb.awakened) Messages.Call(mb, "OnDisable");
				}
			}
		}

		public bool isActiveAndEnabled => isEnabled && gameObject != null && gameObject.activeInHierarchy;
	}

	public partial class MonoBehaviour : Behaviour
	{
		internal bool awakened, enabledSent, started;
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal readonly List<Engine.Invocation> invokes = new List<Engine.Invocation>();

		public bool useGUILayout { get; set; } = true;

		public static void print(object message) => Debug.Log(message);

		public void Invoke(string methodName, float time) => invokes.Add(new Engine.Invocation(methodName, Time.time + time, -1));

		/// <summary>
		/// A repeat rate of zero or less is accepted in this stub, and the loop later advances it
		/// by at least 0.001 s, unlike Unity, which throws when the rate is not larger than
		/// 0.00001.
		/// </summary>
		public void InvokeRepeating(string methodName, float time, float repeatRate) => invokes.Add(new Engine.Invocation(methodName, Time.time + time, repeatRate));

		public void CancelInvoke() => invokes.Clear();

		public void CancelInvoke(string methodName) => invokes.RemoveAll(i => i.method == methodName);

		public bool IsInvoking() => invokes.Count > 0;

		public bool IsInvoking(string methodName) => invokes.Exists(i => i.method == methodName);

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			var co = new Coroutine(this, routine);
			coroutines.Add(co);
			co.Step();
			return co;
		}

		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			object result = Messages.Invoke(this, methodName, value);
			if (result is IEnumerator e) { var co = StartCoroutine(e); co.methodName = methodName; return co; }
			return null;
		}

		public void StopCoroutine(IEnumerator routine) => coroutines.FindAll(c => c.root == routine).ForEach(c => c.Stop());

		public void StopCoroutine(Coroutine routine) => routine?.Stop();

		public void StopCoroutine(string methodName) => coroutines.FindAll(c => c.methodName == methodName).ForEach(c => c.Stop());

		public void StopAllCoroutines() { foreach (Coroutine c in coroutines.ToArray()) c.Stop(); }
	}
}
