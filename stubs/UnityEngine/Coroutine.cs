// Engine stand-in: coroutines and the yield instructions (null, WaitForSeconds, WaitForSecondsRealtime,
// WaitForFixedUpdate, WaitForEndOfFrame, WaitUntil/While, nested IEnumerator and Coroutine,
// AsyncOperation, CustomYieldInstruction).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) => this.seconds = seconds;
	}

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float until;
		public WaitForSecondsRealtime(float time) => until = Time.realtimeSinceStartup + time;
		public override bool keepWaiting => Time.realtimeSinceStartup < until;
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
		public override bool keepWaiting => !predicate();
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) => this.predicate = predicate;
		public override bool keepWaiting => predicate();
	}

	public class AsyncOperation : YieldInstruction
	{
		internal Action onDone;
		public bool isDone { get; internal set; }
		/// <summary>
		/// Progress in this stub jumps from 0 to 1 when the operation finishes, unlike Unity, which
		/// reports fractional progress while it loads.
		/// </summary>
		public float progress => isDone ? 1f : 0f;
		/// <summary>
		/// Priority is stored but ignored in this stub, while Unity uses it to order queued
		/// asynchronous operations.
		/// </summary>
		public int priority { get; set; }
		internal void Finish() { isDone = true; onDone?.Invoke(); }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Phase { Update, Fixed, EndOfFrame }

		readonly MonoBehaviour owner;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal readonly IEnumerator root;
		internal string methodName;
		internal bool done;
		object waitFor;
		int resumeFrame;
		float resumeTime;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			root = routine;
			stack.Push(routine);
			Engine.coroutines.Add(this);
		}

		internal void Stop()
		{
			done = true;
			owner.coroutines.Remove(this);
			Engine.coroutines.Remove(this);
		}

		/// Whether the coroutine may go on in this phase of the frame.
		internal bool Ready(Phase phase)
		{
			if (done) return false;
			switch (waitFor)
			{
				case WaitForFixedUpdate _: return phase == Phase.Fixed;
				case WaitForEndOfFrame _: return phase == Phase.EndOfFrame;
			}
			if (phase != Phase.Update) return false;
			switch (waitFor)
			{
				case WaitForSeconds _: return Time.time >= resumeTime;
				case Coroutine c: return c.done;
				case AsyncOperation op: return op.isDone;
				case CustomYieldInstruction y: return !y.keepWaiting;
				default: return Time.frameCount >= resumeFrame;
			}
		}

		internal void Step()
		{
			while (!done)
			{
				IEnumerator top = stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Engine.ReportException(e); Stop(); return; }
				if (!moved)
				{
					stack.Pop();
					if (stack.Count == 0) { Stop(); return; }
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator nested && !(current is CustomYieldInstruction)) { stack.Push(nested); continue; }
				waitFor = current;
				resumeFrame = Time.frameCount + 1;
				if (current is WaitForSeconds w) resumeTime = Time.time + w.seconds;
				return;
			}
		}
	}
}
