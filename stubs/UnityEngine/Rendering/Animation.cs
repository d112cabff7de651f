// Engine stand-in: the legacy Animation component, AnimationState and AnimationClip. Nothing is
// sampled: states keep their time from Time.time and speed, and a clip that does not loop stops once
// its length has passed.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public sealed class AnimationClip : Object
	{
		float clipLength;

		public AnimationClip() { }

		public float length => clipLength;
		public WrapMode wrapMode { get; set; }
		public bool legacy { get; set; } = true;
		public bool empty => clipLength <= 0f;

		/// The clip lasts as long as its longest curve.
		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
		{
			// Only the time of the curve's last key is kept, and only to lengthen the clip; the
			// path, type, property and key values are ignored, whereas Unity stores the curve and
			// animates that property with it.
			if (curve != null && curve.length > 0) clipLength = Math.Max(clipLength, curve[curve.length - 1].time);
		}
	}

	[Serializable]
	public sealed class AnimationState
	{
		internal Animation owner;
		internal bool playing;
		float startTime, speedValue = 1f, weightValue;
		WrapMode wrap;

		internal AnimationState() { }

		internal AnimationState(Animation owner, AnimationClip clip, string name) { this.owner = owner; this.clip = clip; this.name = name; }

		public AnimationClip clip { get; private set; }
		public string name { get; set; }
		public int layer { get; set; }
		public float length => clip != null ? clip.length : 0f;

		public WrapMode wrapMode
		{
			get => wrap != WrapMode.Default ? wrap : clip != null && clip.wrapMode != WrapMode.Default ? clip.wrapMode : owner != null ? owner.wrapMode : WrapMode.Default;
			set => wrap = value;
		}

		bool Loops => wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || wrapMode == WrapMode.ClampForever;

		float Raw => (Time.time - startTime) * speedValue;

		public float speed
		{
			get => speedValue;
			set { float t = Raw; speedValue = value; startTime = Time.time - (value != 0f ? t / value : 0f); }
		}

		public float time
		{
			get { Update(); return playing ? Raw : 0f; }
			set => startTime = Time.time - (speedValue != 0f ? value / speedValue : 0f);
		}

		public bool enabled
		{
			get { Update(); return playing; }
			set { if (value && !playing) Start(); else if (!value) playing = false; }
		}

		public float weight { get { Update(); return playing ? weightValue : 0f; } set => weightValue = value; }

		internal void Start() { playing = true; weightValue = 1f; startTime = Time.time; }

		void Update()
		{
			if (playing && !Loops && (speedValue >= 0f ? Raw >= length : Raw <= 0f)) playing = false;
		}
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		List<AnimationState> states = new List<AnimationState>();

		public AnimationClip clip { get; set; }
		public WrapMode wrapMode { get; set; }

		public AnimationState this[string name] => states.Find(s => s.name == name);

		public bool isPlaying => states.Exists(s => s.enabled);

		public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.enabled; }

		AnimationState DefaultState()
		{
			if (clip == null) return null;
			AnimationState s = states.Find(x => x.clip == clip);
			if (s == null) { AddClip(clip, clip.name); s = this[clip.name]; }
			return s;
		}

		public bool Play() => Start(DefaultState());
		public bool Play(string animation) => Start(this[animation]);

		/// Play: the other states of the layer stop; a state already playing is not rewound.
		bool Start(AnimationState s)
		{
			if (s == null) return false;
			foreach (AnimationState o in states)
				if (o != s && o.layer == s.layer) o.enabled = false;
			if (!s.enabled) s.Start();
			return true;
		}

		public void CrossFade(string animation) => CrossFade(animation, 0.3f);
		/// <summary>
		/// fadeLength is ignored: the state starts at once with full weight and the layer's other
		/// states stop at once, where Unity blends between them over fadeLength seconds.
		/// </summary>
		public void CrossFade(string animation, float fadeLength) => Start(this[animation]);

		public void Stop() { foreach (AnimationState s in states) s.enabled = false; }
		public void Stop(string name) { AnimationState s = this[name]; if (s != null) s.enabled = false; }
		public void Rewind() { foreach (AnimationState s in states) if (s.enabled) s.time = 0f; }
		public void Rewind(string name) { AnimationState s = this[name]; if (s != null && s.enabled) s.time = 0f; }

		public void AddClip(AnimationClip clip, string newName)
		{
			if (clip == null) return;
			states.RemoveAll(s => s.name == newName);
			states.Add(new AnimationState(this, clip, newName));
		}

		public void RemoveClip(string clipName) => states.RemoveAll(s => s.name == clipName);
		public void RemoveClip(AnimationClip clip) => states.RemoveAll(s => s.clip == clip);

		public IEnumerator GetEnumerator() => states.ToArray().GetEnumerator();
	}
}
