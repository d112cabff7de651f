/*
 * Ties one participant to its driven entity, team, XP, kill stats and damage history. init must
 * run first, because most other methods dereference curEntity, which init finds or instantiates.
 * doDamage scales hits by the target's armor; hits involving a bot are applied locally, and hits
 * between humans are sent by RPC. recordDamageThisLife feeds getGreatestEnemyID, which picks who
 * is credited when selfDestruct ends a life. Update starts a three-second reset countdown, and
 * FixedUpdate drains health during it before calling selfDestruct.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zalritor {
public class Player : MonoBehaviour , IComparable<Player> {

	public GameObject startCarPrefab;

	public bool isClient;
	public bool canExitCar;

	[HideInInspector]public mgNetPlayer netPlayer;
	[HideInInspector]public mgCar drivingCar;
	[HideInInspector]public PlayerEntity curEntity;

	[HideInInspector]public Transform tf;

	// player state
	[HideInInspector]public bool isAdmin;
	[HideInInspector]public bool reported;
	[HideInInspector]public bool isInCar;
	[HideInInspector]public int netID;
	[HideInInspector]public bool isBot;
	[HideInInspector]public bool isEnemy;

	private bool _isOutOfBounds;
	/// <summary>
	/// Only a change of value shows or clears the bottom message, so setting the same value
	/// repeatedly has no effect.
	/// </summary>
	[HideInInspector]public bool isOutOfBounds {
		get { return _isOutOfBounds; }
		set {
			if (!_isOutOfBounds && value == true){ // if not set but set to set
				Game.s.informBottom("Get Back to Battle!", 2f);
			}
			else if (_isOutOfBounds && !value){ // if is set but been set to not set
				Game.s.informBottom("", 2f);
			}
			_isOutOfBounds = value;
		}
	}

	[HideInInspector]public float timeOfLastActivity;

	// stats
	public int xpEarned = 0;
	[HideInInspector]public int flagsWon = 0;
	[HideInInspector]public int killsWon = 0;

	[HideInInspector]public bool savedClientXP;
	[HideInInspector]public int cFreezeMode = 0;

	[HideInInspector]public int curXP;
	[HideInInspector]public int curLevel;
	[HideInInspector]public float dmgLocalPlayerCaused = 0.0f; // this is a record of the damage i caused
	[HideInInspector]public float damageICausedSinceCapture = 0f;
	[HideInInspector]public Nametag nametag;
	public string teamName = "";
	public string enemyTeamName = "";
	public string nickname = "Unnamed";
	public TeamName teamNameEnum;
	public TeamName enemyTeamNameEnum;
	[HideInInspector]public bool killedHoldingFlag = false;
	public int photonID;
	public int actorID = 0;
	[HideInInspector]public int rankWon = 0;
	[HideInInspector]public double rankWonElapsedTime;

	[HideInInspector]public bool isActive = true;
	[HideInInspector]public float secsSinceKilled = 100f;
	[HideInInspector]public float fallDamageProtection = 100f;
	[HideInInspector]public Vector3 prevDeathPos = Vector3.zero;

	[HideInInspector]public bool countdownFreeroamActive;
	[HideInInspector]public Transform startposT;

	[HideInInspector]public bool botIsFinished = false; // this is only for bots during race. Once it finishes race, this is so they dont do anything anymore

	float prevSuicideTime = 0f;

	/// <summary>
	/// Seconds left in the reset countdown, 0 while idle. Update sets it to 3 and FixedUpdate
	/// counts it down.
	/// </summary>
	float cCommitingSuicide = 0;

	Game g;

	/// <summary>
	/// Maps an enemy's photon ID to the total absolute damage they dealt this life. It is null
	/// after revive until the next hit.
	/// </summary>
	public Dictionary <int, float> damageRecord;

	void Awake () {
		g = Game.s;
		tf = this.transform;
		netPlayer = GetComponent<mgNetPlayer>();
	}

	////////////////////////////////////
	/////// For Compare //////
	/// //////////////////////////////

	public override bool Equals(object p2) {
		// Identity is the actorID, so two separate Player objects with the same actorID are equal.
		Player p = p2 as Player;
		if( p == null ) {
			return false;
		}else {
			return (GetHashCode() == p.GetHashCode());
		}
	}

	public override int GetHashCode() {
		return actorID;
	}

	public int CompareTo(Player other)
	{
		// A null other compares as equal (0).
		if (other == null) return 0;
		else return (this.GetHashCode().CompareTo(other.GetHashCode()));
	}

	public int CompareTo(int other)
	{
		return (this.GetHashCode().CompareTo(other));
	}

	void OnDestroy () {
		if(nametag){
			Destroy(nametag.gameObject);
		}
	}

	/// <summary>
	/// The nametag is skipped only for bots while hideBotNames is set. curEntity has to be assigned
	/// before its init and insertPlayer calls below.
	/// </summary>
	public void init (bool _isPlayer, int _photonID, int _actorID, int _chosenEntityNum = 1, bool _isBot = false) {
		g = Game.s;

		isClient = _isPlayer;
		if(isClient)
		{
			g.client = this;
			print ("ASSIGN g.client="+ this);
		}
		isBot = _isBot;
		photonID = _photonID;
		actorID = _actorID;

		if(!isBot || !g.hideBotNames){
			nametag = GetComponent<Nametag>();
			if(nametag==null){
				nametag = gameObject.AddComponent<Nametag>() as Nametag;
			}
		}

		if(!isBot){ // player driving car

			if(Game.netOff){
				curEntity = FindObjectOfType(typeof(PlayerEntity)) as PlayerEntity;
				print ("Game.netOff!");
			}
			else{
				// The car index is 1-based: _chosenEntityNum 1 picks carPrefabs[0].
				GameObject entity = (GameObject)Instantiate(GameData.s.settings.carPrefabs[_chosenEntityNum-1], tf.position, tf.rotation);
				curEntity = entity.GetComponent<PlayerEntity>();
			}

		}
		else{
			curEntity = gameObject.GetComponent<PlayerEntity>();
		}


		curEntity.init();
		curEntity.insertPlayer(this);

		if(isClient){ // Only gets called once since the GameManager is called for each of the additional players in the PhotonNetwork.playerList
			if(Game.isSinglePlayer){
				nickname = "You";
			}
			else{
				nickname = phpLogin.formNickname;
			}
			assignLevel(phpLogin.curXP); //the account's XP, that the round's XP adds to (GameManager.saveClientXP)
		}
	}

	public void die(PlayerEntity.InjuryCause injuryCause){

		if(tf == null){
			print("OOPS! transform is null on Player.cs");
			return;
		}

		prevDeathPos = tf.position;

		cCommitingSuicide = 0f;

		// Pushing health to zero only while alive avoids killing an already dead entity a second
		// time.
		if(curEntity.health > 0){
			curEntity.updateHealth(0f, injuryCause);
		}
	}

	public void revive(){
		curEntity.health = 100f;
		killedHoldingFlag = false;
		secsSinceKilled = 0f;

		// Clearing the record restarts kill credit for the new life.
		damageRecord = null;
	}

	public void assignTeam(TeamName newTeamNameEnum, bool showTeammateProtected = true){
		// The enum is lower-cased, for example TeamName.Blue becomes "blue".
		assignTeam(newTeamNameEnum.ToString().ToLower(), showTeammateProtected);
	}

	public void assignTeam(string newTeamName, bool showTeammateProtected = true){
		print (this.name+" assignTeam="+newTeamName+"  isClient="+isClient) ;
		curEntity.showTeammateProtected = showTeammateProtected;
		teamName = newTeamName;

		// Any name other than "blue" is treated as red here.
		if(newTeamName == "blue"){
			teamNameEnum = TeamName.Blue;
			enemyTeamName = "red";
			enemyTeamNameEnum = TeamName.Red;
			curEntity.targetFlag = g.flagRed;
			curEntity.homeBase = g.baseBlue;
		}
		else{
			teamNameEnum = TeamName.Red;
			enemyTeamName = "blue";
			enemyTeamNameEnum = TeamName.Blue;
			curEntity.targetFlag = g.flagBlue;
			curEntity.homeBase = g.baseRed;
		}

		// assignIsEnemy reads the local client's team, so it waits until g.client exists.
		if(g.client){
			assignIsEnemy ();
		}

		if(drivingCar){
			drivingCar.assignTeam(teamName);
		}

		if(nametag){
			nametag.assignTeam(teamName);
		}
	}

	public void resetXPearned(){
		xpEarned = 0;
	}

	public int getXPearned(){
		return xpEarned;
	}

	/// <summary>
	/// Amounts go into both this round's xpEarned and the account total curXP. The level is then
	/// recomputed, and the local client publishes both values as custom properties.
	/// </summary>
	public void addXPearned(int amount){
		xpEarned += amount;

		curXP += amount;
		print ("addXPearned: "+amount+"  curXP="+curXP);

		curLevel = Game.calcLevel(curXP);

		if(isClient){
			g.gameManager.setMyCustomProp("xp", curXP.ToString());
			g.gameManager.setMyCustomProp("xpEarned", xpEarned.ToString());
		}
	}

	public void assignLevel(int xp){
		curXP = xp;
		curLevel = Game.calcLevel(curXP);
	}

	public void assignXPearned(int curXPearned){
		this.xpEarned = curXPearned;
	}

	public void assignIsEnemy(){
		// Red against blue gives true and blue against blue gives false; "neutral" on either side
		// always gives true.
		isEnemy = teamName != g.client.teamName || teamName == "neutral" || g.client.teamName == "neutral";
	}

	public void selfDestruct(string msg){
		if(curEntity.health > 0)
			curEntity.addHealth(-100, PlayerEntity.InjuryCause.None);
		// Only the local client in multiplayer announces the death. The top-damage enemy gets the
		// kill, and no kill is sent when nobody did damage.
		if(drivingCar && isClient && !Game.isSinglePlayer){
			int killerID = getGreatestEnemyID();

			if(g.client != null){
				if(killerID != -1)
					netPlayer.photonView.RPC("RPCnewKill", PhotonTargets.All, killerID, g.client.photonID);

				netPlayer.photonView.RPC("RPCselfDestruct", PhotonTargets.Others, g.client.photonID, msg);
			}

		}
	}
	public void recordDamageThisLife(int enemyPhotonID, float dmg){
		// Storing the absolute value lets negative health deltas add up as positive totals.
		dmg = Mathf.Abs(dmg);
		if(damageRecord == null)
			damageRecord = new Dictionary<int, float>();
		if(!damageRecord.ContainsKey(enemyPhotonID))
			damageRecord.Add(enemyPhotonID, dmg);
		else
			damageRecord[enemyPhotonID] += dmg;
	}

	/// <summary>
	/// Example: {7: 30, 9: 45} returns 9. Entries with 0 damage are never chosen, an empty or null
	/// record gives −1, and on a tie the entry enumerated first wins.
	/// </summary>
	int getGreatestEnemyID(){
		if(damageRecord == null)
			return -1;

		float greatestVal = 0;
		int greatestKey = -1;
		foreach(KeyValuePair<int, float> entry in damageRecord)
		{
			if(entry.Value > greatestVal){
				greatestVal = entry.Value;
				greatestKey = entry.Key;
			}
		}
		return greatestKey;
	}

	public float doDamage(Player damagedPlayer, float dmg, Vector3 relativePos){
		if(damagedPlayer.curEntity.health <= 0)
			return 0;

		// Damage is negative; with armorCoef 0.5 a −20 hit becomes −10, and the client's tallies
		// grow by 10.
		dmg *= damagedPlayer.curEntity.armorCoef;

		if(isClient){
			g.client.damageICausedSinceCapture += -dmg;
			damagedPlayer.dmgLocalPlayerCaused += -dmg;
		}

		// When a bot is on either side, damage and kill handling happen here. Hits between humans
		// go to every peer through RPCdoDamage.
		if(isBot || damagedPlayer.isBot){
			if(damagedPlayer.isBot)
				damagedPlayer.curEntity.botBrain.dmgByPlayer(this, dmg);

			damagedPlayer.curEntity.addHealth(dmg, PlayerEntity.InjuryCause.Projectile);

			if(damagedPlayer.curEntity.health <= 0){
				if(isClient)
					botKilledByLocalPlayer(damagedPlayer.curEntity);
				else
					BotManager.s.botKillWon(this, damagedPlayer);
			}

		}
		else if(!damagedPlayer.isBot && g.client){
			netPlayer.photonView.RPC("RPCdoDamage", PhotonTargets.All, g.client.photonID, damagedPlayer.photonID, dmg, relativePos);
		}
		return dmg;
	}

	public void valentineKill(){
		int xp = 50;
		addXPearned(xp);

		// The shown value is xp × Game.xpCoef rounded down.
		g.gameManager.informKillTexture(Mathf.FloorToInt(((xp * Game.xpCoef))), "Valentine");
	}

	void bugKill(){
		int xp = 100;
		addXPearned(xp);

		g.gameManager.informKillTexture(Mathf.FloorToInt(((xp * Game.xpCoef))), "Kill");
	}

	void botKilledByLocalPlayer(PlayerEntity botEntity){

		killsWon += 1;

		print("botKill killsWon="+killsWon);

		g.gameManager.playerKilledEnemy(this);

		if(!Game.isSinglePlayer){
			if(isClient){
				g.gameManager.setMyCustomProp("killsWon", g.client.killsWon.ToString());
			}
		}

		// XP comes from the killed bot's entity, which weighs it against this player's entity.
		int xp = botEntity.getXPEarnedForKill(curEntity);
		addXPearned(xp);

		print (nickname+" xpEarned="+xpEarned);

		g.gameManager.informKillTexture(Mathf.FloorToInt(((xp * Game.xpCoef))), "Kill");
		g.addTeamKill(teamNameEnum);
	}

	// Update is called once per frame
	void Update () {

		if(curEntity != null){
			// The Player object follows its entity every frame.
			tf.position = curEntity.tf.position;
			tf.rotation = curEntity.tf.rotation;
		}

		// RESET
		if(isClient){

			if(!mgChat.s.isFocused){
				if(g.playerResetEnabled || Application.isEditor){
					// A reset is only accepted while no countdown is running and the game is
					// outside the Countdown state.
					if(cCommitingSuicide == 0 && g.gameState != GameState.Countdown){
						
						bool bResetCommand = false;
						if(Input.GetKey(KeyCode.X) || Input.GetKey(KeyCode.R)){
							bResetCommand = true;
						}
						
						if(bResetCommand){
							
							if(Application.isEditor ){
								curEntity.addHealth(-100, PlayerEntity.InjuryCause.Suicide);
								return;
							}
							
							// The cooldown is 10 seconds, or 2 when the network is off. A press 4
							// s after the last reset reports 6 seconds to wait.
							float elapsed = Time.time - prevSuicideTime;
							float totalSecsToWait = 10;
							if(Application.isEditor){
								totalSecsToWait = 1;
							}
							if(Game.netOff){
								totalSecsToWait = 2;
							}
							if(elapsed > totalSecsToWait){
								cCommitingSuicide = 3f;
								g.inform("..RESETING..");
								prevSuicideTime = Time.time;
							}else{
								g.inform("[You cannot Reset for "+(Mathf.CeilToInt(totalSecsToWait - elapsed))+" seconds]");
							}
						}
					}
				}
			}
		}
	}

	void FixedUpdate () {

		secsSinceKilled += Time.deltaTime;

		if(isClient){
			if(cCommitingSuicide > 0){
				cCommitingSuicide -= Time.deltaTime;
				// One health point is removed per physics step while health is above 2, so the
				// drain alone never kills. selfDestruct finishes the job when the countdown runs
				// out.
				if(curEntity.health > 2){
					curEntity.addHealth(-1, PlayerEntity.InjuryCause.Suicide);
				}
				if(cCommitingSuicide < 0 ){ // fail-safe, if we didnt die from the gradual damage
					selfDestruct("");
					cCommitingSuicide = 0;
				}
			}
		}
	}
}
}
