/*
 * Runs the Stylist active career: it decides which makeover jobs a playable stylist is offered,
 * builds and tracks each Makeover job, and drives the client Sim and the fashion socials that
 * finish the work. One shared listener turns story events about NPCs into pending job specs, which
 * are kept in a static, persisted queue. When the career asks for a new random job, those pending
 * specs compete by weight with newly built non-event specs, and each candidate is validated
 * against a lot before it becomes a job. A created Makeover keeps or picks a client and opens a
 * MakeoverSituation, whose WaitAround child brings the client to the job lot and keeps them
 * waiting near the stylist; the job ends if the client leaves the lot, waits too long or is
 * disposed. Per-stylist solicit rejections, a daily job counter and a shared repeating alarm
 * during work hours decide when low-level stylists get another try.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
	/// <summary>
	/// Each instance belongs to one stylist Sim (OwnerSim), while the static fields below are
	/// shared by every Stylist instance in the game.
	/// </summary>
	public class Stylist : PortfolioActiveCareer
	{
		#region Constants
		/// <summary>
		/// Prefix for this career's strings; LocalizeString appends a colon and the entry name to
		/// it.
		/// </summary>
		private const string sLocalizationKey = "Gameplay/ActiveCareer/ActiveCareers/Stylist";
		/// <summary>
		/// The localized text of this key plus an ellipsis forms the pie-menu path under which
		/// DiscussFashion lists its socials.
		/// </summary>
		private const string kFashionInteractionsPathKey = "Gameplay/ActiveCareer/ActiveCareers/Stylist:Fashion";
		/// <summary>
		/// In days, and used three ways: an age-up job needs more than this long before the client
		/// ages again, a randomly chosen job is accepted only if it stays valid at least this long,
		/// and jobs for teen-or-younger clients are capped at this length.
		/// </summary>
		private const float kMinimumJobValidityLength = 1f;
		/// <summary>
		/// Change flags handed to NumOutfitsWithSpecifiedChanges when counting how many outfits of
		/// a category changed enough to finish an outfit task.
		/// </summary>
		private const CASChangeReporter.ChangeFlags kPrimaryOutfitCategoryChangeFlags = (CASChangeReporter.ChangeFlags)224;
		#endregion
		
		#region Localization
		/// <summary>
		/// Example: LocalizeString("SolicitJobAcceptedTns", ...) looks up the key made of
		/// sLocalizationKey, a colon and that name.
		/// </summary>
		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}
		#endregion

		#region Tunable
		/// <summary>
		/// FreestyleMakeoverUnlockJobLevel is also read by this class: below it, jobs need a
		/// styling station on the lot, event jobs may move to commercial lots, and the low-level
		/// retry alarm considers the stylist.
		/// </summary>
		[Tunable, TunableComment("Career level at which the 'freestyle makeover' social interaction becomes available to Sims in the Stylist Active Career.")]
		public static int FreestyleMakeoverUnlockJobLevel = 3;

		[Tunable, TunableComment("Career level at which the 'give fashion advice' social interaction becomes available to Sims in the Stylist Active Career.")]
		public static int GiveFashionAdviceUnlockJobLevel = 6;

		[Tunable, TunableComment("Career level at which the 'compliment fashion sense' social interaction becomes available to Sims in the Stylist Active Career.")]
		public static int ComplimentFashionSenseUnlockJobLevel = 1;

		[Tunable, TunableComment("Career level at which the 'insult fashion sense' social interaction becomes available to Sims in the Stylist Active Career.")]
		public static int InsultFashionSenseUnlockJobLevel = 1;

		/// <summary>
		/// Read only by OnNpcStylistBecameSelectable, which force-promotes the newly added career
		/// to this level.
		/// </summary>
		[Tunable, TunableComment("When the NPC Stylist becomes selectable (e.g. through marriage) they are placed in the Stylist Active Career at this career level.")]
		private static int kStylistActiveCareerLevelForNpcStylistSelectable = 8;

        /// <summary>
        /// Read by GetJobDestinationType: while Level is below this value, every job destination is
        /// forced to Commercial.
        /// </summary>
        [Tunable, TunableComment("Career level before which we force Stylist Jobs to be on Salon Lots.  Starting at this career level we choose Jobs on the Lot types specified in the JobsAndTasks.xls spreadsheet (tuned to *Residential and Salon Lots* at the time this variable was created).")]
        private static int kHouseCallsUnlockedCareerLevel = 3;

        /// <summary>
        /// Queue of event-driven job specs built by StylistEventListener and shared by all
        /// stylists. ChooseNewRandomJobToCreate draws from it and removes the spec it turns into a
        /// job. New entries go on the end, so index 0 holds the oldest entry, and that is the one
        /// PrunePendingJobData drops when the queue is over its limit.
        /// </summary>
        [PersistableStatic]
		private static List<MakeoverCreationSpec> sPendingJobData = new List<MakeoverCreationSpec>(kMaximumLengthOfPendingEventDrivenJobQueue);

		/// <summary>
		/// Cap that PrunePendingJobData checks after it has removed stale entries.
		/// </summary>
		[Tunable, TunableComment("Maximum number of story-progression related possible jobs to remember before forgetting old ones.")]
		private static int kMaximumLengthOfPendingEventDrivenJobQueue = 20;

		/// <summary>
		/// Upper bound for a spec's ValidForDays: non-age jobs get exactly this, and age-up jobs
		/// get the smaller of this and the days until the client ages.
		/// </summary>
		[Tunable, TunableComment("Range:  number of days  Description:  Max number of days a job remains available before disappearing.")]
		private static float kMaximumJobLength = 4;
		
		/// <summary>
		/// Compared against the hours elapsed since a rejection recorded in mSolicitFailures.
		/// </summary>
		[Tunable, TunableComment("Number of Sim hours that a client Sim cannot be styled for by a playable Stylist after they turn down the Stylist's 'Solicit Job' attempt.")]
		private static float kSolicitFailureTimeoutHours = 24;

		[Tunable, TunableComment("The number of hours early a Sim can show up for work and wait outside.")]
		public static float kNumHoursEarlyCanShowUpForWork = 2;

		/// <summary>
		/// Period of the shared repeating alarm, started in RegularWorkDayStartAlarmHandler, that
		/// runs TryCreateJobForLowLevelStylistIfNecessary.
		/// </summary>
		[Tunable, TunableComment("How often in Sim hours we try to create a Job for low-level playable Stylists.  This helps solve the bug where multiple Stylist Sims in the playable household will result in a Job being created only for 1 Stylist (due to only 1 Job per Lot and Stylists requiring Salon Lot due to not having Makeover Freestyle yet).")]
		public static float kTryCreateLowLevelStylistJobFrequency = 2;

		/// <summary>
		/// One alarm serves all stylists. It is set when a work day starts with no alarm running
		/// and cleared by RegularWorkDayEndAlarmHandler; kInvalidHandle means no alarm is running.
		/// </summary>
		[PersistableStatic(true)]
		private static AlarmHandle sTryCreateLowLevelStylistJobAlarm = AlarmHandle.kInvalidHandle;

		[Tunable, TunableComment("Number of Styling Skill points we give to a Sim after completing each 'Makeover Freestyle' social interaction.  This is Immediate Delta ('chunk') gain, not Continuous Flow gain.")]
		public static float StylingSkillPointsPerMakeoverFreestyle = 800f;
		#endregion

		/// <summary>
		/// Reset to zero at each work-day start and incremented when a Makeover job shuts down; a
		/// nonzero value keeps this stylist out of the low-level retry.
		/// </summary>
		private int mNumJobsCreatedToday;

		#region Constructors
		public Stylist()
		{
		}

		public Stylist(OccupationNames guid) : base(guid)
		{
		}
		#endregion

		#region Properties
		/// <summary>
		/// Each solicit property returns a new definition on every read, identified by the social's
		/// name.
		/// </summary>
		public override SocialInteractionA.Definition SocialDefinitionSolicitAccept
		{
			get { return new SolicitJobWithPortfolio.Definition("Solicit Job Stylist Accept"); }
		}

		public override SocialInteractionA.Definition SocialDefinitionSolicitAcceptCarrying
		{
			get { return new SolicitJobWithPortfolio.Definition("Solicit Job Stylist Accept Carrying"); }
		}

		public override SocialInteractionA.Definition SocialDefinitionSolicitReject
		{
			get { return new SolicitJobWithPortfolio.Definition("Solicit Job Stylist Reject"); }
		}

		public override SocialInteractionA.Definition SocialDefinitionAssessNeeds
		{
			get { return new SocialInteractionA.Definition("Assess Needs", new string[0], null, false); }
		}

		public override bool UseGotoWorkButton
		{
			get { return true; }
		}

		public override float NumHoursEarlyCanShowUpForWork
		{
			get { return kNumHoursEarlyCanShowUpForWork; }
		}
		#endregion
		
		#region Base Class
		/// <summary>
		/// Returns false, so no failure notice is shown, when the owner already stands on a lot of
		/// the required commercial subtype; otherwise a notice is shown only if IsAllowedToWork
		/// says no.
		/// </summary>
		public override bool ShowFailureToGoToWorkTns(InteractionInstance interaction)
		{
			Lot curLot = OwnerSim.LotCurrent;
			if (curLot != null && curLot.CommercialLotSubType == RequiredLotType) {
				return false;
			}
			return !IsAllowedToWork();
		}

		public override string GetTextForFailureToGoToWork()
		{
			// Reuses the generic rabbit-hole 'closed' text, filled with the hours until work
			// starts.
			string closedDescString = Localization.LocalizeString("Gameplay/Careers/WorkInRabbitHole:Closed", new object[] { (string) this.GetHoursUntilWorkStringRaw()});
			return closedDescString;
		}

		public override bool IsActiveCareerAvailable()
		{
			return IsStylistActiveCareerAvailable();
		}

		/// <summary>
		/// True as soon as any lot of the required commercial subtype holds at least one
		/// IStylingStation; a null or empty lot list gives false. It is static, so it can be asked
		/// without a Stylist instance.
		/// </summary>
		public static bool IsStylistActiveCareerAvailable()
		{
			List<Lot> salonLots = LotManager.GetCommercialLots((CommercialLotSubType)30);
			if (salonLots != null)
			{
				foreach (Lot lot in salonLots)
				{
					if (lot.CountObjects<IStylingStation>() > 0)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// This is the same numeric subtype that IsStylistActiveCareerAvailable and
		/// ChooseNewRandomJobToCreate search for.
		/// </summary>
		public override SimIFace.CommercialLotSubType RequiredLotType
		{
			get { return (CommercialLotSubType)30; }
		}

		/// <summary>
		/// If no qualifying lot with a styling station remains, the stylist leaves the career at
		/// once; otherwise nothing is changed.
		/// </summary>
		public override void RepairLocation()
		{
			if (!IsActiveCareerAvailable())
			{
				LeaveJobNow(Career.LeaveJobReason.kDebug);
				return;
			}
		}

		/// <summary>
		/// Refuses Sims whose assigned StylistRole is active, and any request outside work hours,
		/// before deferring to the base rules.
		/// </summary>
		public override bool CanSimBeSolicited(Sim sim)
		{
			Styling.StylistRole stylist = sim.SimDescription.AssignedRole as Styling.StylistRole;
			if (stylist != null && stylist.IsActive)
			{
				return false;
			}
			if (!IsWorkHour(SimClock.CurrentTime()))
			{
				return false;
			}
			return base.CanSimBeSolicited(sim);
		}

		/// <summary>
		/// Only a MakeoverCreationSpec can become a job; any other spec type yields null.
		/// </summary>
		protected override Job CreateJob(JobCreationSpec spec)
		{
			MakeoverCreationSpec data = spec as MakeoverCreationSpec;
			if (data == null)
			{
				return null;
			}
			return new Makeover(data);
		}

		/// <summary>
		/// Adds two rules on top of the base check: a residential lot must have a household, and
		/// while Level is below FreestyleMakeoverUnlockJobLevel the lot must contain a styling
		/// station. Example with the default unlock level 3: a level-2 stylist fails on a house
		/// without a station, while a level-3 stylist passes on the same house.
		/// </summary>
		protected override bool IsJobValidForCreation(JobId jobId, Lot lot)
		{
			if (!base.IsJobValidForCreation(jobId, lot))
			{
				return false;
			}
			if (lot.LotType == LotType.Residential && lot.Household == null)
			{
				return false;
			}
			if (this.Level < FreestyleMakeoverUnlockJobLevel)
			{
				IStylingStation[] stations = Queries.GetObjects<IStylingStation>(lot);
				if (stations.Length == 0)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Becoming selectable and starting a new job both make sure the shared story-event
		/// listener exists; AddEventListeners does nothing if it already does.
		/// </summary>
		public override void OnOwnerBecameSelectable()
		{
			base.OnOwnerBecameSelectable();
			this.AddEventListeners();
		}

		public override void SetAttributesForNewJob(CareerLocation location, ulong lotId, bool bRequestFromCharacterImport)
		{
			// The uniforms are shuffled before the base setup runs, so the per-level table is
			// ready for GetUniformBaseNameForLevel.
			RandomizeLevelUniformBaseNames();
			base.SetAttributesForNewJob(location, lotId, bRequestFromCharacterImport);
			this.AddEventListeners();
		}

		/// <summary>
		/// Uniform name per career level, stored at index level-1; null until
		/// RandomizeLevelUniformBaseNames fills it.
		/// </summary>
		private string[] mLevelUniformBaseNames = null;

		public override string GetUniformBaseNameForLevel(int level, out ProductVersion product)
		{
			// Only levels 1 through Length use the shuffled table, reported as EP2 content; level
			// 0, a negative level or a level beyond the table falls back to the base lookup.
			if (mLevelUniformBaseNames != null && level > 0 && mLevelUniformBaseNames.Length >= level)
			{
				product = ProductVersion.EP2;
				return mLevelUniformBaseNames[level - 1];
			}
			return base.GetUniformBaseNameForLevel(level, out product);
		}

		protected override void OnLevelUp()
		{
			base.OnLevelUp();
			// Reaching HighestLevel grants the permanent buff on that level-up.
			if (this.Level == this.HighestLevel)
			{
				OwnerSim.BuffManager.AddElement(BuffNames.StylinPermanent, Origin.FromStylistCareerMaxLevel);
			}
		}

		protected override JobDestinaitonType GetJobDestinationType(Sims3.Gameplay.Careers.JobId jobId, JobStaticData jobStaticData)
		{
			if (Level < kHouseCallsUnlockedCareerLevel) {
				return JobDestinaitonType.Commercial;
			}
			return base.GetJobDestinationType(jobId, jobStaticData);
		}

		public override bool TryCreateJobCreationSpec(JobId jobId, Lot lot, out JobCreationSpec jobCreationSpec)
		{
			// Builds a spec pinned to the given lot and tries it with that lot as the only
			// candidate, ignoring cooldowns. The LotId comparison makes success mean the spec is
			// still on the requested lot.
			MakeoverCreationSpec data = new MakeoverCreationSpec(this, jobId, lot.LotId);
			List<Lot> candidateLots = new List<Lot>(1);
			candidateLots.Add(lot);
			if (this.TryChooseLotAndFillInJobCreationSpec(data, candidateLots, lot.LotId, true) && data.LotId == lot.LotId)
			{
				jobCreationSpec = data;
				return true;
			}
			jobCreationSpec = null;
			return false;
		}

		#endregion

		#region Utility Methods for Choosing Jobs

		/// <summary>
		/// Splits job ids into those created only from story events (true) and those that can be
		/// created at random (false). Ids not listed, including Invalid, count as random. The true
		/// set matches the ids that StylistEventListener.ProcessEvent assigns.
		/// </summary>
		private bool JobIsEventDriven(JobId jobId)
		{
			switch (jobId)
			{
				case JobId.StylistHairstyle:
				case JobId.StylistHairColor:
				case JobId.StylistMakeup:
				case JobId.StylistFacialHair:
				case JobId.StylistShoes:
				case JobId.StylistAccessories:
				case JobId.StylistEveryday:
				case JobId.StylistFormalwear:
				case JobId.StylistSwimwear:
				case JobId.StylistSleepwear:
				case JobId.StylistAthletic:
				case JobId.StylistFullWardrobe:
				case JobId.StylistFancyLook:
				case JobId.StylistEverydayMultiple:
					return false;

				case JobId.StylistAgeUpToTeen:
				case JobId.StylistMarriage:
				case JobId.StylistJoinedNewCareer:
				case JobId.StylistAgeUpToAdult:
				case JobId.StylistAgeUpToElder:
				case JobId.StylistAgeUpToYoungAdult:
				case JobId.StylistCareerPromotion:
				case JobId.StylistCareerHired:
				case JobId.StylistEngaged:
				case JobId.StylistSplitUp:
				case JobId.StylistMarriageOnTheRocks:
				case JobId.StylistAchievedMaximumFitness:
				case JobId.StylistPerformedGuitar:
				case JobId.StylistPerformedConcert:
				case JobId.StylistFamilyMovedToTown:
				case JobId.StylistCareerGotRaise:
				case JobId.StylistCareerFired:
				case JobId.StylistCareerQuitJob:
				case JobId.StylistCareerRetired:
				case JobId.StylistSnuckOutAfterCurfew:
				case JobId.StylistCaughtSimCheatingOnMe:
				case JobId.StylistMournedSim:
				case JobId.StylistStoryProgressionMovedInWithPartner:
				case JobId.StylistHousePartySoon:
				case JobId.StylistOffLotPartySoon:
				case JobId.StylistHadBaby:
					return true;
			}
			return false;
		}

		/// <summary>
		/// Validates the spec against its own lot and, on success, sets how many days it stays
		/// available. The checks run in this order: base creation rules and cooldown, then the
		/// residential household checks, then the client requirement for event jobs, then the
		/// per-job validity window.
		/// </summary>
		private bool ValidateLotAndFillInJobCreationSpec(MakeoverCreationSpec data, bool ignoreCooldown)
		{
            Lot lot = LotManager.GetLot(data.LotId);
            if (!this.IsJobValidForCreation(data.mJobId, lot))
            {
                return false;
            }
            // ignoreCooldown is true when called from TryCreateJobCreationSpec and false for
            // random and customer jobs.
            if (!ignoreCooldown && this.IsJobProhibitedDueToCooldown(data.JobId, data.LotId))
            {
                return false;
            }

            if (data.mLot.LotType == LotType.Residential)
            {
                Household h = lot.Household;
                if (h == null)
                {
                    return false;
                }
                if (data.JobId == JobId.StylistMakeup || data.JobId == JobId.StylistFacialHair)
                {
                    // Make sure that at least one Sim in the household is a valid 
                    // target for the job (i.e. female for Makeup or male for Facial Hair).
                    bool isAtLeastOneHouseholdMemberValid = false;
                    foreach (Sim sim in h.Sims)
                    {
                        // IsJobValidForSim also applies its school-day rule here. The |= keeps
                        // checking every member, and one valid Sim is enough.
                        isAtLeastOneHouseholdMemberValid |= Stylist.IsJobValidForSim(sim, data.JobId);
                    }
                    if (!isAtLeastOneHouseholdMemberValid)
                    {
                        return false;
                    }
                }
            }

            SimDescription client = null;
			// Event-driven specs must carry a client. Random specs may have none at this point and
			// get one later, when the job picks a target.
			if (JobIsEventDriven(data.JobId))
			{
                client = data.Client;
                if (client == null)
                {
					return false;
                }
            }

			// For the four age-up jobs, the client must already be in the matching age and more
			// than kMinimumJobValidityLength days from aging again; the window is the smaller of
			// those days and kMaximumJobLength. Example: 2.5 days left gives 2.5 days, 6 days left
			// gives 4, and 0.5 days left fails.
			bool success = false;
            switch (data.JobId)
			{
				case JobId.StylistAgeUpToTeen:
				{
					if (client.Teen)
					{
						float timeUntilAge = AgingManager.NumDaysBeforeAging(client);
						if (timeUntilAge > kMinimumJobValidityLength)
						{
							data.ValidForDays = Math.Min(timeUntilAge, kMaximumJobLength);
							success = true;
						}
					}
					break;
				}
				case JobId.StylistAgeUpToYoungAdult:
				{
					if (client.YoungAdult)
					{
						float timeUntilAge = AgingManager.NumDaysBeforeAging(client);
						if (timeUntilAge > kMinimumJobValidityLength)
						{
							data.ValidForDays = Math.Min(timeUntilAge, kMaximumJobLength);
							success = true;
						}
					}
					break;
				}
				case JobId.StylistAgeUpToAdult:
				{
					if (client.Adult)
					{
						float timeUntilAge = AgingManager.NumDaysBeforeAging(client);
						if (timeUntilAge > kMinimumJobValidityLength)
						{
							data.ValidForDays = Math.Min(timeUntilAge, kMaximumJobLength);
							success = true;
						}
					}
					break;
				}
				case JobId.StylistAgeUpToElder:
				{
					if (client.Elder)
					{
						float timeUntilAge = AgingManager.NumDaysBeforeAging(client);
						if (timeUntilAge > kMinimumJobValidityLength)
						{
							data.ValidForDays = Math.Min(timeUntilAge, kMaximumJobLength);
							success = true;
						}
					}
					break;
				}
				default:
				{
					// Covers random jobs and non-age event jobs alike.
					data.ValidForDays = kMaximumJobLength;
					success = true;
					break;
				}
			}

            if (success)
			{
                // Jobs for young clients only stay available for a single day.
                if (client != null && client.TeenOrBelow)
                {
                    // Example: a 4-day window for a teen client drops to 1 day.
                    data.ValidForDays = Math.Min(kMinimumJobValidityLength, data.ValidForDays);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Decides which lot the spec uses, then validates it there. An event-driven spec keeps its
		/// own lot when that lot is among the candidates; otherwise, for stylists below the
		/// freestyle level, it may move to a commercial candidate lot where no member of the
		/// owner's household already has a job. Random specs simply take randomLotId. Returns false
		/// when no usable lot is found.
		/// </summary>
		private bool TryChooseLotAndFillInJobCreationSpec(MakeoverCreationSpec data, List<Lot> candidateLots, ulong randomLotId, bool ignoreCooldown)
		{
			if (this.JobIsEventDriven(data.JobId))
			{
				if (data.LotId == 0)
				{
					return false; // Event driven spec should be filled in (LotId filled) already!
				}

				// First, try to use the LotId as-is (may have been created from 'TryCreateJobCreationSpec()').
				foreach (Lot lot in candidateLots)
				{
					if (lot.LotId == data.LotId
                        && this.ValidateLotAndFillInJobCreationSpec(data, ignoreCooldown))
                    {
					    return true;
					}
				}

				// Try to re-target the event driven job at destination community lots (to keep the Story world flowing).
				if (this.Level < FreestyleMakeoverUnlockJobLevel)
				{
					ulong originalLotId;
					foreach (Lot lot in candidateLots)
					{
						if (lot.LotType != LotType.Commercial)
						{
							continue;
						}

						if (AnySimInHouseholdHasJobOnLot(this.OwnerSim.Household, lot))
						{
							continue;
						}

						originalLotId = data.LotId;
						// The spec's lot is swapped first because
						// ValidateLotAndFillInJobCreationSpec reads the lot from the spec.
						data.LotId = lot.LotId;
						if (this.ValidateLotAndFillInJobCreationSpec(data, ignoreCooldown))
						{
							return true;
						}
						// Revert LotId to before the spec was validated, since it failed.
						data.LotId = originalLotId;
					}
				}

				// Just throw away the story progression event if it can't be applied to the Lot on which the specific career provides Jobs.
				return false;
			}
			else
			{
				// Random specs take the lot chosen by the caller; the candidate list is not
				// consulted.
				data.LotId = randomLotId;
				if (this.ValidateLotAndFillInJobCreationSpec(data, ignoreCooldown))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Filters the shared pending queue down to the specs whose client Sim is currently a valid
		/// target for this stylist on the spec's lot. It reads data.Client.CreatedSim directly, and
		/// ChooseNewRandomJobToCreate prunes specs without a client or instantiated Sim just before
		/// calling it.
		/// </summary>
		private List<MakeoverCreationSpec> GetCurrentlyValidEventDrivenJobs()
		{
			List<MakeoverCreationSpec> validJobs = new List<MakeoverCreationSpec>();
			foreach (MakeoverCreationSpec data in Stylist.sPendingJobData)
			{
				if (Makeover.IsValidMakeoverTargetForJob(data.Client.CreatedSim, this.OwnerSim, data.JobId, data.mLot))
				{
					validJobs.Add(data);
				}
			}
			return validJobs;
		}
		#endregion

		#region Choosing Jobs
		/// <summary>
		/// Builds this stylist's next random job. The steps are: ensure the listener exists, prune
		/// the pending queue, gather the valid pending event specs plus one new spec per non-event
		/// job id of the current level, weight them, collect unoccupied candidate lots, pick one
		/// spec by weight, then try lots until one validates.
		/// </summary>
		protected override bool ChooseNewRandomJobToCreate(OccupationStaticData careerStaticData, OccupationLevelStaticData levelStaticData, out JobCreationSpec jobCreationSpec)
		{
			this.AddEventListeners();

			// Weights come from the level's parallel arrays RandomCustomerJobIds and
			// RandomCustomerJobIdWeights, matched by index.
			Dictionary<JobId, float> jobWeightMap = new Dictionary<JobId, float>(levelStaticData.RandomCustomerJobIds.Length);
			StylistEventListener.PrunePendingJobData();

			List<MakeoverCreationSpec> possibleJobs = this.GetCurrentlyValidEventDrivenJobs();
			for (int i = 0; i < levelStaticData.RandomCustomerJobIds.Length; i++)
			{
				JobId jobId = levelStaticData.RandomCustomerJobIds[i];
				jobWeightMap[jobId] = (float)levelStaticData.RandomCustomerJobIdWeights[i];
				if (!this.JobIsEventDriven(jobId))
				{
					possibleJobs.Add(new MakeoverCreationSpec(this, jobId));
				}
			}
			float weight;
			foreach (MakeoverCreationSpec data in possibleJobs)
			{
				// A spec whose job id is on this level's list gets its listed weight, cut to a
				// tenth while on cooldown; for example, weight 5 on cooldown becomes 0.5. Pending
				// event specs whose id is not listed get 0.
				if (jobWeightMap.TryGetValue(data.JobId, out weight))
				{
					data.Weight = weight;
					if (this.IsJobProhibitedDueToCooldown(data.JobId, 0))
					{
						data.Weight *= 0.1f;
					}
				}
				else
				{
					data.Weight = 0;
				}
			}

			List<Lot> candidateLots = new List<Lot>();
			{       // Job must be created on a Lot where there are no existing outstanding jobs /for the occupation only/:
				List<Lot> unoccupiedLots = null;
				int i;
				if (this.TryGetCandidateResidentialLots(out unoccupiedLots))
				{
					i = 0;
					// The index only advances when nothing was removed, so the element shifted
					// into slot i is still checked.
					while (i < unoccupiedLots.Count)
					{
						if (this.HasJobAtLot(unoccupiedLots[i]))
						{
							unoccupiedLots.RemoveAt(i);
						}
						else
						{
							i++;
						}
					}
					candidateLots.AddRange(unoccupiedLots);
				}
				List<Lot> list2 = null;
				if (this.TryGetCandidateCommercialLots(JobId.Invalid, new CommercialLotSubType[]{(CommercialLotSubType)30}, out list2))
				{
					i = 0;
					while (i < list2.Count)
					{
						if (this.HasJobAtLot(list2[i]))
						{
							list2.RemoveAt(i);
						}
						else
						{
							i++;
						}
					}
					candidateLots.AddRange(list2);
				}
			}
			if (candidateLots != null && candidateLots.Count > 0)
			{
				// The spec is chosen once; the loop below only varies the lot for that same spec.
				MakeoverCreationSpec data = RandomUtil.GetWeightedRandomObjectFromList<MakeoverCreationSpec>(possibleJobs);
				Lot lot;
				while (candidateLots.Count > 0)
				{
					// The loop stops when the lot selector finds no lot for the owner's household.
					if (!this.SelectDestinationLotForRandomJob(candidateLots, this.OwnerDescription.Household, out lot))
					{
						break;
					}
					// A spec that validates but would expire in less than a day is not used.
					if (this.TryChooseLotAndFillInJobCreationSpec(data, candidateLots, lot.LotId, false) && data.ValidForDays >= kMinimumJobValidityLength)
					{
                        // Removed from the shared queue whether it was pending or newly built; a
                        // newly built spec is simply not in the list.
                        sPendingJobData.Remove(data);
                        if (data.JobStaticData != null)
                        {
                            // Pending specs were built without a Stylist instance, so the owning
                            // stylist is attached before the spec is returned.
                            data.mOccupation = this;
                            jobCreationSpec = data;
                            return true;
                        }
                    }
					// The failed lot is dropped, and the same spec is tried on the next selected
					// lot.
					candidateLots.Remove(lot);
				}
			}
			jobCreationSpec = null;
			return false;
		}

		/// <summary>
		/// Tries the level's job ids in random order without repeats, keeping only non-event ids
		/// valid for this client, all against the client's current lot. The first id that validates
		/// gets the client attached and is passed to TryCreateJobForCustomer. A client on no lot,
		/// or on the world lot, gets no job.
		/// </summary>
		public override bool CreateRandomJobForCustomer(Sim client)
		{
			OccupationLevelStaticData levelStaticData = this.GetCurrentLevelStaticData();
			List<JobId> ids = new List<JobId>(levelStaticData.RandomCustomerJobIds);
			List<Lot> candidateLots = new List<Lot>(1);
			Lot lot = client.LotCurrent;
			if (lot != null && !lot.IsWorldLot)
			{
				candidateLots.Add(lot);
				ulong lotId = lot.LotId;
				while (ids.Count > 0)
				{
					JobId jobId = RandomUtil.GetRandomObjectFromList<JobId>(ids);
					if (!this.JobIsEventDriven(jobId) && IsJobValidForSim(client, jobId))
					{
						MakeoverCreationSpec data = new MakeoverCreationSpec(this, jobId);
						if (this.TryChooseLotAndFillInJobCreationSpec(data, candidateLots, lotId, false))
						{
							data.Client = client.SimDescription;
							return TryCreateJobForCustomer(data, levelStaticData);
						}
					}
					// Removing each tried id ends the loop after at most one try per id.
					ids.Remove(jobId);
				}
			}
			return false;
		}

		/// <summary>
		/// Answers whether CreateRandomJobForCustomer could succeed. It runs the same lot and
		/// job-id tests in list order without creating anything. Before that, it refuses clients
		/// who cannot receive a makeover or are already some active-household stylist's current
		/// target, and it refuses while on vacation or in the future world when the career is
		/// unavailable there.
		/// </summary>
		public override bool CanCreateRandomJobForCustomer(Sim client)
		{
			if (!Skills.Styling.CanSimReceiveMakeover(client, this.OwnerSim, false))
			{
				return false;
			}
			if (IsStyleeJobTargetOfAnyStyler(client))
			{
				return false;
			}
			if (GameUtils.IsOnVacation() || (GameUtils.IsFutureWorld() && !this.AvailableInFutureWorld))
			{
				return false;
			}
			OccupationLevelStaticData levelStaticData = this.GetCurrentLevelStaticData();
			List<JobId> ids = new List<JobId>(levelStaticData.RandomCustomerJobIds);
			List<Lot> candidateLots = new List<Lot>(1);
			Lot lot = client.LotCurrent;
			if (lot != null && !lot.IsWorldLot)
			{
				candidateLots.Add(lot);
				ulong lotId = lot.LotId;
				foreach (JobId jobId in ids)
				{
					if (!this.JobIsEventDriven(jobId) && IsJobValidForSim(client, jobId))
					{
						MakeoverCreationSpec data = new MakeoverCreationSpec(this, jobId);
						if (TryChooseLotAndFillInJobCreationSpec(data, candidateLots, lotId, false))
						{
							return true;
						}
					}
				}
			}
			return false;
		}
		#endregion

		#region Active Career Top Level Concepts
		/// <summary>
		/// Mail notice text, gendered by the owner and filled with the owner and their portfolio.
		/// </summary>
		protected override string GetOccupationJoiningTnsTextPrefix()
		{
			return Localization.LocalizeString(this.OwnerSim.IsFemale, "Gameplay/ActiveCareer/ActiveCareers/Stylist:PortfolioMailedTns", new object[] { this.OwnerSim, this.Portfolio });
		}

		protected override string GetMedatorPortfolioName()
		{
			return "portfolioDigitalStylist";
		}

		/// <summary>
		/// Always reports that a dialog was shown; the message names the completed job's title.
		/// </summary>
		protected override bool ShowTakePhotoDialog(Job completedJob)
		{
			string message = LocalizeString("TakePhotoDialogText", new object[] { completedJob.JobTitle });
			SimpleMessageDialog.Show(string.Empty, message);
			return true;
		}

		protected override SkillNames GetAssociatedSkill()
		{
			return SkillNames.Styling;
		}

		public Dictionary<uint, TaskInfo> GetTaskNames()
		{
			return ConvertTasksToTaskInfo(false);
		}

		/// <summary>
		/// Fills mLevelUniformBaseNames with the per-level uniforms in random order, except the top
		/// level, which keeps its own. Example: HighestLevel 3 with uniforms A, B, C yields either
		/// A, B, C or B, A, C. It indexes uniforms[highestLevel - 1], so it expects level data for
		/// every level.
		/// </summary>
		private void RandomizeLevelUniformBaseNames()
		{
			int highestLevel = HighestLevel;
			if (highestLevel <= 0)
			{
				return;
			}

			List<string> uniforms = new List<string>();
			for (int level = 1; level <= highestLevel; level++)
			{
				ActiveCareerLevelStaticData levelData = GetLevelStaticData(level) as ActiveCareerLevelStaticData;
				if (levelData != null)
				{
					uniforms.Add(levelData.Uniform);
				}
			}

			// The top level keeps its own uniform; the others are shuffled.
			string topLevelUniform = uniforms[highestLevel - 1];
			uniforms.RemoveAt(highestLevel - 1);
			mLevelUniformBaseNames = new string[highestLevel];
			int index = 0;
			while (uniforms.Count > 0)
			{
				// Draws a random remaining uniform for the next lower-level slot and removes it,
				// so each uniform is used once.
				int pick = RandomUtil.GetInt(0, uniforms.Count - 1);
				mLevelUniformBaseNames[index] = uniforms[pick];
				uniforms.RemoveAt(pick);
				index++;
			}
			mLevelUniformBaseNames[highestLevel - 1] = topLevelUniform;
		}
		#endregion

		/// <summary>
		/// Drops the shared listener reference, so the next AddEventListeners call builds and
		/// registers a new one.
		/// </summary>
		public static void ClearEventListeners()
		{
			sStylistEventListener = null;
		}

		/// <summary>
		/// Creates the one listener shared by all stylists and subscribes it to each story event
		/// that can produce a pending job; later calls return early while the reference is set.
		/// </summary>
		private void AddEventListeners()
		{
			if (sStylistEventListener != null)
			{
				return;
			}

			sStylistEventListener = new StylistEventListener();
			EventTypeId[] storyEvents = new EventTypeId[]
			{
				EventTypeId.kSimAgeTransition,
				EventTypeId.kMarriage,
				EventTypeId.kCareerNewJob,
				EventTypeId.kEventCareerPromotion,
				EventTypeId.kEventCareerHired,
				EventTypeId.kEngaged,
				EventTypeId.kSplitUp,
				EventTypeId.kMarriageOnTheRocks,
				EventTypeId.kAchievedMaximumFitness,
				EventTypeId.kPerformedGuitar,
				EventTypeId.kPerformedConcert,
				EventTypeId.kFamilyMovedToTown,
				EventTypeId.kCareerGotRaise,
				EventTypeId.kCareerFired,
				EventTypeId.kCareerQuitJob,
				EventTypeId.kCareerRetired,
				EventTypeId.kSnuckOutAfterCurfew,
				EventTypeId.kCaughtSimCheatingOnMe,
				EventTypeId.kMournedSim,
				EventTypeId.kStoryProgressionMovedInWithPartner,
				EventTypeId.kHousePartySoon,
				EventTypeId.kOffLotPartySoon,
				EventTypeId.kHadBaby
			};
			foreach (EventTypeId eventId in storyEvents)
			{
				EventTracker.AddListener(eventId, new ProcessEventDelegate(sStylistEventListener.ProcessEvent), null, null);
			}
		}

		#region Story Progression / Solicit Job

		private static StylistEventListener sStylistEventListener = null;

		/// <summary>
		/// The notice appears only when the owner is selectable, and it shows both Sims.
		/// </summary>
		public override void OnSolicitJobAccepted(Sim client)
		{
			string acceptString = LocalizeString("SolicitJobAcceptedTns", new object[] { this.OwnerSim, client });
			this.OwnerSim.ShowTNSIfSelectable(acceptString, (StyledNotification.NotificationStyle)3, this.OwnerSim.ObjectId, client.ObjectId);
		}

		/// <summary>
		/// Maps a client's SimDescriptionId to the time they last turned down this stylist's
		/// solicit; the field is null whenever it would be empty.
		/// </summary>
		private Dictionary<ulong, DateAndTime> mSolicitFailures = null;

		public override void OnSolicitJobRejected(Sim client)
		{
			if (mSolicitFailures == null)
			{
				mSolicitFailures = new Dictionary<ulong, DateAndTime>();
			}
			// Overwrites any earlier rejection time for the same client, which restarts the
			// timeout.
			mSolicitFailures[client.SimDescription.SimDescriptionId] = SimClock.CurrentTime();

			string rejectString = LocalizeString("SolicitJobRejectedTns", new object[] { this.OwnerSim, client });
			this.OwnerSim.ShowTNSIfSelectable(rejectString, (StyledNotification.NotificationStyle)4, ObjectGuid.InvalidObjectGuid, this.OwnerSim.ObjectId);
		}

		/// <summary>
		/// After the base start-of-day logic (skipped when the base asks to abort), this purges
		/// stale rejections, resets the daily job counter and starts the shared retry alarm if none
		/// is running.
		/// </summary>
		protected override void RegularWorkDayStartAlarmHandler()
		{
			base.RegularWorkDayStartAlarmHandler();
			if (this.ShouldAbortStartOfDayLogic)
				return;

			this.UpdateSolicitFailureTimestamps();

			mNumJobsCreatedToday = 0;
			if (Stylist.sTryCreateLowLevelStylistJobAlarm == AlarmHandle.kInvalidHandle)
			{
				// The alarm first fires one period from now and then every period. It is persisted
				// with the save and owned by this stylist's description.
				Stylist.sTryCreateLowLevelStylistJobAlarm = AlarmManager.Global.AddAlarmRepeating(kTryCreateLowLevelStylistJobFrequency, TimeUnit.Hours,
				                                                                       TryCreateJobForLowLevelStylistIfNecessary, kTryCreateLowLevelStylistJobFrequency,
				                                                                       TimeUnit.Hours, "Stylist - Try create random Job for low level Stylist",
				                                                                       AlarmType.AlwaysPersisted, this.OwnerDescription);
			}
		}

		/// <summary>
		/// The shared alarm is removed before the base end-of-day logic, so retries only run
		/// between a start handler and an end handler.
		/// </summary>
		protected override void RegularWorkDayEndAlarmHandler()
		{
			if (Stylist.sTryCreateLowLevelStylistJobAlarm != AlarmHandle.kInvalidHandle)
			{
				AlarmManager.Global.RemoveAlarm(Stylist.sTryCreateLowLevelStylistJobAlarm);
				Stylist.sTryCreateLowLevelStylistJobAlarm = AlarmHandle.kInvalidHandle;
			}

			base.RegularWorkDayEndAlarmHandler();
		}

		/// <summary>
		/// Picks one eligible stylist at random from the active household and reruns that stylist's
		/// start-of-day handler, the same handler that begins each work day. Does nothing when
		/// there is no active household or no eligible Sim.
		/// </summary>
		private static void TryCreateJobForLowLevelStylistIfNecessary()
		{
			Household ownerHousehold = Household.ActiveHousehold;
			if (ownerHousehold == null)
			{
				return;
			}

			List<Sim> candidates = new List<Sim>();
			foreach (Sim member in ownerHousehold.Sims)
			{
				if (IsValidTryAgainToCreateJobCandidate(member))
				{
					candidates.Add(member);
				}
			}

			int count = candidates.Count;
			if (count == 0)
			{
				return;
			}

			// RandomUtil.GetInt(count - 1) selects an index among the collected candidates.
			int idx = RandomUtil.GetInt(count - 1);
			Stylist stylistOccupation = candidates[idx].Occupation as Stylist;
			if (stylistOccupation != null)
			{
				stylistOccupation.RegularWorkDayStartAlarmHandler();
			}
		}

		/// <summary>
		/// A Sim is eligible only if it is a Stylist whose counter shows no job shut down today,
		/// has no Jobs collection, is below FreestyleMakeoverUnlockJobLevel and is inside work
		/// hours.
		/// </summary>
		private static bool IsValidTryAgainToCreateJobCandidate(Sim sim)
		{
			Stylist stylist = sim.Occupation as Stylist;
			if (stylist == null)
			{
				return false;
			}

			if (stylist.mNumJobsCreatedToday > 0)
			{
				return false;
			}

			if (stylist.Jobs != null)
			{
				return false;
			}

			if (stylist.Level >= Stylist.FreestyleMakeoverUnlockJobLevel)
			{
				return false;
			}

			if (!stylist.IsWorkHour(SimClock.CurrentTime()))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Forwards to Makeover.CompleteMe, which runs OnCompletion; any other kind of current job
		/// is ignored.
		/// </summary>
		public void CompleteCurrentJob()
		{
			Makeover makeoverJob = this.CurrentJob as Makeover;
			if (makeoverJob != null)
			{
				makeoverJob.CompleteMe();
			}
		}

		/// <summary>
		/// True while fewer than kSolicitFailureTimeoutHours have passed since the client's stored
		/// rejection; no record, or a stored time in the future, gives false. Example: a rejection
		/// at 10:00 checked at 9:00 the next day is 23 hours old, so with the default 24 the result
		/// is still true.
		/// </summary>
		public bool SolicitJobRecentlyRecentlyRejectedByClient(Sim client)
		{
			if (mSolicitFailures == null)
			{
				return false;
			}

			DateAndTime dateOfFailure;
			if (!mSolicitFailures.TryGetValue(client.SimDescription.SimDescriptionId, out dateOfFailure))
			{
				return false;
			}

			DateAndTime currentTime = SimClock.CurrentTime();
			if (dateOfFailure.CompareTo(currentTime) > 0)
			{
				return false;
			}

			float timeToCheck = SimClock.ElapsedTime(TimeUnit.Hours, dateOfFailure, currentTime);
			return (timeToCheck < kSolicitFailureTimeoutHours);
		}

		/// <summary>
		/// Removes rejections older than the timeout and those stamped in the future. Keys are
		/// collected first because the dictionary cannot change while its enumerator runs. An
		/// emptied map is reset to null, matching the null checks in the other methods.
		/// </summary>
		private void UpdateSolicitFailureTimestamps()
		{
			if (mSolicitFailures == null)
			{
				return;
			}

			List<ulong> deleteTheseIds = new List<ulong>();
			DateAndTime currentTime = SimClock.CurrentTime();
			Dictionary<ulong, DateAndTime>.Enumerator enumerator = mSolicitFailures.GetEnumerator();
			while (enumerator.MoveNext())
			{
				DateAndTime storedTime = enumerator.Current.Value;
				if (storedTime.CompareTo(currentTime) > 0 || SimClock.ElapsedTime(TimeUnit.Hours, storedTime, currentTime) > kSolicitFailureTimeoutHours)
				{
					deleteTheseIds.Add(enumerator.Current.Key);
				}
			}

			foreach (ulong id in deleteTheseIds)
			{
				mSolicitFailures.Remove(id);
			}
			if (mSolicitFailures.Count == 0)
			{
				mSolicitFailures = null;
			}
		}

		/// <summary>
		/// Job request that is passed to CreateJob and kept in the pending queue; IWeightable lets
		/// RandomUtil choose among specs by Weight.
		/// </summary>
		internal class MakeoverCreationSpec : JobCreationSpec, IWeightable
		{
			public JobId JobId
			{
				get
				{
					return this.mJobId;
				}
			}
			/// <summary>
			/// Sim the makeover is for; it may stay null for random specs until the job chooses a
			/// target.
			/// </summary>
			public SimDescription Client;

			/// <summary>
			/// Stored as the Lot object; 0 means no lot, and setting 0 clears it.
			/// </summary>
			public ulong LotId
			{
				get
				{
					if (this.mLot != null)
					{
						return this.mLot.LotId;
					}
					return 0;
				}
				set
				{
					this.mLot = ((value == 0) ? null : LotManager.GetLot(value));
				}
			}
			private DateAndTime mExpireDate;

			/// <summary>
			/// Days left until mExpireDate. An unset date reads as float.MaxValue, and a date
			/// already passed reads 0, which is what PrunePendingJobData treats as expired. Setting
			/// 4 stores now plus 4 days, so a day later it reads about 3.
			/// </summary>
			public float ValidForDays
			{
				get
				{
					if (this.mExpireDate.Ticks == 0L)
					{
						return float.MaxValue;
					}
					// ElapsedTime from the expire date to now is negative while that date lies in
					// the future, so the sign is flipped.
					float result = -SimClock.ElapsedTime(TimeUnit.Days, this.mExpireDate);
					if (result > 0f)
					{
						return result;
					}
					return 0f;
				}
				set
				{
					this.mExpireDate = SimClock.Add(SimClock.CurrentTime(), TimeUnit.Days, value);
				}
			}
			private float mWeight = 0.0f;

			public float Weight
			{
				get
				{
					return this.mWeight;
				}
				set
				{
					this.mWeight = value;
				}
			}

			public MakeoverCreationSpec()
			{
			}

			public MakeoverCreationSpec(Stylist occupation, JobId jobId) : base(occupation, jobId)
			{
			}

			public MakeoverCreationSpec(Stylist occupation, JobId jobId, ulong lotId) : base(occupation, jobId)
			{
				this.LotId = lotId;
			}

			/// <summary>
			/// Used by the event listener before any Stylist instance is involved, so it names the
			/// occupation instead; ChooseNewRandomJobToCreate attaches the owning stylist later.
			/// </summary>
			public MakeoverCreationSpec(JobId jobId, ulong lotId) : base(OccupationNames.Stylist, jobId)
			{
				this.LotId = lotId;
			}

			public override string ToString()
			{
				return string.Format("PendingJob({0} on {1})", this.JobId, LotManager.GetLot(this.LotId));
			}
		}

		/// <summary>
		/// Turns story events about NPCs into pending specs keyed by job id and the client's home
		/// lot.
		/// </summary>
		private class StylistEventListener
		{
			public ListenerAction ProcessEvent(Event e)
			{
				ulong lotId = 0;
				JobId jobId = JobId.Invalid;

				SimDescription client = null;
				// The client is the event's SimDescription when the event carries one, otherwise
				// the acting Sim.
				SimDescriptionEvent simDescriptionEvent = e as SimDescriptionEvent;
				if (simDescriptionEvent != null)
				{
					client = simDescriptionEvent.SimDescription;
				}
				else if (e.Actor != null)
				{
					client = (e.Actor as Sim).SimDescription;
				}

				if (client != null) {
					if (client.CreatedSim != null && !client.CreatedSim.IsNPC) // Don't create jobs for Playable Sims (active household or Family Members moving 'home' to playable worlds).
					{
						return ListenerAction.Keep;
					}

					// Without a valid description and a home lot there is no lot for the job.
					if (!client.IsValid || client.LotHome == null)
					{
						return ListenerAction.Keep;
					}

					lotId = client.LotHome.LotId;

					switch (e.Id)
					{
						case EventTypeId.kSimAgeTransition:
						{
							// Age transitions into any age other than the four listed leave the
							// job id Invalid, so nothing is queued.
							switch (client.Age)
							{
								case CASAgeGenderFlags.Teen:
								{
									jobId = JobId.StylistAgeUpToTeen;
									break;
								}
								case CASAgeGenderFlags.YoungAdult:
								{
									jobId = JobId.StylistAgeUpToYoungAdult;
									break;
								}
								case CASAgeGenderFlags.Adult:
								{
									jobId = JobId.StylistAgeUpToAdult;
									break;
								}
								case CASAgeGenderFlags.Elder:
								{
									jobId = JobId.StylistAgeUpToElder;
									break;
								}
							}
							break;
						}

						case EventTypeId.kMarriage:
							jobId = JobId.StylistMarriage;
							break;
						case EventTypeId.kCareerNewJob:
							jobId = JobId.StylistJoinedNewCareer;
							break;
						case EventTypeId.kEventCareerPromotion:
							jobId = JobId.StylistCareerPromotion;
							break;
						case EventTypeId.kEventCareerHired:
							jobId = JobId.StylistCareerHired;
							break;
						case EventTypeId.kEngaged:
							jobId = JobId.StylistEngaged;
							break;
						case EventTypeId.kSplitUp:
							jobId = JobId.StylistSplitUp;
							break;
						case EventTypeId.kMarriageOnTheRocks:
							jobId = JobId.StylistMarriageOnTheRocks;
							break;
						case EventTypeId.kAchievedMaximumFitness:
							jobId = JobId.StylistAchievedMaximumFitness;
							break;
						case EventTypeId.kPerformedGuitar:
							jobId = JobId.StylistPerformedGuitar;
							break;
						case EventTypeId.kPerformedConcert:
							jobId = JobId.StylistPerformedConcert;
							break;
						case EventTypeId.kFamilyMovedToTown:
							jobId = JobId.StylistFamilyMovedToTown;
							break;
						case EventTypeId.kCareerGotRaise:
							jobId = JobId.StylistCareerGotRaise;
							break;
						case EventTypeId.kCareerFired:
							jobId = JobId.StylistCareerFired;
							break;
						case EventTypeId.kCareerQuitJob:
							jobId = JobId.StylistCareerQuitJob;
							break;
						case EventTypeId.kCareerRetired:
							jobId = JobId.StylistCareerRetired;
							break;
						case EventTypeId.kSnuckOutAfterCurfew:
							jobId = JobId.StylistSnuckOutAfterCurfew;
							break;
						case EventTypeId.kCaughtSimCheatingOnMe:
							jobId = JobId.StylistCaughtSimCheatingOnMe;
							break;
						case EventTypeId.kMournedSim:
							jobId = JobId.StylistMournedSim;
							break;
						case EventTypeId.kStoryProgressionMovedInWithPartner:
							jobId = JobId.StylistStoryProgressionMovedInWithPartner;
							break;
						case EventTypeId.kHousePartySoon:
							jobId = JobId.StylistHousePartySoon;
							break;
						case EventTypeId.kOffLotPartySoon:
							jobId = JobId.StylistOffLotPartySoon;
							break;
						case EventTypeId.kHadBaby:
							jobId = JobId.StylistHadBaby;
							break;
					}
				}

				// Nothing is queued without both a job id and a lot, and a pending spec with the
				// same job id and lot blocks a duplicate.
				if (jobId != JobId.Invalid && lotId != 0)
				{
					foreach (MakeoverCreationSpec data in Stylist.sPendingJobData)
					{
						if (data.JobId == jobId && data.LotId == lotId)
						{
							return ListenerAction.Keep;
						}
					}
					// Prunes expired and client-less entries before the new one is appended.
					PrunePendingJobData();
					MakeoverCreationSpec newData = new MakeoverCreationSpec(jobId, lotId);
					// Children and older Sims are their own client. For younger Sims a random
					// parent becomes the client; with no parents the client stays null, and the
					// next prune discards the spec.
					if (client != null)
					{
						if (client.ChildOrAbove)
						{
							newData.Client = client;
						}
						else
						{
							Stylist.SelectParentAsClient(newData, client);
						}
					}
					Stylist.sPendingJobData.Add(newData);
				}
				// Every path returns Keep, so the listener stays registered.
				return ListenerAction.Keep;
			}

			/// <summary>
			/// Walks from the end so that RemoveAt does not skip entries. It drops specs that have
			/// expired, have no client, or whose client has no instantiated Sim; then, if the queue
			/// is still above kMaximumLengthOfPendingEventDrivenJobQueue, it drops the oldest
			/// entry.
			/// </summary>
			public static void PrunePendingJobData()
			{
				for (int i = Stylist.sPendingJobData.Count - 1; i >= 0; i--)
				{
					MakeoverCreationSpec data = Stylist.sPendingJobData[i];
					if (data.ValidForDays == 0)
					{
						Stylist.sPendingJobData.RemoveAt(i);
						continue;
					}
					if (data.Client == null)
					{
						Stylist.sPendingJobData.RemoveAt(i);
						continue;
					}
					Sim client = data.Client.CreatedSim;
					if (client == null)
					{
						Stylist.sPendingJobData.RemoveAt(i);
						continue;
					}
				}
				if (Stylist.sPendingJobData.Count > kMaximumLengthOfPendingEventDrivenJobQueue)
				{
					Stylist.sPendingJobData.RemoveAt(0);
				}
			}
		}
		#endregion

		#region Base Classes
		/// <summary>
		/// One makeover for one client Sim on the job's lot. It holds the client, the situation
		/// that brings them there, and a listener that ends the job if the client object is
		/// disposed.
		/// </summary>
		public class Makeover : Job
		{
			/// <summary>
			/// Set by MarkCurrentJobForTakePhoto and read in OnCompletion.
			/// </summary>
			public bool TakePhoto = false;

			private Sim mMakeoverTarget = null;
			public Sim MakeoverTarget
			{
				get { return this.mMakeoverTarget; }
			}
			private MakeoverSituation mMakeoverSituation = null;
			private EventSystem.EventListener mObjectDisposed = null;

			private Makeover()
			{ }
			/// <summary>
			/// A client with no instantiated Sim leaves the target null, so SetupTasks picks one.
			/// </summary>
			internal Makeover(MakeoverCreationSpec spec) : base(spec)
			{
				if (spec.Client != null)
				{
					mMakeoverTarget = spec.Client.CreatedSim;
				}

				SetObjectDisposedEventListener();
			}

			/// <summary>
			/// Ensures a valid target, then prepares the stylist and opens the MakeoverSituation
			/// before the base task setup. A newly picked teen-or-younger target shortens the job
			/// to one day and gets its own dispose listener. Setup fails if no target is found, a
			/// preset target is no longer valid, or the stylist has no Sim.
			/// </summary>
			public override bool SetupTasks()
			{
				if (mMakeoverTarget == null)
				{
					mMakeoverTarget = GetSimToMakeover();

					if (mMakeoverTarget == null)
					{
						return false;
					}

					if (mMakeoverTarget.SimDescription.TeenOrBelow)
					{
						Stylist.MakeoverCreationSpec mySpec = Specification as Stylist.MakeoverCreationSpec;
						mySpec.ValidForDays = 1;
					}

					SetObjectDisposedEventListener();
				} else if (!IsValidMakeoverTarget(mMakeoverTarget))
				{
					return false;
				}

				Sim s = Occupation.OwnerDescription.CreatedSim;
				if (s == null || mMakeoverTarget == null)
				{
					return false;
				}
				Sims3.Gameplay.Socializing.Relationship.Get(s, mMakeoverTarget, true);

				s.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToWork);
				mMakeoverSituation = MakeoverSituation.CreateMakeoverSituation(this);
				bool result = base.SetupTasks();

				// The job tracker is shown only when the stylist is already on the job lot.
				if (Lot == s.LotCurrent)
				{
					SimDisplay.JobTrackerVisibility = true;
					s.CareerManager.UpdateJobTrackerUI();
				}

				return result;
			}

			/// <summary>
			/// Filters tasks by the target's sex, so facial hair goes only to males and makeup only
			/// to females; every other task is kept.
			/// </summary>
			protected override bool SetupTask(TaskId taskId)
			{
				Sim makeoverTarget = this.mMakeoverTarget;
				bool isFemale = makeoverTarget.IsFemale;
				if (taskId == TaskId.FacialHair)
				{
					if (isFemale)
					{
						return false;
					}
				}
				if (taskId == TaskId.Makeup)
				{
					if (!isFemale)
					{
						return false;
					}
				}
				return mMakeoverTarget != null;
			}

			/// <summary>
			/// After a load, the dispose listener is registered again for the restored target.
			/// </summary>
			public override void PersistPostLoad()
			{
				base.PersistPostLoad();
				this.SetObjectDisposedEventListener();
			}
			
			protected override void CleanupTask(TaskId taskId)
			{ }

			private const string kJobTitleWithSimLocKey = "Gameplay/Excel/JobsAndTasks/Jobs:StylistJobTitleWithSim";
			/// <summary>
			/// Adds the client's name to the title when a live target exists; otherwise returns the
			/// plain job title.
			/// </summary>
			public override string JobTitle
			{
				get
				{
					string baseTitle = Localization.LocalizeString(Specification.JobStaticData.GetJobTitleKey());

					if (mMakeoverTarget == null || mMakeoverTarget.HasBeenDestroyed)
					{
						return baseTitle;
					}

					return Localization.LocalizeString(kJobTitleWithSimLocKey, new object[] { baseTitle, mMakeoverTarget });
				}
			}

			/// <summary>
			/// The job never completes on its own; completion goes through CompleteMe.
			/// </summary>
			protected override bool IsComplete()
			{
				return false;
			}

			/// <summary>
			/// After base completion, a job flagged for a photo whose picture is not yet in the
			/// portfolio pushes a user-directed pose on the client, aimed at the stylist, and asks
			/// the career to push the photo step.
			/// </summary>
			protected override void OnCompletion()
			{
				base.OnCompletion();
				IPortfolioDigital portfolio = (this.Occupation as PortfolioActiveCareer).Portfolio;

				if (this.TakePhoto && portfolio != null && !portfolio.HasPhotographOfJob(this.Id))
				{
					Sim stylist = this.Occupation.OwnerDescription.CreatedSim;
					InteractionInstance x = new Skills.Photography.Pose.Definition(stylist).CreateInstance(stylist, this.mMakeoverTarget, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);

					this.mMakeoverTarget.InteractionQueue.Add(x);
					(this.Occupation as PortfolioActiveCareer).TryPushTakePhoto(this);
				}
			}

			protected override Sim PickSimToShowInIntroductionTNS()
			{
				return this.mMakeoverTarget;
			}

			/// <summary>
			/// Community-lot jobs also protect the client's description from story progression.
			/// </summary>
			public override void AddStoryLineProgressionProtection()
			{
				base.AddStoryLineProgressionProtection();

				Lot lot = Specification.mLot;
				if (lot != null && lot.IsCommunityLot && this.mMakeoverTarget != null)
				{
					AddToProtectedSimDescriptionList(this.mMakeoverTarget.SimDescription);
				}
			}

			/// <summary>
			/// Counts the job toward today's total for the low-level retry, unhooks the dispose
			/// listener and exits the situation before the base shutdown.
			/// </summary>
			protected override void ShutDown()
			{
				(this.Occupation as Stylist).mNumJobsCreatedToday++;
				if (mObjectDisposed != null)
				{
					EventTracker.RemoveListener(mObjectDisposed);
				}
				if (mMakeoverSituation != null)
				{
					mMakeoverSituation.Exit();
					mMakeoverSituation = null;
				}

				base.ShutDown();
			}

			/// <summary>
			/// Listens for disposal of this target object only; a null target registers nothing.
			/// </summary>
			private void SetObjectDisposedEventListener()
			{
				if (mMakeoverTarget != null)
				{
					mObjectDisposed = EventTracker.AddListener(EventTypeId.kEventObjectDisposed, new ProcessEventDelegate(ObjectDisposedDelegate), null, mMakeoverTarget);
				}
			}

			/// <summary>
			/// Clears the field because returning Remove unregisters this listener.
			/// </summary>
			private ListenerAction ObjectDisposedDelegate(Event e)
			{
				mObjectDisposed = null;
				LeaveJob(Career.LeaveJobReason.kDebug);
				return ListenerAction.Remove;
			}

			/// <summary>
			/// Prefers valid targets on the job lot, falls back to all Sims, and picks one at
			/// random; returns null when none qualifies.
			/// </summary>
			private Sim GetSimToMakeover()
			{
				List<Sim> sims = Lot.GetSims(new Predicate<Sim>(IsValidMakeoverTarget));
				if (sims.Count == 0)
				{
					// try to find a target elsewhere
					Sim[] allSims = Queries.GetObjects<Sim>();
					foreach (Sim other in allSims)
					{
						if (IsValidMakeoverTarget(other))
						{
							sims.Add(other);
						}
					}
					if (sims.Count == 0)
					{
						return null;
					}
				}
				int idx = RandomUtil.GetInt((sims.Count)-1);

				return sims[idx];
			}

			private bool IsValidMakeoverTarget(Sim sim)
			{
				return IsValidMakeoverTargetForJob(sim, Occupation.OwnerDescription.CreatedSim, Id, Lot);
			}

			/// <summary>
			/// A client must be an NPC, a child or older, not performing a service, without an
			/// assigned role, and allowed by celebrity rules to socialize with the stylist. They
			/// must also live on the lot when it is residential, pass the job's sex and school
			/// rules, and be able to receive a makeover from this stylist.
			/// </summary>
			public static bool IsValidMakeoverTargetForJob(Sim sim,
				Sim stylist, JobId id, Lot lot)
			{
                bool isNpc = sim.IsNPC;
                if (!isNpc)
                {
                    return false;
                }

                SimDescription client = sim.SimDescription;
				if (!client.ChildOrAbove)
                {
                    return false;
                }

				if(sim.IsPerformingAService || client.AssignedRole != null )
				{
					return false;
				}

				if (!CelebrityManager.CanSocialize(stylist.SimDescription, client))
				{
					return false;
				}

				Lot homeLot = lot;
				if (homeLot.LotType == LotType.Residential && sim.LotHome != homeLot)
				{
					return false;
				}

				if (!Stylist.IsJobValidForSim(sim, id))
				{
					return false;
				}

				if (!Skills.Styling.CanSimReceiveMakeover(sim, stylist, false)) { 
                    return false;
                }
				 
				return true;
			}

			#region MapTags

			/// <summary>
			/// Hidden whenever the base hides it. With no target yet it shows; otherwise it follows
			/// the target's validity, so a target who stops qualifying hides the tag.
			/// </summary>
			internal override bool MapTagEnabled
			{
				get
				{
					bool baseEnabled = base.MapTagEnabled;
					if (!baseEnabled)
						return baseEnabled;

					if (mMakeoverTarget == null)
						return true;

					return IsValidMakeoverTarget(mMakeoverTarget);
				}
			}
			#endregion

			#region OutfitCategory Switch

			/// <summary>
			/// Chooses an outfit for the client to wear on arrival. It uses the outfit categories
			/// named by the stylist's current makeover tasks, or Everyday when no task names one
			/// and the current outfit has the listed flags. If the current outfit already belongs
			/// to a wanted category, nothing changes, and singed outfits are left alone.
			/// </summary>
			public static void SwitchIntoTargetOutfitIfNecessary(Sim makeoverTarget, Sim stylist)
			{
				OutfitCategories targetCategory = OutfitCategories.None;
				OutfitCategories currentCategory = makeoverTarget.CurrentOutfitCategory;
				if (currentCategory == OutfitCategories.Singed)
				{
					return;
				}

				// A stylist styling themself gets no task-driven category.
				if (makeoverTarget != stylist)
				{
					Stylist sts = stylist.Occupation as Stylist;
					if (sts != null)
					{
						Makeover mkJob = sts.CurrentJob as Makeover;
						if (mkJob != null)
						{
							// Collects every clothing category the tasks ask for into one flag
							// set.
							foreach (TaskId task in mkJob.Tasks)
							{
								if (task == TaskId.Everyday)
								{
									targetCategory = targetCategory | OutfitCategories.Everyday;
								}
								else if (task == TaskId.Formalwear)
								{
									targetCategory = targetCategory | OutfitCategories.Formalwear;
								}
								else if (task == TaskId.Swimwear)
								{
									targetCategory = targetCategory | OutfitCategories.Swimwear;
								}
								else if (task == TaskId.Sleepwear)
								{
									targetCategory = targetCategory | OutfitCategories.Sleepwear;
								}
								else if (task == TaskId.Athletic)
								{
									targetCategory = targetCategory | OutfitCategories.Athletic;
								}
							}
							if (targetCategory != OutfitCategories.None)
							{
								// When the current outfit fits none of them, one category is
								// picked in the order Everyday, Formalwear, Athletic, Swimwear,
								// Sleepwear. Example: with Formalwear and Swimwear tasks, a client
								// in Everyday switches to Formalwear, while a client already in
								// Swimwear does not switch.
								if ((currentCategory & targetCategory) == OutfitCategories.None)
								{
									if ((targetCategory & OutfitCategories.Everyday) != OutfitCategories.None)
									{
										targetCategory = OutfitCategories.Everyday;
									}
									else if ((targetCategory & OutfitCategories.Formalwear) != OutfitCategories.None)
									{
										targetCategory = OutfitCategories.Formalwear;
									}
									else if ((targetCategory & OutfitCategories.Athletic) != OutfitCategories.None)
									{
										targetCategory = OutfitCategories.Athletic;
									}
									else if ((targetCategory & OutfitCategories.Swimwear) != OutfitCategories.None)
									{
										targetCategory = OutfitCategories.Swimwear;
									}
									else if ((targetCategory & OutfitCategories.Sleepwear) != OutfitCategories.None)
									{
										targetCategory = OutfitCategories.Sleepwear;
									}
									else
									{
										targetCategory = OutfitCategories.Everyday;
									}
								}
							}
						}
					}
				}
				if (targetCategory == OutfitCategories.None)
				{
					if ((currentCategory & (OutfitCategories)256) != OutfitCategories.None || (currentCategory & OutfitCategories.Career) != OutfitCategories.None)
					{
						targetCategory = OutfitCategories.Everyday;
					}
				}
				if (targetCategory != OutfitCategories.None)
				{
					if ((currentCategory & targetCategory) == OutfitCategories.None)
					{
						makeoverTarget.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.Force, targetCategory);
					}
				}
			}

			#endregion

			#region Public Methods

			/// <summary>
			/// Public entry point that runs OnCompletion, including the photo step.
			/// </summary>
			public void CompleteMe()
			{
				this.OnCompletion();
			}

			#endregion
		}

		/// <summary>
		/// Root situation for one job: it gives the client a role, watches for them leaving the job
		/// lot and runs WaitAround.
		/// </summary>
		public class MakeoverSituation : RootSituation
		{ 
			public Makeover Job; 
			public MakeoverSituation()
			{ 
			}
			private MakeoverSituation(Makeover job) : base(job.Lot)
			{
				Job = job;
				Job.MakeoverTarget.AssignRole(this); 
				// Sim.OnLotChangedEvent is static, so the handler is added here and again on
				// PostLoad, and removed in Dispose.
				Sim.OnLotChangedEvent += OnSimLotChanged; 
				SetState(new WaitAround(this));
			}

			public override void PostLoad()
			{ 
				base.PostLoad();
				Sim.OnLotChangedEvent += OnSimLotChanged;
			}

			public override void Dispose()
			{
				base.Dispose();
				Sim.OnLotChangedEvent -= OnSimLotChanged;
			}

			/// <summary>
			/// A deleted participant loses the role.
			/// </summary>
			protected override void OnParticipantDeleted(Sim participant)
			{
				participant.RemoveRole(this);
			}

			protected override void CleanUp()
			{
				if (Job != null && Job.MakeoverTarget != null)
				{
					Job.MakeoverTarget.RemoveRole(this);
				}

				base.CleanUp();
			}

			/// <summary>
			/// Only the client leaving the job lot ends the job; other Sims' moves and arrivals are
			/// ignored.
			/// </summary>
			void OnSimLotChanged(Sim s, Lot oldLot, Lot newLot)
			{
				if (s == Job.MakeoverTarget && oldLot == Lot)
				{
					ForceLeaveJob();
				}
			}

			/// <summary>
			/// Shows the stylist an error notice naming the client and leaves the job as invalid.
			/// </summary>
			private void ForceLeaveJob()
			{ 
				Sim stylist = Job.Occupation.OwnerDescription.CreatedSim;
				Sim client = this.Job.MakeoverTarget;
				stylist.ShowTNSIfSelectable(TNSNames.StylistJobUnexpectedError, client, stylist, new object[] { client, stylist });
				Job.LeaveJob(Career.LeaveJobReason.kJobBecameInvalid);
			}

			public static MakeoverSituation CreateMakeoverSituation(Makeover job)
			{
				return new MakeoverSituation(job);
			}

			/// <summary>
			/// Keeps pushing a wait-for-stylist interaction on the client, timing both how long
			/// they take to arrive and how long they wait once there.
			/// </summary>
			private class WaitAround : ChildSituation<MakeoverSituation>
			{
				private WaitAround()
				{
				}

				public WaitAround(MakeoverSituation parent) : base(parent)
				{
				}

				private AlarmHandle mAlarmHandle = AlarmHandle.kInvalidHandle;

				[Tunable, TunableComment("Max number of Sim hours that customer Sim will follow playable Stylist around when 'Perform Job' has been selected.  This is a fail-safe so we should tune this to be greater than the longest duration that a Job map tag icon can be visible for during any given day.")]
				private static float kMaxWaitHours = 20;

				[Tunable, TunableComment("Max number of Sim hours that we allow a customer Sim to take to get to the Lot where the Stylist Job is to occur.  This is a fail-safe in case the customer is doing something higher-priority than the 'go to lot' interaction that's pushed on them.  If this time duration is reached and the customer is still not on the makeover Lot then we'll kill the Job and display the 'sorry i have to cancel my makeover appointment' TNS message so that the Player isn't left waiting forever for a preoccupied customer.")]
				private static float kMaxGetToLotHours = 4;

				private DateAndTime mInitTime;
				private DateAndTime mWaitTime;

				/// <summary>
				/// Switches to CustomerArrivedAtLot the first time WaitBehavior runs.
				/// </summary>
				private enum WaitState : int
				{
					WaitingForCustomerToGetToLot,
					CustomerArrivedAtLot,
				}
				private WaitState mWaitState;

				private static string[] kWaitAnims = new string[] { "a_react_waveA_standing_x", "a_react_waveB_standing_x", "a_soc_idle_neutral_boredLookAtWatch", "a_react_bored2_x" };

				/// <summary>
				/// Removes the pulse alarm so it stops firing once this state ends.
				/// </summary>
				protected override void CleanUp()
				{
					if (mAlarmHandle != AlarmHandle.kInvalidHandle)
					{
						AlarmManager.RemoveAlarm(mAlarmHandle);
						mAlarmHandle = AlarmHandle.kInvalidHandle;
					}
					base.CleanUp();
				}

				public override void Init(MakeoverSituation parent)
				{
					mInitTime = SimClock.CurrentTime();
					// Pulse right away, then every 5 minutes
					mAlarmHandle = AlarmManager.AddAlarmRepeating(0f, TimeUnit.Minutes, PushWaitIfNecessary,
					                                            5f, TimeUnit.Minutes, "Makeover Situation pulse", AlarmType.AlwaysPersisted, this.Parent.Job.MakeoverTarget);
					
				}

				/// <summary>
				/// Before arrival, the clock starts at Init and the limit is kMaxGetToLotHours;
				/// after arrival, it starts at mWaitTime and the limit is kMaxWaitHours. Example: a
				/// client initialized at 9:00 and still travelling at 13:30 has taken 4.5 hours,
				/// which is over the default 4.
				/// </summary>
				private bool WaitedTooLong()
				{
					DateAndTime startWaitTime = mWaitState == WaitState.WaitingForCustomerToGetToLot ? mInitTime : mWaitTime;
					float waitHoursSoFar = SimClock.ElapsedTime(TimeUnit.Hours, startWaitTime);
					float maxWaitHours = mWaitState == WaitState.WaitingForCustomerToGetToLot ? kMaxGetToLotHours : kMaxWaitHours;
					return waitHoursSoFar > maxWaitHours;
				}

				// OnAlarm
				private void PushWaitIfNecessary()
				{
					// Each pulse first ends the job if the wait has run too long, then pushes a
					// wait only when nothing already queued would serve or conflict.
					if (WaitedTooLong())
					{
						// No interaction is pushed after ForceLeaveJob, because execution
						// returns here.
						Parent.ForceLeaveJob();
						return;
					}

					// Names come from the default name delegate, while routing and waiting use
					// this class's two methods.
					Opportunities.WaitForSim.Definition def = new Sims3.Gameplay.Opportunities.WaitForSim.Definition(new WaitForSim.LocalizationDelegate(Sims3.Gameplay.Opportunities.WaitForSim.DefaultGetInteractionName), new Sims3.Gameplay.Opportunities.WaitForSim.WaitForSimDelegate(RouteToGoodLocationForWait), new Sims3.Gameplay.Opportunities.WaitForSim.WaitForSimDelegate(WaitBehavior));
					
					Sim makeoverTarget = Parent.Job.MakeoverTarget;
					// A wait that is already queued is not stacked again.
					if (makeoverTarget.InteractionQueue.HasInteractionOfType(def))
					{
						return;
					}

					Sim stylist = Parent.Job.Occupation.OwnerDescription.CreatedSim;
					// Any queued interaction that already links the client to this stylist,
					// targets the stylist, or sends the client home or to school blocks the push.
					foreach (InteractionInstance interaction in makeoverTarget.InteractionQueue.InteractionList)
					{
						// Don't add another interaction for a makeover just like this one
						if (interaction is ICanSatisfyMakeoverJob)
						{
							if (interaction.LinkedInteractionInstance != null)
							{
								if (interaction.LinkedInteractionInstance.InstanceActor == stylist)
								{
									return;
								}
							}
						}
						if(interaction.Target == stylist )
						{
							return;
						}

						// Don't interfere with go home arrangements
						if (interaction is GoHome)
						{
							return;
						}

						if (interaction is GoToSchoolInRabbitHole)
						{
							return;
						}
					}
					// Pushed at CriticalNPCBehavior; if the wait fails, OnWaitFail ends the job.
					ForceSituationSpecificInteraction(stylist, makeoverTarget, def, null, null, OnWaitFail, Sims3.Gameplay.Interactions.InteractionPriorityLevel.CriticalNPCBehavior);
					makeoverTarget.Autonomy.SetIsHighAutonomyLOD(true);
				}
				
				/// <summary>
				/// Any failure of the pushed wait ends the job.
				/// </summary>
				private void OnWaitFail(Sim s, float x)
				{
					Parent.ForceLeaveJob();
				}

				/// <summary>
				/// Returns true once the client is on the job lot. Before travelling, the client
				/// changes into a fitting outfit, then routes to the mailbox on residential lots
				/// and to the lot itself elsewhere.
				/// </summary>
				private bool RouteToGoodLocationForWait(Sim actor, Sim target)
				{
					// Already on the lot
					if (actor.LotCurrent == this.Lot)
					{
						return true;
					}

					// Change into the outfit the makeover needs
					Stylist.Makeover.SwitchIntoTargetOutfitIfNecessary(actor, target);

					// Go to lot
					if (Lot.IsResidentialLot)
					{
						if (Mailbox.RouteToMailboxOnLot(actor, Lot))
						{
							return true;
						}
					}
					else if (actor.RouteToLot(Lot.LotId))
					{
						return true;
					}

					// Routing failed, but the actor may have reached the lot anyway.
					if (actor.LotCurrent == this.Lot)
					{
						return true;
					}

					return false;
				}

				/// <summary>
				/// Runs while the client waits. On the first call it records the arrival, then
				/// lowers its own priority so queued higher-priority work can take over. It then
				/// loops through idles, balloons and short routes near the stylist until
				/// interrupted, timed out or the map tag goes off.
				/// </summary>
				private bool WaitBehavior(Sim actor, Sim target)
				{
					if (mWaitState == WaitState.WaitingForCustomerToGetToLot)
					{
						mWaitTime = SimClock.CurrentTime();
						mWaitState = WaitState.CustomerArrivedAtLot;
					}

					WaitForSim self = actor.InteractionQueue.GetCurrentInteraction() as WaitForSim;
					if (self != null)
					{
						// Priority is lowered to UserDirected with a -1 value; if the next queued
						// interaction compares higher, the wait returns at once.
						self.SetPriority(new InteractionPriority(InteractionPriorityLevel.UserDirected, -1.0f));
						InteractionInstance next = actor.InteractionQueue.GetNextInteraction();
						if (next != null)
						{
							if (next.GetPriority().CompareTo(self.GetPriority()) == 1)
							{
								return true;
							}
						}
					}
					while (true)
					{
						bool doSoloPerforance = RandomUtil.CoinFlip();
						if (doSoloPerforance)
						{
							string soloAnim = RandomUtil.GetRandomStringFromList(kWaitAnims);
							actor.PlaySoloAnimation(soloAnim, true);
						}
						else
						{
							actor.LoopIdle();
						}
						float time = doSoloPerforance ? 0 : 5; // the 5 second delay in idle gives a chance for sims to talk to each other a little bit
						if (actor.WaitForExitReason(time, ExitReason.Default) || actor.InteractionQueue.GetNextInteraction() != null)
						{
							break;
						}
						// Sims don't wait indefinitely --
						bool tooLong = WaitedTooLong();
						// A timeout ends the job, and a disabled map tag without a timeout exits
						// this state. In both cases the client then leaves the loop, going home
						// first if not already there.
						if (tooLong)
						{
							Parent.ForceLeaveJob();
						}
						else if (!Parent.Job.MapTagEnabled) // happens at end of workday
						{
							Exit();
						}
						if (!Parent.Job.MapTagEnabled || tooLong)
						{
							if (actor.LotCurrent == actor.LotHome)
							{
								break;
							}
							Sim.MakeSimGoHome(actor, false);
							break;
						}
						ThoughtBalloonManager.BalloonData bd;
						if (RandomUtil.CoinFlip())
						{
							bd = ThoughtBalloonManager.GetBalloonData("Makeover", actor);
						}
						else
						{
							bd = new ThoughtBalloonManager.BalloonData(target.GetThumbnailKey());
						}
						actor.ThoughtBalloonManager.ShowBalloon(bd); 
						// Look busy
						Route r = actor.CreateRoute();
						// Targets a spot 1 to 4 meters from the stylist, facing them and within
						// the job lot; a failed route is not treated as a failure.
						Sims3.SimIFace.RouteDestinations.RadialRangeDestination rangeDest = new Sims3.SimIFace.RouteDestinations.RadialRangeDestination();
						rangeDest.mCenterPoint = target.Position;
						rangeDest.mfMinRadius = 1f;
						rangeDest.mfMaxRadius = 4f;
						rangeDest.ScoreFunctionWeights[2] = 1f;
						rangeDest.mFacingPreference = Sims3.SimIFace.RouteOrientationPreference.TowardsObject;
						r.SetValidRooms(Parent.Job.Lot.LotId, null);
						r.AddDestination(rangeDest);
						r.Plan();
						r.DoRouteFail = false;
						actor.DoRoute(r); 
					}
					return true;
				}
			}
		}
		#endregion

		#region Basic Socialize on Lot
		/// <summary>
		/// Container social that lists the stylist's fashion socials under the Fashion submenu. It
		/// is offered only when both postures allow normal socials, no greeting is needed and the
		/// actor's active career is Stylist.
		/// </summary>
		public sealed class DiscussFashion : SocialInteractionA
		{
			public static readonly InteractionDefinition Singleton = new DiscussFashion.Definition("Discuss Fashion", "");

			private sealed class Definition : SocialInteractionA.Definition
			{
				public Definition() { }
				public Definition(string text, string path)
					: base(text, new string[] { path }, null, false)
				{ }

				/// <summary>
				/// Adds one entry per listed social, all sharing the localized Fashion path.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
				{
					string path = Localization.LocalizeString(kFashionInteractionsPathKey) + Localization.Ellipsis;
					results.Add(new InteractionObjectPair(new DiscussFashion.Definition("Discuss Fashion", path), iop.Target));
					results.Add(new InteractionObjectPair(new DiscussFashion.Definition("Makeover Freestyle", path), iop.Target));
					results.Add(new InteractionObjectPair(new DiscussFashion.Definition("Give Fashion Advice", path), iop.Target));
					results.Add(new InteractionObjectPair(new DiscussFashion.Definition("Compliment Fashion Sense", path), iop.Target));
					results.Add(new InteractionObjectPair(new DiscussFashion.Definition("Insult Fashion Sense", path), iop.Target));
					results.Add(new InteractionObjectPair(new DiscussFashion.Definition("Give Bad Makeover", path), iop.Target));
					results.Add(new InteractionObjectPair(new DiscussFashion.Definition("Reject Ugly Client", path), iop.Target));
				}

				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (!a.Posture.AllowsNormalSocials())
					{
						return false;
					}
					if (!target.Posture.AllowsNormalSocials())
					{
						return false;
					}
					if (a.NeedsToBeGreeted(target))
					{
						return false;
					}
					if (!(a.OccupationAsActiveCareer is Stylist))
					{
						return false;
					}
					return base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback);
				}
			}
		}

		/// <summary>
		/// Stylist side of the advice exchange: it loops idle until the matching
		/// FinishReceiveFashionAdvice sets DoReaction, then plays the reaction for
		/// StyleeReactionType.
		/// </summary>
		public class FinishGiveFashionAdvice : Interaction<Sim, Sim>
		{
			public static readonly InteractionDefinition Singleton = new FinishGiveFashionAdvice.Definition();

			public bool DoReaction = false;
			public Sims3.SimIFace.Enums.SkillLevel StyleeReactionType = (Sims3.SimIFace.Enums.SkillLevel)2;

			protected override bool Run()
			{
				Actor.LoopIdle();
				BeginCommodityUpdates();

				EnterStateMachine("StylistActiveCareer", "Enter", "y");
				DoLoop(ExitReason.Default, new Sims3.Gameplay.Interactions.InteractionInstance.InsideLoopFunction(StylistLoop), mCurrentStateMachine);

				Sims3.SimIFace.Enums.SkillLevel stylerReaction = Skills.Styling.GetStylerReactionType(StyleeReactionType);
				SetParameter("stylistReactionType", stylerReaction);

				// Events and exit animations run only when Finished is the actor's only exit
				// reason, meaning the loop ended through DoReaction rather than an interruption.
				if (Actor.OnlyHasExitReason(ExitReason.Finished))
				{
					OnFashionInteractionFinishing();

					Animate("y", "Stylist Reaction");
					Animate("y", "Exit");
				}

				EndCommodityUpdates(true);
				return true;
			}

			/// <summary>
			/// Each loop tick checks the flag set by the receiver and clears it after requesting
			/// the exit.
			/// </summary>
			private void StylistLoop(StateMachineClient smc, InteractionInstance.LoopData loopData)
			{
				if (this.DoReaction)
				{
					Actor.AddExitReason(ExitReason.Finished);
					this.DoReaction = false;
				}
			}

			/// <summary>
			/// Sends the gave-makeover and got-makeover events; FinishGiveBadMakeover replaces this
			/// with a balloon.
			/// </summary>
			protected virtual void OnFashionInteractionFinishing()
			{
				Sims3.Gameplay.EventSystem.EventTracker.SendEvent(EventTypeId.kGaveMakeover, Actor, Target);
				Sims3.Gameplay.EventSystem.EventTracker.SendEvent(EventTypeId.kGotMakeover, Target, Actor);
			}

			private sealed class Definition : InteractionDefinition<Sim, Sim, FinishGiveFashionAdvice>
			{
				protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
				{
					return Localization.LocalizeString(actor.IsFemale, "Gameplay/Excel/Socializing/Action:GiveFashionAdvice", new object[0]);
				}

				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
		}

		/// <summary>
		/// Client side of the exchange: rolls an outcome, loads the makeover outfit for the spin,
		/// plays the reaction and applies PostMakeover. It then hands the reaction to the stylist's
		/// running FinishGiveFashionAdvice so that side can finish.
		/// </summary>
		public class FinishReceiveFashionAdvice : Interaction<Sim, Sim>
		{
			public static readonly InteractionDefinition Singleton = new FinishReceiveFashionAdvice.Definition();

			private Sim.SwitchOutfitHelper mSwitchOutfitHelper = null;

			protected override bool Run()
			{
				BeginCommodityUpdates();

				Styling.MakeoverOutcome outcome = GetMakeoverOutcome(Actor, Target, false);
				Sim.SwitchOutfitHelper switchOutfitHelper = null;
				// An EpicFailure outcome is passed to the outfit loader as true.
				Skills.Styling.LoadMakeoverOutfitForClothesSpin(Actor, outcome == Styling.MakeoverOutcome.EpicFailure, Autonomous, ref switchOutfitHelper);
				mSwitchOutfitHelper = switchOutfitHelper;

				mCurrentStateMachine = StateMachineClient.Acquire(Actor, "StylistActiveCareer");
				mCurrentStateMachine.SetActor("x", Actor);
				mCurrentStateMachine.SetParameter("doClothesSpin", true);

				if (mSwitchOutfitHelper != null)
				{
					mSwitchOutfitHelper.Wait(true);
					mSwitchOutfitHelper.AddScriptEventHandler(this);
				}

				Sims3.SimIFace.Enums.SkillLevel customerReactionType = Skills.Styling.GetCustomerReactionType(Actor, Target, outcome, false);

				mCurrentStateMachine.SetParameter("customerReactionType", customerReactionType);

				mCurrentStateMachine.EnterState("x", "Enter");

				if (mSwitchOutfitHelper != null)
				{
					mSwitchOutfitHelper.AddScriptEventHandler(mCurrentStateMachine);
					mSwitchOutfitHelper.Wait(true);
				}

				mCurrentStateMachine.RequestState("x", "Customer Reaction");

				// The bad-makeover subclass reuses this Run, and the type test tells PostMakeover
				// which kind of makeover it was.
				bool isJobBad = (this is FinishReceiveBadMakeover);
				Skills.Styling.PostMakeover(Actor, Target, outcome, isJobBad, customerReactionType, !Autonomous, false, null);

				// The handoff only works when the stylist's current interaction is the give
				// interaction; otherwise no reaction is forwarded.
				FinishGiveFashionAdvice styler = Target.InteractionQueue.GetCurrentInteraction() as FinishGiveFashionAdvice;

				if (styler != null)
				{
					styler.StyleeReactionType = customerReactionType;
					styler.DoReaction = true;
				}
				mCurrentStateMachine.RequestState(false, "x", "Exit");

				EndCommodityUpdates(true);

				return true;
			}

			/// <summary>
			/// Disposes the outfit helper whether or not Run finished.
			/// </summary>
			public override void Cleanup()
			{
				if (mSwitchOutfitHelper != null)
				{
					mSwitchOutfitHelper.Dispose();
					mSwitchOutfitHelper = null;
				}
				base.Cleanup();
			}

			protected virtual Styling.MakeoverOutcome GetMakeoverOutcome(Sim stylee, Sim styler, bool enteringCAS)
			{
				return Skills.Styling.GetMakeoverOutcome(stylee, styler, enteringCAS);
			}

			private sealed class Definition : InteractionDefinition<Sim, Sim, FinishReceiveFashionAdvice>
			{
				protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
				{
					return Localization.LocalizeString(actor.IsFemale, "Gameplay/Excel/Socializing/Action:ListenToFashionAdvice", new object[0]);
				}

				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
		}

		/// <summary>
		/// Stylist side of a bad makeover. It uses the same loop, but finishing shows a thought
		/// balloon instead of sending the makeover events: a reaction of 0 picks one balloon token,
		/// and any other reaction picks the other.
		/// </summary>
		public sealed class FinishGiveBadMakeover : FinishGiveFashionAdvice
		{
			protected override void OnFashionInteractionFinishing()
			{
				string token = ((int)StyleeReactionType == 0 ? "balloon_moodlet_fiendishlyDelighted" : "balloon_moodlet_disappointed");
				ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.BalloonData(token);
				data.BalloonType = ThoughtBalloonTypes.kThoughtBalloon;
				data.LowAxis = ThoughtBalloonAxis.kNeutral;
				Actor.ThoughtBalloonManager.ShowBalloon(data);
			}

			public static readonly InteractionDefinition Singleton = new FinishGiveBadMakeover.Definition();

			private sealed class Definition : InteractionDefinition<Sim, Sim, FinishGiveBadMakeover>
			{
				protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
				{
					return Localization.LocalizeString(actor.IsFemale, "Gameplay/Excel/Socializing/Action:GiveBadMakeover", new object[0]);
				}

				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
		}

		/// <summary>
		/// Client side of a bad makeover: the outcome is always EpicFailure, and the base Run sees
		/// this type as a bad job.
		/// </summary>
		public sealed class FinishReceiveBadMakeover : FinishReceiveFashionAdvice
		{
			protected override Styling.MakeoverOutcome GetMakeoverOutcome(Sim stylee, Sim styler, bool enteringCAS)
			{
				return Styling.MakeoverOutcome.EpicFailure;
			}

			public static readonly InteractionDefinition Singleton = new FinishReceiveBadMakeover.Definition();

			private sealed class Definition : InteractionDefinition<Sim, Sim, FinishReceiveBadMakeover>
			{
				protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
				{
					return Localization.LocalizeString(actor.IsFemale, "Gameplay/Excel/Socializing/Action:GetMakeover", new object[0]);
				}

				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
		}
		#endregion

		#region Utility Methods

		/// <summary>
		/// Facial hair jobs exclude females, makeup jobs exclude males, and any job is refused when
		/// the Sim's school works on the current day of the week.
		/// </summary>
		private static bool IsJobValidForSim(Sim s, JobId id)
		{
			bool isFemale = s.IsFemale;

			if (id == JobId.StylistFacialHair)
			{
				if (isFemale)
				{
					return false;
				}
			}

			if (id == JobId.StylistMakeup)
			{
				if (!isFemale)
				{
					return false;
				}
			}

			School school = s.School;
			if (school != null && (((school.DaysOfWeekToWork) & SimClock.CurrentDayOfWeek) != 0))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Picks a random parent; with none, data.Client is left unchanged.
		/// </summary>
		private static void SelectParentAsClient(MakeoverCreationSpec data, SimDescription desc)
		{
			if (desc.Genealogy.Parents.Count > 0)
			{
				data.Client = RandomUtil.GetRandomObjectFromList<Genealogy>(desc.Genealogy.Parents).SimDescription;
			}
		}

		/// <summary>
		/// Returns the pending tasks of the styler's current makeover when the stylee is its
		/// target, otherwise an empty list.
		/// </summary>
		public static List<TaskId> GetPendingActiveCareerTasks(Sim stylee, Sim styler)
		{
			List<TaskId> allTasks = new List<TaskId>();
			Makeover job;
			if (IsStyleeJobTarget(stylee, styler, out job))
			{
				allTasks = job.PendingTasks;
			}
			return allTasks;
		}

		/// <summary>
		/// Works out from CASChangeReporter which pending tasks the last CAS session completed.
		/// Outfit tasks are counted per changed outfit, while the other tasks need their CAS
		/// property to have changed. The result lists outfit categories first, then the others in
		/// pending order.
		/// </summary>
		public static List<TaskId> GetCompletedActiveCareerTasks(List<TaskId> pendingTasks)
		{
			List<TaskId> completedTasks = new List<TaskId>();

			GetCompletedTasksForOutfitCategory(pendingTasks, completedTasks, OutfitCategories.Everyday, TaskId.Everyday);
			GetCompletedTasksForOutfitCategory(pendingTasks, completedTasks, OutfitCategories.Formalwear, TaskId.Formalwear);
			GetCompletedTasksForOutfitCategory(pendingTasks, completedTasks, OutfitCategories.Swimwear, TaskId.Swimwear);
			GetCompletedTasksForOutfitCategory(pendingTasks, completedTasks, OutfitCategories.Sleepwear, TaskId.Sleepwear);
			GetCompletedTasksForOutfitCategory(pendingTasks, completedTasks, OutfitCategories.Athletic, TaskId.Athletic);
			foreach (TaskId id in pendingTasks)
			{
				switch (id)
				{
					case TaskId.Hairstyle:
						if (CASChangeReporter.Instance.GetPropertyChanged(CASChangeReporter.ChangeFlags.Hairstyle))
						{
							completedTasks.Add(TaskId.Hairstyle);
						}
						break;
					case TaskId.HairColor:
						if (CASChangeReporter.Instance.GetPropertyChanged(CASChangeReporter.ChangeFlags.HairColor))
						{
							completedTasks.Add(TaskId.HairColor);
						}
						break;
					case TaskId.Makeup:
						if (CASChangeReporter.Instance.GetPropertyChanged(CASChangeReporter.ChangeFlags.Makeup))
						{
							completedTasks.Add(TaskId.Makeup);
						}
						break;
					case TaskId.FacialHair:
						if (CASChangeReporter.Instance.GetPropertyChanged(CASChangeReporter.ChangeFlags.Beard))
						{
							completedTasks.Add(TaskId.FacialHair);
						}
						break;
					case TaskId.Shoes:
						if (CASChangeReporter.Instance.GetPropertyChanged(CASChangeReporter.ChangeFlags.Shoes))
						{
							completedTasks.Add(TaskId.Shoes);
						}
						break;
					case TaskId.Accessories:
						if (CASChangeReporter.Instance.GetPropertyChanged(CASChangeReporter.ChangeFlags.Accessory))
						{
							completedTasks.Add(TaskId.Accessories);
						}
						break;
				}
			}
			return completedTasks;
		}

		/// <summary>
		/// Adds one completed task per outfit of the category changed with
		/// kPrimaryOutfitCategoryChangeFlags, up to the number of matching pending tasks. Example:
		/// with Everyday pending twice and one such Everyday outfit changed, one Everyday task is
		/// completed.
		/// </summary>
		private static void GetCompletedTasksForOutfitCategory(List<TaskId> pendingTasks, List<TaskId> completedTasks, OutfitCategories category, TaskId taskId)
		{
			if (CASChangeReporter.Instance.GetOutfitChanged(category))
			{
				int numChanged = (int)CASChangeReporter.Instance.NumOutfitsWithSpecifiedChanges(category, kPrimaryOutfitCategoryChangeFlags);
				foreach (TaskId searchId in pendingTasks)
				{
					if (numChanged <= 0) { break; }
					if (searchId == taskId)
					{
						completedTasks.Add(taskId);
						numChanged--;
					}
				}
			}
		}

		/// <summary>
		/// Reports each completed task for the styler, then refreshes the job tracker.
		/// </summary>
		public static void NotifyCompletedActiveCareerTasks(Sim styler, List<TaskId> completedTasks)
		{
			foreach (TaskId id in completedTasks)
			{
				Occupation.SimCompletedTask(styler, id, null);
			}

			CareerManager careerManager = styler.CareerManager;
			if (careerManager != null)
			{
				careerManager.UpdateJobTrackerUI();
			}
		}

		public static void MarkCurrentJobForTakePhoto(Sim styler)
		{
			Stylist stylistOccupation = styler.Occupation as Stylist;
			if (stylistOccupation == null)
			{
				return;
			}

			Makeover makeoverJob = stylistOccupation.CurrentJob as Makeover;
			if (makeoverJob == null)
			{
				return;
			}

			makeoverJob.TakePhoto = true;
		}

		/// <summary>
		/// Checks every current member of the active household as a possible styler.
		/// </summary>
		public static bool IsStyleeJobTargetOfAnyStyler(Sim stylee)
		{
			Household stylerHousehold = Household.ActiveHousehold;
			if (stylerHousehold != null)
			{
				Household.Members members = stylerHousehold.CurrentMembers;
				if (members != null)
				{
					List<Sim> actorList = members.ActorList;
					foreach (Sim styler in actorList)
					{
						if (IsStyleeJobTarget(stylee, styler))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		public static bool IsStyleeJobTarget(Sim stylee, Sim styler)
		{
			Makeover job;
			return IsStyleeJobTarget(stylee, styler, out job);
		}

		/// <summary>
		/// True only when styler is a Stylist whose current job is a Makeover targeting stylee. The
		/// makeover output is set whenever that job exists, even when the target differs.
		/// </summary>
		public static bool IsStyleeJobTarget(Sim stylee, Sim styler, out Makeover makeover)
		{
			makeover = null;
			if (styler == null)
			{
				return false;
			}
			Stylist occ = styler.Occupation as Stylist;
			if (occ == null)
			{
				return false;
			}
			makeover = occ.CurrentJob as Makeover;
			if (makeover == null)
			{
				return false;
			}

			return (stylee == makeover.MakeoverTarget);
		}

		/// <summary>
		/// Adds the Stylist career to a former NPC stylist when allowed and promotes it to
		/// kStylistActiveCareerLevelForNpcStylistSelectable. It stops quietly if the career cannot
		/// be added or acquired.
		/// </summary>
		public static void OnNpcStylistBecameSelectable(Sim sim)
		{
			OccupationNames occNames = OccupationNames.Stylist;
			if (!ActiveCareer.CanAddActiveCareer(sim.SimDescription, occNames))
			{
				return;
			}
			AcquireOccupationParameters parms = new AcquireOccupationParameters(occNames, false, true);
			if (!sim.AcquireOccupation(parms))
			{
				return;
			}
			Stylist occ = sim.Occupation as Stylist;
			occ.ForcePromoteToLevel(kStylistActiveCareerLevelForNpcStylistSelectable);
		}
		#endregion
	}
}
