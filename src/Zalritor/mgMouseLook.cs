/*
 * Turns mouse motion into look rotation: horizontal motion yaws a character about its up axis, and
 * vertical motion pitches a camera within clamped limits, measured from the camera's pose at Init.
 * Init must run before LookRotation, which is called each frame and either sets both rotations at
 * once or eases them toward their targets.
 */
using System;
using UnityEngine;

namespace Zalritor {
	/// <summary>
	/// Mouse look: "Mouse X" turns the character about its up axis, "Mouse Y" pitches the camera
	/// (clamped to MinimumX..MaximumX from its pose at Init), optionally smoothed.
	/// </summary>
	[Serializable]
	public class mgMouseLook {
		public float XSensitivity = 2f;
		public float YSensitivity = 2f;
		public bool clampVerticalRotation = true;
		public float MinimumX = -90f;
		public float MaximumX = 90f;
		public bool smooth;
		public float smoothTime = 5f;

		private Quaternion characterTargetRot = Quaternion.identity;
		private Quaternion cameraTargetRot = Quaternion.identity;
		private Quaternion cameraBaseRot = Quaternion.identity;
		private float pitch;

		public void Init(Transform character, Transform camera) {
			characterTargetRot = character.localRotation;
			cameraTargetRot = cameraBaseRot = camera.localRotation;
			pitch = 0f;
		}

		public void LookRotation(Transform character, Transform camera) {
			characterTargetRot *= Quaternion.Euler(0f, Input.GetAxis("Mouse X") * XSensitivity, 0f);
			// Subtracted so that moving the mouse up gives a negative pitch, which tilts the
			// camera upward.
			pitch -= Input.GetAxis("Mouse Y") * YSensitivity;
			if (clampVerticalRotation) pitch = Mathf.Clamp(pitch, MinimumX, MaximumX);
			cameraTargetRot = cameraBaseRot * Quaternion.Euler(pitch, 0f, 0f);

			if (smooth) {
				// The Slerp fraction is smoothTime × deltaTime, e.g. 5 × 0.02 = 0.1 of the
				// remaining gap per call; values above 1 clamp, so the rotation snaps.
				character.localRotation = Quaternion.Slerp(character.localRotation, characterTargetRot, smoothTime * Time.deltaTime);
				camera.localRotation = Quaternion.Slerp(camera.localRotation, cameraTargetRot, smoothTime * Time.deltaTime);
			} else {
				character.localRotation = characterTargetRot;
				camera.localRotation = cameraTargetRot;
			}
		}
	}
}
