using System.Reflection;
using UnityEngine;
using Zalritor;

namespace Start
{
	/// The car prefabs of GameSettings.carPrefabs (chosen by Game.chosenCarNum, 1-based). For now
	/// they hold what the garage reads: the mgCar with its type number and its paintable renderer
	/// (a "ColorMe" material, what mgCar.assignColor paints) and the Cosmetic with the car's name.
	/// The parts for driving (body, wheels, colliders, sound, gun) are still to come.
	public static class CarPrefabs
	{
		public static GameObject[] Make() => new[] { Car(1), Car(2) };

		static GameObject Car(int typeNum)
		{
			GameObject car = Engine.Prefab("Car" + typeNum);
			var body = Engine.Child(car, "Body", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
			body.sharedMaterials = new[] { new Material(Shader.Find("Standard")) { name = "ColorMe" } };
			var mg = car.AddComponent<mgCar>();
			mg.typeNum = typeNum;
			typeof(mgCar).GetField("colorRenderers", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(mg, new[] { body });
			car.AddComponent<Cosmetic>().typeName = "Car " + typeNum;
			return car;
		}
	}
}
