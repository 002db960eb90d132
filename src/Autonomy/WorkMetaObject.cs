using System.Collections;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Metadata;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.Autonomy
{
    /// <summary>
    /// A meta object for Sims at work.  It never draws Sims to it and
    /// offers no topics, ads or venue counts of its own.
    /// </summary>
    public class WorkMetaObject : GameObject, IMetaObject
    {
        /// <summary>
        /// This meta object is not available for actor to come here,
        /// they must already want to be here otherwise this meta won't 
        /// take them to another meta.
        /// </summary>
        /// <param name="sim"></param>
        /// <returns>false always</returns>
        public bool IsActorHereOrComingHere(Sim sim)
        {
            // Always false, so autonomy never treats a sim as bound for this meta.
            return false;
        }


        /// <summary>
        /// Used as a flag so a meta is only choosen if the 
        /// AutonomyTransition shouldCheckForMetaPersonalities
        /// The base implimentation returns false as we want
        /// to to force the most general meta of this type first,
        /// then decide to check if this object is needed based on personality
        /// </summary>
        protected override bool UsableByCommonInteractions
        {
            get
            {
                // Kept false so the most general meta is picked first and this one only comes into
                // play through personality checks.
                return false;
            }
        }

        /// <summary>
        /// This string is used by the metaPersonalities.xml to ask this meta
        /// if it wants a sim to go here next.
        /// </summary>
        /// <returns>Default implimentation of returns AtWork</returns>
        public string MetaObjectString()
        {
            // This string must match the name used for this meta in the personality data.
            return "AtWork";
        }

        /// <summary>
        /// This function will return the ActiveTopic of a hotspot function
        /// </summary>
        public virtual ActiveTopic GetActiveTopic()
        {
            return null;
        }

        /// <summary>
        /// Weighted chance that the sim should come here.  This meta object
        /// never wants a sim to come.
        /// </summary>
        /// <param name="sim"></param>
        /// <param name="hours24"></param>
        /// <returns>0, no desire at all.</returns>
        public float HowMuchItWantsSimToCome(Sim sim, float hours24)
        {
            // Zero weight keeps this meta from ever drawing a sim to come.
            return 0;
        }

        public void SetRandomChanceThatChangesOnceADay()
        {
        }

        /// <summary>
        /// Ads are not saved; the list starts empty again after a load.
        /// </summary>
        [Persistable(false)]
        private ArrayList mMetaAds = new ArrayList();
        /// <summary>
        /// Looks for ads that are about MetaInteractions.  These are
        /// actually put into or taken off of the meta list.
        /// </summary>
        public ArrayList MetaAds
        {
            get { return mMetaAds; }
        }

        public bool SatisfiesCommodity(CommodityKind c)
        {
            return false;
        }

        /// <summary>
        /// Updates the amount of sims that have been through this venue for autonomy purposes.
        /// </summary>
        public void UpdateVenueCount()
        {
        }

        public int NumRecentVenueCounts
        {
            // Always zero, so GetVenueCount below is never meant to be asked for an entry.
            get { return 0; }
        }

        public Autonomy.VenueCount GetVenueCount(int i)
        {
            return null;
        }

        public virtual MetaAutonomyVenueType GetMetaAutonomyVenueType()
        {
            return MetaAutonomyVenueType.None;
        }

        public HotSpotStatus GetHotSpotStatus()
        {
            return HotSpotStatus.None;
        }
    }
}
