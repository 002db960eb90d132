/*
 * Gathers per-session gameplay statistics on TelemetryStats. It keeps counts keyed by skill, job,
 * boarding school type, venue, cheat, buff, rabbit hole, opportunity and service topic, and it
 * starts and stops timers for game modes, time at home, and the age or species the player
 * controls. Most entry points are event listeners that return ListenerAction.Keep so they stay
 * subscribed. Several of them filter the event and then pass it to a public Report method, which
 * can also be called directly. The timers are shared state: entering a sub-state starts a timer,
 * leaving it stops the same timer, and the age and species timers are all stopped before a new one
 * starts.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ChildAndTeenUpdates;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Telemetry
{
	public partial class TelemetryStats
	{
		/// <summary>
		/// Keeps only the latest level for each sim and skill. The outer key is the skill Guid and
		/// the inner key is the sim description id, so a sim going from level 3 to 4 overwrites 3
		/// with 4 instead of adding an entry.
		/// </summary>
		public void ReportSkillAcquiredOrLeveledUp(Skill skill)
		{
			// The inner map is created on the first report for a skill so that the indexer
			// assignment below has a dictionary to write into.
			if (!mSkillLevels.ContainsKey(skill.Guid))
			{
				mSkillLevels.Add(skill.Guid, new Dictionary<ulong, int>());
			}

			mSkillLevels[skill.Guid][skill.SkillOwner.SimDescriptionId] = skill.SkillLevel;
		}

		/// <summary>
		/// Reports only actors that pass IsValidActor, casting the event's object to Skill before
		/// handing it on.
		/// </summary>
		private ListenerAction OnSkillAcquiredOrLeveledUp(Event e)
		{
			HasGuidEvent<SkillNames> skillEvent = e as HasGuidEvent<SkillNames>;

			if (IsValidActor(e.Actor))
			{
				ReportSkillAcquiredOrLeveledUp(skillEvent.HasGuidObject as Skill);
			}

			return ListenerAction.Keep;
		}

		/// <summary>
		/// Counts completions for each occupation and job pair. The first completion stores 1 and
		/// later ones increment it, so three completions of the same job give 3.
		/// </summary>
		public void ReportJobCompleted(OccupationJobEvent oje)
		{
			OccupationNames occupationName = oje.Job.Specification.mOccupationId;
			JobId jobName = oje.Job.Specification.mJobId;

			Lazy.Allocate(ref mNumJobsCompleted);

			// The key holds both ids, so counts are grouped by occupation and job together rather
			// than by job id alone.
			Pair<OccupationNames, JobId> jobPair = new Pair<OccupationNames,JobId>(occupationName, jobName);

			if (mNumJobsCompleted.ContainsKey(jobPair))
			{
				mNumJobsCompleted[jobPair]++;
			}
			else
			{
				mNumJobsCompleted.Add(jobPair, 1);
			}
		}

		/// <summary>
		/// Counts a completion only when the actor is selectable and has an occupation. Events that
		/// are not OccupationJobEvent fail the cast and are ignored.
		/// </summary>
		private ListenerAction OnJobCompleted(Event e)
		{
			if (e.Actor.IsSelectable)
			{
				if ((e.Actor.CareerManager != null) && (e.Actor.CareerManager.Occupation != null))
				{
					OccupationJobEvent evt = e as OccupationJobEvent;

					if (evt != null)
					{
						ReportJobCompleted(evt);
					}
				}
			}

			return ListenerAction.Keep;
		}

		/// <summary>
		/// This is intentionally _not_ a subset of OnJobCompleted. Every last one of these needs to be useful or removed.
		/// </summary>
		public void ReportJobMissed(OccupationJobEvent oje)
		{
			OccupationNames occupationName = oje.Job.Specification.mOccupationId;
			JobId jobName = oje.Job.Specification.mJobId;

			Lazy.Allocate(ref mNumJobsMissed);

			Pair<OccupationNames, JobId> jobPair = new Pair<OccupationNames, JobId>(occupationName, jobName);

			if (mNumJobsMissed.ContainsKey(jobPair))
			{
				mNumJobsMissed[jobPair]++;
			}
			else
			{
				mNumJobsMissed.Add(jobPair, 1);
			}
		}

		/// <summary>
		/// Uses the same filter as OnJobCompleted plus an explicit null check on the actor, and
		/// feeds the separate missed-job table.
		/// </summary>
		private ListenerAction OnJobMissed(Event e)
		{
			if ((e.Actor != null) && (e.Actor.IsSelectable) && (e.Actor.CareerManager != null) && (e.Actor.CareerManager.Occupation != null))
			{
				OccupationJobEvent evt = e as OccupationJobEvent;

				if (evt != null)
				{
					ReportJobMissed(evt);
				}
			}

			return ListenerAction.Keep;
		}

		/// <summary>
		/// Maps each of the five send-to-school event ids to a school type. Any other id falls
		/// through the switch without counting. The dictionary is allocated here because
		/// IncrementBoardingSchoolType reads it directly.
		/// </summary>
		private ListenerAction OnBoardingSchoolEnroll(Event e)
		{
			Lazy.Allocate(ref mBoardingSchoolCounts);

			switch (e.Id)
			{
				case EventTypeId.kSentSimToArtSchool:
					IncrementBoardingSchoolType(BoardingSchool.BoardingSchoolTypes.Art);
					break;

				case EventTypeId.kSentSimToNewFreeSchool:
					IncrementBoardingSchoolType(BoardingSchool.BoardingSchoolTypes.Hippy);
					break;

				case EventTypeId.kSentSimToMilitarySchool:
					IncrementBoardingSchoolType(BoardingSchool.BoardingSchoolTypes.Military);
					break;

				case EventTypeId.kSentSimToPrepSchool:
					IncrementBoardingSchoolType(BoardingSchool.BoardingSchoolTypes.Prep);
					break;

				case EventTypeId.kSentSimToSportsAcademy:
					IncrementBoardingSchoolType(BoardingSchool.BoardingSchoolTypes.Sports);
					break;
			}

			return ListenerAction.Keep;
		}

		/// <summary>
		/// Seeds a new type with 0 and then increments it, so the first enrollment of a type
		/// records 1.
		/// </summary>
		private void IncrementBoardingSchoolType(BoardingSchool.BoardingSchoolTypes type)
		{
			if (!mBoardingSchoolCounts.ContainsKey(type))
			{
				mBoardingSchoolCounts.Add(type, 0);
			}

			mBoardingSchoolCounts[type]++;
		}

		/// <summary>
		/// Calls StopAllAgeSpeciesTimers before starting the timer for this age, so time is charged
		/// to the newly controlled age. An age not listed in the switch starts no timer.
		/// </summary>
		private void StartControllingHumanAge(CASAgeGenderFlags age)
		{
			StopAllAgeSpeciesTimers();

			switch (age)
			{
				case CASAgeGenderFlags.YoungAdult:
					mTimeControllingYoungAdult.Start();
					break;

				case CASAgeGenderFlags.Adult:
					mTimeControllingAdult.Start();
					break;

				case CASAgeGenderFlags.Elder:
					mTimeControllingElder.Start();
					break;

				case CASAgeGenderFlags.Teen:
					mTimeControllingTeen.Start();
					break;

				case CASAgeGenderFlags.Child:
					mTimeControllingChild.Start();
					break;

				case CASAgeGenderFlags.Toddler:
					mTimeControllingToddler.Start();
					break;

				case CASAgeGenderFlags.Baby:
					mTimeControllingBaby.Start();
					break;
			}
		}

		/// <summary>
		/// Pet timers are kept per species, and a species gets its PetTimer the first time it is
		/// controlled. Only the Child, Adult and Elder ages start a timer; any other age leaves
		/// none started after the reset.
		/// </summary>
		private void StartControllingPet(SimDescription simDesc)
		{
			StopAllAgeSpeciesTimers();

			CASAgeGenderFlags species = simDesc.Species;

			if (!mPetTimers.ContainsKey(species))
			{
				mPetTimers.Add(species, new PetTimer());
			}

			switch (simDesc.Age)
			{
				case CASAgeGenderFlags.Child:
					mPetTimers[species].mTimeControllingChild.Start();
					break;
				case CASAgeGenderFlags.Adult:
					mPetTimers[species].mTimeControllingAdult.Start();
					break;
				case CASAgeGenderFlags.Elder:
					mPetTimers[species].mTimeControllingElder.Start();
					break;
			}
		}

		/// <summary>
		/// The home timer follows only the sim under the plumb bob. Moving to any lot other than
		/// its LotHome stops the timer, and returning home starts it. Venue counts apply to every
		/// selectable sim.
		/// </summary>
		private ListenerAction OnLotChanged(Event e)
		{
			if (e.Actor == PlumbBob.SelectedActor)
			{
				if (e.TargetObject != e.Actor.LotHome)
				{
					mTimerSpentAtHome.Stop();
				}
				else
				{
					mTimerSpentAtHome.Start();
				}
			}

			if (e.Actor.IsSelectable == true)
			{
				Lot lot = e.TargetObject as Lot;

				if (lot != null)
				{
					MetaAutonomyVenueType venueType = lot.GetMetaAutonomyVenueType();

					// Lots whose venue type is None or VisitOther are not counted as venue visits.
					if ((venueType != MetaAutonomyVenueType.None) && (venueType != MetaAutonomyVenueType.VisitOther))
					{
						if (!mVenueVisitCounts.ContainsKey(venueType))
						{
							mVenueVisitCounts.Add(venueType, 0);
						}

						mVenueVisitCounts[venueType]++;
					}
				}
			}

			return ListenerAction.Keep;
		}

		/// <summary>
		/// Starts the timer for the entered sub-state and records mGameMode. Build mode runs both
		/// the build timer and the combined build/buy timer, while buy mode runs only the combined
		/// one. All CAS variants share one timer and one counter.
		/// </summary>
		private ListenerAction OnEnterInWorldSubState(Event e)
		{
			InWorldSubStateEvent States = e as InWorldSubStateEvent;

			if (States != null)
			{
				InWorldSubState state = States.State;

				switch ((InWorldState.SubState)state.StateId)
				{
					case InWorldState.SubState.LiveMode:
						mTimerLiveMode.Start();
						mGameMode = GameModes.Live;
						break;

					case InWorldState.SubState.BuildMode:
						mTimerBuildMode.Start();
						mTimerBuildBuyMode.Start();
						mBuildModeCount++;
						mGameMode = GameModes.Build;
						break;

					case InWorldState.SubState.BuyMode:
						mTimerBuildBuyMode.Start();
						mBuyModeCount++;
						mGameMode = GameModes.Buy;
						break;

					case InWorldState.SubState.CASFullMode:
					case InWorldState.SubState.CASDresserMode:
					case InWorldState.SubState.CASMirrorMode:
					case InWorldState.SubState.CASTattooMode:
					case InWorldState.SubState.CASStylistMode:
					case InWorldState.SubState.CASTackMode:
					case InWorldState.SubState.CASCollarMode:
					case InWorldState.SubState.CASSurgeryFaceMode:
					case InWorldState.SubState.CASSurgeryBodyMode:
						mTimerCasMode.Start();
						mCasModeCount++;
						mGameMode = GameModes.CAS;
						break;

					case InWorldState.SubState.EditTown:
						mTimerEditTown.Start();
						mGameMode = GameModes.EditTown;
						break;

					default:
						mGameMode = GameModes.Unknown;
						break;
				}

				// The motive panel timer runs only in live mode while the panel flag is set.
				// Entering any other mode stops it, which relies on mGameMode having just been set
				// above.
				if ((mGameMode == GameModes.Live) && (mbMotivePanelShowing == true))
				{
					mTimerMotivePanel.Start();
				}
				else
				{
					mTimerMotivePanel.Stop();
				}
			}

			return ListenerAction.Keep;
		}

		/// <summary>
		/// Stops the same timers that OnEnterInWorldSubState started for each state. Unknown states
		/// change nothing, and mGameMode is left as it is.
		/// </summary>
		private ListenerAction OnExitInWorldSubState(Event e)
		{
			InWorldSubStateEvent States = e as InWorldSubStateEvent;

			if (States != null)
			{
				InWorldSubState state = States.State;

				switch ((InWorldState.SubState)state.StateId)
				{

					case InWorldState.SubState.LiveMode:
						mTimerLiveMode.Stop();
						break;

					case InWorldState.SubState.BuildMode:
						mTimerBuildMode.Stop();
						mTimerBuildBuyMode.Stop();
						break;

					case InWorldState.SubState.BuyMode:
						mTimerBuildBuyMode.Stop();
						break;

					case InWorldState.SubState.CASFullMode:
					case InWorldState.SubState.CASDresserMode:
					case InWorldState.SubState.CASMirrorMode:
					case InWorldState.SubState.CASTattooMode:
					case InWorldState.SubState.CASStylistMode:
					case InWorldState.SubState.CASTackMode:
					case InWorldState.SubState.CASCollarMode:
					case InWorldState.SubState.CASSurgeryFaceMode:
					case InWorldState.SubState.CASSurgeryBodyMode:
						mTimerCasMode.Stop();
						break;

					case InWorldState.SubState.EditTown:
						mTimerEditTown.Stop();
						break;

					default:
						break;
				}
			}

			return ListenerAction.Keep;
		}

		/// <summary>
		/// When the selected sim changes, this restarts the riding, home and age or species
		/// tracking for the new sim.
		/// </summary>
		private ListenerAction OnSelectedSimChanged(Event e)
		{
			if (e.Actor != null)
			{
				// The riding timer is stopped first and started again below only if the new sim is
				// riding or being ridden.
				mTimeInRidingPosture.Stop();

				// Sends a lot-moved event for the new sim's current lot so the home timer follows
				// the switch. This also adds a venue visit if that lot has a counted venue type.
				OnLotChanged(new Event(EventTypeId.kEventSimMovedToLot, e.Actor, e.Actor.LotCurrent));

				Sim sim = e.Actor as Sim;

				if (sim != null)
				{
					// Human time is tracked by age alone, while non-human time is tracked by
					// species and age.
					if (sim.IsHuman)
					{
						StartControllingHumanAge(sim.SimDescription.Age);
					}
					else
					{
						StartControllingPet(sim.SimDescription);
					}

					if ((sim.Posture is RidingPosture) || (sim.Posture is BeingRiddenPosture))
					{
						mTimeInRidingPosture.Start();
					}
				}
			}

			return ListenerAction.Keep;
		}

		/// <summary>
		/// Counts each cheat string separately, and the first use of a cheat records 1.
		/// </summary>
		public void ReportCheatUse(string cheat)
		{
			if (!mCheatCounts.ContainsKey(cheat))
			{
				mCheatCounts.Add(cheat, 0);
			}

			mCheatCounts[cheat]++;
		}

		public void ReportInteractionCancelation()
		{
			mInteractionCancelationCount++;
		}

		private ListenerAction OnInteractionCanceled(Event e)
		{
			ReportInteractionCancelation();

			return ListenerAction.Keep;
		}

		private void OnDesignModeEntered(object sender, EventArgs e)
		{
			mDesignModeCount++;
		}

		public void ReportBuff(BuffInstance buff)
		{
			if (!mBuffs.ContainsKey(buff.Guid))
			{
				mBuffs.Add(buff.Guid, 0);
			}

			mBuffs[buff.Guid]++;
		}

		/// <summary>
		/// Counts buffs by Guid, but only for actors that pass IsValidActor.
		/// </summary>
		private ListenerAction OnBuff(Event e)
		{
			HasGuidEvent<BuffNames> buffEvent = e as HasGuidEvent<BuffNames>;

			if (IsValidActor(buffEvent.Actor))
			{
				ReportBuff(buffEvent.HasGuidObject as BuffInstance);
			}

			return ListenerAction.Keep;
		}

		public void ReportRabbitHoleVisit(RabbitHole rabbitHole)
		{
			if (!mRabbitHoleVisits.ContainsKey(rabbitHole.Guid))
			{
				mRabbitHoleVisits.Add(rabbitHole.Guid, 0);
			}

			mRabbitHoleVisits[rabbitHole.Guid]++;
		}

		/// <summary>
		/// Counts visits for each rabbit hole Guid when the actor passes IsValidActor.
		/// </summary>
		private ListenerAction OnRabbitHoleEntered(Event e)
		{
			if (IsValidActor(e.Actor))
			{
				RabbitHole rabbitHole = e.TargetObject as RabbitHole;

				ReportRabbitHoleVisit(rabbitHole);
			}

			return ListenerAction.Keep;
		}

		/// <summary>
		/// Dictionary.Add throws if an id is already present in mFinalCelebrityLevels, so each sim
		/// description id may be added only once per fill.
		/// </summary>
		private void GetFinalCelebrityLevels(Household household)
		{
			foreach (SimDescription simDesc in household.SimDescriptions)
			{
				mFinalCelebrityLevels.Add(simDesc.SimDescriptionId, simDesc.CelebrityLevel);
			}
		}

		private void OnLessonYes(object sender, EventArgs e)
		{
			mLessonYesCount++;
		}

		private void OnLessonClosed(object sender, EventArgs e)
		{
			mLessonClosedCount++;
		}

		private void OnLessonNever(object sender, EventArgs e)
		{
			mLessonNeverCount++;
		}

		private void OnAutonomousInteractionCancelledFromUI()
		{
			mNumberOfAutonomousInteractionsCancelled++;
		}

		/// <summary>
		/// Stores the interaction key and builds a histogram of queue sizes, using Count - 1 as the
		/// index. For example, a queue of 3 increments slot 2. An empty queue gives -1 and is
		/// skipped, as is any size past the end of the array.
		/// </summary>
		private ListenerAction OnUserDirectedInteraction(Event e)
		{
			StringEvent stringEvent = e as StringEvent;
			if (stringEvent != null)
			{
				mLastInteractionInstance = stringEvent.StringKey;
				if (Sim.ActiveActor != null && Sim.ActiveActor.InteractionQueue != null)
				{
					int length = Sim.ActiveActor.InteractionQueue.Count - 1;
					if (length >=0 && length < mActionQueueSizeAtAdd.Length)
					{
						mActionQueueSizeAtAdd[length]++;
					}
				}
			}

			return ListenerAction.Keep;
		}

		private ListenerAction OnUserDirectedInteractionName(Event e)
		{

			StringEvent stringEvent = e as StringEvent;
			if (stringEvent != null)
			{
				mLastInteractionInstanceName = stringEvent.StringKey;
			}

			return ListenerAction.Keep;
		}

		/// <summary>
		/// Counts autonomous interactions by group id and ignores repeats of the id seen last. An
		/// id that comes back after a different one counts again, so the ids 5, 5, 7, 5 add 3.
		/// </summary>
		private ListenerAction OnSelectableSimAutonomousActionInsertedIntoQueue(Event e)
		{
			GuidEvent<ulong> interactionEvent = e as GuidEvent<ulong>;
			if (interactionEvent != null)
			{
				if (interactionEvent.Guid != mLastAutonomousInteractionGroupId)
				{
					mTotalNumberofAutonomousInteractions++;
					mLastAutonomousInteractionGroupId = interactionEvent.Guid;
				}

			}

			return ListenerAction.Keep;
		}

		/// <summary>
		/// Keeps the furthest page reached in each lesson. The first report stores its page, and
		/// later reports replace it only with a higher page, so pages 2, 1, 4 leave page 4 with
		/// that report's page count.
		/// </summary>
		private void OnTutorialPageUpdated(string lessonName, int currentPage, int numberOfPages)
		{
			if (!mLessonInformation.ContainsKey(lessonName))
			{
				mLessonInformation.Add(lessonName, new Pair<int, int>(currentPage, numberOfPages));
			}

			if (mLessonInformation[lessonName].First < currentPage)
			{
				mLessonInformation[lessonName] = new Pair<int, int>(currentPage, numberOfPages);
			}
		}

		/// <summary>
		/// Counts on Session's table keyed by opportunity and event type, so different event types
		/// for the same opportunity are counted separately.
		/// </summary>
		private ListenerAction OnOpportunityEvent(Event e)
		{
			OpportunityEvent opportunityEvent = e as OpportunityEvent;

			OpportunityNames name = opportunityEvent.Opportunity.Guid;
			OpportunityEventType eventType = opportunityEvent.EventType;

			Pair<OpportunityNames, OpportunityEventType> nameType = new Pair<OpportunityNames, OpportunityEventType>(name, eventType);
			if (!Session.mOpportunitiesTracked.ContainsKey(nameType))
			{
				Session.mOpportunitiesTracked.Add(nameType, 0);
			}
			Session.mOpportunitiesTracked[nameType]++;

			return ListenerAction.Keep;
		}

		/// <summary>
		/// Appends a record rather than counting. Each completion is stored with the dream name,
		/// the node name and the current sim-clock time.
		/// </summary>
		private ListenerAction OnPromisedDreamCompleted(Event e)
		{
			DreamEvent dreamEvent = e as DreamEvent;

			mDreamsCompleted.Add(new Pair<DreamNames, Pair<string, DateAndTime>>(dreamEvent.DreamName, new Pair<string, DateAndTime>(dreamEvent.ActiveDreamNode.Name, SimClock.CurrentTime())));

			return ListenerAction.Keep;
		}

		/// <summary>
		/// Counts only when the map view is turned on; turning it off is ignored.
		/// </summary>
		private void OnMapViewEnabled(bool value)
		{
			if (value)
			{
				mMapViewEnteredCount++;
			}
		}

		/// <summary>
		/// Counts service NPCs fired by a selectable sim, keyed by service topic. It returns early
		/// if the actor or target is not a Sim.
		/// </summary>
		private ListenerAction OnServiceNPCFired(Event e)
		{
			Sim actor = e.Actor as Sim;
			Sim target = e.TargetObject as Sim;

			if (target == null || actor == null)
				return ListenerAction.Keep;

			if (actor.IsSelectable && target.SimDescription.CreatedByService != null && target.Household.IsServiceNpcHousehold)
			{
				Lazy.Allocate(ref mServiceNPCFiredCounts);
				string topic = target.Service.GetServiceTopic(target);

				if (!mServiceNPCFiredCounts.ContainsKey(topic))
				{
					mServiceNPCFiredCounts.Add(topic, 0);
				}
				mServiceNPCFiredCounts[topic]++;
			}
			return ListenerAction.Keep;
		}

		/// <summary>
		/// Uses the same filter as OnServiceNPCFired, but takes the topic from the target's
		/// CreatedByService.
		/// </summary>
		private ListenerAction OnSimKissed(Event e)
		{
			Sim actor = e.Actor as Sim;
			Sim target = e.TargetObject as Sim;

			if (target == null || actor == null)
				return ListenerAction.Keep;

			if (actor.IsSelectable && target.SimDescription.CreatedByService != null && target.Household.IsServiceNpcHousehold)
			{
				Lazy.Allocate(ref mServiceNPCKissedCounts);
				string topic = target.SimDescription.CreatedByService.GetServiceTopic(target);

				if (!mServiceNPCKissedCounts.ContainsKey(topic))
				{
					mServiceNPCKissedCounts.Add(topic, 0);
				}
				mServiceNPCKissedCounts[topic]++;
			}
			return ListenerAction.Keep;
		}

		/// <summary>
		/// Here the service NPC is the event's TargetObject and the selectable sim is the
		/// description's CreatedSim, the reverse of the roles in the two handlers above. Nothing is
		/// counted when that description has no created sim.
		/// </summary>
		private ListenerAction OnMarriage(Event e)
		{
			SimDescriptionEvent simDescriptionEvent = e as SimDescriptionEvent;

			if (simDescriptionEvent == null)
				return ListenerAction.Keep;

			SimDescription sim = simDescriptionEvent.SimDescription;

			Sim actor = simDescriptionEvent.TargetObject as Sim;

			if (actor == null || sim == null)
				return ListenerAction.Keep;

			Sim target = sim.CreatedSim;

			if (target == null)
				return ListenerAction.Keep;

			if (target.IsSelectable && actor.SimDescription.CreatedByService != null && actor.Household.IsServiceNpcHousehold)
			{
				Lazy.Allocate(ref mServiceNPCMarriedCounts);
				string topic = actor.SimDescription.CreatedByService.GetServiceTopic(actor);

				if (!mServiceNPCMarriedCounts.ContainsKey(topic))
				{
					mServiceNPCMarriedCounts.Add(topic, 0);
				}
				mServiceNPCMarriedCounts[topic]++;
			}
			return ListenerAction.Keep;
		}
	}
}
