/*
 * A mine that, at start, sets itself up as its own bot-controlled unit on the client's team and
 * schedules its explosion after explodeDelay. Calling startCheckingAreaEnemies fires its
 * projectile component, after which FixedUpdate checks the area once the mine is two seconds old
 * and explodes it early on a hit. In soccer games, touching the ball or the cow also explodes it.
 * Exploding spawns the explosion object, hides the listed objects and destroys the mine dieDelay
 * seconds later.
 */
using Photon.Pun;
using UnityEngine;

namespace Zalritor {
public class ExplosiveMine : MonoBehaviour {
    /// <summary>
    /// Counter shared by all mines: each Start increments it and takes the new value as its unit
    /// id, so the first mine gets 101.
    /// </summary>
    public static int projID = 100;

    public UnityEngine.AudioClip[] launchSounds;
    public float explodeDelay = 10f;
    public GameObject[] hideOnExplodeObjs;
    public GameObject explosionObj;

    int id;
    float dieDelay;
    mgProjectile mgProj;
    PlayerEntity car;
    Player player;

    Game g;
    bool isCheckingArea;
    bool isActive = true;
    public float timeAlive;
    float launchTime;


	// Use this for initialization
	void Start () {
        g = Game.s;
        // Destruction is scheduled dieDelay after explode runs, so with the default 10 and no
        // early trigger the object is gone about 25 seconds after start.
        dieDelay = explodeDelay + 5;
        Invoke ("explode", explodeDelay);

        car = GetComponent<PlayerEntity>();
        car.init();

        player = GetComponent<Player> ();
        projID++;
        id = projID;
        player.init (false, id, id, 1, true); // the mine is its own unit, as a bot's car is
        player.isBot = true;
        player.assignTeam(g.client.teamName, true);

        car.insertPlayer (player);

        //noCollide tag
        gameObject.tag = "Concrete";

        mgProj = GetComponent<mgProjectile>();

        if (launchSounds.Length > 0) {
            AudioClip sound = launchSounds[Random.Range(0, launchSounds.Length)];
            GetComponent<AudioSource> ().PlayOneShot (sound, 0.3f);
            GetComponent<AudioSource> ().pitch = Random.Range (1.2f, 2f);
        }

        foreach (AudioSource s in gameObject.GetComponents<AudioSource>()) {
            s.dopplerLevel = 0;
            s.spatialBlend = 1;
        }

        launchTime = Time.time;
    }

    public void startCheckingAreaEnemies () {
        mgProj.fire(player, null, false);
        isCheckingArea = true;
    }

    public void explode () {
        // The isActive flag lets explode run only once, even if the timer, the area check and a
        // collision all trigger it.
        if (!isActive)
            return;
        isActive = false;

        Instantiate (explosionObj, transform.position, Quaternion.identity);

        Invoke ("die", dieDelay);
        foreach (GameObject hideObj in hideOnExplodeObjs) {
            hideObj.SetActive (false);
        }
    }

    void die () {
        Destroy (gameObject);
    }

    private void FixedUpdate()
    {
        if(!isActive){
            return;
        }

        if(!isCheckingArea){
            return;
        }

        // Age is measured from Start, not from when area checking began.
        timeAlive = Time.time - launchTime;
        if(timeAlive > 2)
        {
            if (mgProj.checkArea())
            {
                explode();
            }
        }
    }

    private void OnCollisionEnter(Collision col)
    {
        if (Game.s.isSoccerGame)
        {
            if (col.collider.name == "SoccerBall" || col.transform.root.name == "SoccerCow")
            {
                explode();
            }
        }
    }

}
}
