/*
 * Scares a Sim. On addition, a sleeping Sim who is not a heavy sleeper is woken and a reaction
 * plays. For non-pets, a repeating alarm then calls RandomReactions on the buff instance, which
 * rolls among peeing, passing out, freaking out, fleeing home or a scared reaction. Trait lists
 * scale or block those outcomes. The instance stores the Sim, a was-sleeping flag and the alarm
 * handle that OnRemoval clears.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay;
using Sims3.UI.CAS;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Controllers;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffTerrified : Buff
    {
        public BuffTerrified(Buff.BuffData info)
            : base(info)
        {
        }

        /// <summary>
        /// Returns false only when the Sim has SomeoneToWatchOverMe and some other Sim on the same
        /// lot has PromiseToProtect; otherwise the buff may be added.
        /// </summary>
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if (bm.HasElement(BuffNames.SomeoneToWatchOverMe))
            {
                foreach (Sim actor in bm.Actor.LotCurrent.GetSims())
                {
                    if (actor != bm.Actor && actor.BuffManager.HasElement(BuffNames.PromiseToProtect))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            BuffInstanceTerrified biTerrified = bi as BuffInstanceTerrified;
            biTerrified.mTerrifiedSim = bm.Actor;
            // Waking cancels the interaction at the head of the queue and sets mWasSleeping, which
            // makes RandomReactions skip passing out on its next roll.
            if (bm.Actor.IsSleeping && !bm.Actor.TraitManager.HasElement(TraitNames.HeavySleeper))
            {
                biTerrified.mWasSleeping = true;
                bm.Actor.InteractionQueue.CancelNthInteraction(0, false, ExitReason.CanceledByScript);
            }

            if (bm.Actor.SimDescription.IsPet)
            {
                bm.Actor.PlayReaction(ReactionTypes.TerrifiedPet, ReactionSpeed.NowOrLater);
            }
            else
            {
                bm.Actor.PlayReaction(ReactionTypes.Terrified, ReactionSpeed.NowOrLater);
                // The handle check keeps a second alarm from being added for an instance that
                // already has one.
                if (biTerrified.mTerrifiedAlarm == AlarmHandle.kInvalidHandle)
                {
                    // First fires after 5 sim-minutes, then every 20; the alarm is tied to
                    // bm.Actor and not persisted.
                    biTerrified.mTerrifiedAlarm = AlarmManager.Global.AddAlarmRepeating(5f, TimeUnit.Minutes, biTerrified.RandomReactions, 20f, TimeUnit.Minutes, "Terrified Buff Alarm Callback", AlarmType.NeverPersisted, bm.Actor);
                }
            }

            base.OnAddition(bm, bi, travelReaddition);
        }

        /// <summary>
        /// Re-adding refreshes the stored Sim and repeats the wake-up check on the existing
        /// instance but adds no alarm. A pet therefore keeps none, and a non-pet keeps the one from
        /// OnAddition.
        /// </summary>
        public override bool OnReAddition(BuffManager bm, BuffInstance existingBuff, BuffInstance newBuff, BuffNames guid, Origin origin, bool timeoutPaused)
        {
            BuffInstanceTerrified existingBuffTerrified = existingBuff as BuffInstanceTerrified;
            existingBuffTerrified.mTerrifiedSim = bm.Actor;
            if (bm.Actor.IsSleeping && !bm.Actor.TraitManager.HasElement(TraitNames.HeavySleeper))
            {
                existingBuffTerrified.mWasSleeping = true;
                bm.Actor.InteractionQueue.CancelNthInteraction(0, false, ExitReason.CanceledByScript);
            }

            return base.OnReAddition(bm, existingBuff, newBuff, guid, origin, timeoutPaused);
        }

        /// <summary>
        /// Resetting the handle lets a later OnAddition on this instance schedule a fresh alarm.
        /// </summary>
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            BuffInstanceTerrified biTerrified = bi as BuffInstanceTerrified;
            AlarmManager.Global.RemoveAlarm(biTerrified.mTerrifiedAlarm);
            biTerrified.mTerrifiedAlarm = AlarmHandle.kInvalidHandle;
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceTerrified(this, this.BuffGuid, this.EffectValue, this.TimeoutSimMinutes);
        }

        /// <summary>
        /// Holds what RandomReactions needs, since it runs from the alarm with no BuffManager
        /// passed in.
        /// </summary>
        public class BuffInstanceTerrified : BuffInstance
        {
            public Sim mTerrifiedSim;
            public bool mWasSleeping;
            public AlarmHandle mTerrifiedAlarm = AlarmHandle.kInvalidHandle;

            public BuffInstanceTerrified()
            {
            }

            public BuffInstanceTerrified(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            /// <summary>
            /// Copies only the base buff values; the Sim, sleeping flag and alarm handle start at
            /// their defaults.
            /// </summary>
            public override BuffInstance Clone()
            {
                return new BuffInstanceTerrified(this.mBuff, this.mBuffGuid, this.mEffectValue, this.mTimeoutCount);
            }

            /// <summary>
            /// Rolls one value and compares it against cumulative thresholds scaled by a trait
            /// modifier. With defaults and a modifier of 1, the cutoffs are 0.1 for peeing, 0.3 for
            /// passing out and 0.5 for freaking out. A negative-trait Sim (1.1) gets 0.11, 0.33 and
            /// 0.55. Above the last cutoff the Sim flees home or plays Scared.
            /// </summary>
            public void RandomReactions()
            {
                float rand = RandomUtil.GetFloat(1.0f);
                float traitModifer = 1.0f;
                if (mTerrifiedSim.TraitManager.HasAnyElement(kNegativeTraits))
                {
                    traitModifer = kNegModifier;
                }

                // Checked after the negative list, so a Sim with traits from both lists gets the
                // positive modifier. Its default of 0 turns all three cutoffs into 0.
                if (mTerrifiedSim.TraitManager.HasAnyElement(kPositiveTraits))
                {
                    traitModifer = kPosModifier;
                }

                InteractionQueue queue = mTerrifiedSim.InteractionQueue;
                if (rand <= (kChanceToPeeHimself * traitModifer))
                {
                    if (mTerrifiedSim.SimDescription.ToddlerOrBelow)
                    {
                        BuffHasToPee.ToddlerPeeSelf(mTerrifiedSim.BuffManager, false);
                    }
                    else
                    {
                        Sim.BladderFailure instance = Sim.BladderFailure.Singleton.CreateInstance(mTerrifiedSim, mTerrifiedSim, new InteractionPriority(InteractionPriorityLevel.High), false, false) as Sim.BladderFailure;
                        queue.AddNextIfPossibleAfterCheckingForDuplicates(instance);
                    }
                }
                else if (!mWasSleeping && rand <= (kChanceToPeeHimself + kChanceToPassOut) * traitModifer)
                {
                    if (mTerrifiedSim.SimDescription.ToddlerOrBelow)
                    {
                        Sleep instance = Sleep.Singleton.CreateInstance(mTerrifiedSim, mTerrifiedSim, new InteractionPriority(InteractionPriorityLevel.High), false, false) as Sleep;
                        if (instance != null)
                        {
                            queue.AddNextIfPossibleAfterCheckingForDuplicates(instance);
                        }
                    }
                    else
                    {
                        TraitFunctions.CowardTraitFaint instance = TraitFunctions.CowardTraitFaint.Singleton.CreateInstance(mTerrifiedSim, mTerrifiedSim, new InteractionPriority(InteractionPriorityLevel.High), false, false) as TraitFunctions.CowardTraitFaint;
                        if (instance != null)
                        {
                            queue.AddNextIfPossibleAfterCheckingForDuplicates(instance);
                        }
                    }
                }
                else if (rand <= (kChanceToPeeHimself + kChanceToPassOut + kChanceToFreakOut) * traitModifer)
                {
                    mTerrifiedSim.PlayReaction(ReactionTypes.FreakOut, ReactionSpeed.AfterInteraction);
                }
                else if (!mTerrifiedSim.TraitManager.HasAnyElement(kTraitsNeverFlee))
                {
                    // Fleeing needs the Sim to be away from home; always-flee traits skip the
                    // kChanceToFlee roll.
                    if (!mTerrifiedSim.IsAtHome && (mTerrifiedSim.TraitManager.HasAnyElement(kTraitsAlwaysFlee) || RandomUtil.RandomChance01(kChanceToFlee)))
                    {
                        mTerrifiedSim.PlayReaction(ReactionTypes.FreakOut, ReactionSpeed.Immediate);
                        Sim.MakeSimGoHome(mTerrifiedSim, false, new InteractionPriority(InteractionPriorityLevel.High));
                    }
                    else
                    {
                        mTerrifiedSim.PlayReaction(ReactionTypes.Scared, ReactionSpeed.AfterInteraction);
                    }
                }
                else
                {
                    mTerrifiedSim.PlayReaction(ReactionTypes.Scared, ReactionSpeed.AfterInteraction);
                }

                // A modifier of exactly 0 means a positive trait under the default kPosModifier.
                // Such Sims have a kChanceToRemoveBuff chance to lose the buff on each alarm tick.
                if (traitModifer == 0 && RandomUtil.RandomChance01(kChanceToRemoveBuff))
                {
                    mTerrifiedSim.BuffManager.RemoveElement(BuffNames.Terrified);
                }

                // Cleared after every roll, so only the first callback after waking is affected.
                this.mWasSleeping = false;
            }
        }

        [TunableComment("Chance for the Sim to pee himself, [0, 1]")]
        [Tunable]
        public static float kChanceToPeeHimself = 0.1f;

        [TunableComment("Chance for the Sim to pass out, [0, 1]")]
        [Tunable]
        public static float kChanceToPassOut = 0.2f;

        [TunableComment("Chance for the Sim to flee, [0, 1] (calculated after Pee, Pass Out, and Freak Out)")]
        [Tunable]
        public static float kChanceToFlee = 0.3f;

        [TunableComment("Chance for the Sim to freak out, [0, 1]")]
        [Tunable]
        public static float kChanceToFreakOut = 0.2f;

        [Tunable]
        [TunableComment("Traits that immune to the Pee and PassOut")]
        public static TraitNames[] kPositiveTraits = new TraitNames[] { TraitNames.Brave, TraitNames.Daredevil, TraitNames.Evil, TraitNames.Lucky };

        [Tunable]
        [TunableComment("Traits that prone to the Pee and PassOut")]
        public static TraitNames[] kNegativeTraits = new TraitNames[] { TraitNames.Coward, TraitNames.Excitable, TraitNames.Insane, TraitNames.Neurotic, TraitNames.OverEmotional, TraitNames.Unlucky };

        [TunableComment("Chance to remove the buff for the positive traits (It is independent to the other probability)")]
        [Tunable]
        public static float kChanceToRemoveBuff = 0.3f;

        /// <summary>
        /// Multiplied into every cutoff, so raising it also narrows the band left for fleeing or
        /// Scared.
        /// </summary>
        [TunableComment("Negative Traits modifier (multiply to the base probability)")]
        [Tunable]
        public static float kNegModifier = 1.1f;

        /// <summary>
        /// At 0 the pee, pass-out and freak-out cutoffs all become 0, and the buff-removal roll in
        /// RandomReactions runs only while this stays 0.
        /// </summary>
        [Tunable]
        [TunableComment("Positive Traits modifier (multiply to the base probability)")]
        public static float kPosModifier = 0.0f;

        [Tunable]
        [TunableComment("Traits that always flee")]
        public static TraitNames[] kTraitsAlwaysFlee = new TraitNames[] { TraitNames.Coward, TraitNames.Dramatic, TraitNames.OverEmotional };

        [Tunable]
        [TunableComment("Traits that never flee")]
        public static TraitNames[] kTraitsNeverFlee = new TraitNames[] { TraitNames.Brave, TraitNames.Evil, TraitNames.Daredevil };
    }
}
