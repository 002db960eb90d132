/*
 * Sets the spooked buff's effect value by species, with a stronger value for nervous horses, and
 * scales its duration for brave pets.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.TuningValues;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffSpooked : Buff
	{
		[TunableComment("Description: Effect Value for each species type [Horse, Cat, Dog]")]
		[Tunable]
		private static int[] kEffectValueBySpecies = new int[] { -20, -20, -20 };
		[TunableComment("Description: Effect Value for horses with the Nervous Trait")]
		[Tunable]
		private static int kEffectValueNervousTraitHorse = -35;
		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			Sim actor = bm.Actor;
			if (actor.IsHorse)
			{
				if (actor.TraitManager.HasElement(TraitNames.NervousPet))
				{
					bi.mEffectValue = kEffectValueNervousTraitHorse;
				}
				else
				{
					bi.mEffectValue = kEffectValueBySpecies[0];
				}
			}
			else if (actor.IsCat)
			{
				bi.mEffectValue = kEffectValueBySpecies[1];
			}
			else if (actor.IsADogSpecies)
			{
				// Any other species keeps the effect value from buff data.
				bi.mEffectValue = kEffectValueBySpecies[2];
			}
			if (bm.Actor.TraitManager.HasElement(TraitNames.BravePet))
			{
				// Applied to whatever timeout the instance already has, for any species with
				// BravePet.
				bi.mTimeoutCount *= TraitTuning.BravePetTraitSpookedTimerMultiplier;
			}
		}
		public BuffSpooked(Buff.BuffData info) : base(info)
		{
		}
	}
}
