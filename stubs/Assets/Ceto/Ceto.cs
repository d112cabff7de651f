// Stands in for the Ceto ocean package: a flat, still ocean at `level` (Ocean) and the buoyancy
// component whose isInWater tells whether its position is below that surface.
using UnityEngine;

namespace Ceto
{
	public class Ocean : MonoBehaviour
	{
		public static Ocean Instance { get; private set; }

		/// World height of the sea surface.
		public float level;

		void Awake() => Instance = this;

		void OnDestroy()
		{
			if (ReferenceEquals(Instance, this)) Instance = null;
		}

		/// The surface height at (x, z): the flat sea level.
		public float QueryWaves(float x, float z) => level;
	}

	public class BuoyantStructure : MonoBehaviour
	{
		public bool isInWater
		{
			get
			{
				Ocean ocean = Ocean.Instance;
				if (ocean == null) return false;
				Vector3 p = transform.position;
				return p.y < ocean.QueryWaves(p.x, p.z);
			}
		}
	}
}
