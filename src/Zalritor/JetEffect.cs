/*
 * Scales a vehicle's jet exhaust with speed: once the car has a player, slowUpdate runs every 0.1
 * seconds. Flare and halo show only on the local client's car and follow the player's active
 * state, while particles and flare brightness track velocity.
 */
using UnityEngine;

namespace Zalritor {
public class JetEffect : MonoBehaviour
{
    LensFlare _lensFlare; 
    Behaviour _halo; 
    ParticleSystem _particles; 
    bool isEnabled = true; 
    bool isPlayer; 
    mgCar car;
    Game g;
    public float size=1;
    
    void Start ()
    {
        g = FindObjectOfType(typeof(Game)) as Game;
        car = transform.root.GetComponent<mgCar>();
        isPlayer = (car.player == g.client);
        _lensFlare = GetComponent<LensFlare> (); 
        _particles = GetComponent<ParticleSystem> (); 
        _halo = GetComponent("Halo") as Behaviour; 
        if( !isPlayer ) { _lensFlare.enabled = false; }
        
        if( car.player) {
			InvokeRepeating("slowUpdate", 0.1f, 0.1f);
        }
        
    }
    void setEnabled( bool _bool ) {
        isEnabled = _bool;
        if( isPlayer ) {
			_lensFlare.enabled = _bool; 		
			if( _halo != null ) { _halo.enabled = _bool; }
        }
    }
    void slowUpdate()
    {
         //check if enabled
        if( car.player.isActive && !isEnabled ) {
            setEnabled( true );
        }  else if( !car.player.isActive && isEnabled ) {
            setEnabled( false );
        }

        if( !isEnabled ) { return; }
        float vel = car.curVelocityMag * 0.5f;
        // Speed 60 gives vel 30: 30 particles per second, size 0.9 capped at size, speed 30 capped
        // at 40 times size.
        _particles.emissionRate= Mathf.Clamp(vel, 0.0f, 100.0f); 
        _particles.startSize= Mathf.Clamp(vel * 0.03f, 0.0f, size); 
        _particles.startSpeed= Mathf.Clamp(vel, 0.0f, 40.0f * size); 
        _lensFlare.brightness= vel * 0.001f; 		
    }
}
}
