using UnityEngine;

namespace Start
{
	/// "Garage": the upgrade shop, the car colours and choice, then the map.
	public static class GarageScene
	{
		public static void Build()
		{
			Kit.GameData();
		}
	}
}
