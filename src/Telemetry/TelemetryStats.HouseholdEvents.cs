/*
 * Gathers household and gameplay statistics for telemetry. Event handlers return a ListenerAction
 * and filter each event, mostly on whether the acting Sim is selectable. They then either bump a
 * counter directly or pass the event's subject to a public Report method, which updates counters,
 * timers and keyed tallies shared across the class. Several tally dictionaries are allocated
 * lazily by the handler that first fills them, so they stay null until that event fires. Household
 * selection snapshots each member's starting skill, career and celebrity state into separate
 * per-Sim dictionaries.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Sims3.Gameplay.Telemetry
{
	public partial class TelemetryStats
	{
		/// <summary>
		/// Splits a message into chunks of at most 15 characters, marking each break with "~" at
		/// the end of one chunk and the start of the next. The recursive call always gets exactly
		/// 15 characters, so it skips the loop and logs directly. A 30-character string logs
		/// characters 0–13 plus "~", then "~" plus characters 14–26 plus "~", then "~" plus
		/// characters 27–29. Middle chunks therefore carry 13 real characters.
		/// </summary>
		private static void LogTelemetryEvent(TelemetryGroupId groupId, string telString)
        {
			while (telString.Length > 15)
			{
				TelemetryStats.LogTelemetryEvent(groupId, telString.Substring(0, 14) + "~");
				telString = "~" + telString.Substring(14);
			}
			OnlineFeatures.LogTelemetryEvent(TelemetryStats.kTelemetryModule, groupId, telString);
		}

		/// <summary>
		/// A Sim counts only when it is present and player-controllable; a null actor yields false
		/// instead of throwing.
		/// </summary>
		private bool IsValidActor(IActor actor)
        {
			return actor != null && actor.IsSelectable;
		}
		private void Dump(string fileName)
        {
			return;
		}

		/// <summary>
		/// Stops every session-wide mode, camera and panel timer and the riding timer, then
		/// delegates the age and species timers.
		/// </summary>
		private void StopAllTimers()
		{
            mTimerUpTime.Stop();
            mTimerSpentAtHome.Stop();
            mTimerBuildBuyMode.Stop();
            mTimerBuildMode.Stop();
            mTimerLiveMode.Stop();
            mTimerCasMode.Stop();
            mTimerEditTown.Stop();
            mTimerCameraNear.Stop();
            mTimerCameraMedium.Stop();
            mTimerCameraFar.Stop();
            mTimerMotivePanel.Stop();
            mTimeInRidingPosture.Stop();
            this.StopAllAgeSpeciesTimers();
        }

		/// <summary>
		/// Covers the seven human age timers plus every per-age entry in mPetTimers, each of which
		/// stops its own timers.
		/// </summary>
		private void StopAllAgeSpeciesTimers()
		{
            mTimeControllingBaby.Stop();
            mTimeControllingToddler.Stop();
            mTimeControllingChild.Stop();
            mTimeControllingTeen.Stop();
            mTimeControllingYoungAdult.Stop();
            mTimeControllingAdult.Stop();
            mTimeControllingElder.Stop();
			foreach (KeyValuePair<CASAgeGenderFlags, TelemetryStats.PetTimer> key in mPetTimers)
			{
                key.Value.StopAllTimers();
			}
		}

		public void ReportBirth()
        {
            mBirthCount++;
		}

		/// <summary>
		/// Keep leaves the listener registered, so every later birth is also seen. Births where the
		/// actor is not selectable are ignored.
		/// </summary>
		private ListenerAction OnBirth(Event e)
        {
            if (this.IsValidActor(e.Actor))
            {
                this.ReportBirth();
            }
			return ListenerAction.Keep;
        }

		public void ReportSelectableSimDeath()
		{
            mSelectableSimDeathCount++;
		}

		/// <summary>
		/// The overall death counter rises for every event, but the per-death-type tally is updated
		/// only when the dead Sim's actor is selectable.
		/// </summary>
		private ListenerAction OnSelectableSimDeath(Event e)
		{
			this.ReportSelectableSimDeath();
			SimDescriptionEvent simDescriptionEvent = e as SimDescriptionEvent;
			if (simDescriptionEvent.Actor.IsSelectable)
			{
				SimDescription.DeathType deathStyle = simDescriptionEvent.SimDescription.DeathStyle;
				// Seeding the key with 0 before incrementing makes a first-seen death type end at
				// 1. The same pattern is used for the other tallies here.
				if (!mDeathTypeCounts.ContainsKey(deathStyle))
				{
					mDeathTypeCounts.Add(deathStyle, 0);
				}
				mDeathTypeCounts[deathStyle]++;
			}
			return ListenerAction.Keep;
		}

		/// <summary>
		/// For every Sim description in the household, adds one to the age, gender and species
		/// tallies. It adds one per trait the Sim has and one per CAS part in every outfit. The
		/// household size lists use the SimDescriptions and PetSimDescriptions counts, not
		/// AllSimDescriptions.
		/// </summary>
		public void ReportHouseholdCreation(Household household)
		{
			foreach (SimDescription simDescription in household.AllSimDescriptions)
			{
				if (!mAges.ContainsKey(simDescription.Age))
				{
					mAges.Add(simDescription.Age, 0);
				}
				mAges[simDescription.Age]++;
				if (!mGenders.ContainsKey(simDescription.Gender))
				{
					mGenders.Add(simDescription.Gender, 0);
				}
				mGenders[simDescription.Gender]++;
				if (!mSpecies.ContainsKey(simDescription.Species))
				{
					mSpecies.Add(simDescription.Species, 0);
				}
				mSpecies[simDescription.Species]++;
				foreach (Trait trait in simDescription.TraitManager.List)
				{
					if (!mTraits.ContainsKey(trait.Guid))
					{
						mTraits.Add(trait.Guid, 0);
					}
					mTraits[trait.Guid]++;
				}
                // Null outfit categories are skipped. Each non-null entry is treated as an
                // ArrayList of outfits, and a part worn in three outfits adds 3 to its key.
                foreach (OutfitCategories outfitCategories in simDescription.Outfits.Keys)
                {
					if (simDescription.Outfits[outfitCategories] != null)
					{
						foreach (SimOutfit simOutfit in (simDescription.Outfits[outfitCategories] as ArrayList))
						{
							foreach (CASPart casPart in simOutfit.Parts)
							{
								if (!mParts.ContainsKey(casPart.Key))
								{
									mParts.Add(casPart.Key, 0);
								}
								mParts[casPart.Key]++;
							}
						}
					}
				}
			}
			// Appends one entry per created household, so these lists grow with every household
			// made during the session.
			mNumberOfSimsInHouseHold.Add(household.SimDescriptions.Count);
			mNumberOfPetsInHouseHold.Add(household.PetSimDescriptions.Count);
		}

		private ListenerAction OnHouseholdCreated(Event e)
		{
			this.ReportHouseholdCreation((e as HouseholdUpdateEvent).Household);
			return ListenerAction.Keep;
		}

		/// <summary>
		/// Replaces the skill and career snapshots wholesale, so only the latest selected
		/// household's members stay in them. Celebrity levels are never cleared and are added only
		/// when absent. A Sim's first recorded level therefore survives later selections.
		/// </summary>
		public void ReportHouseholdSelection(Household household)
		{
            mNumberOfSimsInSelectedHousehold = household.CurrentMembers.Count;
            mInitialSkillState.Clear();
            mInitialCareerState.Clear();
			foreach (SimDescription simDescription in household.SimDescriptions)
			{
				ulong simDescriptionId = simDescription.SimDescriptionId;
				PairedListDictionary<SkillNames, TelemetryStats.LevelPointPair> skillStates = new PairedListDictionary<SkillNames, TelemetryStats.LevelPointPair>();
                // A fresh dictionary is stored under each Sim's id before it is filled,
                // overwriting any earlier snapshot for that Sim.
                mInitialSkillState[simDescriptionId] = skillStates;
				foreach (Skill skill in simDescription.SkillManager.List)
				{
                    skillStates[skill.Guid] = new TelemetryStats.LevelPointPair(skill.SkillLevel, skill.SkillPoints);
				}
				PairedListDictionary<OccupationNames, TelemetryStats.LevelPointPair> careerStates = new PairedListDictionary<OccupationNames, TelemetryStats.LevelPointPair>();
                mInitialCareerState[simDescriptionId] = careerStates;
				foreach (Career career in simDescription.CareerManager.AllCareers)
				{
                    // Careers pair the career level with the performance value in the same
                    // LevelPointPair type used for skill level and points.
                    careerStates[career.Guid] = new TelemetryStats.LevelPointPair(career.CareerLevel, career.Performance);
				}
				if (!mInitialCelebrityLevels.ContainsKey(simDescription.SimDescriptionId))
				{
                    mInitialCelebrityLevels.Add(simDescription.SimDescriptionId, simDescription.CelebrityLevel);
				}
			}
		}

		private ListenerAction OnHouseholdSelected(Event e)
		{
			this.ReportHouseholdSelection((e as HouseholdUpdateEvent).Household);
			return ListenerAction.Keep;
		}

		/// <summary>
		/// Remove unregisters this listener after its first call, so the flag records only whether
		/// the shortcut was ever used, not how often.
		/// </summary>
		private ListenerAction OnGoHomeClicked(Event e)
		{
			mGoHomeShortcutUsed = true;
			return ListenerAction.Remove;
		}

		/// <summary>
		/// Counts how often each lot id is chosen; targets that are not lots are ignored. Starting
		/// a new key at 1 gives the same result as the seed-at-0-then-increment pattern used
		/// elsewhere.
		/// </summary>
		private ListenerAction OnLotChosenForActiveHousehold(Event e)
		{
			Lot lot = e.TargetObject as Lot;
			if (lot != null)
			{
                Lazy.Allocate<Dictionary<ulong, int>>(ref mChosenLotCounts);
				if (!mChosenLotCounts.ContainsKey(lot.LotId))
				{
                    mChosenLotCounts.Add(lot.LotId, 1);
				}
				else
				{
					mChosenLotCounts[lot.LotId]++;
				}
			}
			return ListenerAction.Keep;
		}

		/// <summary>
		/// Per-service-type hire count; a type is added on its first hire.
		/// </summary>
		public void ReportServiceHire(ServiceType type)
		{
            if (!mServiceHireCounts.ContainsKey(type))
			{
                mServiceHireCounts.Add(type, 0);
			}
			mServiceHireCounts[type]++;
		}

		private ListenerAction OnServiceHire(Event e)
        {
			ServiceRequestEvent serviceRequestEvent = e as ServiceRequestEvent;
            if (this.IsValidActor(serviceRequestEvent.Actor))
            {
				this.ReportServiceHire(serviceRequestEvent.Service.ServiceType);
			}
			return ListenerAction.Keep;
		}

		private ListenerAction OnChildTakenBySocialWorker(Event e)
		{
            mChildrenTakenBySocialWorker++;
			return ListenerAction.Keep;
		}

		private ListenerAction OnPetTakenBySocialWorker(Event e)
		{
            mPetTakenBySocialWorker++;
			return ListenerAction.Keep;
		}

		/// <summary>
		/// Events of any other type are ignored before the dictionary is allocated, so it stays
		/// null until a real sign-up arrives.
		/// </summary>
		private ListenerAction OnSignedUpForAfterschoolActivity(Event e)
		{
			if (!(e is AfterschoolActivityEvent))
			{
				return ListenerAction.Keep;
			}
            Lazy.Allocate<Dictionary<AfterschoolActivityType, int>>(ref mAfterSchoolActivityCounts);
			AfterschoolActivityType activityType = (e as AfterschoolActivityEvent).ActivityType;
            if (!mAfterSchoolActivityCounts.ContainsKey(activityType))
			{
                mAfterSchoolActivityCounts.Add(activityType, 0);
			}
			mAfterSchoolActivityCounts[activityType]++;
			return ListenerAction.Keep;
		}

		private ListenerAction OnPrankPulled(Event e)
        {
            mPranksPulled++;
			return ListenerAction.Keep;
		}

		private ListenerAction OnHouseholdMoved(Event e)
		{
            mHouseholdMoved++;
			return ListenerAction.Keep;
		}

		/// <summary>
		/// Either the rider or the horse must be the active Sim, and both must be Sims. Mounting
		/// starts the shared riding timer and dismounting stops it; other event ids fall through
		/// without effect.
		/// </summary>
		private ListenerAction OnSimMountDismountHorse(Event e)
		{
            Sim actor = e.Actor as Sim;
            Sim target = e.TargetObject as Sim;
            if (actor == null || target == null)
            {
				return ListenerAction.Keep;
			}
            if (!actor.IsActiveSim && !target.IsActiveSim)
            {
				return ListenerAction.Keep;
			}
			switch (e.Id)
			{
			case EventTypeId.kSimMountsHorse:
                mTimeInRidingPosture.Start();
				break;
			case EventTypeId.kSimDismountsHorse:
                mTimeInRidingPosture.Stop();
                break;
			}
			return ListenerAction.Keep;
		}

		private ListenerAction OnLoginDialogCancel(Event e)
		{
            mLoginDialogCancelClicked++;
			return ListenerAction.Keep;
		}

		private ListenerAction OnLoginDialogOk(Event e)
		{
            mLoginDialogOKClicked++;
			return ListenerAction.Keep;
		}

		private ListenerAction OnBuyFeaturedItem(Event e)
		{
            mBuyFeaturedItemClicked++;
			return ListenerAction.Keep;
		}

		private ListenerAction OnBuyFeaturedItemDialogCanceled(Event e)
		{
            mBuyFeaturedItemDialogCanceled++;
			return ListenerAction.Keep;
		}

		private ListenerAction OnBuyFeaturedItemSuccess(Event e)
		{
            mBuyFeaturedItemSuccess++;
			return ListenerAction.Keep;
		}

		private ListenerAction OnBuyFeaturedItemNotEnoughSimPoints(Event e)
		{
            mBuyFeaturedItemNotEnoughSimPoints++;
			return ListenerAction.Keep;
		}

		private ListenerAction OnBuyFeaturedItemAlreadyOwned(Event e)
		{
            mBuyFeaturedItemAlreadyOwned++;
			return ListenerAction.Keep;
		}

		private ListenerAction OnBuyFeaturedItemUnknownFailure(Event e)
		{
            mBuyFeaturedItemUnknownFailure++;
			return ListenerAction.Keep;
		}

		private ListenerAction OnBuySimPointsOk(Event e)
		{
            mBuySimPointsOkClicked++;
			return ListenerAction.Keep;
		}

		private ListenerAction OnBuySimPointsCanceled(Event e)
		{
            mBuySimPointsCancelClicked++;
			return ListenerAction.Keep;
		}

		/// <summary>
		/// Clicks are tallied by the item's OFBId. Events without an item, or whose item has a null
		/// or empty id, are ignored.
		/// </summary>
		private ListenerAction OnFeaturedItemClicked(Event e)
		{
			FeaturedItemEvent featuredItemEvent = e as FeaturedItemEvent;
			if (featuredItemEvent != null && featuredItemEvent.mItem != null)
			{
				string oFBId = featuredItemEvent.mItem.OFBId;
				if (!string.IsNullOrEmpty(oFBId))
				{
                    Lazy.Allocate<Dictionary<string, int>>(ref mFeaturedItemsClicked);
					if (!mFeaturedItemsClicked.ContainsKey(oFBId))
					{
                        mFeaturedItemsClicked.Add(oFBId, 0);
					}
					mFeaturedItemsClicked[oFBId]++;
				}
			}
			return ListenerAction.Keep;
		}

		/// <summary>
		/// Same keying and filtering as the click handler, but into the separate viewed tally.
		/// </summary>
		private ListenerAction OnFeaturedItemViewed(Event e)
		{
			FeaturedItemEvent featuredItemEvent = e as FeaturedItemEvent;
			if (featuredItemEvent != null && featuredItemEvent.mItem != null)
			{
				string oFBId = featuredItemEvent.mItem.OFBId;
				if (!string.IsNullOrEmpty(oFBId))
				{
                    Lazy.Allocate<Dictionary<string, int>>(ref mFeaturedItemsViewed);
					if (!mFeaturedItemsViewed.ContainsKey(oFBId))
					{
                        mFeaturedItemsViewed.Add(oFBId, 0);
					}
					mFeaturedItemsViewed[oFBId]++;
				}
			}
			return ListenerAction.Keep;
		}

		private ListenerAction OnPetAdopted(Event e)
		{
            mNumPetsAdopted++;
			return ListenerAction.Keep;
		}

		private ListenerAction OnPetPutUpForAdoption(Event e)
		{
            mPetPutUpForAdoption++;
			return ListenerAction.Keep;
		}

		private ListenerAction OnPetHadOffspring(Event e)
		{
            mPetHadOffspring++;
			return ListenerAction.Keep;
		}

		/// <summary>
		/// Gains, losses and reinforcements each use their own lazily created per-trait dictionary.
		/// Events of another type leave it unallocated.
		/// </summary>
		private ListenerAction OnReinforcementTraitGain(Event e)
		{
			TraitGainedReinforcementEvent traitGainedReinforcementEvent = e as TraitGainedReinforcementEvent;
			if (traitGainedReinforcementEvent == null)
			{
				return ListenerAction.Keep;
			}
            Lazy.Allocate<Dictionary<TraitNames, int>>(ref mGainReinforcementTrait);
			TraitNames traitName = traitGainedReinforcementEvent.TraitName;
            if (!mGainReinforcementTrait.ContainsKey(traitName))
			{
                mGainReinforcementTrait.Add(traitName, 0);
			}
			mGainReinforcementTrait[traitName]++;
			return ListenerAction.Keep;
		}

		private ListenerAction OnReinforcementTraitLoss(Event e)
		{
			TraitLoseReinforcementEvent traitLoseReinforcementEvent = e as TraitLoseReinforcementEvent;
			if (traitLoseReinforcementEvent == null)
			{
				return ListenerAction.Keep;
			}
            Lazy.Allocate<Dictionary<TraitNames, int>>(ref mLoseReinforcementTrait);
			TraitNames traitName = traitLoseReinforcementEvent.TraitName;
            if (!mLoseReinforcementTrait.ContainsKey(traitName))
			{
                mLoseReinforcementTrait.Add(traitName, 0);
			}
			mLoseReinforcementTrait[traitName]++;
			return ListenerAction.Keep;
		}

		private ListenerAction OnTraitReinforced(Event e)
		{
			TraitReinforcedEvent traitReinforcedEvent = e as TraitReinforcedEvent;
			if (traitReinforcedEvent == null)
			{
				return ListenerAction.Keep;
			}
            Lazy.Allocate<Dictionary<TraitNames, int>>(ref mTraitReinforced);
			TraitNames traitName = traitReinforcedEvent.TraitName;
            if (!mTraitReinforced.ContainsKey(traitName))
			{
                mTraitReinforced.Add(traitName, 0);
			}
			mTraitReinforced[traitName]++;
			return ListenerAction.Keep;
		}

		/// <summary>
		/// The tally key is the string form of the object looked up again by its ObjectId, so
		/// objects with the same string form share one count. The overall purchase count always
		/// rises. The furnished-lot count rises only when an active lot exists and was bought
		/// furnished.
		/// </summary>
		public void ReportObjectPurchase(IGameObject obj)
        {
			string objectName = ((IScriptObject)obj).ObjectId.ObjectFromId<IGameObject>().ToString();
            if (!mObjectPurchaseCounts.ContainsKey(objectName))
			{
                mObjectPurchaseCounts.Add(objectName, 0);
			}
			mObjectPurchaseCounts[objectName]++;
			mObjectPurchaseCount++;
            if (LotManager.ActiveLot != null && LotManager.ActiveLot.WasPurchasedFurnished)
			{
                mObjectPurchaseOnFurnishedLotCount++;
			}
		}

		/// <summary>
		/// Counts only purchases whose actor is the very object currently selected, compared by
		/// reference through the object casts.
		/// </summary>
		private ListenerAction OnObjectPurchased(Event e)
        {
            if ((object)e.Actor == (object)PlumbBob.SelectedActor)
            {
				this.ReportObjectPurchase(e.TargetObject);
			}
			return ListenerAction.Keep;
		}

		/// <summary>
		/// Edit-town purchases have no actor filter, so every event is reported.
		/// </summary>
		private ListenerAction OnObjectPurchasedInEditTownMode(Event e)
		{
			this.ReportObjectPurchase(e.TargetObject);
			return ListenerAction.Keep;
		}

        /// <summary>
        /// Objects that are not rocks, gems or metals are ignored. The rest are tallied by their
        /// Guid converted to ulong.
        /// </summary>
        public void ReportCollectedRock(IGameObject obj)
        {
			RockGemMetalBase rockGemMetalBase = obj as RockGemMetalBase;
            if (rockGemMetalBase == null)
            {
				return;
            }
            ulong rockId = (ulong)rockGemMetalBase.Guid;
            if (!mCollectedRockCounts.ContainsKey(rockId))
            {
                mCollectedRockCounts.Add(rockId, 0);
            }
            mCollectedRockCounts[rockId]++;
        }

		private ListenerAction OnCollectedRock(Event e)
        {
            if (this.IsValidActor(e.Actor))
            {
				this.ReportCollectedRock(e.TargetObject);
			}
			return ListenerAction.Keep;
		}

		/// <summary>
		/// Objects without an insect are ignored; the insect type, converted to ulong, is the tally
		/// key.
		/// </summary>
		public void ReportCaughtBug(IGameObject obj)
		{
			IHazInsect hazInsect = obj as IHazInsect;
			if (hazInsect == null)
			{
				return;
			}
            ulong insectId = (ulong)hazInsect.InsectType;
            if (!mCaughtBugCounts.ContainsKey(insectId))
            {
                mCaughtBugCounts.Add(insectId, 0);
            }
            mCaughtBugCounts[insectId]++;
        }

		private ListenerAction OnCaughtBug(Event e)
        {
            if (this.IsValidActor(e.Actor))
            {
				this.ReportCaughtBug(e.TargetObject);
			}
			return ListenerAction.Keep;
		}

		/// <summary>
		/// Only a single total is kept, not a per-relic breakdown. The handler below passes every
		/// event through without an actor check.
		/// </summary>
		public void ReportCollectedRelic(IGameObject obj)
		{
			IRelic relic = obj as IRelic;
			if (relic == null)
			{
				return;
			}
            mCollectedRelicCount++;
		}

		private ListenerAction OnCollectedRelic(Event e)
		{
			this.ReportCollectedRelic(e.TargetObject);
			return ListenerAction.Keep;
		}

		private ListenerAction OnMagicGnomeCreated(Event e)
		{
            mMagicGnomesCollected++;
			return ListenerAction.Keep;
		}

		/// <summary>
		/// Counts how many times each occupation was chosen across all selectable Sims.
		/// </summary>
		public void ReportCareerSelection(Occupation career)
        {
            if (!mCareerSelections.ContainsKey(career.Guid))
            {
                mCareerSelections.Add(career.Guid, 0);
            }
            mCareerSelections[career.Guid]++;
        }

		private ListenerAction OnCareerSelected(Event e)
        {
			CareerEvent careerEvent = e as CareerEvent;
            if (this.IsValidActor(careerEvent.Actor))
            {
				this.ReportCareerSelection(careerEvent.Career);
			}
			return ListenerAction.Keep;
		}

		/// <summary>
		/// Nested map from occupation Guid to Sim id to level. Each call overwrites, so it holds
		/// the latest level, not a count. A Sim promoted to level 3 and then 4 in one occupation
		/// stores 4. A null occupation is ignored.
		/// </summary>
		public void ReportCareerLevelUp(Occupation occupation)
		{
            if (occupation != null)
            {
                if (!mCareerLevels.ContainsKey(occupation.Guid))
                {
                    mCareerLevels.Add(occupation.Guid, new Dictionary<ulong, int>());
                }
                mCareerLevels[occupation.Guid][occupation.OwnerDescription.SimDescriptionId] = occupation.Level;
            }
		}

		/// <summary>
		/// Reads the actor's current occupation at the time the event is handled.
		/// </summary>
		private ListenerAction OnCareerLevelUp(Event e)
        {
            if (this.IsValidActor(e.Actor))
            {
				this.ReportCareerLevelUp(e.Actor.CareerManager.Occupation);
			}
			return ListenerAction.Keep;
		}
	}
}
