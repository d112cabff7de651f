/*
 * Shows a loading object and hides another, then loads a scene by name half a second later. The
 * name may be suffixed with a number. s points to the most recently started instance.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadScene : MonoBehaviour {
	public static LoadScene s;
	
	public GameObject loadingObj;
	public GameObject hideObj;

	private string fullSceneName;

	void Start() {
		s = this;
	}

	public void loadSceneName(string baseSceneName="Splash", int? id=null) {
		// For example, ("Level", 3) gives "Level3", while a null id keeps "Level".
		fullSceneName = (id==null)?(baseSceneName):(baseSceneName + id);
		if (hideObj) { hideObj.SetActive(false); }
		loadingObj.SetActive(true);
		Invoke("doDelayedLoadScene", 0.5f);
	}
	void doDelayedLoadScene() {
		SceneManager.LoadScene(fullSceneName);
	}
}
