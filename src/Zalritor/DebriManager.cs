/*
 * Keeps a fixed pool of rigidbody skid chunks and reuses them in ring order as flying debris.
 * Start builds the pool, parks each chunk far below the world while asleep, and registers it with
 * an mgPlanet if one is found. FixedUpdate adds extra downward acceleration to chunks that are
 * awake, and createSkidChunk launches the next chunk in line.
 */
using UnityEngine;

namespace Zalritor {
  public class DebriManager : MonoBehaviour {

    public GameObject skidChunkPrefab;
    public bool skidChunksEnabled = true;
    public int totalSkidChunks = 64;
    public float drag;
    public float xtraGrav = 2; // extra gravity acting on skid chunks
    Vector3 gravityDir = Vector3.down;
    mgPlanet planet;
    float physicsGravMag;
    GameObject[] skidChunks;
    Rigidbody[] rbs;
    /// <summary>
    /// Index of the next chunk to reuse; it wraps to 0 after the last chunk, so once all chunks are
    /// in use the oldest one is taken.
    /// </summary>
    int cSkidChunk;
    Transform worldTF;

    void Start() {
      if (!skidChunksEnabled)
        return;
      physicsGravMag = Physics.gravity.magnitude;
      planet = FindObjectOfType<mgPlanet>();

      Transform chunksContainerTF = new GameObject("SkidChunks").transform;
      if (MapManager.s && MapManager.s.worldTF)
        chunksContainerTF.transform.parent = MapManager.s.worldTF;

      skidChunks = new GameObject[totalSkidChunks];
      rbs = new Rigidbody[totalSkidChunks];
      for (int c = 0; c < skidChunks.Length; c++) {
        skidChunks[c] = Instantiate(skidChunkPrefab) as GameObject;
        skidChunks[c].transform.parent = chunksContainerTF;
        // Each chunk parks at its own spot far below the world, e.g. chunk 2 at y = -10001, so
        // parked chunks do not overlap.
        skidChunks[c].transform.position = Vector3.down * (c + 9999);
        Rigidbody rb = skidChunks[c].GetComponent<Rigidbody>();
        rb.drag = drag;
        rbs[c] = rb;
        rb.Sleep();
  
        if(planet)
          planet.addRigidbody(rb);
      }
    }

    void FixedUpdate() {
      if (xtraGrav > 0 && skidChunksEnabled) { // no chunks to pull when debris is off
        // Scaled by the size of physics gravity, so an xtraGrav of 2 adds twice normal gravity on
        // top of it.
        Vector3 force = gravityDir * xtraGrav * physicsGravMag;
        for (int c = 0; c < rbs.Length; c++) {
          if(!rbs[c].IsSleeping())
            rbs[c].AddForce(force, ForceMode.Acceleration);
        }
      }
    }

    public void createSkidChunk(Vector3 pos, float sc, Vector3 vel) {
      if (!skidChunksEnabled)
        return;
      // Randomises the size to between half of sc and all of it, e.g. an sc of 2 gives 1 to 2.
      sc = (sc + Random.value * sc) / 2f;
      if (cSkidChunk >= skidChunks.Length) // reset
        cSkidChunk = 0;
      skidChunks[cSkidChunk].transform.position = pos;
      skidChunks[cSkidChunk].transform.localScale = new Vector3(sc, sc, sc);
      Rigidbody rb = skidChunks[cSkidChunk].GetComponent<Rigidbody>();
      // Speed and mass both follow the size, so smaller chunks fly slower and weigh less.
      rb.velocity = vel * sc;
      rb.mass = sc;
      // Chunks pass through colliders while the average frame rate is below 50.
      if (Game.s.fpsAvg < 50)
        rb.detectCollisions = false;
      else
        rb.detectCollisions = true;
      cSkidChunk++;
    }
  }
}
