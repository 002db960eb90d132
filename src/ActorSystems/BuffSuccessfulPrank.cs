/*
 * Escalates this buff with repeated pranks. Each addition or re-addition raises a per-instance
 * prank counter and sends a kPullPrank event. On re-addition, once the counter reaches the tunable
 * thresholds, the instance is renamed to the streak or uber variant. Its timeout is then reset to
 * the new instance's, and its effect value is recomputed with the matching multiplier. The
 * instance also stores the Sim who was pranked.
 */
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.ActorSystems.Children;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffSuccessfulPrank : Buff
    {
        public class BuffInstanceBuffSuccessfulPrank : BuffInstance
        {
            /// <summary>
            /// Set through SetTargetSim and returned by TargetSim; nothing else here reads it.
            /// </summary>
            private SimDescription mTargetSim;
            /// <summary>
            /// A fresh instance starts at 0, and OnAddition raises it to 1. Each OnReAddition then
            /// adds one.
            /// </summary>
            public int NumPranks = 0;

            public BuffInstanceBuffSuccessfulPrank()
            {
            }

            public BuffInstanceBuffSuccessfulPrank(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                return new BuffInstanceBuffSuccessfulPrank(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            public override void SetTargetSim(CAS.SimDescription targetSim)
            {
                mTargetSim = targetSim;
            }

            public override SimDescription TargetSim
            {
                get
                {
                    return mTargetSim;
                }
            }

            public void UpdateEffectValue(int originalValue)
            {
                // Works in float so the multiplier is kept, then truncates to int. With the
                // defaults and a base of 20, pranks 2 and 3 give 30, and 4 or more give 40. A base
                // of 15 at 1.5 gives 22.5, which is stored as 22.
                float finalValue = originalValue;

                // The uber test comes first because its threshold (4) is above the streak one (2).
                // Reversing the order would leave uber Sims on the smaller multiplier.
                if (NumPranks >= kUberPranksterNumPranks)
                {
                    finalValue = finalValue * kUberPranksterEffectValueMultiplier;
                }
                else if (NumPranks >= kPrankStreakNumPranks)
                {
                    finalValue = finalValue * kPrankStreakEffectValueMultiplier;
                }
                mEffectValue = (int)finalValue;
            }
        }

        /// <summary>
        /// Counter value from which the streak name and multiplier apply.
        /// </summary>
        [Tunable]
        [TunableComment("The number of pranks a Sim must pull to go from 'Successful Prank' to 'Prank Streak'.")]
        public static int kPrankStreakNumPranks = 2;
        [TunableComment("The effect value multiplier of the buff when it becomes 'Prank Streak'.  Default value of 'Successful Prank' is 20.")]
        [Tunable]
        public static float kPrankStreakEffectValueMultiplier = 1.5f;
        [Tunable]
        [TunableComment("The number of pranks a Sim must pull to go from 'Prank Streak' to 'Uber Prankster'.")]
        public static int kUberPranksterNumPranks = 4;
        [Tunable]
        [TunableComment("The effect value multiplier of the buff when it becomes 'Uber Prankster'.  Default value of 'Successful Prank' is 20.")]
        public static float kUberPranksterEffectValueMultiplier = 2.0f;

        /// <summary>
        /// Localization keys for the renamed buff and its description, written into the instance on
        /// re-addition.
        /// </summary>
        public const string kPrankStreakBuffName = "Gameplay/Excel/buffs/BuffList:SuccessfulPrankStreak";
        public const string kPrankStreakBuffDescription = "Gameplay/Excel/buffs/BuffList:SuccessfulPrankStreakDescription";
        public const string kUberPranksterBuffName = "Gameplay/Excel/buffs/BuffList:SuccessfulPrankUber";
        public const string kUberPranksterBuffDescription = "Gameplay/Excel/buffs/BuffList:SuccessfulPrankUberDescription";

        public BuffSuccessfulPrank(BuffData info)
            : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceBuffSuccessfulPrank(this, this.BuffGuid, this.EffectValue, this.TimeoutSimMinutes);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            BuffInstanceBuffSuccessfulPrank successfulPrankBuff = bi as BuffSuccessfulPrank.BuffInstanceBuffSuccessfulPrank;

            // A first addition moves the counter from 0 to 1, which is below both thresholds, so
            // the buff keeps its base name and effect.
            successfulPrankBuff.NumPranks++;
            // Send the event for the prank
            if (bm.Actor != null)
            {
                // The event fires on the first addition and on every re-addition, so listeners see
                // one event per prank.
                EventTracker.SendEvent(EventTypeId.kPullPrank, bm.Actor);
            }
        }

        public override bool OnReAddition(BuffManager bm, BuffInstance existingBuff, BuffInstance newBuff, BuffNames guid, Origin origin, bool timeoutPaused)
        {
            // The existing instance is kept and updated. newBuff is read only for its timeout and
            // effect value.
            BuffInstanceBuffSuccessfulPrank successfulPrankBuff = existingBuff as BuffSuccessfulPrank.BuffInstanceBuffSuccessfulPrank;

            // Update the prank counter.
            successfulPrankBuff.NumPranks++;

            // Update the buff name if the Sim has reached streak or uber status.
            if (successfulPrankBuff.NumPranks >= kUberPranksterNumPranks)
            {
                // With the defaults, the 4th and later pranks show the uber name and description,
                // and the 2nd and 3rd show the streak ones.
                successfulPrankBuff.mBuffName = kUberPranksterBuffName;
                successfulPrankBuff.mDescription = kUberPranksterBuffDescription;
            }
            else if (successfulPrankBuff.NumPranks >= kPrankStreakNumPranks)
            {
                successfulPrankBuff.mBuffName = kPrankStreakBuffName;
                successfulPrankBuff.mDescription = kPrankStreakBuffDescription;
            }

            // The timer restarts from the new instance's value, and the time left on the old
            // instance is dropped.
            successfulPrankBuff.mTimeoutCount = newBuff.mTimeoutCount;
            // The base value comes fresh from the new instance for this actor, so the multiplier
            // never compounds on the previous result. With a base of 20, the third prank gives 30
            // and the fourth 40, not 45 or 60.
            successfulPrankBuff.UpdateEffectValue(newBuff.EffectValueForSim(bm.Actor));
            successfulPrankBuff.mBuffOrigin = origin;

            // Send the event for the prank
            if (bm.Actor != null)
            {
                EventTracker.SendEvent(EventTypeId.kPullPrank, bm.Actor);
            }

            return true;
        }
    }
}
