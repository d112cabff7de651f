using UnityEngine;
using Zalritor;

namespace Start
{
	/// The network player prefab GameManager.startClient instantiates by name through Photon
	/// (GameManager.playerPrefab): its PhotonView, the Player that mgNetPlayer inits at once, and the
	/// speed and hack reporters. Its car is the chosen car prefab, instantiated by Player.init.
	public static class PlayerPrefab
	{
		public const string Name = "NetPlayer";

		/// The registered prefab, for a map scene to set as GameManager.playerPrefab.
		public static GameObject prefab;

		/// Makes the prefab and registers it in Resources under its name (at boot).
		public static GameObject Register()
		{
			prefab = Engine.Prefab(Name, typeof(PhotonView), typeof(Player), typeof(mgNetPlayer), typeof(HackOff), typeof(HackOffSpeed));
			prefab.GetComponent<Player>().canExitCar = true; // E leaves the car (Game.exitCar)
			// the walker's controller, off while the player drives (CarManager.insertPlayer)
			prefab.AddComponent<CharacterController>().enabled = false;
			Engine.AddResource(Name, prefab);
			return prefab;
		}
	}
}
