using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.ObjectComponents
{
    /// <summary>
    /// A hunting jig used by cat hunting and pounce-on interactions.  This allows the mouse and the sim
    /// involved in the hunt to be overlapping.
    /// </summary>
    public class CatHuntingJig : Jig
    {
        // The mouse used in the hunt
        public ICatPrey mPrey;

        /// <summary>
        /// The sim doing the hunt; together with mPrey these are the only objects this jig may
        /// overlap.
        /// </summary>
        public Sim mSim;

        public override bool HandToolAllowIntersection(IGameObject objectToIntersect, Matrix44 testMatrix, bool bThisObjectShifted)
        {
            // Reference comparison only, so any other object, including a null argument when both
            // fields are set, is refused.
            if (objectToIntersect == mPrey || objectToIntersect == mSim)
            {
                return true;
            }
            return false;
        }
    }
}
