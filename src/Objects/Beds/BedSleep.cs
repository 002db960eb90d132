using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Beds
{
	/// <summary>
	/// Sleep in a bed: the sim goes to the bed and sleeps, gaining energy at the rate of its tuning's Energy output
	/// (the rate Motive reads to balance the awake decay), until the sleep stage is done (energy restored, with some
	/// oversleep near the wakeup time) or a starving sim wakes to eat.
	/// </summary>
	public class BedSleep : Interaction<Sim, Bed>, ISleeping
	{
		public static readonly InteractionDefinition Singleton = new Definition();

		public override void ConfigureInteraction()
		{
			SleepStage stage = new SleepStage(Localization.LocalizeString("Gameplay/Objects/Beds/BedSleep:WellRestedStage"), Actor, GetCommodityUpdate(CommodityKind.Energy), true, true, true);
			Stages = new List<Stage>(new Stage[] { stage });
			ActiveStage = stage;
		}

		protected override bool Run()
		{
			if (!Actor.RouteToObjectRadius(Target, 1f))
			{
				return false;
			}
			StandardEntry();
			Target.mMade = false;
			Actor.SetIsSleeping(true);
			LightGameObject.AutoLightsOff(Actor);
			BeginCommodityUpdates();
			StartStages();
			bool success = DoLoop(ExitReason.Default, new InsideLoopFunction(SleepLoop), null);
			EndCommodityUpdates(success);
			Actor.SetIsSleeping(false);
			LightGameObject.AutoLightsOn(Actor);
			StandardExit();
			return success;
		}

		private void SleepLoop(StateMachineClient smc, LoopData loopData)
		{
			if (Actor.BuffManager.HasElement(BuffNames.Starving))
			{
				Actor.AddExitReason(ExitReason.CanceledByScript);
			}
		}

		public override void Cleanup()
		{
			Actor.SetIsSleeping(false);
			base.Cleanup();
		}

		private sealed class Definition : InteractionDefinition<Sim, Bed, BedSleep>
		{
			protected override string GetInteractionName(Sim actor, Bed target, InteractionObjectPair iop)
			{
				return "Gameplay/Objects/Beds/BedSleep:InteractionName";
			}

			protected override bool Test(Sim a, Bed target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				if (target.ActorsUsingMe.Count >= target.NumberOfSpots() || a.BuffManager.HasElement(BuffNames.Starving))
				{
					return false;
				}
				// On its own a sim goes to bed only once sleepy.
				return !isAutonomous || (a.Motives.IsSleepy() && !a.HasBuffsToPreventSleepiness());
			}
		}
	}
}
