/*
 * Each frame, a left click fires a projectile from the launch point along this object's forward
 * direction. The object also turns rotateObj toward a point 1000 units along the mouse ray, using
 * the configured local axis as up.
 */
using UnityEngine;

namespace Zalritor {
public class Gun : MonoBehaviour 
{
    [SerializeField] GameObject rotateObj;
    [SerializeField] Axis rotateObjAxis;
    [SerializeField] GameObject projectileObj;
    [SerializeField] Transform launchPosTF;
    [SerializeField] float speedRot = 1;

    Transform tf;

    void Start () 
    {
        tf = transform;
    }
	
	void Update () 
    {
		if(Input.GetMouseButtonDown(0))
        {
            GameObject newProj = GameObject.Instantiate(projectileObj, launchPosTF.position, Quaternion.identity);
            newProj.transform.LookAt(newProj.transform.position + transform.forward);

        }

		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		// The target is 1000 units along the mouse ray from the camera, and getLocalRotAxis
		// supplies the up vector for LookRotation.
		Quaternion rot1 = Quaternion.LookRotation( Camera.main.transform.position + ray.direction * 1000 - tf.position, getLocalRotAxis(tf, rotateObjAxis));
        rotateObj.transform.rotation = Quaternion.Slerp(tf.rotation, rot1, speedRot * Time.deltaTime);
        
        rotateObj.transform.localEulerAngles = new Vector3(tf.localEulerAngles.x, tf.localEulerAngles.y, 0);
    }

    /// <summary>
    /// Returns the transform's own forward, right or up for those Axis values, and world up for any
    /// other value.
    /// </summary>
    public static Vector3 getLocalRotAxis(Transform localTF, Axis axis)
    {
        Vector3 upDir = Vector3.up;
        switch (axis)
        {
            case Axis.Forward:
                upDir = localTF.forward;
                break;
            case Axis.Right:
                upDir = localTF.right;
                break;
            case Axis.Up:
                upDir = localTF.up;
                break;            
        }
        return upDir;
    }
}
}
