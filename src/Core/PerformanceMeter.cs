/*
 * Tracks and displays how well a Sim in a performance career is doing during a gig, as a progress
 * value held in 0..1 on a meter object the Sim refers to. ShowPerformanceMeter creates the meter
 * on first use and seeds its bonuses from skill level, career level and venue. The static entry
 * points (AddPerformanceProgress, FlatPerformanceMeterModifier, UpdatePerformanceMeter,
 * UpdateProgress) compute a new value and pass it to Update. Update clamps it, folds it into a
 * running average, picks a "liquid" geometry state and pulse effects, may show a low-score
 * notification once, and re-arms an alarm that fades the meter out. At the end of a gig QueryScore
 * grades the running average, and HidePerformanceMeter or CleanupPerformanceMeter destroy the
 * meter and clear the Sim's reference.
 */
using System;
using System.Collections;			// Hastables
using Sims3.UI;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.UI.Controller;
using Sims3;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay;
using Sims3.Gameplay.Rewards;

namespace Sims3.Gameplay.Core
{
	///
	/// Performance Meter Object used for showing the performance meter
	///
	public class PerformanceMeter : GameObject, INotHauntable
	{

		#region Constants and Tuning values
		// Constants

		public const int NUMGEOSTATES = 20;
		/// <summary>
		/// Grades in rising order. QueryScoreForSim casts a threshold index from 0 to 4 straight to
		/// this enum, so the order of the first five members matters. Pass and HitNumPieces share
		/// Standard's value.
		/// </summary>
		public enum PerformanceResult : byte
		{
			Poor,
			Standard,
			Great,
			Excellent,
			Legendary,
			Pass = Standard,
			HitNumPieces = Standard
		}

		// Tuning
		[Tunable]
		[TunableCommentAttribute("Factor by which additive bonus is reduced for repeating an interaction")]
		static private float kRepeatBonus = 0.5f;
		/// <summary>
		/// For each sim minute since the meter's last update, this amount is subtracted from a
		/// trick's gain in AddPerformanceProgress. With 0.001, a trick ten minutes after the
		/// previous update loses 0.01 before the autonomous multiplier applies.
		/// </summary>
		[TunableCommentAttribute("Rate at which to decay PM per 'x' ticks")]
		[Tunable]
		static private float kDecayRate = 0.001f;
		[Tunable]
		[TunableCommentAttribute("Number of sim seconds at which scoring is sampled for calculating performance result")]
		public static int kSampleRate = 10;

		/// <summary>
		/// QueryScoreForSim reads only entries 1 to 4. An average strictly above entry i+1 lifts
		/// the result past grade i, and entry 0 is never read.
		/// </summary>
		[TunableCommentAttribute("Range 0-1: Threshold of Score needed to get for Performance - poor,standard,great,excellent and Legendary")]
		[Tunable]
		public static float[] kSkillScoreThresholdPerformer = { .20f, .40f, .60f, .70f, .80f };

		[TunableCommentAttribute("Range 0-1: Threshold of Score needed to get for Entertainer - poor,standard,great,excellent and Legendary")]
		[Tunable]
		public static float[] kSkillScoreThresholdEntertainer = { .20f, .40f, .60f, .70f, .80f };

		[TunableCommentAttribute("Range 0-1: Threshold of Score needed to get for Magic - poor,standard,great,excellent and Legendary")]
		[Tunable]
		public static float[] kSkillScoreThresholdMagic = { .20f, .40f, .60f, .70f, .80f };

		/// <summary>
		/// ShowPerformanceMeter indexes this by the Sim's skill level, so it needs an entry for
		/// every level the skill can reach. The value scales each trick's additive progress as an
		/// extra share on top of the base amount.
		/// </summary>
		[Tunable]
		[TunableCommentAttribute("Range 0-1: PMO score multiplier for the Performer")]
		public static float[] kSkillMultiplierPerformer = { 0.25f, 0.25f, 0.25f, 0.25f, 0.25f, 0.25f, 0.25f, 0.25f, 0.25f, 0.25f, 0.25f };

		[TunableCommentAttribute("Range 0-1: PMO score multiplier for the Entertainer")]
		[Tunable]
		public static float[] kSkillMultiplierEntertainer = { .25f, .25f, .25f, .25f, .25f, .25f, .25f, .25f, .25f, .25f, .25f };

		[Tunable]
		[TunableCommentAttribute("Range 0-1: PMO score multiplier for the Magic")]
		public static float[] kSkillMultiplierMagic = { 0.25f, 0.25f, 0.25f, 0.25f, 0.25f, 0.25f, 0.25f, 0.25f, 0.25f, 0.25f, 0.25f };

		/// <summary>
		/// ShowPerformanceMeter indexes this by career level and adds it once to the starting
		/// progress of a gig, not to each trick.
		/// </summary>
		[TunableCommentAttribute("Range 0-1: Starting Flat pmo score additive for the Performer based on career level. Levels 0-10")]
		[Tunable]
		public static float[] kCareerLevelPerformerInitial = { .25f, .25f, .25f, .25f, .25f, .25f, .25f, .25f, .25f, .25f, .25f };

		[Tunable]
		[TunableCommentAttribute("Range 0-1: Starting Flat PMO additive for the Entertainer based on career level Levels 0-10")]
		public static float[] kCareerLevelEntertainerInitial = { .25f, .25f, .25f, .25f, .25f, .25f, .25f, .25f, .25f, .25f, .25f };

		[Tunable]
		[TunableCommentAttribute("Range 0-1: Starting Flat PMO score additive for the Magician based on career level Levels 0-10")]
		public static float[] kCareerLevelMagicInitial = { .25f, .25f, .25f, .25f, .25f, .25f, .25f, .25f, .25f, .25f, .25f };

		/// <summary>
		/// Scales the whole change of an autonomous trick, decay term included. With 0.05, a change
		/// that would add 0.1 adds 0.005.
		/// </summary>
		[Tunable]
		[TunableCommentAttribute("Range 0-1: Multiplier de-bonus for interactions that are autonomously fired")]
		public static float kDebonusForAutonomousInteractions = .05f;

		[TunableCommentAttribute("Range 0-1: Rate of catchup on the performance meter interpolation. Lower values make it catch up slower")]
		[Tunable]
		public static float kRateOfChange = 0.05f;

		[Tunable]
		[TunableCommentAttribute("Range 0-1: Minimum value at which performance meter changes take multiple frames")]
		public static float kClampPerformanceMeterChange = 0.05f;

		/// <summary>
		/// SkillMap reads four entries: performer, entertainer, magic, and any other skill. The
		/// meter fades out after this many sim minutes without an Update.
		/// </summary>
		[TunableCommentAttribute("Time for which to display the performance meter. Unit: Sim Minutes")]
		[Tunable]
		public static uint[] kShowPerformanceMeterTime = { 5, 5, 5, 5 };

		/// <summary>
		/// Counted from the performance start that ShowPerformanceMeter records. The check runs
		/// once, in the first Update at or after this point.
		/// </summary>
		[TunableCommentAttribute("Time to test performance for doing poorly TNS. Unit: Sim Minutes")]
		[Tunable]
		public static uint kShowPerformanceTNSTime = 90;

		/// <summary>
		/// Bounds of the four bands used by AudienceReaction. Band i lies between entries i-1 and
		/// i, both excluded, so a value exactly on a bound belongs to no band.
		/// </summary>
		[TunableCommentAttribute("Value of meter at which Audience reaction changes to the next level. Total of five values for four levels starting with 0 ending on 1 always.Range 0-1")]
		[Tunable]
		public static float[] kAudienceReactionThresholds = { 0.0f, 0.25f, 0.5f, 0.75f, 1.0f };

		/// <summary>
		/// AddPerformanceProgress applies this to the Sim's whole new progress, not only to the
		/// change.
		/// </summary>
		[TunableCommentAttribute("Additional bonus added for having bought the Engaging Trait from lifetime rewards. 0 - 1")]
		[Tunable]
		public static float kEngagingBonus = 0.05f;

		/// <summary>
		/// Used twice in AddPerformanceProgress: as the chance that a negative change is dropped,
		/// and, as one minus this value, as the chance that a repeated trick escapes the repeat
		/// penalty.
		/// </summary>
		[TunableCommentAttribute("Chance that mistakes or negative updates to Performance meter are ignored. Range: 0 - 1")]
		[Tunable]
		public static float kNaturalPerformanceChance = 0.5f; 

		[Tunable]
		[TunableCommentAttribute("When the meter goes down it goes down a x% less. When the meter goes up it goes up a x% more than normal")]
		public static float kNaturalPerformancePercentModifier = 25.0f;

		/// <summary>
		/// GetVenueTuning reads these in the order of the gig jobs it lists; any other job gets no
		/// bonus.
		/// </summary>
		[Tunable]
		[TunableCommentAttribute("Venue bonus for GigHome, GigPark, GigBistro, GigHangout, GigPrivate, GigBigShow, respectively.Range 0-1")]
		public static float[] kVenueBonusTuning = { 0.10f, 0.15f, 0.20f, 0.25f, 0.30f, 0.35f };

		/// <summary>
		/// While true, each Update shows a debug notification with the progress, the geometry state
		/// and the average.
		/// </summary>
		static bool mDebubCheat = false;
		/// <summary>
		/// A negative value means no override. A value of zero or more replaces the next trick's
		/// computed progress in AddPerformanceProgress and is then reset to -1, so it applies once.
		/// </summary>
		static float mDebubCheatValue = -1;
		/// <summary>
		/// Visibility needs this flag to be true and the Sim to be selectable, for unhiding, fading
		/// in and pulse effects alike.
		/// </summary>
		static bool mTogglePMMeter = false;

		#endregion Constants and Tuning values

		#region Properties
		// Properties
		public static bool DebubCheatToggle
		{
			get { return mDebubCheat; }
			set { mDebubCheat = value; }
		}

		public static float DebugPMValue
		{
			get { return mDebubCheatValue; }
			set { mDebubCheatValue = value; }
		}
		public static bool PMToggleFlag
		{
			get { return mTogglePMMeter; }
			set { mTogglePMMeter = value; }
		}
		#endregion Properties

		#region Member Variables
		// Member variables
		AlarmHandle mUpdateHandler = AlarmHandle.kInvalidHandle;
		/// <summary>
		/// Alarm that fades the meter out. Update removes and re-adds it on each call, and
		/// SetMeterToInvisible and HideMeter remove it.
		/// </summary>
		AlarmHandle mShowPerformancemeter = AlarmHandle.kInvalidHandle;
		/// <summary>
		/// Last trick passed to AddPerformanceProgress, compared to spot a repeat. Starting at -1
		/// keeps the first trick from counting as a repeat unless a trick has that value.
		/// </summary>
		PerformanceTricks mLastInteractionName = (PerformanceTricks)(-1);

		/// <summary>
		/// State machine acquired in ShowMeter to play the open state. HideMeter requests its exit
		/// state before destroying the object.
		/// </summary>
		private StateMachineClient mSmc;

		private Sim mSim;

		/// <summary>
		/// Stage the Sim performs on. It receives trick notifications and audience reaction events.
		/// </summary>
		public IShowController mShowController = null;

		/// <summary>
		/// Keyed by SkillNames, with entries for the three performance skills only. Readers cast
		/// the looked-up value to float[].
		/// </summary>
		private Hashtable SkillTuningLookUp = new Hashtable();
		private Hashtable SkillTuningLookUpInit = new Hashtable();
		private Hashtable SkillScoringTuningLookUp = new Hashtable();

		/// <summary>
		/// Interaction current when the meter was shown. CleanupPerformanceMeter destroys the meter
		/// only for this interaction.
		/// </summary>
		private InteractionInstance mOwnerInteraction = null;

		#endregion Member Variables

		#region Constructor and Dispose
		// Constructor and Dispose

		public PerformanceMeter()
		{
			// Populate the skill-specific multiplier look-up tables
			SkillTuningLookUp.Add(SkillNames.PerformanceArtist, kSkillMultiplierPerformer);
			SkillTuningLookUp.Add(SkillNames.Entertainer, kSkillMultiplierEntertainer);
			SkillTuningLookUp.Add(SkillNames.Magic, kSkillMultiplierMagic);

			// Populate the career level multiplier look-up tables
			SkillTuningLookUpInit.Add(SkillNames.PerformanceArtist, kCareerLevelPerformerInitial);
			SkillTuningLookUpInit.Add(SkillNames.Entertainer, kCareerLevelEntertainerInitial);
			SkillTuningLookUpInit.Add(SkillNames.Magic, kCareerLevelMagicInitial);

			// Populate the skill-specific scoring threshold look-up tables
			SkillScoringTuningLookUp.Add(SkillNames.PerformanceArtist, kSkillScoreThresholdPerformer);
			SkillScoringTuningLookUp.Add(SkillNames.Entertainer, kSkillScoreThresholdEntertainer);
			SkillScoringTuningLookUp.Add(SkillNames.Magic, kSkillScoreThresholdMagic);

		}
		#endregion Constructor and Dispose

		/// <summary>
		/// Drops the Sim reference before base disposal.
		/// </summary>
		public override void Dispose()
		{
			mSim = null;
			base.Dispose();
		}



		/// <summary>
		/// Meter value, kept in 0..1 by Update. AudienceReaction treats it as the old value, so it
		/// must be read before Update overwrites it.
		/// </summary>
		private float mCurrentProgress = 0.0f;

		/// <summary>
		/// Shares taken from the tuning arrays when the meter is created. The skill one scales
		/// trick gains, the career one is added to the starting progress, and the venue one scales
		/// both.
		/// </summary>
		private float mSkillBonus;
		private float mCareerlevelBonus;
		private float mVenueBonus;

		/// <summary>
		/// Running mean of every value passed through Update, with mNumSamples as its count.
		/// QueryScoreForSim grades this mean, not the current value.
		/// </summary>
		private float mAverageScore = 0;
		private int mNumSamples = 0;

		private SkillNames mCurrentSkill;

		private DateAndTime mTimeOfLastInteraction;
		private DateAndTime mTimeOfPerformanceStart;

		/// <summary>
		/// Set once the low-score check in Update has run. ShowPerformanceMeter clears it so the
		/// check can run again.
		/// </summary>
		private bool mPerformingBadlyTested = false;

		/// <summary>
		/// Shows or restarts the meter for a gig, and does nothing without a performance career or
		/// a show controller. A meter is created only when the Sim has none, so its bonuses keep
		/// the values chosen then. The starting progress, average and start time are reset on every
		/// call.
		/// </summary>
		public static void ShowPerformanceMeter(Sim sim, IShowController showController, float currentProgress, JobId currentJob)
		{
			if ((null == sim.OccupationAsPerformanceCareer) || (showController == null))
				return;

			SkillNames skillName = sim.OccupationAsPerformanceCareer.GetAssociatedSkill();

			// Add the skill to the list so I can use it
			sim.SkillManager.AddElement(skillName);
			int skillLevel = sim.SkillManager.GetSkillLevel(skillName);

			if (sim.PerformanceMeter == null)
			{
				PerformanceMeter performanceMeter = GlobalFunctions.CreateObject("PerformanceMeter", ProductVersion.EP6) as PerformanceMeter;
				float[] SkillMultiplierTuning = (float[])performanceMeter.SkillTuningLookUp[skillName];
				float[] SkillLevelInitialValueTuning = (float[])performanceMeter.SkillTuningLookUpInit[skillName];
				performanceMeter.mSkillBonus = SkillMultiplierTuning[skillLevel];
				performanceMeter.mCareerlevelBonus = SkillLevelInitialValueTuning[sim.OccupationAsPerformanceCareer.Level];


				performanceMeter.mVenueBonus = GetVenueTuning(currentJob);

				performanceMeter.mCurrentSkill = skillName;
				performanceMeter.mShowController = showController;

				// Assigned before ShowMeter, which starts the state machine only when the Sim
				// already refers to a meter.
				sim.PerformanceMeter = performanceMeter;
				performanceMeter.ShowMeter(sim);

				// Hidden unless the toggle is on and the Sim is selectable. NPC meters still track
				// scores but are not drawn.
				if (mTogglePMMeter &&
				    sim.IsSelectable)
				{
					sim.PerformanceMeter.SetHiddenFlags(HiddenFlags.None);
				}
				else
				{
					sim.PerformanceMeter.SetHiddenFlags(HiddenFlags.Everything);
				}
			}

			// Starting value is the progress passed in, plus the career bonus, plus the progress
			// times the venue bonus. Example: 0.3 with career bonus 0.25 at GigBistro (0.20) gives
			// 0.3 + 0.25 + 0.06 = 0.61.
			sim.PerformanceMeter.mCurrentProgress = currentProgress + sim.PerformanceMeter.mCareerlevelBonus +
												  currentProgress * sim.PerformanceMeter.mVenueBonus;

			// Seeds the average with one sample. The Update below adds a second sample of the
			// clamped value, so for 0.61 the average stays 0.61.
			sim.PerformanceMeter.mAverageScore = sim.PerformanceMeter.mCurrentProgress;
			sim.PerformanceMeter.mNumSamples = 1;
			
			sim.PerformanceMeter.Update(sim.PerformanceMeter.mCurrentProgress);

			// Set after the Update above, so on a fresh meter the start is still unset and that
			// Update skips the low-score check. Clearing the flag next lets the check run anew for
			// this performance.
			sim.PerformanceMeter.mTimeOfPerformanceStart = SimClock.CurrentTime();
			sim.PerformanceMeter.mPerformingBadlyTested = false;
		}

		/// <summary>
		/// Maps a gig job to its slot in kVenueBonusTuning. Any other job returns 0, so no venue
		/// bonus applies.
		/// </summary>
		public static float GetVenueTuning(JobId currJob)
		{
			switch (currJob)
			{
				case JobId.GigHome:
					return kVenueBonusTuning[0];
				case JobId.GigPark:
					return kVenueBonusTuning[1];
				case JobId.GigBistro:
					return kVenueBonusTuning[2];
				case JobId.GigHangout:
					return kVenueBonusTuning[3];
				case JobId.GigPrivate:
					return kVenueBonusTuning[4];
				case JobId.GigBigShow:
					return kVenueBonusTuning[5];
				default:
					return 0;
			}
		}

		// Does not update if Performance meter is visible if Sim is NPC
		static public void UpdatePerformanceMeter(Sim sim, float currentProgress)
		{
			UpdatePerformanceMeter(sim, currentProgress, false);
		}

		// Does not update if Performance meter is visible if Sim is NPC
		static public void UpdatePerformanceMeter(Sim sim, float currentProgress, bool updateEvenIfNPC)
		{
			// Passing true lets an NPC's meter move too. The base call then does nothing for a Sim
			// without a meter.
			if (updateEvenIfNPC || sim.IsNPC==false) 
			{
				UpdatePerformanceMeterBase(sim, currentProgress);
			}
		}
		/// <summary>
		/// Applies the value without any NPC check.
		/// </summary>
		static public void UpdatePerformanceMeterBase(Sim sim, float currentProgress)
		{
			if (null == sim.PerformanceMeter)
				return;
			sim.PerformanceMeter.Update(currentProgress );
		}

		/// <summary>
		/// Destroys the meter and clears the Sim's reference, so later calls for this Sim take
		/// their no-meter paths until ShowPerformanceMeter runs again.
		/// </summary>
		static public void HidePerformanceMeter(Sim sim, bool playFilledEffect)
		{
			if (null != sim.PerformanceMeter)
			{
				sim.PerformanceMeter.HideMeter(playFilledEffect);
				sim.PerformanceMeter = null;
			}
		}

		public static void CleanupPerformanceMeter(Sim sim, InteractionInstance instBeingCleaned)
		{
			if (sim == null) return;

			// Performance meter needs to be removed only if it was started by instBeingCleaned. Else we end up with two relevant performance meters
			PerformanceMeter performanceMeter = sim.PerformanceMeter;
			if (performanceMeter == null) return;

			// The comparison is by reference to the interaction recorded in ShowMeter. For any
			// other interaction the meter keeps running.
			if (performanceMeter.mOwnerInteraction == instBeingCleaned)
			{
				performanceMeter.HideMeter(false);
				sim.PerformanceMeter = null;
			}
		}

		/// <summary>
		/// Records the owning interaction and the Sim, and opens the meter's state machine.
		/// </summary>
		private void ShowMeter(Sim sim)
		{
			mOwnerInteraction = sim.CurrentInteraction;

			if (sim.PerformanceMeter != null)
			{
				mSmc = StateMachineClient.Acquire(sim, "PerformanceMeter");
				mSmc.SetActor("x", sim);
				mSmc.SetActor("PerformanceMeter", sim.PerformanceMeter);
				mSmc.EnterState("PerformanceMeter", "Enter");
				mSmc.RequestState(false, "PerformanceMeter", "Open");				
			}

			mSim = sim;
		}

		/// <summary>
		/// Visibility changes only through fades. Hiding always fades out; showing fades in only
		/// when the toggle is on and the Sim is selectable.
		/// </summary>
		public static void SetVisblility(Sim sim, bool toggle)
		{
			// toggle true == invisible
			// toggle false == visible
			if (toggle)
			{
				sim.PerformanceMeter.FadeOut();
			}
			else
			{
				if (mTogglePMMeter && sim.IsSelectable)
				{
					sim.PerformanceMeter.FadeIn();
				}
			}

		}

		/// <summary>
		/// Alarm callback set by Update. It fades the meter out and clears the handle but keeps the
		/// object, so a later Update can bring the meter back.
		/// </summary>
		public void SetMeterToInvisible()
		{
			SetVisblility(mSim, true);
			RemoveAlarm(mShowPerformancemeter);
			mShowPerformancemeter = AlarmHandle.kInvalidHandle;

		}

		/// <summary>
		/// Cancels the fade alarm, plays the exit state if the state machine is still valid, then
		/// destroys the object. Callers clear the Sim's reference themselves.
		/// </summary>
		public void HideMeter(bool playFilledEffect)
		{
			RemoveAlarm(mShowPerformancemeter);
			if (mSmc.IsValid)
			{
				mSmc.RequestState(false, "PerformanceMeter", "Exit");
			}
			Destroy();
		}


		/// <summary>
		/// Without a meter the gig is graded Standard.
		/// </summary>
		public static PerformanceResult QueryScore(Sim sim)
		{
			if (sim.PerformanceMeter != null)
			{
				return sim.PerformanceMeter.QueryScoreForSim();
			}
			return PerformanceResult.Standard;
		}

		/// <summary>
		/// Every sample in the average carries equal weight, including the seeded starting value,
		/// so an early high or low start counts for the whole gig.
		/// </summary>
		public PerformanceResult QueryScoreForSim()
		{
			// Use Average score as that's a smarter measure for the end of the gig
			float sampledScore = mAverageScore;

			// Get tuning lines to use
			float[] scoreTuning = (float[])SkillScoringTuningLookUp[mCurrentSkill];

			int i = 0;
			// Walks the thresholds above Poor but stops at index 4, so the result is never past
			// Legendary. The score must be strictly above a threshold to pass it. With
			// {.20,.40,.60,.70,.80}, an average of 0.65 passes 0.40 and 0.60 and stops at
			// 0.70, giving Great (index 2).
			while (i < 4 && sampledScore > scoreTuning[i + 1])
			{
				++i;
			}

			return (PerformanceResult)i;
		}


		/// <summary>
		/// Applies one trick, and does nothing when the Sim or its meter is null. The order is
		/// fixed: first the trait and repeat adjustments to the raw amount, then the bonuses, decay
		/// and autonomous multiplier, then the engaging bonus, then the debug override.
		/// AudienceReaction runs before Update because it needs the old value that Update
		/// overwrites.
		/// </summary>
		public static void AddPerformanceProgress(Sim sim, float additiveProgress, PerformanceTricks performanceTrick, bool isAutonomous)
		{
			if (sim != null && sim.PerformanceMeter != null)
			{
				// Show FX on the sim (and show controller if relevant)
				if(performanceTrick != PerformanceTricks.StageDive)
				{
					// The sign of the raw amount picks the plus or minus effect, before any trait
					// or repeat adjustment. Zero gets the minus effect.
					VisualEffect vfxsim = (additiveProgress > 0) ? VisualEffect.Create("ep6PerformerMeterPlus_main") : VisualEffect.Create("ep6PerformerMeterMinus_main");
					vfxsim.ParentTo( sim.PerformanceMeter, Slot.RHand );
					vfxsim.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
					PerformanceCareer careerinst = sim.OccupationAsPerformanceCareer;
					IShowController stage = careerinst.StagePerformingOn;
					// Audience members are Sims on the same lot whose current interaction is a
					// show slave targeting this Sim's stage. Only they get the head effect.
					foreach (Sim audienceMember in Queries.GetObjects<Sim>(sim.LotCurrent))
					{

						if (audienceMember.CurrentInteraction is IShowSlave)
						{ // Only works if sim is displayed as a slave to the show controller, it's a sim interacting
							IShowController myShow = audienceMember.CurrentInteraction.Target as IShowController;
							if (myShow == stage)
							{
								VisualEffect vfxaudmem = (additiveProgress > 0) ? VisualEffect.Create("ep6PerformanceMeterPlus_main") : VisualEffect.Create("ep6PerformanceMeterMinus_main");
								vfxaudmem.ParentTo(audienceMember, Sim.FXJoints.Head);
								vfxaudmem.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
							}
						}
					}
				}

				// Check for natural performance trait
				bool applyNaturalPerf = false;
				// A natural performer drops a negative change with this chance. The flag also
				// skips the bonus and decay step below, so the meter keeps its value.
				if (sim.HasTrait(TraitNames.NaturalPerformer) &&
				    RandomUtil.RandomChance01(kNaturalPerformanceChance) &&
				    additiveProgress < 0)
				{
					applyNaturalPerf = true;
					additiveProgress = 0;
				}

				// Check if performance trick is repeated, if so de-bonus it
				if (sim.PerformanceMeter.mLastInteractionName == performanceTrick)
				{
					// The repeat penalty, kRepeatBonus (0.5 halves the amount), always hits other
					// Sims. A natural performer gets it only when the roll with chance one minus
					// kNaturalPerformanceChance fails, which with 0.5 is half the time.
					if (!sim.HasTrait(TraitNames.NaturalPerformer) ||
					    !RandomUtil.RandomChance01(1.0f - kNaturalPerformanceChance))
					{
						additiveProgress *= kRepeatBonus;
					}

				}
				// Recorded even when the change was dropped, so the next identical trick still
				// counts as a repeat.
				sim.PerformanceMeter.mLastInteractionName = performanceTrick;

				// Time decay
				float elapsedSimTime = SimClock.ElapsedTime(TimeUnit.Minutes, sim.PerformanceMeter.mTimeOfLastInteraction);

				// Start with a new progress value
				float newProgress = sim.PerformanceMeter.mCurrentProgress;

				float deBonusForAutonomousInteractions = (isAutonomous ? kDebonusForAutonomousInteractions : 1.0f);

				// Example: progress 0.5, amount 0.1, skill bonus 0.25, venue bonus 0.2 and ten
				// minutes elapsed give 0.1 + 0.025 + 0.02 - 0.01 = 0.135, a new value of 0.635. If
				// the trick is autonomous, the change shrinks to 0.00675. Decay can make a small
				// positive trick lower the meter.
				if (!applyNaturalPerf)
				{
					// Add on additional progress
					newProgress = sim.PerformanceMeter.mCurrentProgress
							  + (additiveProgress
								 + additiveProgress * sim.PerformanceMeter.mSkillBonus
								 + additiveProgress * sim.PerformanceMeter.mVenueBonus
								 - elapsedSimTime * kDecayRate)
							  * deBonusForAutonomousInteractions;

					// Add in engaging bonus to add some variety
					if (sim.HasTrait(TraitNames.Engaging))
					{
						// This scales the whole new progress, not just the change, by the engaging
						// bonus; Update clamps the result.
						if (newProgress > 0)
						{
							// With 0.05, a new value of 0.635 becomes about 0.667.
							newProgress += newProgress * kEngagingBonus;
						}
						else
						{
							// Only zero or negative values reach here, and subtracting their share
							// moves them toward zero: -0.1 becomes -0.095. Update clamps such
							// values to 0 anyway.
							newProgress -= newProgress * kEngagingBonus;
						}
					}
				}

				// Check if debug cheat is enabled
				if (mDebubCheatValue >= 0)
				{
					newProgress = mDebubCheatValue;
					mDebubCheatValue = -1;
				}

				// Save the last time that a Performance interaction finished
				sim.PerformanceMeter.mTimeOfLastInteraction = SimClock.CurrentTime();
				// Must run before Update, which overwrites mCurrentProgress with the clamped new
				// value.
				sim.PerformanceMeter.AudienceReaction(newProgress);
				sim.PerformanceMeter.Update(newProgress);

				// The show controller hears of every trick, even one whose change was dropped.
				sim.PerformanceMeter.mShowController.PerformanceTrickPerformed(performanceTrick);
			}
		}

		/// <summary>
		/// Shifts the meter by delta without bonuses, decay, traits or repeat handling. It always
		/// plays the minus effects, whatever the sign of delta.
		/// </summary>
		public static void FlatPerformanceMeterModifier(Sim sim, float delta)
		{
			if (sim != null && sim.PerformanceMeter != null)
			{
				// Show FX on the sim (and show controller if relevant)
				VisualEffect vfxsim = VisualEffect.Create("ep6PerformerMeterMinus_main");
				vfxsim.ParentTo( sim.PerformanceMeter, Slot.RHand );
				vfxsim.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
				PerformanceCareer careerinst = sim.OccupationAsPerformanceCareer;
				IShowController stage = careerinst.StagePerformingOn;
				foreach (Sim audienceMember in Queries.GetObjects<Sim>(sim.LotCurrent))
				{

					if (audienceMember.CurrentInteraction is IShowSlave)
					{ // Only works if sim is displayed as a slave to the show controller, it's a sim interacting
						IShowController myShow = audienceMember.CurrentInteraction.Target as IShowController;
						if (myShow == stage)
						{
							VisualEffect vfxaudmem = VisualEffect.Create("ep6PerformanceMeterMinus_main");
							vfxaudmem.ParentTo(audienceMember, Sim.FXJoints.Head);
							vfxaudmem.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
						}
					}
				}

				
				// Start with a new progress value
				float newProgress = sim.PerformanceMeter.mCurrentProgress +
					delta;

				// Save the last time that a Performance interaction finished
				sim.PerformanceMeter.mTimeOfLastInteraction = SimClock.CurrentTime();
				// Same order as in AddPerformanceProgress, but no trick is reported to the show
				// controller here.
				sim.PerformanceMeter.AudienceReaction(newProgress);
				sim.PerformanceMeter.Update(newProgress);
			}
		}

		/// <summary>
		/// Posts an audience reaction event when the new value enters a band the old value was not
		/// in. Example with the default bounds: going from 0.3 (band 2) to 0.55 (band 3) posts
		/// AudienceReactionGood minus 2, while going from 0.55 to 0.6 posts nothing.
		/// </summary>
		public void AudienceReaction(float newProgress)
		{
			// Same clamp as Update, so a value above 1 becomes 1, lies on the top bound and falls
			// in no band.
			newProgress = (newProgress > 1.0f) ? 1.0f : (newProgress < 0.0f) ? 0.0f : newProgress;
			for (int i = 1; i < 5; i++)
			{
				if (newProgress > kAudienceReactionThresholds[i - 1])
				{
					if (newProgress < kAudienceReactionThresholds[i])
					{
						if (mCurrentProgress > kAudienceReactionThresholds[i - 1])
						{
							if (mCurrentProgress < kAudienceReactionThresholds[i])
							{
								// Do not fire as this interval has already been displayed
							}
							else
							{
								if (null != mSim.OccupationAsPerformanceCareer)
								{
									// Band 1 maps to AudienceReactionGood and each higher band to
									// the enum value one below the last, so this relies on the
									// order of those ShowEventType members.
									mShowController.PostEvent((ShowEventType)(ShowEventType.AudienceReactionGood - i + 1));
								}
							}
						}
						else
						{
							if (null != mSim.OccupationAsPerformanceCareer)
							{
								mShowController.PostEvent((ShowEventType)(ShowEventType.AudienceReactionGood - i + 1));
							}
						}
					}

				}

			}
		}

		/// <summary>
		/// Returns -1 as a no-meter marker, outside the 0..1 range a live meter holds.
		/// </summary>
		public static float GetCurrentPerformanceProgress(Sim sim)
		{
			if (sim != null && sim.PerformanceMeter != null)
			{
				return sim.PerformanceMeter.mCurrentProgress;
			}
			return -1;
		}

		// Just un-conditionally updates the PM directly
		public static void UpdateProgress(Sim sim, float currentProgress)
		{
			sim.PerformanceMeter.Update(currentProgress);
		}

		/// <summary>
		/// Every path that moves the meter ends here. Each call fades the meter in when allowed,
		/// counts a sample and restarts the hide alarm, so even an unchanged value shifts the
		/// average and delays the fade.
		/// </summary>
		public void Update(float currentProgress)
		{
			SetVisblility(mSim, false);

			// Save the last time that a Performance interaction finished
			mTimeOfLastInteraction = SimClock.CurrentTime();

			// Grab the current starting value
			float oldStartingFrame = ((float)(int)(mCurrentProgress * NUMGEOSTATES));

			// Set the progress value, but clamp it to the valid range first
			mCurrentProgress = (currentProgress > 1.0f) ? 1.0f : (currentProgress < 0.0f) ? 0.0f : currentProgress;

			// Update the current sample value
			mSim.PerformanceMeter.mNumSamples++;
			// Running mean. Example: an average of 0.5 over 2 samples and a new value of 0.8 raise
			// the count to 3 and give (0.5 * 2 + 0.8) / 3 = 0.6.
			mSim.PerformanceMeter.mAverageScore = ((mSim.PerformanceMeter.mAverageScore * (mSim.PerformanceMeter.mNumSamples - 1)) + mCurrentProgress) /
														 mSim.PerformanceMeter.mNumSamples;

			// Choose a geometry state based on progress
			int geoState = (int)(mCurrentProgress * NUMGEOSTATES);
			geoState = (geoState < 0) ? geoState : geoState;
			// Progress 1.0 maps to state 20 and 0.77 to 15. The cap keeps the name within
			// "liquid0" to "liquid20".
			geoState = (geoState > NUMGEOSTATES) ? NUMGEOSTATES : geoState;

			if (DebubCheatToggle)
			{
				string temp = "Current Progess: " + mCurrentProgress + " PM State: " + geoState + "\n Average performance: " + mAverageScore;
				mSim.ShowTNSIfSelectable(temp, StyledNotification.NotificationStyle.kDebugAlert);
			}

			// Set geometry state based on current
			SetGeometryState("liquid" + geoState);

			// Only visible meters get effects. The full state starts the looping effect, and
			// rising from below 15, 10 or 5 to at or above it fires one pulse. oldStartingFrame is
			// the state before this update, so moving within or down through a range fires none,
			// and a jump across several ranges fires only the highest. Every other branch stops
			// the loop.
			if (mTogglePMMeter &&
			    mSim.IsSelectable)
			{
				// Handle epic state gfx
				if (geoState >= NUMGEOSTATES)
				{
					StartEpicFX();
				}
				else if (geoState >= 15 &&
						 oldStartingFrame < 15f)
				{
					StopEpicFX();
					// Green
					VisualEffect.FireOneShotEffect("ep6PerformanceMeterPulseGreen_main",
					                               mSim.PerformanceMeter,
					                               Slot.RHand,
					                               VisualEffect.TransitionType.SoftTransition);
				} 
				else if (geoState >= 10 &&
					oldStartingFrame < 10f)
				{
					StopEpicFX();
					// Lime
					VisualEffect.FireOneShotEffect("ep6PerformanceMeterPulseLime_main",
					                               mSim.PerformanceMeter,
					                               Slot.RHand,
					                               VisualEffect.TransitionType.SoftTransition);
				}
				else if (geoState >= 5 &&
					oldStartingFrame < 5f)
				{
					StopEpicFX();
					// Yellow
					VisualEffect.FireOneShotEffect("ep6PerformanceMeterPulseYellow_main",
					                               mSim.PerformanceMeter,
					                               Slot.RHand,
					                               VisualEffect.TransitionType.SoftTransition);
				}
				else
				{
					StopEpicFX();
				}
			}

			// check the poor performing tns update
			if (!mPerformingBadlyTested &&
			    mTimeOfPerformanceStart.Ticks != 0 &&
			    SimClock.ElapsedTime(TimeUnit.Minutes, mTimeOfPerformanceStart) >= kShowPerformanceTNSTime)
			{
				// Set before the grade is checked, so the notification shows at most once per
				// performance, whatever the score.
				mPerformingBadlyTested = true;
				// Test to see if the sim has a low score - only at the begining of a performance, not middle
				if (QueryScoreForSim() == PerformanceResult.Poor)
				{
					// Testing showed TNS looked nicer here than the end
					mSim.ShowTNSIfSelectable(TNSNames.PerformanceLowTNS);
				}
			}

			// Alarm to hide this meter
			RemoveAlarm(mShowPerformancemeter);
			// Re-armed on every update, so the meter fades only after a full SkillMap period with
			// no update.
			mShowPerformancemeter = AlarmHandle.kInvalidHandle;
			mShowPerformancemeter = AddAlarm(SkillMap(kShowPerformanceMeterTime, mCurrentSkill), TimeUnit.Minutes, new AlarmTimerCallback(SetMeterToInvisible), "Performance Meter Alarm", AlarmType.NeverPersisted);
		}

		/// <summary>
		/// Starts the looping pulse once; a call while it runs does nothing.
		/// </summary>
		private void StartEpicFX()
		{
			if (mEpicVFX == null)
			{
				mEpicVFX = VisualEffect.Create("ep6PerformanceMeterPulseBlue_main");
				mEpicVFX.ParentTo( this, Slot.RHand );
				mEpicVFX.Start();
			}
		}

		/// <summary>
		/// Stops and disposes the loop, then clears the field so StartEpicFX can create a fresh
		/// one.
		/// </summary>
		protected void StopEpicFX()
		{
			if (mEpicVFX != null)
			{
				mEpicVFX.Stop();
				mEpicVFX.Dispose();
				mEpicVFX = null;
			}
		}

		/// <summary>
		/// Maps the skill to its slot in a four-entry table. InvalidSkill and every other skill
		/// share the last slot.
		/// </summary>
		private uint SkillMap(uint[] array, SkillNames skillName)
		{
			switch (skillName)
			{
				case SkillNames.PerformanceArtist:
					return array[0];
				case SkillNames.Entertainer:
					return array[1];
				case SkillNames.Magic:
					return array[2];
				case SkillNames.InvalidSkill:
				default:
					return array[3];
			}
		}

		// Content---------------

		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			// Always reports that no content was imported.
			return false;
		}

		protected override void DoReset(ResetInformation resetInformation)
		{
			// A reset destroys the meter object outright.
			Destroy();
		}

		/// <summary>
		/// Looping effect shown while the meter is full, and null when it is not running.
		/// </summary>
		private VisualEffect mEpicVFX;
	}
}
