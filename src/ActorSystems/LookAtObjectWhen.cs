/*
 * Records a seen game object by its ObjectGuid, with a float sighting time that stays writable
 * after construction.
 */
using Sims3.Gameplay.Abstracts;

using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.ActorSystems
{
    public class LookAtObjectWhen
    {
        public readonly ObjectGuid GameObject;
        public float WhenSeen;

        public LookAtObjectWhen(GameObject gameObject, float when)
        {
            // Only the id is kept, not the object reference; a null gameObject throws here.
            GameObject = gameObject.ObjectId;
            WhenSeen = when;
        }
    }
}
