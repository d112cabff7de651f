// Stands in for the Exploder package's ExploderObject: ExplodeObject removes the given object (the
// fragments are not simulated); Force is the strength callers also use for their own velocities.
using UnityEngine;

namespace Exploder
{
	public class ExploderObject : MonoBehaviour
	{
		public float Force = 30f;

		public void ExplodeObject(GameObject obj)
		{
			if (obj == null) return;
			obj.SetActive(false);
			Destroy(obj);
		}
	}
}
