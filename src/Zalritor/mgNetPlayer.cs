using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Zalritor {
	/// <summary>
	/// The networked player on the player prefab (next to Player). On instantiation it inits its
	/// Player at once, the client's or a remote one. The owner sends its car's pose, velocity,
	/// input and turbo to the others by RPC (RPCsyncCar) at PhotonNetwork.sendRateOnSerialize;
	/// a remote copy eases its car toward the received state each physics step. It hosts the RPCs
	/// of damage, kills, chat, cars, race and flags, and the room props of the round.
	/// </summary>
	public class mgNetPlayer : Photon.MonoBehaviour {
		public string avatarConfig = "";

		/// How far a remote car moves toward its synced pose each physics step (0-1).
		public float syncLerp = 0.3f;
		/// A remote car further than this from its synced pose jumps there.
		public float syncSnapDist = 30f;

		Game g;
		Player player;
		bool inited;
		bool isRemote;

		bool hasSync;
		Vector3 syncPos, syncVel, syncAngVel;
		Quaternion syncRot = Quaternion.identity;
		float syncThrottle, syncSteer, syncTime, nextSendTime;

		/// A random avatar config "Character|cat|cat_type|…" for a bot or a new user, of a random
		/// gender; "" (MTAvatar then builds a random one) while the avatar art is not loaded.
		public static string getRndAvatarConfig() {
			if (!CharacterGenerator.ReadyToUse) return "";
			return CharacterGenerator.CreateWithRandomConfig(Random.value > 0.5f ? "Male" : "Female").GetConfig();
		}

		// PUN sends this right after PhotonNetwork.Instantiate, before the caller's next line.
		void OnPhotonInstantiate(PhotonMessageInfo info) {
			initPlayer();
		}

		void initPlayer() {
			if (inited) return;
			inited = true;
			g = Game.s;
			player = GetComponent<Player>();
			PhotonPlayer owner = photonView.owner;
			Hashtable props = owner != null ? owner.CustomProperties : new Hashtable();
			if (props["avatarConfig"] is string config) avatarConfig = config;

			int carNum = Game.chosenCarNum;
			if (!photonView.isMine && !int.TryParse(props["chosenCarNum"] as string, out carNum)) carNum = 1;
			carNum = Mathf.Clamp(carNum, 1, GameData.s.settings.carPrefabs.Length);

			isRemote = !photonView.isMine;
			player.init(photonView.isMine, photonView.viewID, owner != null ? owner.ID : 0, carNum);
			NetCar netcar = player.curEntity.tf.root.GetComponent<NetCar>();
			if (netcar) netcar.netPlayer = this;

			if (!photonView.isMine) {
				player.nickname = props["nickname"] as string ?? (owner != null ? owner.NickName : player.nickname);
				readBattleResultProps();
				g.addOtherPlayer(player);
				if (BotManager.s) BotManager.s.otherPlayerJoinedRoom(); // people take the bots' place
				string team = props["teamName"] as string;
				if (!string.IsNullOrEmpty(team)) player.assignTeam(team);
			}
		}

		void OnDestroy() {
			// A remote player who leaves takes his car along.
			// the Player beside it may be gone already in this same destroy
			if (!inited || !isRemote || ReferenceEquals(player, null)) return;
			// by reference: Player.Equals answers false for a destroyed Player
			if (g) g.otherPlayers.RemoveAll(p => ReferenceEquals(p, player));
			if (g && g.otherPlayers.Count == 0 && BotManager.s) BotManager.s.allPlayersLeftRoom(); // the bots come back for a lone player
			if (player.curEntity) Destroy(player.curEntity.gameObject);
		}

		void FixedUpdate() {
			if (!inited || player == null || player.curEntity == null) return;
			mgCar car = player.drivingCar;
			if (photonView.isMine) {
				if (car == null || !PhotonNetwork.inRoom || PhotonNetwork.otherPlayers.Length == 0 || Time.time < nextSendTime) return;
				nextSendTime = Time.time + 1f / Mathf.Max(1, PhotonNetwork.sendRateOnSerialize);
				photonView.RPC("RPCsyncCar", PhotonTargets.Others, car.tf.position, car.tf.rotation, car.rb.velocity, car.rb.angularVelocity,
					car.throttle, car.steer, car.turboActive);
			} else if (hasSync && car != null && car.isActive) {
				// Dead reckoning from the last state, eased in; the body keeps the sent velocity.
				Vector3 goal = syncPos + syncVel * Mathf.Min(Time.time - syncTime, 1f);
				if ((car.tf.position - goal).magnitude > syncSnapDist) {
					car.tf.position = goal;
					car.tf.rotation = syncRot;
				} else {
					car.tf.position = Vector3.Lerp(car.tf.position, goal, syncLerp);
					car.tf.rotation = Quaternion.Slerp(car.tf.rotation, syncRot, syncLerp);
				}
				car.rb.velocity = syncVel;
				car.rb.angularVelocity = syncAngVel;
				car.throttle = syncThrottle;
				car.steer = syncSteer;
			}
		}

		[PunRPC]
		void RPCsyncCar(Vector3 pos, Quaternion rot, Vector3 vel, Vector3 angVel, float throttle, float steer, bool turbo) {
			if (photonView.isMine || !inited) return;
			syncPos = pos;
			syncRot = rot;
			syncVel = vel;
			syncAngVel = angVel;
			syncThrottle = throttle;
			syncSteer = steer;
			syncTime = Time.time;
			hasSync = true;
			if (player.drivingCar) player.drivingCar.muTurboActive = turbo;
		}

		/// The master keeps the round's state in the room for players who join later.
		public void updateGameStateRoomProp(GameState state) {
			if (PhotonNetwork.room == null || !PhotonNetwork.isMasterClient) return;
			PhotonNetwork.room.CustomProperties["curGameState"] = (int)state;
			PhotonNetwork.room.SetCustomProperties(new Hashtable { { "curGameState", (int)state } });
		}

		/// Copies the owner's round results (string props) into the Player.
		public void readBattleResultProps() {
			if (photonView.owner == null) return;
			Hashtable props = photonView.owner.CustomProperties;
			int n;
			if (int.TryParse(props["xpEarned"] as string, out n)) player.assignXPearned(n);
			if (int.TryParse(props["killsWon"] as string, out n)) player.killsWon = n;
			if (int.TryParse(props["flagsWon"] as string, out n)) player.flagsWon = n;
			if (int.TryParse(props["xp"] as string, out n)) player.assignLevel(n);
		}

		/// Room prop "flagOwner_<team>": the nickname holding that team's flag, "" when none.
		public void updateRoomPropFlagOwner(string teamName, string ownerName) {
			if (PhotonNetwork.room == null) return;
			string key = "flagOwner_" + teamName;
			PhotonNetwork.room.CustomProperties[key] = ownerName ?? "";
			PhotonNetwork.room.SetCustomProperties(new Hashtable { { key, ownerName ?? "" } });
		}

		/// The client grabbed the enemy flag: the room and the others learn who holds it.
		public void flagGrab() {
			updateRoomPropFlagOwner(player.enemyTeamName, player.nickname);
			photonView.RPC("RPCflagGrab", PhotonTargets.Others);
		}

		/// The client brought the enemy flag home: every client scores the capture.
		public void flagWon() {
			photonView.RPC("RPCflagWon", PhotonTargets.All);
		}

		[PunRPC]
		void RPCflagGrab() {
			mgCar car = player.drivingCar;
			if (car == null || car.targetFlag == null || car.flagAttached != null) return;
			car.targetFlag.attachTo(car);
			car.flagAttached = car.targetFlag;
			g.inform(player.nickname + " grabbed the " + player.enemyTeamName + " flag!", 1);
		}

		[PunRPC]
		void RPCflagWon() {
			if (g.gameState == GameState.Results) return;
			g.inform(player.nickname + " captured the flag! +1 " + player.teamName + " Team!", 5);
			g.winningTeam = player.teamName;
			if (player.isClient) {
				int bonus = Mathf.FloorToInt(Game.flagWinBonusCoef * (g.getTeamEnemies(player).Length + 1));
				bonus = Mathf.RoundToInt(bonus * Game.distBetweenBasesFlagWinBonusCoef * g.distBetweenBases);
				player.addXPearned(bonus);
				player.damageICausedSinceCapture = 0;
				g.gameManager.setMyCustomProp("flagsWon", (player.flagsWon + 1).ToString());
				if (player.curEntity.flagAttached) updateRoomPropFlagOwner(player.enemyTeamName, null);
			}
			g.flagCaptured(player.curEntity);
			if (g.winningTeam == "red") g.teamRedFlags++;
			else if (g.winningTeam == "blue") g.teamBlueFlags++;
			g.updateTeamStats();
		}

		/// The client fired: the others replay the shot from this player's gun.
		public void showFireAim(Vector3 aimPos) {
			photonView.RPC("RPCshowFire", PhotonTargets.Others, aimPos);
		}

		[PunRPC]
		void RPCshowFire(Vector3 aimPos) {
			if (player.curEntity && player.curEntity.gun) player.curEntity.gun.showFire(aimPos);
		}

		[PunRPC]
		public void SendChatMessage(string msg) {
			mgChat.s.AddMessage(msg);
		}

		[PunRPC]
		public void RPCnewKill(int killerID, int victimID) {
			Player killer = g.getPlayerWithPhotonID(killerID);
			Player victim = g.getPlayerWithPhotonID(victimID);
			if (killer != null && victim != null) creditKill(killer, victim);
		}

		/// A kill on every client: the killer's count and team score; the client killer's XP.
		void creditKill(Player killer, Player victim) {
			killer.killsWon += 1;
			g.addTeamKill(killer.teamNameEnum);
			if (!killer.isClient) return;
			g.gameManager.setMyCustomProp("killsWon", killer.killsWon.ToString());
			g.gameManager.playerKilledEnemy(victim);
			int xp = victim.curEntity.getXPEarnedForKill(killer.curEntity);
			killer.addXPearned(xp);
			g.gameManager.informKillTexture(Mathf.FloorToInt(xp * Game.xpCoef), "Kill");
		}

		[PunRPC]
		public void RPCselfDestruct(int photonID, string msg) {
			Player p = g.getPlayerWithPhotonID(photonID);
			if (p == null || p.isClient) return;
			if (p.curEntity.health > 0) p.curEntity.addHealth(-100, PlayerEntity.InjuryCause.Suicide);
			if (!string.IsNullOrEmpty(msg)) g.inform(p.nickname + " " + msg);
		}

		[PunRPC]
		public void RPCdoDamage(int attackerID, int victimID, float dmg, Vector3 relativePos) {
			Player victim = g.getPlayerWithPhotonID(victimID);
			if (victim == null || victim.curEntity == null || victim.curEntity.health <= 0) return;
			victim.recordDamageThisLife(attackerID, dmg);
			victim.curEntity.addHealth(dmg, PlayerEntity.InjuryCause.Projectile);
			Player attacker = g.getPlayerWithPhotonID(attackerID);
			if (victim.curEntity.health <= 0 && attacker != null && attacker != victim) creditKill(attacker, victim);
		}

		[PunRPC]
		public void RPCenterCar(int carNetID, int viewID) {
			g.carManager.insertPlayer(carNetID, viewID);
		}

		[PunRPC]
		public void RPCexitCar(int carNetID, int viewID) {
			g.carManager.exitPlayer(carNetID, viewID);
		}

		[PunRPC]
		public void RPCstartRace() {
			GameManagerRace race = g.gameManager as GameManagerRace;
			if (race) race.StartRace();
		}

		[PunRPC]
		public void RPCrankWon(int photonID, double elapsedTime) {
			NetCar netcar = player.drivingCar ? player.drivingCar.netcar : FindObjectOfType<NetCar>();
			netcar.rankWonBot(photonID);
			Player p = g.getPlayerWithPhotonID(photonID);
			if (p) p.rankWonElapsedTime = elapsedTime;
		}
	}
}
