/*
 * Defines a poisoned transformation buff that skips the base add check, plays a nausea reaction
 * when added, and on timeout queues either a plant-sim transformation or a nausea-relief action.
 * OnAddition and OnTimeout both look at whether the sim is asleep, inside a rabbit hole or at work
 * before acting.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.ActorSystems {
    public class BuffPoisoned : BuffTransformation {
        [TunableComment("Broadcaster for nearby Sims watching another Sim vomit in the toilet"), Tunable]
        private static ReactionBroadcasterParams kRepelBroadcasterParams = new ReactionBroadcasterParams();
        [Tunable, TunableComment("Chance to turn into PlantSim after buff time out")]
        public static float kChanceToTurnPlantSim = 1f;            

        public static ReactionBroadcasterParams RepelBroadcasterParams {
            get { return kRepelBroadcasterParams; }
        }

        public BuffPoisoned(BuffData info)
            : base(info) {
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue) {
            // Returns true, so the base mood check is skipped and the buff is added whatever the
            // current mood.
            return true;
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition) {
            TraitFunctions.SearchForEvilSimToTriggerLaugh(bm.Actor);
            // A sleeping sim, or one inside a rabbit hole, returns here before both the reaction
            // and base.OnAddition.
            if (bm.Actor.IsSleeping) {
                return;
            }
            if (bm.Actor.RabbitHoleCurrent != null) {
                return;
            }
            // Sims with no occupation, or not at work, play the nauseous reaction after their
            // current interaction.
            if ((bm.Actor.Occupation == null) || !bm.Actor.Occupation.IsAtWork) {
                bm.Actor.PlayReaction(ReactionTypes.Nauseous, new InteractionPriority(InteractionPriorityLevel.Autonomous), null, ReactionSpeed.AfterInteraction);
            }
            base.OnAddition(bm, bi, travelReaddition);
        }

        public override void OnTimeout(BuffManager bm, BuffInstance bi, Buff.OnTimeoutReasons reason) {
            // Nothing is queued while the sim is inside a rabbit hole or at work.
            if (bm.Actor.RabbitHoleCurrent == null) {
                if (bm.Actor.Occupation != null && bm.Actor.Occupation.IsAtWork)
                    return;
                // A non-plant sim that passes the roll gets BecomePlantSim queued next at
                // CriticalNPCBehavior priority, and nothing else is queued.
                if (!bm.Actor.SimDescription.IsPlantSim && RandomUtil.RandomChance01(kChanceToTurnPlantSim)) {
                    InteractionInstance instance = Sim.BecomePlantSim.Singleton.CreateInstance(bm.Actor, bm.Actor, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, false);
                    bm.Actor.InteractionQueue.AddNext(instance);
                    return;
                } else {
                    // Plant sims and sims that fail the roll look for the best nausea-relief
                    // action among the objects on their current lot.
                    InteractionInstance instance = bm.Actor.Autonomy.FindBestActionForCommodityOnLot(CommodityKind.RelieveNausea, bm.Actor.LotCurrent, AutonomySearchType.LotAndObjectsNeedsOnly);
                    if (instance != null) {
                        // The found action cannot be cancelled by the player and runs at High
                        // priority.
                        instance.CancellableByPlayer = false;
                        instance.SetPriority(InteractionPriorityLevel.High);
                        bm.Actor.InteractionQueue.AddNext(instance);
                    } else {
                        // With nothing on the lot to relieve nausea, the sim throws up outside at
                        // High priority.
                        bm.Actor.InteractionQueue.AddNext(BuffNauseous.ThrowUpOutside.Singleton.CreateInstance(bm.Actor, bm.Actor, new InteractionPriority(InteractionPriorityLevel.High), false, false));
                    }
                }
            }
        }

        public override BuffInstance CreateBuffInstance() {
            return new BuffInstancePoisoned(null, this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        public class BuffInstancePoisoned : BuffTransformationInstance {
            public BuffInstancePoisoned() {
            }

            public BuffInstancePoisoned(CASUtils.SwapReadyCallback outfitReadyCallback, Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(outfitReadyCallback, buff, buffGuid, effectValue, timeoutCount) {
            }

            public override BuffInstance Clone() {
                return new BuffInstancePoisoned(OutfitReadyCallback, mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }
        }
    }
}
