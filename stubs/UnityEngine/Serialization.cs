// Engine stand-in: what Unity's serializer does to a script's fields. On AddComponent (and
// ScriptableObject.CreateInstance) null serialized fields get the loader's values: empty arrays and
// Lists, new [Serializable] class instances, ""; Object references stay null. Instantiate copies a
// hierarchy with its serialized fields, pointing references inside the copy at the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	static class Serialization
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();
		static readonly Assembly engine = typeof(Object).Assembly;
		static readonly Type[] core = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(ScriptableObject) };

		/// The fields a copy carries: a script's serialized fields; all the state of a stand-in's own
		/// component (Light, Rigidbody, ...) but the engine's bookkeeping.
		static FieldInfo[] Fields(Type type)
		{
			if (cache.TryGetValue(type, out var found)) return found;
			var list = new List<FieldInfo>();
			for (Type t = type; t != null && !core.Contains(t); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Flags))
					if (!f.IsLiteral && (t.Assembly == engine && !f.IsInitOnly || IsSerialized(f)))
						list.Add(f);
			return cache[type] = list.ToArray();
		}

		static bool IsSerialized(FieldInfo f) =>
			!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) &&
			!typeof(Delegate).IsAssignableFrom(f.FieldType);

		static bool IsSerializableClass(Type t) =>
			t.IsClass && !t.IsAbstract && t.IsSerializable && !typeof(Object).IsAssignableFrom(t) &&
			!typeof(Delegate).IsAssignableFrom(t) && t != typeof(string) && !t.IsArray &&
			!(t.IsGenericType && t.GetGenericTypeDefinition() != typeof(List<>) && t.Namespace != null && t.Namespace.StartsWith("System")) &&
			t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;

		internal static void FillDefaults(object obj, int depth = 0)
		{
			// Nesting stops after depth 7 here, while Unity's serializer goes down 10 levels.
			if (depth > 7) return;
			foreach (FieldInfo f in Fields(obj.GetType()))
			{
				if (!IsSerialized(f)) continue;
				Type t = f.FieldType;
				object value = f.GetValue(obj);
				if (value == null)
				{
					if (t == typeof(string)) value = "";
					else if (t.IsArray && t.GetArrayRank() == 1) value = Array.CreateInstance(t.GetElementType(), 0); // Unity serializes no multidimensional arrays
					else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(t);
					else if (IsSerializableClass(t)) value = Activator.CreateInstance(t, true);
					if (value != null) f.SetValue(obj, value);
				}
				if (value != null && IsSerializableClass(t) && !t.IsGenericType) FillDefaults(value, depth + 1);
			}
		}

		internal static void CopyFields(object from, object to, IDictionary<Object, Object> map)
		{
			foreach (FieldInfo f in Fields(from.GetType()))
				f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
			if (from is Behaviour b) ((Behaviour)to).enabled = b.enabled;
		}

		static object CopyValue(object v, IDictionary<Object, Object> map, int depth)
		{
			switch (v)
			{
				case null: return null;
				case Object o: return map != null && map.TryGetValue(o, out var mapped) ? mapped : o;
				case string _: return v;
				case Array a:
					var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map, depth), i);
					return arr;
			}
			Type t = v.GetType();
			// A struct is copied whole, so Object references inside a struct field still point at
			// the source hierarchy, while Unity serializes a [Serializable] struct field by field
			// and remaps such references to the copy.
			if (t.IsValueType || depth > 7) return v;
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)v) list.Add(CopyValue(item, map, depth));
				return list;
			}
			if (!IsSerializableClass(t)) return v;
			object copy = Activator.CreateInstance(t, true);
			foreach (FieldInfo f in Fields(t)) f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
			return copy;
		}

		internal static GameObject CloneHierarchy(GameObject src, Vector3? position, Quaternion? rotation, Transform parent, bool worldPositionStays, out Dictionary<Object, Object> map)
		{
			var pairs = new List<(Component from, Component to)>();
			var m = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject Copy(GameObject s, Transform under)
			{
				var g = new GameObject(s.name, false) { tag = s.tag, layer = s.layer, isStatic = s.isStatic };
				g.SetActiveRaw(s.activeSelf);
				m[s] = g;
				if (s.transform.GetType() != typeof(Transform)) g.AttachComponent((Component)Activator.CreateInstance(s.transform.GetType(), true));
				m[s.transform] = g.transform;
				pairs.Add((s.transform, g.transform));
				g.transform.SetParentRaw(under);
				foreach (Component c in s.components)
				{
					if (c is Transform || c.destroyed) continue;
					var n = (Component)Activator.CreateInstance(c.GetType(), true);
					n.Attach(g);
					g.components.Add(n);
					m[c] = n;
					pairs.Add((c, n));
				}
				foreach (Transform child in s.transform.children) Copy(child.gameObject, g.transform);
				return g;
			}
			GameObject root = null;
			Engine.Build(() =>
			{
				root = Copy(src, null);
				foreach (var (from, to) in pairs)
				{
					if (from is Transform ft)
					{
						var tt = (Transform)to;
						tt.localPosition = ft.localPosition; tt.localRotation = ft.localRotation; tt.localScale = ft.localScale;
					}
					CopyFields(from, to, m);
				}
				root.name = src.name + "(Clone)";
				if (parent != null) root.transform.SetParent(parent, worldPositionStays);
				if (position.HasValue) root.transform.position = position.Value;
				if (rotation.HasValue) root.transform.rotation = rotation.Value;
				foreach (var (_, to) in pairs)
					if (!(to is Transform)) Engine.ComponentAdded(to);
			});
			map = m;
			return root;
		}
	}
}
