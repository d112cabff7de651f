// Engine stand-in: UnityEngine.Events, the inspector events (persistent calls are not modelled: the
// scenes of start/ add their listeners in code).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	[Serializable]
	public abstract class UnityEventBase
	{
		public void RemoveAllListeners() => Clear();
		protected abstract void Clear();
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		readonly List<UnityAction> calls = new List<UnityAction>();
		public void AddListener(UnityAction call) => calls.Add(call);
		/// <summary>
		/// List.Remove drops only the first equal delegate, so a listener added twice stays once;
		/// Unity's RemoveListener removes every matching runtime call.
		/// </summary>
		public void RemoveListener(UnityAction call) => calls.Remove(call);
		protected override void Clear() => calls.Clear();
		public void Invoke() { foreach (UnityAction a in calls.ToArray()) a(); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) => calls.Add(call);
		public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
		protected override void Clear() => calls.Clear();
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in calls.ToArray()) a(arg0); }
	}
}
