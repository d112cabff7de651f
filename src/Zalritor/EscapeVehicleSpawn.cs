/*
 * Registers this transform as the defend manager's escape-vehicle spawn when enabled in Defend
 * mode.
 */
using UnityEngine;

namespace Zalritor {
    public class EscapeVehicleSpawn : MonoBehaviour {

    void OnEnable () {
        if ( Game.playMode == PlayMode.Defend ) {
            GameManagerDefend.s.assignEscapeVehicleSpawn( transform );
        }
    }

    }
}
