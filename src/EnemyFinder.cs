/*
 * Finds which Enemy-tagged object is nearest the main camera and keeps it in a static field shared
 * by every instance. The enemy list is taken only once at Start, so enemies spawned later are
 * never checked.
 */
using UnityEngine;

public class EnemyFinder : MonoBehaviour {

    public static GameObject closestEnemy;
    private GameObject[] enemies;
	public float findDelay = 0.25f;

    // Use this for initialization
    void Start () 
    {
        enemies = GameObject.FindGameObjectsWithTag("Enemy");
		// The first check runs at once and then repeats every findDelay seconds. The method is
		// found by its name string.
		InvokeRepeating("findClosestEnemy", 0, findDelay);

    }
	
    public void findClosestEnemy()
    {
        float closestDist = float.MaxValue;
        Vector3 pos       = Camera.main.transform.position;
        // Starting from the current value keeps it unchanged when no enemy is left.
        GameObject newClosestEnemy = closestEnemy;

        foreach (GameObject enem in enemies)
        {
            if (!enem) continue; // destroyed since Start
            // Squared distances rank the same as real ones, with no square root.
            float difDist = Vector3.SqrMagnitude(enem.transform.position - pos);
            if (difDist < closestDist)
            {
                newClosestEnemy = enem;
                closestDist = difDist;
            }
        }
		
		if (newClosestEnemy != closestEnemy)
		{
			closestEnemy = newClosestEnemy;
			print ("NEW Closest Enemy = " + closestEnemy);
		}
    }
}
