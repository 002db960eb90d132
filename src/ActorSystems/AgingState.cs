/*
 * Tracks one sim's progress toward its next age change and carries out the bookkeeping around that
 * change. The owning SimDescription stores the progress counter, while this class holds which
 * birthday notices were already shown, the alarm handles AgingManager schedules, and the
 * SimBuilderTask that prepares the sim's new outfits. A transition with a live sim runs
 * AgeTransitionStarted, which cancels alarms and starts the builder task, and later
 * AgeTransitionCompleted, which stops the task, updates traits, relationships, events, UI, skills
 * and school, and resets the counters. For a sim with no Sim object,
 * AgeTransitionWhileUninstantiated only sets a deferred flag; PreInstantiateSim later runs the
 * builder task to completion, swaps the outfit key, advances the age one stage and completes the
 * transition.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.ActorSystems
{
	/// <summary>
	/// Marked for persistence; PersistPostLoad below restarts the builder work that a saved,
	/// still-pending cake-less transition needs.
	/// </summary>
	[Persistable]
	public class AgingState : IExportableContent
	{
		private const string sLocalizationKey = "Gameplay/ActorSystems/AgingManager";

		/// <summary>
		/// The description this state belongs to; readonly, so each AgingState stays tied to one
		/// sim, and the aging-years counter lives on that description rather than here.
		/// </summary>
		internal readonly SimDescription SimDescription;

		internal bool AgingDown;

		/// <summary>
		/// Extra sim days added to the species' minimum elder life span; read by
		/// MinimumElderLifeSpanInSimDays and copied across travel by MergeTravelInformation.
		/// </summary>
		internal float ElderLifeSpanExtensionInSimDays;

		/// <summary>
		/// True for a fresh state and cleared by AgeTransitionCompleted; exposed through
		/// HasDayPassedSinceLastTransition.
		/// </summary>
		internal bool DayPassedSinceLastTransition = true;

		/// <summary>
		/// Bit set of age flags for which the early birthday notice was shown; the callback ORs in
		/// the current age, so the notice appears at most once per age.
		/// </summary>
		internal CASAgeGenderFlags AgeTransitionEarlyMessagesGiven;

		/// <summary>
		/// Bit set of age flags for which the actual birthday notice was shown; a set bit also
		/// suppresses the early notice for that age.
		/// </summary>
		internal CASAgeGenderFlags AgeTransitionMessagesGiven;

		internal bool GraduationEarlyMessageGiven;

		/// <summary>
		/// Set and cleared outside the code shown here; no method in this class reads it.
		/// </summary>
		internal bool ShouldBeGraduating;

		/// <summary>
		/// A value other than kInvalidHandle means a cake-less transition is scheduled;
		/// PersistPostLoad checks this after loading.
		/// </summary>
		internal AlarmHandle AgeTransitionWithoutCakeAlarm;

		/// <summary>
		/// Each message alarm below is removed and reset to kInvalidHandle by its own callback as
		/// soon as it fires.
		/// </summary>
		internal AlarmHandle AgeTransitionEarlyMessageAlarm;

		internal AlarmHandle AgeTransitionMessageAlarm;

		internal AlarmHandle GraduationEarlyMessageAlarm;

		/// <summary>
		/// The running outfit-builder task, or null; StartSimBuilderTask reuses an existing one, so
		/// at most one is held here.
		/// </summary>
		internal SimBuilderTask SimBuilderTask;

		/// <summary>
		/// Set when the age changed while no Sim object existed; PreInstantiateSim consumes it and
		/// clears it once the builder task finishes.
		/// </summary>
		internal bool SimBuilderTaskDeferred;

		internal ResourceKey mOriginalOutfitKey;

		/// <summary>
		/// Static switch read in AgeTransitionCompleted: when set, sim parameters are reset and a
		/// selectable sim who becomes a child is offered the choice to become never selectable.
		/// </summary>
		public static bool AgeUpToNpc;

		/// <summary>
		/// Reads and writes the counter stored on SimDescription, so the value is saved and travels
		/// with the description; ResetAndExtendAgingStage may make it negative.
		/// </summary>
		internal float AgingYearsPassedSinceLastTransition
		{
			get
			{
				return this.SimDescription.AgingYearsSinceLastAgeTransition;
			}
			set
			{
				this.SimDescription.AgingYearsSinceLastAgeTransition = value;
			}
		}

		/// <summary>
		/// Leaves SimDescription unassigned; ToString guards against that null.
		/// </summary>
		private AgingState()
		{
		}

		internal AgingState(SimDescription simDescription)
		{
			this.SimDescription = simDescription;
			this.AgeTransitionMessagesGiven = (CASAgeGenderFlags)0;
		}

		/// <summary>
		/// Prefixes the key with the AgingManager namespace and a colon, so
		/// "BirthdayNotificationTitle" becomes
		/// "Gameplay/ActorSystems/AgingManager:BirthdayNotificationTitle".
		/// </summary>
		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Sims3.Gameplay.Utilities.Localization.LocalizeString(isFemale, "Gameplay/ActorSystems/AgingManager:" + name, parameters);
		}

		/// <summary>
		/// A valid cake-less alarm after load means a transition is still due, so the builder task
		/// is restarted to have the new outfits ready.
		/// </summary>
		public void PersistPostLoad()
		{
			if (this.AgeTransitionWithoutCakeAlarm != AlarmHandle.kInvalidHandle)
			{
				this.StartSimBuilderTask();
			}
		}

		/// <summary>
		/// Takes only the elder life-span extension; when the imported description has no aging
		/// state, this sim keeps its own value.
		/// </summary>
		public void MergeTravelInformation(SimDescription importedDescription)
		{
			if (importedDescription.AgingState != null)
			{
				this.ElderLifeSpanExtensionInSimDays = importedDescription.AgingState.ElderLifeSpanExtensionInSimDays;
			}
		}

		/// <summary>
		/// Brings this sim forward to the age recorded in the mini description. A numerically
		/// larger age flag is treated as older, so a sim already past msd.Age is left untouched.
		/// </summary>
		public void MergeTravelInformation(MiniSimDescription msd)
		{
			bool recreatedSim = false;
			bool transitionSim = false;
			if (this.SimDescription.Age > msd.Age)
			{
				return;
			}
			// Each pass ages one stage. With a live Sim, the Sim is destroyed, the thread yields,
			// the age changes, and the Sim is re-created at its old position unless it was only a
			// temporary one. If there is no Sim on the first pass, the age changes without one; on
			// later passes a temporary Sim is instantiated out of the world before aging. Sims
			// flagged IsEP11Bot are never aged here.
			while (this.SimDescription.Age != msd.Age && !this.SimDescription.IsEP11Bot)
			{
				this.SimDescription.AgingEnabled = true;
				Sim sim = this.SimDescription.CreatedSim;
				if (sim == null)
				{
					if (recreatedSim)
					{
						sim = this.SimDescription.Instantiate(Vector3.OutOfWorld);
						transitionSim = true;
					}
				}
				if (sim == null)
				{
					AgingManager.Singleton.AgeTransitionWithoutCake(this, false);
					recreatedSim = true;
				}
				else
				{
					Vector3 position = sim.Position;
					sim.Destroy();
					Simulator.Sleep(0u);
					AgingManager.Singleton.AgeTransitionWithoutCake(this, false);
					if (!transitionSim)
					{
						this.SimDescription.Instantiate(position);
					}
				}
			}
			// Only after the age matches does it copy progress and the aging-enabled setting from
			// the mini description, then push that setting to AgingManager.
			this.SimDescription.AgingYearsSinceLastAgeTransition = msd.AgingYearsSinceLastAgeTransition;
			this.SimDescription.AgingEnabled = msd.mbAgingEnabled;
			this.SimDescription.PushAgingEnabledToAgingManager();
		}

		internal SimBuilderTask StartSimBuilderTask()
		{
			return this.StartSimBuilderTask(false);
		}

		/// <summary>
		/// If a task already exists it is returned unchanged, so the agingDown argument has no
		/// effect in that case; a new task is registered with the simulator.
		/// </summary>
		internal SimBuilderTask StartSimBuilderTask(bool agingDown)
		{
			if (this.SimBuilderTask == null)
			{
				this.SimBuilderTask = new SimBuilderTask(this, agingDown);
				Simulator.AddObject(this.SimBuilderTask);
			}
			return this.SimBuilderTask;
		}

		/// <summary>
		/// When AgeUpNpcSituation reports aging shut down, the task is forced out of its pending
		/// swap and marked done so that it can be stopped now. Otherwise, a pending swap is not
		/// interrupted: the method reschedules itself every 5 game minutes with a reset-deleted
		/// alarm until the swap ends, then stops and drops the task.
		/// </summary>
		internal void AbortSimBuilderTask()
		{
			if (this.SimBuilderTask != null)
			{
				if (AgeUpNpcSituation.AgingIsShutDown)
				{
					this.SimBuilderTask.SwapPending = false;
					this.SimBuilderTask.Done = true;
				}
				if (this.SimBuilderTask.SwapPending)
				{
					AlarmManager.Global.AddAlarm(5f, TimeUnit.Minutes, new AlarmTimerCallback(this.AbortSimBuilderTask), "AbortSimBuilderTask", AlarmType.DeleteOnReset, this.SimDescription);
				}
				else
				{
					this.SimBuilderTask.Stop();
					this.SimBuilderTask = null;
				}
			}
		}

		/// <summary>
		/// Shown only for a non-baby sim with a Sim object in the active household while aging is
		/// enabled, and only if neither notice was given for the current age. Humans get a modal
		/// dialog with silent pause; pets get a notification if selectable. The aging tutorial
		/// lesson follows either one.
		/// </summary>
		internal void ShowAgeTransitionEarlyMessageCallback()
		{
			AlarmManager.Global.RemoveAlarm(this.AgeTransitionEarlyMessageAlarm);
			this.AgeTransitionEarlyMessageAlarm = AlarmHandle.kInvalidHandle;
			Sim createdSim = this.SimDescription.CreatedSim;
			if (createdSim != null && !this.SimDescription.Baby)
			{
				if (AgingManager.Singleton.Enabled && createdSim.IsInActiveHousehold && (this.AgeTransitionEarlyMessagesGiven & this.SimDescription.Age) == (CASAgeGenderFlags)0 && (this.AgeTransitionMessagesGiven & this.SimDescription.Age) == (CASAgeGenderFlags)0)
				{
					this.AgeTransitionEarlyMessagesGiven |= this.SimDescription.Age;
					if (createdSim.IsHuman)
					{
						string caption = AgingState.LocalizeString(createdSim.IsFemale, "EarlyBirthdayNotificationTitle", new object[]
						{
							createdSim
						});
						SimpleMessageDialog.Show(caption, AgingState.LocalizeString(createdSim.IsFemale, "EarlyBirthdayNotificationMessage", new object[]
						{
							createdSim
						}), ModalDialog.PauseMode.Silent);
					}
					else
					{
						createdSim.ShowTNSIfSelectable(AgingState.LocalizeString(createdSim.IsFemale, "PetEarlyBirthdayNotificationTitle", new object[]
						{
							createdSim
						}), StyledNotification.NotificationStyle.kGameMessageNegative);
					}
					Sims3.Gameplay.Tutorial.Tutorialette.TriggerLesson(Sims3.Gameplay.Tutorial.Lessons.Aging, createdSim);
				}
			}
		}

		/// <summary>
		/// Unlike the early notice, babies are included here and only the actual-notice bit is
		/// checked; no tutorial lesson is triggered.
		/// </summary>
		internal void ShowAgeTransitionMessageCallback()
		{
			AlarmManager.Global.RemoveAlarm(this.AgeTransitionMessageAlarm);
			this.AgeTransitionMessageAlarm = AlarmHandle.kInvalidHandle;
			Sim createdSim = this.SimDescription.CreatedSim;
			if (createdSim != null)
			{
				if (AgingManager.Singleton.Enabled && createdSim.IsInActiveHousehold && (this.AgeTransitionMessagesGiven & this.SimDescription.Age) == (CASAgeGenderFlags)0)
				{
					this.AgeTransitionMessagesGiven |= this.SimDescription.Age;
					if (createdSim.IsHuman)
					{
						string caption = AgingState.LocalizeString(createdSim.IsFemale, "BirthdayNotificationTitle", new object[]
						{
							createdSim
						});
						SimpleMessageDialog.Show(caption, AgingState.LocalizeString(createdSim.IsFemale, "BirthdayNotificationMessage", new object[]
						{
							createdSim
						}), ModalDialog.PauseMode.Silent);
					}
					else
					{
						createdSim.ShowTNSIfSelectable(AgingState.LocalizeString(createdSim.IsFemale, "PetBirthdayNotificationTitle", new object[]
						{
							createdSim
						}), StyledNotification.NotificationStyle.kGameMessageNegative);
					}
				}
			}
		}

		/// <summary>
		/// Does nothing while aging is disabled. Elders age without any further check. Other sims
		/// wait while any AgeUp interaction is active and must pass IsSimAllowedToAgeUpWithoutCake;
		/// the failure reason is not used here.
		/// </summary>
		internal void AgeTransitionWithoutCakeCallback()
		{
			if (AgingManager.Singleton.Enabled)
			{
				if (this.SimDescription.Elder)
				{
					AgingManager.Singleton.AgeTransitionWithoutCake(this, false);
				}
				else if (!AgeUp.ActiveAgingInteraction)
				{
					AgingState.AgeTransitionWithoutCakeFailureReason ageTransitionWithoutCakeFailureReason;
					Sim createdSim = this.SimDescription.CreatedSim;
					if (this.IsSimAllowedToAgeUpWithoutCake(createdSim, out ageTransitionWithoutCakeFailureReason))
					{
						AgingManager.Singleton.AgeTransitionWithoutCake(this, false);
					}
				}
			}
		}

		/// <summary>
		/// Uses a single flag rather than per-age bits, so the graduation warning is shown at most
		/// once for this state.
		/// </summary>
		internal void ShowGraduationEarlyMessageCallback()
		{
			AlarmManager.Global.RemoveAlarm(this.GraduationEarlyMessageAlarm);
			this.GraduationEarlyMessageAlarm = AlarmHandle.kInvalidHandle;
			Sim createdSim = this.SimDescription.CreatedSim;
			if (createdSim != null && !this.SimDescription.Baby)
			{
				if (AgingManager.Singleton.Enabled && createdSim.IsInActiveHousehold && !this.GraduationEarlyMessageGiven)
				{
					this.GraduationEarlyMessageGiven = true;
					createdSim.ShowTNSIfSelectable(TNSNames.AdvancedGraduationWarning, null, createdSim, new object[]
					{
						createdSim
					});
				}
			}
		}

		/// <summary>
		/// An uninstantiated sim (null actor) may always age. A sim in rabbit-hole posture may not.
		/// An active-household sim is blocked while it is a participant in any BirthdayParty
		/// situation it is part of. Any other sim is blocked while it is on the active lot.
		/// </summary>
		private bool IsSimAllowedToAgeUpWithoutCake(Sim actor, out AgingState.AgeTransitionWithoutCakeFailureReason failureReason)
		{
			failureReason = AgingState.AgeTransitionWithoutCakeFailureReason.None;
			bool result;
			if (actor == null)
			{
				result = true;
			}
			else if (actor.SimInRabbitHolePosture)
			{
				failureReason = AgingState.AgeTransitionWithoutCakeFailureReason.InRabbitHole;
				result = false;
			}
			else
			{
				if (actor.IsInActiveHousehold)
				{
					foreach (Sims3.Gameplay.Autonomy.Situation situation in actor.Autonomy.SituationComponent.Situations)
					{
						BirthdayParty birthdayParty = situation as BirthdayParty;
						if (birthdayParty != null)
						{
							List<Sim> list = birthdayParty.AllParticipants();
							if (list.Contains(actor))
							{
								failureReason = AgingState.AgeTransitionWithoutCakeFailureReason.OngoingBirthdayParty;
								result = false;
								return result;
							}
						}
					}
				}
				else if (actor.LotCurrent == LotManager.ActiveLot)
				{
					failureReason = AgingState.AgeTransitionWithoutCakeFailureReason.OnActivelyVisibleLot;
					result = false;
					return result;
				}
				result = true;
			}
			return result;
		}

		/// <summary>
		/// True when the sim already has the trait or the trait conflicts with one it has; the
		/// conflicting trait itself is discarded.
		/// </summary>
		public bool IsInvalidTraitToAdd(Trait trait)
		{
			Trait item;
			return this.SimDescription.TraitManager.HasElement(trait.Guid) || this.SimDescription.TraitManager.IsConflictingTrait(trait.Guid, out item);
		}

		public bool HasDayPassedSinceLastTransition
		{
			get
			{
				return this.DayPassedSinceLastTransition;
			}
		}

		/// <summary>
		/// Produces strings such as "AgingState[&lt;full name&gt;:Adult+1.25y]", using "null", "?"
		/// and 0 when there is no description.
		/// </summary>
		public override string ToString()
		{
			return string.Format("AgingState[{0}:{1}+{2:0.00}y]", (this.SimDescription == null) ? "null" : this.SimDescription.FullName, (this.SimDescription == null) ? "?" : ((object)this.SimDescription.Age).ToString(), (this.SimDescription == null) ? 0f : this.AgingYearsPassedSinceLastTransition);
		}

		/// <summary>
		/// Cancels the sim's pending aging alarms so that none fires during the transition, then
		/// makes sure a builder task is running.
		/// </summary>
		public void AgeTransitionStarted(bool agingDown)
		{
			AgingManager.Singleton.CancelAgingAlarmsForSim(this);
			if (this.SimBuilderTask == null)
			{
				this.StartSimBuilderTask(agingDown);
			}
		}

		/// <summary>
		/// Subtracting the converted years pushes the next transition later; a counter at 3 years
		/// with days worth 0.5 years becomes 2.5.
		/// </summary>
		public void ExtendAgingState(float simDaysToExtendCurrentAgingStateBy)
		{
			AgingManager.Singleton.AgingYearsToSimDays(this.AgingYearsPassedSinceLastTransition);
			this.AgingYearsPassedSinceLastTransition -= AgingManager.Singleton.SimDaysToAgingYears(simDaysToExtendCurrentAgingStateBy);
		}

		/// <summary>
		/// Discards current progress and restarts the counter below zero; with a stage length of 10
		/// years and 0.5, the counter becomes -5.
		/// </summary>
		public void ResetAndExtendAgingStage(float percentageToIncreaseBy)
		{
			float currentAgingStageLength = AgingManager.Singleton.GetCurrentAgingStageLength(this.SimDescription);
			this.AgingYearsPassedSinceLastTransition = -1f * currentAgingStageLength * percentageToIncreaseBy;
		}

		/// <summary>
		/// For an elder already past the species minimum, the extension is first reset to the time
		/// lived beyond it. With a minimum of 20 days, 25 days lived and 3 days added, it becomes 5
		/// + 3 = 8, so the minimum life span is 28. Otherwise the days are simply added.
		/// </summary>
		public void ExtendElderLifeSpan(float simDaysToExtendLifeBy)
		{
			if (this.SimDescription.Age == CASAgeGenderFlags.Elder)
			{
				AgingManager singleton = AgingManager.Singleton;
				float num = singleton.AgingYearsToSimDays(this.AgingYearsPassedSinceLastTransition);
				float elderMinimumAgeInSimDays = singleton.GetElderMinimumAgeInSimDays(this.SimDescription.Species);
				if (elderMinimumAgeInSimDays < num)
				{
					this.ElderLifeSpanExtensionInSimDays = num - elderMinimumAgeInSimDays;
				}
			}
			this.ElderLifeSpanExtensionInSimDays += simDaysToExtendLifeBy;
		}

		/// <summary>
		/// Moves the transition to no later than the given number of days away. With a 14-day
		/// stage, 4 days elapsed and 3 requested, 10 days remain, so 7 days' worth of years are
		/// added. If the transition is already that close, nothing changes.
		/// </summary>
		public void AgeUpWithinNDays(float days)
		{
			float num = AgingManager.Singleton.AgingYearsToSimDays(AgingManager.Singleton.GetCurrentAgingStageLength(this.SimDescription));
			float num2 = AgingManager.Singleton.AgingYearsToSimDays(this.AgingYearsPassedSinceLastTransition);
			if (num - num2 > days)
			{
				float num3 = num - num2 - days;
				this.AgingYearsPassedSinceLastTransition += AgingManager.Singleton.SimDaysToAgingYears(num3);
			}
		}

		/// <summary>
		/// No Sim object exists to animate, so alarms are cancelled and the outfit build and age
		/// advance wait for PreInstantiateSim.
		/// </summary>
		internal void AgeTransitionWhileUninstantiated()
		{
			AgingManager.Singleton.CancelAgingAlarmsForSim(this);
			this.SimBuilderTaskDeferred = true;
		}

		public bool WillAgeUpOnInstantiation
		{
			get
			{
				return this.SimBuilderTaskDeferred;
			}
		}

		/// <summary>
		/// The builder task is stopped first because its outfits are no longer needed once the
		/// transition has finished.
		/// </summary>
		public void AgeTransitionCompleted(StateMachineClient ageTransitionStateMachine, bool agingDown, bool updateMotiveTuning)
		{
			if (this.SimBuilderTask != null)
			{
				this.SimBuilderTask.Stop();
				this.SimBuilderTask = null;
			}
			// New traits are assigned only when aging up.
			if (!agingDown)
			{
				AgingManager.Singleton.AssignNewTraitsAfterAgeUp(this.SimDescription, ageTransitionStateMachine);
			}
			// Every long-term relationship is refreshed, because its state can depend on the ages
			// involved.
			IEnumerable<Relationship> enumerable = Relationship.Get(this.SimDescription);
			foreach (Relationship relationship in enumerable)
			{
				relationship.LTR.UpdateLTR();
			}
			Sim createdSim = this.SimDescription.CreatedSim;
			// Aging up sends the age-transition events; aging down sends an event only for pets.
			if (!agingDown)
			{
				Sims3.Gameplay.EventSystem.EventTracker.SendEvent(new Sims3.Gameplay.EventSystem.SimDescriptionEvent(Sims3.Gameplay.EventSystem.EventTypeId.kSimAgeTransition, this.SimDescription));
				Sims3.Gameplay.EventSystem.EventTracker.SendEvent(new Sims3.Gameplay.EventSystem.GotChildAndAgeTransitionEvent(createdSim, null, true));
			}
			else if (createdSim != null && createdSim.IsPet)
			{
				Sims3.Gameplay.EventSystem.EventTracker.SendEvent(Sims3.Gameplay.EventSystem.EventTypeId.kPetAgedDown, createdSim);
			}
			if (createdSim != null)
			{
				if (updateMotiveTuning)
				{
					createdSim.UpdateMotiveTunings();
				}
				// Per-age setup for a player-controlled sim: a new child gets its managers, a new
				// teen loses career opportunities and vehicles, and a new young adult is offered a
				// lifetime wish when it has none and any major dream matches exist.
				if (createdSim.IsSelectable)
				{
					if (this.SimDescription.Child)
					{
						createdSim.SetupManagersOnBecomingChild();
					}
					else if (this.SimDescription.Teen)
					{
						if (createdSim.OpportunityManager != null)
						{
							createdSim.OpportunityManager.CancelOpportunityByCategory(OpportunityCategory.Career);
						}
						createdSim.SetReservedVehicle(null);
						createdSim.SetPreferredVehicle(null);
						if (!agingDown)
						{
							Sims3.Gameplay.Tutorial.Tutorialette.TriggerLesson(Sims3.Gameplay.Tutorial.Lessons.TeenAchievementsAndUniversityWorld, createdSim);
						}
					}
					else if (this.SimDescription.YoungAdult)
					{
						if (createdSim.OpportunityManager != null)
						{
							createdSim.OpportunityManager.CancelOpportunityByCategory(OpportunityCategory.Career);
							createdSim.ScheduleOpportunityCall();
						}
						if (!this.SimDescription.HasLifetimeWish && createdSim.DreamsAndPromisesManager != null)
						{
							List<Sims3.UI.Hud.IInitialMajorWish> allMajorDreamMatches = Sims3.Gameplay.DreamsAndPromises.DreamsAndPromisesManager.GetTopMajorDreamMatches(this.SimDescription);
							List<Sims3.UI.Hud.IInitialMajorWish> allMajorDreamMatches2 = Sims3.Gameplay.DreamsAndPromises.DreamsAndPromisesManager.GetAllMajorDreamMatches(this.SimDescription);
							if (allMajorDreamMatches.Count > 0 || allMajorDreamMatches2.Count > 0)
							{
								this.SimDescription.LifetimeWish = LifetimeWishSelectionDialog.Show(this.SimDescription, Sims3.Gameplay.Utilities.Localization.LocalizeString("Ui/Caption/LifetimeWishSelectionDialog:InitialCaption", new object[0]), allMajorDreamMatches, allMajorDreamMatches2, false);
								createdSim.DreamsAndPromisesManager.TryAddLifetimeWish();
							}
						}
						Sims3.Gameplay.Skills.InfluenceSkill.ShowInfluenceDreamJobs(createdSim);
					}
				}
				// Runs for every live sim; non-selectable sims also get an NPC inventory.
				createdSim.GrantSpecialObjects(false, true);
				if (!createdSim.IsSelectable)
				{
					createdSim.SeedNPCInventory(true);
				}
				if (AgingState.AgeUpToNpc)
				{
					createdSim.ResetSacsDefaultParameters();
					if (this.SimDescription.Age == CASAgeGenderFlags.Child && createdSim.IsSelectable)
					{
						// When the dialog returns true, the sim becomes never selectable, and if
						// it was the selected sim, selection and camera move to the next sim.
						bool flag = TwoButtonDialog.Show(Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Debug:AgingChooseToNPC", new object[0]), Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Debug:AgingMakeNPC", new object[0]), Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Debug:AgingControlSim", new object[0]));
						if (flag)
						{
							createdSim.SimDescription.IsNeverSelectable = true;
							if (createdSim == PlumbBob.SelectedActor)
							{
								LotManager.SelectNextSim();
								Camera.FocusOnSelectedSim();
							}
						}
					}
				}
				createdSim.Household.UpdateMotivesToLookAfterBabiesAndToddlers();
			}
			// Sims the player does not control, whether uninstantiated or not selectable, receive
			// random skills for their new age.
			if (this.SimDescription.CreatedSim == null || !this.SimDescription.CreatedSim.IsSelectable)
			{
				this.AssignRandomSkills();
			}
			// Children and teens get a school; a young adult or older leaves any school job as
			// graduated.
			if (this.SimDescription.Child || this.SimDescription.Teen)
			{
				this.SimDescription.AssignSchool();
			}
			else if (this.SimDescription.YoungAdultOrAbove && this.SimDescription.CareerManager != null && this.SimDescription.CareerManager.School != null)
			{
				this.SimDescription.CareerManager.School.LeaveJob(Career.LeaveJobReason.kGraduated);
			}
			// The spoiled-gift history is dropped once the sim reaches teen or older.
			if (this.SimDescription.TeenOrAbove && this.SimDescription.SpoiledGiftHistory != null)
			{
				this.SimDescription.SpoiledGiftHistory.Clear();
				this.SimDescription.SpoiledGiftHistory = null;
			}
			if (this.SimDescription.Household != null)
			{
				this.SimDescription.Household.InvalidateThumbnail();
			}
			// Progress and per-age day counts restart at zero for the new stage.
			this.AgingYearsPassedSinceLastTransition = 0f;
			this.DayPassedSinceLastTransition = false;
			this.SimDescription.UserDaysInCurrentAge = 0;
			if (createdSim != null)
			{
				Sims3.Gameplay.UI.HudModel hudModel = (Sims3.Gameplay.UI.HudModel)Responder.Instance.HudModel;
				if (hudModel != null)
				{
					// Each mood has its own portrait, so both the default and the portrait-camera
					// thumbnails are invalidated for every MoodID value before the HUD is told
					// about the age and appearance change.
					int length = Enum.GetValues(typeof(MoodID)).Length;
					for (int i = 0; i < length; i++)
					{
						ThumbnailKey thumbnailForGameObject = hudModel.GetThumbnailForGameObject(createdSim.ObjectId, ThumbnailSize.Medium, i);
						ThumbnailManager.InvalidateThumbnail(thumbnailForGameObject);
						thumbnailForGameObject.mCamera = ThumbnailCamera.Portrait;
						ThumbnailManager.InvalidateThumbnail(thumbnailForGameObject);
					}
					hudModel.OnSimAgeChanged(createdSim.ObjectId);
					hudModel.OnSimAppearanceChanged(createdSim.ObjectId);
				}
			}
			// An adult or older pet in the active household that was never named is offered naming
			// now.
			if (this.SimDescription.AdultOrAbove && this.SimDescription.PetManager != null)
			{
				if (!this.SimDescription.PetManager.HasBeenNamed && this.SimDescription.Household == Household.ActiveHousehold)
				{
					Sim.NamePet.SetupNameForPet(this.SimDescription, false);
				}
			}
			Sims3.Gameplay.EventSystem.EventTracker.SendEvent(Sims3.Gameplay.EventSystem.EventTypeId.kDnPRetestVisibleNodes);
		}

		/// <summary>
		/// Picks the skill pool by species and the two level tables by age: "New" tables for skills
		/// the sim cannot yet see, "Existing" tables for visible ones. Dog and LittleDog share
		/// tables. Any age without a case, such as a human child or a young pet, returns without
		/// change.
		/// </summary>
		private void AssignRandomSkills()
		{
			SkillNames[] array = Sims3.Gameplay.ActorSystems.AgingManager.kNPCGrantedSkills;
			int[] array2;
			int[] array3;
			switch (this.SimDescription.Species)
			{
			case CASAgeGenderFlags.Horse:
				array = Sims3.Gameplay.ActorSystems.AgingManager.kNPCHorseGrantedSkills;
				switch (this.SimDescription.Age)
				{
				case CASAgeGenderFlags.Elder:
					array2 = Sims3.Gameplay.ActorSystems.AgingManager.kElderHorseNewSkills;
					array3 = Sims3.Gameplay.ActorSystems.AgingManager.kElderHorseExistingSkills;
					break;
				case CASAgeGenderFlags.Adult:
					array2 = Sims3.Gameplay.ActorSystems.AgingManager.kAdultHorseNewSkills;
					array3 = Sims3.Gameplay.ActorSystems.AgingManager.kAdultHorseExistingSkills;
					break;
				default:
					return;
				}
				break;
			case CASAgeGenderFlags.Cat:
				array = Sims3.Gameplay.ActorSystems.AgingManager.kNPCCatGrantedSkills;
				switch (this.SimDescription.Age)
				{
				case CASAgeGenderFlags.Elder:
					array2 = Sims3.Gameplay.ActorSystems.AgingManager.kElderCatNewSkills;
					array3 = Sims3.Gameplay.ActorSystems.AgingManager.kElderCatExistingSkills;
					break;
				case CASAgeGenderFlags.Adult:
					array2 = Sims3.Gameplay.ActorSystems.AgingManager.kAdultCatNewSkills;
					array3 = Sims3.Gameplay.ActorSystems.AgingManager.kAdultCatExistingSkills;
					break;
				default:
					return;
				}
				break;
			case CASAgeGenderFlags.Dog:
			case CASAgeGenderFlags.LittleDog:
				array = Sims3.Gameplay.ActorSystems.AgingManager.kNPCDogGrantedSkills;
				switch (this.SimDescription.Age)
				{
				case CASAgeGenderFlags.Elder:
					array2 = Sims3.Gameplay.ActorSystems.AgingManager.kElderDogNewSkills;
					array3 = Sims3.Gameplay.ActorSystems.AgingManager.kElderDogExistingSkills;
					break;
				case CASAgeGenderFlags.Adult:
					array2 = Sims3.Gameplay.ActorSystems.AgingManager.kAdultDogNewSkills;
					array3 = Sims3.Gameplay.ActorSystems.AgingManager.kAdultDogExistingSkills;
					break;
				default:
					return;
				}
				break;
			default:
				switch (this.SimDescription.Age)
				{
				case CASAgeGenderFlags.Teen:
					array2 = Sims3.Gameplay.ActorSystems.AgingManager.kTeenNewSkills;
					array3 = Sims3.Gameplay.ActorSystems.AgingManager.kTeenExistingSkills;
					break;
				case CASAgeGenderFlags.YoungAdult:
					array2 = Sims3.Gameplay.ActorSystems.AgingManager.kYoungAdultNewSkills;
					array3 = Sims3.Gameplay.ActorSystems.AgingManager.kYoungAdultExistingSkills;
					break;
				case CASAgeGenderFlags.Adult:
					array2 = Sims3.Gameplay.ActorSystems.AgingManager.kAdultNewSkills;
					array3 = Sims3.Gameplay.ActorSystems.AgingManager.kAdultExistingSkills;
					break;
				case CASAgeGenderFlags.Elder:
					array2 = Sims3.Gameplay.ActorSystems.AgingManager.kElderNewSkills;
					array3 = Sims3.Gameplay.ActorSystems.AgingManager.kElderExistingSkills;
					break;
				default:
					return;
				}
				break;
			}
			SkillManager skillManager = this.SimDescription.SkillManager;
			List<SkillNames> list = new List<SkillNames>();
			List<SkillNames> list2 = new List<SkillNames>();
			SkillNames[] array4 = array;
			for (int i = 0; i < array4.Length; i++)
			{
				SkillNames skillNames = array4[i];
				// Skills that have no static definition are skipped.
				if (!(Sims3.Gameplay.Skills.SkillManager.GetStaticSkill(skillNames) == null))
				{
					if (!skillManager.IsPlayerVisible(skillNames))
					{
						list.Add(skillNames);
					}
					else
					{
						list2.Add(skillNames);
					}
				}
			}
			// Visible skills are raised first, then unseen ones, each from its own candidate list.
			AgingState.IncrementSkills(skillManager, array3, list2);
			AgingState.IncrementSkills(skillManager, array2, list);
		}

		/// <summary>
		/// Reads the table as (minimum, maximum) pairs, and each pair removes one random candidate.
		/// With {1,3,0,2} and candidates A, B and C, two skills are picked: the first gains 1 to 3
		/// levels, and the second gains 0 to 2, where 0 leaves it untouched. The loop stops early
		/// when candidates run out.
		/// </summary>
		private static void IncrementSkills(Sims3.Gameplay.Skills.SkillManager skillManager, int[] skillLevelData, List<SkillNames> candidateSkills)
		{
			for (int i = 0; i < skillLevelData.Length; i += 2)
			{
				if (candidateSkills.Count == 0)
				{
					return;
				}
				// Both bounds are inclusive here, since Count - 1 is a valid index.
				int index = RandomUtil.GetInt(0, candidateSkills.Count - 1);
				SkillNames skillNames = candidateSkills[index];
				candidateSkills.RemoveAt(index);
				int @int = RandomUtil.GetInt(skillLevelData[i], skillLevelData[i + 1]);
				if (@int > 0)
				{
					Sims3.Gameplay.Skills.Skill skill = skillManager.AddElement(skillNames);
					skill.ForceSkillLevelUp(skill.SkillLevel + @int);
				}
			}
		}

		/// <summary>
		/// Cancels pending alarms and removes the description from AgingManager's tracking.
		/// </summary>
		public void DeathTransitionStarted()
		{
			AgingManager.Singleton.CancelAgingAlarmsForSim(this);
			AgingManager.Singleton.RemoveSimDescription(this.SimDescription);
		}

		/// <summary>
		/// Acts only when a transition was deferred. The builder task runs to completion while the
		/// thread yields. A reset or cancellation discards the task and retries from scratch, and
		/// any other exception propagates. The caller's outfit key is then replaced with its mapped
		/// new key, or with the first new Everyday outfit, before the age advances one stage and
		/// the transition completes as an age-up with motive tuning updated.
		/// </summary>
		public void PreInstantiateSim(ref ResourceKey outfitKey)
		{
			if (this.SimBuilderTaskDeferred)
			{
				bool done = false;
				while (!done)
				{
					try
					{
						this.StartSimBuilderTask();
						while (!this.SimBuilderTask.Done)
						{
							Simulator.Sleep(0u);
						}
						done = true;
						this.SimBuilderTaskDeferred = false;
					}
					catch (Exception ex)
					{
						if (this.SimBuilderTask != null)
						{
							this.SimBuilderTask.Stop();
							this.SimBuilderTask = null;
						}
						if (!(ex is ResetException) && !(ex is OperationCanceledException))
						{
							throw;
						}
					}
				}
				ResourceKey value;
				if (!this.SimBuilderTask.OldOutfitKeyToNewOutfitKeyMap.TryGetValue(outfitKey, out value))
				{
					value = this.SimBuilderTask.NewOutfits[OutfitCategories.Everyday][0].Key;
				}
				outfitKey = value;
				this.SimDescription.Age = AgingState.GetNextOlderAge(this.SimDescription.Age, this.SimDescription.Species);
				this.AgeTransitionCompleted(null, false, true);
			}
		}

		/// <summary>
		/// Humans and an unset species follow the full chain Baby → Toddler → Child → Teen →
		/// YoungAdult → Adult → Elder. Other species jump from Child to Adult. Elder stays Elder,
		/// and any unlisted age is returned unchanged; a Dog Child, for example, yields Adult.
		/// </summary>
		public static CASAgeGenderFlags GetNextOlderAge(CASAgeGenderFlags age, CASAgeGenderFlags species)
		{
			if (species == CASAgeGenderFlags.Human || species == (CASAgeGenderFlags)0)
			{
				CASAgeGenderFlags result;
				switch (age)
				{
				case CASAgeGenderFlags.Baby:
					result = CASAgeGenderFlags.Toddler;
					return result;
				case CASAgeGenderFlags.Toddler:
					result = CASAgeGenderFlags.Child;
					return result;
				case CASAgeGenderFlags.Child:
					result = CASAgeGenderFlags.Teen;
					return result;
				case CASAgeGenderFlags.Teen:
					result = CASAgeGenderFlags.YoungAdult;
					return result;
				case CASAgeGenderFlags.YoungAdult:
					result = CASAgeGenderFlags.Adult;
					return result;
				case CASAgeGenderFlags.Adult:
					result = CASAgeGenderFlags.Elder;
					return result;
				case CASAgeGenderFlags.Elder:
					result = CASAgeGenderFlags.Elder;
					return result;
				}
				result = age;
				return result;
			}
			if (age == CASAgeGenderFlags.Child)
			{
				return CASAgeGenderFlags.Adult;
			}
			if (age == CASAgeGenderFlags.Adult)
			{
				return CASAgeGenderFlags.Elder;
			}
			if (age == CASAgeGenderFlags.Elder)
			{
				return CASAgeGenderFlags.Elder;
			}
			return age;
		}

		/// <summary>
		/// True when the live sim has a queued AgeUp interaction, or when any existing
		/// AgeUpNpcSituation refers to this description.
		/// </summary>
		public bool IsAgingInProgress()
		{
			if (this.SimDescription.CreatedSim != null && this.SimDescription.CreatedSim.InteractionQueue.HasInteractionOfType(AgeUp.Singleton))
			{
				return true;
			}
			foreach (Sims3.Gameplay.Autonomy.Situation situation in Sims3.Gameplay.Autonomy.Situation.sAllSituations)
			{
				AgeUpNpcSituation ageUpNpcSituation = situation as AgeUpNpcSituation;
				if (ageUpNpcSituation != null && ageUpNpcSituation.SimDescription == this.SimDescription)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Reports success without writing any property.
		/// </summary>
		public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			return true;
		}

		/// <summary>
		/// Reports success without reading any property.
		/// </summary>
		public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			return true;
		}

		/// <summary>
		/// The species minimum plus this sim's extension; a 20-day minimum with an 8-day extension
		/// gives 28.
		/// </summary>
		public float MinimumElderLifeSpanInSimDays
		{
			get
			{
				float elderMinimumAgeInSimDays = AgingManager.Singleton.GetElderMinimumAgeInSimDays(this.SimDescription.Species);
				return elderMinimumAgeInSimDays + this.ElderLifeSpanExtensionInSimDays;
			}
		}

		/// <summary>
		/// Reasons IsSimAllowedToAgeUpWithoutCake can report; None accompanies an allowed
		/// transition.
		/// </summary>
		private enum AgeTransitionWithoutCakeFailureReason
		{
			None,
			InRabbitHole,
			OnActivelyVisibleLot,
			OngoingBirthdayParty
		}
	}
}
