/*
 * Links a vehicle to the player driving it and relays entering, leaving, race start and finishing.
 * In multiplayer these go as Photon RPCs to the master client; in single player or with networking
 * off they are handled locally. enterCar takes netPlayer from the driver, so it must run before a
 * networked exitCar. rankWon finishes the local game and reports the finish. rankWonBot counts
 * finishers in the static Game.rankCount, saves per-login progress when the local player wins
 * first place, and announces the place.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

namespace Zalritor
{
	public class NetCar : MonoBehaviour
	{
		[HideInInspector] public int drivingCarID;
		[HideInInspector] public PlayerEntity car;
		[HideInInspector] public mgNetPlayer netPlayer; //owner for this netCar

		Game g;

		void Awake()
		{
			g = Game.s;
			car = GetComponent<PlayerEntity> ();
		}

		public void enterCar (PlayerEntity _car)
		{
			print ("NetCar: enterCar");
			netPlayer = _car.player.netPlayer; // the driver owns the car now

			// The CharacterController is switched off while driving; exitCar switches it back on.
			GetComponent<CharacterController>().enabled = false;

			if (!Game.isSinglePlayer && !Game.netOff)
			{
				// Stores the car's netID as a string; exitCar resets it to "0".
				g.gameManager.setMyCustomProp ("drivingCarID", "" + _car.netID);
				netPlayer.photonView.RPC ("RPCenterCar", PhotonTargets.MasterClient, _car.netID, netPlayer.photonView.viewID);
			}
		}

		public void exitCar (PlayerEntity _car)
		{
			// Returns before any RPC when the controller is missing, so the master is not told of
			// this exit.
			if (GetComponent<CharacterController>() == null)
			{
				print ("WARNING: exitCar() called on " + _car.name + " but no CharacterController attached! ABORT");
				return;
			}

			GetComponent<CharacterController>().enabled = true;

			if (!Game.isSinglePlayer && !Game.netOff)
			{
				netPlayer.photonView.RPC ("RPCexitCar", PhotonTargets.MasterClient, _car.netID, netPlayer.photonView.viewID);
				g.gameManager.setMyCustomProp ("drivingCarID", "0");
			}
		}

		public void startRace ()
		{
			print ("NetCar: startRace()");

			// Upgrades are applied only to the local client's own car.
			if (car.player.isClient)
			{
				if (Game.upgradesEnabled)
				{
					car.assignUpgrades (phpLogin.getUpgradesList (phpLogin.getUpgradesTxt ()));
				}
			}

			if (!Game.isSinglePlayer)
			{
				// Only the master client broadcasts the start to everyone; in single player the
				// race manager starts directly.
				if (PhotonNetwork.isMasterClient)
				{
					netPlayer.photonView.RPC ("RPCstartRace", PhotonTargets.All);	
				}
			}
			else
			{
				(g.gameManager as GameManagerRace).StartRace ();
			}

		}

		public void rankWon ()
		{
			// The local game is finished before the result is reported, on both the networked and
			// offline paths.
			g.gameManager.finish ();

			if (!Game.isSinglePlayer && !Game.netOff)
			{
				print ("XXXX CALL RPCrankWon!");
				netPlayer.photonView.RPC ("RPCrankWon", PhotonTargets.MasterClient, g.client.photonID, g.elapsedTime); // send to master
			}
			else
			{
				print ("SINGLEPLAYER: rankWonBot: g.player.photonID=" + g.client.photonID);
				rankWonBot (g.client.photonID);
			}
		}

		/// <summary>
		/// Each call raises Game.rankCount by one, so the first finisher gets place 1, the next
		/// place 2, and so on; nothing here resets it.
		/// </summary>
		public void rankWonBot (int rankWonPhotonID)
		{
			Game.rankCount++;
			print ("rankWonBot() > Game.rankCount=" + Game.rankCount); //rankCount is static

			//conversion of race to phase completions!
			if (rankWonPhotonID ==  g.client.photonID && Game.rankCount == 1)
			{
				//+1 races won
				int playerRacesWon = PlayerPrefs.GetInt(phpLogin.formLogin + "-playerRacesWon", 0) + 1;
				PlayerPrefs.SetInt (phpLogin.formLogin+"-playerRacesWon", playerRacesWon);
				print ("INCREMENTING "+phpLogin.formLogin+"-playerRacesWon >> " + playerRacesWon);

				//phases completions >> 
				int curPhasesCompleted = PlayerPrefs.GetInt(phpLogin.formLogin + Game.curMapLevelNum + "-phasesCompleted", 0);
				// Completed phases for this map rise by at most one per win, and only while below
				// the chosen phase; e.g. 2 completed with chosenPhase 3 becomes 3, but with
				// chosenPhase 2 stays 2.
				if (curPhasesCompleted < Game.chosenPhase)
				{
					curPhasesCompleted++;
					PlayerPrefs.SetInt (phpLogin.formLogin + Game.curMapLevelNum + "-phasesCompleted", curPhasesCompleted);
					print ("!!! INCREMENTING Game.chosenPhase:" + Game.chosenPhase + " phasesCompleted >> " + curPhasesCompleted);

					PlayerPrefs.SetInt (phpLogin.formLogin + Game.curMapLevelNum + "-prevPhaseSelected", Game.kPhaseKillAll); //prev always back to kill all at victory!
				}

				//!! The MAX level reached!
				print ("Game.curMapLevelNum=" + Game.curMapLevelNum);
				int curMaxLevelReached = PlayerPrefs.GetInt(phpLogin.formLogin + "-numberOfRacesDone", 0);

				// The furthest level reached advances by one step per win, and only while it is
				// behind the current map level number.
				if (curMaxLevelReached < Game.curMapLevelNum)
				{
					curMaxLevelReached++;
					PlayerPrefs.SetInt (phpLogin.formLogin + "-numberOfRacesDone", curMaxLevelReached);
					print ("!!! INCREMENTING Game.curMapLevelNum:" + Game.curMapLevelNum + " numberOfRacesDone >> " + curMaxLevelReached);
				}
			}

			print (Game.rankCount + ". rankWonBot:" + rankWonPhotonID);

			// A race bot ranks its own car (getPlayerWithPhotonID skips bots); others are found by photon ID.
			mgCar car = (this.car.player.isBot ? this.car.player : g.getPlayerWithPhotonID (rankWonPhotonID)).drivingCar;

			// Saves the place and finishing time on the player, then refreshes that car's info.
			car.player.rankWon = Game.rankCount;
			car.player.rankWonElapsedTime = g.elapsedTime;
			g.gameManager.updateCarInfo (car);


			print ("BOT! ---RPCrankWonInform-----------");
			print("BOT! rankWonCarName:" + rankWonPhotonID);
			print("BOT! rankWon:" + car.rankWon);
			print("BOT! rankWonElapsedTime:" + car.rankWonElapsedTime);

			string rankTxt = "";
			// Suffix by count: 1st, 2nd, 3rd, otherwise the count plus "th", e.g. 4th.
			switch (Game.rankCount)
			{
			case 1:
				rankTxt = "1st";
				break;
			case 2:
				rankTxt = "2nd";
				break;
			case 3:
				rankTxt = "3rd";
				break;
			default:
				rankTxt = Game.rankCount + "th";
				break;
			}

			string msg = car.player.nickname + " finished " + rankTxt + " place!";
			g.inform (msg, 4);
			g.gameManager.sortThePlayerList ();
		}
	}
}
