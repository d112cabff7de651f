// Stands in for Unity's Standard Assets: the Water package's WaterBase and PlanarReflection components
// (nothing is rendered; they hold what scripts set).
using UnityEngine;

namespace UnityStandardAssets.Water
{
	public class WaterBase : MonoBehaviour { }

	public class PlanarReflection : MonoBehaviour
	{
		public LayerMask reflectionMask = -1;
	}
}
