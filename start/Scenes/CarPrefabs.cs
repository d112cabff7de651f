using System.Reflection;
using UnityEngine;
using Zalritor;

namespace Start
{
	/// The car prefabs of GameSettings.carPrefabs (chosen by Game.chosenCarNum, 1-based), built for
	/// driving with the children, names and inspector values the car's scripts look up: the body with
	/// its paintable renderer (a "ColorMe" material, what mgCar.assignColor paints), lights, turbo
	/// effect, cockpit and gun; the centre of mass; the floating health bar; the camera's health bar and
	/// arrow; four wheels (SuperWheel and Skidsmoke on "Wheels/Wheel..", their WheelColliders with
	/// Skidmarks and WheelEffects on the root's "Collider_Wheel.."); mgCar, OffroadCarController,
	/// CarSound, NetCar and CarCam on the root. The body is kinematic until a player drives it
	/// (PlayerEntity.setActive), so the garage's cars stay on their stand.
	public static class CarPrefabs
	{
		/// The project's layer of the client's colliders (PlayerEntity.initLayers, mgGun's aim mask).
		public const int PlayerLayer = 11;

		public static GameObject[] Make()
		{
			Engine.DefineLayer(PlayerLayer, "Player");
			GameObject bullet = Bullet();
			GameObject dust = Engine.Prefab("Dust", typeof(ParticleSystem));
			GameObject orb = Engine.Prefab("DeathOrb", typeof(Rigidbody), typeof(Orb));
			orb.GetComponent<Rigidbody>().useGravity = false;
			orb.GetComponent<Orb>().absorbSnds = new[] { Clip("absorb") };
			return new[] { Car(1, bullet, dust, orb), Car(2, bullet, dust, orb) };
		}

		const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		static void Set(object target, string field, object value) => target.GetType().GetField(field, Private).SetValue(target, value);

		static AudioClip Clip(string name) => AudioClip.Create(name, 44100, 1, 44100, false);

		public static GameObject Car(int typeNum, GameObject bullet, GameObject dust, GameObject orb)
		{
			GameObject car = Engine.Prefab("Car" + typeNum);
			var rb = car.AddComponent<Rigidbody>();
			rb.mass = 1000;
			rb.isKinematic = true;
			var hull = car.AddComponent<BoxCollider>();
			hull.center = new Vector3(0, 1, 0);
			hull.size = new Vector3(2, 0.8f, 4);

			GameObject bodyObj = Engine.Child(car, "Body", typeof(MeshRenderer));
			var body = bodyObj.GetComponent<MeshRenderer>();
			body.sharedMaterials = new[] { new Material(Shader.Find("Standard")) { name = "ColorMe" } };
			bodyObj.transform.localPosition = new Vector3(0, 1, 0);
			GameObject lights = Engine.Child(bodyObj, "Lights");
			foreach (string side in new[] { "L", "R" })
			{
				GameObject l = Engine.Child(lights, "TailLight" + side, typeof(Light));
				l.transform.localPosition = new Vector3(side == "L" ? -0.8f : 0.8f, 0, -2);
			}
			Engine.Child(bodyObj, "TurboFX", typeof(ParticleSystem)).SetActive(false);
			GameObject cockpit = Engine.Child(bodyObj, "Cockpit");
			Engine.Child(cockpit, "CockpitCamPos").transform.localPosition = new Vector3(0, 0.6f, 0.2f);

			// The gun on the roof: mgGun (found by PlayerEntity.init) firing its WeaponLauncher from FirePoint.
			GameObject gunObj = Engine.Child(bodyObj, "Gun", typeof(AudioSource), typeof(WeaponLauncher), typeof(mgGun));
			gunObj.transform.localPosition = new Vector3(0, 0.6f, 0);
			GameObject firePoint = Engine.Child(gunObj, "FirePoint");
			firePoint.transform.localPosition = new Vector3(0, 0, 1.2f);
			var launcher = gunObj.GetComponent<WeaponLauncher>();
			launcher.projectilePrefab = bullet;
			launcher.InfinityAmmo = true;
			launcher.gunSounds = new[] { Clip("gunShot") };
			var gun = gunObj.GetComponent<mgGun>();
			gun.firePoint = firePoint.transform;
			gun.weapons = new[] { launcher };

			Engine.Child(car, "Antennae", typeof(MeshRenderer)).transform.localPosition = new Vector3(0.8f, 1.6f, -1.6f);
			GameObject com = Engine.Child(car, "CenterOfMass");
			com.transform.localPosition = new Vector3(0, 0.5f, 0);

			// The bar over a damaged enemy (PlayerEntity) and the client's own bar in view (CarCam).
			GameObject bar = Engine.Child(car, "HealthBar", typeof(Healthbar));
			Engine.Child(bar, "HealthGreen", typeof(MeshRenderer));
			GameObject camBar = Engine.Child(car, "CamHealthBar");
			Engine.Child(camBar, "HealthGreen", typeof(MeshRenderer)).transform.localScale = new Vector3(0.25f, 0.25f, 2);
			GameObject arrow = Engine.Child(car, "ArrowPointer", typeof(MeshRenderer));
			arrow.SetActive(false);
			Engine.Child(car, "MGlogo", typeof(MeshRenderer));

			// Wheels: names ending FL/FR steer (SuperWheel); each finds "Collider_"+name under the root.
			GameObject wheels = Engine.Child(car, "Wheels");
			Engine.Child(wheels, "TiresPushPoint");
			var offroadWheels = new Offroad_Wheel[4];
			string[] names = { "WheelFL", "WheelFR", "WheelRL", "WheelRR" };
			for (int i = 0; i < 4; i++)
			{
				var pos = new Vector3(i % 2 == 0 ? -0.9f : 0.9f, 0.5f, i < 2 ? 1.4f : -1.4f);
				GameObject colObj = Engine.Child(car, "Collider_" + names[i], typeof(WheelCollider), typeof(AudioSource), typeof(WheelEffects), typeof(Skidmarks));
				colObj.transform.localPosition = pos;
				var wc = colObj.GetComponent<WheelCollider>();
				wc.radius = 0.4f;
				wc.suspensionDistance = 0.3f;
				wc.forceAppPointDistance = 0.6f;
				var fx = colObj.GetComponent<WheelEffects>();
				fx.skidAudio = colObj.GetComponent<AudioSource>();
				fx.skidAudio.clip = Clip("skid");
				fx.skidAudio.loop = true;
				fx.skidAudio.playOnAwake = false;
				fx.skidSmoke = Engine.Child(colObj, "SkidSmoke", typeof(ParticleSystem));
				fx.skidSmoke.SetActive(false);
				Set(colObj.GetComponent<Skidmarks>(), "m_SlipLimit", 0.4f);

				GameObject w = Engine.Child(wheels, names[i], typeof(SuperWheel), typeof(Skidsmoke));
				w.transform.localPosition = pos;
				Engine.Child(w, "Graphic", typeof(MeshRenderer));
				var sw = w.GetComponent<SuperWheel>();
				sw.skidThresh = 2;
				sw.skidSoundVol = 0.05f;
				var smoke = w.GetComponent<Skidsmoke>();
				smoke.smokePrefab = dust;
				smoke.smokeThresh = 0.5f;
				smoke.dustinessCoef = 2;
				offroadWheels[i] = new Offroad_Wheel { wheelCollider = wc, Steering = i < 2, brakeTorq = 1 };
			}

			var mg = car.AddComponent<mgCar>();
			mg.typeNum = typeNum;
			Set(mg, "colorRenderers", new[] { body });
			mg.throttleCoef = 0.45f;
			mg.turboThrottleCoef = 0.3f;
			mg.steerCoef = 0.5f;
			mg.rotSpeedToVelCoef = 0.01f;
			mg.jumpForce = 0.01f;
			mg.hasFloatTires = false;
			mg.deathOrbPrefab = orb;
			// the trigger a lake (Lake) and a carrier's runway (AircraftCarrier) take the car by
			var net = Engine.Child(car, "NetSphere", typeof(SphereCollider)).GetComponent<SphereCollider>();
			net.transform.localPosition = new Vector3(0, 1, 0);
			net.isTrigger = true;
			net.radius = 1.5f;
			mg.netSphereCol = net;

			var ctrl = car.AddComponent<OffroadCarController>();
			ctrl.Wheels = offroadWheels;
			ctrl.MotorPower = 60;
			ctrl.CenterOfMass = com.transform;

			var snd = car.AddComponent<CarSound>();
			snd.engineReg = new[] { Clip("engineLow"), Clip("engineMid"), Clip("engineHigh") };
			snd.windClip = Clip("wind");
			snd.jumpSound = Clip("jump");
			snd.skidSound_Street = snd.skidSound_Dirt = snd.skidSound_Snow = Clip("skid");
			snd.snd_Turbo = Clip("turbo");
			snd.snd_TurboOff = Clip("turboOff");
			snd.snd_Explode = Clip("explode");

			car.AddComponent<NetCar>();
			var cam = car.AddComponent<CarCam>();
			cam.healthBar = camBar;
			cam.arrowPointer = arrow;
			car.AddComponent<Cosmetic>().typeName = "Car " + typeNum;
			return car;
		}

		/// The gun's shot: a kinematic body that mgProjectile flies.
		static GameObject Bullet()
		{
			GameObject b = Engine.Prefab("Bullet", typeof(SphereCollider), typeof(Rigidbody), typeof(mgProjectile));
			b.GetComponent<SphereCollider>().radius = 0.2f;
			b.GetComponent<SphereCollider>().isTrigger = true;
			var rb = b.GetComponent<Rigidbody>();
			rb.isKinematic = true;
			rb.useGravity = false;
			return b;
		}
	}
}
