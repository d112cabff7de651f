/*
 * Drives one wheel's skid effects. Each physics step it reads the WheelCollider ground hit; when
 * forward or sideways slip reaches m_SlipLimit it emits tyre smoke and starts skid audio,
 * otherwise it stops audio and ends the skid trail. It removes itself at start when the game has
 * skidmarks turned off.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor
{
	public class Skidmarks : MonoBehaviour {

		[SerializeField] float m_SlipLimit;
		/// <summary>
		/// Static, so every wheel's instance reads the same value; nothing in this class assigns
		/// it.
		/// </summary>
		public static bool PlayingAudio;

		public float skidmarkWidth = 1.0f;
		public int maxMarks = 64;
		public float groundOffset = 0.02f;
		public float minDistance = 1.0f;
		public float addVelocityPos = 0.05f;
		public bool isMudWater;
		public Material mat;

		private int indexShift;
		private int numMarks;
		private Mesh mesh;
		private GameObject meshObj;
		private int cframe;
		private WheelEffects wheelFX;
		private bool updated;
		private Transform tf;
		private Transform worldTF;
		private Vector3 prevPos;
		private PlayerEntity car;
		private WheelCollider wheelCol;

		void Start ()
		{
			if (Game.s != null)
			{
				if (!Game.s.skidmarksEnabled)
				{
					// Removing the component here also stops FixedUpdate from running on the
					// uncached wheel references.
					Destroy(this);
					return;
				}
			}

			tf = transform;
			car = tf.root.GetComponent<PlayerEntity> ();
			wheelCol = GetComponent<WheelCollider> ();
			wheelFX = GetComponent<WheelEffects> ();
		}

		void FixedUpdate ()
		{
			WheelHit wheelHit;
			wheelCol.GetGroundHit(out wheelHit);

			// Slip is compared by magnitude, so both negative and positive slip count as skidding.
			if (Mathf.Abs(wheelHit.forwardSlip) >= m_SlipLimit || Mathf.Abs(wheelHit.sidewaysSlip) >= m_SlipLimit)
			{
				wheelFX.EmitTyreSmoke();

				if (!PlayingAudio)
				{
					wheelFX.PlayAudio();	
				}

				return;
			}

			if (PlayingAudio)
			{
				wheelFX.StopAudio();
			}
			wheelFX.EndSkidTrail();
		}
	}
}
