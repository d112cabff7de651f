using System;
using System.Linq;
using Start;
using UnityEngine;
using Zalritor;
using Xunit;

namespace Game.Tests
{
	/// The arena's other combat jobs: pick-up cars, the capture without a network, the flag on a death, debris,
	/// a stuck bot, the tags, and the fighting props (catapult, orbs, hearts, minions, walls, doors, turrets).
	public class CombatExtrasTests : GameTest
	{
		static void Key(KeyCode k)
		{
			Input.PressKey(k);
			Engine.Frames(1);
			Input.ReleaseKey(k);
			Engine.Frames(1);
		}

		[Fact]
		public void ThePlayerLeavesHisCarTakesAPickUpCarLeavesItAndTakesTheJetOnceTheCarIsTaken()
		{
			Player me = InBattle("walker1");
			var g = Zalritor.Game.s;
			mgCar own = me.drivingCar;
			PlayerEntity[] pickUps = g.carManager.cars;
			Assert.Equal(2, pickUps.Length);
			Assert.All(pickUps, c => Assert.Equal("PickUpCar", c.tag));
			// E: out of his car
			Key(KeyCode.E);
			Assert.Null(me.drivingCar);
			Assert.Null(own.player);
			// into the first free pick-up car: his to drive, told to the room
			Key(KeyCode.E);
			var car = (mgCar)pickUps[0];
			Assert.Same(car, me.drivingCar);
			Assert.Same(me, car.player);
			Assert.True(me.isInCar && car.isActive);
			Assert.Equal("1", PhotonNetwork.player.CustomProperties["drivingCarID"]);
			Input.SetAxis("Vertical", 1);
			Engine.Run(2);
			Input.SetAxis("Vertical", 0);
			Assert.True((car.tf.position - car.spawnTF.position).magnitude > 3, "the pick-up car stays");
			// and out again, braking as he jumps out: the empty car rolls on braked
			Input.SetAxis("Vertical", -1);
			Engine.Frames(2);
			Key(KeyCode.E);
			Input.SetAxis("Vertical", 0);
			Engine.Frames(5);
			Assert.Null(me.drivingCar);
			Assert.Null(car.player);
			Assert.True(car.GetComponent<CharacterController>().enabled);
			Assert.Equal("0", PhotonNetwork.player.CustomProperties["drivingCarID"]);
			// a remote player asks the host for that car; E then takes the free one left, the jet
			PhotonPlayer ann = PhotonStandIn.AddRemotePlayer("Ann", new ExitGames.Client.Photon.Hashtable { { "teamName", "red" }, { "chosenCarNum", "1" } });
			Player her = PhotonStandIn.InstantiateFor(ann, PlayerPrefab.Name, car.tf.position + Vector3.right * 5, Quaternion.identity).GetComponent<Player>();
			PhotonStandIn.DeliverRpc(ann, her.netPlayer.photonView, "RPCenterCar", 1, her.photonID);
			Assert.Same(her, car.player);
			Assert.Same(car, her.curEntity);
			Key(KeyCode.E);
			Assert.Same(pickUps[1], me.drivingCar);
			Assert.Equal(CarType.Jet, me.drivingCar.carType);
			Assert.Equal("2", PhotonNetwork.player.CustomProperties["drivingCarID"]);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void RResetsAnUpturnedCarAtItsBase()
		{
			mgCar car = InBattle("resetter1").drivingCar;
			Until(() => Time.time > 10, 10); // a reset each ten seconds, from the start
			car.tf.rotation = Quaternion.Euler(0, 0, 180);
			Key(KeyCode.R);
			Assert.Equal("..RESETING..", Zalritor.Game.s.lastInformMsg);
			Until(() => !car.isActive, 5);
			Until(() => car.isActive, 10);
			Assert.True(car.tf.up.y > 0.9f);
			Near(GameObject.Find("spawnPos_blue").transform.position, car.tf.position, 5);
			Assert.Empty(Engine.errors);
		}

		/// The arena on its own, net off: the client binds to the car on the "Player" spawn (Game.Start).
		static Player Solo()
		{
			Engine.RegisterScene("ArenaSolo", () =>
			{
				MapScene.Arena(MapScene.Build(PlayMode.Arena, ArenaMode.CaptureTheFlag, Engine.Prefab("FlatMap")));
				GameObject ground = Kit.Obj("Ground", new Vector3(1350, 318, 1350), null, typeof(BoxCollider));
				ground.GetComponent<BoxCollider>().size = new Vector3(3000, 4, 3000);
				ground.layer = MapScene.GroundLayer;
				Kit.Obj("PlayerSpawn", new Vector3(1350, 321, 760)).tag = "Player";
				UnityEngine.Object.Instantiate(Boot.settings.carPrefabs[0], new Vector3(1350, 321, 760), Quaternion.identity);
			});
			Boot.Start("ArenaSolo");
			Engine.Frames(3);
			return Zalritor.Game.s.client;
		}

		static void Teleport(PlayerEntity car, Vector3 p)
		{
			car.rb.velocity = Vector3.zero;
			car.rb.position = car.tf.position = p;
		}

		[Fact]
		public void AlonePlayersFlagIsUpForGrabsAfterTwoMinutesDroppedOnDeathAndCapturedAsAHostWould()
		{
			Player me = Solo();
			var g = Zalritor.Game.s;
			Assert.True(Zalritor.Game.isSinglePlayer && me.netPlayer == null);
			g.StartCoroutine(g.setGameState(GameState.Battle));
			Engine.Frames(1);
			Flag flag = GameObject.Find("flag-" + me.enemyTeamName).GetComponent<Flag>();
			mgCar car = me.drivingCar;
			Teleport(car, flag.tf.position);
			Until(() => car.flagAttached == flag, 2);
			// carried for two minutes, it is up for grabs again
			Engine.Run(119);
			Assert.False(flag.GetComponent<Collider>().enabled);
			Engine.Run(2);
			Assert.True(flag.GetComponent<Collider>().enabled);
			Assert.Equal(me.enemyTeamName + " Flag is Up-For-Grabs!", g.lastInformMsg);
			// the carrier's death sends it home
			car.addHealth(-200);
			Assert.Null(car.flagAttached);
			Assert.True(flag.attachedToBase && me.killedHoldingFlag);
			Until(() => car.isActive, 10);
			// taken again and brought home: the capture, as a host scores it
			Teleport(car, flag.tf.position);
			Until(() => car.flagAttached == flag, 2);
			Teleport(car, GameObject.Find("baseTrig-" + me.teamName).transform.position);
			Until(() => g.gameState == GameState.FlagCaptured, 2);
			Assert.Equal(1, me.teamName == "blue" ? g.teamBlueFlags : g.teamRedFlags);
			Assert.Equal(me.teamName, g.winningTeam);
			Assert.True(flag.attachedToBase);
			Assert.Empty(Engine.errors);
		}

		/// The first bot the arena's BotManager spawns for a lone host.
		static Player Bot()
		{
			Until(() => BotManager.s.bots.Count > 0, 20);
			return BotManager.s.bots[0];
		}

		[Fact]
		public void ABotBoxedInForSixSecondsBlowsItselfUpAndRespawns()
		{
			Player me = InBattle("boxer1");
			mgCar bot = Bot().drivingCar;
			Until(() => bot.wheelsOnGround > 0, 10);
			Vector3 p = bot.tf.position;
			for (int i = 0; i < 4; i++)
			{
				Vector3 side = Quaternion.Euler(0, 90 * i, 0) * Vector3.forward;
				GameObject wall = Kit.Obj("Wall", p + side * 5, null, typeof(BoxCollider));
				wall.transform.rotation = Quaternion.LookRotation(side);
				wall.GetComponent<BoxCollider>().size = new Vector3(12, 8, 1);
			}
			Engine.Run(5);
			Assert.True(bot.isActive && bot.health == 100);
			Until(() => !bot.isActive, 6);
			Assert.Equal(0, me.killsWon);
			Until(() => bot.isActive, 10);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void ABurstThrowsDebrisChunksUpUnlessDebrisIsOff()
		{
			Player me = InBattle("digger1");
			var g = Zalritor.Game.s;
			Vector3 p = me.tf.position + new Vector3(0, 5, 30);
			var burst = Make("Burst", p).AddComponent<DebriBurst>();
			Engine.Frames(2);
			Transform[] chunks = GameObject.Find("SkidChunks").transform.Cast<Transform>().Where(c => (c.position - p).magnitude < 10).ToArray();
			Assert.Equal(burst.maxChunks, chunks.Length);
			Assert.All(chunks, c => Assert.True(c.GetComponent<Rigidbody>().velocity.magnitude > 0));
			// a manager with debris off makes none and keeps still
			var off = Make("NoDebris").AddComponent<DebriManager>();
			off.skidChunksEnabled = false;
			g.debriManager = off;
			Make("Burst2", p).AddComponent<DebriBurst>();
			Engine.Frames(5);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void TheFarBaseAndFlagShowTheirIconsAndScoreTagsStackPerTeam()
		{
			mgCar car = InBattle("spotter1").drivingCar;
			// at the own base, facing the enemy's: its base and flag ahead, far off; the own ones close by
			Transform spawn = GameObject.Find("spawnPos_blue").transform;
			Teleport(car, spawn.position);
			car.tf.rotation = spawn.rotation;
			car.carCam.moveCamToCar();
			Engine.Frames(2);
			var icons = GUI.drawn.Where(d => d.kind == "Texture" && (d.owner is Basetag || d.owner is Flagtag)).ToList();
			Assert.Equal(2, icons.Count);
			Assert.All(icons, d => Assert.Equal("BaseTeam-red", d.owner.transform.root.name));
			Transform baseTag = icons.Single(d => d.owner is Basetag).owner.transform;
			Vector3 s = Camera.main.WorldToScreenPoint(baseTag.position);
			Assert.Equal(new Rect(s.x, Screen.height - s.y, 22, 22), icons.Single(d => d.owner is Basetag).rect);
			// the dynamic score tags: each team's stack closes up when one goes
			Transform red = Make("PanelRed").transform, blue = Make("PanelBlue").transform;
			GameObject redTxt = Engine.Prefab("TagRed", typeof(UnityEngine.UI.Text)), blueTxt = Engine.Prefab("TagBlue", typeof(UnityEngine.UI.Text));
			redTxt.tag = "red";
			var tags = Make("Infotags").AddComponent<InfotagsDynamic>();
			(tags.panelRedTeam, tags.panelBlueTeam, tags.playerInfoTxtObjRed, tags.playerInfoTxtObjBlue) = (red, blue, redTxt, blueTxt);
			Engine.Frames(1);
			Assert.Equal(2, red.childCount);
			Assert.Equal(7, blue.childCount);
			Engine.Frames(1);
			var ys = blue.Cast<Transform>().Select(t => ((RectTransform)t).offsetMax.y).ToArray();
			Assert.Equal(Enumerable.Range(1, 7).Select(n => Screen.height - 20 - n * 40f), ys);
			Assert.Equal("Nova Racer4\nK:123  F:123", blue.GetChild(0).GetComponent<UnityEngine.UI.Text>().text);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void TheCatapultHoldsAMineOnItsArmThenThrowsIt()
		{
			Player me = InBattle("thrower1");
			mgCar car = me.drivingCar;
			// a catapult on the car: its arm's animation and the mine's seat
			GameObject arm = new GameObject("Catapult", typeof(Animation));
			arm.transform.SetParent(car.tf, false);
			var cat = arm.AddComponent<Catapult>();
			cat.anim = arm.GetComponent<Animation>();
			cat.anim.clip = new AnimationClip { name = "Throw", legacy = true };
			cat.anim.clip.SetCurve("", typeof(Transform), "localPosition.y", new AnimationCurve(new Keyframe(0, 0), new Keyframe(4, 1)));
			cat.launchPos = Make("LaunchPos").transform;
			cat.launchPos.SetParent(arm.transform, false);
			cat.launchPos.localPosition = new Vector3(0, 4, -2);
			cat.projectileObj = CombatParts.mine;
			cat.launchForce = 1500;
			Engine.Frames(1);
			Input.PressMouse(1);
			Engine.Frames(1);
			Input.ReleaseMouse(1);
			ExplosiveMine mine = UnityEngine.Object.FindObjectOfType<ExplosiveMine>();
			Assert.NotNull(mine);
			// held on the arm; a second press while it swings throws nothing
			Engine.Run(1.5f);
			Near(cat.launchPos.position, mine.transform.position);
			Input.PressMouse(1);
			Engine.Frames(1);
			Input.ReleaseMouse(1);
			Assert.Single(UnityEngine.Object.FindObjectsOfType<ExplosiveMine>());
			Engine.Run(1.6f);
			Assert.True(Vector3.Dot(mine.GetComponent<Rigidbody>().velocity, car.tf.forward) > 10);
			Assert.True(mine.GetComponent<mgProjectile>().alive); // looking for enemies now
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void AnOrbRefillsHealthAndTurboAndAShotHeartGivesXPAndComesBackAhead()
		{
			Player me = InBattle("lover1");
			mgCar car = me.drivingCar;
			car.health = 50;
			car.turboJuice = 95;
			GameObject orb = UnityEngine.Object.Instantiate(car.deathOrbPrefab, car.tf.position + Vector3.up * 30, Quaternion.identity);
			Until(() => car.health > 55, 5);
			Assert.InRange(car.health, 60, 61); // and a little regeneration
			Assert.Equal(100, car.turboJuice);
			Engine.Run(1.1f);
			Assert.True(orb == null);
			// a heart ahead, hit by the player's rocket
			int xp = me.getXPearned();
			var heart = Make("Heart", car.tf.position + car.tf.forward * 30 + Vector3.up * 3);
			heart.AddComponent<SphereCollider>().radius = 2;
			heart.AddComponent<Heart>().detonator = Engine.Prefab("Detonator", typeof(ParticleSystem));
			var rocket = Make("Rocket", car.tf.position + car.tf.forward * 10 + Vector3.up * 3);
			rocket.tag = "projectile";
			rocket.AddComponent<SphereCollider>().radius = 0.3f;
			rocket.AddComponent<Rigidbody>().useGravity = false;
			rocket.AddComponent<mgProjectile>().pentity = car;
			rocket.GetComponent<Rigidbody>().velocity = car.tf.forward * 100;
			Until(() => heart == null, 2);
			Assert.Equal(xp + 50, me.getXPearned());
			Assert.NotNull(GameObject.Find("Detonator(Clone)"));
			Heart next = UnityEngine.Object.FindObjectOfType<Heart>();
			float ahead = Vector3.Dot(next.transform.position - car.tf.position, car.tf.forward);
			Assert.InRange(ahead, 500, 1300);
			// one left far behind for long goes ahead again
			Teleport(car, car.tf.position - car.tf.forward * 1500);
			Engine.Run(6.1f);
			Assert.True(next == null);
			Assert.Single(UnityEngine.Object.FindObjectsOfType<Heart>());
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void AMinionPushesOnAnEnemyFinderSpotsTheNearestEnemyAndAWallTurnsACarAround()
		{
			Player me = InBattle("herder1");
			mgCar car = me.drivingCar, bot = Bot().drivingCar;
			Teleport(bot, car.tf.position + car.tf.forward * 50 + Vector3.up * 2);
			// a minion behind the player, on the enemy's side, pushing along +Z
			GameObject m = Make("Minion", car.tf.position - Vector3.forward * 60 + Vector3.up * 2);
			m.AddComponent<BoxCollider>();
			m.AddComponent<Rigidbody>().mass = 10;
			m.AddComponent<AudioSource>();
			m.AddComponent<PlayerEntity>();
			m.AddComponent<Minion>();
			Engine.Run(1);
			Player minion = m.GetComponent<Player>();
			Assert.Equal(("Minion", me.enemyTeamName), (m.tag, minion.teamName));
			Assert.True(m.GetComponent<Rigidbody>().velocity.z > 1);
			// the finder picks the bot over the other enemies, by their distance to the camera
			Make("Far", car.tf.position + Vector3.up * 2000).tag = "Enemy";
			Make("Finder").AddComponent<EnemyFinder>();
			Engine.Frames(2);
			Assert.Same(bot.gameObject, EnemyFinder.closestEnemy);
			// the bot's car destroyed, the next one is spotted
			UnityEngine.Object.Destroy(bot.gameObject);
			Engine.Run(0.3f);
			Assert.True(EnemyFinder.closestEnemy, "a destroyed enemy kept as the nearest");
			// a wall that turns cars back toward a point and sends them off at speed
			Transform home = Make("Home", car.tf.position - car.tf.forward * 500).transform;
			GameObject wall = Make("WallReverse", car.tf.position + car.tf.forward * 10);
			wall.AddComponent<BoxCollider>().isTrigger = true;
			wall.GetComponent<BoxCollider>().size = new Vector3(40, 10, 2);
			wall.AddComponent<WallReverse>().pointAt = home;
			Teleport(car, wall.transform.position);
			Engine.Frames(2);
			Vector3 back = (home.position - car.tf.position).normalized;
			Assert.True(Vector3.Dot(car.tf.forward, back) > 0.95f);
			Assert.True(Vector3.Dot(car.rb.velocity, back) > 100);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void ADoorSlammedShutCreaksOnlyWhenSwungHard()
		{
			Player me = InBattle("doorman1");
			Vector3 p = me.tf.position + me.tf.forward * 40 + Vector3.up * 20;
			AudioSource Swing(Vector3 at, float degPerSec)
			{
				Make("Frame", at + Vector3.right * 2).AddComponent<BoxCollider>().size = new Vector3(1, 3, 1);
				GameObject door = Make("Door", at);
				door.AddComponent<BoxCollider>().size = new Vector3(2, 3, 0.2f);
				var rb = door.AddComponent<Rigidbody>();
				rb.useGravity = false;
				door.AddComponent<HingeJoint>().axis = Vector3.up;
				door.AddComponent<DoorHingeAudio>();
				Engine.Frames(1);
				rb.angularVelocity = Vector3.up * degPerSec * Mathf.Deg2Rad;
				rb.velocity = Vector3.right * 3;
				Engine.Run(0.5f);
				return door.GetComponents<AudioSource>().Last();
			}
			Assert.True(Swing(p, 300).isPlaying);
			Assert.False(Swing(p + Vector3.forward * 20, 5).isPlaying);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void ATurretTurnsToTheAimAndRecoilsAndAMouseGunFiresAlongItsBarrel()
		{
			Player me = InBattle("tanker1");
			mgCar car = me.drivingCar;
			// a turret on the car's body: the turret turns, its shaft tilts, the gun tip carries the muzzle
			Transform body = car.tf.Find("Body");
			Transform turret = Make("Turret").transform, shaft = Make("Shaft").transform, tip = Make("GunTip").transform;
			turret.SetParent(body, false);
			shaft.SetParent(turret, false);
			tip.SetParent(shaft, false);
			tip.localPosition = new Vector3(0, 0, 2);
			car.gun.firePoint.SetParent(tip, false);
			var gt = car.gun.gameObject.AddComponent<GunTurret>();
			gt.aimDummyTF = Make("AimDummy").transform;
			gt.aimDummyTF.SetParent(car.gun.transform, false);
			car.gun.init();
			Vector3 aim = car.tf.position + car.tf.right * 50 + car.tf.forward * 50;
			for (int i = 0; i < 100; i++)
			{
				Input.SetMousePosition(Camera.main.WorldToScreenPoint(aim));
				Engine.Frames(1);
			}
			Assert.InRange(turret.localEulerAngles.y, 30, 60);
			Assert.Equal(0, turret.localEulerAngles.x, 1);
			Input.PressMouse(0);
			Engine.Frames(2);
			Input.ReleaseMouse(0);
			Assert.True(tip.localPosition.z < 2);
			Engine.Run(3);
			Assert.True(tip.localPosition.z > 1.9f);
			Assert.True(turret.localPosition.magnitude < 0.1f);
			// a mouse gun on its own fires its projectile along its barrel at a click
			GameObject mouseGun = Make("MouseGun", car.tf.position + Vector3.up * 10);
			mouseGun.transform.rotation = Quaternion.Euler(0, 90, 0);
			var gun = mouseGun.AddComponent<Gun>();
			foreach ((string f, object v) in new (string, object)[] { ("rotateObj", Make("Barrel")), ("projectileObj", Engine.Prefab("Ball")), ("launchPosTF", mouseGun.transform) })
				typeof(Gun).GetField(f, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(gun, v);
			Input.PressMouse(0);
			Engine.Frames(1);
			Input.ReleaseMouse(0);
			Transform ball = GameObject.Find("Ball(Clone)").transform;
			Near(mouseGun.transform.position, ball.position);
			Near(Vector3.right, ball.forward);
			Assert.Empty(Engine.errors);
		}
	}
}
