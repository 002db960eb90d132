/*
 * Implements a buff that, when added, raises the sim's Fun motive by a tunable amount. Whether it
 * is added is left entirely to the base Buff logic.
 */
using System;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Metadata;
using Sims3.Gameplay.Core;
using Sims3.UI.Controller;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffHeightenedHysteria : Buff
    {
        #region Fields
        /// <summary>
        /// Added once per addition, in Fun motive units. At the default of 2, Fun goes up by 2.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Additive value of fun motive granted to sim geting this buff")]
        static float kHysteriaStressRelief = 2f;
        #endregion
        #region Constructors
        public BuffHeightenedHysteria(Buff.BuffData info) : base(info)
		{
		}
        #endregion 
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            // Adds no extra rule; the base check alone decides.
            return base.ShouldAdd(bm, axisEffected, moodValue);
        }
		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
            // Only the motive change happens here. base.OnAddition isn't called.
            bm.Actor.Motives.ChangeValue(CommodityKind.Fun, kHysteriaStressRelief);    

		}
    }
}
