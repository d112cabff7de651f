/*
 * Drives a vehicle's sounds from its state: init adds and sets up the audio sources once, then
 * FixedUpdate fades the jump sound each physics step, eases wind and water volume, swaps the skid
 * clip when the ground changes, and sets engine pitch and crossfade volumes from the car's speed
 * factor. Gameplay code fires one-shot sounds through the public methods, and OnCollisionEnter
 * turns impact strength into a spark or grass effect plus a crash clip. init must run before those
 * methods, because every private source stays null until it does.
 */
using UnityEngine;

namespace Zalritor {
public class CarSound: MonoBehaviour
{
	Game g;
	mgCar car;
	public float minEnginePitch=0.5f;
	public float maxEnginePitch=3;	
	public float enginePitchFactor=0.5f;
	public float jumpVol=0.5f;
	/// <summary>
	/// Working jump volume: set to jumpVol on each jump, shrunk while fading, then reset to
	/// jumpVol.
	/// </summary>
	float _jumpVol=1;
	public float skidVol=1;
	public float engineVol=0.5f;
	public float windVolume=0.2f;	
	public float turboVol=0.5f;
	/// <summary>
	/// Ground type whose skid clip is loaded; FixedUpdate compares against it so setSkidAudio only
	/// runs when the ground actually changes.
	/// </summary>
	string curGroundType="";
	
	public AudioClip[] engineReg;
	/// <summary>
	/// One looping source per engineReg clip, built only for the local client's car; otherwise it
	/// stays null and setPitch and the engine volume block skip.
	/// </summary>
	private AudioSource[] engineRegSrc;
	
    public AudioClip takeoffClip  ;
    public AudioClip windClip;
    public AudioClip waterClip;
	public AudioClip crashSnd1;
	public AudioClip crashSnd2;
	public AudioClip crashSnd3;
	public AudioClip crashSnd4;
	public AudioClip crashSnd5;
	public AudioClip crashSnd6;
	public AudioClip crashSnd7;
	public AudioClip crashSnd8;
	public AudioClip crashSnd9;
    public AudioClip jumpSound;
    public AudioClip skidSound_Street  ;
    public AudioClip skidSound_Dirt  ;
    public AudioClip skidSound_Snow;
	public  AudioClip	snd_Explode;
	public AudioClip snd_Turbo;
	public AudioClip snd_TurboOff;
	public AudioClip snd_Splash;

	private AudioSource sndTurbo;
    private AudioSource TankAudio  ;
    private AudioSource windAudio  ;
    private AudioSource waterAudio  ;
    private AudioSource skidAudio  ;
    private AudioSource sndJump  ;
    private AudioSource carAudio  ;
    private AudioSource carAudio2  ;
    private AudioSource carAudio3;
	private AudioSource runwayAudio;

	/// <summary>
	/// The car's speed factor times 0.15, refreshed each FixedUpdate; it drives pitch, engine
	/// crossfade, wind and water.
	/// </summary>
	float curSpeedFactor=0;
	/// <summary>
	/// Game frame of the last crash sound, so several collisions in one frame play at most one
	/// round of clips.
	/// </summary>
	int prevCrashFrame;
	bool fadeJumpVol=false;

	public void init()
	{
		g = Game.s;
		// In the garage the component destroys itself before adding any audio.
		if( g.isInGarage ) {  Destroy( this ); return; }

		car = GetComponent<mgCar>();
		
		//-- add our audio
		sndTurbo = gameObject.AddComponent<AudioSource>();
		
		//-- add our audio
		skidAudio = gameObject.AddComponent<AudioSource>();
		skidAudio.loop = true;
		skidAudio.volume = 0;
		skidAudio.Play();
		
		//--now set our new ground audio
		skidAudio = gameObject.AddComponent<AudioSource>();
		skidAudio.loop = true;
		setSkidAudio( g.groundType);

		runwayAudio = gameObject.AddComponent<AudioSource>();

		//handle audio Pitch Ramping
		if (car.player.isClient){
			engineRegSrc = new AudioSource[engineReg.Length];
		}
		int i=0;
		if (car.player.isClient){
			foreach(AudioClip engineSnd in engineReg) {
				AudioSource regAudio = gameObject.AddComponent<AudioSource>();
				regAudio.loop = true;
				regAudio.clip = engineSnd;
				regAudio.volume = 0;
				regAudio.Play();
				engineRegSrc[i] = regAudio;
				i++;
			}

			//-- add our wind audio
			if(windClip) {
				windAudio = gameObject.AddComponent<AudioSource>();
				windAudio.loop = true;
				windAudio.clip = windClip;
				windAudio.volume = 0;
				windAudio.Play();
			}
			
			//-- add our water audio
			if(waterClip) {
				waterAudio = gameObject.AddComponent<AudioSource>();
				waterAudio.loop = true;
				waterAudio.clip = waterClip;
				waterAudio.volume = 0;
				waterAudio.Play();
			}
		}

		//-- add our audio
		sndJump = gameObject.AddComponent<AudioSource>();
				
		//-- add our audio
		carAudio = gameObject.AddComponent<AudioSource>();
		carAudio2 = gameObject.AddComponent<AudioSource>();
		carAudio3 = gameObject.AddComponent<AudioSource>();
		
		// Applies to every AudioSource on the object: fully 3D and with no Doppler pitch shift.
		foreach( AudioSource source in gameObject.GetComponents<AudioSource>() ) {
			source.dopplerLevel = 0;
			source.spatialBlend = 1;
		}
	}
	
	public void playRunwaySnd( AudioClip clip ){
		runwayAudio.PlayOneShot( clip );
	}

	/// <summary>
	/// Ground types not listed keep the previous clip; "Mud" reuses the dirt clip.
	/// </summary>
	private void setSkidAudio(string groundType){
		curGroundType = groundType;
		switch( groundType ){
					case "street" :
						skidAudio.clip = skidSound_Street;
						break;
					case "dirt" :
						skidAudio.clip = skidSound_Dirt;
						break;
					case "Mud" :
						skidAudio.clip = skidSound_Dirt;
						break;
					case "snow" :
						skidAudio.clip = skidSound_Snow;
						break;
		}
		skidAudio.volume = 0;
		skidAudio.Play();
		
	}
    public void explode()
    {
		if( snd_Explode != null ) {
            carAudio.Stop();
            carAudio.PlayOneShot( snd_Explode , g.sfxVol );
		}
    }
    public void splash()
    {
        if (snd_Splash != null)
        {
            carAudio.Stop();
            carAudio.PlayOneShot(snd_Splash, g.sfxVol);
        }
    }
    public void takeOff() {
		if( takeoffClip ) {
			// The 0.2 blend stays on this source, so later turbo sounds are also mostly 2D.
			sndTurbo.spatialBlend = 0.2f;
			sndTurbo.PlayOneShot( takeoffClip, turboVol );
		}
	}
		
	public void startTurbo() {
		if( sndTurbo ) { 
			sndTurbo.Stop();
			sndTurbo.PlayOneShot( snd_Turbo, turboVol * g.sfxVol); 
		}
	}
	
	public void stopTurbo() {
		if( sndTurbo ) {
			sndTurbo.Stop();
			sndTurbo.PlayOneShot( snd_TurboOff, turboVol * g.sfxVol ); 			
		}
	}
		
	public void jump(){
		fadeJumpVol = false;
		_jumpVol = jumpVol;
		sndJump.clip = jumpSound; sndJump.volume = _jumpVol; sndJump.Play(); // on the car's own source, that stopJump fades
	}	
	public void stopJump(){
		// Only sets a flag; FixedUpdate performs the fade.
		fadeJumpVol = true;				
	}

	void FixedUpdate() {
		if( !carAudio ) { return; }

		curSpeedFactor = car.curSpeedFactor * 0.15f;

		if( fadeJumpVol ) {
			// With jumpVol 0.5, multiplying by 0.97 per step drops below 0.05 after 76 steps, then
			// the source stops.
			_jumpVol *= 0.97f;
			if( _jumpVol < 0.05f ) {
				fadeJumpVol = false;
				sndJump.Stop();
				_jumpVol = jumpVol;
			} else {
				sndJump.volume = _jumpVol;
			}
		}

		if( windAudio != null ) {
			if( g.hasPlanet ){
				if (car.player.isClient){
					// On a planet, wind follows the car's velocity times the planet's friction,
					// for the client car only; a lerp factor of 0.5 moves halfway each step.
					windAudio.volume = Mathf.Lerp( windAudio.volume, car.curVelocityMag * g.planet.playerFrict * 8, 0.5f );
				}
			}  else {
				windAudio.volume = Mathf.Lerp( windAudio.volume, curSpeedFactor * windVolume *5 , 0.5f );
			}
		}
		
		if( waterAudio != null ) {
			if( car.cOnWater > 0 ) {
				waterAudio.volume = Mathf.Lerp( waterAudio.volume, curSpeedFactor * 5, 0.5f );
			} else {
				// A factor of 1 silences water at once.
				waterAudio.volume = Mathf.Lerp( waterAudio.volume, 0, 1f );
			}
		}

		//offroad Audio state updater
		if( skidAudio ) {
			if( car.isOffroad && curGroundType != "dirt" ) { setSkidAudio( "dirt" ); }
			else if( !car.isOffroad && curGroundType != g.groundType ) { setSkidAudio( g.groundType ); }
			// Skid volume loses 10% per step unless Skid keeps raising it.
			skidAudio.volume *= 0.9f;
		}
		
		// Example: speed factor 10 gives curSpeedFactor 1.5; with minEnginePitch 0.5 and
		// enginePitchFactor 0.5, pitch is 1.25, within the clamp.
		float pitch = minEnginePitch + (curSpeedFactor * enginePitchFactor);
		pitch = Mathf.Clamp(pitch, minEnginePitch, maxEnginePitch);
		setPitch( pitch );
		
		//ensure it matches our pitch
		if (engineRegSrc!=null){
			
			// With several clips, clip 0 fades out as clip 1 fades in and clip 2 rises above 0.3.
			// At curSpeedFactor 0.5, engineVol 0.5 and sfxVol 1: 0.125, 0.125 and 0.2. Clips past
			// index 2 stay silent.
			if (engineRegSrc.Length == 1){
				engineRegSrc[0].volume = curSpeedFactor * 0.5f * engineVol * g.sfxVol;
			}  else {
				//3 fade region
				if (engineRegSrc.Length>0){ engineRegSrc[0].volume = (1.0f-curSpeedFactor) * 0.5f * engineVol * g.sfxVol; }
				if (engineRegSrc.Length>1){ engineRegSrc[1].volume = curSpeedFactor * 0.5f * engineVol * g.sfxVol;}
				if (engineRegSrc.Length>2){ engineRegSrc[2].volume = ((curSpeedFactor-0.3f)*2) * engineVol * g.sfxVol;}
			}

		}
		
		if( windAudio ) { windAudio.pitch = 0.5f+(curSpeedFactor*2); }
		if( waterAudio ) { waterAudio.pitch = 0.5f+(curSpeedFactor*2); }
	}
	
	float Sinerp(float start, float end, float value)
	{
		// Eases along a quarter sine; value 0.5 lands about 0.707 of the way from start to end.
		return Mathf.Lerp(start, end, Mathf.Sin(value * Mathf.PI * 0.5f));
	}

	public void Skid(float vol){		
		// Only the client car skids audibly; scaled volumes under 0.1 are ignored, leaving the
		// FixedUpdate decay in charge.
		if (car.player.isClient == false){ return; }
		
		if(!skidAudio) { return; }
		vol *= skidVol;
		if( vol < 0.1 ) { return; }
		skidAudio.volume = Mathf.Clamp01( vol );
	}
		
	void crash(double v){
        if( !carAudio ) { return; }

		
		if (prevCrashFrame == Game.cframe){ return; }
		
		// Bands overlap at their edges, so v of 0.245 plays crashSnd1 and crashSnd2 together;
		// below 0.22 nothing plays.
		if( v >= 0.22 && v < 0.25) {
			carAudio.PlayOneShot(crashSnd1,1);
		}
		if( v >= 0.24 && v < 0.27) {
			carAudio2.PlayOneShot(crashSnd2,1);
		}
		if ( v >= 0.26 && v < 0.31) {
			carAudio3.PlayOneShot(crashSnd3,1);
		}
		if ( v >= 0.3 && v < 0.4 ) {
			carAudio.PlayOneShot(crashSnd4,1);
		}
		if( v >= 0.4 && v < 0.5) {
			carAudio2.PlayOneShot(crashSnd5,1);
		}
		if( v >= 0.5 && v < 0.6) {
			carAudio3.PlayOneShot(crashSnd6,1);
		}
		if( v >= 0.6 && v < 0.7) {
			carAudio.PlayOneShot(crashSnd7,1);
		}
		if( v >= 0.7 && v < 0.8) {
			carAudio2.PlayOneShot(crashSnd8,1); 
		}
		if( v >= 0.8 ) {
			carAudio3.PlayOneShot(crashSnd9,1);
		}
		prevCrashFrame = Game.cframe;
	}	
	
    private void OnCollisionEnter(Collision col)
	{
		if( !car ) { return; }
		// Optimized cars get neither effects nor crash sounds.
		if (car.optimized){ return; }

        // Relative speed over 100, clamped, then scaled by how head-on the hit is: 40 straight on
        // gives 0.4 and crashSnd5; at 60 degrees from the normal, 0.2 plays nothing.
        float v = Mathf.Clamp01( col.relativeVelocity.magnitude * .01f );
        if( col.contacts.Length > 0 ) {
            v = v * Mathf.Clamp01( Mathf.Abs(Vector3.Dot(col.relativeVelocity.normalized,col.contacts[0].normal)) );

			// Needs a spark prefab; grass-tagged roots use the grass prefab. The effect faces the
			// contact normal and is destroyed after 2 seconds.
			if (car.fx_spark != null) {
                GameObject fx;
                if (col.transform.root.tag == "Grass") { fx = Instantiate(car.fx_grass, col.contacts[0].point, Quaternion.identity); }
                else { fx = Instantiate(car.fx_spark, col.contacts[0].point, Quaternion.identity); }
				fx.transform.LookAt(fx.transform.position + col.contacts[0].normal); 
				Destroy(fx, 2); 
			}
			crash(v);
		}
	}
	
	void setPitch(float pitch){
		if (pitch <= 0){
			print ("WARNING: pitch=" + pitch.ToString() );
			return;
		}
		
		if (engineRegSrc==null){ return; }
		
		int i=0;
			foreach(AudioSource RegSnd in engineRegSrc) {
				if (i>=0){
					RegSnd.pitch = pitch;
				}
				i++;
			}
	}

}
}
