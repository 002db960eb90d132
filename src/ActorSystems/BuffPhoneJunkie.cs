/*
 * A smartphone habit buff whose effect value grows by a fixed step each time it is re-added, up to
 * a cap. If it ends at or above a threshold, it adds the Phone Withdrawals buff. Adding it clears
 * any existing withdrawals, so the two alternate. It only applies to Sims with a smart phone in
 * inventory and without the AntiTV trait.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Controllers;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffPhoneJunkie : Buff
    {
        /// <summary>
        /// Amount added to the existing instance's effect value on each re-addition.
        /// </summary>
        [TunableAttribute]
        [TunableComment("Mood Addition, Mood effect for each buff")]
        public static int kMoodEffect = 5;

        /// <summary>
        /// Checked before the step is added, so with defaults 35 becomes 40 and stops, while 38
        /// still becomes 43.
        /// </summary>
        [TunableComment("Max mood effect")]
        [Tunable]
        public static int kMaxMoodEffect = 40;

        /// <summary>
        /// An effect value at or above this when the buff is removed triggers Phone Withdrawals.
        /// </summary>
        [Tunable]
        [TunableComment("Mood threshold for adding phone withdrawals")]
        public static int kMoodForPhoneWithdrawals = 20;
        public class BuffInstancePhoneJunkie : BuffInstance
        {
            public BuffInstancePhoneJunkie()
            {
            }

            public BuffInstancePhoneJunkie(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                return new BuffInstancePhoneJunkie(this.mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }
        }

        public BuffPhoneJunkie(Buff.BuffData info)
            : base(info)
        {
        }
        /// <summary>
        /// The base ShouldAdd is never consulted, so mood axis and value play no part; only the
        /// phone and the trait decide.
        /// </summary>
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            Sim actor = bm.Actor;
            if (actor.Inventory.Find<IPhoneSmart>() == null)
            {
                return false;
            }
            if (actor.TraitManager.HasElement(TraitNames.AntiTV))
            {
                return false;
            }
            return true;
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            Sim actor = bm.Actor;
            // Clears withdrawals on addition, and OnRemoval may add them back, so the two buffs do
            // not overlap from this code path.
            actor.BuffManager.RemoveElement(BuffNames.PhoneWithdrawals);
            base.OnAddition(bm, bi, travelReaddition);
        }

        /// <summary>
        /// Only the existing instance changes; starting at 10, three re-additions give 15, 20 and
        /// 25.
        /// </summary>
        public override bool OnReAddition(BuffManager bm, BuffInstance existingBuff, BuffInstance newBuff, BuffNames guid, Origin origin, bool timeoutPaused)
        {
            if (existingBuff.mEffectValue < kMaxMoodEffect)
            {
                existingBuff.mEffectValue += kMoodEffect;
            }
            return base.OnReAddition(bm, existingBuff, newBuff, guid, origin, timeoutPaused);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            // With defaults, an instance that started at 10 and was re-added twice reaches 20 and
            // leaves withdrawals behind.
            if (bi.mEffectValue >= kMoodForPhoneWithdrawals)
            {
                bm.Actor.BuffManager.AddElement(BuffNames.PhoneWithdrawals, Origin.FromUsingSmartPhone);
            }
        }
        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstancePhoneJunkie(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }
    }
}
