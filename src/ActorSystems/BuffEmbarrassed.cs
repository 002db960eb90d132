/*
 * Gives the Embarrassed mood buff its add, show and tear-down behaviour. ShouldAdd keeps it off
 * Stone Hearted Sims and off Sims younger than child age. OnAddition plays the embarrassed
 * reaction and ends any Adrenaline Rush. Each instance can hold a reaction broadcaster, and
 * OnRemoval disposes the instance so that broadcaster is released with it.
 */
using System;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Autonomy;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffEmbarrassed : Buff
    {

        /// <summary>
        /// Witness radius in tiles, read through DistanceForEmbarrassedBuff.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats.  Description:  If a Sim pees itself outdoors, this is the area of effect in tiles in which other Sims would count as having 'witnessed' the peeing, thus causing the Embarrassed buff.")]
        private static float kDistanceForEmbarrassedBuff = 5.0f;

        [Tunable, TunableComment("Broadcaster for the 'point and laugh' reaction for nearby Sims when a Sim pees him/herself.")]
        private static ReactionBroadcasterParams kPointAndLaughParams = new ReactionBroadcasterParams();

        public static float DistanceForEmbarrassedBuff
        {
            get
            {
                return kDistanceForEmbarrassedBuff;
            }
        }

        public BuffEmbarrassed(BuffData info)
            : base(info)
        { }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceEmbarrassed(this, base.BuffGuid, base.EffectValue, base.TimeoutSimMinutes);
        }

        /// <summary>
        /// Base checks run first, so a Sim the base rules refuse never reaches the trait or age
        /// checks.
        /// </summary>
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if (!base.ShouldAdd(bm, axisEffected, moodValue))
                return false;

            if (bm.Actor.HasTrait(TraitNames.StoneHearted))
                return false;

            return bm.Actor.SimDescription.ChildOrAbove;
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            bm.Actor.PlayReaction(ReactionTypes.Embarrassed, ReactionSpeed.AfterInteraction);
            // Embarrassment and Adrenaline Rush don't stay together: adding this buff strips the
            // other.
            bm.RemoveElement(BuffNames.AdrenalineRush);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            bi.Dispose(bm);
        }

        public class BuffInstanceEmbarrassed : BuffInstance
        {
            public ReactionBroadcaster Irb;

            public BuffInstanceEmbarrassed()
            { }

            public BuffInstanceEmbarrassed(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            { }

            public override BuffInstance Clone()
            {
                return new BuffInstanceEmbarrassed(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            /// <summary>
            /// Disposes the broadcaster if one was attached, then nulls it so a repeated Dispose
            /// doesn't touch it again.
            /// </summary>
            public override void Dispose(BuffManager bm)
            {
                if (Irb != null)
                {
                    Irb.Dispose();
                    Irb = null;
                }
                base.Dispose(bm);
            }

        }
    }
}
