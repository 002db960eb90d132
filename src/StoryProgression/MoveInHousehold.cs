using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.UI.Controller;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;

namespace Sims3.Gameplay.StoryProgression
{
	/// <summary>
	/// Story action that moves a homeless household, or a household spec that does not exist yet,
	/// onto an empty residential lot.
	/// </summary>
	public class MoveInHousehold : StoryAction
	{
		#region Factory

		private class Factory : StoryActionFactory
		{
			const string kMoveInHousehold = "Move In Household";
			const string kMoveInNewHousehold = "Move In Household (new)";

			public override string[] GetActionKeys()
			{
				return new string[] { kMoveInHousehold, kMoveInNewHousehold };
			}

			public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
			{
				switch (actionParams.ActionKey)
				{
					// Keys must match GetActionKeys; any other key yields no action.
					case kMoveInHousehold:
						// The flag decides whether the constructor picks the household and lot
						// itself; the "(new)" key leaves both for PickLotForHousehold to set.
						return new MoveInHousehold(tuning, true, actionParams);
					case kMoveInNewHousehold:
						return new MoveInHousehold(tuning, false, actionParams);
				}
				return null;
			}
		}

		#endregion

		#region Lot selection helper

		private class LotHelper
		{
			int mNumMembers;
			public bool mRequireBotBed;

			public LotHelper(int numMembers, bool requireBotBed)
			{
				mNumMembers = numMembers;
				mRequireBotBed = requireBotBed;
			}

			/// <summary>
			/// Accepts only a residential lot with no household that can hold the given number of
			/// members.
			/// </summary>
			public bool SupportsHousehold(Lot lot)
			{
				// We don't want to select community lots as these can be turned to community lots at any time.
				if ((lot.Household == null) && (!lot.IsCommunityLot) && lot.CanSupportPopulation(mNumMembers, mRequireBotBed))
				{
					return true;
				}
				return false;
			}
		}

		#endregion

		public ulong HouseholdId;

		[Sims3.SimIFace.TunableAttribute]
		[Sims3.SimIFace.TunableComment("[Range: [0,Inf] Score multiplier for moving in a household that has relationships with the active household")]
		private static float kMultiplierForMovingInKnownHousehold = 2.0f;

		public bool IgnoreStoryProgressionMoveInTest = false; 	// normally, a move in is subject to the move in test.
		// This flag bypasses the move in test.  You should only set it
		// if you're moving-in one or more households that would have been
		// the result of a split

		/* For the case where we pick the entire move in, then we know up front what households we'll be trying to move in:
		 * mNewHousehold is null
		 * HouseholdId != 0
		 * 
		 * For the case where we pick just a lot to move our new household into:
		 * mNewHousehold != null
		 * HouseholdId == 0
		 * 
		 */
		private SimUtils.HouseholdCreationSpec mNewHousehold;
		private ulong mLotId;

		protected override bool IsMajorAction { get { return false; } }

		protected MoveInHousehold(ActionTuning tuning, bool pick, StoryProgressionService.StoryActionCreationParams actionParams)
			: base(tuning)
		{
			if (pick)
			{
				Household household = SelectRandomHousehold(IsHomeless, StoryProgressionService.kInvalidCreationParams);
				if (household != null)
				{
					// Bot-bed support is tried first and dropped only when no lot offers it, so a
					// household with a servo bot still finds a home.
					bool requireSlotLot = household.HasServoBot();
					LotHelper lotHelper = new LotHelper(household.NumActorMembersCountingPregnancy, requireSlotLot);
					Lot lot = LotManager.SelectRandomLotForNPCMoveIn(lotHelper.SupportsHousehold);
					if (requireSlotLot && (lot == null))
					{
						lotHelper.mRequireBotBed = false;
						lot = LotManager.SelectRandomLotForNPCMoveIn(lotHelper.SupportsHousehold);
					}
					if (lot != null)
					{
						HouseholdId = household.HouseholdId;
						mLotId = lot.LotId;
					}
				}
			}
		}

		public void PickLotForHousehold(SimUtils.HouseholdCreationSpec newHousehold)
		{
			mNewHousehold = newHousehold;

			bool requireSlotLot = newHousehold.HasServoBot();
			// The member count comes from the spec's Sims, unlike the pick path, which counts
			// pregnancies.
			LotHelper lotHelper = new LotHelper(mNewHousehold.Sims.Count, requireSlotLot);
			Lot lot = LotManager.SelectRandomLotForNPCMoveIn(lotHelper.SupportsHousehold);
			if (requireSlotLot && (lot == null))
			{
				lotHelper.mRequireBotBed = false;
				lot = LotManager.SelectRandomLotForNPCMoveIn(lotHelper.SupportsHousehold);
			}
			if (lot != null)
			{
				mLotId = lot.LotId;
			}
		}

		public void SetHouseholdId(ulong householdId)
		{
			HouseholdId = householdId;
		}

		public override float Multiplier()
		{
			float multiplier = 1.0f;
			Sim activeSim = Sim.ActiveActor;

			if (activeSim != null)
			{
				Household household = Household.Find(HouseholdId);
				if (null != household)
				{
					if (Notifications.HasSignificantRelationship(activeSim.Household, household))
					{
						multiplier = kMultiplierForMovingInKnownHousehold;
					}
				}
			}

			return multiplier;
		}

		/// <summary>
		/// Checks if the action can be executed in the current state of the game world.
		/// </summary>
		/// <remarks>
		/// To save memory, no additional state is preserved for verification. Instead the state in the game world is
		/// compared against the criteria that was used to select the parameters of the action when it was created.
		/// </remarks>
		/// <returns>
		/// True, if the action can be executed correctly. False, if one or more initial conditions do not match.
		/// </returns>
		public override bool IsValid()
		{
			// A zero lot id means no suitable lot was found; the move-in cap applies unless the
			// caller bypasses it.
			if ((mLotId == 0)
				||
				(!IgnoreStoryProgressionMoveInTest && !StoryProgressionService.AllowMoreStoryProgressionMoveIns()))
			{
				return false;
			}
			Lot lot = LotManager.GetLot(mLotId);
			// The lot must still be empty when the action runs.
			if ((lot == null) || (lot.Household != null))
			{
				return false;
			}
			//if checking for existing household
			if (HouseholdId != 0)
			{
				Household household = Household.Find(HouseholdId);
				if (null != household)
				{
					if (null == household.LotHome)
					{
						return true;
					}

				}
			}
			//if checking for new household
			if (mNewHousehold != null)
			{
				// An existing household qualifies only while still homeless; a new spec only while
				// it has no home lot.
				if (mNewHousehold.HomeLotId == 0) // If the lot is solid there is no need to redo.
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Lets the action update the query state to keep it in synch with the state in the game world as actions are simulated.
		/// </summary>
		/// <param name="demographics">The query states to manipulate to match the action changes.</param>
		public override void UpdateDemographics(IEnumerable<Demographics.Demographic> demographics)
		{
			if (mNewHousehold != null)
			{
				foreach (Demographics.Demographic demographic in demographics)
				{
					demographic.Add(mNewHousehold);
				}
			}
			else
			{
				Household household = Household.Find(HouseholdId);
				foreach (Demographics.Demographic demographic in demographics)
				{
					demographic.Add(household);
				}
			}
		}

		/// <summary>
		/// Executes the action so that the outcome will be reflected in the game world.
		/// </summary>
		public override void Execute()
		{
			// Only existing households are moved in here; for a new household spec Execute does
			// nothing.
			if (HouseholdId != 0)
			{
				Household household = Household.Find(HouseholdId);
				Lot lot = LotManager.GetLot(mLotId);
				if (lot != null)
				{
					Lot previousVirtualHome = household.VirtualLotHome;
					if (previousVirtualHome != null)
					{
						// Leaves the old virtual home first, so the household is never on two
						// homes at once.
						previousVirtualHome.VirtualMoveOut(household);
					}

					lot.MoveIn(household);
					foreach (SimDescription sim in household.AllSimDescriptions)
					{
						Sims3.Gameplay.ActorSystems.MidlifeCrisisManager.OnMoved(sim);
						sim.SendSimHome();
					}

					// Send event at end or throws an exception with the unresolved members of the household.
					EventTracker.SendEvent(new HouseholdUpdateEvent(EventTypeId.kFamilyMovedInToNewHouse, household));
				}
			}
		}

		private static bool IsHomeless(Household household)
		{
			return household.LotHome == null;
		}

		public override string ToString()
		{
			string householdName = "???";
			string lotName = "???";
			if (mNewHousehold != null && mNewHousehold.HouseholdName != null)
			{
				householdName = mNewHousehold.HouseholdName;
			}
			else if (HouseholdId != 0)
			{
				Household household = Household.Find(HouseholdId);
				if (household != null)
				{
					householdName = household.Name;
				}
			}


			Lot lot = LotManager.GetLot(mLotId);
			if (lot != null)
			{
				lotName = lot.ToString();
			}

			return base.ToString() + ": " + householdName + " into " + lotName;
		}
	}
}
