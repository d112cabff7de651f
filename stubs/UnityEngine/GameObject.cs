// Engine stand-in: GameObject, with its components, activation (OnEnable/OnDisable), tags, layers,
// Find and messages. Prefab assets are GameObjects made with Engine.Prefab: in no scene, their
// scripts never run.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed partial class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool isAsset, keptOnLoad;
		bool activeFlag = true;

		public Transform transform { get; internal set; }
		public GameObject gameObject => this;
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any layer number is kept in this stub, unlike Unity, which logs an error for a layer
		/// outside 0 to 31.
		/// </summary>
		public int layer { get; set; }
		public bool isStatic { get; set; }

		public GameObject() : this("New Game Object") { }

		public GameObject(string name, params Type[] components) : this(name, false, components) { }

		internal GameObject(string name, bool asset, params Type[] comps)
		{
			this.name = name;
			isAsset = asset;
			transform = new Transform();
			transform.Attach(this);
			components.Add(transform);
			if (!asset) Engine.Register(this);
			foreach (Type t in comps) AddComponent(t);
		}

		/// <summary>
		/// Every scene object reports the active scene in this stub, even one kept by
		/// DontDestroyOnLoad, which Unity places in its own DontDestroyOnLoad scene.
		/// </summary>
		public Scene scene => new Scene(isAsset ? "" : Engine.activeScene.name, isAsset ? -1 : Engine.activeScene.buildIndex);

		public bool activeSelf => activeFlag;

		[Obsolete] public bool active { get => activeSelf; set => SetActive(value); }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
					if (!t.gameObject.activeFlag) return false;
				return true;
			}
		}

		internal bool Live => !isAsset && !destroyed && activeInHierarchy;

		public void SetActive(bool value)
		{
			if (activeFlag == value) return;
			bool was = activeInHierarchy;
			activeFlag = value;
			bool now = activeInHierarchy;
			if (was != now && !isAsset) Engine.ActivationChanged(this, now);
		}

		internal void SetActiveRaw(bool value) => activeFlag = value;

		/// <summary>
		/// Any string compares in this stub, unlike Unity, which logs an error for a tag that is
		/// not defined in its tag list.
		/// </summary>
		public bool CompareTag(string t) => tag == t;

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (r != null && GetComponent(r) == null) AddComponent(r);
			if (type == typeof(Transform)) return transform;
			var c = (Component)Activator.CreateInstance(type, true);
			Serialization.FillDefaults(c);
			return AttachComponent(c);
		}

		internal Component AttachComponent(Component c)
		{
			if (c is Transform t)
			{
				// A RectTransform takes the place of the plain Transform, keeping its pose and children.
				t.Attach(this);
				t.TakeOver(transform);
				components[components.IndexOf(transform)] = t;
				transform = t;
				return t;
			}
			c.Attach(this);
			components.Add(c);
			if (!isAsset) Engine.ComponentAdded(c);
			return c;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

		public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));

		public Component GetComponent(string type) => components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);

		public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();

		public Component[] GetComponents(Type type) => components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();

		public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

		public Component GetComponentInChildren(Type type, bool includeInactive = false) => GetComponentsInChildren(type, includeInactive).FirstOrDefault();

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			var list = new List<Component>();
			void Walk(Transform t)
			{
				if (!includeInactive && !t.gameObject.activeInHierarchy) return;
				list.AddRange(t.gameObject.GetComponents(type));
				foreach (Transform child in t.children) Walk(child);
			}
			Walk(transform);
			return list.ToArray();
		}

		public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));

		/// <summary>
		/// Inactive parents are searched too in this stub, unlike Unity's default, which returns
		/// components only from active objects.
		/// </summary>
		public Component GetComponentInParent(Type type)
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				Component c = t.gameObject.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}

		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			// includeInactive is ignored and inactive parents are always included in this stub,
			// unlike Unity, which skips them when it is false.
			for (Transform t = transform; t != null; t = t.parent) list.AddRange(t.gameObject.GetComponents<T>());
			return list.ToArray();
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour mb && !mb.destroyed && Messages.Call(mb, methodName, value, true)) received = true;
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			// options is ignored in this stub, so no error is logged when nothing receives the
			// message, unlike Unity with RequireReceiver.
			foreach (Component c in GetComponentsInChildren(typeof(MonoBehaviour)))
				Messages.Call((MonoBehaviour)c, methodName, parameter, true);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);

		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			for (Transform t = transform; t != null; t = t.parent) t.gameObject.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
		}

		public static GameObject Find(string name)
		{
			if (name.Contains('/'))
			{
				string[] parts = name.TrimStart('/').Split('/');
				foreach (GameObject root in Engine.SceneObjects().Where(g => g.transform.parent == null && g.name == parts[0]))
				{
					Transform t = root.transform.Find(string.Join("/", parts.Skip(1)));
					if (parts.Length == 1) t = root.transform;
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			return Engine.SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}

		public static GameObject FindWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();

		public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);

		public static GameObject[] FindGameObjectsWithTag(string tag) =>
			Engine.SceneObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();

		internal override void DestroyNow()
		{
			if (destroyed) return;
			foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyNow();
			if (Live) Engine.ActivationChanged(this, false);
			foreach (Component c in components.ToArray()) if (!(c is Transform)) c.DestroyNow();
			transform.SetParentRaw(null);
			transform.destroyed = destroyed = true;
			Engine.Unregister(this);
		}
	}
}
