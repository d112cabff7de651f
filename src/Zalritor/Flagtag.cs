/*
 * Draws the same distant 22-pixel icon as Basetag, but anchors it above the flag by an amount that
 * grows with camera distance.
 */
using UnityEngine;

namespace Zalritor{
class Flagtag : MonoBehaviour {

    Transform tf;
    Vector2 screenPos;
    float yOffset=.04f;

    public Texture icon;


    void Awake() {
        tf = transform;
    }


    void OnGUI() {

        if(!Game.s.gameActive) {
            return;
        }

        float cdist = Vector3.Distance(tf.position, Camera.main.transform.position);

        if(cdist < 300)
        {
            return;
        }

        if(Camera.main.transform.InverseTransformPoint(tf.position).z > 0) {
            // The lift scales with distance: at 500 units it is 0.04 × 500 = 20 units up, keeping
            // a roughly steady on-screen gap.
            screenPos = Camera.main.WorldToScreenPoint(tf.position + Vector3.up * yOffset * cdist);

            GUI.DrawTexture(new Rect(screenPos.x, Screen.height - screenPos.y, 22, 22), icon);
        }
    }

}
}
