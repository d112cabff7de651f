// Engine stand-in: UnityEngine.Video's VideoPlayer and VideoClip. Nothing is decoded or shown: the
// player holds its source and settings; Prepare and Play mark it prepared (raising prepareCompleted)
// and playing (raising started).
namespace UnityEngine.Video
{
	public enum VideoSource { VideoClip = 0, Url = 1 }
	public enum VideoRenderMode { CameraFarPlane = 0, CameraNearPlane = 1, RenderTexture = 2, MaterialOverride = 3, APIOnly = 4 }
	public enum VideoAudioOutputMode { None = 0, AudioSource = 1, Direct = 2, APIOnly = 3 }

	public sealed class VideoClip : Object
	{
		VideoClip() { }

		public double length { get; private set; }
	}

	public sealed class VideoPlayer : Behaviour
	{
		public delegate void EventHandler(VideoPlayer source);

		bool playing, paused, prepared;
		string urlValue = "";
		VideoClip clipValue;

		public event EventHandler prepareCompleted;
		public event EventHandler started;

		public VideoSource source { get; set; } = VideoSource.VideoClip;
		public string url { get => urlValue; set { urlValue = value ?? ""; prepared = false; } }
		public VideoClip clip { get => clipValue; set { clipValue = value; prepared = false; } }
		public bool playOnAwake { get; set; } = true;
		public float playbackSpeed { get; set; } = 1f;
		public double time { get; set; }
		public RenderTexture targetTexture { get; set; }

		public bool isPlaying => playing && !paused;
		public bool isPaused => paused;

		/// <summary>
		/// Marks the player prepared and raises prepareCompleted at once, within the call; Unity
		/// prepares asynchronously and raises it on a later frame.
		/// </summary>
		public void Prepare()
		{
			if (prepared) return;
			prepared = true;
			prepareCompleted?.Invoke(this);
		}

		public void Play()
		{
			Prepare();
			bool wasPlaying = playing;
			playing = true; paused = false;
			if (!wasPlaying) started?.Invoke(this);
		}

		public void Pause() { if (playing) paused = true; }

		public void Stop() { playing = paused = prepared = false; time = 0; }
	}
}
