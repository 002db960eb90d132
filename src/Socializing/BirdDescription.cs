/*
 * Describes a large bird as a GameObjectDescription, taking its gender from the bird itself rather
 * than from the object-id parity used by the base class.
 */
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;

namespace Sims3.Gameplay.Socializing
{
    public class BirdDescription : GameObjectDescription
    {
        private BirdDescription ()
        { }

        public BirdDescription(ILargeBird bird)
            : base(bird)
        { }

        public override CASAgeGenderFlags Gender
        {
            get
            {
                // The cast relies on mGameObject being an ILargeBird, which the public constructor
                // requires.
                ILargeBird bird = mGameObject as ILargeBird;
                return bird.Gender;
            }
        }
    }
}
