using UnityEngine;

namespace Zalritor {
	/// <summary>
	/// The race mode's game manager. Declared with the members its callers use (saveClientXP is
	/// GameManager's); its behaviour comes with a later issue, so for now they do nothing.
	/// </summary>
	public class GameManagerRace : GameManager {
		public static new GameManagerRace s;

		public int totalLaps;
		public int numBotLookAheadPathPoints;
		public float baseBotSpeedCoef;
		public float botSpeedSeparation;

		public Transform getStartTF() {
			return null;
		}

		public void StartRace() {
		}

		public override void updateCarInfo(PlayerEntity _car) {
		}

		public override int getMyRankPointsEarned(int rankWon) {
			return 0;
		}

		public override void finish() {
		}
	}
}
