/*
 * Builds a HitInfo from fixed position and velocity vectors on start, then prints the stored value
 * every frame.
 */
using UnityEngine;

namespace  Zalritor
{

public class TestInfo : MonoBehaviour {
   
   HitInfo recentHitInfo;
   
	void Start () {
		assignRecentHitInfo(new Vector3(1, 1, 1), new Vector3(2, 2, 2));
	}
	
	public void assignRecentHitInfo(Vector3 pos, Vector3 vel){
		recentHitInfo = new HitInfo(pos, vel);
		print("assignRecentHitInfo: recentHitInfo=" + recentHitInfo);
	}
	
	// Update is called once per frame
	void Update () {
		print(recentHitInfo);
	}
}

}
