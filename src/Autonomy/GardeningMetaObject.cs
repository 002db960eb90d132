/*
 * Makes gardening a meta-autonomy target. The object advertises the GoToGarden interaction through
 * MetaAds and scores how much a sim should want to come garden. HowMuchItWantsSimToCome looks up
 * tuning for its venue type and passes four values to Autonomy.ScoreMetaObject: a once-a-day
 * random value, the number of sims gardening now, the desired sim count and the sim's intensity.
 * Most other interface members return fixed values.
 */
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay;
using Sims3.SimIFace;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Objects;
using System.Collections;

namespace Sims3.Gameplay.Autonomy
{
    public class GardeningMetaObject : GameObject, IMetaObject
    {
        /// <summary>
        /// Set by SetRandomChanceThatChangesOnceADay and otherwise 0, so any score computed before
        /// the first call uses 0 as its random term.
        /// </summary>
        float mRandomChanceThatChangesOnceADay;
        public bool IsActorHereOrComingHere(Sim sim)
        {
            return false;
        }

        protected override bool UsableByCommonInteractions
        {
            get { return false; }
        }

        #region Fields



        /// <summary>
        /// Not persisted. The constructor rebuilds the list with the GoToGarden pair, and
        /// AddMetaInteraction can append more.
        /// </summary>
        [Persistable(false)]
        ArrayList mMetaAds = new ArrayList();

        #endregion

        #region Constructors

        public GardeningMetaObject()
            : base()
        {
            mMetaAds.Add( new InteractionObjectPair( GoToGarden.Singleton, this ));
        }

        #endregion

        #region Methods

        public string MetaObjectString()
        {
            return "Gardening";
        }

        public virtual Sims3.Gameplay.Socializing.ActiveTopic GetActiveTopic()
        {
            return null;
        }

        #endregion

        #region Properties

        public ArrayList MetaAds
        {
            get { return mMetaAds; }
        }

        public bool SatisfiesCommodity(CommodityKind c)
        {
            return false;
        }
        /// <summary>
        /// Pairs the interaction with this object before adding it, so subclasses can extend the
        /// ads offered to sims.
        /// </summary>
        protected void AddMetaInteraction( InteractionDefinition interaction )
        {
            InteractionObjectPair ad = new InteractionObjectPair(interaction, this);
            mMetaAds.Add(ad);
        }

        public void SetRandomChanceThatChangesOnceADay() 
        { 
            mRandomChanceThatChangesOnceADay = RandomUtil.GetFloat(1); 
        }

        public float HowMuchItWantsSimToCome(Sim sim, float hours24)
        {
            // Selectable sims always score 0, so only non-selectable sims are drawn here. A
            // missing tuning entry also gives 0.
            if (sim.IsSelectable)
            {
                return 0;
            }

            float simsCurrentlyGardening = Sim.NumSimsDoingGardening;

            MetaAutonomyTuning tuning = MetaAutonomyManager.GetTuning( GetMetaAutonomyVenueType() );
            if (tuning != null)
            {
                float mDesiredNumSims = Autonomy.GetDesiredNumSimsForMetaObject( this, tuning, hours24);
                float intensity = tuning.GetIntensity(this, sim);
                return Autonomy.ScoreMetaObject( mRandomChanceThatChangesOnceADay, simsCurrentlyGardening, mDesiredNumSims, intensity );
            }
            return 0;
        }

        public void UpdateVenueCount()
        {
        }

        public int NumRecentVenueCounts
        {
            get { return 0; }
        }

        public Autonomy.VenueCount GetVenueCount( int i )
        {
            return null;
        }

        /// <summary>
        /// Virtual so a subclass can choose another venue type, which changes the tuning used in
        /// scoring.
        /// </summary>
        public virtual MetaAutonomyVenueType GetMetaAutonomyVenueType()
        {
            return MetaAutonomyVenueType.Garden;
            
        }

        public HotSpotStatus GetHotSpotStatus()
        {
            return HotSpotStatus.None;
        }

        #endregion


        #region UI

        //
        // Summary:
        //    The thumbnail associated with the object.
        //
        // Returns:
        //    The thumbnail key.
        public override ThumbnailKey GetThumbnailKey()
        {
            // No thumbnail is offered for this object.
            return ThumbnailKey.kInvalidThumbnailKey;
        }
        #endregion

    }
}
