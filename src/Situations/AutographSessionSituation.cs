/*
 * Runs an autograph session for one Autographer at a rabbit hole and pays them when it ends.
 * Create builds the situation, which assigns the Autographer a role, listens for the Autographer's
 * conversations ending, adds the cancel interaction and enters the RouteEveryoneToLot state. That
 * state starts a reaction broadcaster around the rabbit hole, routes random NPC fans in and sends
 * the Autographer to the entrance. Each Sim entering the broadcaster either becomes an autograph
 * seeker or, for the Autographer, marks arrival and starts a two-step alarm chain that ends the
 * session. Fans move between three shared collections (seekers, interrupted with saved state,
 * ignore), and CleanUp releases them all, computes the payout and shows the summary notification.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;

namespace Sims3.Gameplay.Situations
{
    public class AutographSessionSituation : RootSituation
    {
        #region Class Members & Localization
        /// <summary>
        /// A single shared static instance: the AskForAutographBroadcasterParams accessor returns
        /// this same object, and RouteEveryoneToLot.Init hands it to the ReactionBroadcaster it
        /// builds.
        /// </summary>
        [Tunable, TunableComment("Broadcaster for pushing Sims into 'Ask For Autograph' interaction.")]
        // Reaches past MaxDistanceForAutonomousSign over the rabbit hole's lot, where the fans wait at its entrance.
        private static ReactionBroadcasterParams kAskForAutographBroadcasterParams = new ReactionBroadcasterParams { PulseRadius = 20f };

		/// <summary>
		/// Starting value for the per-fan chance worked out in OnConversationLeft, where the STC
		/// and LTR bonuses are added and the result is clamped to 0..1.
		/// </summary>
		[Tunable, TunableComment("Base chance that Sim who received autograph will enter the Rabbit Hole.  This value is modified by the STC of the Autographer/Autographee at end of conversation, see other tuning vars.")]
        private static float kBaseChanceEnterRabbitHole = 0.35f;

		/// <summary>
		/// Compared against rel.STC.CurrentCommodityValue in OnConversationLeft: a value strictly
		/// below it picks index 0 of the good or bad bonus arrays, and a value at or above it picks
		/// index 1. The Steamed commodity skips this test and always takes the larger bad bonus.
		/// </summary>
		[Tunable, TunableComment("The STC threshold between the first and second ranges of an STC (e.g. SlightlyBored to Bored, CreepedOut to VeryCreepedOut, Ok to Friendly, etc.) that is used to determine which tuning vars we use as the 'STC contribution to chance of entering rabbit hole' bonus.  Valid values: 0 to 100.  CONSULT THE SOCIALIZING SPREADSHEET FOR THE FLOAT VALUES THAT CORRESPOND TO THE DIFFERENT RANGES OF STC (currently set to 100 in the spreadsheet).")]
        private static float kSTCThreshold = 100.0f;

		/// <summary>
		/// Read with strict less-than in OnConversationLeft: Liking below -20 takes the bad bonus
		/// and below 20 the middle bonus, so a Liking of exactly 20 already counts as good.
		/// </summary>
		[Tunable, TunableComment("The *LTR Liking thresholds* that determine which tuning vars we use as the 'LTR contribution to chance of entering rabbit hole' bonus.  Format: (BadToNeutralLtrLikingThreshold, NeutralToGoodLtrLikingThreshold).  Valid values: -100 to 100.  CONSULT THE SOCIALIZING SPREADSHEET FOR THE FLOAT VALUES THAT CORRESPOND TO THE DIFFERENT RANGES OF LTR!")]
        private static float[] kLTRLikingThresholds = new float[2] { -20.0f, 20.0f };

		/// <summary>
		/// Index 0 is added for a positive STC below kSTCThreshold and index 1 for a positive STC
		/// at or above it.
		/// </summary>
		[Tunable, TunableComment("Bonus chance to enter rabbit hole if STC is good (e.g. friendly, funny, etc.).  Format: (BonusChanceIfInFirstRangeOfSTC, BonusChanceIfInSecondOrHigherRangeOfSTC).  These values should probably be greater than or equal to zero.  In code we cap *final* chance between 0.0 and 1.0 (if it ends up outside these bounds).")]
		private static float[] kBonusChancesEnterRabbitHoleIfGoodSTC = new float[2] { 0.05f, 0.4f };

		/// <summary>
		/// Index 0 is added for a negative STC below kSTCThreshold, and index 1 for a negative STC
		/// at or above it or for Steamed at any value.
		/// </summary>
		[Tunable, TunableComment("Bonus chance to enter rabbit hole if STC is bad (e.g. boring, creepy, etc.).  Format: (BonusChanceIfInFirstRangeOfSTC, BonusChanceIfInSecondOrHigherRangeOfSTC).  These values should probably be less than or equal to zero.  In code we cap *final* chance between 0.0 and 1.0 (if it ends up outside these bounds).")]
        private static float[] kBonusChancesEnterRabbitHoleIfBadSTC = new float[2] { -0.1f, -0.5f };

		/// <summary>
		/// Indexed 0, 1, 2 by the bad, middle and good LTR Liking ranges that kLTRLikingThresholds
		/// defines.
		/// </summary>
		[Tunable, TunableComment("Bonus chance to enter rabbit hole based on LTR Liking.  Format: (BonusChanceIfInBadLTRLiking, BonusChanceIfInMiddleLTRLiking, BonusChanceIfInHighLTRLiking).  In code we cap *final* chance between 0.0 and 1.0 (if it ends up outside these bounds).")]
		private static float[] kBonusChancesEnterRabbitHoleLTRLiking = new float[3] { -0.4f, 0, 0.2f };

		/// <summary>
		/// Consumed in two steps: the first alarm fires after (value - 1) hours and shows the
		/// one-hour notice, and a second alarm fires one hour later and ends the session. With 2
		/// the session lasts two hours after arrival; with 1 the first delay would be zero.
		/// </summary>
		[Tunable, TunableComment("Max number of Sim hours that the autograph session will last for (if not canceled early by the player).  Time starts when Autographer Sim enters the range of the broadcaster (and hence doesn't start if they route fail before getting there). MUST be greater than 1 (i.e. 2 or more) because we're popping up a TNS with 1 hour remaining telling Players they have 1 hour left, if this is an issue come see Robin.")]
        private static int kAutographSessionMaxDurationInHours = 2;
        /// <summary>
        /// Read by RouteEveryoneToLot for the hour count shown in the session-starting
        /// notification.
        /// </summary>
        public static int AutographSessionMaxDurationInHours
        {
            get { return kAutographSessionMaxDurationInHours; }
        }
        /// <summary>
        /// Holds whichever alarm is pending: the one-hour-remaining alarm first, then the
        /// max-duration alarm that replaces it. CleanUp removes the current handle so neither can
        /// fire after teardown.
        /// </summary>
        public AlarmHandle AutographSessionTimer = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Read with strict less-than in GetLocalizedFlavorText: a total below 1000 is bad, below
        /// 2500 average, otherwise good.
        /// </summary>
        [Tunable, TunableComment("The thresholds (by total money earned) for the 'ratings' of an autograph session when it's done.  This affects only the flavor text in the TNS.  Format: (TotalMoneyEarnedBadToAverageThreshold, TotalMoneyEarnedAverageToGoodThreshold)")]
		private static int[] kSuccessRatingThreshold = new int[2] { 1000, 2500 };

		/// <summary>
		/// Multiplied by NumAutographsSigned in CleanUp.
		/// </summary>
		[Tunable, TunableComment("Money earned for each autograph signed during autograph session.")]
        private static int kMoneyPerAutographSigned = 100;

		/// <summary>
		/// Multiplied by NumFansEnteredRabbitHole in CleanUp.
		/// </summary>
		[Tunable, TunableComment("Money earned for each fan that entered the rabbit hole during autograph session.")]
        private static int kMoneyPerFanEnteredRabbitHole = 300;

		[Tunable, TunableComment("Number of Sim days after an autograph session that the Autographer Sim must wait before being allowed to hold another autograph session.")]
        private static float kMinDaysBetweenAutographSessions = 7.0f;
        public static float MinDaysBetweenAutographSessions
        {
            get { return kMinDaysBetweenAutographSessions; }
        }

		/// <summary>
		/// Passed once to BringRandomFansToSession from RouteEveryoneToLot.Init, where it is
		/// trimmed so the session never exceeds MaxSimsInSessionAtAnyOneTime.
		/// </summary>
		[Tunable, TunableComment("Number of random Sims we bring from around town to come to start the Autograph Session.  Note that more Sims than this will ultimately be involved in the Autograph Session due to being sucked in by the broadcaster.")]
        public static int NumSimsToInitiallyBring = 6;

		/// <summary>
		/// Compared against GetNumSimsCurrentlyInSession, which counts seekers plus interrupted
		/// seekers; Sims on the ignore list do not count toward it.
		/// </summary>
		[Tunable, TunableComment("Max Sims (fans) that the Autograph Session will hold.  Setting this too high will cause performance problems.  If a new Sim routes into the broadcaster but the Autograph Session already has this max number of autograph seekers then the new Sim will continue on their way & not ask for an autograph.")]
        public static int MaxSimsInSessionAtAnyOneTime = 10;

		[Tunable, TunableComment("Max number of tiles between the Autographer Sim and the Fan in order for the Autographer Sim to *autonomously* sign an autograph.  This prevents the Autographer Sim from autonomously routing to another Lot to sign an autograph (since the radius of the reaction broadcaster for the Autograph Session is so large).")]
        public static float MaxDistanceForAutonomousSign = 10.0f;

        /// <summary>
        /// The owning Sim: it is given the role in the constructor and loses it in CleanUp, and it
        /// carries the alarms, receives the funds and sees the notifications.
        /// </summary>
        public Sim Autographer;
        /// <summary>
        /// Its LotCurrent becomes the situation's lot in the constructor, and the broadcaster is
        /// attached to it.
        /// </summary>
        public RabbitHole RabbitHole;
        /// <summary>
        /// Created in RouteEveryoneToLot.Init; CleanUp disposes it first and sets it to null.
        /// </summary>
        public ReactionBroadcaster AutographSessionBroadcaster;
        /// <summary>
        /// Only read here in CleanUp, where it drives the payout and the summary text.
        /// </summary>
        public int NumAutographsSigned;
        /// <summary>
        /// Incremented in OnConversationLeft as soon as the enter-rabbit-hole interaction is
        /// created, before the fan has actually run it.
        /// </summary>
        public int NumFansEnteredRabbitHole;
        /// <summary>
        /// Becomes true only through SetAutographerArrived; it keeps the timer from being armed
        /// twice and stops a late route failure from ending a session that has already started.
        /// </summary>
        private bool mAutographerArrived;
        /// <summary>
        /// Created lazily in AddAutographSeeker; holds fans who were pushed into Ask For Autograph
        /// and given this situation's role.
        /// </summary>
        private List<Sim> mAutographSeekers;
        /// <summary>
        /// Fans who are finished with the session. FanTest and BringRandomFanTest both reject them,
        /// and OnConversationLeft acts only on Sims in this list.
        /// </summary>
        private List<Sim> mIgnoreList;
        /// <summary>
        /// Keyed by fan; stores the Ask For Autograph state and the time left in it.
        /// RetrieveAskForAutographState consumes an entry when that fan re-enters the broadcaster.
        /// </summary>
        private Dictionary<Sim, Pair<Sim.AskForAutographState, float>> mInterruptedAutographSeekers;
        /// <summary>
        /// Registered in the constructor and removed in CleanUp; its callback is
        /// OnConversationLeft.
        /// </summary>
        private EventListener mLeaveConversationListener;
        /// <summary>
        /// Set only by OnAutographSessionMaxDurationReached; GetLocalizedReasonSessionOverText uses
        /// it to pick TnsTimeUp over TnsCanceled.
        /// </summary>
        private bool mRanFullDuration;

        // for localization
        private const string sLocalizationKey = "Gameplay/Situations/AutographSessionSituation";
        /// <summary>
        /// Builds the key as the class prefix, a colon and the entry name, so every entry used here
        /// lives under one table.
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }
        /// <summary>
        /// Gendered overload, used for the flavor texts and the starting notification that depend
        /// on the Autographer's sex.
        /// </summary>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }
        #endregion Class Members
        #region Accessors
        /// <summary>
        /// Read by RouteEveryoneToLot so arrival is handled only once and a route failure after
        /// arrival is ignored.
        /// </summary>
        public bool AutographerArrived
        {
			get { return mAutographerArrived; }
        }

        public ReactionBroadcasterParams AskForAutographBroadcasterParams
        {
			get { return kAskForAutographBroadcasterParams; }
        }
        #endregion
        #region Constructor/CleanUp
        private AutographSessionSituation() { }
        /// <summary>
        /// SetState runs last so the child state's Init already sees Autographer and RabbitHole
        /// set. The base lot comes from rabbitHole.LotCurrent, so rabbitHole must not be null.
        /// </summary>
        private AutographSessionSituation(Sim autographer, RabbitHole rabbitHole)
            : base(rabbitHole.LotCurrent)
        {
            Autographer = autographer;
            RabbitHole = rabbitHole;
			Autographer.AssignRole(this);
            // The delegate fires for conversations the Autographer leaves; OnConversationLeft
            // still checks e.Actor itself before acting.
            mLeaveConversationListener = EventTracker.AddListener(EventTypeId.kLeftConversation, new ProcessEventDelegate(this.OnConversationLeft), Autographer);
            // The cancel interaction goes on both the rabbit hole and the Autographer, and CleanUp
            // removes it from both.
            RabbitHole.AddInteraction(Sim.CancelAutographSession.Singleton);
			Autographer.AddInteraction(Sim.CancelAutographSession.Singleton);

            // Enters the routing state; its Init starts the broadcaster and brings the first fans.
            SetState(new RouteEveryoneToLot(this));
        }
        /// <summary>
        /// The only way to build a session from outside, because both constructors are private.
        /// </summary>
        public static AutographSessionSituation Create(Sim autographer, RabbitHole rabbitHole)
        {
            return new AutographSessionSituation(autographer, rabbitHole);
        }
        /// <summary>
        /// Teardown order matters: the broadcaster is disposed before the seeker lists are emptied,
        /// so OnEnterBroadcaster cannot add new fans during the loop, and the alarm is removed so
        /// it cannot call Exit again. The payout runs whether the session was canceled or ran its
        /// full time.
        /// </summary>
        protected override void CleanUp()
        {
            if (AutographSessionBroadcaster != null)
            {
				AutographSessionBroadcaster.Dispose();
                AutographSessionBroadcaster = null;
			}
			// If the Autographer never arrived, this is still kInvalidHandle.
			Autographer.RemoveAlarm(AutographSessionTimer);
			AutographSessionTimer = AlarmHandle.kInvalidHandle;
			EventTracker.RemoveListener(mLeaveConversationListener);
			Autographer.RemoveRole(this);
            RabbitHole.RemoveInteractionByType(Sim.CancelAutographSession.Singleton);
			Autographer.RemoveInteractionByType(Sim.CancelAutographSession.Singleton);

			// Seekers can hold custom interactions and waiting states before the Autographer has
			// arrived as well, so both seeker collections are released below in either case.
			if ((mAutographSeekers != null) || (mInterruptedAutographSeekers != null))
            {
                if (mAutographSeekers != null)
                {
                    // Reads index 0 until the list is empty because RemoveAutographSeeker takes
                    // the Sim out of the list; a foreach over the same list would fail when the
                    // list changes.
                    while (mAutographSeekers.Count > 0)
                    {
                        Sim s = mAutographSeekers[0];
						RemoveCustomInteractions(s);
						NotifyAutographSeekerToStopWaitingForAutograph(s);
						RemoveAutographSeeker(s);
					}
				}
				if (mInterruptedAutographSeekers != null)
				{
                    // Only custom interactions are removed here; these fans have no running Ask
                    // For Autograph to stop, and the whole dictionary is cleared after the loop.
                    foreach (Sim s in mInterruptedAutographSeekers.Keys)
					{
                        RemoveCustomInteractions(s);
					}
                    mInterruptedAutographSeekers.Clear();
				}
			}

            // For example, 4 autographs give 400 and 2 fans entering give 600, a total of 1000,
            // which is not below 1000 and so rates as average.
            int earnedFromAutographsSigned = NumAutographsSigned * kMoneyPerAutographSigned;
            int earnedFromFansEnteringRabbitHole = NumFansEnteredRabbitHole * kMoneyPerFanEnteredRabbitHole;
            int totalEarned = earnedFromAutographsSigned + earnedFromFansEnteringRabbitHole;
            // Shown before the funds change; mRanFullDuration is read inside to choose the reason
            // text.
            ShowAutographSessionOverTns(NumAutographsSigned, earnedFromAutographsSigned, NumFansEnteredRabbitHole, earnedFromFansEnteringRabbitHole, totalEarned);
            Autographer.ModifyFunds(totalEarned);
            // The collections are cleared only after the payout, which is computed from the
            // counters rather than from these lists.
            mAutographSeekers = null;
            mInterruptedAutographSeekers = null;
            mIgnoreList = null;
            mAutographerArrived = false;
            base.CleanUp();
        }

		public override void PostLoad()
		{
            // Note: if there's a Autograph Session going on when player saves and loads from
            // slot then any Sim that was interacting with "Ask For Autograph" at that time,
            // or was in the "interrupted" state, will continue, but they'll have an extra/weird
            // "Deny Autograph" interaction since we're doing our custom interactions stuff
            // manually (I'm not anticipating this being a problem in the near term, if this ever
            // _did_ happen I would suggest having the CleanUp/PostLoad/whatever interfaces still
            // working, but having the removal of our custom interactions do some test to see if
            // it's in an interrupted state first).
            base.PostLoad();
			// Seekers and interrupted fans get their custom interactions back, while ignored fans
			// get none, matching AddToIgnoreList, which strips them.
			if (mAutographSeekers != null)
			{
				foreach (Sim s in mAutographSeekers)
				{
					AddCustomInteractions(s);
				}
			}
			if (mInterruptedAutographSeekers != null)
			{
				foreach (Sim s in mInterruptedAutographSeekers.Keys)
				{
					AddCustomInteractions(s);
				}
			}
		}
		#endregion
		#region Custom Interactions
		/// <summary>
		/// Gives a fan Deny Autograph and Cancel Autograph Session. It is paired with
		/// RemoveCustomInteractions, which runs on each path that releases a fan: ignore, deletion
		/// and CleanUp.
		/// </summary>
		private static void AddCustomInteractions(Sim sim)
        {
			sim.AddInteraction(Sim.DenyAutograph.Singleton, true);
			sim.AddInteraction(Sim.CancelAutographSession.Singleton, true);
		}
		/// <summary>
		/// Removes by type, so it runs on any Sim, including ones that never had the interactions.
		/// </summary>
		private static void RemoveCustomInteractions(Sim sim)
        {
			sim.RemoveInteractionByType(Sim.DenyAutograph.Singleton);
			sim.RemoveInteractionByType(Sim.CancelAutographSession.Singleton);
		}
		#endregion
		#region Autograph Session Tns
		// Private Methods
		private string GetLocalizedReasonSessionOverText()
		{
			// False both when the player cancels and when the session exits for another reason,
			// such as the Autographer being deleted or failing to route.
			if (mRanFullDuration)
			{
				return AutographSessionSituation.LocalizeString("TnsTimeUp");
			}
			else
			{
				return AutographSessionSituation.LocalizeString("TnsCanceled");
			}
		}

		/// <summary>
		/// Strict less-than on both thresholds: a total of exactly 2500 takes the good text. The
		/// Autographer and RabbitHole fill the placeholders.
		/// </summary>
		private string GetLocalizedFlavorText(int moneyTotal)
		{
			if (moneyTotal < kSuccessRatingThreshold[0])
			{
				return AutographSessionSituation.LocalizeString(Autographer.IsFemale, "TnsFlavorTextBadPerformance", new object[] { Autographer, RabbitHole });
			}
			else if (moneyTotal < kSuccessRatingThreshold[1])
			{
				return AutographSessionSituation.LocalizeString(Autographer.IsFemale, "TnsFlavorTextAveragePerformance", new object[] { Autographer, RabbitHole });
			}
			else
			{
				return AutographSessionSituation.LocalizeString(Autographer.IsFemale, "TnsFlavorTextGoodPerformance", new object[] { Autographer, RabbitHole });
			}
		}

		private string GetLocalizedMoneyText(int numSigned, int moneySigned, int numEntered, int moneyEntered, int moneyTotal)
		{
			// The placeholders follow this array order, with the rabbit hole between the per-fan
			// money and the total.
			return LocalizeString("TnsMoneyEarned", new object[] { numSigned, moneySigned, numEntered, moneyEntered, RabbitHole, moneyTotal });
		}
		#endregion
		#region Overrides
		/// <summary>
		/// If the Autographer is deleted the session exits, but the deleted Sim is still removed
		/// from every fan collection and stripped of the custom interactions in all cases.
		/// </summary>
		protected override void OnParticipantDeleted(Sim participant)
        {
			if (participant == Autographer)
            {
                Exit();
            }
            if (IsInSeekersList(participant))
            {
				// Stops the fan's Ask For Autograph before the role is removed.
				NotifyAutographSeekerToStopWaitingForAutograph(participant);
				RemoveAutographSeeker(participant);
			}
			if (IsInInterruptedList(participant))
            {
				mInterruptedAutographSeekers.Remove(participant);
			}
			if (IsInIgnoreList(participant))
			{
				RemoveFromIgnoreList(participant);
			}
			RemoveCustomInteractions(participant);
		}
		#endregion Overrides
		#region Event Methods
		private void ShowAutographSessionOverTns(int numSigned, int moneySigned, int numEntered, int moneyEntered, int moneyTotal)
		{
			// Grab the localized text.
			string reasonForOver = GetLocalizedReasonSessionOverText();
			// Uses the money total to pick the bad, average or good text.
			string flavorText = GetLocalizedFlavorText(moneyTotal);
			string statsText = GetLocalizedMoneyText(numSigned, moneySigned, numEntered, moneyEntered, moneyTotal);

			// Put together the parts into one string.
			string tns = LocalizeString("TnsAutographSessionOver", new object[] { reasonForOver, flavorText, statsText });

			// Show the TNS.
			Autographer.ShowTNSIfSelectable(tns, StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, Autographer.ObjectId);
		}

		/// <summary>
		/// Second link of the alarm chain started in OnEnterBroadcaster: it replaces
		/// AutographSessionTimer with the final one-hour alarm, so CleanUp cancels whichever alarm
		/// is still pending.
		/// </summary>
		private void OnAutographSessionOneHourRemaining()
		{
			// Pops up a TNS for 1 hour remaining & schedules alarm to end the session after 1 more hour.
            string alarmName = string.Format("Autograph Session max duration reached - Autographer: {0}", Autographer);
            AutographSessionTimer = Autographer.AddAlarm(1.0f, TimeUnit.Hours, new AlarmTimerCallback(OnAutographSessionMaxDurationReached), alarmName, AlarmType.DeleteOnReset);

			string tns = LocalizeString("Tns3OneHourLeft", new object[] { Autographer, 1 }); // 1 is the number of remaining hours
			Autographer.ShowTNSIfSelectable(tns, StyledNotification.NotificationStyle.kSimTalking, ObjectGuid.InvalidObjectGuid, Autographer.ObjectId);
		}

		/// <summary>
		/// Marks the run as complete before Exit so the summary shown during CleanUp says time ran
		/// out rather than canceled.
		/// </summary>
		private void OnAutographSessionMaxDurationReached()
		{
			mRanFullDuration =  true;
            Exit();
        }

        // Delegate (Callback):
        private ListenerAction OnConversationLeft(Event e)
        {
            // Non-Sim targets are skipped. A fan who has left the ignore list, for example through
            // deletion, is also skipped.
            Sim sim = e.TargetObject as Sim;
            // This fires for every conversation the Autographer leaves. Only fans who got an
            // autograph (BeforeSignAutograph moves them to the ignore list) are sent into the
            // rabbit hole or sent home.
            if ((sim != null) && (e.Actor == Autographer) && IsInIgnoreList(sim))
            {
                // Worked case: 0.35 base, a positive STC below 100 adds 0.05 for 0.40, and Liking
                // 30 adds 0.2 for 0.60. A Steamed STC (-0.5) with Liking -30 (-0.4) gives -0.55,
                // which is clamped to 0.
                float chanceEnterRabbitHole = kBaseChanceEnterRabbitHole;
                // Asks Relationship.Get to create the relationship if none exists, so rel is used
                // without a null check.
                Relationship rel = Relationship.Get(Autographer, sim, true);
                // A Neutral STC adds nothing and only the LTR bonus applies.
                if (rel.STC.CurrentCommodity != CommodityTypes.Neutral)
                {
                    // e.g. Hilarious, Burned, Exciting, Cringing, etc.
                    if (rel.STC.CurrentCommodity == CommodityTypes.Steamed)
                    {
                        chanceEnterRabbitHole += kBonusChancesEnterRabbitHoleIfBadSTC[1];
                    }
                    else if (rel.STC.CurrentCommodityValue < kSTCThreshold) // close to 0
                    {
                        chanceEnterRabbitHole += rel.STC.IsPositive ? kBonusChancesEnterRabbitHoleIfGoodSTC[0] : kBonusChancesEnterRabbitHoleIfBadSTC[0];
                    }
                    else // e.g. StrongConnection, CreepedOut, etc.
                    {
                        chanceEnterRabbitHole += rel.STC.IsPositive ? kBonusChancesEnterRabbitHoleIfGoodSTC[1] : kBonusChancesEnterRabbitHoleIfBadSTC[1];
                    }
                }
                // Applies to every ignored fan, Neutral STC or not.
                if (rel.LTR.Liking < kLTRLikingThresholds[0])
                {
                    chanceEnterRabbitHole += kBonusChancesEnterRabbitHoleLTRLiking[0];
                }
                else if (rel.LTR.Liking < kLTRLikingThresholds[1])
                {
                    chanceEnterRabbitHole += kBonusChancesEnterRabbitHoleLTRLiking[1];
                }
                else
                {
                    chanceEnterRabbitHole += kBonusChancesEnterRabbitHoleLTRLiking[2];
                }
                // Clamping keeps negative sums from tuning at 0 and large sums at certain entry.
                if (chanceEnterRabbitHole > 1.0f) // bound it between 0 and 1.0
                {
                    chanceEnterRabbitHole = 1.0f;
                }
                else if (chanceEnterRabbitHole < 0.0f)
                {
                    chanceEnterRabbitHole = 0.0f;
                }
                InteractionInstance finishingInteraction = null;
                // The fan either enters the rabbit hole or, on the other branch, is sent home.
                if (RandomUtil.RandomChance01(chanceEnterRabbitHole))
                {
                    // Enter & exit the rabbit hole.
                    if (RabbitHole != null)
                    {
						finishingInteraction = RabbitHole.EnterAndExitRabbitHole.Singleton.CreateInstance(RabbitHole, sim, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), true, true);
						// Counted for payment as soon as the interaction is created, whether or
						// not the fan completes the visit.
						NumFansEnteredRabbitHole++;
					}
                }
                else
                {
                    Sim.MakeSimGoHome(sim, false);
                }

                if (finishingInteraction != null)
                {
                    // Queued after both branches so the count and the queueing stay together for
                    // the rabbit-hole case.
                    sim.InteractionQueue.Add(finishingInteraction);
                }
            }
            // Keep leaves the listener registered for the whole session; only CleanUp removes it.
            return ListenerAction.Keep;
        }

		/// <summary>
		/// Returns the first AutographSessionSituation in the Sim's situation list, or null when
		/// there is none or the Sim has no Autonomy.
		/// </summary>
		public static AutographSessionSituation GetAutographSessionSituation(Sim sim)
		{
            if ((sim.Autonomy != null))
            {
				List<Situation> situations = sim.Autonomy.SituationComponent.Situations;
				foreach (Situation s in situations)
				{
                	AutographSessionSituation autographSessionSituation = s as AutographSessionSituation;
        			if (autographSessionSituation != null)
        			{
        				return autographSessionSituation;
					}
                }
			}
			return null;
		}

        public InteractionObjectPair GetCancelAutographSessionIop(Sim actor, Sim target)
        {
            // The given target is the object and the given actor is the Sim of the new
            // interaction; only its InteractionObjectPair is returned.
            Sim.CancelAutographSession ca = Sim.CancelAutographSession.Singleton.CreateInstance(target, actor, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true) as Sim.CancelAutographSession;
            return ca.InteractionObjectPair;
        }
		#endregion
		#region Ask For Autograph (this is the state when a fan asks our Autographer Sim for an autograph (pushes "Ask For Autograph" interaction)
		// Public Methods
		public void AddAutographSeeker(Sim sim)
		{
            // Adding a Sim twice does nothing, so the role and interactions are given once per
            // fan.
            if (mAutographSeekers == null)
            {
                mAutographSeekers = new List<Sim>();
            }
            if (!mAutographSeekers.Contains(sim))
            {
				mAutographSeekers.Add(sim);
				sim.AssignRole(this);
                // The key "Sign Autograph" is the same string FanTest looks for to reject Sims who
                // already have this social queued.
                SituationSocial.Definition def = new SituationSocial.Definition("Sign Autograph", new string[0], null, false);
                AddSituationSpecificInteraction(sim, Autographer, def, null, null, null, "Sims3.Gameplay.Autonomy.SignAutograph+Definition");
                AddCustomInteractions(sim);
            }
        }

        /// <summary>
        /// Safe to call before any fan exists: a null list counts as not containing the Sim.
        /// </summary>
        public bool IsInSeekersList(Sim sim)
        {
            return (((mAutographSeekers != null) && (mAutographSeekers.Contains(sim))));
        }

        public void RemoveAutographSeeker(Sim sim)
        {
            if ((mAutographSeekers != null))
            {
                // The role is removed whenever the list exists, even for a Sim not in it, and then
                // the Sim is taken out of the list.
                sim.RemoveRole(this);
                mAutographSeekers.Remove(sim);
            }
        }

		public void AddToIgnoreList(Sim sim)
        {
            // Moving a fan here takes them out of seekers and interrupted, which frees a slot
            // under MaxSimsInSessionAtAnyOneTime.
            if (IsInSeekersList(sim))
            {
                RemoveAutographSeeker(sim);
            }
            if (IsInInterruptedList(sim))
            {
                mInterruptedAutographSeekers.Remove(sim);
            }
            if (mIgnoreList == null)
            {
                mIgnoreList = new List<Sim>();
            }
            // Interactions are stripped only on the first add, so repeated calls change nothing.
            if (!mIgnoreList.Contains(sim))
            {
                mIgnoreList.Add(sim);
                RemoveCustomInteractions(sim);
            }
        }

        public bool IsInIgnoreList(Sim sim)
        {
            return (((mIgnoreList != null) && (mIgnoreList.Contains(sim))));
        }

        /// <summary>
        /// Does not give back custom interactions or the role; it only removes the Sim from the
        /// list.
        /// </summary>
        public void RemoveFromIgnoreList(Sim sim)
        {
            if ((mIgnoreList != null))
            {
                mIgnoreList.Remove(sim);
            }
        }

        public void SaveAskForAutographState(Sim sim, Sim.AskForAutographState askState, float timeRemainingInState)
        {
            if (mInterruptedAutographSeekers == null)
            {
                mInterruptedAutographSeekers = new Dictionary<Sim, Pair<Sim.AskForAutographState, float>>();
            }
            // The first save wins: a later save for the same fan is ignored until
            // RetrieveAskForAutographState consumes the entry.
            if (!mInterruptedAutographSeekers.ContainsKey(sim))
            {
                Pair<Sim.AskForAutographState, float> pair = new Pair<Sim.AskForAutographState, float>(askState, timeRemainingInState);
                mInterruptedAutographSeekers.Add(sim, pair);
            }
        }

        // Will remove the saved ask for autograph state if it's found:
        public bool RetrieveAskForAutographState(Sim sim, out Sim.AskForAutographState savedAskState, out float savedTimeRemainingInAskState)
        {
            // When nothing is stored, the out values are Failure and 0 and the result is false. A
            // found entry is removed, so each saved state is restored at most once.
            bool retVal = false;
            savedAskState = Sim.AskForAutographState.Failure;
            savedTimeRemainingInAskState = 0.0f;
            Pair<Sim.AskForAutographState, float> savedAndRemovedState;
            if ((mInterruptedAutographSeekers != null) && (mInterruptedAutographSeekers.TryGetValue(sim, out savedAndRemovedState)))
            {
                savedAskState = savedAndRemovedState.First;
                savedTimeRemainingInAskState = savedAndRemovedState.Second;
                mInterruptedAutographSeekers.Remove(sim);
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// Safe to call before any fan exists: a null dictionary counts as not containing the Sim.
        /// </summary>
        public bool IsInInterruptedList(Sim sim)
        {
            return ((mInterruptedAutographSeekers != null) && (mInterruptedAutographSeekers.ContainsKey(sim)));
        }

		// Private helpers.
		private void NotifyAutographSeekerToStopWaitingForAutograph(Sim sim)
		{
            // Only Sims who are still running Ask For Autograph are told to stop, whether or not
            // the Autographer has arrived.
            if (sim.CurrentInteraction is Sim.AskForAutograph)
            {
				// Asks the running interaction to end through its exit reason; the interaction is
				// not removed from the queue here.
				sim.AddExitReason(ExitReason.CanceledByScript);
			}
        }
        #endregion
        #region Other Public Functions
		/// <summary>
		/// A linear scan by distance from the Autographer. It returns null for a missing or empty
		/// list, and on a tie the earlier fan in the list wins.
		/// </summary>
		public Sim GetNearestAutographSeeker()
        {
            if (mAutographSeekers == null)
            {
                return null;
            }
            Sim closestSim = null;
            float closestDistance = float.MaxValue;
            foreach (Sim s in mAutographSeekers)
            {
                float dist = Autographer.GetDistanceToObject(s);
                if (dist < closestDistance)
                {
                    closestDistance = dist;
                    closestSim = s;
                }
            }
            return closestSim;
        }

        public void SetAutographerArrived()
        {
            // Notifies the career manager once per arrival. OnEnterBroadcaster's
            // AutographerArrived check keeps this from being called twice.
            mAutographerArrived = true;
			Autographer.CareerManager.OnAutographSessionHeld();
        }
        #endregion Other Public Functions
        #region Bringing Fans (routing NPC Sims to our location) stuff
        private bool RelatedOrLivingWithAutographer(Sim sim)
        {
            // Same household, the Autographer's partner, or kin close enough to rule out romance;
            // any one of these excludes the Sim as a fan.
            return ((sim.Household == Autographer.Household) ||
                    (sim.Partner == Autographer.SimDescription) ||
                    (sim.Genealogy.IsSufficientlyRelatedToRuleOutRomance(Autographer.Genealogy)));
        }

        /// <summary>
        /// Used as the filter for RabbitHole.RouteRandomNPCSimsHere, so only off-lot, off-screen
        /// NPCs who are not already in any collection are routed in.
        /// </summary>
        private bool BringRandomFanTest(Sim sim, RabbitHole rabbitHole)
        {
            if (!sim.IsNPC)
            {
                return false;
            }
            // Check that they're not on the lot, or related to or living with Autographer, or on the screen (note: both Sim current lot check & related/living with
            // autographer are _probably_ redundant currently, adding in case I'm missing something, not adding outState stuff b/c of non-visible reason so can't report to player).
            if (sim.LotCurrent == rabbitHole.LotCurrent)
            {
                return false;
            }
            if (RelatedOrLivingWithAutographer(sim))
            {
                return false;
            }
            // The on-screen test is skipped in map view, so Sims visible there can still be
            // picked.
            if (!CameraController.IsMapViewModeEnabled() && (World.IsObjectOnScreen(sim.ObjectId)))
            {
                return false;
            }
            if (IsInSeekersList(sim))
            {
                return false;
            }
            if (IsInInterruptedList(sim))
            {
                return false;
            }
            if (IsInIgnoreList(sim))
            {
                return false;
            }
            return true;
        }

        private int GetNumSimsCurrentlyInSession()
        {
            // Seekers plus interrupted fans; ignored Sims are not counted.
            int numSims = 0;
            if (mAutographSeekers != null)
            {
                numSims += mAutographSeekers.Count;
            }
            if (mInterruptedAutographSeekers != null)
            {
                numSims += mInterruptedAutographSeekers.Count;
            }
            return numSims;
        }

		public void BringRandomFansToSession(int numSimsRequested)
        {
            // For example, with 7 fans in the session, 6 requested and a max of 10, only 3 are
            // routed in; with 10 already present, none are.
            int currContingent = GetNumSimsCurrentlyInSession();
            if (currContingent >= MaxSimsInSessionAtAnyOneTime)
            {
                return;
            }
            int numSims = numSimsRequested;
            if ((numSimsRequested + currContingent) > MaxSimsInSessionAtAnyOneTime)
            {
                numSims = (MaxSimsInSessionAtAnyOneTime - currContingent);
            }
            RabbitHole.RouteRandomNPCSimsHere(numSims, false, BringRandomFanTest);
        }
        #endregion
        #region Routing Everyone To Lot
        // Client code.
        private class RouteEveryoneToLot : ChildSituation<AutographSessionSituation>
        {
            /// <summary>
            /// A separate table from the outer class, so the numbered Tns1 and Tns2 entries are
            /// looked up here.
            /// </summary>
            private const string sLocalizationKey = "Gameplay/Situations/AutographSessionSituation/RouteEveryoneToLot";
            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
            }
            private static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
            }
            
            protected RouteEveryoneToLot() { }
            /// <summary>
            /// The parent is stored by the base class and read back through Parent in the
            /// callbacks.
            /// </summary>
            public RouteEveryoneToLot(AutographSessionSituation parent)
                : base(parent)
            {}

            // Client code.
            public override void Init(AutographSessionSituation parent)
            {
                // Problem: If owner sim for Autograph Session is deleted midway through, CleanUp is never called (since it's not cleaned up by
                // call stack from manager), so we have to exit out here if our Lot resets (e.g. if sim is deleted) & jus deal with it until someone
                // comes up with better way of handling this, see TestForDeadActive in RootSituation for more info:
                if (Lot == null) // If this situation's Lot has been deleted
                {
                    // Guards against a lot that was deleted along with the session owner.
                    Exit();
                }

                // Start Reaction broadcaster so Fans come (NPC's route to our lot):
                parent.AutographSessionBroadcaster = new ReactionBroadcaster(parent.RabbitHole, parent.AskForAutographBroadcasterParams, new ReactionBroadcaster.BroadcastCallback(OnEnterBroadcaster));
                // Capped by BringRandomFansToSession so the initial group never exceeds the
                // session maximum.
                parent.BringRandomFansToSession(AutographSessionSituation.NumSimsToInitiallyBring);

                // Take Autographer to the Rabbit Hole if they're not there already:
                if (parent.Autographer.LotCurrent != parent.RabbitHole.LotCurrent)
                {
                    // Only forced when the Autographer is on another lot; a failed route calls
                    // OnAutographerRouteFail. On the same lot, arrival still depends on entering
                    // the broadcaster.
                    ForceSituationSpecificInteraction(parent.RabbitHole, parent.Autographer, Sims3.Gameplay.Abstracts.RabbitHole.GoToRabbitHoleEntrance.Singleton, null, null, new Callback(OnAutographerRouteFail), new InteractionPriority(InteractionPriorityLevel.UserDirected));
                }
                // Notify Player of start of Autograph Session:
                string tns = LocalizeString("Tns1GetToLocation", new object[] { parent.Autographer, parent.RabbitHole });
                // Shown whether or not a route was forced.
                parent.Autographer.ShowTNSIfSelectable(tns, StyledNotification.NotificationStyle.kSimTalking, ObjectGuid.InvalidObjectGuid, parent.Autographer.ObjectId);
            }

			// Fan that just entered broadcaster (newly routed to Lot)
			private bool FanTest(Sim sim)
            {
                // Isn't the Autographer.
                if (sim == Parent.Autographer)
                {
                    // Rejecting the Autographer here sends their broadcaster entry to the arrival
                    // branch in OnEnterBroadcaster.
                    return false;
                }
                // Check that they're not related to or living with Autographer.
                if (Parent.RelatedOrLivingWithAutographer(sim))
                {
                    return false;
                }
                // Ignore if sim has "Perform A Service" interaction, it might screw something else up.
                if (sim.IsPerformingAService)
                {
                    return false;
                }
                // Ignore Sims on the ignore list.
                if (Parent.IsInIgnoreList(sim))
                {
                    return false;
                }
                // Extra check to ensure chauffered Sims don't enter the broadcaster.
                if (CarNpcManager.Singleton.NpcDriversManager.IsNpcDriver(sim))
                {
                    // Stops NPC drivers from being drawn into the session.
                    return false;
                }
                // Ignore if sim has "Ask For Autograph" or "Sign Autograph" interaction (e.g. if going to Autograph Session Lot to ask for autograph).
                foreach (InteractionInstance ii in sim.InteractionQueue.InteractionList)
                {
                    // Sims already asking, whether routed here by BringRandomFansToSession or
                    // another path, are not pushed a second time.
                    if (ii is Sim.AskForAutograph)
                    {
                        return false;
                    }
                    SocialInteractionB social = ii as SocialInteractionB;
                    if (social != null)
                    {
                        SocialInteractionB.Definition def = social.InteractionDefinition as SocialInteractionB.Definition;
                        if (def != null)
                        {
                            // Matches the key of the social definition created in
                            // AddAutographSeeker.
                            if (def.Key == "Sign Autograph")
                            {
                                return false;
                            }
                        }
                    }
                }
                // Passing every check still needs a free slot, which the caller tests first.
                return true;
            }

            // Autograph Session delegate (invoked by the reaction broadcaster when Sim enters it:)
            private void OnEnterBroadcaster(Sim s, ReactionBroadcaster broadcaster)
            {
                // Try to bring Sim into Autograph Session if we don't already have our max contingent
                if ((Parent.GetNumSimsCurrentlyInSession() < AutographSessionSituation.MaxSimsInSessionAtAnyOneTime) && FanTest(s))
                {
                    // Route them into the Ask For Autograph interaction (which has to be done in test code sadly, so we just push it clientside so they'll
                    // route there (via Instigator) if they're not there already:
                    Sim.AskForAutographState savedAskState;
                    float savedTimeRemaining;
                    Sim.AskForAutograph afa = null;
                    // A fan interrupted earlier resumes from its saved state and remaining time;
                    // the saved entry is consumed by this call.
                    if (Parent.RetrieveAskForAutographState(s, out savedAskState, out savedTimeRemaining))
                    {
                        afa = Sim.PushAskForAutograph(s, Parent.Autographer, AutographType.ForAutographSession, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior, 1.0f), savedAskState, savedTimeRemaining);
                    }
                    else
                    {
                        // New fans start in WaitingForAutographerToArrive.
                        afa = Sim.PushAskForAutograph(s, Parent.Autographer, AutographType.ForAutographSession, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior, 1.0f), Sim.AskForAutographState.WaitingForAutographerToArrive);
                    }
                    // Links the interaction back to this session before the fan is registered as a
                    // seeker.
                    afa.AutographSessionSituation = Parent;
                    // Registering gives the role, the Sign Autograph social and the custom
                    // interactions; duplicates are ignored.
                    Parent.AddAutographSeeker(s);
                }
                // Else if they didn't, check if we're at the Lot and the Autographer is the one starting the session:
                else if (!Parent.AutographerArrived && (s == Parent.Autographer))
                {
                    // Move onto the AutographSession state:
                    Parent.SetAutographerArrived();
                    // Show a Tns when Autographer Sim actually arrives (enters broadcaster (NOT Lot which includes things like the Multitask Area)):
                    string tns = LocalizeString(Parent.Autographer.IsFemale, "Tns2AutographSessionStarting", new object[] { Parent.Autographer, Parent.RabbitHole, AutographSessionSituation.AutographSessionMaxDurationInHours });
                    // Arrival is handled once: after SetAutographerArrived, later broadcaster
                    // entries by the Autographer do nothing.
                    Parent.Autographer.ShowTNSIfSelectable(tns, StyledNotification.NotificationStyle.kSimTalking, ObjectGuid.InvalidObjectGuid, Parent.Autographer.ObjectId);

                    // Schedule the one-hour-remaining notice, which in turn schedules the session shutdown:
					string alarmName = string.Format("Autograph Session 1 hour remaining - Autographer: {0}", Parent.Autographer);
                    // The first delay is the max duration minus one hour (1 hour with the default
                    // of 2); OnAutographSessionOneHourRemaining then arms the final hour.
                    Parent.AutographSessionTimer = Parent.Autographer.AddAlarm(AutographSessionSituation.kAutographSessionMaxDurationInHours - 1, TimeUnit.Hours, new AlarmTimerCallback(Parent.OnAutographSessionOneHourRemaining), alarmName, AlarmType.DeleteOnReset);
                }
            }
            
			// Client code.
			private void OnAutographerRouteFail(Sim actor, float x)
            {
                // A route failure after arrival is ignored, so only a failure before reaching the
                // broadcaster ends the session.
                if (!Parent.AutographerArrived)
                {
                    Exit();
                }
            }
        }
        #endregion /* Situation States */
    }
}
