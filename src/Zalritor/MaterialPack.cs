using UnityEngine;

namespace Zalritor {
	/// <summary>The materials an avatar prefab's parts are painted with, found by name.</summary>
	public class MaterialPack : MonoBehaviour {
		public Material[] materials = new Material[0];
	}
}
