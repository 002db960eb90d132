/*
 * Raises a Sim's body-shape change rate for as long as the buff lasts. Adding the buff adds the
 * tunable to the shape-delta multiplier, and removing it subtracts the same amount.
 */
using System;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffAdrenalineRush : Buff
	{
		public BuffAdrenalineRush(Buff.BuffData info) : base(info)
		{
		}

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			bm.Actor.SimDescription.UpdateShapeDeltaMultiplier(kAdrenalineRushBuffFitnessModifier);
		}

		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			// Subtracting the amount added in OnAddition returns the multiplier to where it was:
			// with the default of 2, +2 on add is followed by -2 here.
			bm.Actor.SimDescription.UpdateShapeDeltaMultiplier(-kAdrenalineRushBuffFitnessModifier);
		}

		[TunableComment("Range: Positive float multipliers above 1.0f.  Description:  Multiplier that increases the speed at which the Sim increases his/her body shape.")]
		[Tunable]
		private static float kAdrenalineRushBuffFitnessModifier = 2f;
	}
}
