/*
 * Asks the game, once at start, to play a random sound of the chosen type through this object's
 * AudioSource.
 */
using UnityEngine;

namespace Zalritor
{
    public class RandomSound : MonoBehaviour 
    {
        public SoundType type;
        void Start()
        {
            Game.s.playRandomSoundtype(type,GetComponent<AudioSource>());
        }
    }
}
