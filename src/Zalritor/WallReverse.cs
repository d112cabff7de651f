/*
 * Trigger that turns an entering client or bot player toward pointAt and launches it there at a
 * fixed velocity.
 */
using UnityEngine;

namespace Zalritor{
public class WallReverse : MonoBehaviour {
    public Transform pointAt;

    void OnTriggerEnter(Collider col) {
        Vector3 dir = (pointAt.position - col.transform.position).normalized;
        // y is cleared after normalizing, so with any height difference the horizontal speed ends
        // up below 130.
        dir.y = 0;

 //if human

        PlayerEntity p = col.transform.root.GetComponent<PlayerEntity>();
        if (p) {

            if( p.player.isClient || p.player.isBot ) {
            p.tf.LookAt(pointAt.position);

            p.rb.velocity = 130 * dir;

            }


        }

      
        }
    }
}
