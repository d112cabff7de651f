/*
 * Makes a physics enemy that turns itself into a Player on the client's enemy team, takes the
 * client as its target, and is pushed along world +Z while more than 4 units from that target.
 * Each minion takes the next number from the shared counter cID as its id and name.
 */
using UnityEngine;
using Level;

namespace Zalritor {
  public class Minion : MonoBehaviour {

    /// <summary>
    /// Shared by all minions and incremented before use, so the first minion gets id 2.
    /// </summary>
    public static int cID = 1;
    public float speed = 10;
    public string nickname = "Minion";
    public AudioClip[] ouchClips;
    /// <summary>
    /// Static, so the 0.2 s limit on ouch sounds holds for all minions together.
    /// </summary>
    static float lastOuchClipTime = 0;


    [HideInInspector]
    public Transform tf;
    [HideInInspector]
    public Rigidbody rb;

    int id;
    PlayerEntity curEntity;
    Player player;
    int cFrame;
    float timeOfLastBounce;
    [SerializeField]
    bool onGround;
    bool headingTowardGoal;
    bool withinGoal;
    AudioSource audioSrc;

    public void Awake() {
      tf = transform;
      rb = GetComponent<Rigidbody>();
      curEntity = GetComponent<PlayerEntity>();
      audioSrc = GetComponent<AudioSource>();
      curEntity.init();
      curEntity.assignTarget(Game.s.client.gameObject);

      player = gameObject.AddComponent<Player>();
      cID++;
      id = cID;
      player.init(false, cID, cID, 1, true);
      player.nickname = nickname + " " + cID;
      curEntity.insertPlayer(player);
      
      // Speed drops by id modulo 10: id 2 gives 8, id 10 gives 10 and id 13 gives 7.
      speed -= id % 10; // 1 to 10 whatever the count: the tenth and later minions no longer stand or go back

      gameObject.tag = "Minion";
    }
    void Start() {      
      player.assignTeam(Game.s.client.enemyTeamName, false);
    }
    void OnDestroy() {
      StopAllCoroutines();
    }

    void sayOuch() {
      if (Time.time - lastOuchClipTime < 0.2f)
        return;
      audioSrc.PlayOneShot(ouchClips[Random.Range(0, ouchClips.Length)]);
      audioSrc.pitch = Random.Range(0.8f, 1.6f);
      lastOuchClipTime = Time.time;
    }
    void FixedUpdate() {
      if (!curEntity.targetTF)
        return;

      cFrame++;
      // Only odd frames apply the push, which halves its rate.
      if (cFrame % 2 == 0)
        return;

      float sqrDist = Vector3.SqrMagnitude(tf.position - curEntity.targetTF.position);
      if (sqrDist > 16f) {
        // The push is along world Z and scales with mass and distance: a squared distance of 1000
        // gives factor 1, 2000 gives 2, and anything past 3000 is held at 3.
        rb.AddForce(0, 0, rb.mass * speed * Mathf.Clamp(sqrDist * 0.001f, 1f, 3f));
      }
    }
  }
}
