using System;
using System.Linq;
using ExitGames.Client.Photon;
using Start;
using UnityEngine;
using UnityEngine.UI;
using Zalritor;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
	public class DrivingTests : GameTest, IDisposable
	{
		const int GroundLayer = 8;
		public DrivingTests()
		{
			Fresh();
			Zalritor.Game.chosenCarNum = 1;
		}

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
			Skidmarks.PlayingAudio = false;
		}

		/// The match manager stays off in the networked level: the test plays its part (room, player).
		/// A flat play level: the settings holder, the camera, the Game object with its managers, a
		/// ground box on the "Ground" layer, and, for single player, a "Player"-tagged spawn with the
		/// chosen car on it (Game.Start binds the client to it, net off, as in a test scene).
		static void Level(bool singlePlayer, Action<Zalritor.Game> more = null)
		{
			Engine.RegisterScene("DriveTest", () =>
			{
				Engine.DefineLayer(GroundLayer, "Ground");
				Kit.GameData();
				Camera cam = Kit.MainCamera(new Vector3(0, 10, -30));
				Kit.Obj("infoTxt", cam.transform, typeof(TextMesh), typeof(MeshRenderer));
				Kit.Obj("infoTxtBottom", cam.transform, typeof(TextMesh), typeof(MeshRenderer));
				var skin = ScriptableObject.CreateInstance<GUISkin>();
				Zalritor.Game g = Kit.Managers(skin, singlePlayer);
				g.isPlayLevel = true;
				g.playerResetEnabled = true;
				// the lobby panel and chat box that phpLogin and mgChat write to, as in the garage
				GameObject canvas = Kit.Obj("Canvas", null, typeof(RectTransform), typeof(Canvas));
				Transform c = canvas.transform;
				var ui = canvas.AddComponent<GarageUI>();
				ui.panel_PlayerInfo = Kit.Panel("Panel_PlayerInfo", c);
				ui.panel_Tabs = Kit.Panel("Panel_Tabs", c);
				ui.tNickname = Kit.Text("Text_Nickname", c);
				ui.tLevel = Kit.Text("Text_Level", c);
				ui.tRank = Kit.Text("Text_Rank", c);
				ui.tXP = Kit.Text("Text_XP", c);
				ui.tNeed = Kit.Text("Text_Need", c);
				ui.tLobbyNicknames = Kit.Text("Text_LobbyNicknames", c);
				ui.bQuit = Kit.Button("Button_Quit", c, "Quit");
				mgChat chat = g.GetComponent<mgChat>();
				GameObject view = Kit.Obj("ScrollView_Chat", c, typeof(RectTransform), typeof(ScrollRect));
				chat.scrollRect = view.GetComponent<ScrollRect>();
				chat.scrollRect.verticalScrollbar = Kit.Obj("Scrollbar", view.transform, typeof(RectTransform), typeof(Scrollbar)).GetComponent<Scrollbar>();
				chat.chatText = Kit.Text("Text_Chat", view.transform);
				chat.inputField = Kit.Obj("InputField_Chat", c, typeof(RectTransform), typeof(InputField)).GetComponent<InputField>();
				Kit.Text("Text", chat.inputField.transform);
				GameObject ground = Kit.Obj("Ground", new Vector3(0, -1, 0), null, typeof(BoxCollider));
				ground.GetComponent<BoxCollider>().size = new Vector3(4000, 2, 4000);
				ground.layer = GroundLayer;
				if (singlePlayer)
				{
					Kit.Obj("PlayerSpawn", Vector3.zero).tag = "Player";
					Object.Instantiate(Boot.settings.carPrefabs[Zalritor.Game.chosenCarNum - 1], Vector3.zero, Quaternion.identity);
				}
				more?.Invoke(g);
			});
			Boot.Start("DriveTest");
		}

		static mgCar SinglePlayerCar()
		{
			Level(true);
			Engine.Frames(3);
			Assert.NotNull(Zalritor.Game.s.client);
			return Zalritor.Game.s.client.drivingCar;
		}

		static float Forward(mgCar car) => Vector3.Dot(car.rb.velocity, car.tf.forward);

		static T[] Parts<T>(mgCar car) where T : Component => car.GetComponentsInChildren<T>();

		static AudioSource Source(mgCar car, string clip) => car.GetComponents<AudioSource>().First(a => a.clip != null && a.clip.name == clip);

		[Fact]
		public void ThrottleAndSteeringDriveTheCarOnItsWheels()
		{
			mgCar car = SinglePlayerCar();
			Assert.Same(car, Object.FindObjectOfType<PlayerEntity>());
			Assert.Equal("Player", car.tag);
			Assert.False(car.rb.isKinematic);
			Engine.Run(1);
			Assert.Equal(4, car.wheelsOnGround);
			Assert.All(Parts<SuperWheel>(car), w => Assert.True(w.onGround));
			Near(Vector3.zero, car.tf.position, 0.2f);
			float restLow = Source(car, "engineLow").volume;
			Assert.Equal(0, Source(car, "engineMid").volume, 3);

			Input.PressKey(KeyCode.W);
			Engine.Run(3);
			Assert.Equal(1, car.throttle);
			Assert.True(Forward(car) > 25, "forward speed " + Forward(car));
			Assert.True(car.tf.position.z > 30, "position " + car.tf.position);
			Assert.Equal(4, car.wheelsOnGround);
			foreach (WheelCollider wc in Parts<WheelCollider>(car))
			{
				Assert.True(wc.GetGroundHit(out WheelHit hit) && hit.force > 0 && hit.collider.name == "Ground");
				Assert.Equal(car.engineThrottle * 60, wc.motorTorque, 3);
			}
			// the engine's loops: the low one fades as the middle one rises, all pitched up with the speed
			AudioSource low = Source(car, "engineLow"), mid = Source(car, "engineMid");
			Assert.True(low.volume < restLow && mid.volume > 0.01f, low.volume + " " + mid.volume);
			Assert.True(mid.pitch > car.carSound.minEnginePitch);

			Input.PressKey(KeyCode.D);
			Engine.Run(1.5f);
			Assert.Equal(1, car.steer);
			float yaw = car.tf.eulerAngles.y;
			Assert.True(yaw > 30 && yaw < 120, "yaw " + yaw);
			Assert.True(car.tf.position.x > 5, "position " + car.tf.position);
			Assert.Equal(4, car.wheelsOnGround);
			Input.ReleaseKey(KeyCode.D);
			Input.ReleaseKey(KeyCode.W);

			// braking (reverse while rolling forward) skids: the tail lights and the skid loop
			Input.PressKey(KeyCode.S);
			Engine.Frames(3);
			Assert.True(car.isBraking);
			Assert.True(Source(car, "skid").volume > 0.1f);
			Assert.True(car.transform.Find("Body/Lights/TailLightL").gameObject.activeSelf);
			Engine.Run(4);
			Assert.True(Forward(car) < 0, "reversing " + Forward(car));
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void TurboBurnsJuiceForSpeedAndSpinsTheTyresIntoSmoke()
		{
			mgCar car = SinglePlayerCar();
			Input.PressKey(KeyCode.W);
			Engine.Run(6);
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
			Assert.True(Skidmarks.PlayingAudio);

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
		public void WheelsDustInATurnAndSpaceJumps()
		{
			mgCar car = SinglePlayerCar();
			Input.PressKey(KeyCode.W);
			Engine.Run(4);
			// the wheels kick up dust in a turn (Skidsmoke's emission)
			ParticleSystem dust = car.transform.Find("Wheels/WheelRL").GetComponentInChildren<ParticleSystem>();
			Input.PressKey(KeyCode.D);
			Engine.Run(1.5f);
			Input.ReleaseKey(KeyCode.D);
			Assert.True(dust.emission.rateOverTimeMultiplier > 0.5f, "dust " + dust.emission.rateOverTimeMultiplier);

			Input.PressKey(KeyCode.Space);
			Engine.Frames(2);
			Input.ReleaseKey(KeyCode.Space);
			Assert.True(car.rb.velocity.y > 3, "up speed " + car.rb.velocity.y);
			float top = 0;
			bool airborne = false;
			for (int i = 0; i < 100; i++)
			{
				Engine.Frame();
				top = Mathf.Max(top, car.tf.position.y);
				airborne |= car.wheelsOnGround == 0;
			}
			Assert.True(airborne);
			Assert.True(top > 1, "top " + top);
			Assert.Equal(4, car.wheelsOnGround);
			Assert.True(car.tf.position.y < 0.3f, "landed at " + car.tf.position);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void ResetKeyDrainsExplodesAndRespawnsTheCar()
		{
			mgCar car = SinglePlayerCar();
			Engine.Run(3); // the reset waits 2 s net off
			Input.PressKey(KeyCode.X);
			Engine.Frames(2);
			Input.ReleaseKey(KeyCode.X);
			Engine.Run(1);
			Assert.True(car.health < 60 && car.health > 0, "health " + car.health);
			Engine.Run(3);
			Assert.False(car.isActive);
			Assert.True(car.rb.isKinematic);
			Engine.Run(Zalritor.Game.respawnDelay + 0.5f);
			Assert.True(car.isActive);
			Assert.Equal(100, car.health);
			Assert.False(car.rb.isKinematic);
			// with no play mode, gotoCheckpoint drops the car from 500 up
			Assert.True(car.tf.position.y > 400, "respawned at " + car.tf.position);
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void ChaseCameraFollowsBehindTheClientsCar()
		{
			mgCar car = SinglePlayerCar();
			CarCam cam = car.GetComponent<CarCam>();
			Transform camTF = Camera.main.transform;
			Assert.Same(cam, Zalritor.Game.s.cam);
			Assert.Same(car.transform, cam.carTF);
			Assert.Same(camTF, cam.healthBar.transform.parent);
			Assert.Same(cam.healthBar.transform.Find("HealthGreen"), CarCam.camHealthBarGreenTF);
			Engine.Frames(1);
			Near(car.tf.position - car.tf.forward * cam.camDist + Vector3.up * cam.camHeight, camTF.position, 0.5f);

			Input.PressKey(KeyCode.W);
			Input.PressKey(KeyCode.A);
			Engine.Run(3);
			Vector3 behind = car.tf.position - camTF.position;
			Assert.True(Vector3.Dot(behind.normalized, car.tf.forward) > 0.5f, "camera not behind: " + behind);
			Assert.InRange(behind.magnitude, cam.camDist * 0.8f, cam.camDist * 2f);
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
			cam.moveCamToCar();
			Near(car.tf.position - car.tf.forward * cam.camDist + Vector3.up * cam.camHeight, camTF.position, 0.5f);
			Assert.Empty(Engine.errors);
		}

		/// A networked match: the level, the player prefab as the map scene sets it, the client's
		/// player instantiated through Photon in a room it hosts.
		static Player JoinAsClient()
		{
			Level(false, g =>
			{
				g.GetComponent<GameManager>().playerPrefab = PlayerPrefab.prefab;
				g.canvasUI = GameObject.Find("Canvas");
				g.nameTextPrefab = Engine.Prefab("NameText", typeof(RectTransform), typeof(Text));
			});
			Until(() => PhotonNetwork.connected);
			PhotonNetwork.CreateRoom("Arena");
			Until(() => PhotonNetwork.inRoom);
			PhotonNetwork.player.SetCustomProperties(new Hashtable { { "teamName", "red" }, { "nickname", "Me" }, { "chosenCarNum", "1" } });
			// as GameManager.startClient does, using g.client on the next line
			PhotonNetwork.Instantiate(Zalritor.Game.s.GetComponent<GameManager>().playerPrefab.name, Vector3.zero, Quaternion.identity, 0);
			return Zalritor.Game.s.client;
		}

		[Fact]
		public void RemotePlayersCarFollowsItsSyncedPoseAndTheClientSendsItsOwn()
		{
			Player me = JoinAsClient();
			Assert.NotNull(me);
			Assert.True(me.isClient && me.netPlayer.photonView.isMine);
			Assert.Equal(me.netPlayer.photonView.viewID, me.photonID);
			Assert.Equal(PhotonNetwork.player.ID, me.actorID);
			Assert.Same(me.netPlayer, me.drivingCar.netcar.netPlayer);
			Assert.Same(me.drivingCar.carCam, Zalritor.Game.s.cam);

			PhotonPlayer ann = PhotonStandIn.AddRemotePlayer("Ann", new Hashtable
			{
				{ "teamName", "blue" }, { "nickname", "Ann" }, { "chosenCarNum", "2" }, { "xp", "500" }, { "killsWon", "3" }
			});
			GameObject annObj = PhotonStandIn.InstantiateFor(ann, PlayerPrefab.Name, new Vector3(40, 0, 0), Quaternion.identity);
			Player her = annObj.GetComponent<Player>();
			mgCar herCar = her.drivingCar;
			Assert.False(her.isClient);
			Assert.Contains(her, Zalritor.Game.s.otherPlayers);
			Assert.Equal(("Ann", "blue", 3, 2), (her.nickname, her.teamName, her.killsWon, herCar.typeNum));
			Assert.True(her.isEnemy);
			Assert.Equal("Enemy", herCar.tag);
			Assert.Same(her.netPlayer, herCar.netcar.netPlayer);
			Engine.Frames(1);
			Assert.Null(herCar.GetComponent<CarCam>());
			Assert.Same(me.drivingCar.carCam, Zalritor.Game.s.cam);

			// her pose arrives: her car eases onto it and moves on with her velocity, her turbo on
			PhotonView view = her.netPlayer.photonView;
			var pos = new Vector3(60, 0, 20);
			var vel = new Vector3(0, 0, 10);
			PhotonStandIn.DeliverRpc(ann, view, "RPCsyncCar", pos, Quaternion.identity, vel, Vector3.zero, 1f, 0f, true);
			Engine.Run(0.8f);
			Near(pos + vel * 0.8f, herCar.tf.position, 1f);
			Near(vel, herCar.rb.velocity, 2f); // and her throttle and turbo push on
			Assert.True(herCar.muTurboActive && herCar.turboActive);

			// mine goes to the others at the send rate
			Input.PressKey(KeyCode.W);
			Engine.Run(1);
			var sent = PhotonStandIn.rpcsToOthers.Where(r => r.method == "RPCsyncCar" && r.view == me.netPlayer.photonView).ToList();
			Assert.InRange(sent.Count, PhotonNetwork.sendRateOnSerialize, PhotonNetwork.sendRateOnSerialize * 2 + 1);
			Near(me.drivingCar.tf.position, (Vector3)sent.Last().args[0], me.drivingCar.rb.velocity.magnitude * 0.1f + 0.5f); // sent within the last 0.1 s
			Assert.Equal(1f, (float)sent.Last().args[4]);

			// a hit on her goes to all (RPCdoDamage) and is recorded for the kill credit
			me.doDamage(her, -30, Vector3.zero);
			Assert.Equal(70, herCar.health, 1);
			Assert.Equal(30, her.damageRecord[me.photonID], 1);
			PhotonStandIn.DeliverRpc(ann, view, "SendChatMessage", "[Ann] hi");
			Assert.Contains("[Ann] hi", mgChat.s.messages);

			// she leaves: her player object and her car go
			PhotonStandIn.RemoveRemotePlayer(ann);
			Engine.Frames(2);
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
			Assert.Equal(Vector3.zero, car.transform.position);
			Assert.Null(car.player);
			Assert.Empty(Engine.errors);
		}
	}
}
