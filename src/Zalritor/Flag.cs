/*
 * Capture-the-flag flag that either sits at its home base or rides on a carrying car. Awake stores
 * the start pose, takes the transform of an optional "-winpos" object and then destroys that
 * object, and attaches the flag to its hierarchy root as home base. attachTo(car) shrinks the
 * flag, fades its cloth and disables its collider. drop clears the owner, reports the change in
 * multiplayer, and calls attachTo(base), which restores the start pose, full opacity and the
 * collider. LateUpdate keeps the flag on its carrier, and FixedUpdate re-enables the collider once
 * the flag has been carried for more than 120 seconds.
 */
using UnityEngine;

namespace Zalritor {
	public class Flag : MonoBehaviour {

	public TeamName teamName;

	[HideInInspector]
	public string teamNameTxt;

	GameObject homeBase;

	[HideInInspector]
	public PlayerEntity ownerCar;

	Game g;

	[HideInInspector]
	public Transform tf;

	Transform  startTrans;
	GameObject winTransObj;
	Transform  winTrans;

	public float grabScaleCoef = 0.5f;

	[HideInInspector]
	public bool         attachedToBase = false;
	[HideInInspector]
	public bool         attachedToCar  = false;

	new Cloth    cloth;
	Material clothMaterial;
	float    tearFactor;

	GameObject trailFX;
	private bool hideTrailWhileGrabbed = true;

	float cUpForGrabs = 0;

	void Awake() {
		g = Game.s;

		tf = transform;
		teamNameTxt = teamName.ToString().ToLower();

		startTrans = tf.Copy();

		winTransObj = GameObject.Find( gameObject.name + "-winpos" );
		if ( winTransObj ) {
			winTrans = winTransObj.transform.Copy();
			Destroy( winTransObj );
		}

		cloth = tf.GetComponentInChildren<Cloth>();
		clothMaterial = cloth.GetComponent<Renderer>().material;

		if ( tf.Find( "Trail" ) != null ) {
			trailFX = tf.Find( "Trail" ).gameObject;
		}

		homeBase = tf.root.gameObject;
		attachTo( homeBase );
	}

	public void updateStartPos() {
		// Only the position changes; the rotation and scale stored in Awake stay as they are.
		startTrans.position = tf.position;
	}
		
	void FixedUpdate() {
		if ( ownerCar != null && GetComponent<Collider>().enabled == false ) {
			cUpForGrabs += Time.deltaTime;
			// After about 120 s of physics time held by one car, the collider turns back on while
			// the car still carries the flag. Only the client whose enemy team matches the
			// carrier's gets the message.
			if ( cUpForGrabs > 120f ) {
				GetComponent<Collider>().enabled = true;
				if ( g.client != null && ownerCar.player.enemyTeamName == g.client.enemyTeamName ) {
                    g.inform( ownerCar.player.enemyTeamName + " Flag is Up-For-Grabs!" );
				}
			}
		}
	}

	void LateUpdate() {

        if ( Game.arenaMode != ArenaMode.CaptureTheFlag ) return;

        if ( ownerCar ) {
            tf.position = ownerCar.tf.position;
            tf.rotation = ownerCar.tf.rotation;
            // flagPos is applied in the car's local space after the car's pose is copied; for the
            // local client in cockpit view the flag is also lifted 10 units.
            tf.Translate( ownerCar.flagPos );

            if ( ownerCar.player.isClient ) {
                if ( CarCam.viewModeCockpit ) {
                    tf.Translate( 0, 10, 0 );
                }
            }

        } else if ( this.attachedToCar ) { // owner left room i guess
            print( "Flag Carrier has left the room! .. drop()" );
            drop();
        }

    }

    // run by car that grabs
    public void attachTo( PlayerEntity car ) {
        print( this.teamNameTxt + " FLAG: attachTo:" + car.player.nickname );

        // Releases any previous carrier first; drop ends in attachTo(base), and ownership is then
        // reassigned below.
        if ( attachedToCar ) {
			drop(); // in case it was already dropped or attached to another car
		}

		ownerCar = car;
		attachedToCar = true;
        attachedToBase = false;

		cUpForGrabs = 0;
		GetComponent<Collider>().enabled = false;

		// Scales from the stored start scale rather than the current one, so repeated grabs don't
		// compound (coef 0.5 always gives half size).
		tf.localScale = startTrans.localScale * grabScaleCoef;

		if ( car.player.isClient ) {
			// Both branches fade the cloth to alpha 0.2; they differ only in hiding the trail for
			// the local client's carrier and showing it for others.
			clothMaterial.color = new Color( clothMaterial.color.r, clothMaterial.color.g, clothMaterial.color.b, 0.2f );
			if ( hideTrailWhileGrabbed && trailFX != null ) trailFX.SetActive( false );
		} else {
			clothMaterial.color = new Color( clothMaterial.color.r, clothMaterial.color.g, clothMaterial.color.b, 0.2f );
			if ( hideTrailWhileGrabbed && trailFX != null ) trailFX.SetActive( true );
		}

	} 

	public void attachTo( GameObject _base ) {
		 
		// When called from drop, attachedToCar is already false, so this does not recurse.
		if ( attachedToCar ) {
			drop(); // in case it was already dropped or attached to another car
		}

		if ( hideTrailWhileGrabbed && trailFX != null ) trailFX.SetActive( true );

		clothMaterial.color = new Color( clothMaterial.color.r, clothMaterial.color.g, clothMaterial.color.b, 1f );

		attachedToBase = true;

		tf.position   = startTrans.position;
		tf.rotation   = startTrans.rotation;
		tf.localScale = startTrans.localScale;

		GetComponent<Collider>().enabled = true;

	}

	public void drop() {
		if ( ownerCar != null ) {

			ownerCar.flagAttached = null;
            if ( !Game.isSinglePlayer && ownerCar.player.isClient ) {
                // i am the owner of the flag, so i take responsibility for BotFlag logic
                print( "I am the owner of this dropped flag, so i take responsibility to inform the new room props" );
				ownerCar.player.netPlayer.updateRoomPropFlagOwner( teamNameTxt, null );				
			}
			ownerCar = null;
		}
		// Cleared before attachTo so that its attachedToCar check does not call drop again.
		attachedToCar = false;
		attachTo( homeBase );
	}

	}
}
