using System;
using System.Linq;
using Start;
using UnityEngine;
using Zalritor;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
	public class JetSoldierAvatarTests : GameTest, IDisposable
	{
		public JetSoldierAvatarTests() { Fresh(); }

		void IDisposable.Dispose() { Fresh(); Dispose(); }

		static void Fresh()
		{
			Zalritor.Game.netOff = Zalritor.Game.isSinglePlayer = false;
			Zalritor.Game.chosenCarNum = 1;
			CarCam.viewModeCockpit = CarCam.viewModeAimed = false;
			CarCam.camHealthBarGreenTF = null;
		}

		[Fact]
		public void AJetTakesOffFromItsCarrierAndClimbsAfterTheMouse()
		{
			mgCar jet = Host("pilot1", 9).drivingCar;
			Assert.Equal(CarType.Jet, jet.carType);
			Engine.Run(0.5f);
			Assert.True(jet.jetParams.isOnRunway, "on the runway at " + jet.tf.position);
			Assert.True(jet.tf.position.y > 19, "on the deck " + jet.tf.position);
			// the runway's auto turbo and full throttle run it down the deck and off its end
			Until(() => !jet.jetParams.isOnRunway, 20);
			float speed = jet.rb.velocity.magnitude;
			Assert.True(speed > 30, "take-off speed " + speed);
			// the mouse above the centre lifts the nose: it climbs
			Input.SetMousePosition(new Vector3(Screen.width / 2f, Screen.height * 0.75f, 0));
			Engine.Run(6);
			Assert.True(jet.tf.position.y > 35 && jet.rb.velocity.y > 0, "climbing " + jet.tf.position + " v " + jet.rb.velocity);
			Assert.True(jet.tf.position.z > 300, "flying on " + jet.tf.position);
			// the contrail widens and the exhaust burns with the speed
			Assert.True(jet.GetComponentInChildren<TrailRenderer>().widthMultiplier > 2);
			Assert.True(jet.GetComponentInChildren<JetEffect>().GetComponent<ParticleSystem>().emissionRate > 10);
			Assert.Empty(Engine.errors);
		}
	
		[Fact]
		public void ASoldierWalksRunsAndLooksAndABotSoldierWalksUpAndDiesAsARagdoll()
		{
			var me = (mgSoldier)Host("soldier1", 10).curEntity;
			Assert.Same(me.transform, Camera.main.transform.parent);
			// the round's bot soldiers, from BotManager, come down ahead of him and walk up
			Until(() => BotManager.s.bots.Count == 2, 5);
			var bot = (mgSoldier)BotManager.s.bots[1].curEntity;
			Assert.Equal("blue", bot.player.teamName);
			float far = Vector3.Distance(bot.tf.position, me.tf.position);
			Engine.Run(3);
			float near = Vector3.Distance(bot.tf.position, me.tf.position);
			Assert.True(near < far - 2, "from " + far + " to " + near);

			// a click takes the mouse; then it turns him
			Input.PressMouse(0);
			Engine.Frames(2);
			Input.ReleaseMouse(0);
			Input.SetAxis("Mouse X", 5);
			Engine.Frames(3);
			Input.SetAxis("Mouse X", 0);
			Assert.InRange(me.tf.eulerAngles.y, 20, 40);
			Engine.Run(0.5f);
			Vector3 start = me.tf.position;
			Input.PressKey(KeyCode.W);
			Engine.Run(1);
			float walked = me.tf.position.z - start.z;
			Input.PressKey(KeyCode.LeftShift);
			Engine.Run(1);
			float ran = me.tf.position.z - start.z - walked;
			Input.ReleaseKey(KeyCode.LeftShift);
			Input.ReleaseKey(KeyCode.W);
			Assert.True(walked > 3 && ran > walked * 1.5f, "walked " + walked + ", ran " + ran);

			// shot in the head: a ragdoll falls with the hit's impulse on its head
			Transform head = bot.GetComponent<RigAssembly>().joints[2];
			bot.bulletForce(new Vector3(0, 0, 50), head.position - bot.rb.position, head.GetComponent<Collider>());
			bot.addHealth(-150, PlayerEntity.InjuryCause.Projectile);
			Engine.Frames(2);
			Assert.False(bot.isActive);
			RigAssembly ragdoll = Object.FindObjectsOfType<RigAssembly>().Single(r => r.joints[2].GetComponent<Rigidbody>() != null);
			Assert.True(ragdoll.joints[2].GetComponent<Rigidbody>().velocity.z > 0.1f);
			Assert.Empty(Engine.errors);
		}
	
		/// The avatar's dressed element of a category ("top-2"), or null.
		static string Dressed(GameObject avatar, string category) => avatar.transform.Cast<Transform>()
			.Where(t => t.gameObject.activeSelf && t.name.StartsWith(category + "-")).Select(t => t.name).SingleOrDefault();

		[Fact]
		public void AnAvatarEditedInTheProfileDrivesThePlayersCar()
		{
			LogIn("avatar1");

			// the lobby's Profile tab: a new user gets a random avatar, shown in the editor
			GameObject.Find("Button_Profile").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			Until(() => Application.loadedLevelName == "Profile", 5);
			string first = PlayerPrefs.GetString(MTAvatar.prefName);
			Assert.Matches("^(Female|Male)\\|face\\|", first);
			Engine.Run(2); // the character walks in; then the buttons answer
			GameObject avatar = GameObject.Find(first.Split('|')[0]);
			Assert.True(avatar.GetComponent<Animation>().IsPlaying("idle1"));
			string top = Dressed(avatar, "top");
			GUI.Click(">", 4); // the shirt's next
			Engine.Frames(3);
			string config = PlayerPrefs.GetString(MTAvatar.prefName);
			Assert.NotEqual(first, config);
			Assert.NotEqual(top, Dressed(avatar, "top"));
			Assert.Contains("|top|" + first.Split('|')[0].ToLower() + "_" + Dressed(avatar, "top"), config);

			// back to the lobby and into a match: the driver in his car wears it
			GameObject.Find("Button_Back").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			Until(() => Application.loadedLevelName == "Splash" && RoomButton("[ CREATE NEW ]") != null, 10);
			SplashUI.s.createRoom(0);
			Play();
			Until(() => Zalritor.Game.s != null && Zalritor.Game.s.isPlayLevel && Zalritor.Game.s.client != null);
			Transform seat = Zalritor.Game.s.client.drivingCar.tf.Find("Driver");
			Until(() => seat.childCount > 1, 5);
			GameObject driver = seat.Cast<Transform>().Single(t => t.name != "Avatar").gameObject;
			Assert.True(driver.GetComponent<Animation>().IsPlaying("drive"));
			foreach (string cat in JetsAndSoldiers.categories)
				Assert.Contains("|" + cat + "|" + driver.name.ToLower() + "_" + Dressed(driver, cat), config);
			Assert.Empty(Engine.errors);
		}
	}
}
