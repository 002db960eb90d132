/*
 * Runs a male pregnancy through the buff's own instance type. On addition the instance records the
 * Sim's weight and start times, and picks a random alien parent if any qualifies. While the
 * timeout is above 1.0, each update fattens the Sim in steps and, after a delay, asks once for the
 * pregnant walk. Once the timeout reaches 1.0 or less, the buff is paused and a have-baby-at-home
 * interaction with the alien parent ID is put next in the Sim's queue. Removal restores the
 * recorded weight and drops the pregnant walk style.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffMalePregnancy : Buff
    {
        /// <summary>
        /// OnTimeOutUpdated compares this against the Sim minutes elapsed since LastTimeUpdated.
        /// </summary>
        [Tunable]
        [TunableComment("How frequently the Sim's fatness should be updated in Sim minutes.")]
        static int kFatnessUpdateFrequency = 30;

        /// <summary>
        /// Each update that fires adds this to the weight, so four updates take a Sim from 0.0 to
        /// 0.6.
        /// </summary>
        [TunableComment("Range: Fat percentage.  Description:  Fat percentage gain when the Sim's fatness is updated every kFatnessUpdateFrequency minutes.")]
        [Tunable]
        static float kFatnessUpdatePercentage = 0.15f;

        /// <summary>
        /// Upper clamp for pregnancy weight gain; a Sim already at or above it is left unchanged.
        /// </summary>
        [TunableComment("Through normal gameplay a Sim can reach a fatness of 1.0  This is the max " +
            "fatness a Sim can become from Male Pregnancy.  We can't let them become too fat because animations " +
            "will break and clipping will occur.")]
        [Tunable]
        static float kFatnessMax = 1.2f;

        /// <summary>
        /// Sim minutes since TimeAcquired before the walk style is requested; checked on each
        /// update until it fires.
        /// </summary>
        [TunableComment("After the Sim has the buff for this many Sim minutes they will start using the pregnancy " +
            "walk style.")]
        [Tunable]
        static int kTimeElapsedForPregnantWalk = 120;

        public class BuffInstanceMalePregnancy : BuffInstance
        {
            CAS.SimDescription mTargetSim = null;
            /// <summary>
            /// Weight at the moment of addition, written back in OnRemoval.
            /// </summary>
            public float OriginalWeight = 0.0f;
            public DateAndTime TimeAcquired;
            public DateAndTime LastTimeUpdated;
            /// <summary>
            /// Limits RequestWalkStyle to a single call per instance.
            /// </summary>
            bool mPregnantWalkRequested = false;
            /// <summary>
            /// Stays 0 when OnAddition finds no eligible alien, and is handed unchanged to the
            /// birth interaction.
            /// </summary>
            public ulong AlienParentID = 0;

            public BuffInstanceMalePregnancy()
            {
            }
            public BuffInstanceMalePregnancy(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                // The clone carries none of OriginalWeight, the two times, the walk flag or
                // AlienParentID.
                return new BuffInstanceMalePregnancy(this.mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            /// <summary>
            /// Splits on remaining timeout: above 1.0 it grows the Sim and may change its walk, and
            /// at 1.0 or below it starts the birth.
            /// </summary>
            public override void OnTimeOutUpdated()
            {
                if (TimeoutCount <= 1.0f)
                {
                    if (TimeoutCount <= 0.0f)
                    {
                        // Pulls a count at or below zero back up to 1.0 before the buff is paused.
                        mTimeoutCount = 1.0f;
                    }
                    Sim timedSim = TargetSim.CreatedSim;
                    timedSim.BuffManager.PauseBuff(BuffNames.MalePregnancy);
                    // The interaction targets the Sim's home lot at Pregnancy priority, and
                    // AddNext places it next in the queue.
                    InteractionInstance inst = AlienUtils.MaleHaveBabyHome.MaleHaveBabyHomeSingleton.CreateInstance(timedSim.LotHome, timedSim, new InteractionPriority(InteractionPriorityLevel.Pregnancy), false, false);
                    (inst as AlienUtils.MaleHaveBabyHome).AlienParentID = AlienParentID;
                    timedSim.InteractionQueue.AddNext(inst);
                }
                else
                {
                    // Example: with the last update 35 minutes ago and weight 1.1, 1.1 + 0.15 is
                    // clamped to 1.2, and LastTimeUpdated resets to now. The time also resets when
                    // the Sim is already at the max.
                    if (SimClock.ElapsedTime(TimeUnit.Minutes, LastTimeUpdated) >= kFatnessUpdateFrequency)
                    {
                        float currWeight = TargetSim.Weight;
                        if (currWeight < kFatnessMax)
                        {
                            currWeight = MathUtils.Clamp(currWeight + kFatnessUpdatePercentage, 0.0f, kFatnessMax);
                            TargetSim.SetBodyShape(currWeight, TargetSim.Fitness);
                        }
                        LastTimeUpdated = SimClock.CurrentTime();
                    }

                    if (!mPregnantWalkRequested && SimClock.ElapsedTime(TimeUnit.Minutes, TimeAcquired) >= kTimeElapsedForPregnantWalk)
                    {
                        TargetSim.CreatedSim.RequestWalkStyle(Sim.WalkStyle.Pregnant);
                        mPregnantWalkRequested = true;
                    }
                }
            }

            public override void SetTargetSim(Sims3.Gameplay.CAS.SimDescription targetSim)
            {
                mTargetSim = targetSim;
            }

            public override Sims3.Gameplay.CAS.SimDescription TargetSim
            {
                get
                {
                    return mTargetSim;
                }
            }
        }
        public BuffMalePregnancy(Buff.BuffData info)
            : base(info)
        {
        }
        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceMalePregnancy(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            Sim actor = bm.Actor;
            // Rejects non-males, Sims frozen solid and Sims on fire before the base check gets a
            // say.
            return actor.IsMale && !SimTemperature.IsFrozenSolid(actor) && !bm.HasElement(BuffNames.OnFire) && base.ShouldAdd(bm, axisEffected, moodValue);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            CAS.SimDescription actor = bm.Actor.SimDescription;
            BuffInstanceMalePregnancy bimp = bi as BuffInstanceMalePregnancy;
            bimp.OriginalWeight = actor.Weight;
            bimp.TimeAcquired = SimClock.CurrentTime();
            bimp.LastTimeUpdated = SimClock.CurrentTime();

            // Candidates come from the alien household: young adult or older, not blood related to
            // the Sim, and of a sex the Sim can autonomously be romantic with.
            List<CAS.SimDescription> aliens = new List<CAS.SimDescription>();
            foreach (CAS.SimDescription alien in Household.AlienHousehold.SimDescriptions)
            {
                if (!actor.IsBloodRelated(alien) && alien.YoungAdultOrAbove)
                {
                    if ((alien.IsFemale && actor.CanAutonomouslyBeRomanticWithFemales) ||
                     (alien.IsMale && actor.CanAutonomouslyBeRomanticWithMales))
                    {
                        aliens.Add(alien);
                    }
                }
            }

            // With no candidates, AlienParentID keeps its default of 0.
            if (aliens.Count > 0)
            {
                bimp.AlienParentID = RandomUtil.GetRandomObjectFromList(aliens).SimDescriptionId;
            }
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            CAS.SimDescription actor = bm.Actor.SimDescription;
            BuffInstanceMalePregnancy bimp = bi as BuffInstanceMalePregnancy;
            // restore male attributes
            actor.SetBodyShape(bimp.OriginalWeight, actor.Fitness);
            // remove the pregnant walk style
            bm.Actor.UnrequestWalkStyle(Sim.WalkStyle.Pregnant);
            // Weight and walk style are restored before base removal runs.
            base.OnRemoval(bm, bi);
        }
    }
}
