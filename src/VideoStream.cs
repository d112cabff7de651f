/*
 * On start, points the required VideoPlayer at filename inside the StreamingAssets folder and
 * begins playback.
 */
using UnityEngine;
using UnityEngine.Video;

[RequireComponent (typeof(VideoPlayer))]
public class VideoStream : MonoBehaviour {
	public string filename = "air-wars-2.mp4";
	private VideoPlayer vidPlayer;

	private void Start () {
	    vidPlayer = GetComponent<VideoPlayer>();

	    var videoPath = "";

	    if (string.IsNullOrEmpty(videoPath))
	      videoPath = System.IO.Path.Combine(Application.streamingAssetsPath, filename);

	    // The path is a file location, so it works as a VideoPlayer url.
	    vidPlayer.url = videoPath;
	    vidPlayer.Play();
	}
}
