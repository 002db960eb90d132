/*
 * Adds a slide-down-the-railing interaction to spiral staircases that have a railing. Slide waits
 * its turn in the staircase's line, routes to the top entry slot unless it was created as a
 * routing transition, then plays the slide and exit animations. An animation event moves the Sim
 * to the bottom exit slot during those animations. CreateUseInteraction can swap normal stair use
 * for a Slide when a Sim starts at the top.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Abstracts
{
	public abstract class StaircaseSpiralWithRailing : StaircaseSpiral
	{
		// The railing is slid down: from where Sims step onto the stairs at the top to where they
		// step off at the bottom.
		protected const Slot kStartSlot = kEnterTop;
		protected const Slot kEndSlot = kExitBottom;

		#region Definitions
		sealed private class Slide : Interaction<Sim, StaircaseSpiralWithRailing>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			#region DefinitionClasses
			private sealed class Definition : InteractionDefinition<Sim, StaircaseSpiralWithRailing, Slide>
			{
				protected override bool Test(Sim actor,
					StaircaseSpiralWithRailing target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Children and teens can always slide; young adults and older need one of
					// kTraitsToSlideForAdults or the Blizzard buff.
					return !actor.SimDescription.YoungAdultOrAbove
						|| (actor.TraitManager.HasAnyElement(kTraitsToSlideForAdults)
						|| actor.BuffManager.HasElement(BuffNames.Blizzard));
				}
			}
			#endregion
			#region Member variables
			/// <summary>
			/// Set by CreateUseInteraction; when true, Run skips routing to kStartSlot.
			/// </summary>
			private bool mIsTransition;
			#endregion

			protected override bool Run()
			{
				// Failing to get a turn within kTimeToWaitInLine ends the interaction before
				// StandardEntry, so no animation or commodity update has started.
				if (!Target.SimLine.WaitForTurn((InteractionInstance) this, SimQueue.WaitBehavior.CutAheadOfLowerPrioritySims,
					ExitReason.Default, kTimeToWaitInLine))
				{
					return false;
				}
				if (!mIsTransition && !Actor.RouteToSlotAndCheckInUse(Target, kStartSlot))
				{
					return false;
				}
				StandardEntry();
				BeginCommodityUpdates();
				EnterStateMachine("SpiralStaircase", "Enter", "x");
				// Registered before the animations play, so the handler is in place when they
				// raise event 103.
				AddSynchronousOneShotScriptEventHandler(103u, OnAnimationEvent);
				SetActor("stairs", Target);
				AnimateSim("Slide");
				AnimateSim("Exit");
				EndCommodityUpdates(true);
				StandardExit();

				return true;
			}
			private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
			{
				switch (evt.EventId)
				{
					case 103u:
						// Snaps the Sim to the bottom exit slot's position and facing, so the
						// slide ends there rather than at the top.
						Actor.SetPosition(Target, kEndSlot);
						Actor.SetForward(Target.GetForwardOfSlot(kEndSlot));
						break;
				}
			}

			public bool IsTransition
			{
				set
				{
					mIsTransition = value;
				}
			}
		}
		#endregion

		[Tunable]
		[TunableComment("Range:  TraitNames[]  Description:  Traits requried by YAE to be able to slide down")]
		static TraitNames[] kTraitsToSlideForAdults = new TraitNames[] { TraitNames.Daredevil, TraitNames.Childish };

		[Tunable]
		[TunableComment("Range:  TraitNames[]  Description:  Traits required to automatically slilde when routing")]
		static TraitNames[] kSlideAsRouteTraits = new TraitNames[] { TraitNames.Daredevil };

		[Tunable]
		[TunableComment("Range:  0 - 1  Description:  The chance that a Sim will slide instead of using the stairs normally")]
		static float kSlideAsRouteChance = 0.25f;

		#region Methods
		public override void OnStartup()
		{
		    base.OnStartup();
		    AddInteraction(Slide.Singleton);
		}

		protected StaircaseSpiralWithRailing()
		{
		}

		protected override InteractionInstance CreateUseInteraction(Sim actor, Slot startSlot, Slot endSlot)
		{
			// The chance roll comes before the age and trait check, so with default tuning an
			// eligible Daredevil teen slides on about one in four uses that start at the top.
			if ((startSlot == kStartSlot) && RandomUtil.RandomChance01(kSlideAsRouteChance))
			{
				if (actor.SimDescription.TeenOrBelow && actor.TraitManager.HasAnyElement(kSlideAsRouteTraits))
				{
					// The slide inherits the priority, autonomy and cancellability of the Sim's
					// running interaction.
					InteractionInstance parent = actor.InteractionQueue.RunningInteraction;
					Slide slide = Slide.Singleton.CreateInstance(this, actor, parent.GetPriority(),
						parent.Autonomous, parent.CancellableByPlayer) as Slide;
					
					slide.IsTransition = true;

					return slide;
				}
			}

		    // Any other start slot, failed roll or ineligible Sim uses the stairs normally.
		    return base.CreateUseInteraction(actor, startSlot, endSlot);
		}
		#endregion
	}
}
