// Engine stand-in: finds a behaviour's messages (Awake, Update, OnTriggerEnter, SendMessage targets,
// Invoke targets, ...) by reflection: private ones and ones declared on base classes included, the
// most derived declaration winning. A message that returns IEnumerator runs as a coroutine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	static class Messages
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<(Type, string), MethodInfo[]> cache = new Dictionary<(Type, string), MethodInfo[]>();

		static MethodInfo[] Find(Type type, string name)
		{
			if (cache.TryGetValue((type, name), out var found)) return found;
			var list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Flags))
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition && !list.Exists(x => x.GetParameters().Length == m.GetParameters().Length))
						list.Add(m);
			}
			return cache[(type, name)] = list.ToArray();
		}

		public static bool Has(MonoBehaviour mb, string name) => Find(mb.GetType(), name).Length > 0;

		/// Sends the message; true when the behaviour has it.
		public static bool Call(MonoBehaviour mb, string name, object arg = null, bool withArg = false)
		{
			MethodInfo[] methods = Find(mb.GetType(), name);
			if (methods.Length == 0) return false;
			MethodInfo m = Array.Find(methods, x => x.GetParameters().Length == (withArg && arg != null ? 1 : 0)) ?? methods[0];
			object[] args = m.GetParameters().Length == 0 ? null : new[] { arg ?? Default(m.GetParameters()[0].ParameterType) };
			object result = Run(mb, m, args);
			if (result is IEnumerator e && !mb.destroyed) mb.StartCoroutine(e);
			return true;
		}

		/// Calls the method and hands back what it returned (for StartCoroutine by name).
		public static object Invoke(MonoBehaviour mb, string name, object arg)
		{
			MethodInfo[] methods = Find(mb.GetType(), name);
			if (methods.Length == 0) { Debug.LogError("Method " + name + " not found on " + mb.GetType().Name); return null; }
			MethodInfo m = Array.Find(methods, x => x.GetParameters().Length == (arg != null ? 1 : 0)) ?? methods[0];
			return Run(mb, m, m.GetParameters().Length == 0 ? null : new[] { arg });
		}

		static object Default(Type t) => t.IsValueType ? Activator.CreateInstance(t) : null;

		static object Run(MonoBehaviour mb, MethodInfo m, object[] args)
		{
			try { return m.Invoke(mb, args); }
			catch (TargetInvocationException e) { Engine.ReportException(e.InnerException ?? e); return null; }
		}
	}
}
