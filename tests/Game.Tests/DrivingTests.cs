/*
 * Runs the client's car through the game from the player's side. Each arena test gets the car with
 * InBattle from the lobby and lets it settle for a second. It then holds keys for set engine times
 * and checks speed, wheel contact, engine and skid audio, effects and the camera pose. Static
 * flags on Game, CarCam and Skidmarks carry over between tests in the shared process, so Fresh
 * clears them both before and after each test. The network test adds a remote player through
 * PhotonStandIn, delivers her sync RPC and reads back the RPCs the client sent to others.
 */
using System;
using System.Linq;
using ExitGames.Client.Photon;
using Start;
using UnityEngine;
using Zalritor;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
	public class DrivingTests : GameTest, IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so Fresh runs before every test.
		/// </summary>
		public DrivingTests() => Fresh();

		/// <summary>
		/// This is an explicit interface implementation, so the plain Dispose() call below resolves
		/// to the inherited public method and does not call back into this one.
		/// </summary>
		void IDisposable.Dispose()
		{
			Fresh();
			Dispose();
		}

		/// The statics a new process would start with (Game.Start sets the net-off ones).
		static void Fresh()
		{
			Zalritor.Game.netOff = Zalritor.Game.isSinglePlayer = false;
			Zalritor.Game.chosenCarNum = 0;
			CarCam.viewModeCockpit = CarCam.viewModeAimed = false;
			CarCam.camHealthBarGreenTF = null;
			// The turbo test asserts this is false once the turbo ends, so it has to start false
			// rather than keep a value from an earlier test.
			Skidmarks.PlayingAudio = false;
		}

		/// The client's car in an arena battle, reached from the lobby through the garage, on its wheels.
		mgCar Car()
		{
			mgCar car = InBattle("driver1").drivingCar;
			// One second of running lets the car settle onto its wheels; the first test asserts
			// all four are grounded right after this.
			Engine.Run(1);
			return car;
		}

		/// <summary>
		/// Gives the signed speed along the car's nose. A velocity of (0,0,-5) with forward (0,0,1)
		/// gives -5, which the braking test reads as reversing.
		/// </summary>
		static float Forward(mgCar car) => Vector3.Dot(car.rb.velocity, car.tf.forward);

		/// <summary>
		/// GetComponentsInChildren also returns components on the car object itself.
		/// </summary>
		static T[] Parts<T>(mgCar car) where T : Component => car.GetComponentsInChildren<T>();

		/// <summary>
		/// First throws if no source has a clip of that name, which fails the test instead of
		/// returning null.
		/// </summary>
		static AudioSource Source(mgCar car, string clip) => car.GetComponents<AudioSource>().First(a => a.clip != null && a.clip.name == clip);

		[Fact]
		public void ThrottleAndSteeringDriveTheCarOnItsWheels()
		{
			mgCar car = Car();
			Assert.Equal("Player", car.tag);
			Assert.False(car.rb.isKinematic);
			Assert.Equal(4, car.wheelsOnGround);
			Assert.All(Parts<SuperWheel>(car), w => Assert.True(w.isGrounded));
			Vector3 start = car.tf.position, ahead = car.tf.forward, right = car.tf.right;
			// The rest volume is kept so it can be compared with the volume after three seconds of
			// throttle.
			float restLow = Source(car, "engineLow").volume;
			Assert.Equal(0, Source(car, "engineMid").volume, 3);

			Input.PressKey(KeyCode.W);
			Engine.Run(3);
			Assert.Equal(1, car.throttle);
			Assert.True(Forward(car) > 25, "forward speed " + Forward(car));
			Assert.True(Vector3.Dot(car.tf.position - start, ahead) > 30, "position " + car.tf.position);
			Assert.Equal(4, car.wheelsOnGround);
			foreach (WheelCollider wc in Parts<WheelCollider>(car))
			{
				Assert.True(wc.GetGroundHit(out WheelHit hit) && hit.force > 0 && hit.collider.name == "Road");
				// Motor torque is engineThrottle times 60, so full throttle of 1 gives 60.
				Assert.Equal(car.engineThrottle * 60, wc.motorTorque, 3);
			}
			// the engine's loops: the low one fades as the middle one rises, all pitched up with the speed
			AudioSource low = Source(car, "engineLow"), mid = Source(car, "engineMid");
			Assert.True(low.volume < restLow && mid.volume > 0.01f, low.volume + " " + mid.volume);
			Assert.True(mid.pitch > car.carSound.minEnginePitch);

			Input.PressKey(KeyCode.D);
			Engine.Run(1.5f);
			Assert.Equal(1, car.steer);
			float yaw = Vector3.Angle(ahead, car.tf.forward);
			// After 1.5 s of full right steer the car must have turned, but not spun past 120
			// degrees.
			Assert.True(yaw > 30 && yaw < 120, "yaw " + yaw);
			Assert.True(Vector3.Dot(car.tf.position - start, right) > 5, "position " + car.tf.position);
			Assert.Equal(4, car.wheelsOnGround);
			Input.ReleaseKey(KeyCode.D);
			Input.ReleaseKey(KeyCode.W);

			// braking (reverse while rolling forward) skids: the tail lights and the skid loop
			Input.PressKey(KeyCode.S);
			// W is released while the car still rolls forward, so S brakes first; three frames are
			// enough for the flag and the lights.
			Engine.Frames(3);
			Assert.True(car.isBraking);
			Assert.True(Source(car, "skid").volume > 0.1f);
			Assert.True(car.transform.Find("Body/Lights/TailLightL").gameObject.activeSelf);
			// Four more seconds of S carry the car past a stop into reverse, so Forward turns
			// negative.
			Engine.Run(4);
			Assert.True(Forward(car) < 0, "reversing " + Forward(car));
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void TurboBurnsJuiceForSpeedAndSpinsTheTyresIntoSmoke()
		{
			mgCar car = Car();
			Input.PressKey(KeyCode.W);
			Engine.Run(6);
			// The speed after six seconds of throttle is the baseline the turbo must beat by 10.
			float cruise = Forward(car);
			Assert.False(car.turboActive);
			Assert.All(Parts<WheelEffects>(car), fx => Assert.False(fx.skidding));

			Input.PressKey(KeyCode.LeftShift);
			Engine.Run(2);
			Assert.True(car.turboActive);
			Assert.True(car.turboJuice < 80, "juice " + car.turboJuice);
			Assert.True(Forward(car) > cruise + 10, cruise + " -> " + Forward(car));
			Assert.True(car.transform.Find("Body/TurboFX").gameObject.activeSelf);
			// the harder push spins the wheels: tyre smoke and the skid sound
			Assert.All(Parts<WheelEffects>(car), fx => Assert.True(fx.skidding && fx.skidSmoke.activeSelf));
			Assert.Contains(Parts<WheelEffects>(car), fx => fx.skidAudio.isPlaying); // the bots' wheels share Skidmarks.PlayingAudio

			Input.ReleaseKey(KeyCode.LeftShift);
			Engine.Run(2);
			Assert.False(car.turboActive);
			float juice = car.turboJuice;
			Engine.Run(1);
			Assert.True(car.turboJuice > juice, "recharging " + juice + " -> " + car.turboJuice);
			Assert.False(Skidmarks.PlayingAudio);
			Assert.All(Parts<WheelEffects>(car), fx => Assert.False(fx.skidSmoke.activeSelf));
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void SpaceJumpsAndTheWheelsDustOffTheRoad()
		{
			mgCar car = Car();
			Input.PressKey(KeyCode.W);
			Engine.Run(4);
			// top starts at 0 and is raised by Mathf.Max on each of the 100 frames.
			float ground = car.tf.position.y, top = 0;
			Input.PressKey(KeyCode.Space);
			Engine.Frames(2);
			Input.ReleaseKey(KeyCode.Space);
			Assert.True(car.rb.velocity.y > 3, "up speed " + car.rb.velocity.y);
			bool airborne = false;
			for (int i = 0; i < 100; i++)
			{
				Engine.Frame();
				top = Mathf.Max(top, car.tf.position.y);
				// The |= keeps airborne true once any frame had no wheel down, even after the car
				// lands.
				airborne |= car.wheelsOnGround == 0;
			}
			Assert.True(airborne);
			Assert.True(top > ground + 0.5f, "top " + top);
			Assert.Equal(4, car.wheelsOnGround);
			Assert.True(car.tf.position.y < ground + 0.3f, "landed at " + car.tf.position);

			// turned off the road onto the terrain, the wheels kick up dust (Skidsmoke's emission); none on the road
			ParticleSystem dust = car.transform.Find("Wheels/WheelRL").GetComponentInChildren<ParticleSystem>();
			// On the road the dust rate must be near zero before the car turns onto the terrain.
			Assert.True(dust.emission.rateOverTimeMultiplier < 0.01f);
			Input.PressKey(KeyCode.D);
			Engine.Run(2);
			Input.ReleaseKey(KeyCode.D);
			Until(() => dust.emission.rateOverTimeMultiplier > 0.5f, 5);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void ChaseCameraFollowsBehindTheClientsCar()
		{
			mgCar car = Car();
			Transform spawn = GameObject.Find("spawnPos_blue").transform; // on the road, clear of its edge
			// Placing the car at the spawn gives a known heading for the expected camera pose.
			car.tf.position = spawn.position;
			car.tf.rotation = spawn.rotation;
			Engine.Run(1);
			CarCam cam = car.GetComponent<CarCam>();
			Transform camTF = Camera.main.transform;
			Assert.Same(cam, Zalritor.Game.s.cam);
			Assert.Same(car.transform, cam.carTF);
			Assert.Same(camTF, cam.healthBar.transform.parent);
			Assert.Same(cam.healthBar.transform.Find("HealthGreen"), CarCam.camHealthBarGreenTF);
			Engine.Frames(1);
			// The expected pose is camDist behind along forward and camHeight up. A car at the
			// origin facing +z with camDist 10 and camHeight 3 gives (0,3,-10).
			Near(car.tf.position - car.tf.forward * cam.camDist + Vector3.up * cam.camHeight, camTF.position, 0.5f);

			Input.PressKey(KeyCode.W);
			Input.PressKey(KeyCode.A);
			Engine.Run(3);
			Vector3 behind = car.tf.position - camTF.position;
			// A dot above 0.5 keeps the camera within 60 degrees of straight behind while the car
			// turns left.
			Assert.True(Vector3.Dot(behind.normalized, car.tf.forward) > 0.5f, "camera not behind: " + behind);
			// While turning, the distance may stretch to twice camDist.
			Assert.InRange(behind.magnitude, cam.camDist * 0.8f, cam.camDist * 2f);
			// 0.95 means the camera looks at the car within about 18 degrees.
			Assert.True(Vector3.Dot(camTF.forward, (car.tf.position - camTF.position).normalized) > 0.95f);

			// a blast shakes it; the aimed view comes closer along the gun
			Vector3 before = camTF.position;
			cam.shakeCam(1);
			Engine.Frames(1);
			Assert.NotEqual(before, camTF.position);
			CarCam.viewModeAimed = true;
			Engine.Run(1);
			Assert.True((camTF.position - car.gun.transform.position).magnitude < cam.camDist * 0.8f);

			// damage shows on the bar in view; a respawn brings the camera back at once
			car.addHealth(-50);
			Engine.Frames(1);
			Assert.Equal(1, CarCam.camHealthBarGreenTF.localScale.z, 3);
			CarCam.viewModeAimed = false;
			car.tf.position += new Vector3(300, 0, 0);
			// moveCamToCar places the camera at once, with no frames run, so the same pose formula
			// holds 300 m away.
			cam.moveCamToCar();
			Near(car.tf.position - car.tf.forward * cam.camDist + Vector3.up * cam.camHeight, camTF.position, 0.5f);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void RemotePlayersCarFollowsItsSyncedPoseAndTheClientSendsItsOwn()
		{
			Player me = Car().player;
			Assert.True(me.isClient && me.netPlayer.photonView.isMine);
			Assert.Equal(me.netPlayer.photonView.viewID, me.photonID);
			Assert.Equal(PhotonNetwork.player.ID, me.actorID);
			Assert.Same(me.netPlayer, me.drivingCar.netcar.netPlayer);
			Assert.Same(me.drivingCar.carCam, Zalritor.Game.s.cam);

			// Ann joins the team the client is not on, so she counts as an enemy.
			string rival = me.teamName == "red" ? "blue" : "red";
			PhotonPlayer ann = PhotonStandIn.AddRemotePlayer("Ann", new Hashtable
			{
				{ "teamName", rival }, { "nickname", "Ann" }, { "chosenCarNum", "2" }, { "xp", "500" }, { "killsWon", "3" }
			});
			GameObject annObj = PhotonStandIn.InstantiateFor(ann, PlayerPrefab.Name, me.tf.position - me.tf.forward * 80, Quaternion.identity); // on the road behind
			Player her = annObj.GetComponent<Player>();
			mgCar herCar = her.drivingCar;
			Assert.False(her.isClient);
			Assert.Contains(her, Zalritor.Game.s.otherPlayers);
			// The string properties "3" and "2" are expected back as the ints killsWon and
			// typeNum.
			Assert.Equal(("Ann", rival, 3, 2), (her.nickname, her.teamName, her.killsWon, herCar.typeNum));
			Assert.True(her.isEnemy);
			Assert.Equal("Enemy", herCar.tag);
			Assert.Same(her.netPlayer, herCar.netcar.netPlayer);
			Engine.Frames(1);
			Assert.Null(herCar.GetComponent<CarCam>());
			Assert.Same(me.drivingCar.carCam, Zalritor.Game.s.cam);

			// her pose arrives: her car eases onto it and moves on with her velocity, her turbo on
			PhotonView view = her.netPlayer.photonView;
			var pos = me.tf.position - me.tf.forward * 60;
			var vel = new Vector3(0, 0, 10);
			PhotonStandIn.DeliverRpc(ann, view, "RPCsyncCar", pos, Quaternion.identity, vel, Vector3.zero, 1f, 0f, true);
			Engine.Run(0.8f);
			// After 0.8 s at 10 m/s along z, her car should be 8 m past pos, within 1 m.
			Near(pos + vel * 0.8f, herCar.tf.position, 1f);
			Near(vel, herCar.rb.velocity, 2f); // and her throttle and turbo push on
			Assert.True(herCar.muTurboActive && herCar.turboActive);

			// mine goes to the others at the send rate
			Input.PressKey(KeyCode.W);
			Engine.Run(1);
			var sent = PhotonStandIn.rpcsToOthers.Where(r => r.method == "RPCsyncCar" && r.view == me.netPlayer.photonView).ToList();
			// The count is checked over one second of sending. A send rate of 10 allows 10 to 21
			// calls.
			Assert.InRange(sent.Count, PhotonNetwork.sendRateOnSerialize, PhotonNetwork.sendRateOnSerialize * 2 + 1);
			// The tolerance grows with speed: at 30 m/s it is 3.5 m.
			Near(me.drivingCar.tf.position, (Vector3)sent.Last().args[0], me.drivingCar.rb.velocity.magnitude * 0.1f + 0.5f); // sent within the last 0.1 s
			// The fifth argument reads 1 while W is held.
			Assert.Equal(1f, (float)sent.Last().args[4]);

			// a hit on her goes to all (RPCdoDamage) and is recorded for the kill credit
			me.doDamage(her, -30, Vector3.zero);
			// doDamage takes a negative amount; -30 must leave her car at 70.
			Assert.Equal(70, herCar.health, 1);
			// damageRecord is keyed by the attacker's photonID and holds the damage as a positive
			// value.
			Assert.Equal(30, her.damageRecord[me.photonID], 1);
			PhotonStandIn.DeliverRpc(ann, view, "SendChatMessage", "[Ann] hi");
			Assert.Contains("[Ann] hi", mgChat.s.messages);

			// she leaves: her player object and her car go
			PhotonStandIn.RemoveRemotePlayer(ann);
			Engine.Frames(2);
			// Unity's == null is true for destroyed objects, which is why it is used here instead
			// of Assert.Null.
			Assert.True(herCar == null);
			Assert.DoesNotContain(her, Zalritor.Game.s.otherPlayers);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void GarageCarsStandStillUndriven()
		{
			Boot.Start("Garage");
			mgCar car = Object.FindObjectOfType<mgCar>();
			Engine.Run(2);
			Assert.True(car.rb.isKinematic);
			// An undriven garage car stays at the world origin.
			Assert.Equal(Vector3.zero, car.transform.position);
			Assert.Null(car.player);
			Assert.Empty(Engine.errors);
		}
	}
}
