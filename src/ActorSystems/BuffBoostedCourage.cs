/*
 * Shields a Sim from a fixed set of fear-related buffs in two ways. When the buff is added, it
 * strips any of those buffs already present. While it is active, ShouldBlock turns the same buffs
 * away. Both paths read one shared list.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Core;

namespace Sims3.Gameplay.ActorSystems
{
    #region BuffBoostedCourage - Buff
    public class BuffBoostedCourage : Buff
    {
        /// <summary>
        /// This one list drives both the removal on addition and the blocking check, so adding or
        /// dropping a name here changes both.
        /// </summary>
        private static readonly BuffNames[] kPreventedBuffs = new BuffNames[]
			{BuffNames.AfraidOfTheDark,
			BuffNames.CreepyGraveyard,
			BuffNames.Fear,
			BuffNames.FeelingAnxious,
			BuffNames.Horrified,
			BuffNames.Hydrophobic,
			BuffNames.Scared,
			BuffNames.TooManyPeople,
			};

        public BuffBoostedCourage(BuffData info)
            : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            foreach (BuffNames bn in kPreventedBuffs)
            {
                bm.RemoveElement(bn);
            }
        }

        /// <summary>
        /// Blocks the incoming buff when its guid matches any listed name; the linear scan over
        /// eight entries returns false on no match.
        /// </summary>
        public override bool ShouldBlock(Buff b)
        {
            foreach (BuffNames bn in kPreventedBuffs)
            {
                if (b.BuffGuid == bn)
                {
                    return true;
                }
            }
            return false;
        }
    }
    #endregion
}
