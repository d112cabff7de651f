/*
 * Drives a turret model next to the mgGun object. At start it finds Turret, Shaft and GunTip under
 * the parent, and each physics step eases the turret's yaw and the shaft's pitch toward the gun's
 * aim point. It also moves this object to the gun's fire point and eases both recoil offsets back
 * to rest; recoilTurret sets those offsets.
 */
using UnityEngine;

namespace Zalritor {
class GunTurret : MonoBehaviour {
    public GameObject fireBlastPrefab;
    public Transform aimDummyTF;

    GameObject turretObj, shaftObj, gunTipObj;
    float gunTipZ;
    Vector3 turretIdlePos;

    Transform tf;
    mgGun gun;
    float shaftClampXrot = 1;

    void Start () {
        tf = transform;
        gun = GetComponent<mgGun> ();
        // FixedUpdate relies on these objects, so the parent needs a Turret child holding Shaft
        // and GunTip.
        if (tf.parent.Find ("Turret")) {
            turretObj = tf.parent.Find ("Turret").gameObject;
            shaftObj = turretObj.transform.Find ("Shaft").gameObject;
            gunTipObj = shaftObj.transform.Find ("GunTip").gameObject;
            gunTipZ = gunTipObj.transform.localPosition.z;
            turretIdlePos = turretObj.transform.localPosition;
        }
    }

    void FixedUpdate () {
        //turret horizontal
        Quaternion prevRot = turretObj.transform.localRotation;
        turretObj.transform.LookAt (gun.aimPos);
        // LookAt snaps to the target, then Slerp from the previous rotation keeps only a speedRot
        // * deltaTime fraction of the turn each step.
        turretObj.transform.localRotation = Quaternion.Slerp (prevRot, turretObj.transform.localRotation, gun.speedRot * Time.deltaTime);
        turretObj.transform.localEulerAngles = new Vector3 (0, turretObj.transform.localEulerAngles.y, 0);

        //shaft vertical
        prevRot = shaftObj.transform.localRotation;
        shaftObj.transform.LookAt (gun.aimPos);
        shaftObj.transform.localRotation = Quaternion.Slerp (prevRot, shaftObj.transform.localRotation, gun.speedRot * Time.deltaTime);
        shaftObj.transform.localEulerAngles = new Vector3 (shaftObj.transform.localEulerAngles.x, 0, 0);
        // Euler x between the clamp and 180 is a downward pitch past the clamp angle and is held
        // there, while upward pitch wraps to above 180 and is left alone.
        if (shaftObj.transform.localEulerAngles.x > shaftClampXrot && shaftObj.transform.localEulerAngles.x < 180) {
            shaftObj.transform.localEulerAngles = new Vector3 (shaftClampXrot, shaftObj.transform.localEulerAngles.y, shaftObj.transform.localEulerAngles.z);
        }

        //move firePoint with turret barrel
        tf.position = gun.firePoint.transform.position;

        //lerp shaftGun recoil
        Vector3 recoilVec = gunTipObj.transform.localPosition;
        if (recoilVec.z < gunTipZ) {
            // Lerping by Time.deltaTime closes that fraction of the gap each step, so the barrel
            // tip eases back out after a kick.
            recoilVec.z = Mathf.Lerp (recoilVec.z, gunTipZ, Time.deltaTime);
            gunTipObj.transform.localPosition = recoilVec;
        }

        //lerp turret recoil
        turretObj.transform.localPosition = Vector3.Lerp (turretObj.transform.localPosition, turretIdlePos, Time.deltaTime * 2);
    }

    public void recoilTurret () {
        // The kick sets the tip to local z 0 and shoves the turret 1.2 units back along its own z,
        // and FixedUpdate then eases both back to rest.
        gunTipObj.transform.localPosition = new Vector3 (gunTipObj.transform.localPosition.x, gunTipObj.transform.localPosition.y, 0);
        turretObj.transform.Translate (0, 0, -1.2f);
    }

    
}
}
