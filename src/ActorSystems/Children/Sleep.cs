/*
 * Puts a sim to sleep in place until rested, hungry or interrupted. Run lowers the interaction's
 * priority, marks the sim asleep, attaches a zzz effect to the Sleep state machine and starts
 * energy updates. It pauses stuffed-animal sleep buffs for the loop and restores them afterwards.
 * Each loop tick tops up the well-rested mood from a crib and adds an exit reason on high energy
 * or hunger. The virtual SetStateMachineFlags lets a subclass change the beingCarried parameter.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems.Children
{
	public class Sleep : Interaction<Sim, IGameObject>
	{
		[Tunable, TunableComment(@"Range:  Positive floats.  Description:  Babies gain energy faster than toddlers in the crib due to their need to sleep often.")]
		private static float kBabySleepEnergyMultiplier = 2.5f;

		[Tunable, TunableComment(@"Range:  Positive floats.  Description:  Energy motive level at which babies and toddlers should wake up.")]
		private static float kSleepMotiveWakeUpThreshold = 95;

		public static readonly InteractionDefinition Singleton = new Definition();

		/// <summary>
		/// True only while the sleep loop runs; Cleanup also clears it.
		/// </summary>
		public bool IsVisuallySleeping;
		private VisualEffect mZzz;

		public override void ConfigureInteraction()
		{
			// The player cannot cancel it; it ends only through exit reasons such as those the
			// loop adds.
			CancellableByPlayer = false;
			base.ConfigureInteraction();
		}

		protected override bool Run()
		{
			LowerPriority();
			Actor.SetIsSleeping(true);

			StandardEntry(false);
			mZzz = VisualEffect.Create("zzzSmall");

			EnterStateMachine("Sleep", "Enter", "y");
			SetStateMachineFlags();
			SetEffectActor("zzz", mZzz);

			// Babies should gain energy faster since they need to sleep more
			if (Actor.SimDescription.Baby) 
			{
				// Only babies get this extra energy update, scaled by kBabySleepEnergyMultiplier.
				BeginCommodityUpdate(CommodityKind.Energy, kBabySleepEnergyMultiplier);
			}
			 
			BeginCommodityUpdates();

			Animate("y", "Sleep");

			// The returned list is kept so that exactly those buffs are unpaused after the loop.
			List<BuffNames> stuffedAnimalBuffsPaused = ChildUtils.AddStuffedAnimalSleepBuffsAsPaused(Actor);

			IsVisuallySleeping = true;
			bool playedNormally = DoLoop(ExitReason.Default, new InsideLoopFunction(LoopFunc), mCurrentStateMachine);
			IsVisuallySleeping = false;

			ChildUtils.UnpauseStuffedAnimalSleepBuffs(Actor, stuffedAnimalBuffsPaused);

			Animate("y", "Exit");

			Actor.SetIsSleeping(false);
			EndCommodityUpdates(playedNormally);
			StandardExit(false, false);
			return playedNormally;
		}

		protected virtual void SetStateMachineFlags()
		{
			mCurrentStateMachine.SetParameter("beingCarried", false);
		}

		private void LoopFunc(StateMachineClient smc, LoopData ld)
		{
			bool wellRested = Actor.BuffManager.HasElement(BuffNames.WellRested);
			if (wellRested && Actor.Posture != null)
			{
				ICrib crib = Actor.Posture.Container as ICrib;
				if (crib != null)
				{   
					// Applies only when the sim already has WellRested and its posture's container
					// is a crib; the crib's WellRestedScore is the mood value used.
					Actor.BuffManager.ChangeMoodValue(BuffNames.WellRested, crib.WellRestedScore);
				}
			}

			// Strictly greater: with the default 95, energy 96 finishes the sleep while 95 keeps
			// it going.
			if (Actor.Motives.GetValue(CommodityKind.Energy) > kSleepMotiveWakeUpThreshold) 
			{
				Actor.AddExitReason(ExitReason.Finished);
			}
			// Hunger wakes the sim with CanceledByScript; the definition also refuses to start
			// while either buff is present.
			if (Actor.BuffManager.HasElement(BuffNames.VeryHungry) || Actor.BuffManager.HasElement(BuffNames.Starving))
			{
				Actor.AddExitReason(ExitReason.CanceledByScript);
			}
		}


		/// <summary>
		/// Stops and disposes the zzz effect, which Run itself never stops.
		/// </summary>
		public override void Cleanup()
		{
			IsVisuallySleeping = false;
			Actor.SetIsSleeping(false);
			StopZzz();
			base.Cleanup();
		}

		private void StopZzz()
		{
			if (mZzz != null)
			{   
				mZzz.Stop();
				mZzz.Dispose();
				mZzz = null;
			}
		}

		private sealed class Definition : InteractionDefinition<Sim, IGameObject, Sleep>, Sims3.Gameplay.Interactions.IOverridesAgeTests
		{
			protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// The sim must target itself.
				if (a != target) return false;

				if (a.BuffManager.HasAnyElement(new BuffNames[] { BuffNames.VeryHungry, BuffNames.Starving })) return false;

				// Player-directed sleep skips the posture and tiredness checks.
				if (!isAutonomous) return true;

				// Autonomously, a sim in a crib sleeps when sleepy, tired or exhausted, a standing
				// sim only when exhausted, and a sim in any other posture never.
				if (a.Posture.Satisfies(CommodityKind.InCrib, null))
				{
					return a.BuffManager.HasAnyElement(new BuffNames[] { BuffNames.Sleepy, BuffNames.Tired, BuffNames.Exhausted });
				}
				else if (a.Posture.Satisfies(CommodityKind.Standing, null))
				{
					return a.BuffManager.HasAnyElement(new BuffNames[] { BuffNames.Exhausted });
				}
				else
				{
					return false;
				}
			}

			public SpecialCaseAgeTests GetSpecialCaseAgeTests()
			{
				return SpecialCaseAgeTests.None;
			}
		}

	}
}
