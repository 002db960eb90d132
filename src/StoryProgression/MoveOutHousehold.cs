/*
 * A story action that takes a housed household off its lot and gives it a virtual home instead.
 * The constructor picks a random household that passes CanMoveOut, then stores its id and a
 * snapshot spec with no home lot, which describes the predicted result. IsValid and Multiplier
 * look the household up again by id when the action is weighed. UpdateDemographics swaps the
 * household for that homeless spec so later queries see the move before it happens. Execute then
 * does the move itself and fires the moved-out event last.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.UI.Controller;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;

namespace Sims3.Gameplay.StoryProgression
{
	internal class MoveOutHousehold : StoryAction
	{
		#region Factory

		/// <summary>
		/// Registers a single key, so CreateAction builds a MoveOutHousehold without reading the
		/// key.
		/// </summary>
		private class Factory : StoryActionFactory
		{
			public override string[] GetActionKeys()
			{
				return new string[] { "Move Out Household" };
			}

			public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
			{
				return new MoveOutHousehold(tuning, actionParams);
			}
		}

		#endregion

		/// <summary>
		/// The two factors multiply together. A household that is both known to the active
		/// household and protected scores 1.0 * 0.33 * 0.25 = 0.0825 of its base.
		/// </summary>
		[Tunable, TunableComment("[Range: [0,Inf] Score multiplier for moving out a household that has relationships with the active household")]
		private static float kMultiplierForMovingOutKnownHousehold = 0.33f;
		[Tunable, TunableComment("[Range: [0,Inf] Score multiplier for moving out a household that is protected")]
		private static float kMultiplierForMovingOutProtectedHousehold = 0.25f;

		/// <summary>
		/// Stays 0 and the spec stays null when the constructor finds no household that passes
		/// CanMoveOut.
		/// </summary>
		private ulong mHouseholdId;
		private SimUtils.HouseholdCreationSpec mHouseholdSpec;

		protected override bool IsMajorAction { get { return true; } }

		protected MoveOutHousehold(ActionTuning tuning, StoryProgressionService.StoryActionCreationParams actionParams)
			: base(tuning)
		{
			Household household = SelectRandomHousehold(CanMoveOut, actionParams);
			if (household != null)
			{
				mHouseholdId = household.HouseholdId;
				mHouseholdSpec = SimUtils.HouseholdCreationSpec.MakeFromHousehold(household);
				// The snapshot is cleared of its home lot so that UpdateDemographics records the
				// household as homeless.
				mHouseholdSpec.HomeLotId = 0;
			}
		}

		/// <summary>
		/// Valid while the household still exists and still has a real home lot.
		/// </summary>
		public override bool IsValid()
		{
			Household household = Household.Find(mHouseholdId);
			if (household != null)
			{
				// If there is no home maybe they proceeded to get evicted already and you shouldn't reevaluate.
				if (null != household.LotHome)
				{
					return true;
				}
			}

			return false;
		}

		public override float Multiplier()
		{
			float multiplier = 1.0f;
			Household household = Household.Find(mHouseholdId);
			if (null != household)
			{
				Sim activeSim = Sim.ActiveActor;
				if ((null != activeSim) && (Notifications.HasSignificantRelationship(activeSim.Household, household)))
				{
					multiplier *= kMultiplierForMovingOutKnownHousehold;
				}

				// The break applies the protection factor once, however many members are
				// protected.
				foreach (SimDescription sim in household.AllSimDescriptions)
				{
					// Every bit of PartialFromPlayer must be set in the member's protection flags
					// for the test to pass.
					if ((sim.GetMiniSimForProtection().ProtectionFlags & MiniSimDescription.ProtectionFlag.PartialFromPlayer) == MiniSimDescription.ProtectionFlag.PartialFromPlayer)
					{
						multiplier *= kMultiplierForMovingOutProtectedHousehold;
						break;
					}
				}
			}

			return multiplier;
		}

		/// <summary>
		/// Lets the action update the query state to keep it in synch with the state in the game world as actions are simulated.
		/// </summary>
		/// <param name="demographics">The query states to manipulate to match the action changes.</param>
		public override void UpdateDemographics(IEnumerable<Demographics.Demographic> demographics)
		{
			Household household = Household.Find(mHouseholdId);
			if (household == null)
			{
				return;
			}

			foreach (Demographics.Demographic demographic in demographics)
			{
				// Replaces this household's entry in each demographic with the homeless snapshot.
				demographic.Modify(household, mHouseholdSpec);
			}
		}

		/// <summary>
		/// Executes the action so that the outcome will be reflected in the game world.
		/// </summary>
		public override void Execute()
		{
			Household household = Household.Find(mHouseholdId);
			if (household != null)
			{
				// The household leaves its lot first, then receives a virtual home, before its
				// members are sent home.
				household.MoveOut();
				household.FindSuitableVirtualHome();
				foreach (SimDescription sim in household.AllSimDescriptions)
				{
					Sims3.Gameplay.ActorSystems.MidlifeCrisisManager.OnMoved(sim);
					sim.SendSimHome();
				}

				// Send event at end or throws an exception with the unresolved members of the household.
				EventTracker.SendEvent(new HouseholdUpdateEvent(EventTypeId.kFamilyMovedOutOfHouse, household));
			}
		}

		/// <summary>
		/// Accepts only households whose home lot exists and is not a dormitory, and only if no
		/// member is pregnant, whatever the member's age.
		/// </summary>
		private static bool CanMoveOut(Household household)
		{
			if (household.LotHome != null && !household.LotHome.IsDormitoryLot)
			{
				foreach (SimDescription adult in household.AllSimDescriptions)
				{
					if (adult.IsPregnant)
					{
						return false;
					}
				}

				return true;
			}

			return false;
		}

		public override string ToString()
		{
			Household household = Household.Find(mHouseholdId);

			// Prints "???" when the household can no longer be found.
			return base.ToString() + ": " + (household != null ? household.Name : "???");
		}
	}
}
