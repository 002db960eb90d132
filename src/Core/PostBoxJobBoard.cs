/*
 * Runs a job board object that takes a mailbox's place and hands out opportunities from a daily
 * pool stored on the board itself. Both nested interactions route the sim into a cone in front of
 * the board and reset the pool when a new day has begun. They then either generate a fresh
 * opportunity or reuse one still in mAvailableJobs, moving whatever the sim accepts into
 * mTakenJobs. A papers effect marks the board while jobs remain, alarms restart it on the next
 * day, and returning home clears the pool through the PreReturnHome event.
 */
using System;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;
using Sims3.SimIFace.RouteDestinations;
using Sims3.UI.CAS;


namespace Sims3.Gameplay.Core
{
	public class PostBoxJobBoard : Mailbox, IPostBox, ICannotBeDestroyedByMeteor
	{
		/// <summary>
		/// Used by RouteToCone as the inner and outer radii of the area where the sim may stand.
		/// </summary>
		[TunableComment("Range:  0 - 100  Description:  Min Distance to view board"),Tunable]
		private static float kMinDistanceToCheckBoard = 3f;
		[TunableComment("Range:  0 - 100  Description:  Max Distance to view board"),Tunable]
		private static float kMaxDistanceToCheckBoard = 6f;
		// The arc/cone's angle for finding a suitable spot for a sim that will stand and check the board.
		// Units: Radians
		// Valid range [0, Pi]
		// Initial GPE Default: 3(Pi)/8 
		[Tunable, TunableComment("The arc/cone's angle for finding a suitable spot for a sim that will stand and check the board. Units: Radians. Valid range [0, Pi]. Initial GPE Default: 3(Pi)/8.")]
		private static float kConeAngleInFrontOfBoardToCheck = (3f * (float)Math.PI) / 8;

		private const string kEffectName = "ep1jobboardpapers";
		private const string kChinaBoardModelName = "postBoxJobBoardChina";
		private const string kFranceBoardModelName = "postBoxJobBoardFrance";
		private const string kEgyptBoardModelName = "postBoxJobBoardEgypt";
		private const string kDormBoardModelName = "jobBoardEP09";
		private static readonly string sLocalizationKey = "Sims3/Gameplay/Core/PostBoxJobBoard";

		private static string LocalizePostBoardString (string name, params object[] parameters)
		{
			return Localization.LocalizeString (sLocalizationKey + ":" + name, parameters);
		}

		/// <summary>
		/// Time the current daily pool was started; Ticks of 0 means no pool is active, which
		/// forces a reset on the next check.
		/// </summary>
		private DateAndTime mJobSelectionDay;
		/// <summary>
		/// Opportunities generated today that no sim has yet accepted; they can be offered again in
		/// round-robin order.
		/// </summary>
		private List<OpportunityNames> mAvailableJobs = new List<OpportunityNames> ();
		/// <summary>
		/// Opportunities accepted today; once the count reaches the daily cap, the board reports
		/// itself empty until the pool resets.
		/// </summary>
		private List<OpportunityNames> mTakenJobs = new List<OpportunityNames> ();
		private VisualEffect mVisualEffect;
		private AlarmHandle mRestartEffectAlarmHandle;
		/// <summary>
		/// Round-robin cursor into mAvailableJobs; the start of -1 makes the first scan begin at
		/// index 0.
		/// </summary>
		private int mIndexOfLastChosen = -1;

		public override void OnStartup()
		{
			base.OnStartup();
			WorldName currentWorld = GameUtils.GetCurrentWorld ();
			// Egypt and any unlisted world share the Egypt model, and the University world loads
			// the dorm model from EP9.
			switch (currentWorld) {
			case WorldName.France:
				SetModel (kFranceBoardModelName);
				break;
			case WorldName.China:
				SetModel (kChinaBoardModelName);
				break;
			case WorldName.Egypt:
				SetModel (kEgyptBoardModelName);
				break;
			case WorldName.University:
				SetModel (kDormBoardModelName, ProductVersion.EP9);
				break;
			default:
				SetModel(kEgyptBoardModelName);
				break;
			}

			AddInteraction(CheckTheBoard.Singleton);
			AddInteraction(CheckTheBoardEP9.Singleton);

			// CleanUpJobBoard removes itself from this event, and Dispose also removes it, so the
			// handler is not left attached to a gone board.
			GameStates.PreReturnHome += CleanUpJobBoard;
			// The effect is shown when no pool exists yet or when fewer than the cap have been
			// taken. Only CheckTheBoard's cap is read here.
			if ((mJobSelectionDay.Ticks == 0) || (mTakenJobs.Count < CheckTheBoard.kOpportunitiesPerDay)) {
				StartHelperEffect ();
			}
			if (mJobSelectionDay.Ticks != 0) {
				// Any pending alarm is dropped first, so at most one restart alarm is held.
				if (mRestartEffectAlarmHandle != AlarmHandle.kInvalidHandle) {
					AlarmManager.Global.RemoveAlarm (mRestartEffectAlarmHandle);
					mRestartEffectAlarmHandle = AlarmHandle.kInvalidHandle;
				}

				// Counts hours until the same hour of day the pool began. For example, at hour 20
				// with a pool started at hour 9, 24 - 20 + 9 = 13. At hour 5, 24 - 5 + 9 = 28,
				// which is cut to 4.
				float hours = 24 - SimClock.HoursPassedOfDay + mJobSelectionDay.Hour;
				if (hours > 24f) {
					hours -= 24f;
				}
				mRestartEffectAlarmHandle = AlarmManager.Global.AddAlarm (hours, TimeUnit.Hours, StartHelperEffect, "Restart Job Board effect", AlarmType.NeverPersisted, this);
			}
		}

		/// <summary>
		/// The board cannot be picked up with the hand tool and offers no build/buy interactions.
		/// </summary>
		public override bool HandToolAllowUserPickup()
		{
			return false;
		}
		public override bool HasAnyBuildBuyInteractions()
		{
			return false;
		}

		/// <summary>
		/// The event, the restart alarm and the effect are all released before the base object is
		/// disposed.
		/// </summary>
		public override void Dispose()
		{
			GameStates.PreReturnHome -= CleanUpJobBoard;

			if (mRestartEffectAlarmHandle != AlarmHandle.kInvalidHandle)
			{
				AlarmManager.Global.RemoveAlarm(mRestartEffectAlarmHandle);
				mRestartEffectAlarmHandle = AlarmHandle.kInvalidHandle;
			}
			StopHelperEffect ();
			base.Dispose();
		}
		/// <summary>
		/// Only China and France get a thumbnail of their own model; other worlds use the base
		/// thumbnail.
		/// </summary>
		public override ThumbnailKey GetThumbnailKey()
		{
			WorldName currentWorld = GameUtils.GetCurrentWorld ();
			if (currentWorld == WorldName.China) {
					return new ThumbnailKey (UIUtils.GetModelResourceKey (kChinaBoardModelName), ThumbnailSize.Small);
			}
			else if (currentWorld == WorldName.France) {
				return new ThumbnailKey (UIUtils.GetModelResourceKey (kFranceBoardModelName), ThumbnailSize.Small);
			}
			return base.GetThumbnailKey();
		}

		/// <summary>
		/// Stopping first means mVisualEffect is null afterwards, so each call recreates the
		/// effect, but only when EP1 is installed.
		/// </summary>
		public void StartHelperEffect ()
		{
			StopHelperEffect ();
			if (mVisualEffect == null && GameUtils.IsInstalled (ProductVersion.EP1)) {
				mVisualEffect = VisualEffect.Create (kEffectName);
				mVisualEffect.ParentTo (this, Slot.PostBoxLetters);
				mVisualEffect.Start ();
			}
		}

		public void StopHelperEffect ()
		{
			if (mVisualEffect != null) {
				mVisualEffect.Stop (VisualEffect.TransitionType.HardTransition);
				mVisualEffect.Dispose ();
				mVisualEffect = null;
			}
		}

		/// <summary>
		/// Called when a new daily pool starts. It shows the effect and replaces any pending alarm
		/// with one that shows it again a day later.
		/// </summary>
		private void StartTimer ()
		{
			StartHelperEffect ();
			if (mRestartEffectAlarmHandle != AlarmHandle.kInvalidHandle) {
				AlarmManager.Global.RemoveAlarm (mRestartEffectAlarmHandle);
				mRestartEffectAlarmHandle = AlarmHandle.kInvalidHandle;
			}

			mRestartEffectAlarmHandle = AlarmManager.Global.AddAlarm (1f, TimeUnit.Days, RestarEffect, "Restart Job Board effect", AlarmType.NeverPersisted, this);
		}

		/// <summary>
		/// Alarm callback that shows the effect again, then removes the stored alarm and clears its
		/// handle.
		/// </summary>
		private void RestarEffect ()
		{
			StartHelperEffect ();
			if (mRestartEffectAlarmHandle != AlarmHandle.kInvalidHandle) {
				AlarmManager.Global.RemoveAlarm (mRestartEffectAlarmHandle);
				mRestartEffectAlarmHandle = AlarmHandle.kInvalidHandle;
			}
		}

		/// <summary>
		/// Routes the actor to a spot between the min and max radius inside a cone around the
		/// board's forward vector, facing the cone. The spot is limited to the board's own room and
		/// needs line of sight. Returns whether the route succeeded.
		/// </summary>
		public bool RouteToCone (Sim actor)
		{
			RadialRangeDestination radialRange = new RadialRangeDestination ();
			radialRange.mTargetObject = this;
			radialRange.mCenterPoint = Position;
			radialRange.mConeVector = ForwardVector;
			radialRange.mfConeAngle = kConeAngleInFrontOfBoardToCheck;
			radialRange.mfMinRadius = kMinDistanceToCheckBoard;
			radialRange.mfMaxRadius = kMaxDistanceToCheckBoard;
			radialRange.mFacingPreference = RouteOrientationPreference.TowardsCone;
			radialRange.ScoreFunctionWeights [RouteDestination.ScoreWeight.AngleFromCone] = 1f;

			Route r = actor.CreateRoute ();
			r.AddDestination (radialRange);
			r.SetValidRooms (LotCurrent.LotId, new int[] { RoomId });
			r.SetOption (Route.RouteOption.DoLineOfSight, true);
			r.Plan ();

			return actor.DoRoute (r);
		}

		/// <summary>
		/// Zeroing Ticks makes the next check start a fresh pool; it also unsubscribes, so cleanup
		/// runs once per subscription.
		/// </summary>
		private void CleanUpJobBoard ()
		{
			GameStates.PreReturnHome -= CleanUpJobBoard;
			mJobSelectionDay.Ticks = 0L;

			mAvailableJobs.Clear ();
			mTakenJobs.Clear ();
		}
		/// <summary>
		/// General job board interaction; it gives a standard opportunity of any category.
		/// </summary>
		private sealed class CheckTheBoard : Interaction<Sim, PostBoxJobBoard>
		{
			/// <summary>
			/// OnStartup also reads this cap to decide whether the effect is shown.
			/// </summary>
			[Tunable, TunableComment("Range: Integer.  Description:  Number of unique opportunities the job board gives per day.")]
			public static int kOpportunitiesPerDay = 5;

			[TunableComment("Description:  When the sim wanders they will walk at least this far"), Tunable]
			private static float kMinWanderDistance = 2f;
			[TunableComment("Description:  Maximum distance the sim will walk when they wander"), Tunable]
			private static float kMaxWanderDistance = 5f;

			public static readonly InteractionDefinition Singleton = new Definition ();

			private const string sLocalizationKey = "Gameplay/Core/PostBoxJobBoard/CheckTheBoard";

			private static string LocalizeString (bool isFemale, string name, params object[] parameters)
			{
				return Localization.LocalizeString (isFemale, sLocalizationKey + ":" + name, parameters);
			}

			/// <summary>
			/// If routing fails, it returns false before StandardEntry, so nothing on the board
			/// changes.
			/// </summary>
			protected override bool Run()
			{
				if (Target.RouteToCone(Actor))
				{
					StandardEntry();
					BeginCommodityUpdates();
					// A pool is reset when none exists, when the weekday differs, or when a full
					// day has passed. The last case catches the same weekday a week later, for
					// example a Monday pool checked the next Monday.
					if ((Target.mJobSelectionDay.Ticks == 0) || (SimClock.CurrentDayOfWeek != Target.mJobSelectionDay.DayOfWeek) || (SimClock.ElapsedTime(TimeUnit.Days, Target.mJobSelectionDay) >= 1))
					{
						Target.mAvailableJobs.Clear();
						Target.mTakenJobs.Clear();
						Target.mJobSelectionDay = SimClock.CurrentTime();
						Target.StartTimer();
					}
					Actor.PlaySoloAnimation("a2o_postBoxJobBoard_checkBoard_x", true);
					EndCommodityUpdates(true);
					Tutorialette.TriggerLesson(Lessons.QuestTracker, Actor);
					// Only user-directed runs that may open a dialog hand out a job; autonomous or
					// blocked runs just wander.
					if (!Autonomous && UIUtils.IsOkayToStartModalDialog())
					{
						OpportunityNames job = OpportunityNames.Undefined;
						if (Target.mTakenJobs.Count >= CheckTheBoard.kOpportunitiesPerDay)
						{
							Actor.ShowTNSIfSelectable (LocalizeString(Actor.IsFemale, "JobBoardEmptyTNS"), StyledNotification.NotificationStyle.kGameMessageNegative);
						}
						else
						{
							bool addedNewJob = false;
							// New opportunities are generated only while generated plus taken stay
							// under the cap. With a cap of 5, 2 available and 3 taken, nothing new
							// is generated and an existing job is reused.
							if (Target.mAvailableJobs.Count + Target.mTakenJobs.Count < CheckTheBoard.kOpportunitiesPerDay)
							{
								Opportunity opportunity = OpportunityManager.GetRandomOpportunityForSim(Actor, OpportunityAvailability.Standard, Target.mAvailableJobs);
								if (opportunity != null)
								{
									Target.mAvailableJobs.Add(opportunity.Guid);
									Target.mIndexOfLastChosen = Target.mAvailableJobs.Count - 1;
									// addedNewJob is set even if the sim rejects the job, so this
									// run skips reuse; the job stays listed for later.
									if (Actor.OpportunityManager.AddOpportunityNow(opportunity.Guid, true, false))
									{
										job = opportunity.Guid;
									}
									addedNewJob = true;
								}
							}
							if (!addedNewJob)
							{
								OpportunityNames guid = OpportunityNames.Undefined;
								int count = Target.mAvailableJobs.Count;
								if (count > 0)
								{
									// The scan starts after the last chosen entry and wraps
									// around. With count 3 and last index 1, it checks 2, 0, 1.
									// The first entry the actor can take wins.
									int startIndex = (Target.mIndexOfLastChosen + 1) % count;
									for (int i = 0; i < Target.mAvailableJobs.Count; i++)
									{
										int index = (i + startIndex) % count;
										OpportunityNames name = Target.mAvailableJobs[index];
										if (Actor.OpportunityManager.IsOpportunityAvailable(name))
										{
											guid = name;
											Target.mIndexOfLastChosen = index;
											break;
										}
									}
								}
								if (guid != OpportunityNames.Undefined)
								{
									if (Actor.OpportunityManager.AddOpportunityNow(guid, true, false))
									{
										job = guid;
									}
								}
								else
								{
									// Nothing on the list is available to this actor, so a
									// notification is shown instead.
									Actor.ShowTNSIfSelectable (LocalizeString(Actor.IsFemale, "NoValidOppsTNS", new object[] { Actor }), StyledNotification.NotificationStyle.kSystemMessage, Target.ObjectId, Actor.ObjectId);
								}
							}
							// The accepted job moves from available to taken and the cursor goes
							// back to 0. Reaching the cap stops the effect.
							if (job != OpportunityNames.Undefined)
							{
								Target.mIndexOfLastChosen = 0;
								Target.mAvailableJobs.Remove(job);
								Target.mTakenJobs.Add(job);
								if (Target.mTakenJobs.Count >= CheckTheBoard.kOpportunitiesPerDay)
								{
									Target.StopHelperEffect();
								}
							}
						}
					}
					else
					{
						Actor.Wander(kMinWanderDistance, CheckTheBoard.kMaxWanderDistance, false);
					}
					StandardExit();
					return true;
				}
				return false;
			}

			private sealed class Definition : InteractionDefinition<Sim, PostBoxJobBoard, CheckTheBoard>
			{
				/// <summary>
				/// For user-directed runs, a robot sim whose trait chip manager lacks element 11 is
				/// greyed out. A sim that already holds an opportunity for this world is also
				/// greyed out. The interaction needs EP1 in every case.
				/// </summary>
				protected override bool Test(Sim a, PostBoxJobBoard target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (!isAutonomous && a.IsEP11Bot)
					{
						if (a.SimDescription.TraitChipManager != null)
						{
							if (!a.SimDescription.TraitChipManager.HasElement(11ul))
							{
								greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback (Localization.LocalizeString (a.IsFemale, "Ui/Tooltip/HUD/Navigation:RobotOpportunityDisallowed", new object[0]));
								return false;
							}
						}
					}
					if (!isAutonomous && (a.OpportunityManager.HasOpportunity(GameUtils.GetCurrentWorld())))
					{
						greyedOutTooltipCallback = delegate {
							return LocalizeString (a.IsFemale, "HasOpportunityTooltip", new object[] { a });
						}
						;
						return false;
					}
					if (!GameUtils.IsInstalled(ProductVersion.EP1))
					{
						return false;
					}
					return true;
				}
			}
		}

		/// <summary>
		/// University version of the board check. It follows the same pool flow but plays a state
		/// machine animation and limits both the random pick and reuse to the category of the menu
		/// entry chosen.
		/// </summary>
		private sealed class CheckTheBoardEP9 : Interaction<Sim, PostBoxJobBoard>
		{
			[Tunable, TunableComment("Range: Integer.  Description:  Number of unique opportunities the job board gives per day.")]
			public static int kOpportunitiesPerDay = 5;
			public static readonly InteractionDefinition Singleton = new Definition ();

			[TunableComment("Description:  When the sim wanders they will walk at least this far"), Tunable]
			private static float kMinWanderDistance = 2f;
			[TunableComment("Description:  Maximum distance the sim will walk when they wander"), Tunable]
			private static float kMaxWanderDistance = 5f;

			private const string sLocalizationKey = "Gameplay/Core/PostBoxJobBoard/CheckTheBoardEP9";

			private static string LocalizeString (bool isFemale, string name, params object[] parameters)
			{
				return Localization.LocalizeString (isFemale, sLocalizationKey + ":" + name, parameters);
			}

			protected override bool Run ()
			{
				if (Target.RouteToCone (Actor)) {
					StandardEntry ();
					BeginCommodityUpdates ();
					if ((Target.mJobSelectionDay.Ticks == 0) || (SimClock.CurrentDayOfWeek != Target.mJobSelectionDay.DayOfWeek) || (SimClock.ElapsedTime (TimeUnit.Days, Target.mJobSelectionDay) >= 1)) {
						Target.mAvailableJobs.Clear ();
						Target.mTakenJobs.Clear ();
						Target.mJobSelectionDay = SimClock.CurrentTime ();
						Target.StartTimer ();
					}
					EnterStateMachine("JobBoard", "Enter", "x");
					base.SetActor("jobBoard", Target);
					AnimateSim("Exit");
					EndCommodityUpdates (true);

					// The chosen menu entry's Definition carries mOppName, the category used below
					// for both generating and reusing jobs.
					Definition definition = InteractionDefinition as Definition;

					if (!Autonomous && UIUtils.IsOkayToStartModalDialog ()) {
						OpportunityNames job = OpportunityNames.Undefined;
						if (Target.mTakenJobs.Count >= CheckTheBoardEP9.kOpportunitiesPerDay) {
							Actor.ShowTNSIfSelectable (LocalizeString (Actor.IsFemale, "JobBoardEmptyTNSEP9"), StyledNotification.NotificationStyle.kGameMessageNegative);
						}
						else {
							bool addedNewJob = false;
							if (Target.mAvailableJobs.Count + Target.mTakenJobs.Count < CheckTheBoardEP9.kOpportunitiesPerDay) {
								// Draws with LessMoney availability, unlike the Standard draw of
								// CheckTheBoard, and passes the entry's category.
								Opportunity opportunity = OpportunityManager.GetRandomOpportunityForSim (Actor, OpportunityAvailability.LessMoney, Target.mAvailableJobs, definition.mOppName);
								if (opportunity != null) {
									Target.mAvailableJobs.Add (opportunity.Guid);
									Target.mIndexOfLastChosen = Target.mAvailableJobs.Count - 1;
									if (Actor.OpportunityManager.AddOpportunityNow (opportunity.Guid, true, false)) {
										job = opportunity.Guid;
									}
									addedNewJob = true;
								}
							}
							if (!addedNewJob) {
								OpportunityNames guid = OpportunityNames.Undefined;
								int count = Target.mAvailableJobs.Count;
								if (count > 0) {
									int startIndex = (Target.mIndexOfLastChosen + 1) % count;
									for (int i = 0; i < Target.mAvailableJobs.Count; i++) {
										int index = (i + startIndex) % count;
										OpportunityNames name = Target.mAvailableJobs [index];
										// Reuse also needs the listed job to match this entry's
										// category, so jobs of other categories in the shared pool
										// are skipped.
										if (Actor.OpportunityManager.IsOpportunityAvailable (name) && Actor.OpportunityManager.IsOpportunityCategory (name, definition.mOppName)) {
											guid = name;
											Target.mIndexOfLastChosen = index;
											break;
										}
									}
								}
								if (guid != OpportunityNames.Undefined) {
									if (Actor.OpportunityManager.AddOpportunityNow (guid, true, false)) {
										job = guid;
									}
								} else {
									Actor.ShowTNSIfSelectable (LocalizeString (Actor.IsFemale, "NoValidOppsTNS", new object[] { Actor }), StyledNotification.NotificationStyle.kSystemMessage, Target.ObjectId, Actor.ObjectId);
								}
							}
							if (job != OpportunityNames.Undefined) {
								Target.mIndexOfLastChosen = 0;
								Target.mAvailableJobs.Remove (job);
								Target.mTakenJobs.Add (job);
								if (Target.mTakenJobs.Count >= CheckTheBoardEP9.kOpportunitiesPerDay) {
									Target.StopHelperEffect ();
								}
							}
						}
					} else {
						Actor.Wander (kMinWanderDistance, CheckTheBoardEP9.kMaxWanderDistance, false);
					}
					StandardExit ();
					return true;
				}
				return false;
			}

			private sealed class Definition : InteractionDefinition<Sim, PostBoxJobBoard, CheckTheBoardEP9>
			{
				/// <summary>
				/// The Singleton keeps the default category of None; entries built in
				/// AddInteractions each carry a real category.
				/// </summary>
				public OpportunityCategory mOppName = OpportunityCategory.None;
				public string[] MenuPath;
				public string MenuText = string.Empty;

				public Definition ()
				{
				}

				public Definition (string text, string path, OpportunityCategory oppName)
				{
					MenuText = text;
					MenuPath = new string[] { path };
					mOppName = oppName;
				}

				/// <summary>
				/// Every entry appears under one localized submenu label with an ellipsis.
				/// </summary>
				public override string[] GetPath(bool isFemale)
				{
					return new string[] { Localization.LocalizeString ("Gameplay/Abstracts/ScriptObject/CheckTheBoardEP9:InteractionName") + Localization.Ellipsis };
				}
				/// <summary>
				/// Expands the single definition into three menu entries, one each for dares,
				/// social groups and day jobs.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, PostBoxJobBoard target, List<InteractionObjectPair> results)
				{
					results.Add(new InteractionObjectPair(new Definition("Dare", "CheckBoards", OpportunityCategory.Dare), iop.Target));
					results.Add(new InteractionObjectPair(new Definition("SocialGroup", "CheckBoards", OpportunityCategory.SocialGroup), iop.Target));
					results.Add(new InteractionObjectPair(new Definition("DayJob", "CheckBoards", OpportunityCategory.DayJob), iop.Target));
				}
				/// <summary>
				/// MenuText picks the localized entry name, for example "DayJob".
				/// </summary>
				protected override string GetInteractionName(Sim a, PostBoxJobBoard target, InteractionObjectPair interaction)
				{
					return Localization.LocalizeString ("Gameplay/Objects/PostBoxJobBoard:" + MenuText);
				}
				/// <summary>
				/// Autonomous use by selectable sims is blocked. The user is greyed out when the
				/// sim already has an opportunity of this category. The check is offered only in
				/// the University world.
				/// </summary>
				protected override bool Test(Sim a, PostBoxJobBoard target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (isAutonomous && a.IsSelectable)
					{
						return false;
					}
					if (!isAutonomous && (a.OpportunityManager.HasOpportunity(mOppName)))
					{
						greyedOutTooltipCallback = delegate
						{
							return LocalizeString (a.IsFemale, "HasOpportunityTooltip", new object[] { a });
						}
						;
						return false;
					}
					if (!GameUtils.IsUniversityWorld())
					{
						return false;
					}
					return true;
				}
			}
		}
	}
}
