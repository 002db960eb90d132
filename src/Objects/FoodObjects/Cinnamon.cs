/*
 * Defines the Cinnamon herb, which only binds the HerbCinnamon buff and a tunable nausea
 * multiplier that is shared by sNauseaMultiplier and the NauseaChanceMultiplier override.
 */
using System;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.SimIFace;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.Objects.FoodObjects
{
	public class Cinnamon : Herb
	{
		[Tunable, TunableComment("Range: Float.  Description: Chance of Nausea multiplier when ingesting Cinnamon.")]
        private static float kNauseaMultiplier = 1f;

		public static float sNauseaMultiplier
		{
			get { return kNauseaMultiplier; }
		}		
		
		/// <summary>
		/// Public and writable, and it is read on each HerbBuff call.
		/// </summary>
		public static BuffNames sHerbBuff = BuffNames.HerbCinnamon;
        protected override BuffNames HerbBuff
        {
            get { return sHerbBuff; }
        }

        protected override float NauseaChanceMultiplier
        {
            get { return kNauseaMultiplier; }
        }
	}
}
