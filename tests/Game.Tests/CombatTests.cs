using System;
using System.Linq;
using Start;
using UnityEngine;
using UnityEngine.UI;
using Zalritor;
using Xunit;

namespace Game.Tests
{
	/// Fighting in the arena from the start: the host's match with the bots its BotManager may spawn.
	public class CombatTests : GameTest
	{
		/// The bots the arena's BotManager spawns for a lone host, on its timer.
		static BotManager Bots(int count)
		{
			Until(() => BotManager.s.bots.Count >= count, 20);
			return BotManager.s;
		}

		/// Aims the mouse at a point through the main camera.
		static void AimAt(Vector3 p) => Input.SetMousePosition(Camera.main.WorldToScreenPoint(p));

		[Fact]
		public void ThePlayerShootsABotToDeathForTheKillAndXP()
		{
			Player me = InBattle("gunner1");
			BotManager bm = Bots(1);
			Player bot = bm.bots[0];
			Assert.Equal("red", bot.teamName);
			Assert.Equal("Bot 1", bot.nickname);
			// the bot parked ahead of the client
			mgCar car = bot.drivingCar;
			car.rb.velocity = Vector3.zero;
			car.tf.position = me.drivingCar.tf.position + me.drivingCar.tf.forward * 60 + Vector3.up;
			car.tf.rotation = me.drivingCar.tf.rotation;
			Engine.Frames(2);
			Assert.Equal("", bot.GetComponent<Nametag>().nameText.text); // an enemy's name is hidden
			Input.PressMouse(0);
			for (int i = 0; i < 200 && bot.curEntity.health == 100; i++)
			{
				AimAt(car.tf.position + Vector3.up);
				Engine.Frames(1);
			}
			// the first shell's blast hurts it once, as one enemy
			Assert.True(bot.curEntity.health < 100);
			// its name tag shows for a while once hit
			Engine.Frames(1);
			Assert.Equal("Bot 1", bot.GetComponent<Nametag>().nameText.text);
			Assert.Single(UnityEngine.Object.FindObjectsOfType<ParticleSystem>(), p => p.name == "DamageBlastBlue(Clone)");
			for (int i = 0; i < 600 && bot.curEntity.health > 0; i++)
			{
				AimAt(car.tf.position + Vector3.up);
				Engine.Frames(1);
			}
			Input.ReleaseMouse(0);
			Assert.True(bot.curEntity.health <= 0, "bot health " + bot.curEntity.health);
			Assert.Equal(1, me.killsWon);
			Assert.True(me.getXPearned() > 0);
			Assert.False(car.isActive);
			// back at its base after its respawn delay, whole
			Until(() => car.isActive, 5);
			Assert.Equal(100, car.health);
			Assert.True((car.tf.position - GameObject.Find("spawnPos_red").transform.position).magnitude < 10);
			Assert.Empty(Engine.errors);
		}
	
		[Fact]
		public void ThePlayerShootsARemotePlayersCarStanding62mAheadOnTheRoad()
		{
			Player me = InBattle("gunner2");
			mgCar car = me.drivingCar;
			Engine.Run(2); // on the road
			// her client holds her car still on the road ahead: a shell that senses it there explodes a frame (12 m) past it
			Vector3 at = car.tf.position + car.tf.forward * 62;
			PhotonPlayer ann = PhotonStandIn.AddRemotePlayer("Ann", new ExitGames.Client.Photon.Hashtable { { "teamName", "red" }, { "nickname", "Ann" }, { "chosenCarNum", "1" } });
			Player her = PhotonStandIn.InstantiateFor(ann, PlayerPrefab.Name, at, car.tf.rotation).GetComponent<Player>();
			Input.PressMouse(0);
			Until(() =>
			{
				PhotonStandIn.DeliverRpc(ann, her.netPlayer.photonView, "RPCsyncCar", at, car.tf.rotation, Vector3.zero, Vector3.zero, 0f, 0f, false);
				AimAt(her.drivingCar.tf.position + Vector3.up);
				return her.curEntity.health < 100;
			}, 3);
			Input.ReleaseMouse(0);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void ABotFightsBackAndItsKillIsScoredForItsTeam()
		{
			Player me = InBattle("target1");
			BotManager bm = Bots(1);
			Player bot = bm.bots[0];
			// an odd bot hunts the client, angry for good; it drives off from its base
			Vector3 start = bot.tf.position;
			Engine.Run(2);
			Assert.Equal(BotBrain.Intention.AttackClient, bot.curEntity.botBrain.intent);
			Assert.True((bot.tf.position - start).magnitude > 10, "the bot stays");
			mgCar car = bot.drivingCar, mine = me.drivingCar;
			car.rb.velocity = Vector3.zero;
			car.tf.position = mine.tf.position + mine.tf.forward * 40 + Vector3.up;
			car.tf.rotation = Quaternion.LookRotation(-mine.tf.forward);
			Until(() => mine.health < 100, 10);
			// it finishes the client off: the kill, its team's score and the orbs where the client died
			mine.health = 5;
			Until(() => !mine.isActive, 30);
			Assert.Equal(1, bot.killsWon);
			Assert.Equal(1, Zalritor.Game.s.teamRedKills);
			Assert.Equal(1, PhotonNetwork.room.CustomProperties["redKills"]);
			Assert.Equal(0f, me.secsSinceKilled, 1);
			Orb[] orbs = UnityEngine.Object.FindObjectsOfType<Orb>();
			Assert.Equal(3, orbs.Length);
			Assert.All(orbs, o => Near(mine.deathPos, o.transform.position, 1));
			// the client is back at its base after the respawn delay
			Until(() => mine.isActive, 10);
			Assert.True((mine.tf.position - GameObject.Find("spawnPos_" + me.teamName).transform.position).magnitude < 10);
			Assert.Empty(Engine.errors);
		}
	
		static void Teleport(PlayerEntity car, Vector3 p)
		{
			car.rb.velocity = Vector3.zero;
			car.rb.position = car.tf.position = p;
		}

		static float Ground(Vector3 p) => MapManager.s.getTerrainManagerAtWorldPos(p).terrain.SampleHeight(p);

		/// Puts the car on the ground 30 m short of a point, facing it, and holds W until done.
		static void DriveInto(mgCar car, Vector3 p, Func<bool> done)
		{
			Vector3 from = p - (p - car.tf.position).ClampY0().normalized * 30;
			Teleport(car, new Vector3(from.x, Ground(from) + 1, from.z));
			car.tf.rotation = Quaternion.LookRotation((p - from).ClampY0());
			Input.PressKey(KeyCode.W);
			Until(done, 10);
			Input.ReleaseKey(KeyCode.W);
		}

		[Fact]
		public void ThePlayerAndARemotePlayerEachDriveTheEnemyFlagHomeAndScore()
		{
			Player me = InBattle("flagger1");
			var g = Zalritor.Game.s;
			Flag red = GameObject.Find("flag-red").GetComponent<Flag>(), blue = GameObject.Find("flag-blue").GetComponent<Flag>();
			Vector3 redHome = red.tf.position;
			mgCar car = me.drivingCar;
			// the own flag is not for grabbing
			Teleport(car, blue.tf.position);
			Engine.Frames(3);
			Assert.Null(car.flagAttached);
			// the enemy's, on the ground, driven into: it rides on the car, small, its trigger off
			DriveInto(car, red.tf.position, () => car.flagAttached == red);
			Assert.Same(car, red.ownerCar);
			Assert.False(red.GetComponent<Collider>().enabled);
			Teleport(car, car.tf.position + new Vector3(0, 0, -200));
			Engine.Frames(2);
			Assert.True((red.tf.position - car.tf.position).magnitude < 10);
			Assert.Equal("Driver", PhotonNetwork.room.CustomProperties["flagOwner_red"]);
			// the team's panel tells who carries it
			Engine.Run(2.1f);
			Text line = g.canvasGame.infotags.playerInfoTxtsBlue[0];
			Assert.StartsWith("Driver\nK: 0  F: 0  Lvl: ", line.text);
			Assert.True(line.transform.GetChild(0).gameObject.activeSelf);
			// driven home into the own base's trigger: the capture, the team's flag, the XP bonus and both flags home
			DriveInto(car, GameObject.Find("baseTrig-blue").transform.position, () => g.gameState == GameState.FlagCaptured);
			Assert.Equal(1, g.teamBlueFlags);
			Assert.Equal(1, PhotonNetwork.room.CustomProperties["blueFlags"]);
			Assert.Equal(1, me.flagsWon);
			Assert.True(me.getXPearned() > 0);
			Assert.Null(car.flagAttached);
			Near(redHome, red.tf.position);
			Assert.True(red.attachedToBase && blue.attachedToBase);
			Assert.Equal("", PhotonNetwork.room.CustomProperties["flagOwner_red"]);
			Until(() => g.gameState == GameState.Battle, 10);
			// a remote player of the red team: her client takes the blue flag where her car meets it and scores at her base
			PhotonPlayer ann = PhotonStandIn.AddRemotePlayer("Ann", new ExitGames.Client.Photon.Hashtable { { "teamName", "red" }, { "nickname", "Ann" }, { "chosenCarNum", "1" } });
			Player her = PhotonStandIn.InstantiateFor(ann, PlayerPrefab.Name, blue.tf.position + Vector3.forward * 40, Quaternion.identity).GetComponent<Player>();
			void Send(string rpc, params object[] args) => PhotonStandIn.DeliverRpc(ann, her.netPlayer.photonView, rpc, args);
			Send("RPCsyncCar", blue.tf.position, Quaternion.identity, Vector3.zero, Vector3.zero, 0f, 0f, false);
			Send("RPCflagGrab");
			Assert.Same(her.drivingCar, blue.ownerCar);
			Send("RPCsyncCar", GameObject.Find("baseTrig-red").transform.position, Quaternion.identity, Vector3.zero, Vector3.zero, 0f, 0f, false);
			Engine.Frames(2);
			Assert.True((blue.tf.position - GameObject.Find("baseTrig-red").transform.position).magnitude < 10);
			Send("RPCflagWon");
			Until(() => g.gameState == GameState.FlagCaptured, 2);
			Assert.Equal(1, g.teamRedFlags);
			Assert.True(blue.attachedToBase);
			Assert.Empty(Engine.errors);
		}
	
		[Fact]
		public void ADeathmatchRoundCountsEachTeamsKills()
		{
			Zalritor.Game.totalTimePerRound = 6;
			Player me = InBattle("fighter1", 1);
			var g = Zalritor.Game.s;
			Assert.Equal(ArenaMode.TeamDeathMatch, Zalritor.Game.arenaMode);
			BotManager bm = Bots(2);
			Until(() => bm.bots.Count == 2, 5);
			Player ann = bm.bots[0], bob = bm.bots[1];
			// a kill each way, each counted for the killer's team
			me.doDamage(ann, -150, Vector3.zero);
			bob.doDamage(me, -150, Vector3.zero);
			Engine.Frames(2);
			Assert.Equal(1, me.killsWon);
			Assert.Equal(1, bob.killsWon);
			Assert.Equal("Kills: 1", g.canvasGame.txtKillsBlue.text);
			Assert.Equal("Kills: 1", g.canvasGame.txtKillsRed.text);
			Assert.Equal(1, PhotonNetwork.room.CustomProperties["redKills"]);
			// the round ends; the next starts from no kills with the teams' panel up
			Until(() => g.gameState == GameState.Results, 10);
			g.canvasGame.showPanelTeamInfo(false);
			Until(() => g.gameState == GameState.Battle, 15);
			Assert.Equal("Kills: 0", g.canvasGame.txtKillsRed.text);
			Assert.True(g.canvasGame.panelTeamInfo.activeSelf);
			Assert.Empty(Engine.errors);
		}
	
		[Fact]
		public void AMineLaunchedAmongEnemiesBlowsUpAndHurtsThem()
		{
			Player me = InBattle("miner1");
			BotManager bm = Bots(1);
			mgCar bot = bm.bots[0].drivingCar;
			Teleport(bot, me.drivingCar.tf.position + me.drivingCar.tf.forward * 60 + Vector3.up);
			int units = UnityEngine.Object.FindObjectsOfType<PlayerEntity>().Length;
			// a mine as the Catapult throws one, on the player's team, then released to look for enemies
			// held in the line of fire, as the Catapult holds it before the release
			Vector3 gun = me.drivingCar.gun.firePoint.position;
			Vector3 hold = Vector3.Lerp(gun, bot.tf.position + Vector3.up, 0.5f);
			GameObject mineObj = UnityEngine.Object.Instantiate(CombatParts.mine, hold, Quaternion.identity);
			Engine.Frames(2);
			var mine = mineObj.GetComponent<ExplosiveMine>();
			Assert.Equal(units + 1, UnityEngine.Object.FindObjectsOfType<PlayerEntity>().Length); // its own unit, no stray car
			Assert.Equal("blue", mineObj.GetComponent<Player>().teamName);
			// a young mine lets the player's shells through to the bot behind it
			Input.PressMouse(0);
			for (int i = 0; i < 200 && bot.health == 100; i++)
			{
				mineObj.transform.position = hold;
				mineObj.GetComponent<Rigidbody>().velocity = Vector3.zero;
				AimAt(bot.tf.position + Vector3.up);
				Engine.Frames(1);
			}
			Input.ReleaseMouse(0);
			Assert.True(bot.health < 100);
			Engine.Frames(10);
			Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<mgProjectile>(), p => p.gameObject != mineObj && (p.transform.position - hold).magnitude < 2);
			float health = bot.health;
			// released near the bot, it finds it and blows up
			Teleport(bot, mineObj.transform.position + Vector3.forward * 3);
			mine.startCheckingAreaEnemies();
			Until(() => bot.health < health, 5);
			Assert.False(mine.GetComponent<mgProjectile>().alive); // its blast is spent
			Assert.Empty(Engine.errors);
		}
	
		[Fact]
		public void AShellsBlastThrowsALooseCrate()
		{
			mgCar car = InBattle("blaster1").drivingCar;
			Engine.Run(1);
			// a concrete block (a shell stops on it) 30 m ahead, and a loose crate 2 m beside it, settled on the ground
			var block = new GameObject("Block", typeof(BoxCollider));
			block.tag = "Concrete";
			block.transform.position = car.tf.position + car.tf.forward * 30 + Vector3.up;
			var crate = new GameObject("Crate", typeof(BoxCollider), typeof(Rigidbody)).GetComponent<Rigidbody>();
			crate.mass = 50;
			crate.position = block.transform.position + car.tf.right * 2;
			Engine.Run(1);
			Input.PressMouse(0);
			for (int i = 0; i < 200 && crate.velocity.magnitude < 0.1f; i++)
			{
				AimAt(block.transform.position);
				Engine.Frames(1);
			}
			Input.ReleaseMouse(0);
			// the blast's full push (5000), not the tenth a car takes
			Assert.True(crate.velocity.magnitude > 1.5f, "crate speed " + crate.velocity.magnitude);
			Assert.Empty(Engine.errors);
		}

		static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);

		[Fact]
		public void HitBlastSoundsComeFromEveryClip()
		{
			InBattle("listener1");
			var g = Zalritor.Game.s;
			g.sndHitBlasts = new[] { Clip("blastShort", 1), Clip("blastLong", 4) };
			g.sndHitBlastMix = new[] { Clip("mix", 0.5f) };
			var sources = Enumerable.Range(0, 12).Select(i =>
			{
				var o = new GameObject("HitBlast" + i, typeof(AudioSource));
				o.AddComponent<RandomSound>().type = SoundType.HitBlast;
				return o.GetComponent<AudioSource>();
			}).ToList();
			Engine.Frames(1);
			Assert.All(sources, s => Assert.True(s.isPlaying));
			// two seconds on, only the long clip still sounds: some of the blasts chose it
			Engine.Run(2);
			Assert.Contains(sources, s => s.isPlaying);
			Assert.Contains(sources, s => !s.isPlaying);
			Assert.Empty(Engine.errors);
		}
	}
}
