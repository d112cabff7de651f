/*
 * Turns a projectile hit on this collider into damage to the PlayerEntity at the root of its
 * hierarchy, averaging the incoming damage with this box's maxDamage.
 */
using UnityEngine;

namespace Zalritor
{
	public class HitBox : MonoBehaviour
	{
		public float maxDamage = 10;

		private PlayerEntity hitPlayerEntity;

		void Start ()
		{
			hitPlayerEntity = transform.root.GetComponent<PlayerEntity>();
		}

		public void applyDamage(float damage, mgProjectile mgProj)
		{
			// For example, damage 20 with maxDamage 10 gives 15, which is passed as −15 along with
			// the offset from the player's origin to this box.
			int appliedDamage = Mathf.RoundToInt((damage + maxDamage) * 0.5f);
			mgProj.causeDamage(mgProj.player.curEntity, hitPlayerEntity, -appliedDamage, transform.position - hitPlayerEntity.player.tf.position);
		}
	}
}
