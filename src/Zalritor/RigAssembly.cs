using UnityEngine;

namespace Zalritor {
	/// <summary>The joints of a character rig, in the same order on the live body and on its ragdoll.</summary>
	public class RigAssembly : MonoBehaviour {
		public Transform[] joints = new Transform[0];

		/// <summary>The index of a joint, or -1 when it is not one of the joints.</summary>
		public int getID(Transform joint) {
			return System.Array.IndexOf(joints, joint);
		}
	}
}
