using UnityEngine;

namespace Zalritor {
	/// <summary>Flight tuning of a jet (on the jet prefab next to mgCar) and its runway state and home carrier.</summary>
	public class JetParams : MonoBehaviour {
		public AircraftCarrier aircraftCarrier;
		public bool autoTurboOnRunway = true;
		public bool cockpitEnabled = true;

		public float jetThrottleRate = 0.5f;
		public float jetRotSpeed = 2f;
		public float underwaterSteerFrict = 0.5f;
		public float underwaterFrict = 0.98f;
		public float rotSpeedToVelCoef = 1f;
		public float jetBankZCoef = 0.05f;
		public float jetBankXCoef = 0.02f;
		public float aerodynamicEffect = 0.02f;
		public float groundedLiftCoef = 0.1f;
		public float jetLiftCoef = 1f;
		public float wheelDmgThresh = 10f;
		public float wheelDmgCoef = 1f;
		public Vector2 mouseSensitivity = new Vector2(0.1f, 0.1f);
		public Vector2 bankingClamp = new Vector2(45f, 60f);

		[HideInInspector] public bool isOnRunway;
		[HideInInspector] public float timeSinceRunway;
		[HideInInspector] public Quaternion exitRunwayRot = Quaternion.identity;
		[HideInInspector] public TeamName teamName;

		/// <summary>Takes the team's aircraft carrier as the jet's runway.</summary>
		public void assignTeam(TeamName team) {
			teamName = team;
			foreach (AircraftCarrier carrier in FindObjectsOfType<AircraftCarrier>()) {
				if (carrier.teamName == team) {
					aircraftCarrier = carrier;
					break;
				}
			}
		}

		/// <summary>A wrecked jet is off the runway.</summary>
		public void explode() {
			isOnRunway = false;
			timeSinceRunway = 0;
		}
	}
}
