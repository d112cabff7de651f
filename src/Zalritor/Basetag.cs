/*
 * Draws a 22-pixel icon over this object with immediate-mode GUI while the game is active, the
 * main camera is at least 300 units away and the object is in front of it.
 */
using UnityEngine;

namespace Zalritor{
class Basetag : MonoBehaviour {
    Game g;
    Transform tf;
    Vector2 screenPos;

    public Texture icon;

    void Awake() {
        g = Game.s;

        tf = transform;
        tf.localPosition = Vector3.zero;
        tf.Translate(0, 10, 0);
    }


    void OnGUI() {

        if(!g.gameActive) {
            return;
        }

        if(Vector3.Distance(tf.position, Camera.main.transform.position) < 300)
        {
            return;
        }

        if(Camera.main.transform.InverseTransformPoint(tf.position).z > 0) {
            screenPos = Camera.main.WorldToScreenPoint(tf.position);

            // GUI rects measure y from the top of the screen, while screen points measure it from
            // the bottom, so y is flipped.
            GUI.DrawTexture(new Rect(screenPos.x, Screen.height - screenPos.y, 22, 22), icon);
        }
    }

}
}
