/*
 * Scatters debris chunks from the object's position at start, each with a random offset and a
 * velocity mostly along the object's up axis.
 */
using UnityEngine;

namespace Zalritor {
public class DebriBurst : MonoBehaviour {
    public int minChunks = 4;
    public int maxChunks = 8;
    public float area = 1;
    public float chunkSize = 1f;
    public float velocity = 100;
    public float rndVelMag = 3;

    void Start()
    {
        Transform tf = transform;
        var debriMgr = Game.s.debriManager;
        for (int i = 0; i < maxChunks; i++)
        {

            float x = Random.Range(-area, area);
            float y = Random.Range(-area, area);
            float z = Random.Range(-area, area);
            Vector3 scatterOff = new Vector3(x, y, z);

            // Random.value + 0.1 gives a factor from 0.1 to 1.1 that scales both size and speed,
            // and the offset also pushes each chunk's velocity outward.
            debriMgr.createSkidChunk(tf.position + scatterOff, chunkSize * (Random.value + 0.1f), (tf.up * velocity + scatterOff * rndVelMag) * (Random.value + 0.1f));
        }
    }


}
}
