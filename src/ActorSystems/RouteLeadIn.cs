/*
 * Holds a facial overlay reaction with its age and species restrictions and a probability that
 * serves as its IWeightable weight; the constructor sets the values once and the properties only
 * read them afterwards.
 */
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Routing;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.ActorSystems
{
    public class RouteLeadIn : IWeightable
    {
        private ReactionTypes mOverlayName;
        private int mOverlayProbability;
        private CASAGSAvailabilityFlags mAgeSpeciesRestrictions;

        /// <summary>
        /// An instance made this way has Weight 0 and a default overlay and restrictions.
        /// </summary>
        public RouteLeadIn( )
        {           
        }

        public RouteLeadIn( 
            ReactionTypes overlayName, 
            int overlayProbability, 
            CASAGSAvailabilityFlags ageSpeciesRestrictions)
        {
            mOverlayName = overlayName;
            mOverlayProbability = overlayProbability;
            mAgeSpeciesRestrictions = ageSpeciesRestrictions;
        }
        
        #region IWeightable Members

        public float Weight
        {
            get { return mOverlayProbability; }
        }

        public ReactionTypes Overlay
        {
            get { return mOverlayName; }
        }

        public CASAGSAvailabilityFlags AgeSpeciesRestrictions
        {
            get { return mAgeSpeciesRestrictions; }
        }

        #endregion
    }
}
