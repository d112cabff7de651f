// Engine stand-in: AudioSource, AudioClip and AudioListener. Nothing is heard: a source holds its
// settings and keeps its playback position in real (unscaled) time times pitch, so isPlaying and time
// answer as in Unity (a clip that does not loop ends after its length; one-shots count as playing).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

	public sealed class AudioClip : Object
	{
		AudioClip() { }

		public int samples { get; private set; }
		public int channels { get; private set; } = 1;
		public int frequency { get; private set; } = 44100;
		public float length => frequency > 0 ? (float)samples / frequency : 0f;

		/// <summary>
		/// The stream argument is ignored; Unity uses it to choose whether the clip's data is
		/// streamed.
		/// </summary>
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
			new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
	}

	public sealed class AudioListener : Behaviour
	{
		/// <summary>
		/// The hook sets volume and pause back to their defaults on each engine reset; Unity keeps
		/// these globals for the whole run.
		/// </summary>
		static AudioListener() { Engine.resetHooks += () => { volume = 1f; pause = false; }; }

		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}

	public sealed class AudioSource : Behaviour
	{
		bool playing, paused;
		float position, stamp, pitchValue = 1f;
		List<float> oneShotEnds = new List<float>();

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float spatialBlend { get; set; }
		public float dopplerLevel { get; set; } = 1f;
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public int priority { get; set; } = 128;

		public float pitch { get => pitchValue; set { Advance(); pitchValue = value; } }

		static float Now => Time.unscaledTime;
		float Rate => Mathf.Max(Mathf.Abs(pitchValue), 0.0001f);

		void Advance()
		{
			float now = Now;
			if (playing && !paused && !AudioListener.pause) position += (now - stamp) * Mathf.Abs(pitchValue);
			stamp = now;
			float len = clip != null ? clip.length : 0f;
			if (!playing || position < 0f) return;
			if (clip == null || !loop && position >= len) { playing = false; position = 0f; }
			else if (loop && len > 0f) position %= len;
		}

		public bool isPlaying
		{
			get
			{
				if (!isActiveAndEnabled) return false;
				Advance();
				float now = Now;
				oneShotEnds.RemoveAll(e => e <= now);
				return playing && !paused || oneShotEnds.Count > 0;
			}
		}

		public float time
		{
			get { Advance(); return playing ? Mathf.Max(position, 0f) : 0f; }
			set { Advance(); position = value; }
		}

		public void Play() => PlayDelayed(0f);

		public void PlayDelayed(float delay)
		{
			if (clip == null || !isActiveAndEnabled) return;
			Advance();
			playing = true; paused = false;
			position = -delay * Mathf.Abs(pitchValue);
		}

		public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

		/// <summary>
		/// The volumeScale argument is ignored; Unity scales the one-shot's loudness by it.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip == null || !isActiveAndEnabled) return;
			oneShotEnds.Add(Now + clip.length / Rate);
		}

		public void Stop() { playing = paused = false; position = 0f; oneShotEnds.Clear(); }

		public void Pause() { Advance(); if (playing) paused = true; }

		/// As Unity: a "One shot audio" object at the point plays the clip and is destroyed after it.
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => PlayClipAtPoint(clip, position, 1f);

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
		{
			if (clip == null) return;
			var go = new GameObject("One shot audio");
			go.transform.position = position;
			AudioSource source = go.AddComponent<AudioSource>();
			source.clip = clip;
			source.spatialBlend = 1f;
			source.volume = volume;
			source.Play();
			Destroy(go, clip.length * (Time.timeScale < 0.01f ? 0.01f : Time.timeScale));
		}
	}
}
