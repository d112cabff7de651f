/*
 * Rotates the entity and the main camera from mouse input through mgMouseLook, but only for the
 * local client's entity; on any other entity the component removes itself in Start. No rotation
 * happens while the cursor is default, the options menu is open or the entity is inactive.
 */
using UnityEngine;

namespace Zalritor
{
	[RequireComponent(typeof(PlayerEntity))]
	public class mgPlayer3rdPersonMouseLook : MonoBehaviour
	{
		public mgMouseLook mouseLook = new mgMouseLook();

		private PlayerEntity entity;
		private Camera cam;

		void Awake()
		{
			cam = Camera.main;
			entity = GetComponent<PlayerEntity>();
		}

		void Start()
		{
			if (entity.player != Game.s.client)
			{
				Destroy(this);
				return;
			}

			mouseLook.Init(transform, cam.transform);
		}

		private void Update()
		{
			lookRot();
		}

		private void lookRot()
		{
			if (Game.cursorIsDefault || Game.optionsMenuVisible || !entity.isActive)
				return;

			mouseLook.LookRotation (transform, cam.transform);
		}
	}
}
