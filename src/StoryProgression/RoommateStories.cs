using System;
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Academics;
using Sims3.UI.CAS;

namespace Sims3.Gameplay.StoryProgression
{
	/// <summary>
	/// Adds a roommate to Towne or University.  When one is free, this will create a new household 
	/// on an uninhabitated Apartment or Dorm lot; otherwise the roommate
	/// will move in with a sim in the world who already lives on an apartment or dorm lot.
	/// </summary>
	class AddRoommate : StoryAction
	{
		Household mHousehold;
		SimDescription mSimDescription;
		SimUtils.SimCreationSpec mSimCreationSpec;
		RoommateManager.RoommateTypes mRoommateType;
		Lot mLot;

		protected override bool IsMajorAction  { get { return false; } }

		public AddRoommate(ActionTuning tuning)
			: base(tuning)
		{
			//Find a lot that doesn't have a household on it
			foreach (Lot lot in LotManager.AllLots)
			{
				// Dorm lots are accepted only in a university world, while apartment lots are
				// accepted anywhere. The first empty match is taken, in AllLots order.
				if ((GameUtils.IsUniversityWorld() && lot.IsDormitoryLot) || lot.IsApartmentLot)
				{
					if (lot.Household == null)
					{
						mLot = lot;
						break;
					}
				}
			}

			//Find a sim that already lives on a dorm or apartment lot.
			if (mLot == null)
			{
				// This branch is reached only when there is no vacant lot. In that case mHousehold
				// is set, which tells Execute to join an existing household rather than create
				// one.
				List<Household> roommateHousholds = new List<Household>();
				foreach (Household household in Household.sHouseholdList)
				{
					if (household == null)
					{
						continue;
					}

					if (household.IsSpecialHousehold)
					{
						continue;
					}

					if (household.LotHome == null)
					{
						continue;
					}

					if (GameUtils.IsUniversityWorld())
					{
						// In a university world the active household is excluded only when it
						// lives in a dorm. An active household on an apartment lot can still
						// receive a roommate.
						if ((household.LotHome.IsDormitoryLot && household != Household.ActiveHousehold) || household.LotHome.IsApartmentLot)
						{
							roommateHousholds.Add(household);
						}
					}
					else if (household.LotHome.IsApartmentLot)
					{
						roommateHousholds.Add(household);
					}
				}

				if (roommateHousholds.Count > 0)
				{
					// When the list is empty, mLot stays null and IsValid rejects the action.
					mHousehold = RandomUtil.GetRandomObjectFromList(roommateHousholds);
					mLot = mHousehold.LotHome;
				}
			}

			//we found a lot that needs a roommate
			if (mLot != null)
			{
				// The roommate type follows the lot: sorority lots take female roommates,
				// fraternity lots take male ones, and any other lot is coed.
				if (mLot.IsSororityLot)
				{
					mRoommateType = RoommateManager.RoommateTypes.Female;
				}
				else if (mLot.IsFraternityLot)
				{
					mRoommateType = RoommateManager.RoommateTypes.Male;
				}
				else
				{
					mRoommateType = RoommateManager.RoommateTypes.Coed;
				}

				mSimCreationSpec = new SimUtils.SimCreationSpec();
				mSimCreationSpec.Age = CASAgeGenderFlags.YoungAdult;

				//create gender for roommate based on the gender of the lot.
				if (mRoommateType == RoommateManager.RoommateTypes.Male)
				{
					mSimCreationSpec.Gender = CASAgeGenderFlags.Male;
				}
				else if (mRoommateType == RoommateManager.RoommateTypes.Female)
				{
					mSimCreationSpec.Gender = CASAgeGenderFlags.Female;
				}
				else
				{
					// On a coed lot, the gender is chosen by a coin flip.
					mSimCreationSpec.Gender = RandomUtil.CoinFlip() ? CASAgeGenderFlags.Male : CASAgeGenderFlags.Female;
				}

				if (GameUtils.IsUniversityWorld())
				{
					//create background roommates as students in university world
					mSimCreationSpec.ForceToBeAcademicCareerStudent();
				}

				// Normalize runs after age, gender and student status are set, and before
				// IsRoommate is set.
				mSimCreationSpec.Normalize();
				mSimCreationSpec.IsRoommate = true;
			}
		}

		public override void UpdateDemographics(IEnumerable<Demographics.Demographic> demographics)
		{
			// This matches the conditions in IsValid, so an action that could not pick a lot adds
			// nothing.
			if (mLot != null && mSimCreationSpec != null)
			{
				foreach (Demographics.Demographic demo in demographics)
				{
					demo.Add(mSimCreationSpec);
				}
			}
		}

		public override bool IsValid()
		{
			if (mSimCreationSpec == null || mLot == null)
			{
				return false;
			}

			return true;
		}

		public override void Execute()
		{
			if (mHousehold == null)
			{
				//We didn't find a roommate to live in a dorm or apartment with
				//so we'll create a new roomate to live in a vacant apartment/dorm
				mHousehold = Household.Create();
				// A vacant lot needs a new household moved in before the sim can be added to it.
				mLot.MoveIn(mHousehold);
			}

			// Create the sim description and instantiate.
			mSimDescription = mSimCreationSpec.Instantiate();

			// Add to stuff.
			mHousehold.Add(mSimDescription);

			// Instantiate on the spec may leave the sim with no created sim in the world. In that
			// case it is placed on the household's home lot.
			if (mSimDescription.CreatedSim == null)
			{
				mSimDescription.Instantiate(mHousehold.LotHome);
			}

			mSimDescription.SendSimHome();

			if (GameUtils.IsUniversityWorld())
			{
				//if we're a university world, enroll the sim in a career if they don't have one yet.
				if (mSimDescription.OccupationAsAcademicCareer == null)
				{
					AcademicDegreeNames degree = AcademicDegreeManager.ChooseWeightRandomSuitableDegree(mSimDescription);

					uint classesPerDay = AcademicCareer.ChooseRandomCoursesPerDay();
					AcademicCareer.EnrollSimInAcademicCareer(mSimDescription, degree, classesPerDay);
				}
			}
			else
			{
				if (mSimDescription.Occupation == null)
				{
					//if we're in Towny, pick a random career if they don't have one yet.
					List<Career> validCareers = Career.ValidRabbitHoleCareers(true);
					// When there are no valid careers, the sim is left without an occupation.
					if (validCareers.Count > 0)
					{
						Career career = RandomUtil.GetRandomObjectFromList(validCareers);
						AcquireOccupationParameters occupationParams = new AcquireOccupationParameters(career.mCareerGuid, RandomUtil.GetRandomObjectFromList(career.Locations), false, false);
						mSimDescription.AcquireOccupation(occupationParams);
					}
				}
			}
		}

		public override string ToString()
		{
			// This assumes both mSimCreationSpec and mLot are set, which holds only for an action
			// that passes IsValid.
			return base.ToString() + ": " + mSimCreationSpec.ToString() + " to " + mLot.ToString();
		}

		class Factory : StoryActionFactory
		{
			public override string[] GetActionKeys()
			{
				return new string[] { "AddRoommate" };
			}

			public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
			{
				return new AddRoommate(tuning);
			}
		}
	}

	/// <summary>
	/// Moves one sim out of a non-active dorm or apartment household and into the town pool.
	/// </summary>
	class RemoveRoommate : StoryAction
	{
		/// <summary>
		/// This multiplier applies when the active sim's household has a significant relationship
		/// with the target.
		/// </summary>
		[TunableComment("[Range: [0,Inf] Score multiplier for killing a Sim that is well known by someone in the active household")]
		[Tunable]
		static float kMultiplierForRemovingKnownSim = 0.1f;

		/// <summary>
		/// With the default value of 0, a sim with the PartialFromPlayer protection flag gets a
		/// score of 0.
		/// </summary>
		[Tunable]
		[TunableComment("[Range: [0,Inf] Score multiplier for killing a Sim that is protected")]
		static float kMultuplierForRemovingProtectedSim = 0f;

		ulong mSimDescriptionId;

		protected override bool IsMajorAction { get { return true; } }

		public RemoveRoommate(ActionTuning tuning, StoryProgressionService.StoryActionCreationParams actionParams)
			: base(tuning)
		{

			SimDescription selectedTargetSimDescription = SelectTarget(actionParams);

			if (selectedTargetSimDescription != null)
			{
				mSimDescriptionId = selectedTargetSimDescription.SimDescriptionId;
			}
		}

		public override bool IsValid()
		{
			if (mSimDescriptionId == 0)
			{
				return false;
			}

			SimDescription sim = SimDescription.Find(mSimDescriptionId);
			if (sim != null)
			{
				// A sim whose household has since become the active one is rejected.
				if (!sim.Household.IsActive)
				{
					return true;
				}
			}

			return false;
		}

		public override void UpdateDemographics(IEnumerable<Demographics.Demographic> demographics)
		{
			SimDescription sim = SimDescription.Find(mSimDescriptionId);
			if (sim != null)
			{
				SimUtils.SimCreationSpec spec = SimUtils.SimCreationSpec.MakeFromSimDescription(sim);
				spec.IsRoommate = false;
				foreach (Demographics.Demographic demo in demographics)
				{
					demo.Modify(sim, spec);
				}
			}
		}

		/// <summary>
		/// The two factors compound. For example, a sim who is both known and protected gets 1 ×
		/// 0.1 × 0 = 0, and a sim who is only known gets 0.1.
		/// </summary>
		public override float Multiplier()
		{
			float multiplier = 1f;

			SimDescription sim = SimDescription.Find(mSimDescriptionId);
			if (sim != null)
			{
				Sim activeSim = Actors.Sim.ActiveActor;
				if (activeSim != null)
				{
					if (Notifications.HasSignificantRelationship(activeSim.Household, sim))
					{
						multiplier *= kMultiplierForRemovingKnownSim;
					}
				}

				if ((sim.GetMiniSimForProtection().ProtectionFlags & MiniSimDescription.ProtectionFlag.PartialFromPlayer) == MiniSimDescription.ProtectionFlag.PartialFromPlayer)
				{
					multiplier *= kMultuplierForRemovingProtectedSim;
				}
			}

			return multiplier;
		}

		public override void Execute()
		{
			SimDescription sim = SimDescription.Find(mSimDescriptionId);

			if (sim.Household != null)
			{
				// The sim is removed from the household before being put in the town pool.
				sim.Household.Remove(sim);
			}

			RoommateManager.PutRoommateInTowniePool(sim);
		}

		/// <summary>
		/// Picks a household at random first and then a member of it at random. This means a sim in
		/// a small household is more likely to be chosen than a sim in a large one.
		/// </summary>
		private SimDescription SelectTarget(StoryProgressionService.StoryActionCreationParams actionParams)
		{
			List<Household> roommateHouseholds = new List<Household>();

			//check all households to see which ones live in dorms/apartments
			//and choose a target roommate household from there.  Don't target
			//the active household.
			foreach (Household household in Household.sHouseholdList)
			{
				if (household == null)
				{
					continue;
				}

				if (household.IsSpecialHousehold)
				{
					continue;
				}

				if (household == Household.ActiveHousehold)
				{
					continue;
				}

				if (household.LotHome == null)
				{
					continue;
				}

				if (GameUtils.IsUniversityWorld())
				{
					if ((household.LotHome.IsDormitoryLot && household != Household.ActiveHousehold) || household.LotHome.IsApartmentLot)
					{
						roommateHouseholds.Add(household);
					}
				}
				else if (household.LotHome.IsApartmentLot)
				{
					roommateHouseholds.Add(household);
				}
			}

			Household selectedHousehold = null;

			if (roommateHouseholds.Count > 0)
			{
				selectedHousehold = RandomUtil.GetRandomObjectFromList(roommateHouseholds);
			}

			if (selectedHousehold != null)
			{
				// An empty household yields null, so the id stays 0.
				if (selectedHousehold.SimDescriptions.Count > 0)
				{
					return RandomUtil.GetRandomObjectFromList(selectedHousehold.SimDescriptions);
				}
			}

			return null;
		}

		public override string ToString()
		{
			SimDescription sim = SimDescription.Find(mSimDescriptionId);
			return base.ToString() + ": " + (sim != null ? sim.FullName : "???");
		}

		class Factory : StoryActionFactory
		{
			public override string[] GetActionKeys()
			{
				return new string[] { "RemoveRoommate" };
			}

			public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
			{
				return new RemoveRoommate(tuning, actionParams);
			}
		}
	}
}
