/*
 * Keeps the collectable type a dig spot yields, set from outside, and lists the active sim's
 * interactions on a given spot for the map tag.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects
{
    public class DogDigSpot : GameObject
    {
        private CollectedRgmType mCollectableType;

        public CollectedRgmType CollectableType
        {
            get { return mCollectableType; }
        }

        public void SetCollectableType(CollectedRgmType collectableType)
        {
            mCollectableType = collectableType;
        }

        public static List<InteractionObjectPair> GetInteractionsForMapTag(DogDigSpot spot)
        {
            // A missing spot or no active sim gives a new empty list, never null.
            if (spot == null || Sim.ActiveActor == null)
            {
                return new List<InteractionObjectPair>();
            }
            return spot.GetAllInteractionsForActor(Sim.ActiveActor);
        }
    }
}
