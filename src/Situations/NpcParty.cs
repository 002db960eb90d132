using System;
using System.Collections.Generic;
using System.Diagnostics;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.CelebritySystem;
using Tuple = Sims3.UI.Tuple;

namespace Sims3.Gameplay.Situations {
	/// <summary>
	/// NPC Party: A unique Party that starts at an NPC host's home.  2.5-4 hours in duration.  NPC guests are
	/// invited (yet they are not necessarily displayed until the party starts).  The host (if active household member)
	/// gets a TNS in advance of the party, and can accept or decline the invitation.  A 'TwoButtonDialog' is displayed
	/// if a selectable host accepts the invitation;  If declined the host's situation simply becomes 'OutsideParty'
	/// and the host behaves as normal.
	///
	/// The canonical 'NpcParty' is a cocktail party, which can also be costume or swim parties.  Other NpcParty types
	/// are support, frat, sorority or juicke kegger parties.
	/// </summary>
	public class NpcParty : Party {
		// Setters for poking
		protected static NpcParty sNpcParty = null;
		protected static bool sForceInviteHosts = false;
		[PersistableStatic(false)]
		static Party.PartyType sNpcPartyType = PartyType.NpcParty;
		static AlarmHandle sSchedulePartyAlarm = AlarmHandle.kInvalidHandle;
		static uint sPendingRequestHighestCelebrityLevelForForcedNpcParty = 0;
		static uint sHighestCelebrityLevelForForcedNpcParty = 0;
		public static List<PartyType> ep9Parties = new List<PartyType>(
			new PartyType[] 	{ 
				PartyType.NPCJuiceKeggerParty, 
				PartyType.NPCBonfire	
			}            );

		public static Lot sLastPartyLot = null;

		#region Tunables
		[TunableCommentAttribute("Tunable parameters for NPC Parties.")]
		[Tunable]
		private static PartyParams kNpcPartyParams = new PartyParams();

		[Tunable]
		[TunableCommentAttribute("Chance (0 to 1) that an NPC party will be forced to be hosted by a Sim known to the active household.")]
		private static float kChanceForceKnownNpcPartyHost = 0.25f;

		[TunableCommentAttribute("Min LTR liking for a candidate NPC host to be considered 'known' by the active household (used when choosing valid NPC hosts for NPC parties if we've determined that we're forcing the host to be known by the active household).")]
		[Tunable]
		private static float kLTRMinToBeConsideredKnownNpcHost = -10f; // default:  Acquaintance

		[Tunable]
		[TunableCommentAttribute("LTR liking value below which we will not choose an NPC Sim as a guest for an NPC Party.  Set to the lowest possible LTR liking value to 'disable' this check.")]
		private static float kLTRMaxForInvalidNpcGuest = -25f; // default:  Enemies

		[TunableCommentAttribute("Chances (0 to 1) that an NPC Host throwing an NPC party will invite a selectable Sim they don't know based on the selectable Sim's celebrity level. Format: (chanceNotCelebrity, chanceCelebrityLevel1, chanceCelebrityLevel2, chanceCelebrityLevel3, chanceCelebrityLevel4, chanceCelebrityLevel5).")]
		[Tunable]
		private static float[] kChanceInvitedSelectableSimDoesntKnowHost = new float[] { 0.0f, 0.15f, 0.25f, 0.5f, 0.6f, 0.75f };

		[Tunable]
		[TunableCommentAttribute("Number of NPC guests to be invited to NPC Parties.  Format: (minNpcGuests, maxNpcGuests).  We choose a random number of NPC guests in this range for each new NPC Party.")]
		private static int[] kNumNpcGuests = new int[] { 3, 6 };

		[TunableCommentAttribute("Chance (0 to 1) that an NPC Party's guest list must contain at least one NPC Celebrity.  Each new NPC Party performs this roll.  Format: (chanceIfHostNetWorthLow, chanceIfHostNetWorthMedium, chanceIfHostNetWorthHigh).")]
		[Tunable]
		private static float[] kChanceRequireNpcCelebrityGuest = new float[] { 0.3f, 0.5f, 0.75f };

		[Tunable]
		[TunableCommentAttribute("Thresholds that define the boundaries of low, medium and high net worth (for NPC host's household when we require a Celebrity to be in attendance at an NPC Party).  Format: (lowestNetWorthForMedium, lowestNetWorthForHigh).")]
		private static int[] kNetWorthThresholds = new int[] { 30000, 95000 };

		[TunableCommentAttribute("Max number of Sims to consider being host of NPC Party before giving up (i.e. do not schedule an NPC Party this time, we'll try again next time it's time to try scheduling an NPC Party).  For each host we consider we need to iterate over all the Sims he/she knows, thus it can be an expensive operation.  Please talk to a GPE before changing this value.")]
		[Tunable]
		private static int kMaxCandidateHostsToConsider = 10;

		[Tunable]
		[TunableCommentAttribute("When we're choosing which Sim in the active household to invite to an NPC Party, and there are multiple valid Sims we could choose, this value is the percent chance that we'll choose the Sim with the *highest* relationship to the NPC Host (otherwise we'll randomly pick a valid Sim from the active household).  Providing this tunable for variety (don't want the Sim with the highest relationship being the one who's invited 100% of the time).  Valid values: 0 to 1.")]
		private static float kChancePickHighestRelationshipSelectableSim = 0.65f;

		[Tunable]
		[TunableCommentAttribute("Number of Sim hours before an NPC Party starts that we display the invitation (TNS) for a Sim in the active household.")]
		private static float kHoursBeforePartyToDisplayInvitation = 4.0f;

		[Tunable]
		[TunableCommentAttribute("Number of Sim hours before an NPC Party starts that we consider ourselves in the 'about to start' phase (e.g. remind the player the party is about to start, etc.).")]
		private static float kPartyStartingSoonHours = 1.0f;

		[TunableCommentAttribute("Number of hours an NPC Party lasts.  Format: (minHours, maxHours).")]
		[Tunable]
		private static float[] kPartyDurationInHours = new float[] { 2.5f, 4.0f };

		[Tunable]
		[TunableCommentAttribute("When party ends or guest goes home then this LTR Liking change is applied to the relationship of the guest & host.  Format: (ltrLikingChangeRomanticStc, ltrLikingChangePositiveOrNeutralStc, ltrLikingChangeNegativeStc).  Values can be positive or negative.")]
		private static float[] kLtrLikingChangeFromStc = new float[] { 10f, 5f, -5f };

		[TunableCommentAttribute("Range:  float  Description:  Timeout in Sim minutes for 'missed NPC party' phone call")]
		[Tunable]
		private static float kTimeoutForMissedNpcPartyPhoneCall = 15f;

		// Party crashers
		[TunableCommentAttribute("Chances (0 to 1) that an attempt to crash a party will be successful.  Format: (successChanceRegular, successChancePartyAnimal, successChanceLucky, successChanceUnlucky).")]
		[Tunable]
		private static float[] kCrashPartySuccessChances = new float[] { 0.5f, 1.0f, 0.85f, 0.2f };

		// For NPC Party Scheduling
		[Tunable]
		[TunableCommentAttribute("Each day at this hour we roll to see if we're going to schedule a party for later in the day.  Set to 6 for 6:00 AM, 13.5 for 1:30 PM, etc.  Pick a value that won't have any NPC Parties going on (late enough that the last night's party will be over, but early enough that there are still a number of hours before the earliest possible start time for any day's party).")]
		private static float kScheduleHour = 4.0f;

		[Tunable]
		[TunableCommentAttribute("Chances (0 to 1) of each day of the week having an NPC Party.  Format: (chanceSun, chanceMon, chanceTues, chanceWed, chanceThurs, chanceFri, chanceSat).")]
		private static float[] kChanceOfPartyForDaysOfWeek = new float[] { 0.2f, 0.5f, 0.5f, 0.5f, 0.5f, 0.75f, 0.8f };

		[Tunable]
		[TunableCommentAttribute("Valid party times on Sundays.  Use 6 for 6:00 AM, 13.5 for 1:30 PM, etc.  Format: (earliestStartTime, latestStartTime, preferredStartTime).")]
		private static float[] kPartyTimesSunday = new float[] { 16.0f, 20.0f, 18.0f };

		[Tunable]
		[TunableCommentAttribute("Valid party times on Mondays.  Use 6 for 6:00 AM, 13.5 for 1:30 PM, etc.  Format: (earliestStartTime, latestStartTime, preferredStartTime).")]
		private static float[] kPartyTimesMonday = new float[] { 17.5f, 20.5f, 19.5f };

		[Tunable]
		[TunableCommentAttribute("Valid party times on Tuesdays.  Use 6 for 6:00 AM, 13.5 for 1:30 PM, etc.  Format: (earliestStartTime, latestStartTime, preferredStartTime).")]
		private static float[] kPartyTimesTuesday = new float[] { 17.5f, 20.5f, 19.5f };

		[Tunable]
		[TunableCommentAttribute("Valid party times on Wednesdays.  Use 6 for 6:00 AM, 13.5 for 1:30 PM, etc.  Format: (earliestStartTime, latestStartTime, preferredStartTime).")]
		private static float[] kPartyTimesWednesday = new float[] { 17.5f, 20.5f, 19.5f };

		[Tunable]
		[TunableCommentAttribute("Valid party times on Thursdays.  Use 6 for 6:00 AM, 13.5 for 1:30 PM, etc.  Format: (earliestStartTime, latestStartTime, preferredStartTime).")]
		private static float[] kPartyTimesThursday = new float[] { 17.5f, 20.5f, 19.5f };

		[Tunable]
		[TunableCommentAttribute("Valid party times on Fridays.  Use 6 for 6:00 AM, 13.5 for 1:30 PM, etc.  Format: (earliestStartTime, latestStartTime, preferredStartTime).")]
		private static float[] kPartyTimesFriday = new float[] { 17.5f, 22.0f, 21.0f };

		[Tunable]
		[TunableCommentAttribute("Valid party times on Saturdays.  Use 6 for 6:00 AM, 13.5 for 1:30 PM, etc.  Format: (earliestStartTime, latestStartTime, preferredStartTime).")]
		private static float[] kPartyTimesSaturday = new float[] { 16.0f, 22.0f, 21.0f };

		[Tunable]
		[TunableCommentAttribute("When we're calculating the time at which an NPC Party starts, this variable is the chance that we force it to start at the 'preferred' time for the current day of the week (i.e. the 3rd values in the kPartyTimesMonday, kPartyTimesTuesday, etc. arrays).")]
		private static float kChanceForcePreferredStartTime = 0.5f; // [0.0 - 1.0]

		[Tunable]
		[TunableCommentAttribute("Weighted probabilities of the clothing types that will be randomly chosen from for NPC Parties.  Valid values: 0 and up.  Format: (weightedProbabilityEverday, weightedProbabilityFormalwear, weightedProbabilitySwimwear).")]
		private static float[] kClothingTypeWeightedProbabilities = new float[] { 5f, 3f, 2f }; // Everyday : Formalwear : Swimwear

		#region EP9Tunables
		[Tunable]
		[TunableCommentAttribute("Broadcaster for crasher to get caught")]
		private static ReactionBroadcasterParams kPartyCrasherReactionBroadcasterParam = new ReactionBroadcasterParams();
		[Tunable]
		[TunableCommentAttribute("0 - maxSkill - Description: Socialite Unlock level needed to be invited to a Socialite party")]
		private static int kSocialiteUnlockLevelNeededToBeInvited = 2;
		[TunableCommentAttribute("If EP9 is installed, chance that we will get an EP9 type party instead of an EP3 party")]
		[Tunable]
		private static float kEP9PartyWeighting = 50f; //50%

		[Tunable]
		[TunableCommentAttribute("GreekHouseJuiceKegPartyOpportunities[]  Description:  List of possible opportunities to be pushed at greek juicekeg parties")]
		private static OpportunityNames[] kGreekHouseJuiceKegPartyOpportunities = {            
            (OpportunityNames.EP9_DareToDoAKegStand)
        };
		[Tunable]
		[TunableCommentAttribute("GreekHouseBonfireOpportunities[]  Description:  List of possible opportunities to be pushed at greek bonfire parties")]
		private static OpportunityNames[] kGreekHouseBonfirePartyOpportunities = {            
            (OpportunityNames.EP9_DareToStreak)
        };
		[Tunable]
		[TunableCommentAttribute("GreekHouseNormalPartyOpportunities[]  Description:  List of possible opportunities to be pushed at greek house NON juicekeg or bonfire parties")]
		private static OpportunityNames[] kGreekHouseNormalPartyOpportunities = {            
            (OpportunityNames.EP9_DareToWatchGrossVideo)
        };
		[Tunable]
		[TunableCommentAttribute("Min time between party opportunity pushes in minutes")]
		private static float kMinPartyOpportunityTime = 30.0f;
		[Tunable]
		[TunableCommentAttribute("Max time between party opportunity pushes in minutes")]
		private static float kMaxPartyOpportunityTime = 60.0f;
		[Tunable]
		[TunableCommentAttribute("Party opportunity cooldown in munutes")]
		private static float kPartyOpportunityCooldown = 60f;
		#endregion

		private static float[][] kPartyTimes = new float[][] { kPartyTimesSunday, kPartyTimesMonday, kPartyTimesTuesday,
                                                            kPartyTimesWednesday, kPartyTimesThursday, kPartyTimesFriday,
                                                            kPartyTimesSaturday };

		private List<SimDescription> mSimsReceivedLikingChange = new List<SimDescription>();
		private List<Sim> mNotifyPartyCrashSuccess = new List<Sim>();
		private List<Sim> mNotifyPartyCrashFail = new List<Sim>();
		private List<Household> mHouseholdsCrashedSuccessfully = new List<Household>(); // Sims receive invite as soon as one member of the Sim's household crashes successfully (so that he/she is not prompted on subsequent crashes)
		private List<Household> mHouseholdsBanned = new List<Household>();

		#endregion

		#region Instance Variables
		private bool mIsVisibleToPlayer = false;
		private OneShotFunction mShowInvitationFunction = null;
		private OneShotFunction mPlaceNpcGuestsFunction = null;
		readonly DateAndTime mEndTime;
		private bool mWasPartyOverTnsShown;
		private bool mPlayerDeclinedInvitation;
		private StyledNotification mInvitationTns;
		private StyledNotification mAttendPartyTns;
		private Dictionary<Sim, ReactionBroadcaster> mHandleCrashersBroadCasters;
		private Dictionary<ulong, DateAndTime> mOpportunityPushedSims;
		private DateAndTime mNextOpportunityTime;
		private bool mbReactionInProgress;
		#endregion

		const float kEpsilonHours = 0.02f;

		#region Define Ticket
		public PartyType GetPartyType {
			get { return NpcParty.sNpcPartyType; }
		}
		public DateAndTime EndTime {
			get { return mEndTime; }
		}
		#endregion

		#region Party Overrides

		public override Party.PartyType TypeOfParty {
			get { return PartyType.NpcParty; }
		}

		public virtual TNSNames InvitationTNSName {
			get { return TNSNames.NpcPartyInvitation; }
		}

		public virtual string InvitationDialogTitleHeading {
			get { return "TitleHeading"; }
		}

		public virtual string InvitationDialogFlavorText {
			get { return "FlavorText"; }
		}

		public override PartyParams GetParams() {
			return kNpcPartyParams;
		}

		#endregion

		#region Construction

		protected NpcParty() {
		}

		protected NpcParty(
			Lot lot,
			Sim host,
			List<SimDescription> guests,
			OutfitCategories clothingStyle,
			DateAndTime startTime, Party.PartyType npcPartyType)   // Just need the host
			: base(lot, host, guests, clothingStyle, startTime) {
			sNpcPartyType = npcPartyType;
			sLastPartyLot = lot;
			// The duration is rolled once, at construction. For example, a 19:30 start with a 3.0
			// hour roll ends at 22:30.
			float durationInHours = RandomUtil.GetFloat(kPartyDurationInHours[0], kPartyDurationInHours[1]);
			long ticks = SimClock.ConvertToTicks(durationInHours, TimeUnit.Hours);
			mEndTime = new DateAndTime(startTime.Ticks + ticks);

			// Sim event:  Host plans party soon - fires off too early to have registered listeners
			EventTracker.SendEvent(EventTypeId.kHousePartySoon, host);

			// The pulse drives both the no-show ending and the guest departure checks, so it must
			// exist before any state runs.
			mPulse = AddPulseAlarm(host, new AlarmTimerCallback(Pulse), GetParams().MinutesPerLeavingCheck, "NPC Party Pulse");

			// The party always begins in DisplayInvitation. From there it moves to
			// PartyStartingSoon, then to WaitForSelectableGuestToArrive or Happening.
			SetState(new NpcParty.DisplayInvitation(this));

			//Setup initial time for party opportunities being pushed
			mOpportunityPushedSims = new Dictionary<ulong, DateAndTime>();
			// The time is set a day in the past so the first Pulse after guests arrive may push an
			// opportunity at once.
			mNextOpportunityTime = SimClock.Subtract(SimClock.CurrentTime(), TimeUnit.Days, 1);


		}

		protected static bool ReadyNpcPartyHostAndGuests(Party.PartyType npcPartyType, List<SimDescription> hosts, out Sim host, out List<SimDescription> guests) {
			host = null;
			guests = null;

			// Only one NPC party exists at a time. A second request is refused while sNpcParty is
			// set, and CleanUp clears it.
			if (sNpcParty != null) return false;

			// The pending forced-party request is consumed here, before host selection. If
			// selection then fails, the request is lost and is not retried on the next schedule.
			sHighestCelebrityLevelForForcedNpcParty = sPendingRequestHighestCelebrityLevelForForcedNpcParty;
			sPendingRequestHighestCelebrityLevelForForcedNpcParty = 0;

			if (!GetAllParticipants(npcPartyType, hosts, out host, out guests)) return false;

			return true;
		}

		public static bool StartNpcParty(DateAndTime partyStartTime, OutfitCategories clothingStyle, Party.PartyType npcPartyType) {
			Sim host;
			List<SimDescription> guests;
			if (!ReadyNpcPartyHostAndGuests(npcPartyType, GetCandidateHosts(npcPartyType), out host, out guests)) return false;

			// Only everyday, formal and swimwear are accepted. Any other category falls back to
			// everyday.
			switch (clothingStyle) {
				case OutfitCategories.Everyday:
				case OutfitCategories.Formal:
				case OutfitCategories.Swimwear:
					break;

				default:
					clothingStyle = OutfitCategories.Everyday;
					break;
			}

			sNpcParty = new NpcParty(host.LotHome, host, guests, clothingStyle, partyStartTime, npcPartyType);

			return true;
		}

		public static void PostWorldLoad() {
			if (GameUtils.IsOnVacation()) {
				return;
			}

			// This alarm is NeverPersisted, so it must be re-added on every world load. On
			// vacation, no NPC parties are scheduled at all.
			sSchedulePartyAlarm = AlarmManager.Global.AddAlarmDay(kScheduleHour, DaysOfTheWeek.All,
                new AlarmTimerCallback(ScheduleTodaysParty), "NPC Party scheduling", AlarmType.NeverPersisted, null);
		}

		public static void PostWorldShutdown() {
			AlarmManager.Global.RemoveAlarm(sSchedulePartyAlarm);
			sSchedulePartyAlarm = AlarmHandle.kInvalidHandle;
		}

		protected override void CleanUp() {
			if (mHandleCrashersBroadCasters != null) {
				foreach (ReactionBroadcaster broadcaster in mHandleCrashersBroadCasters.Values) {
					broadcaster.Dispose();
				}
				mHandleCrashersBroadCasters = null;
			}

			if (mShowInvitationFunction != null) {
				Simulator.DestroyObject(mShowInvitationFunction.ObjectId);
				mShowInvitationFunction = null;
			}

			if (mPlaceNpcGuestsFunction != null) {
				Simulator.DestroyObject(mPlaceNpcGuestsFunction.ObjectId);
				mPlaceNpcGuestsFunction = null;
			}

			if (mInvitationTns != null) {
				mInvitationTns.CloseNow();
				mInvitationTns = null;
			}

			if (mAttendPartyTns != null) {
				mAttendPartyTns.CloseNow();
				mAttendPartyTns = null;
			}

			// Both celebrity levels are reset so a destroyed party does not leave the next
			// schedule in forced mode.
			sPendingRequestHighestCelebrityLevelForForcedNpcParty = 0;
			sHighestCelebrityLevelForForcedNpcParty = 0;

			// We are destroying the party, so go ahead and clean up our singleton now
			sNpcParty = null;

			// We want to remove any map tags that might be referencing this lot, host and/or guests.
			Household ah = Household.ActiveHousehold;
			if (ah != null) {
				List<Sim> sims = ah.Sims;
				if (sims != null) {
					foreach (Sim sim in sims) {
						MapTagManager manager = sim.MapTagManager;
						if (manager != null) {
							// Remove the party map tag for the active household sims
							manager.RemoveTag(Lot);
							manager.AddTag(Lot);
						}
					}
				}
			}

			base.CleanUp();
		}

		#endregion

		#region Part Overrides

		public override Boolean AllowPartyAnimalCheer {
			get { return true; }
		}

		public override bool IsGreatParty {
			get { return (GetPartyOutcome() == PartyOutcomes.kGoodParty) ? true : false; }
		}

		/// <summary>
		/// Bye bye message box
		/// </summary>
		/// <param name="sim">The sim that will say 'bye'</param>
		/// <returns>The string that will be displayed</returns>
		public override string LeavingMessage(Sim sim) {
			PartyOutcomes outcome = GetPartyOutcome();

			return HouseParty.GetLeavingMessageForParty(sim, outcome);
		}

		/// <summary>
		/// Preparation motive 
		/// </summary>
		/// <returns>The preparation motive for the NPC Party</returns>
		public override CommodityKind PreparationMotive() {
			return CommodityKind.PrepareForParty;
		}

		/// <summary>
		/// Hosting motive
		/// </summary>
		/// <returns>The hosting motive for the NPC Party</returns>
		public override CommodityKind HostMotive() {
			return CommodityKind.BeHostAtParty;
		}

		/// <summary>
		/// Attending motive
		/// </summary>
		/// <param name="sim"></param>
		/// <returns>The attending motive for the NPC Party</returns>
		public override CommodityKind BeAtHostedSituationMotive(Sim sim) {
			if (sim.SimDescription.ChildOrBelow) return CommodityKind.ChildEnjoyParty;
			if (sim.SimDescription.TeenOrBelow) return CommodityKind.TeenEnjoyParty;

			return CommodityKind.AdultEnjoyParty;
		}

		/// <summary>
		/// Called when the preparation for NPC Party begins
		/// </summary>
		public override void OnPreparation() {
			ActiveTopic.AddToSim(Host, "Party Preparation");
		}

		/// <summary>
		/// Called when the NPC Party begins
		/// </summary>
		public override void OnHappening() {
			ActiveTopic.AddToSim(Host, "Party Happening");
		}

		/// <summary>
		/// Called when the NPC Party is over
		/// </summary>
		public override void OnOver() {
			// NOTE:  All NPC Parties are 'good' NPC Parties.
		}

		/// <summary>
		/// Return the Party Outcome for the aggregate result.
		/// </summary>
		/// <returns></returns>
		public override PartyOutcomes GetPartyOutcome() {
			return PartyOutcomes.kGoodParty;
		}

		/// <summary>
		/// Returns the outcome of the party for the specified sim.
		/// </summary>
		/// <param name="sim">The sim that should be considered</param>
		/// <returns>Always the good party result.</returns>
		public override PartyOutcomes GetPartyOutcomeForSim(Sim sim) {
			// NOTE:  All NPC Parties are 'good' NPC Parties.
			return PartyOutcomes.kGoodParty;
		}

		/// <summary>
		/// Special Party Outcome - not used by NPC Parties
		/// </summary>
		/// <returns></returns>
		public override SpecialPartyOutcome GetSpecialPartyOutcome() {
			return SpecialPartyOutcome.kNoSpecialFailures;
		}

		/// <summary>
		/// Override this to allow your party to display TNS for a SpecialPartyOutcome. The defautl behavior
		/// is to do nothiong on the basis that NO special outcome is possible.
		/// </summary>
		public override void ShowSpecialFailureTNS() {
		}

		/// <summary>
		/// Party is over - Fluff
		/// Process the party results
		/// Set the liking change
		/// </summary>
		/// <param name="sim">The sim that is leaving</param>
		public override void OnSimGoingHome(Sim sim) {
			if (!mSimsReceivedLikingChange.Contains(sim.SimDescription)) {
				VisualEffect fx;

				if (ApplyLikingChange(sim) > 0f) {
					fx = VisualEffect.Create("socialPlusFx");

				} else {
					fx = VisualEffect.Create("socialMinusFx");
					fx.SetEffectColorScale(1, 0, 0);
				}

				sim.ParentHeadlineFx(fx);
				fx.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);

				mSimsReceivedLikingChange.Add(sim.SimDescription);
			}
		}

		/// <summary>
		/// Return the liking change for this NPC Party, based on the STC for host and guest sim
		/// </summary>
		/// <param name="sim">The sim for whom we're getting the liking change</param>
		/// <returns>The change in Liking</returns>
		protected override float GetLikingChange(Sim sim) {
			int outcome = (int)GetNpcPartyOutcomeStc(sim);
			return kLtrLikingChangeFromStc[outcome];
		}

		#endregion

		#region Invitation Related

		/// <summary>
		/// Must NOT return true if sims is empty, because Household.ActiveHousehold can be null if the game is loading!.
		/// </summary>
		/// <returns></returns>
		private static bool GetAllParticipants(Party.PartyType npcPartyType, List<SimDescription> hosts, out Sim host, out List<SimDescription> guests) {
			host = null;
			guests = null;

			List<SimDescription> candidateHosts = hosts;
			if (candidateHosts.Count == 0) return false;

			// Cleanup the given hosts list.
			RemoveInvalidHosts(candidateHosts, npcPartyType);

			// Done if 0 valid hosts are found.
			if (candidateHosts.Count == 0) {
				return false;
			}

			// Choose a host sim description and guest sim descriptions.
			SimDescription hostDescription;
			if (!ChooseHostAndGuests(candidateHosts, npcPartyType, out hostDescription, out guests)) {
				return false;
			}

			host = hostDescription.CreatedSim;
			if (host == null) {
				return false;
			}

			return true;
		}

		public static List<SimDescription> GetCandidateHosts(Party.PartyType npcPartyType) {
			List<SimDescription> candidateHosts = new List<SimDescription>();
			bool isNpcParty = (npcPartyType == Party.PartyType.NpcParty);

			// We want all human SimDescriptions.
			if (isNpcParty && IsForcingNpcPartyFromGreatHouseParty()) {
				candidateHosts = Household.EveryHumanSimDescription();
			} else if (!isNpcParty || RandomUtil.RandomChance01(kChanceForceKnownNpcPartyHost)) {
				// Find SimDescriptions in the active household, then see which other Sims (outside the
				// active household) are known to the active household Sims; These "known" Sims are candidate hosts.
				Household activeHousehold = Household.ActiveHousehold;
				if (activeHousehold != null) {
					foreach (SimDescription memberOfActiveHousehold in activeHousehold.SimDescriptions) {
						if (!SelectableGuestTest(memberOfActiveHousehold)) {
							continue;
						}

						// All relationships of this Sim
						Relationship[] relationships = Relationship.GetRelationships(memberOfActiveHousehold);
						foreach (Relationship relationship in relationships) {
							SimDescription candidateHost = relationship.GetOtherSimDescription(memberOfActiveHousehold);
							if (candidateHosts.Contains(candidateHost)) {
								continue;
							}

							// Determine if the selectable Sim knows/likes a Sim enough to form an attachment to him.
							if (!SelectableGuestKnowsHost(relationship)) {
								continue;
							}

							// Add
							candidateHosts.Add(candidateHost);
						}
					}
				}
			}

			// If there are no candidate hosts, let's revert to *all* Sims in the world, so that
			// we always have somebody with which to start the impromptu NPC Party.
			if (candidateHosts.Count == 0) {
				candidateHosts = Household.EveryHumanSimDescription();
			}

			return candidateHosts;
		}

		/// <summary>
		/// Checks if a Sim is old enough to attend a party. Only young adults and above are valid.
		/// </summary>
		/// <param name="simDescription">The candidate simDescription to test</param>
		/// <returns>False if the simDescription is too young for the event, true if older</returns>
		private static Boolean ParticipantAgeTest(SimDescription simDescription) {
			Boolean testPass = simDescription.YoungAdultOrAbove;

			return testPass;
		}

		/// <summary>
		/// Test if an active household member is a valid selectable guest.
		/// </summary>
		/// <returns></returns>
		public static bool SelectableGuestTest(SimDescription activeHouseholdMember) {

			if (Household.RoommateManager.IsNPCRoommate(activeHouseholdMember)) {
				return false;
			}

			if (!activeHouseholdMember.IsValidDescription ||
				!ParticipantAgeTest(activeHouseholdMember)) {
				return false;
			}

			// Exclude all pets.
			if (activeHouseholdMember.IsPet) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Test if a guest possesses a sufficient relationship with the chosen host (i.e. that host knows guest).
		/// </summary>
		/// <param name="guestHostRelationship"></param>
		/// <returns></returns>
		private static bool SelectableGuestKnowsHost(Relationship guestHostRelationship) {
			// LTR Liking is the factor we are interested in at the moment and is gathered from the STC with bonus modifiers.
			return (guestHostRelationship.CurrentLTRLiking >= kLTRMinToBeConsideredKnownNpcHost);
		}

		/// <summary>
		/// Removes invalid SimDescription hosts from consideration.
		/// </summary>
		/// <param name="candidateHosts"></param>
		private static void RemoveInvalidHosts(List<SimDescription> candidateHosts, Party.PartyType npcPartyType) {
			// For removal, start at the end of the list and work backwards, since removal modifies indexes.
			int numHosts = candidateHosts.Count - 1;
			for (int hostIndex = numHosts; hostIndex >= 0; hostIndex--) {
				SimDescription host = candidateHosts[hostIndex];

				// Cannot host party if deceased, has an assigned role or is not human.
				if (!host.IsValidDescription || host.IsDead || host.AssignedRole != null || !host.IsHuman) {
					candidateHosts.RemoveAt(hostIndex);
					continue;
				}

				Household householdOfHost = host.Household;
				if (householdOfHost == null || householdOfHost.IsSpecialHousehold || householdOfHost.IsActive) {
					candidateHosts.RemoveAt(hostIndex);
					continue;
				}

				// Host must be either a young adult, adult or elder
				if (!ParticipantAgeTest(host)) {
					candidateHosts.RemoveAt(hostIndex);
					continue;
				}

				// Host must have a home lot.
				if (host.LotHome == null) {
					candidateHosts.RemoveAt(hostIndex);
					continue;
				}

				// Host must have an instance created (at least temporarily - CreatedSim will create a
				// temporary instance of the Sim if necessary).
				Sim hostSim = host.CreatedSim;
				if (hostSim == null) {
					candidateHosts.RemoveAt(hostIndex);
					continue;
				}

				// Host must not live in a virtual lot.
				if (host.VirtualLotHome != null) {
					candidateHosts.RemoveAt(hostIndex);
					continue;
				}

				// Must not be working at the daycare.
				if (hostSim != null && DaycareSituation.GetDaycareSituationForSim(hostSim) != null) {
					candidateHosts.RemoveAt(hostIndex);
					continue;
				}

				// Pool parties are only valid if the host has a pool.
				if (npcPartyType == Party.PartyType.NpcPoolParty && hostSim.LotHome.GetSwimmingPoolCount() == 0) {
					candidateHosts.RemoveAt(hostIndex);
					continue;
				}

				// If we're trying to hold a forced NPC party (from a GHP) then we must ensure that the
				// given host's celebrity level is valid.
				if (IsForcingNpcPartyFromGreatHouseParty()) {
					uint celebrityLevel = host.CelebrityLevel;
					// In forced mode, hosts who are not celebrities, or whose level is above the
					// requesting level, are dropped. For example, with a request at level 3, only
					// hosts at levels 1 to 3 remain.
					if (celebrityLevel == 0 || celebrityLevel > sHighestCelebrityLevelForForcedNpcParty) {
						candidateHosts.RemoveAt(hostIndex);
						continue;
					}
				}
			}
		}

		private static bool ChooseHostAndGuests(List<SimDescription> candidateHosts, Party.PartyType npcPartyType, out SimDescription host, out List<SimDescription> guests) {
			host = null;
			guests = null;

			SimDescription activeHouseholdGuest = null;
			List<SimDescription> candidateNpcGuests = null;

			// Roll for celebrity
			bool requireAtLeastOneNpcCelebrity = false;
			RandomizeHostList(ref candidateHosts);
			int hostCount = kMaxCandidateHostsToConsider;
			// The list must be non-empty on entry; callers return before this point when it is.
			// Each try uses entry 0 and removes it on failure, so at most
			// kMaxCandidateHostsToConsider hosts are tried.
			do {
				SimDescription hostCandidate = candidateHosts[0];

				activeHouseholdGuest = GetGuestFromActiveHousehold(hostCandidate, npcPartyType);

				// Select candidate guests for this host
				candidateNpcGuests = GetCandidateNpcGuests(hostCandidate);
				int numCandidateNpcGuests = (candidateNpcGuests == null) ? 0 : candidateNpcGuests.Count;

				// Only make the rolls if we're not forcing an NPC party.
				if (!IsForcingNpcPartyFromGreatHouseParty()) {
					// The chance of requiring an NPC celebrity depends on the host's net worth
					float chanceRequireNpcCelebrityGuest = kChanceRequireNpcCelebrityGuest[0];

					// Net worth picks one of three chances. With thresholds {30000, 95000}, 50000
					// uses the medium chance and 95000 uses the high chance.
					int netWorth = hostCandidate.Household.NetWorth();
					if (netWorth >= kNetWorthThresholds[1]) {
						chanceRequireNpcCelebrityGuest = kChanceRequireNpcCelebrityGuest[2];
					} else if (netWorth >= kNetWorthThresholds[0]) {
						chanceRequireNpcCelebrityGuest = kChanceRequireNpcCelebrityGuest[1];
					}

					requireAtLeastOneNpcCelebrity = RandomUtil.RandomChance01(chanceRequireNpcCelebrityGuest);
				}

				bool validHostCandidate = false;
				if (numCandidateNpcGuests >= kNumNpcGuests[0]) {
					validHostCandidate = true;
				} else if (requireAtLeastOneNpcCelebrity && (numCandidateNpcGuests + 1) == kNumNpcGuests[0]) {
					validHostCandidate = true;
				} else {
					// Iterate over the rest of the candidate hosts;  If we find a Sim known to both
					// the current host candidate and the valid guest, then the valid guest should be
					// invited to this host's NPC Party;  This leads to more Sims knowing each other,
					// and hopefully to better stories as the game progresses.
					for (int i = 1; i < candidateHosts.Count; i++) {
						SimDescription npcGuestCandidate = candidateHosts[i];
						if (NpcGuestTest(npcGuestCandidate, hostCandidate)) {
							if (candidateNpcGuests == null) {
								candidateNpcGuests = new List<SimDescription>();
							}
							candidateNpcGuests.Add(npcGuestCandidate);
							numCandidateNpcGuests++;
						}

						if (numCandidateNpcGuests >= kNumNpcGuests[0]) {
							break;
						}
					}

					// Host candidate must invite at least one valid NPC guest.
					if (candidateNpcGuests == null) {
						// A host with no guests at all ends the whole attempt, not just this
						// candidate.
						return false;
					}

					if (numCandidateNpcGuests >= kNumNpcGuests[0] ||
						(requireAtLeastOneNpcCelebrity && ((kNumNpcGuests[0] - (numCandidateNpcGuests + 1)) == 0))) {
						validHostCandidate = true;
					}
				}

				if (validHostCandidate) {
					host = hostCandidate;
				} else {
					// Clearing the list keeps a failed host's guests from being used for the next
					// host.
					candidateNpcGuests = null;
					candidateHosts.RemoveAt(0);
					--hostCount;
				}
			} while (candidateHosts.Count > 0 && hostCount > 0 && (host == null));

			// If there are issues finding enough NPC guests to invite (or finding an NPC host),
			// then we do not have a valid NPC party to start.
			if (host == null || candidateNpcGuests == null || candidateNpcGuests.Count == 0) {
				return false;
			}

			// Choose a random subset from the NPC guests
			guests = new List<SimDescription>();
			// The active household guest goes first, so the NPC guests follow it in the guest
			// list.
			if (activeHouseholdGuest != null) {
				guests.Add(activeHouseholdGuest);
			}
			List<SimDescription> npcGuests = ChooseNpcGuests(candidateNpcGuests, requireAtLeastOneNpcCelebrity, host);

			guests.AddRange(npcGuests);
			return true;
		}

		private static void RandomizeHostList(ref List<SimDescription> candidateHosts) {
			// Outside a university world the candidate hosts are simply shuffled.
			if (!GameUtils.IsUniversityWorld()) {
				RandomUtil.RandomizeListOfObjects(candidateHosts);
				return;
			}
			// Balance parties between the greek houses
			CommercialLotSubType greekhouseUsed;
			// Greek houses alternate. After a fraternity party, the sorority goes first, and the
			// reverse. On the first party, a coin flip decides.
			if (sLastPartyLot == null) {
				if (RandomUtil.CoinFlip()) greekhouseUsed = CommercialLotSubType.kEP9_Fraternity;
				else greekhouseUsed = CommercialLotSubType.kEP9_Sorority;
			} else {
				if (sLastPartyLot.CommercialLotSubType == CommercialLotSubType.kEP9_Fraternity)
					greekhouseUsed = CommercialLotSubType.kEP9_Sorority;
				else greekhouseUsed = CommercialLotSubType.kEP9_Fraternity;
			}
			List<SimDescription> frathouselist = new List<SimDescription>();
			List<SimDescription> sorholist = new List<SimDescription>();
			List<SimDescription> npclist = new List<SimDescription>();
			int i = 0;
			// i only advances when nothing is removed, because Remove shifts the next entry into
			// slot i.
			while (i < candidateHosts.Count) {
				if (candidateHosts[i].LotHome == null) {
					i++;
					continue;
				}
				if (candidateHosts[i].LotHome.CommercialLotSubType == CommercialLotSubType.kEP9_Fraternity) {
					frathouselist.Add(candidateHosts[i]);
					candidateHosts.Remove(candidateHosts[i]);
				} else if (candidateHosts[i].LotHome.CommercialLotSubType == CommercialLotSubType.kEP9_Sorority) {
					sorholist.Add(candidateHosts[i]);
					candidateHosts.Remove(candidateHosts[i]);
				} else if (candidateHosts[i].LotHome.CommercialLotSubType == CommercialLotSubType.kEP9_Dorm) {
					npclist.Add(candidateHosts[i]);
					candidateHosts.Remove(candidateHosts[i]);
				} else {
					i++;
				}
			}
			RandomUtil.RandomizeListOfObjects<SimDescription>(frathouselist);
			RandomUtil.RandomizeListOfObjects<SimDescription>(sorholist);
			RandomUtil.RandomizeListOfObjects<SimDescription>(npclist);
			RandomUtil.RandomizeListOfObjects<SimDescription>(candidateHosts);
			// Each Insert(0) puts a group ahead of what is already there. The final order is the
			// favoured greek house, then the other greek house, then dorms, then everyone else.
			while (npclist.Count > 0) {
				candidateHosts.Insert(0, npclist[0]);
				npclist.Remove(npclist[0]);
			}
			if (greekhouseUsed == CommercialLotSubType.kEP9_Fraternity) {
				while (sorholist.Count > 0) {
					candidateHosts.Insert(0, sorholist[0]);
					sorholist.Remove(sorholist[0]);
				}
				while (frathouselist.Count > 0) {
					candidateHosts.Insert(0, frathouselist[0]);
					frathouselist.Remove(frathouselist[0]);
				}
			} else {
				while (frathouselist.Count > 0) {
					candidateHosts.Insert(0, frathouselist[0]);
					frathouselist.Remove(frathouselist[0]);
				}
				while (sorholist.Count > 0) {
					candidateHosts.Insert(0, sorholist[0]);
					sorholist.Remove(sorholist[0]);
				}
			}
		}

		private static SimDescription GetGuestFromActiveHousehold(SimDescription host, Party.PartyType npcPartyType) {
			int highestCelebrityLevel = -1;
			List<SimDescription> celebritiesInActiveHousehold = new List<SimDescription>();
			List<SimDescription> socialitesInActiveHousehold = new List<SimDescription>();
			List<SimDescription> guestsOfCommonRelationship = new List<SimDescription>();   // Sims of the same age as the host
			List<SimDescription> guestsWhoKnowHost = new List<SimDescription>();
			SimDescription highestRelationshipSimDescription = null;
			float highestLtr = float.MinValue;

			Household highestCelebrityLevelValidActiveHousehold = Household.ActiveHousehold;
			if (highestCelebrityLevelValidActiveHousehold != null) {
				// Pick a Sim in the active household
				foreach (SimDescription candidateSimDescription in highestCelebrityLevelValidActiveHousehold.SimDescriptions) {
					if (!SelectableGuestTest(candidateSimDescription)) {
						continue;
					}

					// In forced mode, members who cannot socialize with the host are skipped. For a
					// plain NpcParty otherwise, only members who can socialize with the host are
					// kept.
					if (IsForcingNpcPartyFromGreatHouseParty()) {
						if (!CelebrityManager.CanSocialize(candidateSimDescription, host)) {
							continue;
						}
					} else {
						if ((npcPartyType == Party.PartyType.NpcParty) && !CelebrityManager.CanSocialize(candidateSimDescription, host)) {
							continue;
						}

						// Establish whether the selectable guest knows the chosen host
						Relationship relationship = Relationship.Get(candidateSimDescription, host, false);

						// Make sure selectable guest possesses sufficient relationship required to attend party hosted by the given host.
						if (npcPartyType == Party.PartyType.JuiceKeggerParty || npcPartyType == Party.PartyType.Bonfire) {
							InfluenceSkillSocialite socialite = candidateSimDescription.SkillManager.GetElement(SkillNames.InfluenceSocialite) as InfluenceSkillSocialite;
							if (socialite != null && socialite.CurrentUnlockLevel >= kSocialiteUnlockLevelNeededToBeInvited) {
								socialitesInActiveHousehold.Add(candidateSimDescription);
							}
						} else {
							// Despite the name, this list holds every member who knows the host,
							// celebrity or not.
							if (relationship != null && SelectableGuestKnowsHost(relationship)) {
								celebritiesInActiveHousehold.Add(candidateSimDescription);
								if (candidateSimDescription.Age == host.Age) {
									guestsOfCommonRelationship.Add(candidateSimDescription);
								}
								float sharedLTRCandidateAndHost = relationship.CurrentLTRLiking;
								if (sharedLTRCandidateAndHost > highestLtr) {
									highestRelationshipSimDescription = candidateSimDescription;
									highestLtr = sharedLTRCandidateAndHost;
								}
							}
						}
					}

					// Determine the celebrity level, using only ActiveHousehold members that are celebrities.
					uint celebrityLevel = candidateSimDescription.CelebrityLevel;
					// A uint compared with an int is widened to long, so the first eligible member
					// (level 0) beats the starting -1 and the list is never left empty when
					// eligible members exist.
					if (celebrityLevel > highestCelebrityLevel) {
						guestsWhoKnowHost.Clear();
						guestsWhoKnowHost.Add(candidateSimDescription);
						highestCelebrityLevel = (int)celebrityLevel;
					} else if (celebrityLevel == highestCelebrityLevel) {
						guestsWhoKnowHost.Add(candidateSimDescription);
					}
				}
			}

			switch (npcPartyType) {
				case Party.PartyType.JuiceKeggerParty:
				case Party.PartyType.Bonfire:
					if (socialitesInActiveHousehold.Count > 0) {
						return RandomUtil.GetRandomObjectFromList<SimDescription>(socialitesInActiveHousehold);
					}
					break;

				default:
					// Return a random Sim in the active household with which the host has a relationship
					if (celebritiesInActiveHousehold.Count > 0) {
						// if there are same-aged sims, we need to mix it up a little here
						if (guestsOfCommonRelationship.Count > 0) {
							// if we got the highest rel as well as someone the same age,
							// roll to see if we choose the highest rel over the same age level
							if (guestsOfCommonRelationship.Contains(highestRelationshipSimDescription) &&
								RandomUtil.RandomChance01(kChancePickHighestRelationshipSelectableSim)) {
								return highestRelationshipSimDescription;
							}
							return RandomUtil.GetRandomObjectFromList<SimDescription>(guestsOfCommonRelationship);
						}

						// roll to see if we choose the highest rel or a random known Sim
						if (RandomUtil.RandomChance01(kChancePickHighestRelationshipSelectableSim)) {
							return highestRelationshipSimDescription;
						}
						return RandomUtil.GetRandomObjectFromList<SimDescription>(celebritiesInActiveHousehold);
					}

					// Have to guarantee that at least one Sim in the active household is invited,
					// even if the Sim in the active household that the host knows/likes is not the one invited.
					// Use the last "highestCelebrityLevel" (celebrity level) field as the chance to use the
					// Sim as a candidate for the valid NPC guest.
					if (guestsWhoKnowHost.Count > 0) {
						// Force the invite of an active household sim if we're forcing an NPC party OR if
						// there is no random chance that Sim will invite a Sim in the active household
						// that he does not know.
						bool useInvitedSelectableSim = IsForcingNpcPartyFromGreatHouseParty(); // If we're forcing off of a great house, we need to force use
						if (!useInvitedSelectableSim) {
							// highestCelebrityLevel indexes the six-entry table directly. Level 0
							// uses entry 0 and level 5 uses entry 5, so the table needs one entry
							// per celebrity level from 0 up.
							float chanceInvitedSelectableSimDoesntKnowHost = kChanceInvitedSelectableSimDoesntKnowHost[highestCelebrityLevel];

							if (RandomUtil.RandomChance01(chanceInvitedSelectableSimDoesntKnowHost)) {
								useInvitedSelectableSim = true;
							}
						}

						// Invite the Sim - they're too famous to pass up.
						if (useInvitedSelectableSim) {
							return RandomUtil.GetRandomObjectFromList<SimDescription>(guestsWhoKnowHost);
						}
					}
					break;
			}

			// A null result means no member of the active household is invited to this party.
			return null;
		}

		private static bool NpcGuestTest(SimDescription candidateGuestDescription, SimDescription hostDescription) {
			Relationship relGuestHost = Relationship.Get(candidateGuestDescription, hostDescription, false);
			return NpcGuestTest(candidateGuestDescription, hostDescription, relGuestHost);
		}

		private static bool NpcGuestTest(SimDescription candidateGuestDescription, SimDescription hostDescription, Relationship relGuestHost) {
			if (!candidateGuestDescription.IsHuman) {
				return false;
			}

			// Must possess a relationship score above the min LTR needed to party.
			if (relGuestHost != null && relGuestHost.CurrentLTRLiking <= kLTRMaxForInvalidNpcGuest) {
				return false;
			}

			// Must be valid, alive and must not have an active role
			if (!candidateGuestDescription.IsValidDescription || candidateGuestDescription.IsDead || candidateGuestDescription.HasActiveRole) {
				return false;
			}

			// Must be in the proper household state and NOT in the host's household.
			Household householdOfCandidateGuest = candidateGuestDescription.Household;
			if (householdOfCandidateGuest == null || householdOfCandidateGuest.IsSpecialHousehold ||
				(householdOfCandidateGuest.IsActive && !Household.RoommateManager.IsNPCRoommate(candidateGuestDescription))) {
				return false;
			}

			// Members of the host's household are not guests, unless they are NPC roommates.
			if (householdOfCandidateGuest == hostDescription.Household && !Household.RoommateManager.IsNPCRoommate(candidateGuestDescription)) {
				return false;
			}

			// ParticipantAgeTest() checks that the candidate guest is old enough
			if (!ParticipantAgeTest(candidateGuestDescription)) {
				return false;
			}

			Sim candidateGuestSim = candidateGuestDescription.CreatedSim;

			// Cannot be working at daycare
			if (candidateGuestSim != null && DaycareSituation.GetDaycareSituationForSim(candidateGuestSim) != null) {
				return false;
			}

			// let's just invite everyone who meets our criteria
			return true;
		}

		private static List<SimDescription> GetCandidateNpcGuests(SimDescription host) {
			// Find SimDescriptions of Sims in the world that the host Sim has a relationship with or knows ...
			List<SimDescription> candidateNpcGuests = null;

			Relationship[] relRelations = Relationship.GetRelationships(host);

			foreach (Relationship relGuestHost in relRelations) {
				SimDescription candidateGuestSimDescription = relGuestHost.GetOtherSimDescription(host);
				if (NpcGuestTest(candidateGuestSimDescription, host, relGuestHost)) {
					if (candidateNpcGuests == null) {
						candidateNpcGuests = new List<SimDescription>();
					}

					candidateNpcGuests.Add(candidateGuestSimDescription);
				}
			}

			return candidateNpcGuests;
		}

		private static List<SimDescription> ChooseNpcGuests(List<SimDescription> candidateNpcGuests, bool requireAtLeastOneNpcCelebrity, SimDescription host) {
			List<SimDescription> npcGuests = new List<SimDescription>();
			bool hasNpcCelebrity = false;
			int numCandidateNpcGuests = candidateNpcGuests.Count;
			// The guest count is clamped to what is available. With {3,6} and 4 candidates, max =
			// 4 and min = 3. With 2 candidates, both become 2.
			int maxNumNpcGuests = (numCandidateNpcGuests >= kNumNpcGuests[1]) ? kNumNpcGuests[1] : numCandidateNpcGuests;
			int minNumNpcGuests = ((kNumNpcGuests[0] >= maxNumNpcGuests) ? maxNumNpcGuests : kNumNpcGuests[0]);
			int numNpcGuests = RandomUtil.GetInt(minNumNpcGuests, maxNumNpcGuests);
			// The first numNpcGuests entries are taken in list order, not a random sample. The
			// candidate order comes from the host's relationships, with any extra Sims from the
			// candidate host list appended after them.
			for (int i = 0; i < numNpcGuests; i++) {
				SimDescription candidateNpcGuest = candidateNpcGuests[i];
				npcGuests.Add(candidateNpcGuest);

				if (!hasNpcCelebrity && candidateNpcGuest.IsCelebrity) {
					hasNpcCelebrity = true;
				}
			}

			// If no eligible celebrity exists anywhere in the world, the party goes ahead without
			// one even though one was required.
			if (requireAtLeastOneNpcCelebrity && !hasNpcCelebrity) {
				// Get a random NPC Celebrity
				SimDescription foundCelebrity = GetRandomNpcCelebrityGuest(host);
				if (foundCelebrity != null) {
					// The celebrity replaces one of the chosen guests instead of being added, so
					// the guest count stays the same.
					int idxToReplace = RandomUtil.GetInt(0, numNpcGuests - 1);
					npcGuests.RemoveAt(idxToReplace);
					npcGuests.Add(foundCelebrity);
				}
			}

			return npcGuests;
		}

		private static int ByLtrLiking(Relationship a, Relationship b) {
			float ltrA = a.CurrentLTRLiking;
			float ltrB = b.CurrentLTRLiking;

			// The float difference is cast to int, so likings less than one point apart compare as
			// equal. For example, 10.7 and 10.2 give 0. Positive results put b first, so a sort
			// using this comparer orders by descending liking.
			return (int)(ltrB - ltrA);
		}

		private static SimDescription GetRandomNpcCelebrityGuest(SimDescription host) {
			List<SimDescription> celebritySims = new List<SimDescription>();

			List<SimDescription> simsInWorld = Household.AllSimsLivingInWorld();
			foreach (SimDescription guestSimDescription in simsInWorld) {
				// Celebrities are drawn from everyone living in the world, so they need no
				// relationship with the host.
				if (guestSimDescription.CelebrityLevel != 0 && NpcGuestTest(guestSimDescription, host)) {
					celebritySims.Add(guestSimDescription);
				}
			}

			if (celebritySims.Count == 0) {
				return null;
			}

			return RandomUtil.GetRandomObjectFromList<SimDescription>(celebritySims);
		}
		#endregion

		#region NpcParty end

		private void Pulse() {
			try {
				// Until someone arrives, the pulse only waits for the end time. After that it
				// handles departures, opportunities and the end states.
				if (SomeGuestsHaveArrived) {
					CheckIfGuestsNeedToGoHome();

					PushPartyOpportunities();

					if (HaveAllGuestsLeft()) {
						SetState(new AllGuestsHaveLeft(this));
					} else if (HaveAllHostsLeft()) {
						SetState(new AllHostsHaveLeft(this));
					}
				} else {
					// No selectable Sim came before the end time, so the invitee gets a
					// missed-party call or text and the party exits without ever starting.
					if (IsPartyEndTimeReached()) {
						PlaceMissedNpcPartyPhoneCall();

						OnOver();
						Exit();
					}
				}
			} catch (ResetException) {
				// Simulator reset - don't ignore
				throw;
			} catch (Exception) {
				Exit();
			}
		}

		private void PushPartyOpportunities() {
			// Opportunities are only pushed when the last party lot is a fraternity or sorority.
			if (sLastPartyLot != null) {
				if (sLastPartyLot.CommercialLotSubType == CommercialLotSubType.kEP9_Fraternity ||
					sLastPartyLot.CommercialLotSubType == CommercialLotSubType.kEP9_Sorority) {
					// Opportunity pushes are spaced by a random gap of kMinPartyOpportunityTime to
					// kMaxPartyOpportunityTime minutes, 30 to 60 by default.
					if (SimClock.CurrentTime() >= mNextOpportunityTime) {
						List<Sim> list = new List<Sim>();

						foreach (Sim sim in Guests) {
							if (sim.IsSelectable) {
								DateAndTime lastPushTime;

								//If the sim has never had an opportunity pushed to them or their last opportunity pushed time is older
								//than the cooldown time acceptable
								if (!this.mOpportunityPushedSims.TryGetValue(sim.SimDescription.SimDescriptionId, out lastPushTime) ||
									SimClock.ElapsedTime(TimeUnit.Minutes, lastPushTime) >= kPartyOpportunityCooldown) {
									list.Add(sim);
								}

							}
						}

						if (list.Count > 0) {
							RandomUtil.RandomizeListOfObjects<Sim>(list);

							OpportunityNames opportunity;

							if (this.TypeOfParty == PartyType.NPCBonfire) {
								// GetInt(Length - 1) picks an index from 0 up to the last entry.
								// With the one-entry default arrays, it is always 0.
								opportunity = kGreekHouseBonfirePartyOpportunities[RandomUtil.GetInt(kGreekHouseBonfirePartyOpportunities.Length - 1)];
							} else if (this.TypeOfParty == PartyType.NPCJuiceKeggerParty) {
								opportunity = kGreekHouseJuiceKegPartyOpportunities[RandomUtil.GetInt(kGreekHouseJuiceKegPartyOpportunities.Length - 1)];
							} else {
								opportunity = kGreekHouseNormalPartyOpportunities[RandomUtil.GetInt(kGreekHouseNormalPartyOpportunities.Length - 1)];
							}

							//Add to the simulator
							Simulator.AddObject(new OneShotFunctionWithParams(AddPartyOpportunity, new Tuple(list[0], opportunity)));


							if (this.mOpportunityPushedSims.ContainsKey(list[0].SimDescription.SimDescriptionId)) {
								this.mOpportunityPushedSims[list[0].SimDescription.SimDescriptionId] = SimClock.CurrentTime();
							} else {
								this.mOpportunityPushedSims.Add(list[0].SimDescription.SimDescriptionId, SimClock.CurrentTime());
							}
						}

						// set this even if no sims were selected, i.e. they were all on cooldown or unselctable at the time
						mNextOpportunityTime = SimClock.Add(SimClock.CurrentTime(), TimeUnit.Minutes,
							RandomUtil.GetFloat(kMinPartyOpportunityTime, kMaxPartyOpportunityTime));
					}
				}
			}
		}

		/// <summary>
		/// Callback for adding a sim to the immediate queue.  This pushes the opportunity now.
		/// </summary>
		/// <param name="obj">The tuple containg the sim we want to push the interaction to and the opportunity to push</param>
		private void AddPartyOpportunity(object obj) {
			Tuple data = obj as Tuple;

			if (data != null) {
				Sim sim = data.Param1 as Sim;
				sim.OpportunityManager.AddOpportunityNow((OpportunityNames)data.Param2, true, false);
			}
		}

		private void HandleRecentPartyCrashers() {
			Lot lot = Host.LotHome;

			foreach (Sim sim in mNotifyPartyCrashSuccess) {
				if (sim.LotCurrent == lot) {
					// At most one success notice is shown per pass, but the whole list is cleared.
					sim.ShowTNSIfSelectable(TNSNames.CrashNpcPartySuccess, sim, null, new object[] { Host, sim });
					break;
				}
			}

			mNotifyPartyCrashSuccess.Clear();

			bool someCrashersLeft = false;

			foreach (Sim sim in mNotifyPartyCrashFail) {
				// Only allow a maximum of ONE crasher TNS.
				VisitSituation vs = VisitSituation.FindVisitSituationInvolvingGuest(sim);
				if (vs != null) {
					// Only one failure notice is shown, but every failed crasher with a visit
					// situation is asked to leave.
					if (!someCrashersLeft && sim.LotCurrent == lot) {
						sim.ShowTNSIfSelectable(TNSNames.CrashNpcPartyFail, Host, sim, new object[] { Host, sim });
						someCrashersLeft = true;
					}

					// Fail: Kick out the sim
					vs.DoTimeForGuestToLeave(VisitSituation.GuestLeaveReason.AskedToLeave, null, null);
				}
			}

			mNotifyPartyCrashFail.Clear();
		}

		private void CheckIfGuestsNeedToGoHome() {
			List<Sim> simsToGoHome = new List<Sim>();
			List<Sim> simsToFadeOut = new List<Sim>();

			// Always check to see tired / strong negative

			foreach (Sim sim in Guests) {
				bool allowedToStayOver = VisitSituation.IsGuestAllowedToStayOver(sim);

				// Check for guests acquiring strong negative moods, being tired and not part of a
				// household with which the host is allowed to stay over.
				if ((sim.MoodManager.IsInStrongNegativeMood) ||
					(!allowedToStayOver && (sim.BuffManager.HasElement(BuffNames.Tired) || sim.BuffManager.HasElement(BuffNames.Exhausted)))) {
					AddSimToGoHome(sim, simsToGoHome);
				}

				if (sim.SimDescription.ChildOrBelow) {
					// Check for child / youth Sims, which have a specified hour at which they must go home
					if (SimClock.Hours24 >= GetParams().HourAtWhichChildrenGoHome) {
						AddSimToGoHome(sim, simsToGoHome);

						foreach (Genealogy parentGen in sim.Genealogy.Parents) {
							SimDescription parent = parentGen.SimDescription;
							if (parent == null) continue;
							Sim parentSim = parent.CreatedSim;
							if (parentSim != null) {
								// Only modify the parent if he or she is in the party.
								if (Guests.Contains(parentSim)) {
									AddSimToGoHome(parentSim, simsToGoHome);
								}
							}
						}
					}
				}
			}

			// Now check to see if the party is over
			if (IsPartyEndTimeReached()) {
				foreach (Sim sim in Guests) {
					bool allowedToStayOver = VisitSituation.IsGuestAllowedToStayOver(sim);
					if (!allowedToStayOver) {
						// Selectable guests not already leaving are faded out of the party instead
						// of sent home. Guests allowed to stay over are left alone.
						if (sim.IsSelectable && !simsToGoHome.Contains(sim)) {
							simsToFadeOut.Add(sim);
						} else {
							AddSimToGoHome(sim, simsToGoHome);
						}
					}
				}

				OnOver();
			}

			// Process from lists
			foreach (Sim sim in simsToGoHome) {
				MakeGuestGoHome(sim);
			}

			if (simsToFadeOut.Count > 0) {
				foreach (Sim sim in simsToFadeOut) {
					RemoveGuest(sim, false);

					// Notify Sims that the party is (functionally) over.
					// This triggers the check of "is the active household Sim no longer
					// usable as at party" - which is consistent for the user's experience.
					EventTracker.SendEvent(new PartyEvent(EventTypeId.kPartyOver,
						sim, sim.SimDescription, this));
				}

				// The party-over notice is shown once, based on a random selectable Sim who left.
				Sim randomSimLeaving = RandomUtil.GetRandomObjectFromList<Sim>(simsToFadeOut);
				ShowNpcPartyOverTns(randomSimLeaving);
			}
		}

		private bool HaveAllGuestsLeft() {
			int numNonLeftGuests = 0;

			// Move members of the host's household from the guests to the other hosts.
			for (int guestIndex = Guests.Count - 1; guestIndex >= 0; guestIndex--) {
				Sim guest = Guests[guestIndex];
				// The host's own household members are moved from guests to other hosts, except
				// when the host belongs to the active household.
				if (Host != null && (guest.Household == Host.Household) && (Host.Household != Household.ActiveHousehold)) {
					RemoveGuest(guest, false);
					SimsWhoLeftParty.Remove(guest);
					OtherHosts.Add(guest);
				} else if (guest.LotCurrent == Lot) {
					++numNonLeftGuests;
				}
			}

			foreach (Sim celebrityWhoLeft in SimsWhoLeftParty) {
				DateAndTime timeSimDeparted;
				// Sims who left within kTimeToLeaveHostedSituation hours and are still on the lot
				// count as present, so the party doesn't end while they walk out.
				if (mTimeForSimToLeave.TryGetValue(celebrityWhoLeft.ObjectId, out timeSimDeparted) &&
					(celebrityWhoLeft.LotCurrent == Lot) &&
					(SimClock.ElapsedTime(TimeUnit.Hours, timeSimDeparted) <= HostedSituation.kTimeToLeaveHostedSituation)) {
					++numNonLeftGuests;
				}
			}

			return (numNonLeftGuests == 0);
		}

		private bool HaveAllHostsLeft() {
			// The party ends through this path only when the main host and every other host are
			// off the lot.
			if (Host.LotCurrent == Lot) {
				return false;
			}

			int numNonLeftOtherHosts = 0;
			foreach (Sim hostSim in OtherHosts) {
				if (hostSim.LotCurrent == Lot) {
					++numNonLeftOtherHosts;
				}
			}

			return (numNonLeftOtherHosts == 0);
		}

		private void PlaceMissedNpcPartyPhoneCall() {
			// Select Sim in the active household that received the invitation.
			Sim sim = TryGetSelectableInvitedGuest();
			if (sim != null) {
				SimDescription caller = Host.SimDescription;
				if (caller != null && caller.IsValidDescription) {
					// With EP9 installed, a coin flip picks between a call and a text.
					if (GameUtils.IsInstalled(ProductVersion.EP9)) {
						// With EP9 installed, randomly either call or send a text
						bool coinFlip = RandomUtil.CoinFlip();

						if (coinFlip) {
							PhoneService.PlaceCall(new CallMissedNpcParty(sim, caller), kTimeoutForMissedNpcPartyPhoneCall);
						} else {
							//Otherwise, send a text
							PhoneService.ReceiveText(caller, sim, PhoneTextingAnimStates.MissedCall, null, ("MissedTheParty" + sNpcPartyType.ToString()));
						}
					} else {
						PhoneService.PlaceCall(new CallMissedNpcParty(sim, caller), kTimeoutForMissedNpcPartyPhoneCall);
					}
				}
			}
		}

		/// <summary>
		/// Party crasher setup
		/// </summary>
		/// <param name="s"></param>
		private void AddReactionBroadcaster(Sim s) {
			if (mHandleCrashersBroadCasters == null) {
				mHandleCrashersBroadCasters = new Dictionary<Sim, ReactionBroadcaster>();
			} else {
				// Each Sim has at most one crasher broadcaster.
				if (mHandleCrashersBroadCasters.ContainsKey(s)) return;
			}

			ReactionBroadcaster temp = new ReactionBroadcaster(s, kPartyCrasherReactionBroadcasterParam,
						new ReactionBroadcaster.BroadcastCallback(ReactToCrasher));
			mHandleCrashersBroadCasters.Add(s, temp);
		}

		private void RemoveBroadcaster(Sim s) {
			if (mHandleCrashersBroadCasters == null) return;

			ReactionBroadcaster crasherBroadcaster;

			if (mHandleCrashersBroadCasters.TryGetValue(s, out crasherBroadcaster)) {
				crasherBroadcaster.EndBroadcast();
			}

			// Remove runs even when no broadcaster was found. Removing a missing key is harmless.
			mHandleCrashersBroadCasters.Remove(s);
		}

		/// <summary>
		/// Callback when one of the crashers gets called out
		/// </summary>
		/// <param name="s"></param>
		/// <param name="broadcaster"></param>
		private void ReactToCrasher(Sim s, ReactionBroadcaster broadcaster) {
			// This guard stops the crasher handling from running again while it is already in
			// progress, and does nothing before guests arrive.
			if (mbReactionInProgress || !SomeGuestsHaveArrived) return;

			// Only a host reacts to crashers
			if (Host == s || OtherHosts.Contains(s)) {
				// Only a host reacts, and only to a Sim who is in a visit situation.
				if (!(broadcaster.BroadcastingObject is Sim)) {
					return;
				}

				if (VisitSituation.FindVisitSituationInvolvingGuest(broadcaster.BroadcastingObject as Sim) == null) {
					return;
				}

				mbReactionInProgress = true;

				try {
					//Throw out the crashers
					HandleRecentPartyCrashers();
				}
				finally {
					mbReactionInProgress = false;
				}
			}
		}
		#endregion

		#region Various Misc Methods

		public static bool LotHasNpcParty(Lot lot) {
			return TryGetNpcPartyOnLot(lot) != null;
		}

		public static NpcParty GetScheduledNpcParty() {
			return sNpcParty;
		}

		public static NpcParty TryGetNpcPartyOnLot(Lot lot) {
			if (sNpcParty != null && sNpcParty.Lot == lot) {
				return sNpcParty;
			}

			return null;
		}

		public static bool IsHostAtNpcParty(Sim sim) {
			return sNpcParty != null && sNpcParty.Host == sim;
		}

		public static bool TryGetPositionForSim(Sim sim, Lot lot, bool indoorOnly, out Vector3 resultPos) {
			resultPos = Vector3.Invalid;

			if (sim != null) {
				bool isEp9Party = false;
				bool sameRoomRequired = false;

				Party partyForSim = Party.GetPartyForSim(sim);

				// Juice kegger and bonfire parties look for positions in the same room, on a
				// single floor type, and skip the route check.
				if (partyForSim != null && ep9Parties.Contains(partyForSim.TypeOfParty)) {
					isEp9Party = true;
				}

				if (isEp9Party) {
					sameRoomRequired = true;
				}

				IGameObject wellKnownFireTile = GlobalFunctions.CreateObjectOutOfWorld("FireTile");
				Route route = isEp9Party ? null : sim.CreateRoute();
				int safetyTries = 10;
				// Without sameRoomRequired the loop keeps trying. After 10 failed tries it
				// switches to same-room placement with another 10 tries, unless indoorOnly is set.
				while (resultPos == Vector3.Invalid && (!sameRoomRequired || safetyTries > 0)) {
					sbyte[] floorType = null;
					if (isEp9Party) {
						floorType = new sbyte[1];
					}

					Vector3 randomPos = lot.GetRandomPosition(true, sameRoomRequired, TerrainType.All, floorType);
					Vector3 randomForward = sim.ForwardVector;

					if (GlobalFunctions.FindGoodLocationInSameRoom(wellKnownFireTile, ref randomPos, ref randomForward, false)) {
						bool routeGood = true;
						if (route != null) {
							RoutePlanResult planResult = route.PlanToPointRadius(randomPos, 0.5f);
							routeGood = planResult.Succeeded();
						}

						if (routeGood) {
							resultPos = randomPos;
							break;
						}
					}

					--safetyTries;

					// Lets fall back to the backup behaviour
					if (safetyTries == 0) {
						if (!indoorOnly && !sameRoomRequired) {
							sameRoomRequired = true;
							safetyTries = 10;
						}
					}
				}
				// The temporary fire tile is only a probe for locations and must be destroyed
				// before returning.
				wellKnownFireTile.Destroy();
			}

			return resultPos != Vector3.Invalid;
		}

		public static void ForcePlaceSim(Sim sim, Vector3 position, Vector3 forward) {
			ForcePlaceSim(sim, position, forward, null);
		}

		public static void ForcePlaceSim(Sim sim, Vector3 position, Vector3 forward, Lot greetSimOnLot) {

			// The Sim is reset and, when possible, the thread yields first, so the reset finishes
			// before the new position is set.
			sim.SetObjectToReset();

			if (Simulator.CheckYieldingContext(false)) {
				Simulator.Sleep(0);
			}

			if (greetSimOnLot != null) {
				sim.GreetSimOnLot(greetSimOnLot);
			}

			sim.SetPosition(position);
			sim.SetForward(forward);
		}

		/// <summary>
		/// Returns true if the active household has an active EP9 user sim scheduled for a party.
		/// </summary>
		/// <returns></returns>
		private static bool IsEP9UserPartyScheduledForActiveHousehold() {

			Household activeHousehold = Household.ActiveHousehold;

			if (activeHousehold != null) {
				foreach (Sim sim in activeHousehold.Sims) {
					if (sim != null) {
						Party party = Party.GetPartyForSim(sim);
						if (party != null) {
							switch (party.TypeOfParty) {
								case PartyType.JuiceKeggerParty:
								case PartyType.TailgatingParty:
								case PartyType.Bonfire:
								case PartyType.VideoGameLan:
								case PartyType.MasqueradeBall:
								case PartyType.VictoryParty:
									return true;
							}
						}
					}
				}
			}

			return false;
		}

		private static void ScheduleTodaysParty() {
			// If there's an EP9 user party already scheduled don't proceed.
			if (IsEP9UserPartyScheduledForActiveHousehold()) {
				return;
			}

			DaysOfTheWeek dayOfWeek = SimClock.CurrentDayOfWeek;
			int dayIdx = SimClock.DayToInt(dayOfWeek);

			float[] partyTimes = kPartyTimes[dayIdx];
			float preferredStartTime = partyTimes[2];
			// Roll to see if we should use our exact preferred start time.
			if (!RandomUtil.RandomChance01(kChanceForcePreferredStartTime)) {
				// Select a random time within our acceptable bounds.
				preferredStartTime = RandomUtil.GetFloat(partyTimes[0], partyTimes[1]);
			}

			// Get the difference between the preferred start time and the current time.
			float startTimeHours = preferredStartTime - SimClock.CurrentTime().Hour;
			// If the difference is negative, we've missed our chance to have a party (i.e. currentTime is already past the latest opportunity).
			if (startTimeHours < 0) {
				return;
			}

			// Compute the starting time.
			long ticks = SimClock.CurrentTicks + SimClock.ConvertToTicks(startTimeHours, TimeUnit.Hours);
			DateAndTime startTime = new DateAndTime(ticks);

			Party.PartyType party;
			// In a university world, we want a little variety!
			if (GameUtils.IsUniversityWorld()) {
				party = PartyType.NpcParty;
				// RandomChance takes a percentage (50 means half), unlike RandomChance01.
				if (RandomUtil.RandomChance(kEP9PartyWeighting)) {
					party = RandomUtil.GetRandomObjectFromList<Party.PartyType>(ep9Parties);
				}
				switch (party) {
					case PartyType.NPCJuiceKeggerParty:
						NpcJuiceKeggerParty.StartNpcJuiceKeggerParty(startTime, false);
						break;
					case PartyType.NPCBonfire:
						NpcBonfireParty.StartNpcBonfireParty(startTime, false);
						break;
					case PartyType.NPCVideoGameLan:
						NpcVideoGameLANParty.StartNpcVideoGameLANParty(startTime, false);
						break;
					case PartyType.NPCMasqueradeBall:
						NpcMasqueradeBallParty.StartNpcMasqueradeBallParty(startTime, false);
						break;
					case PartyType.NPCTailgatingParty:
						NpcTailgatingParty.StartNpcTailgatingParty(startTime, false);
						break;
					case PartyType.NPCVictoryParty:
						NpcVictoryParty.StartNpcVictoryParty(startTime, false);
						break;
					case PartyType.NpcParty:
					default:
						// Roll to see whether or not there will be an NPC Party today ...
						if ((sPendingRequestHighestCelebrityLevelForForcedNpcParty == 0)
							&& !RandomUtil.RandomChance01(kChanceOfPartyForDaysOfWeek[dayIdx])) {
							return;
						}

						// Get the outfit type
						OutfitCategories clothes = ChooseRandomOutfit();

                        StartNpcParty(startTime, clothes, Party.PartyType.NpcParty);
						break;
				}
			} else {
				// Roll to see whether or not there will be an NPC Party today ...
				if ((sPendingRequestHighestCelebrityLevelForForcedNpcParty == 0)
					&& !RandomUtil.RandomChance01(kChanceOfPartyForDaysOfWeek[dayIdx])) {
					return;
				}

				// Get the outfit type
				OutfitCategories clothes = ChooseRandomOutfit();

                StartNpcParty(startTime, clothes, Party.PartyType.NpcParty);
			}
		}

		/// <summary>
		/// Called whenever the current neighborhood has just become a university world.
		/// It will start either a bonfire or JK party (50/50).  If the active household does not live
		/// in a greek house, the host is the first valid candidate after balancing the greek houses;
		/// otherwise the host is an NPC roommate.  The other active household sims are always included.
		/// </summary>
		public static void ScheduleUniversityWelcomeParty() {
			// The welcome party needs at least two Sims in the active household.
			if (Household.ActiveHousehold == null || Household.ActiveHouseholdLot == null ||
				Household.ActiveHousehold.Sims == null || Household.ActiveHousehold.Sims.Count < 2 ||
				Household.ActiveHouseholdLot == null) {
				return;
			}

			DaysOfTheWeek dayOfWeek = SimClock.CurrentDayOfWeek;
			int dayIdx = SimClock.DayToInt(dayOfWeek);

			float[] partyTimes = kPartyTimes[dayIdx];
			float preferredStartTime = partyTimes[2];
			// Roll to see if we should use our exact preferred start time.
			if (!RandomUtil.RandomChance01(kChanceForcePreferredStartTime)) {
				// Select a random time within our acceptable bounds.
				preferredStartTime = RandomUtil.GetFloat(partyTimes[0], partyTimes[1]);
			}

			// Get the difference between the preferred start time and the current time.
			float startTimeHours = preferredStartTime - SimClock.CurrentTime().Hour;
			// If the difference is negative, we've missed our chance to have a party (i.e. currentTime is already past the latest opportunity).
			if (startTimeHours < 0) {
				return;
			}

			// Compute the starting time.
			long ticks = SimClock.CurrentTicks + SimClock.ConvertToTicks(startTimeHours, TimeUnit.Hours);
			DateAndTime startTime = new DateAndTime(ticks);

			Sim sim = null;
			List<SimDescription> hostdesc = new List<SimDescription>();
			PartyType type = PartyType.JuiceKeggerParty;
			if (RandomUtil.CoinFlip())
				type = PartyType.NPCBonfire;

			// Outside a greek house, the host comes from the balanced candidate list. Inside one,
			// the first NPC roommate hosts.
			if (!(Household.ActiveHouseholdLot.IsFraternityLot || Household.ActiveHouseholdLot.IsSororityLot)) {
				// Host from greek house
				List<SimDescription> candidateHosts = Household.EveryHumanSimDescription();
				RemoveInvalidHosts(candidateHosts, type);

				// If we find one host in a greek lot use them, otherwise we just choose 
				// Someone directly from the candiateHosts list.
				if (candidateHosts.Count > 0) {
					RandomizeHostList(ref candidateHosts);
					if (candidateHosts.Count > 0)
						sim = candidateHosts[0].CreatedSim;
				}
			} else {
				// In a greek house
				for (int i = 0; i < Household.ActiveHousehold.Sims.Count; i++) {
					if (Household.RoommateManager.IsNPCRoommate(Household.ActiveHousehold.Sims[i])) {
						sim = Household.ActiveHousehold.Sims[i];
						break;
					}
				}
			}

			if (sim != null) {
				for (int i = 0; i < Household.ActiveHousehold.Sims.Count; i++) {
					// Everyone in the active household except the host goes on the guest list.
					if (Household.ActiveHousehold.Sims[i] != sim) {
						hostdesc.Add(Household.ActiveHousehold.Sims[i].SimDescription);
					}
				}

				sForceInviteHosts = false;
				if (type == PartyType.JuiceKeggerParty)
					sNpcParty = new NpcJuiceKeggerParty(sim.LotHome, sim, hostdesc, ChooseRandomOutfit(), startTime);
				else
					sNpcParty = new NpcBonfireParty(sim.LotHome, sim, hostdesc, ChooseRandomOutfit(), startTime);
			}
		}

		protected static OutfitCategories ChooseRandomOutfit() {
			OutfitCategories clothes = OutfitCategories.Everyday;

			// Costume parties take the everyday route:  Guests get into costume on arrival.

			int outfitTypeIdx = RandomUtil.GetWeightedIndex(kClothingTypeWeightedProbabilities);

			// The weights are indexed in the order everyday, formal, swimwear. With {5,3,2},
			// everyday is chosen half the time.
			switch (outfitTypeIdx) {
				case 1:
					clothes = OutfitCategories.Formal;
					break;

				case 2:
					clothes = OutfitCategories.Swimwear;
					break;
			}

			return clothes;
		}

		public static void ForceNpcPartyFromGreatHouseParty(uint highestCelebrityLevel) {
			// Repeated requests keep only the highest celebrity level asked for, until the next
			// schedule consumes it.
			if (sPendingRequestHighestCelebrityLevelForForcedNpcParty < highestCelebrityLevel) {
				sPendingRequestHighestCelebrityLevelForForcedNpcParty = highestCelebrityLevel;
			}
		}

		/// <summary>
		/// Forced mode lasts from the schedule that consumed a request until CleanUp of the
		/// resulting party.
		/// </summary>
		private static bool IsForcingNpcPartyFromGreatHouseParty() {
			return sHighestCelebrityLevelForForcedNpcParty != 0;
		}

		[Conditional("EA_DEBUG"), Conditional("EA_DEBUG_RELEASE")]
		private void HostLotChanged(Sim s, Lot oldLot, Lot newLot) {
			if (s != Host) {
				return;
			}

			Lot hostLot = s.LotHome;

			if (s.LotCurrent != hostLot) {
				Interactions.InteractionInstance currentInteraction = null;
				if (s.InteractionQueue != null) {
					currentInteraction = s.InteractionQueue.GetCurrentInteraction();
				}

				if (currentInteraction != null) {
					//Just to convert from InteractionPriority to InteractionPriorityLevel
					InteractionPriorityLevel priority = currentInteraction.GetPriority().Level;
				}
			}
		}

		public bool IsPartyEndTimeReached() {
			// The end time is fixed at construction, so reaching it never depends on arrival.
			return SimClock.CurrentTime().Ticks >= mEndTime.Ticks;
		}

		public bool IsVisibleToPlayer() {
			return mIsVisibleToPlayer && !IsPartyEndTimeReached();
		}

		/// <summary>
		/// Returns true if we invited the Sim (or their household) at any point; Does not
		/// indicate that the Sim is currently at the lot.
		/// </summary>
		public bool IsSimConsideredInvited(Sim sim) {
			Household houseHold = sim.SimDescription.Household;

			foreach (SimDescription guestDescription in GuestDescriptions) {
				// An invitation covers the guest's whole household, and so does a successful
				// crash.
				if (houseHold == guestDescription.Household) {
					return true;
				}
			}

			foreach (Household crasherHousehold in mHouseholdsCrashedSuccessfully) {
				if (houseHold == crasherHousehold) {
					return true;
				}
			}

			return false;
		}

		public bool IsSimBanned(Sim sim) {
			Household houseHold = sim.SimDescription.Household;

			foreach (Household bannedHousehold in mHouseholdsBanned) {
				if (houseHold == bannedHousehold) {
					return true;
				}
			}

			return false;
		}

		public string GetLocalizedClothingStyle() {
			switch (GetClothingStyle()) {
				case OutfitCategories.Everyday:
					return Localization.LocalizeString("Ui/Caption/Party:Casual");
				case OutfitCategories.Formal:
					return Localization.LocalizeString("Ui/Caption/Party:FormalAttire");
				case OutfitCategories.Swimwear:
					return Localization.LocalizeString("Ui/Caption/Party:Swim");
				default:
					if (sNpcPartyType == PartyType.NpcCostumeParty) {
						return Localization.LocalizeString("Ui/Caption/Party:Costume");
					}
					break;
			}

			return string.Empty;
		}

		/// <summary>
		/// Returns the chance a sim will be successful in attempting to crash the NPC party.  Takes into account traits and buffs that increase the odds.
		/// </summary>
		/// <param name="sim">The sim attempting to crash the party</param>
		/// <returns>The chance the sim will be successful in crashing the NPC party</returns>
		private float GetCrashPartySuccessChance(Sim sim) {
			float crashPartySuccessChance = kCrashPartySuccessChances[0];
			// Traits are checked in this order: PartyAnimal or Blizzard first, then Lucky or
			// LuckyLime, then Unlucky. The first match wins.
			if (sim.TraitManager.HasElement(TraitNames.PartyAnimal) || sim.BuffManager.HasElement(BuffNames.Blizzard)) {
				crashPartySuccessChance = kCrashPartySuccessChances[1];
			} else if (sim.TraitManager.HasElement(TraitNames.Lucky) || sim.BuffManager.HasElement(BuffNames.LuckyLime)) {
				crashPartySuccessChance = kCrashPartySuccessChances[2];
			} else if (sim.TraitManager.HasElement(TraitNames.Unlucky)) {
				crashPartySuccessChance = kCrashPartySuccessChances[3];
			}
			return crashPartySuccessChance;
		}

		private void OnSelectableSimEnteredPartyLot(Sim sim, Lot partyLot) {
			if (sim.IsPet) {
				// NPC Parties take only human Sims ... at least for now ...
				return;
			}

			bool isBanned = IsSimBanned(sim);

			PartyCrasherChecks(sim);

			// Greet / enable interactions
			if (!isBanned) {
				sim.GreetSimOnLot(partyLot);
			}

			if (!Guests.Contains(sim) && (sim != Host)) {
				// The host is never added to their own guest list.
				Guests.Add(sim);
			}

			if (!sim.Autonomy.SituationComponent.Situations.Contains(this)) {
				sim.AssignRole(this);
			}

			if (!isBanned) {
				VisitSituation.SetVisitToGreeted(sim);
			}

			// Costume parties put the guest in costume instead of switching outfits.
			if (sNpcPartyType == PartyType.NpcCostumeParty) {
				ForceSituationSpecificInteraction(sim, sim,
					TrickOrTreatSituation.GetIntoCostume.Singleton);
			} else {
				// Put Sim into proper attire.
				sim.PushSwitchToOutfitInteraction(Sim.ClothesChangeReason.Force, GetClothingStyle());
			}
		}

		private void PartyCrasherChecks(Sim sim) {
			if (sim.IsPet) {
				return;
			}



			if (IsSimBanned(sim)) {
				// Banned for all eternity
				if (!mNotifyPartyCrashFail.Contains(sim)) {
					mNotifyPartyCrashFail.Add(sim);
				}
			} else if (!IsSimConsideredInvited(sim)) {
				// Roll to see if we succeed at crashing
				if (RandomUtil.RandomChance01(GetCrashPartySuccessChance(sim))) {
					mNotifyPartyCrashSuccess.Add(sim);
					mHouseholdsCrashedSuccessfully.Add(sim.Household);
				} else {
					// A failure bans the whole household for the rest of this party.
					mHouseholdsBanned.Add(sim.Household);
					mNotifyPartyCrashFail.Add(sim);
				}
			}
		}

		/// <summary>
		/// Returns the first selectable Sim that was invited to the party
		/// or null if none found.
		/// </summary>
		private Sim TryGetSelectableInvitedGuest() {
			if (GuestDescriptions != null) {
				foreach (SimDescription candidateGuest in GuestDescriptions) {
					Sim candidate = candidateGuest.CreatedSim;
					// Only the first selectable invited guest is used, in guest-list order.
					if (candidate != null && candidate.IsSelectable) {
						return candidate;
					}
				}
			}

			return null;
		}

		// OneShotFunction handlers

		private void ShowInvitationDialog() {
			mShowInvitationFunction = null;

			// If a modal dialog can't start now, nothing is shown and the invitation is not marked
			// declined.
			if (!UIUtils.IsOkayToStartModalDialog()) {
				return;
			}

			// Pop up a two button dialog to answer yes/no.
			if (!NpcParty.NpcPartyInvitationDialog.Show(this, TryGetSelectableInvitedGuest())) {
				// A "no" answer, or a dialog that was not shown, marks the invitation as declined,
				// so no starting-soon notice is sent later.
				mPlayerDeclinedInvitation = true;
			}

			if (mInvitationTns != null) {
				mInvitationTns.CloseNow();
			}
		}

		private void BringNpcGuests() {
			mPlaceNpcGuestsFunction = null;

			SomeGuestsHaveArrived = true;
			Lot hostLot = Host.LotHome;
			Dictionary<Vector3, Vector3> lotPositions = hostLot.GetRoutableIndoorPositions(Host, 10);

			Sim sim = null;
			SimDescription hostDescription = Host.SimDescription;
			foreach (SimDescription npcGuest in GuestDescriptions) {
				// GetRoutableIndoorPositions asks for 10 positions. Once they are all used, the
				// remaining guests are not placed.
				if (lotPositions.Count == 0) {
					break;
				}

				// Guests are checked again at arrival, because they may have become invalid since
				// scheduling.
				if (!NpcGuestTest(npcGuest, hostDescription)) continue;

				sim = npcGuest.CreatedSim;
				if (sim == null) {
					// Instantiate the Sim - we might not have been able to instantiate him right
					// when the NPC Party was scheduled.
					sim = npcGuest.Instantiate(hostLot);
				}

				// Selectable guests come on their own, so only NPC guests are placed.
				if (sim == null || sim.IsSelectable) {
					continue;
				}

				// Grab random position from the specified lot.
				// This will contain a (random) contiguous set of positions that are all available and routable.
				List<Vector3> allPositions = new List<Vector3>(lotPositions.Keys);
				Vector3 position = RandomUtil.GetRandomObjectFromList(allPositions);
				Vector3 forward = lotPositions[position];

				ForcePlaceSim(sim, position, forward, hostLot);
				// Each position is removed once used, so no two guests share a spot.
				lotPositions.Remove(position);
				Guests.Add(sim);
				sim.AssignRole(this);
				VisitSituation.SetVisitToGreeted(sim);
				// NPC Parties last for about 3 hours.
				// Make sure non-selectable Sims have Energy and Hygiene set to max to help avoid them leaving due to low Energy and Hygiene early.
				sim.Motives.SetMax(CommodityKind.Energy);
				sim.Motives.SetMax(CommodityKind.Hygiene);

				// Put Sim into proper attire.
				// NOTE:  All guests always put on the costume for Costume Parties.
				if (sNpcPartyType == PartyType.NpcCostumeParty) {
					ForceSituationSpecificInteraction(sim, sim,
						TrickOrTreatSituation.GetIntoCostume.Singleton);
				} else {
					if (sNpcPartyType == PartyType.NpcFeastParty) {
						IFoodContainer food = Recipe.CreateRandomFood(sim,
							Recipe.GetListOfKnownGroupMeals(sim, 10), true);
						// If the food cannot be placed on a surface, it is destroyed instead of
						// left loose.
						if (food != null && !TryPlaceFoodOnValidSurface(food)) {
							food.Destroy();
							food = null;
						}
					}

					// Default:  Set Sims to the party attire
					sim.PushSwitchToOutfitInteraction(Sim.ClothesChangeReason.Force, GetClothingStyle());
				}
			}

			// Inform event tracker that NPC Party Started
			EventTracker.SendEvent(new PartyEvent(EventTypeId.kPartyBegan, Host, hostDescription, this));

			// Party is started
			SetState(new Happening(this));
		}

		private bool TryPlaceFoodOnValidSurface(IFoodContainer food) {
			ISurface surface = GlobalFunctions.FindNearestSurfaceOfType(Host, SurfaceType.Normal, food);
			if (surface == null) return false;

			SurfaceSlot slot = surface.Surface.GetNearestEmptySurfaceSlot(SurfaceType.Normal,
				Host, false, food);

			if (slot == null) return false;
			surface.Surface.TriggerSlotUsed(slot, food, SurfaceAddOn.Action.ItemPlaced);
			if (!food.ParentToSlot(surface, slot.ContainmentSlot)) return false;
			return true;
		}

		private void AddSimToGoHome(Sim sim, List<Sim> simsToGoHome) {
			if (!simsToGoHome.Contains(sim)) {
				// The leave time feeds the grace period that HaveAllGuestsLeft allows for
				// departing Sims.
				mTimeForSimToLeave[sim.ObjectId] = SimClock.CurrentTime();
				simsToGoHome.Add(sim);
			}
		}

		private void OnStartedPartyFinishes() {
			ActiveTopic.AddToSim(Host, "Party Over");

			// Notify Sims that the party is (functionally) over.
			// This triggers the check of "is the active household Sim no longer
			// usable as at party" - which is consistent for the user's experience.
			EventTracker.SendEvent(new PartyEvent(EventTypeId.kPartyOver,
				Host, Host.SimDescription, this));
		}

		#endregion

		#region TNS

		/// <summary>
		/// Determines the Stc the host and guest share and returns the outcome.
		/// </summary>
		private NpcPartyOutcomeStc GetNpcPartyOutcomeStc(Sim sim) {
			// This creates the host-guest relationship if it doesn't exist, so the STC is always
			// available.
			Relationship relationship = Relationship.Get(Host, sim, true);
			ShortTermContext stc = relationship.STC;

			if (stc.IsRomantic) {
				return NpcPartyOutcomeStc.Romantic;
			}

			if (stc.InNegativeContext) {
				return NpcPartyOutcomeStc.Negative;
			}

			return NpcPartyOutcomeStc.PositiveOrNeutral;
		}

		/// <summary>
		/// Notify player via TNS that the party is over.
		/// </summary>
		private void ShowNpcPartyOverTns(Sim selectableGuestLeaving) {
			// The party-over notice is shown at most once per party.
			if (!mWasPartyOverTnsShown) {
				mWasPartyOverTnsShown = true;

				NpcPartyOutcomeStc stc = GetNpcPartyOutcomeStc(selectableGuestLeaving);
				TNSNames tnsName;
				switch (stc) {
					case NpcPartyOutcomeStc.Romantic:
						tnsName = TNSNames.NpcPartyOverRomanticStc;
						break;

					case NpcPartyOutcomeStc.PositiveOrNeutral:
						tnsName = TNSNames.NpcPartyOverNeutralAndPositiveStc;
						break;

					default:
						tnsName = TNSNames.NpcPartyOverNegativeStc;
						break;
				}

				selectableGuestLeaving.ShowTNSIfSelectable(tnsName, Host, selectableGuestLeaving,
								new object[] { selectableGuestLeaving, Host });
			}
		}

		#endregion

		#region Nested type - Situation: DisplayInvitation
		public class DisplayInvitation : Autonomy.ChildSituation<NpcParty> {
			AlarmHandle mAlarmHandle = AlarmHandle.kInvalidHandle;
			OneShotFunction mPlaceHostFunction = null;

			/// <summary>
			/// Required for serialization - do not use.
			/// </summary>
			protected DisplayInvitation() {
			}

			public DisplayInvitation(NpcParty parent) : base(parent) {
			}

			public override void Init(NpcParty parent) {
				mPlaceHostFunction = new OneShotFunction(EnsureHostAtHome);
				Simulator.AddObject(mPlaceHostFunction);

				// Keep starting time constant.  Display the invitation when it makes sense.
				float hoursToParty = SimClock.ElapsedTime(TimeUnit.Hours, SimClock.CurrentTime(), Parent.StartTime);
				// Example: a start 14 hours away with a 4 hour lead shows the invitation in 10
				// hours. A start under 4 hours away shows it after kEpsilonHours.
				float hoursToDisplayInvitation = hoursToParty - NpcParty.kHoursBeforePartyToDisplayInvitation;

				// The alarm delay is never zero or negative. The 0.02 hour floor is about 1.2
				// minutes.
				if (hoursToDisplayInvitation < kEpsilonHours) {
					hoursToDisplayInvitation = kEpsilonHours;
				}

				// The alarm is AlwaysPersisted, so the invitation still shows after a save and
				// reload.
				mAlarmHandle = AlarmManager.AddAlarm(hoursToDisplayInvitation, TimeUnit.Hours,
		  new AlarmTimerCallback(DoDisplayInvitation), "NPC Party - Display Invitation",
		  AlarmType.AlwaysPersisted, Parent.Host);
			}

			protected override void CleanUp() {
				AlarmManager.RemoveAlarm(mAlarmHandle);

				if (mPlaceHostFunction != null) {
					Simulator.DestroyObject(mPlaceHostFunction.ObjectId);
					mPlaceHostFunction = null;
				}

				base.CleanUp();
			}

			private void EnsureHostAtHome() {
				mPlaceHostFunction = null;

				// Force the host home
				Vector3 resultPos;
				Sim host = Parent.Host;
				if (TryGetPositionForSim(host, host.LotHome, false, out resultPos)) {
					ForcePlaceSim(host, resultPos, host.ForwardVector);
				} else {
					Lot lot = host.LotHome;
					if (lot != null) {
						lot.ToTooltipString();
					}
				}
			}

			void DoDisplayInvitation() {
				// In forced mode no invitation notice is shown, and no invited or not-invited
				// events are sent. The state still moves on.
				if (!IsForcingNpcPartyFromGreatHouseParty()) {
					Sim sim = Parent.TryGetSelectableInvitedGuest();
					if (sim != null) {
						Sim host = Parent.Host;
						Parent.mInvitationTns = sim.ShowTNSIfSelectable(Parent.InvitationTNSName, null, host,
							new StyledNotification.ButtonPressed(LaunchInvitationDialogOneShotFunction), sim.IsFemale, sim.IsFemale,
							new object[] { sim, host });

						SendEvents(true);
					} else {
						SendEvents(false);
					}
				}

				Parent.SetState(new PartyStartingSoon(Parent));
			}

			private void LaunchInvitationDialogOneShotFunction() {
				// The notice button only queues the dialog. The modal dialog then runs in its own
				// one-shot simulator context.
				Parent.mShowInvitationFunction = new OneShotFunction(Parent.ShowInvitationDialog);
				Simulator.AddObject(Parent.mShowInvitationFunction);
			}

			private void SendEvents(bool invited) {
				EventTypeId eventTypeId = invited ? EventTypeId.kWasInvitedToParty : EventTypeId.kWasNotInvitedToParty;
				Household ah = Household.ActiveHousehold;
				if (ah != null) {
					foreach (Sim sim in ah.AllActors) {
						// Sim events:  Was invited / not invited to party
						EventTracker.SendEvent(eventTypeId, sim);
					}
				}
			}
		}
		#endregion

		#region Nested type - Situation: PartyStartingSoon
		public class PartyStartingSoon : Autonomy.ChildSituation<NpcParty> {
			AlarmHandle mAlarmHandle = AlarmHandle.kInvalidHandle;

			/// <summary>
			/// Required for serialization - do not use.
			/// </summary>
			protected PartyStartingSoon() {
			}

			public PartyStartingSoon(NpcParty parent) : base(parent) {
			}

			public override void Init(NpcParty parent) {
				parent.Host.Motives.CreateMotive(parent.PreparationMotive());
				parent.OnPreparation();

				// Keep starting time constant.  Display the reminder when it makes sense.
				float hoursToParty = SimClock.ElapsedTime(TimeUnit.Hours, SimClock.CurrentTime(), Parent.StartTime);
				// Example: 10 hours to the start with a 1 hour lead fires in 9 hours. The same
				// kEpsilonHours floor applies.
				float hoursToPartyStartingSoon = hoursToParty - NpcParty.kPartyStartingSoonHours;
				if (hoursToPartyStartingSoon < kEpsilonHours) {
					hoursToPartyStartingSoon = kEpsilonHours;
				}
				AlarmTimerCallback callback = new AlarmTimerCallback(DoPartyStartingSoon);
				// Place a phone call (or text) instead
				if (IsForcingNpcPartyFromGreatHouseParty() || GameUtils.IsInstalled(ProductVersion.EP9)) {
					callback = new AlarmTimerCallback(DoNpcInvitationPhoneCall);
				}

				mAlarmHandle = AlarmManager.AddAlarm(hoursToPartyStartingSoon, TimeUnit.Hours,
										callback, "NPC Party - Party Starting Soon",
										AlarmType.AlwaysPersisted, Parent.Host);
			}

			protected override void CleanUp() {
				// Stop the 'prepare for party' motive
				Parent.Host.Motives.RemoveMotive(Parent.PreparationMotive());

				AlarmManager.RemoveAlarm(mAlarmHandle);
				base.CleanUp();
			}

			private void DoNpcInvitationPhoneCall() {
				Sim sim = Parent.TryGetSelectableInvitedGuest();
				if (sim != null) {
					SimDescription caller = Parent.Host.SimDescription;
					if (caller != null && caller.IsValidDescription) {
						if (GameUtils.IsInstalled(ProductVersion.EP9)) {
							// With EP9 installed, randomly either call or send a text
							bool coinFlip = RandomUtil.CoinFlip();

							if (coinFlip) {
								PhoneService.PlaceCall(new CallInvitationToNpcParty(sim, caller, new CallInvitationToNpcPartyCallback(DoPartyStartingSoon)), kTimeoutForMissedNpcPartyPhoneCall);

							} else {
								string iconKey = "ep9_balloon_party";

								switch (sNpcPartyType) {
									case NpcParty.PartyType.JuiceKeggerParty:
										iconKey = "ep9_balloon_emptyjuicekeg";
										break;
									case PartyType.Bonfire:
										iconKey = "ep9_balloon_bonfire";
										break;
									case PartyType.VideoGameLan:
										iconKey = "ep9_balloon_videogame";
										break;
								}

								// Send a text message instead
								PhoneService.ReceiveText(caller, sim, PhoneTextingAnimStates.Ringing,
									iconKey, ("PartyStartingSoon" + sNpcPartyType.ToString()), new CallInvitationToNpcPartyCallback(DoPartyStartingSoon));
							}
						} else {
							PhoneService.PlaceCall(new CallInvitationToNpcParty(sim, caller, new CallInvitationToNpcPartyCallback(DoPartyStartingSoon)), kTimeoutForMissedNpcPartyPhoneCall);
						}
					}
				}
			}

			private void DoPartyStartingSoon() {
				// The party only becomes visible to the player from this point on.
				Parent.mIsVisibleToPlayer = true;

				Sim host = Parent.Host;
				Lot hostLot = host.LotHome;

				Household householdActiveHousehold = Household.ActiveHousehold;
				List<Sim> activeHouseholdSims = null;
				if (householdActiveHousehold != null) {
					activeHouseholdSims = householdActiveHousehold.Sims;
				}

				bool selectableSimIsOnLot = false;
				if (activeHouseholdSims != null) {
					foreach (Sim sim in activeHouseholdSims) {
						if (!NpcParty.SelectableGuestTest(sim.SimDescription)) {
							continue;
						}

						MapTagManager mapTagManager = sim.MapTagManager;
						if (mapTagManager != null) {
							mapTagManager.AddNpcPartyMapTag(hostLot);
						}

						// Selectable Sims already on the lot are treated as arrivals right away.
						if (sim.LotCurrent == hostLot) {
							selectableSimIsOnLot = true;
							Parent.OnSelectableSimEnteredPartyLot(sim, hostLot);
							Parent.AddReactionBroadcaster(sim);
						}
					}
				}

				Sim invitee = Parent.TryGetSelectableInvitedGuest();
				// Invitees who declined get no starting-soon notice.
				if (invitee != null && !Parent.mPlayerDeclinedInvitation) {
					if (IsForcingNpcPartyFromGreatHouseParty()) {
						Parent.mAttendPartyTns = invitee.ShowTNSIfSelectable(TNSNames.InvitationPhoneCallToNpcParty,
							host, invitee,
							new StyledNotification.ButtonPressed(PushAttendParty), invitee.IsFemale, invitee.IsFemale,
							new object[] { invitee, host });
					} else {
						Parent.mAttendPartyTns = invitee.ShowTNSIfSelectable(TNSNames.NpcPartyStartingSoon, null, host,
							new StyledNotification.ButtonPressed(PushAttendParty), invitee.IsFemale, invitee.IsFemale,
								new object[] { invitee, host, (int)NpcParty.kPartyStartingSoonHours, Parent.StartTime });
					}
				}

				bool isCostumeParty = (sNpcPartyType == PartyType.NpcCostumeParty);
				// Host puts costume on BEFORE the first guest arrives.
				if (isCostumeParty) {
					ForceSituationSpecificInteraction(host, host,
						TrickOrTreatSituation.GetIntoCostume.Singleton);
				} else {
					host.PushSwitchToOutfitInteraction(Sim.ClothesChangeReason.Force, Parent.GetClothingStyle());
				}
				// Put other hosts in attire.
				foreach (Sim hostSim in Parent.OtherHosts) {
					if (hostSim.LotCurrent == hostLot) {
						if (isCostumeParty) {
							ForceSituationSpecificInteraction(hostSim, hostSim,
								TrickOrTreatSituation.GetIntoCostume.Singleton);
						} else {
							hostSim.PushSwitchToOutfitInteraction(Sim.ClothesChangeReason.Force, Parent.GetClothingStyle());
						}
					}
				}

				// If a selectable Sim is already there, guests are placed now. Otherwise the party
				// waits for an arrival.
				if (selectableSimIsOnLot) {
					// Bring guests over.
					Parent.mPlaceNpcGuestsFunction = new OneShotFunction(Parent.BringNpcGuests);
					Simulator.AddObject(Parent.mPlaceNpcGuestsFunction);
				} else {
					// Wait for a Sim to arrive.
					Parent.SetState(new WaitForSelectableGuestToArrive(Parent));
				}
			}

			private void PushAttendParty() {
				Sim sim = Parent.TryGetSelectableInvitedGuest();
				if (sim != null) {
					// Send the Sim to the party lot.
					ForceSituationSpecificInteraction(Parent.Host.LotHome,
						sim,
						VisitLot.Singleton,
						null, null, null, InteractionPriorityLevel.UserDirected);
				}

				if (Parent.mAttendPartyTns != null) {
					Parent.mAttendPartyTns.CloseNow();
					Parent.mAttendPartyTns = null;
				}
			}

			// Listens to the event fired when a Sim's LotCurrent property changes
			private void OnSimLotChanged(Sim s, Lot oldLot, Lot newLot) {
			}
		}
		#endregion

		#region Nested type - Situation: WaitForSelectableGuestToArrive
		public class WaitForSelectableGuestToArrive : Autonomy.ChildSituation<NpcParty> {
			bool selectableSimEnteredLot = false;

			/// <summary>
			/// Required for serialization - do not use.
			/// </summary>
			protected WaitForSelectableGuestToArrive() {
			}

			public WaitForSelectableGuestToArrive(NpcParty parent) : base(parent) {
				// The handler is attached again in PostLoad, since event subscriptions are not
				// saved with the situation.
				Sim.OnLotChangedEvent += OnSimLotChanged;
			}

			public override void PostLoad() {
				base.PostLoad();
				Sim.OnLotChangedEvent += OnSimLotChanged;
			}

			public override void Dispose() {
				Sim.OnLotChangedEvent -= OnSimLotChanged;
				base.Dispose();
			}

			// Listens to the event fired when a Sim's LotCurrent property changes
			private void OnSimLotChanged(Sim s, Lot oldLot, Lot newLot) {
				if (!s.IsSelectable) {
					return;
				}

				Lot hostLot = Parent.Host.LotHome;
				if (newLot == hostLot) {
					// Sim event:  Arrived on lot
					EventTracker.SendEvent(EventTypeId.kPartyArrivedOnLot, s, hostLot);
					// Sim events:  Arrived at party
					EventTracker.SendEvent(EventTypeId.kPartyArrivedGuest, s, Parent.Host);

					// NPC guests are brought in only for the first selectable arrival.
					if (!selectableSimEnteredLot) {
						selectableSimEnteredLot = true;
						// Bring NPC guests onto the lot after a selectable guest arrives.
						Parent.mPlaceNpcGuestsFunction = new OneShotFunction(Parent.BringNpcGuests);
						Simulator.AddObject(Parent.mPlaceNpcGuestsFunction);
					}
					Parent.OnSelectableSimEnteredPartyLot(s, hostLot);
					Parent.AddReactionBroadcaster(s);
				} else if (oldLot == hostLot) {
					Parent.RemoveBroadcaster(s);
				}
			}
		}
		#endregion

		#region Nested type - Situation: Happening
		public class Happening : Autonomy.ChildSituation<NpcParty> {
			Dictionary<Sim, CommodityKind> mPartyMotives = new Dictionary<Sim, CommodityKind>();

			/// <summary>
			/// Required for serialization - do not use.
			/// </summary>
			protected Happening() {
			}

			public Happening(NpcParty parent) : base(parent) {
				Sim.OnLotChangedEvent += OnSimLotChanged;
			}

			public override void Init(NpcParty parent) {
				// Guests desire to socialize with the host, and the preparation motive is swapped
				// for the hosting motive.
				parent.IsStarted = true;

				// Sims want to socialize with Host.
				// Replace 'PrepareForParty' motive with 'BeHostAtParty' motive.
				parent.OnHappening();
				foreach (Sim sim in parent.Guests) {
					sim.SocialComponent.AddShortTermDesireToSocializeWith(parent.Host, parent.GetParams().InitialDesireToSocialize);
					AddBeAtPartyMotive(sim);
				}

				Motives motives = parent.Host.Motives;
				motives.RemoveMotive(parent.PreparationMotive());

				CommodityKind hostMotive = parent.HostMotive();
				motives.CreateMotive(hostMotive);
				AddBeAtPartyMotive(parent.Host);

				foreach (Sim sim in parent.OtherHosts) {
					sim.Motives.CreateMotive(hostMotive);
					AddBeAtPartyMotive(sim);
				}
			}

			protected override void CleanUp() {
				// Remove our Host motive
				CommodityKind hostMotive = Parent.HostMotive();
				Parent.Host.Motives.RemoveMotive(hostMotive);
				RemoveBeAtPartyMotive(Parent.Host);

				// Remove our Host motive from any other hosts
				foreach (Sim sim in Parent.OtherHosts) {
					sim.Motives.RemoveMotive(hostMotive);
					RemoveBeAtPartyMotive(sim);
				}

				// Remove our BeAtHostedSituation motive from remaining guests.
				foreach (Sim sim in Parent.Guests) {
					RemoveBeAtPartyMotive(sim);
				}

				// Remove our BeAtHostedSituation motive from those who've left the party.
				foreach (Sim sim in Parent.SimsWhoLeftParty) {
					RemoveBeAtPartyMotive(sim);
				}

				base.CleanUp();
			}

			public override void PostLoad() {
				base.PostLoad();
				Sim.OnLotChangedEvent += OnSimLotChanged;
			}

			public override void Dispose() {
				Sim.OnLotChangedEvent -= OnSimLotChanged;
				base.Dispose();
			}

			private void AddBeAtPartyMotive(Sim sim) {
				// Create motive for this guest based on age.
				CommodityKind motive = Parent.BeAtHostedSituationMotive(sim);
				sim.Motives.CreateMotive(motive);
				mPartyMotives[sim] = motive;
			}

			private void RemoveBeAtPartyMotive(Sim sim) {
				CommodityKind motive = CommodityKind.None;
				// When the Sim has no recorded motive, TryGetValue leaves None, and nothing is
				// removed.
				mPartyMotives.TryGetValue(sim, out motive);
				if (motive != CommodityKind.None) {
					sim.Motives.RemoveMotive(motive);
				}
			}

			// Listens to the event fired when a Sim's LotCurrent property changes
			private void OnSimLotChanged(Sim s, Lot oldLot, Lot newLot) {
				if (!s.IsSelectable) {
					return;
				}

				Lot hostLot = Parent.Host.LotHome;

				bool inGuestList = Parent.Guests.Contains(s);

				// Sim is leaving
				if (oldLot == hostLot) {
					Parent.RemoveBroadcaster(s);
					if (inGuestList) {
						// The party-over notice shows when the last selectable guest leaves.
						Parent.RemoveGuest(s, false);

						bool allGuestsLeft = true;

						// Check if all Sims have left
						foreach (Sim guest in Parent.Guests) {
							if (guest.IsSelectable) {
								allGuestsLeft = false;
								break;
							}
						}

						if (allGuestsLeft) {
							Parent.ShowNpcPartyOverTns(s);
						}
					}
					// Sim is arriving
				} else if (newLot == hostLot) {
					// Arrivals after the end time are ignored.
					if (!Parent.IsPartyEndTimeReached()) {
						// Sim events:  Arrived on lot
						EventTracker.SendEvent(EventTypeId.kPartyArrivedOnLot, s, hostLot);
						// Sim events:  Arrived at party
						EventTracker.SendEvent(EventTypeId.kPartyArrivedGuest, s, Parent.Host);
						if (!inGuestList) {
							bool celebrityHasLeft = Parent.SimsWhoLeftParty.Contains(s);

							if (!celebrityHasLeft) {
								Parent.OnSelectableSimEnteredPartyLot(s, hostLot);
							} else {
								// A returning Sim is taken off the left list before re-entering.
								Parent.SimsWhoLeftParty.Remove(s);
								Parent.OnSelectableSimEnteredPartyLot(s, hostLot);
							}
							Parent.AddReactionBroadcaster(s);
						}
					}
				}
			}
		}
		#endregion

		#region Nested type - Situation: AllGuestsHaveLeft - Child situation for end-of-party scenario - Time's out
		public class AllGuestsHaveLeft : Autonomy.ChildSituation<NpcParty> {
			/// <summary>
			/// Required for serialization - do not use.
			/// </summary>
			protected AllGuestsHaveLeft() {
			}

			public AllGuestsHaveLeft(NpcParty parent) : base(parent) {
			}

			public override void Init(NpcParty parent) {
				parent.OnStartedPartyFinishes();
				Exit();
			}
		}
		#endregion

		#region Nested type - Situation: AllHostsHaveLeft - Child situation for end-of-party scenario - Host/Roomates return
		public class AllHostsHaveLeft : Autonomy.ChildSituation<NpcParty> {
			/// <summary>
			/// Required for serialization - do not use.
			/// </summary>
			protected AllHostsHaveLeft() {
			}

			public AllHostsHaveLeft(NpcParty parent) : base(parent) {
			}

			public override void Init(NpcParty parent) {
				// If our guests are still at the party, the host ushers them home ... mercilessly.
				foreach (Sim sim in parent.Guests) {
					// Every remaining guest is sent home when no host is left.
					Sim.MakeSimGoHome(sim, false);
				}

				parent.OnStartedPartyFinishes();
				Exit();
			}
		}
		#endregion

		#region Nested type - MissedNpcPartyPhoneCall
		private class CallMissedNpcParty : SimPhoneCall {
			private SimDescription mCaller;

			/// <summary>
			/// Required for serialization - do not use.
			/// </summary>
			protected CallMissedNpcParty() {
			}

			public CallMissedNpcParty(Sim sim, SimDescription caller) : base(sim) {
				mCaller = caller;
			}

			protected override void OnAnswered() {
				Sim npcCaller = mCaller.CreatedSim;
				if (npcCaller == null) return;
				TargetSim.ShowTNSIfSelectable(TNSNames.MissedNpcParty, npcCaller, TargetSim, new object[] { TargetSim, npcCaller });
			}

			protected override void OnMissed() {
				// A missed call has the same effect as an answered one, so the party continues
				// either way.
				OnAnswered();
			}

			public override PhoneCall.AnswerType GetAnswerType() {
				return AnswerType.BeQueried;
			}
		}
		#endregion

		#region Nested type - CallInvitationToNpcParty

		public delegate void CallInvitationToNpcPartyCallback();

		private enum NpcPartyOutcomeStc {
			Romantic,
			PositiveOrNeutral,
			Negative
		}

		public class CallInvitationToNpcParty : SimPhoneCall {
			private SimDescription mCaller;
			private CallInvitationToNpcPartyCallback mOnCallCompletedCallback;

			/// <summary>
			/// Required for serialization - do not use.
			/// </summary>
			protected CallInvitationToNpcParty() {
			}

			public CallInvitationToNpcParty(Sim sim, SimDescription caller, CallInvitationToNpcPartyCallback onCallCompletedCallback) : base(sim) {
				mCaller = caller;
				mOnCallCompletedCallback = onCallCompletedCallback;
			}

			protected override void OnAnswered() {
				Sim npcCaller = mCaller.CreatedSim;
				// The callback is skipped when the caller has no instance.
				if (npcCaller == null) {
					return;
				}
				if (mOnCallCompletedCallback != null) {
					mOnCallCompletedCallback();
				}
			}

			protected override void OnMissed() {
				OnAnswered();
			}

			public override PhoneCall.AnswerType GetAnswerType() {
				return AnswerType.BeQueried;
			}
		}
		#endregion

		#region Nested type - NpcPartyInvitationDialog
		public class NpcPartyInvitationDialog : TwoButtonDialog {
			private enum ControlID {
				kPortraitId = 0x6,
				kFlavorId = 0x10,
				kTimeId = 0x11,
				kDressCodeId = 0x12,
				kLocationId = 0x13,
				kAutoSizeConrollerId = 0x14,
				kAutoSizeModalConrollerId = 0x15
			}
			private const string sLocalizationKey = "Gameplay/Situations/NpcParty/NpcPartyInvitationDialog";
			private const string kLayoutName = "NpcPartyInvitationDialog";

			private static string LocalizeString(string name, params object[] parameters) {
				return Localization.LocalizeString("Gameplay/Situations/NpcParty/NpcPartyInvitationDialog:" + name, parameters);
			}

			private static string LocalizeString(bool isFemale, string name, params object[] parameters) {
				return Localization.LocalizeString(isFemale, "Gameplay/Situations/NpcParty/NpcPartyInvitationDialog:" + name,
					parameters);
			}

			private static string LocalizeGenderString(string name, params object[] parameters) {
				return Localization.LocalizeGenderString("Gameplay/Situations/NpcParty/NpcPartyInvitationDialog:" + name, parameters);
			}

			/// <summary>
			/// Basic C'tor for dialog
			/// </summary>
			protected NpcPartyInvitationDialog(ObjectGuid portraitSimGuid,
				string titleText, string flavorText,
				string startTime, string dressCode, string location,
				string buttonTrue, string buttonFalse,
				bool trueButtonEnabled, bool falseButtonEnabled,
				Vector2 position, bool disableTooltip)
				: base(titleText, buttonTrue, buttonFalse, trueButtonEnabled, falseButtonEnabled, position,
					disableTooltip, kLayoutName) {
				if (mModalDialogWindow == null) return;

				Window portraitWindow = mModalDialogWindow.GetChildByID((uint)ControlID.kPortraitId, true) as Window;
				if (portraitWindow != null) {
					((ImageDrawable)portraitWindow.Drawable).Image =
						UIManager.GetThumbnailImage(Responder.Instance.HudModel.GetThumbnailForGameObject(portraitSimGuid));
					portraitWindow.Invalidate();
				}

				float sizeIncrease = 0f;
				Text flavorText2 = mModalDialogWindow.GetChildByID((uint)ControlID.kFlavorId, true) as Text;
				if (flavorText2 != null) {
					flavorText2.Caption = flavorText;

					Rect area = flavorText2.Area;
					float startingHeight = area.Height;

					flavorText2.AutoSize(true);

					Rect area2 = flavorText2.Area;
					// The dialog grows by however much the flavor text grows. If the text fits, it
					// is held at its original height.
					if (area2.Height > startingHeight) {
						Rect area3 = flavorText2.Area;
						sizeIncrease = area3.Height - startingHeight;
					} else {
						flavorText2.Area = new Rect(flavorText2.Area.TopLeft, new Vector2(flavorText2.Area.BottomRight.x, flavorText2.Area.TopLeft.y + startingHeight));
					}
				}

				Rect area4 = mModalDialogWindow.Area;
				area4.Height += sizeIncrease;
				mModalDialogWindow.Area = area4;

				Text startTime2 = mModalDialogWindow.GetChildByID((uint)ControlID.kTimeId, true) as Text;
				if (startTime2 != null) {
					startTime2.Caption = startTime;
				}

				Text dressCode2 = mModalDialogWindow.GetChildByID((uint)ControlID.kDressCodeId, true) as Text;
				if (dressCode2 != null) {
					dressCode2.Caption = dressCode;
				}

				Text location2 = mModalDialogWindow.GetChildByID((uint)ControlID.kLocationId, true) as Text;
				if (location2 != null) {
					location2.Caption = location;
				}

				AutosizeBaseController autosize = mModalDialogWindow.GetChildByID((uint)ControlID.kAutoSizeConrollerId, true) as AutosizeBaseController;
				if (autosize != null) {
					autosize.AutosizeFields();
				}

				autosize = mModalDialogWindow.GetChildByID((uint)ControlID.kAutoSizeModalConrollerId, true) as AutosizeBaseController;
				if (autosize != null) {
					autosize.AutosizeFields();
				}
			}

			public static bool Show(NpcParty npcParty, Sim invitee) {
				bool result;

				if (ModalDialog.EnableModalDialogs) {
					Sim host = npcParty.Host;

					string title = LocalizeString(invitee.IsFemale, npcParty.InvitationDialogTitleHeading, invitee, host);
					string flavor = LocalizeGenderString(npcParty.InvitationDialogFlavorText, host, invitee);
					string time = LocalizeString("StartTime", npcParty.StartTime);
					string dressCode = LocalizeString("DressCode", npcParty.GetLocalizedClothingStyle());
					string locaction = LocalizeString("Location", npcParty.Lot.Address);
					string yes = LocalizeGenderString("ButtonYes", invitee, host);
					string no = LocalizeGenderString("ButtonNo", invitee, host);

					Vector2 point = new Vector2(0f, 0f);

					using (NpcParty.NpcPartyInvitationDialog npcPartyInvitation = new NpcParty.NpcPartyInvitationDialog(host.ObjectId,
							title, flavor, time, dressCode, locaction, yes, no,
							true, true, point, false)) {
						npcPartyInvitation.StartModal();
						result = npcPartyInvitation.Result;
					}
				} else {
					// With modal dialogs disabled, the invitation counts as declined.
					return false;
				}

				return result;
			}

			public static bool ShowDebug(Sim s) {
				string title = LocalizeString(s.IsFemale, "TitleHeading", s, s);
				string flavor = LocalizeGenderString("FlavorText", s, s);
				string time = LocalizeString("StartTime", SimClock.CurrentTime());
				string dressCode = LocalizeString("DressCode", Localization.LocalizeString("Ui/Caption/Party:Casual"));
				string locaction = LocalizeString("Location", s.LotHome.Address);
				string yes = LocalizeGenderString("ButtonYes", s, s);
				string no = LocalizeGenderString("ButtonNo", s, s);

				Vector2 point = new Vector2(0f, 0f);

				using (NpcParty.NpcPartyInvitationDialog npcPartyInvitation = new NpcParty.NpcPartyInvitationDialog(s.ObjectId,
						title, flavor, time, dressCode, locaction, yes, no,
						true, true, point, false)) {
					npcPartyInvitation.StartModal();
					return npcPartyInvitation.Result;
				}
			}
		}
		#endregion
	}
}
