/*
 * Turns the target Sim's next qualifying social into an instant feud. While the buff is on, a
 * listener sees every social interaction event. When the target Sim and a human it could have
 * romance with socialize, with either one acting, the two get a steamed relationship and a
 * scripted fight. The buff is then removed from the target Sim, and removal disposes the listener.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.UI.Controller;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffImminentNemesis : Buff
    {
        /// <summary>
        /// Amount of Steamed short-term context added when the feud is forced.
        /// </summary>
        [Tunable]
        private static float kSteamedSTCIncrease = 100f;

        public class BuffInstanceImminentNemesis : BuffInstance
        {
            private SimDescription mTargetSim;

            public EventListener mListener;

            public BuffInstanceImminentNemesis()
            {
            }
            public BuffInstanceImminentNemesis(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }
            public override BuffInstance Clone()
            {
                return new BuffInstanceImminentNemesis(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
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
            /// the target Sim. In both cases the target Sim is passed first, so it is the one that
            /// starts the fight. Events whose target is not a Sim, or whose partner is not human or
            /// not romance-eligible with the target Sim, change nothing. Always returns Keep; the
            /// listener is released only through Dispose.
            /// </summary>
            public ListenerAction OnSocialization(Event e)
            {
                Sim other = e.TargetObject as Sim;
                if (e.Actor.SimDescription.SimDescriptionId == TargetSim.SimDescriptionId)
                {
                    if (other != null && other.IsHuman &&
                        TargetSim.CanHaveRomanceWith(other.SimDescription))
                    {
                        CreateInstantNemesis(TargetSim.CreatedSim, other);
                        // Removes this buff type from the target Sim right after the feud is
                        // queued.
                        TargetSim.CreatedSim.BuffManager.RemoveElement(BuffGuid);
                    }
                }
                else if (other != null && other.SimDescription.SimDescriptionId == TargetSim.SimDescriptionId &&
                         e.Actor.SimDescription.IsHuman && TargetSim.CanHaveRomanceWith(e.Actor.SimDescription))
                {
                    CreateInstantNemesis(other, e.Actor.SimDescription.CreatedSim);
                    TargetSim.CreatedSim.BuffManager.RemoveElement(BuffGuid);
                }
                return ListenerAction.Keep;
            }

            /// <summary>
            /// Clears both postures first, then fetches the relationship with its create flag set.
            /// The relationship gets the Steamed short-term boost (100 at the default) and is
            /// forced into the Steamed long-term state. The Fight! social is created with the other
            /// Sim as target and placed next in the actor's queue, with ChecksToSkip set to SkipAll
            /// so its usual checks are skipped.
            /// </summary>
            private void CreateInstantNemesis(Sim actor, Sim target)
            {
                actor.Posture = null;
                target.Posture = null;
                Relationship r = actor.GetRelationship(target, true);
                r.UpdateSTCAndLTR(actor, target, CommodityTypes.Steamed, kSteamedSTCIncrease);
                r.ForceChangeState(LongTermRelationshipTypes.Steamed);
                Audio.StartSound("sting_ep7_dramatic_danger");
                InteractionInstance ii =
                    new SituationSocial.Definition("Fight!", new string[0], null, false).CreateInstance(target, actor,
                                                                                                           new
                                                                                                               InteractionPriority
                                                                                                               (
                                                                                                               InteractionPriorityLevel
                                                                                                                   .
                                                                                                                   RequiredNPCBehavior
                                                                                                               ), false,
                                                                                                           false);
                (ii.InteractionDefinition as SocialInteractionA.Definition).ChecksToSkip |=
                    ActionData.ChecksToSkip.SkipAll;

                actor.InteractionQueue.AddNext(ii);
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

        public BuffImminentNemesis(BuffData info)
            : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            // construct the buff instance with all relevant fields copied from this buff
            return new BuffInstanceImminentNemesis(this, base.BuffGuid, base.EffectValue, base.TimeoutSimMinutes);
        }

        /// <summary>
        /// Registers for every social interaction event; OnSocialization filters them.
        /// </summary>
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            BuffInstanceImminentNemesis thisInstance = bi as BuffInstanceImminentNemesis;
            thisInstance.mListener = EventTracker.AddListener(
                EventTypeId.kSocialInteraction, new ProcessEventDelegate(thisInstance.OnSocialization));
        }

        /// <summary>
        /// Removal only releases the listener, through Dispose.
        /// </summary>
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            BuffInstanceImminentNemesis thisInstance = bi as BuffInstanceImminentNemesis;
            thisInstance.Dispose(bm);
        }
    }
}
