/*
 * Implements the Athletic skill, which accumulates cardio hours, strength hours, jogging distance
 * and a soccer tournament record for its owner and turns them into journal stats, three lifetime
 * opportunities and a fatigue exemption. Workout interactions report time through AddCardioTime,
 * AddJoggingTime and AddStrengthTime, and each call re-checks the lifetime thresholds. The nested
 * tone classes unlock by skill level. While a tone is selected or active, it changes skill gain,
 * fatigue and hygiene rates and body shape change, and every change it applies in a begin hook is
 * undone by the matching end hook. Tournament wins raise a rank, and that rank sets how strong a
 * freshly chosen soccer opponent is made. The counters survive saves through
 * ExportContent/ImportContent under fixed hash keys, and survive travel through MergeTravelData.
 */
namespace Sims3.Gameplay.Skills
{
	using Sims3.Gameplay.Abstracts;
	using Sims3.Gameplay.Actors;
	using Sims3.Gameplay.ActorSystems;
	using Sims3.Gameplay.Autonomy;
	using Sims3.Gameplay.CAS;
	using Sims3.Gameplay.Core;
	using Sims3.Gameplay.EventSystem;
	using Sims3.Gameplay.Interactions;
	using Sims3.Gameplay.Interfaces;
	using Sims3.Gameplay.TuningValues;
	using Sims3.Gameplay.UI;
	using Sims3.Gameplay.Utilities;
	using Sims3.SimIFace;
	using Sims3.UI;
	using Sims3.UI.Hud;
	using System;
	using System.Collections.Generic;
	using Responder = Sims3.Gameplay.UI.Responder;

	/// <summary>
	/// The skill's state lives in the counter and flag fields below. The small nested classes hold
	/// a back-reference to this instance and read those fields whenever the journal asks, so they
	/// never hold a copy of the values.
	/// </summary>
	public class Athletic : Skill
	{
		private class HoursCardio : ITrackedStat
		{
			private Athletic mSkill;

			/// <summary>
			/// Rounds the hours to two decimals and multiplies by 60 before formatting. For
			/// example, 1.234 hours becomes 1.23 × 60 = 73.8.
			/// </summary>
			string ITrackedStat.Description => LocalizeString("TimeSpentCardio", SimClockUtils.GetTextRelativeExact(TimeUnit.Hours, (float)Math.Round(mSkill.mHoursCardio, 2) * 60f, false));

			public HoursCardio(Athletic skill)
			{
				mSkill = skill;
			}
		}

		private class HoursStrength : ITrackedStat
		{
			private Athletic mSkill;

			/// <summary>
			/// Same conversion as HoursCardio but for strength hours. For example, 10.005 hours
			/// rounds to 10.0 or 10.01 depending on Math.Round's midpoint handling, then is
			/// multiplied by 60.
			/// </summary>
			string ITrackedStat.Description => LocalizeString("TimeSpentStrengthTraining", SimClockUtils.GetTextRelativeExact(TimeUnit.Hours, (float)Math.Round(mSkill.mHoursStrength, 2) * 60f, false));

			public HoursStrength(Athletic skill)
			{
				mSkill = skill;
			}
		}

		private class DistanceJogged : ITrackedStat
		{
			private Athletic mSkill;

			/// <summary>
			/// Shows the jogged distance rounded to two decimals, with no unit conversion.
			/// </summary>
			string ITrackedStat.Description => LocalizeString("DistanceJogged", Math.Round(mSkill.mDistanceJogged, 2));

			public DistanceJogged(Athletic skill)
			{
				mSkill = skill;
			}
		}

		private class SoccerRank : ITrackedStat
		{
			private Athletic mSkill;

			/// <summary>
			/// Builds a second key from the rank number and localizes it before inserting it into
			/// the outer string. For example, rank 2 looks up "SoccerRank2", so each rank from 0 to
			/// 5 needs its own string entry.
			/// </summary>
			string ITrackedStat.Description => LocalizeString("SoccerRank", LocalizeString("SoccerRank" + mSkill.mSoccerTournamentRank));

			public SoccerRank(Athletic skill)
			{
				mSkill = skill;
			}
		}

		private class SoccerRecord : ITrackedStat
		{
			private Athletic mSkill;

			/// <summary>
			/// Passes wins, losses and draws in that order, so the localized string's placeholders
			/// must follow the same order.
			/// </summary>
			string ITrackedStat.Description => LocalizeString("SoccerWinsLossesDraws", mSkill.mSoccerTournamentMatchWins, mSkill.mSoccerTournamentMatchLosses, mSkill.mSoccerTournamentMatchDraws);

			public SoccerRecord(Athletic skill)
			{
				mSkill = skill;
			}
		}

		/// <summary>
		/// Lifetime opportunity entry for strength training. Completion is not stored here: it is
		/// recomputed from the hours threshold on every read.
		/// </summary>
		private class BodyBuilder : ILifetimeOpportunity
		{
			private Athletic mSkill;

			string ILifetimeOpportunity.Title => LocalizeString("BodyBuilderTitle");

			string ILifetimeOpportunity.RewardDescription => LocalizeString("BodyBuilderDescription", kHoursStrengthForBodyBuilder);

			string ILifetimeOpportunity.AchievedDescription => LocalizeString("BodyBuilderAchieved", mSkill.mSkillOwner);

			/// <summary>
			/// Becomes true once mHoursStrength reaches kHoursStrengthForBodyBuilder (200 by
			/// default).
			/// </summary>
			bool ILifetimeOpportunity.Completed => mSkill.IsBodyBuilder();

			/// <summary>
			/// Reads and writes the skill's persisted flag, so clearing it here survives a save.
			/// </summary>
			bool ILifetimeOpportunity.IsNew
			{
				get
				{
					return mSkill.mBodyBuilderIsNew;
				}
				set
				{
					mSkill.mBodyBuilderIsNew = value;
				}
			}

			public BodyBuilder(Athletic skill)
			{
				mSkill = skill;
			}
		}

		private class MarathonRunner : ILifetimeOpportunity
		{
			private Athletic mSkill;

			string ILifetimeOpportunity.Title => LocalizeString("MarathonRunnerTitle");

			string ILifetimeOpportunity.RewardDescription => LocalizeString("MarathonRunnerDescription", kDistanceJoggedForMarathonRunner);

			string ILifetimeOpportunity.AchievedDescription => LocalizeString("MarathonRunnerAchieved", mSkill.mSkillOwner);

			/// <summary>
			/// True once mDistanceJogged reaches kDistanceJoggedForMarathonRunner.
			/// </summary>
			bool ILifetimeOpportunity.Completed => mSkill.IsMarathonRunner();

			bool ILifetimeOpportunity.IsNew
			{
				get
				{
					return mSkill.mMarathonRunnerIsNew;
				}
				set
				{
					mSkill.mMarathonRunnerIsNew = value;
				}
			}

			public MarathonRunner(Athletic skill)
			{
				mSkill = skill;
			}
		}

		/// <summary>
		/// Lifetime opportunity for cardio hours, with the same structure as BodyBuilder.
		/// </summary>
		private class FitnessNut : ILifetimeOpportunity
		{
			private Athletic mSkill;

			string ILifetimeOpportunity.Title => LocalizeString("FitnessNutTitle");

			string ILifetimeOpportunity.RewardDescription => LocalizeString("FitnessNutDescription", kHoursCardioForFitnessNut);

			string ILifetimeOpportunity.AchievedDescription => LocalizeString("FitnessNutAchieved", mSkill.mSkillOwner);

			bool ILifetimeOpportunity.Completed => mSkill.IsFitnessNut();

			bool ILifetimeOpportunity.IsNew
			{
				get
				{
					return mSkill.mFitnessNutIsNew;
				}
				set
				{
					mSkill.mFitnessNutIsNew = value;
				}
			}

			public FitnessNut(Athletic skill)
			{
				mSkill = skill;
			}
		}

		/// <summary>
		/// Supplied by the workout interaction to NoSweatTone. It is invoked when the tone begins,
		/// and its resume counterpart when the tone ends.
		/// </summary>
		public delegate void HygienePauseCallback();

		public delegate void HygieneResumeCallback();

		/// <summary>
		/// Base for the workout tones. Both the name and the description are looked up from the key
		/// passed to the constructor.
		/// </summary>
		public abstract class AthleticTone : TimedTone
		{
			public string mName;

			protected AthleticTone()
			{
			}

			public AthleticTone(string stringKeyName)
			{
				mName = stringKeyName;
			}

			public override string Name()
			{
				return LocalizeString(mName);
			}

			public override string Description()
			{
				// The description key is the tone key with sDescriptionKey appended.
				return LocalizeString(mName + sDescriptionKey);
			}
		}

		/// <summary>
		/// Available from athletic level kLevelForGoodPacingTone (1). It slows fatigue gain by
		/// scaling it with kGoodPacingFatigueMultiplier.
		/// </summary>
		public class GoodPacingTone : AthleticTone
		{
			public GoodPacingTone()
				: base("GoodPacingTone")
			{
			}

			/// <summary>
			/// Fails without a reason string when the actor's athletic level is below the unlock
			/// level, so the tone is simply not offered.
			/// </summary>
			public override bool Test(InteractionInstance inst, out StringDelegate reason)
			{
				if (inst.InstanceActor.SkillManager.GetSkillLevel(SkillNames.Athletic) < kLevelForGoodPacingTone)
				{
					reason = null;
					return false;
				}
				reason = null;
				return true;
			}

			public override void Update(InteractionInstance interactionInstance)
			{
				base.Update(interactionInstance);
			}

			/// <summary>
			/// Scales the fatigue stage's expected rate so progress estimates match the slower
			/// fatigue. For example, an expected rate of -100 becomes -80 with the default 0.8.
			/// Interactions that are not WorkOut, or that have no BuffStage fatigue stage, are left
			/// alone.
			/// </summary>
			public override void OnSelectionBegin(InteractionInstance interactionInstance)
			{
				AthleticGameObject.WorkOut workOut = interactionInstance as AthleticGameObject.WorkOut;
				if (workOut != null)
				{
					BuffStage buffStage = workOut.FatigueStage as BuffStage;
					if (buffStage != null)
					{
						buffStage.ResetEstimatedRateOfChange(buffStage.ExpectedRateOfChange * kGoodPacingFatigueMultiplier, interactionInstance.InstanceActor);
					}
				}
			}

			/// <summary>
			/// Divides by the same multiplier to restore the rate set in OnSelectionBegin, so -80
			/// returns to -100. The two hooks must stay paired or the estimate drifts on each
			/// selection.
			/// </summary>
			public override void OnSelectionEnd(InteractionInstance interactionInstance)
			{
				AthleticGameObject.WorkOut workOut = interactionInstance as AthleticGameObject.WorkOut;
				if (workOut != null)
				{
					BuffStage buffStage = workOut.FatigueStage as BuffStage;
					if (buffStage != null)
					{
						buffStage.ResetEstimatedRateOfChange(buffStage.ExpectedRateOfChange / kGoodPacingFatigueMultiplier, interactionInstance.InstanceActor);
					}
				}
			}

			/// <summary>
			/// The motive multiplier is what actually slows fatigue, and it applies only to WorkOut
			/// interactions.
			/// </summary>
			public override void BeginTone(InteractionInstance interactionInstance)
			{
				AthleticGameObject.WorkOut workOut = interactionInstance as AthleticGameObject.WorkOut;
				if (workOut != null)
				{
					interactionInstance.SetMotiveMultiplier(CommodityKind.Fatigue, kGoodPacingFatigueMultiplier);
				}
			}

			/// <summary>
			/// Resets the fatigue multiplier to 1 rather than dividing, so any other multiplier set
			/// on Fatigue for this interaction is cleared as well.
			/// </summary>
			public override void End(InteractionInstance interactionInstance, Tone newTone)
			{
				AthleticGameObject.WorkOut workOut = interactionInstance as AthleticGameObject.WorkOut;
				if (workOut != null)
				{
					interactionInstance.SetMotiveMultiplier(CommodityKind.Fatigue, 1f);
				}
			}

			public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
			{
			}
		}

		/// <summary>
		/// Available from kLevelForNoSweatTone (3). The interaction owns the hygiene behaviour, and
		/// this tone only calls back into it.
		/// </summary>
		public class NoSweatTone : AthleticTone
		{
			private HygienePauseCallback mHygienePauseCallback;

			private HygieneResumeCallback mHygieneResumeCallback;

			/// <summary>
			/// The private parameterless constructor leaves both callbacks null.
			/// </summary>
			private NoSweatTone()
			{
			}

			public NoSweatTone(HygienePauseCallback hygienePauseCallback, HygieneResumeCallback hygieneResumeCallback)
				: base("NoSweatTone")
			{
				mHygienePauseCallback = hygienePauseCallback;
				mHygieneResumeCallback = hygieneResumeCallback;
			}

			public override bool Test(InteractionInstance inst, out StringDelegate reason)
			{
				if (inst.InstanceActor.SkillManager.GetSkillLevel(SkillNames.Athletic) < kLevelForNoSweatTone)
				{
					reason = null;
					return false;
				}
				reason = null;
				return true;
			}

			/// <summary>
			/// Calls the pause callback with no null check, so this tone must be built with the
			/// public constructor.
			/// </summary>
			public override void BeginTone(InteractionInstance interactionInstance)
			{
				mHygienePauseCallback();
			}

			public override void End(InteractionInstance interactionInstance, Tone newTone)
			{
				mHygieneResumeCallback();
			}

			/// <summary>
			/// Reports each time slice to the event system, with deltaTime as the amount. Listeners
			/// can total the time spent in this tone.
			/// </summary>
			public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
			{
				EventTracker.SendEvent((Event)new TimePassedEvent(EventTypeId.kUsedDontBreakASweatTone, (IActor)interactionInstance.InstanceActor, null, deltaTime));
			}
		}

		/// <summary>
		/// Available from kLevelForPushSelfTone (5). It speeds skill gain and body shape change,
		/// and causes soreness after long use.
		/// </summary>
		public class PushSelfTone : AthleticTone
		{
			public PushSelfTone()
				: base("PushSelfTone")
			{
			}

			public override bool Test(InteractionInstance inst, out StringDelegate reason)
			{
				if (inst.InstanceActor.SkillManager.GetSkillLevel(SkillNames.Athletic) < kLevelForPushSelfTone)
				{
					reason = null;
					return false;
				}
				reason = null;
				return true;
			}

			/// <summary>
			/// Raises the skill stage's expected rate by kPushSelfSkillRateDelta so the completion
			/// time estimate reflects the faster gain. For example, a rate of 1.0 becomes 2.5.
			/// </summary>
			public override void OnSelectionBegin(InteractionInstance interactionInstance)
			{
				AthleticGameObject.WorkOut workOut = interactionInstance as AthleticGameObject.WorkOut;
				if (workOut != null)
				{
					SkillStage skillStage = workOut.SkillStage as SkillStage;
					skillStage.UpdateTimeOfCompletion(skillStage.ExpectedRateOfChange + kPushSelfSkillRateDelta, interactionInstance.InstanceActor);
				}
			}

			/// <summary>
			/// Subtracts the same delta, undoing OnSelectionBegin.
			/// </summary>
			public override void OnSelectionEnd(InteractionInstance interactionInstance)
			{
				AthleticGameObject.WorkOut workOut = interactionInstance as AthleticGameObject.WorkOut;
				if (workOut != null)
				{
					SkillStage skillStage = workOut.SkillStage as SkillStage;
					skillStage.UpdateTimeOfCompletion(skillStage.ExpectedRateOfChange - kPushSelfSkillRateDelta, interactionInstance.InstanceActor);
				}
			}

			/// <summary>
			/// Adds the additive gain modifier and the shape multiplier. End removes exactly these
			/// amounts, so the begin and end calls must stay balanced.
			/// </summary>
			public override void BeginTone(InteractionInstance interactionInstance)
			{
				interactionInstance.InstanceActor.SkillManager.AddToSkillGainModifier(SkillNames.Athletic, kPushSelfSkillRateDelta);
				interactionInstance.InstanceActor.SimDescription.UpdateShapeDeltaMultiplier(kPushSelfBodyShapeMultiplier);
			}

			/// <summary>
			/// Applies the negatives of the amounts added in BeginTone. With the defaults, the
			/// modifier goes back by 1.5 and the shape multiplier by 1.
			/// </summary>
			public override void End(InteractionInstance interactionInstance, Tone newTone)
			{
				interactionInstance.InstanceActor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Athletic, kPushSelfSkillRateDelta);
				interactionInstance.InstanceActor.SimDescription.UpdateShapeDeltaMultiplier(0f - kPushSelfBodyShapeMultiplier);
			}

			/// <summary>
			/// Once the tone's accumulated time passes kPushSelfSoreActiveTime (60), the actor is
			/// flagged to receive the Sore buff. The tunable's note says this happens after the
			/// next sleep. The flag is set again on each later tick but never cleared here.
			/// </summary>
			public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
			{
				EventTracker.SendEvent((Event)new TimePassedEvent(EventTypeId.kUsedPushSelfTone, (IActor)interactionInstance.InstanceActor, null, deltaTime));
				if (totalTime > (float)kPushSelfSoreActiveTime)
				{
					interactionInstance.InstanceActor.AddSoreBuff = true;
				}
			}
		}

		/// <summary>
		/// Available from kLevelForQuickBurstTone (7). It speeds skill gain and shape change but
		/// drains hygiene and fatigue faster.
		/// </summary>
		public class QuickBurstTone : AthleticTone
		{
			/// <summary>
			/// Handles returned by AddMotiveDelta, kept so End can remove exactly the deltas this
			/// tone added.
			/// </summary>
			private MotiveDelta mQuickBurstHygieneDelta;

			private MotiveDelta mQuickBurstFatigueDelta;

			public QuickBurstTone()
				: base("QuickBurstTone")
			{
			}

			public override bool Test(InteractionInstance inst, out StringDelegate reason)
			{
				if (inst.InstanceActor.SkillManager.GetSkillLevel(SkillNames.Athletic) < kLevelForQuickBurstTone)
				{
					reason = null;
					return false;
				}
				reason = null;
				return true;
			}

			/// <summary>
			/// Adjusts both estimates: the skill rate goes up by kQuickBurstSkillRateDelta, and the
			/// fatigue rate goes up by kQuickBurstFatigueDelta (-160 by default, so the rate
			/// falls).
			/// </summary>
			public override void OnSelectionBegin(InteractionInstance interactionInstance)
			{
				AthleticGameObject.WorkOut workOut = interactionInstance as AthleticGameObject.WorkOut;
				if (workOut != null)
				{
					SkillStage skillStage = workOut.SkillStage as SkillStage;
					skillStage.UpdateTimeOfCompletion(skillStage.ExpectedRateOfChange + kQuickBurstSkillRateDelta, interactionInstance.InstanceActor);
					BuffStage buffStage = workOut.FatigueStage as BuffStage;
					if (buffStage != null)
					{
						buffStage.ResetEstimatedRateOfChange(buffStage.ExpectedRateOfChange + (float)kQuickBurstFatigueDelta, interactionInstance.InstanceActor);
					}
				}
			}

			/// <summary>
			/// Reverses both adjustments from OnSelectionBegin in the same order.
			/// </summary>
			public override void OnSelectionEnd(InteractionInstance interactionInstance)
			{
				AthleticGameObject.WorkOut workOut = interactionInstance as AthleticGameObject.WorkOut;
				if (workOut != null)
				{
					SkillStage skillStage = workOut.SkillStage as SkillStage;
					skillStage.UpdateTimeOfCompletion(skillStage.ExpectedRateOfChange - kQuickBurstSkillRateDelta, interactionInstance.InstanceActor);
					BuffStage buffStage = workOut.FatigueStage as BuffStage;
					if (buffStage != null)
					{
						buffStage.ResetEstimatedRateOfChange(buffStage.ExpectedRateOfChange - (float)kQuickBurstFatigueDelta, interactionInstance.InstanceActor);
					}
				}
			}

			/// <summary>
			/// Hygiene always gets its delta. The fatigue delta is added for non-WorkOut
			/// interactions, or for WorkOuts that have a fatigue stage.
			/// </summary>
			public override void BeginTone(InteractionInstance interactionInstance)
			{
				interactionInstance.InstanceActor.SkillManager.AddToSkillGainModifier(SkillNames.Athletic, kQuickBurstSkillRateDelta);
				mQuickBurstHygieneDelta = interactionInstance.AddMotiveDelta(CommodityKind.Hygiene, kQuickBurstHygieneDecay);
				AthleticGameObject.WorkOut workOut = interactionInstance as AthleticGameObject.WorkOut;
				if (workOut == null || workOut.FatigueStage != null)
				{
					mQuickBurstFatigueDelta = interactionInstance.AddMotiveDelta(CommodityKind.Fatigue, kQuickBurstFatigueDelta);
				}
				interactionInstance.InstanceActor.SimDescription.UpdateShapeDeltaMultiplier(kQuickBurstBodyShapeMultiplier);
			}

			/// <summary>
			/// Removes both stored deltas and reverses the skill and shape changes made in
			/// BeginTone.
			/// </summary>
			public override void End(InteractionInstance interactionInstance, Tone newTone)
			{
				interactionInstance.InstanceActor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Athletic, kQuickBurstSkillRateDelta);
				interactionInstance.RemoveMotiveDelta(mQuickBurstFatigueDelta);
				interactionInstance.RemoveMotiveDelta(mQuickBurstHygieneDelta);
				interactionInstance.InstanceActor.SimDescription.UpdateShapeDeltaMultiplier(0f - kQuickBurstBodyShapeMultiplier);
			}

			public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
			{
				EventTracker.SendEvent((Event)new TimePassedEvent(EventTypeId.kUsedQuickBurstTone, (IActor)interactionInstance.InstanceActor, null, deltaTime));
			}
		}

		/// <summary>
		/// Prefix that the LocalizeString helpers write out literally as
		/// "Gameplay/Skills/Athletic:".
		/// </summary>
		private const string sLocalizationKey = "Gameplay/Skills/Athletic";

		/// <summary>
		/// Used as a multiplier both on the fatigue motive and on the fatigue stage estimate.
		/// Values below 1 slow fatigue.
		/// </summary>
		[TunableComment("Range: 0.0f to 1.0f.  Description:  When the Good Pacing tone is used, your Sim should gain fatigue at a slower rate.  This tunable is a multiplier on how quickly the fatigue motive decays.  Small numbers mean lower decay rate and ability to workout longer")]
		[Tunable]
		private static float kGoodPacingFatigueMultiplier = 0.8f;

		[TunableComment("Range: Non-negative floats.  Description: When the Push Self tone is used, your Sim will gain skill at a faster rate.  This tunable defines an additive amount to the current skill rate gain.  For example, if the current rate gain is 1.0f and this tunable is 1.0f, skill gain rate will double.")]
		[Tunable]
		private static float kPushSelfSkillRateDelta = 1.5f;

		[Tunable]
		[TunableComment("Range: Positive floats.  Description:  Additional body shape change multiplier when the Push Self tone is used.  1.0f would double body shape change.")]
		private static float kPushSelfBodyShapeMultiplier = 1f;

		/// <summary>
		/// Compared against the tone's totalTime in PushSelfTone.OnTimePassed.
		/// </summary>
		[Tunable]
		[TunableComment("Range: Non-negative integers.  Description: When the Push Self tone is used, your Sim will be triggered to gain the Sore debuff after the next sleep interaction.  This tunable is the amount of continuous time use on the athletic game object to cause the Sore debuff to trigger.")]
		private static int kPushSelfSoreActiveTime = 60;

		[TunableComment("Range: Non-negative floats.  Description: When the Quick Burst tone is used, your Sim will gain skill at a faster rate.  This tunable defines an additive amount to the current skill rate gain.  For example, if the current rate gain is 1.0f and this tunable is 1.0f, skill gain rate will double.")]
		[Tunable]
		private static float kQuickBurstSkillRateDelta = 1.5f;

		/// <summary>
		/// Added as a motive delta on Hygiene while Quick Burst is active.
		/// </summary>
		[TunableComment("Range: Negative integers.  Description: When the Quick Burst tone is used, your Sim will lose Hygiene motive at a faster rate.  This tunable defines the rate at which the hygiene motive will decay (it is not additive and is expected to be greater than HygieneDecay in AthleticGameObject)")]
		[Tunable]
		private static int kQuickBurstHygieneDecay = -40;

		/// <summary>
		/// Used both as a Fatigue motive delta and as an additive change to the fatigue stage's
		/// expected rate.
		/// </summary>
		[TunableComment("Range: Positive integers.  Description: When the Quick Burst tone is used, your Sim will lose Fatigue motive at a faster rate.  This tunable defines the rate at which the fatigue motive will decrease (it is not additive and is expected to be greater than FatigueDecay in AthleticGameObject)")]
		[Tunable]
		private static int kQuickBurstFatigueDelta = -160;

		[TunableComment("Range: Positive floats.  Description: Additional body shape change multiplier when the Quick Burst tone is used.  1.0f would double body shape change.")]
		[Tunable]
		private static float kQuickBurstBodyShapeMultiplier = 1f;

		/// <summary>
		/// Read only through the AthleticSkill_AdonisFitnessAmt property.
		/// </summary>
		[TunableComment("Range: Positive floats.  Description: What Fitness level the sim has to achieve to complete this opportunity.")]
		[Tunable]
		private static float kAthleticSkill_AdonisFitnessAmt = 0.95f;

		/// <summary>
		/// Hours of strength training at which IsBodyBuilder becomes true. This also enables the
		/// fatigue exemption for strength interactions.
		/// </summary>
		[Tunable]
		private static int kHoursStrengthForBodyBuilder = 200;

		/// <summary>
		/// Cardio hours at which IsFitnessNut becomes true. Jogging hours count toward it.
		/// </summary>
		[Tunable]
		private static int kHoursCardioForFitnessNut = 200;

		[Tunable]
		private static float kDistanceJoggedForMarathonRunner = 100f;

		/// <summary>
		/// Converts jogging hours to distance in AddJoggingTime. For example, 2 hours adds 12.
		/// </summary>
		[Tunable]
		[TunableComment("Distance in meters jogged per hour of running.")]
		private static float kDistanceJoggedPerHourOfRunning = 6f;

		[Tunable]
		[TunableComment("Range:  Skill level.  Description:  Skill level at which Sims get to fast run instead of doing normal run.")]
		private static float kAthleticSkillForFastRun = 5f;

		/// <summary>
		/// A single Add…Time call must exceed this many hours to send kWorkoutComplete. Exactly 0.5
		/// does not count.
		/// </summary>
		[Tunable]
		private static float kHoursToCountAsWorkoutForDNP = 0.5f;

		[TunableComment("Range:  Skill level.  Description:  Skill level to get the 'Good Pacing' tone.")]
		[Tunable]
		private static int kLevelForGoodPacingTone = 1;

		[TunableComment("Range:  Skill level.  Description:  Skill level to get the 'No Sweat' tone.")]
		[Tunable]
		private static int kLevelForNoSweatTone = 3;

		[Tunable]
		[TunableComment("Range:  Skill level.  Description:  Skill level to get the 'Push Self' tone.")]
		private static int kLevelForPushSelfTone = 5;

		[Tunable]
		[TunableComment("Range:  Skill level.  Description:  Skill level to get the 'Quick Burst' tone.")]
		private static int kLevelForQuickBurstTone = 7;

		/// <summary>
		/// Cumulative win counts: rank r rises once total wins reach entry r. With the defaults, 3
		/// wins gives rank 1, 5 gives rank 2 and 20 gives rank 5. The rank cannot exceed the array
		/// length.
		/// </summary>
		[TunableComment("Number of wins over in a tournament needed to level up in Spar Tournament Ranking. Right now we assume 5 is the highest rank (that is why there are 5 numbers in this array). Implementation wise there are six ranks (0 to 5). Make sure this list has at least 1 number (that'll maintain at least 1 ranks). Positive increasing set of integers. NOTE: If you change the size of this array, talk with Robin (or some GPE).")]
		[Tunable]
		private static int[] kTournamentWinsToImproveRank = new int[5] { 3, 5, 9, 15, 20 };

		/// <summary>
		/// Indexed by the current rank (0 to 5), so it needs one more entry than
		/// kTournamentWinsToImproveRank. Entry 1 is also the lower clamp for a boosted opponent's
		/// level.
		/// </summary>
		[Tunable]
		[TunableComment("Ideal skill of the opponent at a given Spar Tournament rank. Right now we assume 5 is the highest rank. Make sure this list has one more element than kTournamentWinsToImproveSparringRank. Initial GPE default for the first element is 2. Positive increasing set of integers. NOTE: If you change the size of this array, talk with Robin (or some GPE).")]
		private static int[] kSkillForOpponentPerTournamentRank = new int[6] { 2, 4, 5, 7, 8, 10 };

		/// <summary>
		/// Upper bound of the random amount added to the target level when an opponent's skill is
		/// raised.
		/// </summary>
		[Tunable]
		[TunableComment("How much a particular sim's skill be increased (while we are faking the skill level of a newly chosen challenger). Positive integer. Initial GPE Default: 2.")]
		public static int kMaximumVarienceInSkillLevelForTournametOpponent = 2;

		/// <summary>
		/// The three IsNew flags start true for a new skill, but ImportContent defaults them to
		/// false when a save lacks them.
		/// </summary>
		private bool mBodyBuilderIsNew = true;

		private bool mMarathonRunnerIsNew = true;

		private bool mFitnessNutIsNew = true;

		/// <summary>
		/// Journal lists are not persisted. They are null until CreateSkillJournalInfo builds them.
		/// </summary>
		[Persistable(false)]
		private List<ITrackedStat> mTrackedStats;

		[Persistable(false)]
		private List<ILifetimeOpportunity> mLifetimeOpportunities;

		private float mHoursCardio;

		private float mHoursStrength;

		private float mDistanceJogged;

		/// <summary>
		/// Id of the cached soccer opponent, where 0 means none. It is not among the values
		/// ExportContent writes.
		/// </summary>
		private ulong mSoccerOpponent;

		private int mSoccerTournamentRank;

		private int mSoccerTournamentMatchWins;

		private int mSoccerTournamentMatchLosses;

		private int mSoccerTournamentMatchDraws;

		/// <summary>
		/// The hash constants hold the same values as the literal keys used in GetSkillHash,
		/// ExportContent and ImportContent.
		/// </summary>
		private const uint kHashAthleticSkill = 1592307184u;

		private const uint kHashHoursCardio = 3904279776u;

		private const uint kHashHoursStrength = 4205371725u;

		private const uint kHashDistanceJogged = 3513172416u;

		private const uint kHashBodyBuilderIsNew = 2774768484u;

		private const uint kHashMarathonRunnerIsNew = 1560499553u;

		private const uint kHashFitnessNutIsNew = 128355906u;

		private const uint kHashSoccerTournamentRank = 525343895u;

		private const uint kHashSoccerTournamentMatchWins = 3705784205u;

		private const uint kHashSoccerTournamentMatchLosses = 3506541437u;

		private const uint kHashSoccerTournamentMatchDraws = 4016130145u;

		/// <summary>
		/// Prefixes the skill's key path to the name and passes the sex so gendered strings can be
		/// chosen.
		/// </summary>
		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, "Gameplay/Skills/Athletic:" + name, parameters);
		}

		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString("Gameplay/Skills/Athletic:" + name, parameters);
		}

		public static float GoodPacingFatigueMultiplier => kGoodPacingFatigueMultiplier;

		public static float QuickBurstFatigueDelta => kQuickBurstFatigueDelta;

		public static float AthleticSkill_AdonisFitnessAmt => kAthleticSkill_AdonisFitnessAmt;

		public static float DistanceJoggedPerHourOfRunning => kDistanceJoggedPerHourOfRunning;

		public static float AthleticSkillForFastRun => kAthleticSkillForFastRun;

		public override List<ITrackedStat> TrackedStats => mTrackedStats;

		public override List<ILifetimeOpportunity> LifetimeOpportunities => mLifetimeOpportunities;

		/// <summary>
		/// Each source of bonus adds (multiplier − 1) to the additive gain modifier. For example, a
		/// trait multiplier of 1.5 adds 0.5. The FitAtmosphere check needs an instantiated Sim
		/// because buffs live on it. All of these run before the base addition.
		/// </summary>
		public override void OnSkillAddition(bool suppressTNS)
		{
			if (base.SkillOwner.TraitManager.HasElement(TraitNames.Athletic))
			{
				base.SkillOwner.SkillManager.AddToSkillGainModifier(SkillNames.Athletic, TraitTuning.AthleticTraitSimSkillMultiplier - 1f);
			}
			if (base.SkillOwner.CreatedSim != null && base.SkillOwner.CreatedSim.BuffManager.HasElement(BuffNames.FitAtmosphere))
			{
				base.SkillOwner.CreatedSim.SkillManager.AddToSkillGainModifier(SkillNames.Athletic, BuffFitAtmosphere.AthleticSkillMultiplier - 1f);
			}
			if (base.SkillOwner.TraitManager.HasElement(TraitNames.LycanthropyHuman))
			{
				base.SkillOwner.SkillManager.AddToSkillGainModifier(SkillNames.Athletic, TuningValues.TraitTuning.LycanthropyHumanTraitSimSkillMultiplier - 1f);
			}
			base.OnSkillAddition(suppressTNS);
		}

		/// <summary>
		/// After the base level-up logic, the HUD is asked to refresh its posture state, but only
		/// when a HUD model exists.
		/// </summary>
		public override void SkillLeveledUp()
		{
			base.SkillLeveledUp();
			HudModel hudModel = (HudModel)Responder.Instance.HudModel;
			if (hudModel != null)
			{
				hudModel.OnPostureChanged();
			}
		}

		/// <summary>
		/// Servo bot arenas start two looping sounds. Any other venue starts one and leaves
		/// classSound2 untouched.
		/// </summary>
		public override void SetupAmbientRabbitholeSkillClassSounds(ObjectGuid targetGuid, ref ObjectSound classSound1, ref ObjectSound classSound2)
		{
			if (targetGuid.ObjectFromId<IServoBotArena>() != null)
			{
				classSound1 = new ObjectSound(targetGuid, "rhole_bot_arena_class_loop");
				classSound1.StartLoop();
				classSound2 = new ObjectSound(targetGuid, "rhole_bot_arena_class_battle_oneshot");
				classSound2.StartLoop();
			}
			else
			{
				classSound1 = new ObjectSound(targetGuid, "stadium_class_loop");
				classSound1.StartLoop();
			}
		}

		/// <summary>
		/// Runs the base setup first, then applies any carry-over from the owner's ChildAthletic
		/// skill.
		/// </summary>
		public override void InitSkill()
		{
			base.InitSkill();
			DoSkillBoostFromPreviousSkill(SkillNames.ChildAthletic);
		}

		/// <summary>
		/// Adds an age gate: the base rules must pass and the owner must be a teen or older.
		/// </summary>
		public override bool OwnerCanAcquireSkill()
		{
			bool result = base.OwnerCanAcquireSkill();
			return result & base.SkillOwner.TeenOrAbove;
		}

		public Athletic(SkillNames guid)
			: base(guid)
		{
		}

		private Athletic()
		{
		}

		/// <summary>
		/// Accumulates hours, then re-evaluates lifetime opportunities. The workout event depends
		/// only on this call's hours, not on the running total, so many short sessions never send
		/// it.
		/// </summary>
		public void AddCardioTime(float hours)
		{
			mHoursCardio += hours;
			TestForNewLifetimeOpp();
			if (hours > kHoursToCountAsWorkoutForDNP)
			{
				EventTracker.SendEvent(new Event(EventTypeId.kWorkoutComplete, base.SkillOwner.CreatedSim));
			}
		}

		/// <summary>
		/// Distance is added before AddCardioTime runs, so the lifetime check inside it already
		/// sees the new distance. Jogging hours count as cardio too, which means one jogging call
		/// can also send kWorkoutComplete.
		/// </summary>
		public void AddJoggingTime(float hours)
		{
			mDistanceJogged += hours * kDistanceJoggedPerHourOfRunning;
			AddCardioTime(hours);
			EventTracker.SendEvent(new IncrementalEvent(EventTypeId.kJoggingTimeAdded, base.SkillOwner.CreatedSim, null, hours));
		}

		/// <summary>
		/// Same flow as AddCardioTime, but it feeds strength hours.
		/// </summary>
		public void AddStrengthTime(float hours)
		{
			mHoursStrength += hours;
			TestForNewLifetimeOpp();
			if (hours > kHoursToCountAsWorkoutForDNP)
			{
				EventTracker.SendEvent(new Event(EventTypeId.kWorkoutComplete, base.SkillOwner.CreatedSim));
			}
		}

		public bool IsBodyBuilder()
		{
			return mHoursStrength >= (float)kHoursStrengthForBodyBuilder;
		}

		/// <summary>
		/// Truncates toward zero for whole hours. For example, 12.9 gives 12.
		/// </summary>
		public int GetTotalHoursOfStrengthTraining()
		{
			return (int)Math.Floor(mHoursStrength);
		}

		public bool IsMarathonRunner()
		{
			return mDistanceJogged >= kDistanceJoggedForMarathonRunner;
		}

		public bool IsFitnessNut()
		{
			return mHoursCardio >= (float)kHoursCardioForFitnessNut;
		}

		/// <summary>
		/// Creates fresh wrapper objects each call, replacing any earlier lists. Entries are added
		/// in a fixed order: three tracked stats for training, then two for soccer.
		/// </summary>
		public override void CreateSkillJournalInfo()
		{
			mTrackedStats = new List<ITrackedStat>();
			mTrackedStats.Add(new HoursCardio(this));
			mTrackedStats.Add(new HoursStrength(this));
			mTrackedStats.Add(new DistanceJogged(this));
			mTrackedStats.Add(new SoccerRank(this));
			mTrackedStats.Add(new SoccerRecord(this));
			mLifetimeOpportunities = new List<ILifetimeOpportunity>();
			mLifetimeOpportunities.Add(new BodyBuilder(this));
			mLifetimeOpportunities.Add(new MarathonRunner(this));
			mLifetimeOpportunities.Add(new FitnessNut(this));
		}

		/// <summary>
		/// Returns true only when the owner is instantiated, has a current interaction, and has
		/// either the body builder status with a strength interaction or the fitness nut status
		/// with a cardio interaction. A Sim with both statuses qualifies for both kinds.
		/// </summary>
		public bool ShouldAthleticismPreventFatigue()
		{
			bool result = false;
			Sim createdSim = base.SkillOwner.CreatedSim;
			if (createdSim == null)
			{
				return result;
			}
			InteractionInstance currentInteraction = createdSim.CurrentInteraction;
			if (currentInteraction == null)
			{
				return result;
			}
			InteractionDefinition interactionDefinition = currentInteraction.InteractionDefinition;
			if (IsBodyBuilder() && interactionDefinition is IStrengthInteractionDefinition)
			{
				result = true;
			}
			else if (IsFitnessNut() && interactionDefinition is ICardioInteractionDefinition)
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Returns the same value as kHashAthleticSkill.
		/// </summary>
		public override uint GetSkillHash()
		{
			return 1592307184u;
		}

		/// <summary>
		/// Writes each counter under its fixed key after the base data. ImportContent must read the
		/// same keys, or saved values fall back to their defaults.
		/// </summary>
		public override bool ExportContent(IPropertyStreamWriter writer)
		{
			base.ExportContent(writer);
			writer.WriteFloat(3904279776u, mHoursCardio);
			writer.WriteFloat(4205371725u, mHoursStrength);
			writer.WriteFloat(3513172416u, mDistanceJogged);
			writer.WriteBool(2774768484u, mBodyBuilderIsNew);
			writer.WriteBool(1560499553u, mMarathonRunnerIsNew);
			writer.WriteBool(128355906u, mFitnessNutIsNew);
			writer.WriteInt32(525343895u, mSoccerTournamentRank);
			writer.WriteInt32(3705784205u, mSoccerTournamentMatchWins);
			writer.WriteInt32(3506541437u, mSoccerTournamentMatchLosses);
			writer.WriteInt32(4016130145u, mSoccerTournamentMatchDraws);
			return true;
		}

		/// <summary>
		/// Any missing key yields its default: 0 for counters and false for the IsNew flags.
		/// </summary>
		public override bool ImportContent(IPropertyStreamReader reader)
		{
			base.ImportContent(reader);
			reader.ReadFloat(3904279776u, out mHoursCardio, 0f);
			reader.ReadFloat(4205371725u, out mHoursStrength, 0f);
			reader.ReadFloat(3513172416u, out mDistanceJogged, 0f);
			reader.ReadBool(2774768484u, out mBodyBuilderIsNew, defaultValue: false);
			reader.ReadBool(1560499553u, out mMarathonRunnerIsNew, defaultValue: false);
			reader.ReadBool(128355906u, out mFitnessNutIsNew, defaultValue: false);
			reader.ReadInt32(525343895u, out mSoccerTournamentRank, 0);
			reader.ReadInt32(3705784205u, out mSoccerTournamentMatchWins, 0);
			reader.ReadInt32(3506541437u, out mSoccerTournamentMatchLosses, 0);
			reader.ReadInt32(4016130145u, out mSoccerTournamentMatchDraws, 0);
			return true;
		}

		/// <summary>
		/// Clears the cached id so GetSoccerOpponent chooses a new opponent on its next call.
		/// </summary>
		public void InvalidateSoccerOpponent()
		{
			mSoccerOpponent = 0uL;
		}

		/// <summary>
		/// Reuses the cached opponent only while it still resolves to a living, instantiated and
		/// valid description. Otherwise it searches again, passing the stale result along, and
		/// caches the new id, or 0 when none is found.
		/// </summary>
		public SimDescription GetSoccerOpponent()
		{
			SimDescription lastOpponent = SimDescription.Find(mSoccerOpponent);
			if (lastOpponent == null || lastOpponent.DeathStyle != 0 || lastOpponent.CreatedSim == null || lastOpponent.CreatedSim.WorldBuilderDeath != null || !lastOpponent.IsValidDescription)
			{
				lastOpponent = FindSoccerOpponentAndSetSkill(lastOpponent);
				mSoccerOpponent = ((lastOpponent != null) ? lastOpponent.SimDescriptionId : 0);
			}
			return lastOpponent;
		}

		/// <summary>
		/// Only opponents outside any household, or in a household that is neither active nor
		/// travelling, get their skill raised. A missing Athletic skill is added first. The level
		/// is raised only when it is below the rank's target: for example, at rank 2 the target is
		/// 5, a random extra of 1 makes 6, and the clamp to [4, MaxSkillLevel] leaves 6.
		/// </summary>
		private SimDescription FindSoccerOpponentAndSetSkill(SimDescription lastOpponent)
		{
			SimDescription rsult = TournamentManagement.FindSuitableOpponent(base.SkillOwner, Household.sHouseholdList, lastOpponent, GetAffinity);
			if (rsult != null && (rsult.Household == null || (!rsult.Household.IsActive && !rsult.Household.IsTravelHousehold)))
			{
				Athletic athletic = rsult.SkillManager.AddElement(SkillNames.Athletic) as Athletic;
				if (athletic != null)
				{
					int num = kSkillForOpponentPerTournamentRank[mSoccerTournamentRank];
					if (athletic.SkillLevel < num)
					{
						int skillLevel = num;
						skillLevel += RandomUtil.GetInt(0, kMaximumVarienceInSkillLevelForTournametOpponent);
						skillLevel = MathUtils.Clamp(skillLevel, kSkillForOpponentPerTournamentRank[1], athletic.MaxSkillLevel);
						athletic.ForceSkillLevelUp(skillLevel);
					}
				}
			}
			return rsult;
		}

		/// <summary>
		/// Scores a candidate by adding one point for being in a different household to
		/// MaxSkillLevel minus the distance between the candidate's level and the rank target. If
		/// MaxSkillLevel were 10 with a target of 5, an outside Sim at level 7 would score 1 + (10
		/// − 2) = 9. A Sim without the skill is scored as if at level 0.
		/// </summary>
		private int GetAffinity(SimDescription simDescription)
		{
			int num = 0;
			if (base.SkillOwner.Household != simDescription.Household)
			{
				num++;
			}
			int num2 = kSkillForOpponentPerTournamentRank[mSoccerTournamentRank];
			SkillManager skillManager = simDescription.SkillManager;
			if (skillManager != null)
			{
				if (skillManager.HasElement(SkillNames.Athletic))
				{
					int num3 = Math.Abs(num2 - skillManager.GetSkillLevel(SkillNames.Athletic));
					num += MaxSkillLevel - num3;
				}
				else
				{
					num += MaxSkillLevel - num2;
				}
			}
			return num;
		}

		/// <summary>
		/// After counting the win, the loop raises the rank while the total meets the next
		/// threshold. It can climb several steps if wins already exceed several thresholds, and
		/// stops at the array length. For example, going from 2 to 3 wins moves rank 0 to 1.
		/// </summary>
		public void AddSoccerTournamentWin(Sim opponent)
		{
			mSoccerTournamentMatchWins++;
			bool flag = false;
			while (mSoccerTournamentRank < kTournamentWinsToImproveRank.Length && mSoccerTournamentMatchWins >= kTournamentWinsToImproveRank[mSoccerTournamentRank])
			{
				mSoccerTournamentRank++;
				flag = true;
			}
			// Notifications go only to an instantiated, selectable owner. A rank-up message is
			// shown before the win message.
			Sim createdSim = base.SkillOwner.CreatedSim;
			if (createdSim != null && createdSim.IsSelectable)
			{
				if (flag)
				{
					string message = LocalizeString(createdSim.IsFemale, "SoccerRankIncreased", createdSim, mSoccerTournamentRank);
					ShowTNSWindow(message);
				}
				StyledNotification.Format notification = new StyledNotification.Format(LocalizeString(createdSim.IsFemale, "RankedSoccerMatchWon", createdSim), ObjectGuid.InvalidObjectGuid, createdSim.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
				StyledNotification.Show(notification);
			}
		}

		/// <summary>
		/// Losses only add to the record and never lower the rank.
		/// </summary>
		public void AddSoccerTournamentLoss(Sim opponent)
		{
			mSoccerTournamentMatchLosses++;
			Sim createdSim = base.SkillOwner.CreatedSim;
			if (createdSim != null && createdSim.IsSelectable)
			{
				StyledNotification.Format notification = new StyledNotification.Format(LocalizeString(createdSim.IsFemale, "RankedSoccerMatchLost", createdSim), ObjectGuid.InvalidObjectGuid, createdSim.ObjectId, StyledNotification.NotificationStyle.kGameMessageNegative);
				StyledNotification.Show(notification);
			}
		}

		/// <summary>
		/// Draws add to the record but leave the rank unchanged.
		/// </summary>
		public void AddSoccerTournamentDraw(Sim opponent)
		{
			mSoccerTournamentMatchDraws++;
			Sim createdSim = base.SkillOwner.CreatedSim;
			if (createdSim != null && createdSim.IsSelectable)
			{
				StyledNotification.Format notification = new StyledNotification.Format(LocalizeString(createdSim.IsFemale, "RankedSoccerMatchDraw", createdSim), ObjectGuid.InvalidObjectGuid, createdSim.ObjectId, StyledNotification.NotificationStyle.kGameMessageNegative);
				StyledNotification.Show(notification);
			}
		}

		/// <summary>
		/// Overwrites, rather than adds, every persisted counter and flag with the other instance's
		/// values. The cached soccer opponent is not copied.
		/// </summary>
		public override void MergeTravelData(Skill skill)
		{
			base.MergeTravelData(skill);
			Athletic athletic = skill as Athletic;
			mHoursCardio = athletic.mHoursCardio;
			mHoursStrength = athletic.mHoursStrength;
			mDistanceJogged = athletic.mDistanceJogged;
			mBodyBuilderIsNew = athletic.mBodyBuilderIsNew;
			mMarathonRunnerIsNew = athletic.mMarathonRunnerIsNew;
			mFitnessNutIsNew = athletic.mFitnessNutIsNew;
			mSoccerTournamentRank = athletic.mSoccerTournamentRank;
			mSoccerTournamentMatchWins = athletic.mSoccerTournamentMatchWins;
			mSoccerTournamentMatchLosses = athletic.mSoccerTournamentMatchLosses;
			mSoccerTournamentMatchDraws = athletic.mSoccerTournamentMatchDraws;
		}
	}
}
