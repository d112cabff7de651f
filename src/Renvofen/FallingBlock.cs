/*
 * Moves one block as a physics body and turns it back into a grid block once it settles. init
 * stores the material, type and rotation index that lockIntoPlace later gives the new Block. If
 * the body has fallen for at least 1 s and touches a collider tagged "Renvofen", it snaps to its
 * integer cell, fills the empty cells of its column below and locks at once. Otherwise, once the
 * body is kinematic or asleep, FixedUpdate lowers goalPos until something solid lies below, eases
 * the body there and locks it within 0.1 units. lockIntoPlace adds the block through UniCraft,
 * queues a chunk redraw and destroys the object.
 */
using UnityEngine;

namespace Renvofen
{
    public class FallingBlock : MonoBehaviour
    {
        byte material;
        BlockType type;
        byte rot;

        Vector3 origPos;
        Vector3 goalPos;
        Rigidbody rb;
        Transform tf;
        Quaternion goalRot;

        float timeFalling;

        bool lockToRenvofen = false;

        void Awake(){
            rb = GetComponent<Rigidbody>();
            tf = transform;
            gameObject.layer = 0; //default
            origPos = transform.position;
            // Shrinks the body to 97% on each axis, so a 1-unit cube becomes 0.97 units wide.
            transform.localScale = new Vector3(transform.localScale.x * .97f, transform.localScale.y * .97f, transform.localScale.z * .97f);
        }

        public void init(byte material, BlockType type, byte rot) {
            this.material = material;
            this.type = type;
            this.rot = rot;
        }

        void OnCollisionStay(Collision col) {
            if (rb.isKinematic) return;
            // Contacts during the first second of falling are ignored.
            if (timeFalling < 1f) return;

            if (col.collider.tag == "Renvofen") {
                rb.isKinematic = true;
                lockToRenvofen = true;
                goalPos = new int3(transform.position).v();
                goalRot = Block.RotationTypes[rot];
                UniCraft.s.alterHeightToTouch(goalPos);
                int y = 0;

                //iterate up until we touch terrain
                Vector3 pos = goalPos;
                // Fills y = 1 up to goalPos.y - 1. For goalPos.y 5 that is the cells at 1, 2, 3
                // and 4; for goalPos.y of 1 or less the loop adds nothing. Cells that already hold
                // a solid block are left alone.
                while (y++ < goalPos.y-1) {
                    var newBlock = new Block();
                    newBlock.isPlayerCreated = true;
                    pos = new Vector3(goalPos.x, y, goalPos.z);
                    if (UniCraft.s.getSolidBlock(pos) == null) {
                        UniCraft.s.addBlock(pos, Quaternion.identity, ref newBlock, redraw: false);
                    }
                }

                tf.position = goalPos;
                tf.rotation = goalRot;
                lockIntoPlace();
            }
            // else if resting on a shape, wait for stillness
            else if (timeFalling > 0.3f) {
                if (rb.velocity.sqrMagnitude < 0.1f && col.collider.gameObject.layer == LayerMask.NameToLayer("UniShape")) {
                    rb.isKinematic = true;
                }
            }
        }

        private void FixedUpdate() {
            // Unity returns the fixed step from Time.deltaTime inside FixedUpdate, so this adds up
            // the physics time spent falling.
            timeFalling+=Time.deltaTime;
            print(timeFalling);
            if (rb.isKinematic || rb.IsSleeping()) {
                // A zero vector means no collision has set a goal yet, so the body's rounded
                // position is used. A goal exactly at the origin would also be recomputed.
                if (goalPos.magnitude == 0) {
                    goalPos = transform.position.RoundToInts();
                    goalRot = Block.RotationTypes[rot];
                }
                Block bl = UniCraft.s.getSolidBlockBelow(goalPos);
                Chunk ch = ChunkManager.s.getChunkContaining(goalPos);

                // falling between chunks will yield no chunk and no ground: lockIntoPlace waits for one
                if (bl == null && ch != null && goalPos.y > ch.pos.y) {
                    goalPos += Vector3.down;
                    return;
                }

                // The body covers 10% of the remaining gap each step. From 1 unit away it takes 22
                // steps (0.9^22 ≈ 0.098) to get under the 0.1 lock distance.
                tf.position = Vector3.Lerp(tf.position, goalPos, .1f);
                tf.rotation = Quaternion.Lerp(tf.rotation, goalRot, .1f);

                if (Vector3.Distance(tf.position, goalPos) < 0.1f) {
                    lockIntoPlace();
                }
            }
        }

        void lockIntoPlace() {
            Chunk ch = ChunkManager.s.getChunkContaining(goalPos);
            // Returning without destroying the object means the next FixedUpdate tries again until
            // a chunk is loaded.
            if (ch == null) {
                print("WARNING: chunk not available:" + tf.position);
                return;
            }
            var newBlock = new Block(material, type);
            newBlock.isPlayerCreated = true;
            
            UniCraft.s.addBlock(goalPos, goalRot, ref newBlock, redraw: false);
            if (UniCraft.s.buildMeshes) ch.queueRedraw();
            Destroy(gameObject);
        }
    }

}
