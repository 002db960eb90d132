/*
 * Event about a social interaction between two sims. It records the social's name, whether the
 * actor was the recipient, whether the social was accepted, whether the actor won a fight, and a
 * commodity from the target effect. One constructor reads all of these from a live
 * SocialInteractionA, and the other two take them directly. The Sim overload forwards the target's
 * description.
 */
namespace Sims3.Gameplay.EventSystem
{
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.CAS;
    using Sims3.Gameplay.Interactions;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.Socializing;
    using Sims3.UI.CAS;

    public class SocialEvent : SimDescriptionTargetEvent
    {
        private bool mWasRecipient;
        private bool mWasAccepted;
        private string mSocialName;
        private bool mActorWonFight;
        private CommodityTypes mSTEffectCommodity;

        protected SocialEvent()
        {
        }

        public SocialEvent(EventTypeId id, Sim actor, Sim target, SocialInteractionA social)
            : base(id, actor, target.SimDescription)
        {
            // The interaction's definition is cast to SocialInteractionA.Definition, and its
            // ActionKey becomes the social name.
            mSocialName = (social.InteractionDefinition as SocialInteractionA.Definition).ActionKey;
            // True when the sim this event is built for is the interaction's target, so the same
            // social can produce one event from each side.
            mWasRecipient = actor == social.Target;
            mWasAccepted = social.WasSocialAccepted();
            mActorWonFight = social.ActorWinsFight;
            // With no target effect, the commodity falls back to CommodityTypes.Undefined, so
            // listeners test for that value instead of null.
            if (social.TargetEffect != null)
            {
                mSTEffectCommodity = social.TargetEffect.RHS.STEffectCommodity;
            }
            else
            {
                mSTEffectCommodity = CommodityTypes.Undefined;
            }
        }

        /// <summary>
        /// Takes every social detail directly, for callers that have no live interaction object.
        /// The target can be a mini description without a created sim.
        /// </summary>
        public SocialEvent(EventTypeId id, Sim actor, IMiniSimDescription target, string socialName, bool wasRecipient, bool wasAccepted, bool actorWonFight, CommodityTypes STEffectCommodity)
            : base(id, actor, target)
        {
            this.mSocialName = socialName;
            this.mWasRecipient = wasRecipient;
            this.mWasAccepted = wasAccepted;
            this.mActorWonFight = actorWonFight;
            this.mSTEffectCommodity = STEffectCommodity;
        }

        public SocialEvent(EventTypeId id, Sim actor, Sim target, string socialName, bool wasRecipient, bool wasAccepted, bool actorWonFight, CommodityTypes STEffectCommodity)
            : this(id, actor, target.SimDescription, socialName, wasRecipient, wasAccepted, actorWonFight, STEffectCommodity)
        {
        }

        public bool WasRecipient
        {
            get
            {
                return this.mWasRecipient;
            }
        }

        public bool WasAccepted
        {
            get
            {
                return this.mWasAccepted;
            }
        }

        public string SocialName
        {
            get
            {
                return this.mSocialName;
            }
        }

        public bool ActorWonFight
        {
            get
            {
                return this.mActorWonFight;
            }
        }

        public CommodityTypes STEffectCommodity
        {
            get
            {
                return this.mSTEffectCommodity;
            }
        }

    }
}
