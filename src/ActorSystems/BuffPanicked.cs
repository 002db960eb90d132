/*
 * Gives the panicked buff a random duration, scaled for brave pets, and a stronger effect value
 * for nervous horses.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.TuningValues;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffPanicked : Buff
	{
		[Tunable]
		[TunableComment("Description: Random range for this buff's duration in sim minutes.")]
		private static float[] kPanickedDurationMinMax = new float[] { 10f, 30f };
		[TunableComment("Description: Effect Value for horses with the Nervous Trait")]
		[Tunable]
		private static int kEffectValueNervousTraitHorse = -35;
		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			// Overwrites the timeout from buff data with a random value between 10 and 30 sim
			// minutes by default.
			bi.mTimeoutCount = RandomUtil.GetFloat(kPanickedDurationMinMax[0], kPanickedDurationMinMax[1]);
			TraitManager traitManager = bm.Actor.TraitManager;
			if (traitManager.HasElement(TraitNames.BravePet))
			{
				// Scaled after the random roll, so a 20-minute roll becomes 20 times the brave-pet
				// multiplier.
				bi.mTimeoutCount *= TraitTuning.BravePetTraitPanickedTimerMultiplier;
			}
			if (traitManager.HasElement(TraitNames.NervousPet) && bm.Actor.SimDescription.IsHorse)
			{
				// Horses with NervousPet get the nervous effect value.
				bi.mEffectValue = kEffectValueNervousTraitHorse;
			}
		}
		public BuffPanicked(Buff.BuffData info) : base(info)
		{
		}
	}
}
