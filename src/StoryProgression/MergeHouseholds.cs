using System;
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.UI.Controller;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;

namespace Sims3.Gameplay.StoryProgression
{
	/// <summary>
	/// Story action that folds one non-active household into another, keeping the household whose
	/// home has more beds as the survivor.
	/// </summary>
	internal class MergeHouseholds : StoryAction
	{
		#region Factory

		private class Factory : StoryActionFactory
		{
			public override string[] GetActionKeys()
			{
				return new string[] { "Merge Households" };
			}

			public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
			{
				return new MergeHouseholds(tuning, actionParams);
			}
		}

		#endregion

		#region HouseholdDelegateHelper

		private class HouseholdDelegateHelper
		{
			Household mPrimaryHousehold;

			public HouseholdDelegateHelper(Household primary)
			{
				mPrimaryHousehold = primary;
			}

			/// <summary>
			/// A household can be the primary only while it has fewer than ten actor members,
			/// counting unborn babies.
			/// </summary>
			public static bool IsPrimaryValid(Household candidate)
			{
				return candidate.NumActorMembersCountingPregnancy < 10;
			}

			/// <summary>
			/// Rejects the primary itself, households the primary cannot merge with, and any
			/// household carrying a pregnancy when the primary has no home lot.
			/// </summary>
			public bool IsSecondaryValid(Household candidate)
			{
				if ((candidate != mPrimaryHousehold) && (mPrimaryHousehold.CanMergeWithHousehold(candidate, true)))
				{
					// Homeless households will not be blended with pregnancies
					if (null == mPrimaryHousehold.LotHome)
					{
						foreach (SimDescription sim in candidate.AllSimDescriptions)
						{
							if (sim.IsPregnant)
							{
								return false;
							}
						}
					}

					return true;
				}

				return false;
			}
		}

		#endregion

		[Tunable, TunableComment("[Range: [0,Inf] Score Multiplier when merging households containing partners")]
		private static float kScoreMultiplierForParners = 2.0f;
		[Tunable, TunableComment("[Range: [0,Inf] Score Multiplier for merging households containing Sims closely related to the active Sim")]
		private static float kScoreMultiplierForKnownHouseholds = 0.75f;

		private ulong mPrimaryHouseholdId;
		private ulong mSecondaryHouseholdId;
		private SimUtils.HouseholdCreationSpec mNewHousehold;

		protected override bool IsMajorAction { get { return true; } }

		protected MergeHouseholds(ActionTuning tuning, StoryProgressionService.StoryActionCreationParams actionParams)
			: base(tuning)
		{
			// Picks the secondary only after a primary is found, since its filter is bound to that
			// primary.
			Household primary = SelectRandomHousehold(HouseholdDelegateHelper.IsPrimaryValid, actionParams);
			if (null != primary)
			{
				HouseholdDelegateHelper pdh = new HouseholdDelegateHelper(primary);
				Household second = SelectRandomHousehold(pdh.IsSecondaryValid, StoryProgressionService.kInvalidCreationParams);
				if (null != second)
				{
					// A value of -1 stands for no home lot, so any housed household with at least
					// zero beds outranks a homeless one.
					int firstPop = -1;
					if (null != primary.LotHome)
					{
						Lot.LotMetrics firstMetrics = new Lot.LotMetrics();
						primary.LotHome.GetLotMetrics(ref firstMetrics);
						firstPop = firstMetrics.BedCount;
					}
					int secondPop = -1;
					if (null != second.LotHome)
					{
						Lot.LotMetrics secondMetrics = new Lot.LotMetrics();
						second.LotHome.GetLotMetrics(ref secondMetrics);
						secondPop = secondMetrics.BedCount;
					}
					
					// The household with more beds survives; on a tie, including both homeless,
					// the first pick stays primary. For example, 4 beds against 6 beds swaps the
					// roles.
					if (secondPop > firstPop)
					{
						mPrimaryHouseholdId = second.HouseholdId;
						mSecondaryHouseholdId = primary.HouseholdId;
						mNewHousehold = SimUtils.HouseholdCreationSpec.MakeFromHousehold(second);
						SimUtils.HouseholdCreationSpec tmp = SimUtils.HouseholdCreationSpec.MakeFromHousehold(primary);
						// The projected result lists the survivor's Sims followed by the other
						// household's Sims, for the demographics update.
						mNewHousehold.Sims.AddRange(tmp.Sims);
					}
					else
					{
						mPrimaryHouseholdId = primary.HouseholdId;
						mSecondaryHouseholdId = second.HouseholdId;
						mNewHousehold = SimUtils.HouseholdCreationSpec.MakeFromHousehold(primary);
						SimUtils.HouseholdCreationSpec tmp = SimUtils.HouseholdCreationSpec.MakeFromHousehold(second);
						mNewHousehold.Sims.AddRange(tmp.Sims);
					}
				}
			}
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
			// Zero ids or a missing spec mean the constructor found no pair, so the action never
			// runs.
			if ((mPrimaryHouseholdId == 0) || (mSecondaryHouseholdId == 0) || (null == mNewHousehold))
			{
				return false;
			}

			Household primaryHousehold = Household.Find(mPrimaryHouseholdId);
			Household secondaryHousehold = Household.Find(mSecondaryHouseholdId);

			// Repeats the selection rules against the live world, and also refuses either
			// household once it has become active.
			if (null != primaryHousehold && null != secondaryHousehold &&
				!primaryHousehold.IsActive && !secondaryHousehold.IsActive &&
				primaryHousehold.CanMergeWithHousehold(secondaryHousehold, true))
			{
				// Homeless households will not be blended with pregnancies
				if (null == primaryHousehold.LotHome)
				{
					foreach (SimDescription sim in secondaryHousehold.AllSimDescriptions)
					{
						if (sim.IsPregnant)
						{
							return false;
						}
					}
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// A partner pair split across the two households raises the score; each household the
		/// active Sim's household knows well lowers it. For example, 2.0 × 0.75 × 0.75 gives 1.125.
		/// </summary>
		public override float Multiplier()
		{
			float multiplier = 1.0f;

			bool halfMulti = false;
			Household primaryHousehold = Household.Find(mPrimaryHouseholdId);
			Household secondaryHousehold = Household.Find(mSecondaryHouseholdId);

			if ((primaryHousehold != null) && (secondaryHousehold != null))
			{
				// Stops at the first partner pair found, so the partner multiplier applies once at
				// most.
				foreach (SimDescription adult in primaryHousehold.SimDescriptions)
				{
					if (!adult.TeenOrBelow)
					{
						foreach (SimDescription otherAdult in secondaryHousehold.SimDescriptions)
						{
							if (!otherAdult.TeenOrBelow)
							{
								if (adult.Partner == otherAdult)
								{
									multiplier = kScoreMultiplierForParners;
									halfMulti = true;
									break;
								}
							}
						}
						
						if (halfMulti)
						{
							break;
						}
					}
				}

				Sims3.Gameplay.Actors.Sim activeSim = Sims3.Gameplay.Actors.Sim.ActiveActor;
				if (activeSim != null)
				{
					if (Notifications.HasSignificantRelationship(activeSim.Household, primaryHousehold))
					{
						multiplier *= kScoreMultiplierForKnownHouseholds;
					}

					if (Notifications.HasSignificantRelationship(activeSim.Household, secondaryHousehold))
					{
						multiplier *= kScoreMultiplierForKnownHouseholds;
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
			Household primaryHousehold = Household.Find(mPrimaryHouseholdId);
			Household secondaryHousehold = Household.Find(mSecondaryHouseholdId);
			if ((primaryHousehold == null) || (secondaryHousehold == null))
			{
				return;
			}

			// The secondary disappears from every demographic and the primary takes on the
			// combined spec.
			foreach (Demographics.Demographic demographic in demographics)
			{
				demographic.Remove(secondaryHousehold);
				demographic.Modify(primaryHousehold, mNewHousehold);
			}
		}

		/// <summary>
		/// Executes the action so that the outcome will be reflected in the game world.
		/// </summary>
		public override void Execute()
		{
			Household primaryHousehold = Household.Find(mPrimaryHouseholdId);
			Household secondaryHousehold = Household.Find(mSecondaryHouseholdId);

			if ((primaryHousehold == null) || (secondaryHousehold == null))
			{
				return;
			}

			// The secondary moves out before its members leave, so its lot is released while the
			// household still exists.
			secondaryHousehold.MoveOut();
			// Always takes index 0, because each Remove shortens the member list.
			while (secondaryHousehold.NumMembers > 0)
			{
				SimDescription description = secondaryHousehold.CurrentMembers.AllSimDescriptionList[0];

				Sims3.Gameplay.ActorSystems.MidlifeCrisisManager.OnMoved(description);

				secondaryHousehold.Remove(description);
				primaryHousehold.Add(description);
				description.SendSimHome();
			}

			foreach (Sim actor in primaryHousehold.AllActors)
			{
				// Relationships are refreshed only after every member has joined, so each actor
				// sees the full household.
				actor.UpdateMergedHouseholdRelationships();
			}

			// The emptied secondary is destroyed before the event, so listeners only see the
			// merged household.
			secondaryHousehold.Destroy();

			EventTracker.SendEvent(new HouseholdUpdateEvent(EventTypeId.kStoryProgressionMergedHouseholds, primaryHousehold)); // Send event at end or throws an exception with the unresolved members of the household.
		}

		public override string ToString()
		{
			Household primaryHousehold = Household.Find(mPrimaryHouseholdId);
			Household mSecondaryHousehold = Household.Find(mSecondaryHouseholdId);

			return base.ToString() + ": " + (null != primaryHousehold ? primaryHousehold.ToString() : "???") + " + " + (null != mSecondaryHousehold ? mSecondaryHousehold.ToString() : "???");
		}
	}
}
