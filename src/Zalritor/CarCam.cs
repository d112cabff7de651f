using UnityEngine;

namespace Zalritor {
	/// <summary>
	/// The client's chase camera, on the player entity: init makes it the game's camera (Game.cam)
	/// and hangs the health bar and the arrow pointer in front of the main camera; once started it
	/// follows behind and above the car each LateUpdate, lower and closer along the gun in the aimed
	/// view, from the cockpit in the cockpit view; shakes decay over time.
	/// </summary>
	public class CarCam : MonoBehaviour {
		public static bool viewModeCockpit;
		public static bool viewModeAimed;
		public static Transform camHealthBarGreenTF;

		public GameObject healthBar;
		public GameObject arrowPointer;
		[HideInInspector] public Transform carTF;
		public float nearClip = 0.3f;

		public float camDist = 12f;
		public float camHeight = 4f;
		public float lookHeight = 1.5f;
		public float aimedDist = 6f;
		public float aimedHeight = 2.5f;
		public float followRate = 8f;  // how fast the camera closes in, per second
		public float maxShake = 2f;
		public float shakeDamp = 0.9f;  // per frame

		Game g;
		PlayerEntity entity;
		Transform camTF;
		bool inited;
		bool started;
		float shake;

		public void init() {
			g = Game.s;
			g.cam = this;
			carTF = transform;
			entity = GetComponent<PlayerEntity>();
			camTF = Camera.main.transform;
			Camera.main.nearClipPlane = nearClip;
			viewModeCockpit = viewModeAimed = false;
			if (healthBar) {
				healthBar.transform.SetParent(camTF, false);
				healthBar.transform.localPosition = new Vector3(0, -0.9f, 2.5f);
				healthBar.transform.localRotation = Quaternion.Euler(0, 90, 0);
				camHealthBarGreenTF = healthBar.transform.Find("HealthGreen");
			}
			if (arrowPointer) {
				arrowPointer.transform.SetParent(camTF, false);
				arrowPointer.transform.localPosition = new Vector3(0, 0.9f, 3f);
			}
			inited = true;
		}

		/// Starts following the car, from right behind it.
		public void startCam() {
			if (!inited) init();
			started = true;
			Camera.main.nearClipPlane = viewModeCockpit ? 2f : nearClip;
			moveCamToCar();
		}

		/// Puts the camera at once where it follows the car from (after a respawn).
		public void moveCamToCar() {
			if (!inited) return;
			shake = 0;
			placeCam(1f);
		}

		public void shakeCam(float amount) {
			shake = Mathf.Clamp(shake + Mathf.Abs(amount), 0, maxShake);
		}

		public void updateCockpitPos() {
			mgCar car = entity as mgCar;
			if (!inited || car == null || car.cockpitCamPos == null) return;
			camTF.position = car.cockpitCamPos.position;
			camTF.rotation = car.cockpitCamPos.rotation;
		}

		void LateUpdate() {
			if (!started || carTF == null || camTF == null) return;
			if (viewModeCockpit) updateCockpitPos();
			else placeCam(Mathf.Clamp01(followRate * Time.deltaTime));
			if (shake > 0.01f) {
				camTF.position += Random.insideUnitSphere * shake;
				shake *= shakeDamp;
			} else shake = 0;
			pointArrow();
		}

		void placeCam(float lerp) {
			Vector3 up = entity ? entity.localPlanetUp : Vector3.up;
			Transform gunTF = entity && entity.gun ? entity.gun.transform : null;
			Vector3 goal, look;
			if (viewModeAimed && gunTF) {
				goal = gunTF.position - gunTF.forward * aimedDist + up * aimedHeight;
				look = gunTF.position + gunTF.forward * 50;
			} else {
				Vector3 fwd = Vector3.ProjectOnPlane(carTF.forward, up);
				if (fwd.sqrMagnitude < 0.0001f) fwd = Vector3.ProjectOnPlane(camTF.forward, up);
				goal = carTF.position - fwd.normalized * camDist + up * camHeight;
				look = carTF.position + up * lookHeight;
			}
			camTF.position = Vector3.Lerp(camTF.position, goal, lerp);
			camTF.LookAt(look, up);
		}

		// The arrow points at the enemy flag, or home while carrying it, or at the next race point.
		void pointArrow() {
			if (arrowPointer == null || !arrowPointer.activeSelf || entity == null) return;
			Vector3? target = null;
			if (entity.flagAttached && entity.homeBase) target = entity.homeBase.transform.position;
			else if (entity.targetFlag) target = entity.targetFlag.transform.position;
			else if (Paths.s && Paths.s.points.Count > 0) target = Paths.s.points[Mathf.Clamp(entity.curPathNum + 1, 0, Paths.s.points.Count - 1)].position;
			if (target.HasValue) arrowPointer.transform.LookAt(target.Value);
		}
	}
}
