/*
 * When the local client's player touches this object, the client self-destructs with a suicide
 * message.
 */
using UnityEngine;

namespace Zalritor {
	public class KillOnContact : MonoBehaviour {
		void OnCollisionEnter(Collision col){
			if (col.collider.tag == "Player" && col.gameObject.GetComponent<Player> ().isClient) {
				Game.s.client.selfDestruct ("Commited Suicide!");
			} 
		}
	}
}
