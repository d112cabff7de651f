/*
 * Opens the URL string with the platform's default handler when open is called.
 */
using UnityEngine;

public class OpenURL : MonoBehaviour {
	public string URL = "";

	public void open() {
		Application.OpenURL(URL);
	}
}
