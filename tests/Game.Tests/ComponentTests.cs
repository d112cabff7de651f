/*
 * Builds small scenes of single gameplay components and checks the pose, timing, force or output
 * each one yields after a set number of engine frames. Each test creates its objects inside Load,
 * so the components' start-up code runs on the finished scene. Values are changed afterwards to
 * see how the components react in later frames. The expected numbers come from the scene geometry,
 * so changing a position or speed means redoing the arithmetic in the asserts.
 */
using MapMagic;
using Spline;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Game.Tests
{
	public class ComponentTests : EngineTest
	{
		[Fact]
		public void FollowersKeepThePoseTiedToTheirTargets()
		{
			// Declared outside the lambda so the asserts can reach objects that Load creates.
			Transform leader = null, follower = null, yFollower = null, upright = null, looker = null, dbLooker = null, locked = null;
			Load(() =>
			{
				leader = Make("leader", new Vector3(0, 0, 10)).transform;
				var leaderParent = Make("leaderParent", new Vector3(0, 2, 0)).transform;
				var yTarget = Make("yTarget").transform;
				yTarget.SetParent(leaderParent, false);
				follower = Make("follower").transform;
				follower.gameObject.AddComponent<FollowRotation>().followTF = leader;
				yFollower = Make("yFollower", new Vector3(5, 0, 7)).transform;
				var fy = yFollower.gameObject.AddComponent<FollowYpos>();
				fy.followObj = yTarget; fy.yOffset = 1;
				upright = Make("upright").transform;
				upright.gameObject.AddComponent<LockOrientation>();
				looker = Make("looker").transform;
				looker.gameObject.AddComponent<LookAt>().lookAtTF = leader;
				dbLooker = Make("dbLooker", new Vector3(0, 0, 20)).transform;
				dbLooker.gameObject.AddComponent<dbLookAt>().lookAtTF = leader;
				locked = Make("locked").transform;
				locked.SetParent(Make("spinning").transform);
				locked.gameObject.AddComponent<lockToOrigRot>();
				// Set after FollowYpos is attached. yTarget's world y is then leaderParent's 2
				// plus this local 3, which is 5.
				yTarget.localPosition = new Vector3(0, 3, 0);
			});
			// These changes come after Load, so the two frames below must carry them into the
			// followers. The leader turns 30° and the parent of locked turns 90°.
			locked.parent.Rotate(0, 90, 0);
			leader.localRotation = Quaternion.Euler(0, 30, 0);
			Engine.Frames(2);

			Assert.Equal(leader.localRotation, follower.localRotation);
			// x and z stay at yFollower's own 5 and 7. y is the target's world 5 plus yOffset 1.
			Assert.Equal(new Vector3(5, 6, 7), yFollower.localPosition);
			Near(Vector3.up, upright.forward);
			Near(Vector3.forward, looker.forward);
			// dbLooker sits at z 20 and the leader at z 10, so facing the leader means facing
			// back.
			Near(Vector3.back, dbLooker.forward);
			// Its parent now faces 90° away, yet locked must keep its original world forward.
			Near(Vector3.forward, locked.forward);
		}

		[Fact]
		public void CamFollowChasesBehindAndAboveTheTarget()
		{
			Transform cam = null, car = null;
			Load(() =>
			{
				car = Make("car", new Vector3(10, 0, 0)).transform;
				cam = Make("cam").transform;
				cam.gameObject.AddComponent<CamFollow>().target = car;
			});
			Engine.Frames(1);
			// The car is at (10,0,0), so the camera ends 4 up and 4 behind it after one frame.
			Near(new Vector3(10, 4, -4), cam.position);
			Near(Vector3.forward, cam.forward);
		}

		[Fact]
		public void MoveToAndLerpTransformEaseTowardTheirGoals()
		{
			Transform mover = null, lerper = null, goal = null;
			LerpTransform lerp = null;
			Load(() =>
			{
				var from = Make("from", new Vector3(0, 0, 0)).transform;
				var to = Make("to", new Vector3(100, 0, 0)).transform;
				mover = Make("mover").transform;
				var move = mover.gameObject.AddComponent<MoveTo>();
				move.moveFrom = from; move.moveTo = to; move.speed = 1;
				goal = Make("goal", new Vector3(0, 10, 0)).transform;
				goal.localScale = new Vector3(3, 3, 3);
				lerper = Make("lerper").transform;
				lerp = lerper.gameObject.AddComponent<LerpTransform>();
				lerp.goalTF = goal;
			});
			Engine.Frames(1);
			// The first frame covers 2 of the 100 units. Fifty frames reach only 60 to 70, so each
			// step shrinks as the mover nears its goal.
			Near(new Vector3(2, 0, 0), mover.position);
			Engine.Frames(49);
			Assert.InRange(mover.position.x, 60f, 70f);

			Assert.Equal(Vector3.zero, lerper.localPosition);
			// With amount 1, one frame takes it halfway. Position goes from 0 to 10, ending at 5.
			// Scale goes from 1 to 3, ending at 2.
			lerp.amount = 1;
			Engine.Frames(1);
			Near(new Vector3(0, 5, 0), lerper.localPosition);
			Near(new Vector3(2, 2, 2), lerper.localScale);
		}

		[Fact]
		public void TimersShowHideAndRemoveObjects()
		{
			GameObject doomed = null, blinking = null, shown = null, hidden = null;
			Behaviour off = null;
			Renderer rend = null;
			Load(() =>
			{
				doomed = Make("doomed");
				doomed.AddComponent<DeadTime>().LifeTime = 0.5f;
				blinking = Make("blinking");
				blinking.AddComponent<DisableTimer>().time = 0.3f;
				shown = Make("shown");
				var timer = Make("timer").AddComponent<EnableTimer>();
				timer.obj = shown; timer.time = 0.2f;
				hidden = Make("hidden");
				Make("hider").AddComponent<HideOnAwake>().objs = new[] { hidden };
				var holder = Make("holder");
				off = holder.AddComponent<OpenURL>();
				off.enabled = false;
				rend = holder.AddComponent<Renderer>();
				rend.enabled = false;
				var enabler = Make("enabler").AddComponent<EnableOnStart>();
				enabler.components = new MonoBehaviour[] { (MonoBehaviour)off };
				enabler.renderers = new[] { rend };
			});
			// EnableTimer has 0.2 s to run and has not yet shown its object when loading ends.
			Assert.False(shown.activeSelf);
			Engine.Frames(1);
			Assert.False(hidden.activeSelf);
			Assert.True(off.enabled && rend.enabled);
			Engine.RunUntil(() => shown.activeSelf, 1);
			Assert.InRange(Time.time, 0.19f, 0.25f);
			Engine.RunUntil(() => !blinking.activeSelf, 1);
			Assert.InRange(Time.time, 0.29f, 0.35f);
			// At about 0.3 s, doomed's 0.5 s lifetime has not run out. Unity's bool conversion is
			// true for a live object and false once it is destroyed.
			Assert.True(doomed);
			blinking.SetActive(true);
			// This brings the clock to about 0.55 s. Blinking was reactivated, so it must still be
			// on, while doomed's lifetime has passed.
			Engine.Run(0.25f);
			Assert.True(blinking.activeSelf);
			Assert.False(doomed);
		}

		[Fact]
		public void ForcesPushAndSpinBodies()
		{
			Rigidbody pushed = null, spun = null;
			Transform drifter = null;
			Load(() =>
			{
				var p = Make("pushed");
				pushed = p.AddComponent<Rigidbody>();
				pushed.useGravity = false;
				p.AddComponent<AddForce>().Force = new Vector3(50, 0, 0);
				var s = Make("spun");
				spun = s.AddComponent<Rigidbody>();
				spun.useGravity = false;
				spun.angularDrag = 0;
				s.AddComponent<uniMotor>().energy = 10;
				drifter = Make("drifter").transform;
				drifter.gameObject.AddComponent<InheritVelocity>().init(new Vector3(0, 0, 100));
			});
			Engine.Frames(1);
			// Velocity is 1 after the first frame and still 1 after ten. So the push is applied
			// once, with gravity off.
			Near(new Vector3(1, 0, 0), pushed.velocity);
			// Angular velocity grows by 0.2 each frame and reaches 2 after ten. Angular drag is 0
			// so none of the spin is lost.
			Near(new Vector3(0.2f, 0, 0), spun.angularVelocity);
			// It starts at 100 along z but moves only 1.9 in the first frame and about 15 in ten,
			// so the inherited velocity dies away.
			Near(new Vector3(0, 0, 1.9f), drifter.position);
			Engine.Frames(9);
			Near(new Vector3(1, 0, 0), pushed.velocity);
			Near(new Vector3(2f, 0, 0), spun.angularVelocity);
			Assert.InRange(drifter.position.z, 15f, 15.5f);
		}

		[Fact]
		public void InstaFabSpawnsThePrefabAsAChild()
		{
			GameObject prefab = Engine.Prefab("Wheel");
			prefab.transform.localScale = new Vector3(2, 2, 2);
			prefab.transform.position = new Vector3(9, 9, 9);
			Transform host = null;
			Load(() =>
			{
				host = Make("host", new Vector3(1, 2, 3)).transform;
				host.gameObject.AddComponent<InstaFab>()._prefab = prefab;
			});
			Transform wheel = host.Find("Wheel(Clone)");
			Assert.NotNull(wheel);
			// The prefab was scaled 2 and placed at (9,9,9). The clone must still sit at the
			// host's position with unit scale.
			Near(host.position, wheel.position);
			Near(Vector3.one, wheel.localScale);
		}

		[Fact]
		public void LightsAndFlaresFade()
		{
			Light light = null;
			LensFlare near = null, far = null;
			Load(() =>
			{
				// A camera tagged MainCamera is created because the flare fading is checked at
				// distances 100 and 2000.
				var cam = Make("Main Camera");
				cam.tag = "MainCamera";
				cam.AddComponent<Camera>();
				light = Make("flash").AddComponent<FlashLight>().GetComponent<Light>();
				var n = Make("near", new Vector3(0, 0, 100));
				near = n.AddComponent<LensFlare>();
				n.AddComponent<FlareFade>();
				var f = Make("far", new Vector3(0, 0, 2000));
				far = f.AddComponent<LensFlare>();
				f.AddComponent<FlareFade>();
			});
			Engine.Frames(7);
			Assert.InRange(light.intensity, 0.47f, 0.49f);
			Assert.Equal(0.25f, near.brightness, 4);
			Assert.InRange(far.brightness, 0.47f, 0.49f);
		}

		[Fact]
		public void MarsFlyByBecomesReadyForTheLogo()
		{
			mgMarsCamOrbit orbit = null;
			GameObject mars = null;
			Load(() =>
			{
				mars = Make("mars");
				orbit = Make("cam", new Vector3(0, 0, -5)).AddComponent<mgMarsCamOrbit>();
				orbit.mars = mars;
			});
			Engine.Frames(50);
			Assert.False(orbit.readyForLogo);
			// After 50 frames the camera has closed to within 4 of Mars at the origin but is not
			// yet ready.
			Assert.InRange(orbit.transform.position.magnitude, 0f, 4f);
			Assert.NotEqual(Quaternion.identity, mars.transform.rotation);
			orbit.transform.position = new Vector3(0, 0, 11);
			Engine.Frames(1);
			Assert.True(orbit.readyForLogo);
		}

		[Fact]
		public void UiEventsOpenPagesAndMouseMessagesReachEvents()
		{
			OpenURL link = null;
			MouseEvents events = null;
			Load(() =>
			{
				var go = Make("sponsor");
				link = go.AddComponent<OpenURL>();
				link.URL = "http://127.0.0.1/sponsor";
				events = go.AddComponent<MouseEvents>();
			});
			events.onMouseDown.AddListener(link.open);
			var output = new System.IO.StringWriter();
			var stdout = System.Console.Out;
			System.Console.SetOut(output);
			// Console output is captured for the asserts. It is restored in finally so an
			// exception here cannot leave later tests writing into this buffer. OnMouseEnter has
			// no listener and must not log an error.
			try { events.SendMessage("OnMouseDown"); events.SendMessage("OnMouseEnter"); }
			finally { System.Console.SetOut(stdout); }
			Assert.Contains("OpenURL: http://127.0.0.1/sponsor", output.ToString());
			Assert.Empty(Engine.errors);
		}

		[Fact]
		public void BezierCurveGivesWorldPointsAndDirections()
		{
			BezierCurve curve = null;
			Load(() =>
			{
				curve = Make("curve", new Vector3(0, 5, 0)).AddComponent<BezierCurve>();
				curve.Reset();
				curve.points[1] = new Vector3(1, 0, 3);
				curve.points[2] = new Vector3(4, 0, 3);
			});
			// Reset puts the ends at local (1,0,0) and (4,0,0), and the curve's object adds 5 to
			// y.
			Near(new Vector3(1, 5, 0), curve.GetPoint(0));
			Near(new Vector3(4, 5, 0), curve.GetPoint(1));
			// The cubic midpoint is (P0 + 3P1 + 3P2 + P3) / 8. For x that is (1 + 3 + 12 + 4) / 8
			// = 2.5, and for z (0 + 9 + 9 + 0) / 8 = 2.25.
			Near(new Vector3(2.5f, 5, 2.25f), curve.GetPoint(0.5f));
			Near(new Vector3(0, 0, 1), curve.GetDirection(0));
			// At t = 0.5 the z terms 0.25·3 and 0.25·(−3) cancel, leaving the direction along x
			// alone.
			Near(new Vector3(1, 0, 0), curve.GetDirection(0.5f));
		}

		[Fact]
		public void GameDataSurvivesSceneLoadsAndLaterCopiesGo()
		{
			var settings = ScriptableObject.CreateInstance<GameSettings>();
			Engine.RegisterScene("First", () => Make("GameData").AddComponent<GameData>().settings = settings);
			Engine.RegisterScene("Second", () => Make("GameData").AddComponent<GameData>());
			// Clears any singleton left from an earlier test, so GameData.s can only come from the
			// First scene.
			GameData.s = null;
			Engine.LoadScene("First");
			GameData first = GameData.s;
			UnityEngine.SceneManagement.SceneManager.LoadScene("Second");
			// Two frames let Second finish loading. They also give its own GameData the chance to
			// find the existing one and remove itself.
			Engine.Frames(2);
			Assert.Same(first, GameData.s);
			Assert.True(first);
			Assert.Same(settings, GameData.s.settings);
			Assert.Single(Object.FindObjectsOfType<GameData>());
			Assert.Equal("Second", Application.loadedLevelName);
		}
	}
}
