using UnityEngine;

namespace Zalritor {
	/// <summary>Suspension settings of an off-road car; OffroadCarController only looks it up.</summary>
	public class SuspensionOffroadCar : MonoBehaviour {
	}
}
