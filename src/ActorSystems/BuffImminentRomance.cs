/*
 * Turns the target Sim's next social with a romance-eligible human into an instant romance. While
 * the buff is on, a listener sees every social interaction event. The first event that pairs the
 * target Sim with such a Sim, with either one acting, raises their relationship, makes it romantic
 * and queues a kiss. A flag on the instance allows only one trigger, and the listener stays
 * registered until the buff is removed and disposed.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffImminentRomance : Buff
    {
        /// <summary>
        /// Amount of Amorous short-term context added when the romance is forced.
        /// </summary>
        [Tunable]
        private static float kRomanticSTCIncrease = 100f;
        [Tunable]
        [TunableComment(
            "LTR will get increased by this amount.  If the result is still less than the requirement for First Kiss, it will be increased to that minimum.")]
        private static float kLTRIncrease = 50f;

        public class BuffInstanceImminentRomance : BuffInstance
        {
            private SimDescription mTargetSim;
            public EventListener mListener;
            /// <summary>
            /// Set after the first forced romance; later events are ignored even though the
            /// listener stays registered.
            /// </summary>
            private bool mHasTriggered;

            public BuffInstanceImminentRomance()
            {
            }
            public BuffInstanceImminentRomance(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }
            public override BuffInstance Clone()
            {
                return new BuffInstanceImminentRomance(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            public override void SetTargetSim(SimDescription targetSim)
            {
                mTargetSim = targetSim;
            }

            public override SimDescription TargetSim
            {
                get { return mTargetSim; }
            }

            /// <summary>
            /// Covers both roles: the target Sim acting on another Sim, or another Sim acting on
            /// the target Sim. In both cases the target Sim is passed first and starts the kiss.
            /// Non-Sim targets, and partners who are not human or not romance-eligible, leave the
            /// flag unset, so a later event can still trigger. Always returns Keep.
            /// </summary>
            public ListenerAction OnSocialization(Event e)
            {
                if (!mHasTriggered)
                {
                    Sim other = e.TargetObject as Sim;
                    if (e.Actor.SimDescription.SimDescriptionId == TargetSim.SimDescriptionId)
                    {
                        if (other != null && other.IsHuman &&
                            TargetSim.CanHaveRomanceWith(other.SimDescription))
                        {
                            CreateInstantRomance(TargetSim.CreatedSim, other);
                        }
                    }
                    else if (other != null && other.SimDescription.SimDescriptionId == TargetSim.SimDescriptionId &&
                             e.Actor.SimDescription.IsHuman && TargetSim.CanHaveRomanceWith(e.Actor.SimDescription))
                    {
                        CreateInstantRomance(other, e.Actor.SimDescription.CreatedSim);
                    }
                }
                return ListenerAction.Keep;
            }

            /// <summary>
            /// Clears Betrayed from both Sims before changing the relationship. Liking rises by
            /// kLTRIncrease and, if still short of the First Kiss minimum, is set one above it:
            /// liking 10 becomes 60, and with a minimum of 70 it is then set to 71. Romantic
            /// interest is forced when the pair is not already romantic.
            /// </summary>
            private void CreateInstantRomance(Sim actor, Sim target)
            {
                target.BuffManager.RemoveElement(BuffNames.Betrayed);
                actor.BuffManager.RemoveElement(BuffNames.Betrayed);
                Relationship r = actor.GetRelationship(target, true);
                r.UpdateSTCAndLTR(actor, target, CommodityTypes.Amorous, kRomanticSTCIncrease);

                r.LTR.UpdateLiking(kLTRIncrease);
                ActionData kissData = ActionData.Get("First Kiss");
                if (kissData != null && r.LTR.Liking < kissData.LTRMin)
                {
                    r.LTR.SetLiking(kissData.LTRMin + 1);
                }
                if (!r.AreRomantic())
                {
                    r.LTR.ForceRomanticInterest();
                }

                InteractionInstance ii;
                // A pair that has kissed before gets a plain Kiss with a sting sound; otherwise
                // First Kiss is queued without a sting. Either way the other Sim is the target and
                // the interaction runs at required NPC priority.
                if (r.LTR.HasInteractionBit(LongTermRelationship.InteractionBits.Kissed))
                {
                    Audio.StartSound("sting_ep7_romance_start");
                    ii = new SocialInteractionA.Definition("Kiss", null, null, false).CreateInstance(target, actor,
                                                                                                new InteractionPriority
                                                                                                    (InteractionPriorityLevel
                                                                                                         .
                                                                                                         RequiredNPCBehavior
                                                                                                         )
                                                                                                , false, false);
                }
                else
                {
                    ii = new SocialInteractionA.Definition("First Kiss", null, null, false).CreateInstance(target, actor,
                                                                                                           new
                                                                                                               InteractionPriority
                                                                                                               (
                                                                                                               InteractionPriorityLevel
                                                                                                                   .
                                                                                                                   RequiredNPCBehavior
                                                                                                               )
                                                                                                           , false,
                                                                                                           false);
                }
                actor.InteractionQueue.AddNext(ii);
                // Set only after the kiss is queued, so a qualifying event marks the buff as used.
                mHasTriggered = true;
            }

            /// <summary>
            /// Removes the listener and nulls it, so a second Dispose skips straight to the base
            /// cleanup.
            /// </summary>
            public override void Dispose(BuffManager bm)
            {
                if (mListener != null)
                {
                    EventTracker.RemoveListener(mListener);
                    mListener = null;
                }
                base.Dispose(bm);
            }
        }

        public BuffImminentRomance(BuffData info)
            : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            // construct the buff instance with all relevant fields copied from this buff
            return new BuffInstanceImminentRomance(this, base.BuffGuid, base.EffectValue, base.TimeoutSimMinutes);
        }

        /// <summary>
        /// Registers for every social interaction event; OnSocialization filters them.
        /// </summary>
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            BuffInstanceImminentRomance thisInstance = bi as BuffInstanceImminentRomance;
            thisInstance.mListener = EventTracker.AddListener(
                EventTypeId.kSocialInteraction, new ProcessEventDelegate(thisInstance.OnSocialization));
        }

        /// <summary>
        /// Removal only releases the listener, through Dispose.
        /// </summary>
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            BuffInstanceImminentRomance thisInstance = bi as BuffInstanceImminentRomance;
            thisInstance.Dispose(bm);
        }
    }
}
