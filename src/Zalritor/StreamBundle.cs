using UnityEngine;

namespace Zalritor {
	/// <summary>On the "StreamBundle" object that holds a streamed content bundle; kill removes it when leaving a room.</summary>
	public class StreamBundle : MonoBehaviour {
		public void kill() {
			Destroy(gameObject);
		}
	}
}
