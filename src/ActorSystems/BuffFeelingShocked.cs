/*
 * Implements the Feeling Shocked buff, which scales a Sim's energy down while it lasts and gives
 * the lost share back afterwards. OnAddition stores the current energy on the buff instance and
 * applies a negative change. OnRemoval reads that stored value and applies the matching positive
 * change. Both hooks therefore need the instance type built by CreateBuffInstance, and removal
 * must follow the addition that filled in the stored energy.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffFeelingShocked : Sims3.Gameplay.ActorSystems.Buff
    {
        /// <summary>
        /// Below 1 the addition drains energy; at 1 neither hook changes anything; above 1 the
        /// addition raises energy and removal takes the same amount away.
        /// </summary>
        [Tunable]
        [TunableComment("Range: float.  Description:  Multiplier to adjust the energy of the Sim while feeling shocked.")]
        private static float kFeelingShockedEnergyMultiplier = 0.8f;
        
        // -- fairy specific code for feeling shocked buff
        public class BuffInstanceFeelingShocked : BuffInstance
        {
            /// <summary>
            /// Energy read at addition time; OnRemoval gives back the share of it taken on addition.
            /// </summary>
            public float mEnergyVal = 0;

            public BuffInstanceFeelingShocked() : base () {}
            public BuffInstanceFeelingShocked(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount) {}

            public override BuffInstance Clone()
            {
                return new BuffInstanceFeelingShocked(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }
        }

        public BuffFeelingShocked(Buff.BuffData info) : base(info) {}

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceFeelingShocked(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // The as cast yields null for any other instance type, so both hooks depend on
            // CreateBuffInstance having produced this instance.
            BuffInstanceFeelingShocked fsbi = bi as BuffInstanceFeelingShocked;
            fsbi.mEnergyVal = bm.Actor.Motives.GetValue(CommodityKind.Energy);
            // Example: energy 50 with the 0.8 multiplier passes -10 to ChangeValue, and removal
            // later passes 10.
            float energy = fsbi.mEnergyVal * (BuffFeelingShocked.kFeelingShockedEnergyMultiplier - 1f);
            bm.Actor.Motives.ChangeValue(CommodityKind.Energy, energy);

            base.OnAddition(bm, bi, travelReaddition);
        }
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            // Works from the energy stored at addition, not the current value, so whatever else
            // moved the energy while the Sim was shocked stays in place.
            BuffInstanceFeelingShocked fsbi = bi as BuffInstanceFeelingShocked;
            // Adds back the amount taken on addition.
            bm.Actor.Motives.ChangeValue(CommodityKind.Energy, fsbi.mEnergyVal * (1f - BuffFeelingShocked.kFeelingShockedEnergyMultiplier));

            base.OnRemoval(bm, bi);
        }
    }
}
