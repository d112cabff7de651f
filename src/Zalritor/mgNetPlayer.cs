using UnityEngine;

namespace Zalritor {
	/// <summary>
	/// The networked player on the player prefab (next to Player). Declared with the members its
	/// callers use; the network behaviour comes with a later issue, so for now they do nothing.
	/// </summary>
	public class mgNetPlayer : Photon.MonoBehaviour {
		public string avatarConfig = "";

		public static string getRndAvatarConfig() {
			return "";
		}

		public void updateGameStateRoomProp(GameState state) {
		}

		public void readBattleResultProps() {
		}

		public void updateRoomPropFlagOwner(string teamName, string ownerName) {
		}

		public void flagWon() {
		}

		public void flagGrab() {
		}

		public void showFireAim(Vector3 aimPos) {
		}

		[PunRPC]
		public void SendChatMessage(string msg) {
		}

		[PunRPC]
		public void RPCnewKill(int killerID, int victimID) {
		}

		[PunRPC]
		public void RPCselfDestruct(int photonID, string msg) {
		}

		[PunRPC]
		public void RPCdoDamage(int attackerID, int victimID, float dmg, Vector3 relativePos) {
		}

		[PunRPC]
		public void RPCenterCar(int carNetID, int viewID) {
		}

		[PunRPC]
		public void RPCexitCar(int carNetID, int viewID) {
		}

		[PunRPC]
		public void RPCstartRace() {
		}

		[PunRPC]
		public void RPCrankWon(int photonID, double elapsedTime) {
		}
	}
}
