using System.Linq;
using UnityEngine;
using Zalritor;

namespace Start
{
	/// The fighting parts of the car prefabs: the gun's shell (a raycasting mgProjectile with its team trails, impacts,
	/// damage blasts and the Explosion it leaves) and each car's BotBrain; and the Catapult's mine. A shell that hits or
	/// passes a car damages it by its distance (area damage); "Blood" hit boxes are for rigged bodies. Fitted once at
	/// boot, after CarPrefabs.Make; with the arena's pick-up jet.
	public static class CombatParts
	{
		public static GameObject shell, blast, mine, jet;

		public static void Fit(GameObject[] cars)
		{
			if (cars == null) return;
			shell = Shell();
			mine = Mine();
			// the jet prefab of CarManager (the "jet" pick-up spawn's): the second car fitted as a jet, with the cars' parts
			jet = CarPrefabs.Car(2, shell, cars[0].GetComponentInChildren<Skidsmoke>().smokePrefab, cars[0].GetComponent<mgCar>().deathOrbPrefab);
			JetsAndSoldiers.Jet(jet);
			foreach (GameObject car in cars.Append(jet))
			{
				if (car == null || car.GetComponentInChildren<WeaponLauncher>() == null) continue;
				car.GetComponentInChildren<WeaponLauncher>().projectilePrefab = shell;
				// the brain a bot drives the car with (it removes itself from a player's car)
				if (car.GetComponent<BotBrain>() == null) car.AddComponent<BotBrain>();
				// the walker's controller NetCar turns off while a player drives the car and on when he gets out
				if (car.GetComponent<CharacterController>() == null) car.AddComponent<CharacterController>().enabled = false;
			}
		}

		static GameObject Fx(string name, params System.Type[] components) => Engine.Prefab(name, components);

		/// The shell: no body, it flies by its velocity and raycasts its path (mgProjectile.Update) for its life.
		public static GameObject Shell(float life = 4)
		{
			GameObject s = Engine.Prefab("Shell", typeof(mgProjectile));
			var p = s.GetComponent<mgProjectile>();
			p.damage = 2;
			p.speed = 600;
			p.life = life;
			// a car is sensed within 4 m (2 × scaleDistHitArea), and the shell explodes a frame on (12 m at 600): its blast reaches 18 m
			p.areaDmgDist = 7;
			p.explodeDistThresh = 2;
			p.impactForce = 200;
			p.impactArea = 6;
			p.blueFX = Engine.Child(s, "BlueFX", typeof(TrailRenderer), typeof(Light));
			p.redFX = Engine.Child(s, "RedFX", typeof(TrailRenderer), typeof(Light));
			p.blueFX.SetActive(false);
			p.redFX.SetActive(false);
			p.impactPrefabs = new[] { Fx("ImpactBlue", typeof(ParticleSystem)), Fx("ImpactRed", typeof(ParticleSystem)) };
			p.damageBlasts = new[] { Fx("DamageBlastBlue", typeof(ParticleSystem)), Fx("DamageBlastRed", typeof(ParticleSystem)) };
			p.damageBlastBIG = Fx("DamageBlastBig", typeof(ParticleSystem));
			p.fx_splash = Fx("Splash", typeof(ParticleSystem));
			p.impactObjects.Add(Fx("SoccerBall", typeof(ParticleSystem))); // a shot passes on a collider tagged as an entry is named
			p.impactObjects.Add(Fx("Concrete", typeof(ParticleSystem))); // the hole a shell leaves in a "Concrete" wall (a victim home takes the hit)
			blast = Fx("ShellBlast", typeof(Explosion));
			var ex = blast.GetComponent<Explosion>();
			ex.fxPrefabs = new[] { Fx("BlastFX", typeof(ParticleSystem)) };
			ex.debriScale = 1;
			p.hitBlastFX = blast;
			p.hitBlastForce = 5000;
			p.hitBlastRadius = 8;
			p.hitBlastFXDur = 2;
			return s;
		}
	
		/// The Catapult's mine: a body with its own unit (PlayerEntity, Player, BotBrain) that checks for enemies
		/// near it as a projectile does and explodes, by its Explosion, after its delay or at one.
		static GameObject Mine()
		{
			GameObject m = Engine.Prefab("ExplosiveMine", typeof(Rigidbody), typeof(SphereCollider), typeof(AudioSource),
				typeof(PlayerEntity), typeof(Player), typeof(BotBrain), typeof(mgProjectile), typeof(ExplosiveMine));
			m.GetComponent<SphereCollider>().radius = 0.5f;
			m.GetComponent<Rigidbody>().mass = 20;
			// the shell's collider that shells test by its tag (the root is tagged "Concrete" at its start)
			GameObject body = Engine.Child(m, "MineBody", typeof(SphereCollider));
			body.tag = "ExplosiveMine";
			body.GetComponent<SphereCollider>().radius = 0.8f;
			body.GetComponent<SphereCollider>().isTrigger = true;
			var p = m.GetComponent<mgProjectile>();
			p.speed = 0;
			p.life = 30;
			p.explodeDistThresh = 10;
			p.blueFX = Engine.Child(m, "BlueFX", typeof(TrailRenderer), typeof(Light));
			p.redFX = Engine.Child(m, "RedFX", typeof(TrailRenderer), typeof(Light));
			GameObject ex = Fx("MineBlast", typeof(Explosion));
			var e = ex.GetComponent<Explosion>();
			e.force = 100000;
			e.playerForceCoef = 1;
			e.radius = 15;
			e.debriScale = 1;
			var mineCode = m.GetComponent<ExplosiveMine>();
			mineCode.explosionObj = ex;
			mineCode.explodeDelay = 10;
			return m;
		}
	}
}
