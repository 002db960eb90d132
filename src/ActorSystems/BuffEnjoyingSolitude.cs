/*
 * Exposes the distance tunable that decides whether a Loner outdoors counts as alone. When the
 * buff is added to a Loner, it shows a trait tip counted under the Loner counter.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    #region BuffEnjoyingSolitude - Buff
    public class BuffEnjoyingSolitude : Buff
    {
        /// <summary>
        /// Read only through EnjoyingSolitudeAloneDistance; the buff itself does not use it.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats.  Description:  If a 'Loner' Sim is outside, this is the circular range we would consider when determining if other Sims are within range of the Loner, thus making the Loner ineligible for the 'Enjoying Solitude' buff.")]
        private static float kEnjoyingSolitudeAloneDistance = 5f;

        public static float EnjoyingSolitudeAloneDistance
        {
            get
            {
                return kEnjoyingSolitudeAloneDistance;
            }
        }

        public BuffEnjoyingSolitude(BuffData info)
            : base(info)
        {
        }

        /// <summary>
        /// Non-Loners who receive the buff get no tip; Loners get one tied to the Loner counter
        /// index and the tuned count for this buff.
        /// </summary>
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            if (bm.Actor.HasTrait(TraitNames.Loner))
            {
                TraitTipsManager.ShowTraitTip(13271263770255172400UL, bm.Actor, TraitTipsManager.TraitTipCounterIndex.Loner, TraitTipsManager.kLonerCountOfEnjoyingTheSoltitudeBuff);
            }
        }
    }
    #endregion
}
