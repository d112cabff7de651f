/*
 * Marks a PlayerEntity as inside the underwater tunnel while any of its colliders stays in this
 * trigger, and clears the mark when one leaves.
 */
using UnityEngine;

namespace Zalritor
{
	public class UnderwaterTunnelZone : MonoBehaviour
	{
		void OnTriggerStay(Collider other)
		{
			PlayerEntity playerEnt = other.transform.root.GetComponent<PlayerEntity>();

			if (playerEnt)
				playerEnt.insideUnderwaterTunnel = true;
		}

		void OnTriggerExit(Collider other)
		{
			// If the entity has several colliders, one leaving clears the flag until a collider
			// still inside sets it again on the next stay.
			PlayerEntity playerEnt = other.transform.root.GetComponent<PlayerEntity>();

			if (playerEnt)
				playerEnt.insideUnderwaterTunnel = false;
		}
	}
}
