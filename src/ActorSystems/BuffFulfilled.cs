/*
 * Defines the fulfilled buff, whose strength and duration are scaled for Sims who have completed
 * their lifetime wish. OnAddition lets the base addition run, then multiplies the instance's
 * timeout and effect value. The instance type also offers SetVeryFulfilledText to switch to the
 * very-fulfilled keys, and two public tunables hold stacking settings for other code.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffFulfilled : Buff
    {
        #region Buff Instances
        public class BuffInstanceFulfilled : BuffInstance
        {
            public BuffInstanceFulfilled()
            {
            }

            public BuffInstanceFulfilled(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                return new BuffInstanceFulfilled(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            /// <summary>
            /// Only changes the text; mood and timeout stay as they are.
            /// </summary>
            public void SetVeryFulfilledText()
            {
                mBuffName = kVeryFulfilledName;

                mDescription = kVeryFulfilledDescription;
            }
        }
        #endregion

        #region Constants
        public const string kVeryFulfilledName = "Gameplay/Excel/buffs/BuffList:VeryFulfilled";

        public const string kVeryFulfilledDescription = "Gameplay/Excel/buffs/BuffList:VeryFulfilledDescription";
        #endregion

        #region Tunable Members
        /// <summary>
        /// Public and read by code outside this class; OnAddition does not use them.
        /// </summary>
        [Tunable, TunableComment("Range:  Integer.  Description:  Number of times that the 'Fulfilled' buff can stack.  " +
            "0 means no increase in mood, only timer refresh.  Otherwise any number greater than 0 means the number of times the Fulfilled buff will 'combo up' and get bigger mood benefits.")]
        public static int kFulfilledBuffStackTimes = 2;

        [Tunable, TunableComment("Range:  Mood value.  Description:  Bonus mood value for each time the 'Fulfilled' buff stacks.")]
        public static int kFulfilledBuffStackMoodValue = 5;
        #endregion

        #region Construction
        public BuffFulfilled(Buff.BuffData info)
            : base(info)
        {
        }
        #endregion

        #region Update Functions
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            base.OnAddition(bm, bi, travelReaddition);

            // A factor of 1.0 leaves the values untouched for Sims without a completed lifetime
            // wish and for a re-addition after travel.
            float effect = 1.0f;
            if (bm.Actor.SimDescription.HasCompletedLifetimeWish == true && travelReaddition == false)
            {
                effect = DreamsAndPromisesManager.kFulfilledMultiplier;
            }

            bi.mTimeoutCount *= effect;
            // The effect value is truncated by the int cast while the timeout keeps its fraction.
            // For example, with a multiplier of 1.5, an effect value of 15 becomes 22.
            bi.mEffectValue = (int)(bi.mEffectValue * effect);
        }
        #endregion

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceFulfilled(this, this.BuffGuid, this.EffectValue, this.TimeoutSimMinutes);
        }
    }
}
