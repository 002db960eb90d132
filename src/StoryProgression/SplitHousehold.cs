/*
 * A story action that moves one adult out of a household into a new household of their own. The
 * constructor picks a household that passes CanSplit and chooses a leaver at random from its
 * non-pregnant members who are young adults or engaged or married to another member. It then
 * builds two predicted specs: the original household without the leaver, and a new household that
 * holds only the leaver. UpdateDemographics applies these specs ahead of time. Execute creates the
 * real household and moves the leaver into it, along with any pets that match the leaver's
 * tallies. It then finds that household a virtual home, clears partner links that cross the split,
 * and sends its members home.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using static Sims3.Gameplay.StoryProgression.Demographics;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.UI.Controller;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;

namespace Sims3.Gameplay.StoryProgression
{
	internal class SplitHousehold : StoryAction
	{
		#region Factory

		private class Factory : StoryActionFactory
		{
			public override string[] GetActionKeys()
			{
				return new string[] { "Split Household" };
			}

			public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
			{
				return new SplitHousehold(tuning, actionParams);
			}
		}

		#endregion

		/// <summary>
		/// Applied instead of 1.0 when the leaver's partner still lives in the same household, so
		/// by default such a split scores a fifth as much.
		/// </summary>
		[Tunable, TunableComment("[Range: [0,Inf] Score Multiplier for splitting up partners")]
		private static float kScoreMultiplierForSplittingUpParners = 0.2f;

		private ulong mHouseholdId;
		/// <summary>
		/// Stays 0 when no candidate was found; IsValid then fails on the zero household id.
		/// </summary>
		private ulong mSimToLeaveId;
		private SimUtils.HouseholdCreationSpec mPrimaryHousehold;
		private SimUtils.HouseholdCreationSpec mSecondaryHousehold;

		protected override bool IsMajorAction { get { return true; } }

		protected SplitHousehold(ActionTuning tuning, StoryProgressionService.StoryActionCreationParams actionParams)
			: base(tuning)
		{
			Household household = SelectRandomHousehold(CanSplit, actionParams);
			if (household != null)
			{
				List<SimDescription> candidateToLeave = new List<SimDescription>();
				// A member who is both a young adult and engaged or married is added twice, so
				// that member counts twice in the random pick.
				foreach (SimDescription head in household.SimDescriptions)
				{
					if (head.IsPregnant)
					{
						continue;
					}

					if (head.YoungAdult)
					{
						candidateToLeave.Add(head);
					}

					foreach (SimDescription partnerSim in household.SimDescriptions)
					{
						Relationship rel = Relationship.Get(head, partnerSim, false);
						if (rel != null)
						{
							LongTermRelationshipTypes ltr = rel.LTR.CurrentLTR;
							if (ltr == LongTermRelationshipTypes.Fiance || ltr == LongTermRelationshipTypes.Spouse)
							{
								candidateToLeave.Add(head);
								break;
							}
						}
					}
				}

				if (candidateToLeave.Count > 0)
				{
					SimDescription simToLeave = RandomUtil.GetRandomObjectFromList(candidateToLeave);
					mHouseholdId = household.HouseholdId;
					mSimToLeaveId = simToLeave.SimDescriptionId;
					mPrimaryHousehold = SimUtils.HouseholdCreationSpec.MakeFromHousehold(household);
					mSecondaryHousehold = new SimUtils.HouseholdCreationSpec();
					mSecondaryHousehold.HouseholdName = mPrimaryHousehold.HouseholdName;
					// Matches the spec to the leaver by age, gender and given name, and moves only
					// the first match. The break right after Remove stops the foreach before the
					// list enumerator can see the change and throw. If nothing matches, the
					// secondary spec stays empty.
					foreach (SimUtils.SimCreationSpec sim in mPrimaryHousehold.Sims)
					{
						if ((sim.Age == simToLeave.Age) && (sim.Gender == simToLeave.Gender) && (sim.GivenName == simToLeave.FirstName))
						{
							mPrimaryHousehold.Sims.Remove(sim);
							mSecondaryHousehold.Sims.Add(sim);
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns kScoreMultiplierForSplittingUpParners when the leaver and their partner share
		/// the household, and 1.0 otherwise, including when the household or leaver is gone.
		/// </summary>
		public override float Multiplier()
		{
			float multi = 1.0f;
			Household household = Household.Find(mHouseholdId);
			if (null != household)
			{
				SimDescription simWhoLeaves = household.FindMember(mSimToLeaveId);
				if (null != simWhoLeaves)
				{
					if ((null != simWhoLeaves.Partner) && (household.Contains(simWhoLeaves.Partner)))
					{
						multi = kScoreMultiplierForSplittingUpParners;
					}
				}
			}
			return multi;
		}

		/// <summary>
		/// Valid while the household exists, the chosen sim is still a member, and that sim has not
		/// become pregnant.
		/// </summary>
		public override bool IsValid()
		{
			if (mHouseholdId == 0)
			{
				return false;
			}

			Household household = Household.Find(mHouseholdId);
			if (null != household)
			{
				SimDescription simWhoLeaves = household.FindMember(mSimToLeaveId);
				if (null != simWhoLeaves)
				{
					if (!simWhoLeaves.IsPregnant)
					{
						return true;
					}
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
			Household household = Household.Find(mHouseholdId);
			foreach (Demographics.Demographic demographic in demographics)
			{
				// Each demographic swaps the household for the remaining members' spec and gains
				// the leaver's spec as a new household.
				demographic.Modify(household, mPrimaryHousehold);
				demographic.Add(mSecondaryHousehold);
			}
		}

		/// <summary>
		/// Executes the action so that the outcome will be reflected in the game world.
		/// </summary>
		public override void Execute()
		{
			Household household = Household.Find(mHouseholdId);
			if (null != household)
			{
				SimDescription simWhoLeaves = household.FindMember(mSimToLeaveId);
				if (null != simWhoLeaves)
				{
					Household newHousehold = Household.Create();
					newHousehold.Name = simWhoLeaves.LastName;
					// The leaver is notified of the move before leaving the old household.
					Sims3.Gameplay.ActorSystems.MidlifeCrisisManager.OnMoved(simWhoLeaves);
					household.Remove(simWhoLeaves);
					newHousehold.Add(simWhoLeaves); // Move in first so virtual Lot data can be updated.

					// Move along pets that fit demographics better
					if (household.PetSimDescriptions.Count > 0)
					{
						// The leaver's tallies are collected into the counters named for cats, and
						// the remaining members' tallies into those named for dogs.
						int originalHouseholdCats, originalHouseholdDogs;
						int originalHouseholdCatWeight, originalHouseholdDogWeight;
						originalHouseholdCats = originalHouseholdDogs = originalHouseholdCatWeight = originalHouseholdDogWeight = 0;

						AddPet.UpdatePetWeightsForDescription(simWhoLeaves, ref originalHouseholdCats, ref originalHouseholdCatWeight);
						foreach (SimDescription simDesc in household.SimDescriptions)
						{
							AddPet.UpdatePetWeightsForDescription(simDesc, ref originalHouseholdDogs, ref originalHouseholdDogWeight);
						}

						List<SimDescription> moving = new List<SimDescription>();
						foreach (SimDescription pet in household.PetSimDescriptions)
						{
							// && binds tighter than ||, so dogs follow the weight comparison and
							// cats follow the count comparison. For example, with leaver tallies
							// of 3 and 5 against remaining tallies of 2 and 4, both dogs (5 > 4)
							// and cats (3 > 2) move.
							if ((pet.IsADogSpecies) && (originalHouseholdCatWeight > originalHouseholdDogWeight) || (pet.IsCat) && (originalHouseholdCats > originalHouseholdDogs))
							{
								moving.Add(pet);
							}

						}
						// Pets move in a second loop so that household membership does not change
						// while its pet list is being enumerated.
						foreach (SimDescription pet in moving)
						{
							household.Remove(pet);
							newHousehold.Add(pet); // Retain Pets
						}
					}

					// Called after the pets join, so the virtual home is chosen for the whole new
					// household.
					newHousehold.FindSuitableVirtualHome();
					foreach (SimDescription sim in newHousehold.AllSimDescriptions)
					{
						// Clears the partner link of any new-household member whose partner stayed
						// behind.
						if (sim.Partner != null && household.Contains(sim.Partner))
						{
							sim.Partner = null;
						}

						Sims3.Gameplay.Actors.Sim inst = sim.CreatedSim;
						if (inst != null)
						{
							// Members who are in the world get a visit situation on their current
							// lot before being sent home.
							VisitSituation.Create(inst, inst.LotCurrent);
						}
						sim.SendSimHome();
					}
				}
			}
		}

		private static bool CanSplit(Household household)
		{
			int adultCount = 0;
			int youngCount = 0;
			int pairedCount = 0;

			// Anything less than two adults cannot be split.
			// Otherwise one of the adults who is not pregnant must be a young adult or partnered.
			foreach (SimDescription adult in household.SimDescriptions)
			{
				if (adult.YoungAdultOrAbove)
				{
					++adultCount;
					if (!adult.IsPregnant)
					{
						if (adult.YoungAdult)
						{
							++youngCount;
						}

						foreach (SimDescription partnerSim in household.SimDescriptions)
						{
							Relationship rel = Relationship.Get(adult, partnerSim, false);
							if (rel != null)
							{
								LongTermRelationshipTypes ltr = rel.LTR.CurrentLTR;
								if (ltr == LongTermRelationshipTypes.Fiance || ltr == LongTermRelationshipTypes.Spouse)
								{
									++pairedCount;
									break;
								}
							}
						}
					}
				}
			}

			// For example, a married pair gives adultCount 2 and pairedCount 2, so the household
			// can split. A lone young adult with children gives adultCount 1, so it cannot.
			return (adultCount >= 2) && (youngCount > 0 || pairedCount > 0);
		}

		public override string ToString()
		{
			Household household = Household.Find(mHouseholdId);
			int primaryCount = mPrimaryHousehold != null ? mPrimaryHousehold.Sims.Count : 0;
			int secondaryCount = mPrimaryHousehold != null ? mSecondaryHousehold.Sims.Count : 0;

			// Produces text such as "<household> into 3 & 1" from the two predicted member counts.
			return base.ToString() + ": " + (household != null ? household.ToString() : "???") + " into " + primaryCount + " & " + secondaryCount;
		}
	}
}
