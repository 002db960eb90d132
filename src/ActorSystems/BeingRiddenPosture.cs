/*
 * Runs a horse's side of being ridden. The constructor hooks mood changes, alarms, skill gains,
 * routing callbacks and rider exit reasons onto the mount and rider. OnExitPosture undoes all of
 * them, and OnReset undoes all but the lucky-mount alarm. A ThrowRider interaction can be queued
 * on the mount by a bad-mood roll, by a distress timer started when the mount is starving or
 * exhausted at mount-up, or by a direct PushThrowRider call. Repeating and one-shot alarms raise
 * liking, may grant a lucky buff, and later give the rider saddle sore. Routing callbacks add
 * riding skill only while the horse gallops.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.TuningValues;

using Sims3.Gameplay.ActorSystems;


namespace Sims3.Gameplay.ActorSystems
{
	public class BeingRiddenPosture : Posture
	{
		private BeingRiddenPosture()
		{
		}

		/// <summary>
		/// Prefixes the entry name with the class key and a colon, so "BeingRiddenPostureName" is
		/// looked up as "Sims3/Gameplay/ActorSystems/BeingRiddenPosture:BeingRiddenPostureName";
		/// isFemale selects the gendered text.
		/// </summary>
		public static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, BeingRiddenPosture.sLocalizationKey + ":" + name, parameters);
		}

		public BeingRiddenPosture(Sim mount, Sim rider, StateMachineClient smc)
			: base(smc)
		{
			this.mMount = mount;
			this.mRider = rider;
			// Every hook attached in this constructor is detached in OnExitPosture and OnReset; a
			// handler left attached would keep the mount calling into a posture that has ended.
			this.mMount.MoodManager.MoodChanged += OnHorseMoodChanged;
			// A mount that is already starving or exhausted warns the rider and starts the
			// distress throw timer. When both buffs are present, the starving message is shown.
			if (this.mMount.BuffManager.HasAnyElement(new BuffNames[]
			{
				BuffNames.StarvingPet,
				BuffNames.ExhaustedPet
			}))
			{
				string text = string.Empty;
				if (this.mMount.BuffManager.HasElement(BuffNames.StarvingPet))
				{
					text = BeingRiddenPosture.LocalizeString(this.mRider.IsFemale, "StarvingThrowWarningStartRiding", new object[]
					{
						this.mMount,
						this.mRider
					});
				}
				else
				{
					text = BeingRiddenPosture.LocalizeString(this.mRider.IsFemale, "ExhaustedThrowWarningStartRiding", new object[]
					{
						this.mMount,
						this.mRider
					});
				}
				this.mRider.ShowTNSIfSelectable(text, StyledNotification.NotificationStyle.kGameMessageNegative, this.mRider.ObjectId, this.mMount.ObjectId);
				this.AddThrowAlarm();
			}
			// Raises liking every kBenefitTimeBetweenUpdates minutes. The alarm belongs to the
			// mount and is removed by RemoveBenefitAlarm.
			this.mBenefitUpdateAlarm = this.mMount.AddAlarmRepeating(BeingRiddenPosture.kBenefitTimeBetweenUpdates, TimeUnit.Minutes, new AlarmTimerCallback(this.RidingBenefitsCallback), "Riding Benefit Alarm", AlarmType.AlwaysPersisted);
			this.StartSkillGains();
			this.TryAddLuckyMountAlarm();
			this.AddSaddleSoreAlarm();
			// Exit reasons given to the rider are copied to the mount through
			// OnRiderExitReasonAdded.
			this.mRider.OnExitReasonsAdded += this.OnRiderExitReasonAdded;
		}

		public override bool AllowsReactionOverlay()
		{
			return false;
		}

		public override bool AllowsNormalSocials()
		{
			return true;
		}

		public override bool AllowsRouting()
		{
			return true;
		}

		public Sim Rider
		{
			get
			{
				return this.mRider;
			}
		}

		public override bool PerformIdleLogic
		{
			get
			{
				return false;
			}
		}

		protected override void PopulateInteractions()
		{
		}

		/// <summary>
		/// The rider is the container, so the IsTarget check in Satisfaction treats the rider as
		/// this posture's own object.
		/// </summary>
		public override IGameObject Container
		{
			get
			{
				return this.mRider;
			}
		}

		public override string Name
		{
			get
			{
				return BeingRiddenPosture.LocalizeString(this.mMount.IsFemale, "BeingRiddenPostureName", new object[]
				{
					this.mRider
				});
			}
		}

		/// <summary>
		/// Scores 1 only when some precondition set asks for the BeingRidden commodity; null
		/// options or no match score 0.
		/// </summary>
		public override float GetAutonomyScoreMultiplierForInteraction(Sim actor, IGameObject target, PosturePreconditionOptionsData options)
		{
			if (options != null)
			{
				foreach (PosturePreconditionSetData item in options.Options)
				{
					if (item.Commodity == CommodityKind.BeingRidden)
					{
						return 1f;
					}
				}
			}
			return 0f;
		}

		/// <summary>
		/// BeingRidden is always satisfied. IsTarget is satisfied for no target, a non-Sim target
		/// or the rider itself; another Sim as target, or any other commodity, gives 0.
		/// </summary>
		public override float Satisfaction(CommodityKind condition, IGameObject target)
		{
			CommodityKind commodityKind = condition;
			if (commodityKind != CommodityKind.IsTarget)
			{
				if (commodityKind == CommodityKind.BeingRidden)
				{
					return 1f;
				}
			}
			else
			{
				if (target == null || !(target is Sim) || target == this.Container)
				{
					return 1f;
				}
			}
			return 0f;
		}

		/// <summary>
		/// A mount in motive distress leaves the posture by throwing its rider, otherwise by a
		/// normal dismount. Both run with the rider as actor at the rider's inherited priority.
		/// </summary>
		public override InteractionInstance GetStandingTransition()
		{
			if (this.mMount.Motives.InMotiveDistress)
			{
				return Sim.ThrowRider.Singleton.CreateInstance(this.mRider, this.mMount, this.mRider.InheritedPriority(), false, false);
			}
			return Sim.BeingDismounted.Singleton.CreateInstance(this.mRider, this.mMount, this.mRider.InheritedPriority(), false, false);
		}

		public override BridgeOrigin Idle()
		{
			base.Idle();
			// Returns no bridge origin, because idles are played through the rider's posture in
			// PlayScheduledIdle.
			return null;
		}

		public override void PlayScheduledIdle(IdleAnimationData idleAnimData, string jazzStateNamePrefix, bool isDistressIdle)
		{
			// Idles are played by the rider's RidingPosture with this mount passed in; if the
			// rider is in any other posture, nothing plays.
			RidingPosture ridingPosture = this.mRider.Posture as RidingPosture;
			if (ridingPosture != null)
			{
				ridingPosture.PlayScheduledIdle(this.mMount, idleAnimData, jazzStateNamePrefix, isDistressIdle);
			}
		}

		public override void Shoo(bool yield, List<Sim> shooedSims)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public override ScriptPosture GetSacsPostureParameter()
		{
			return ScriptPosture.k4LeggedActorWalking4;
		}

		/// <summary>
		/// On reset the lucky mount alarm is left alone because it is created as DeleteOnReset. The
		/// rider exit-reason handler is detached here, as in OnExitPosture.
		/// </summary>
		public override Posture OnReset(IGameObject objectBeingReset)
		{
			this.mMount.MoodManager.MoodChanged -= OnHorseMoodChanged;
			this.mRider.OnExitReasonsAdded -= OnRiderExitReasonAdded;
			base.CurrentStateMachine = null;
			this.RemoveThrowAlarm();
			this.RemoveSaddleSoreAlarm();
			this.RemoveBenefitAlarm();
			this.StopRidingSkillGains();
			return null;
		}

		/// <summary>
		/// Unlike OnReset, this also removes the lucky-mount alarm, and it calls the base exit only
		/// after all hooks are gone.
		/// </summary>
		public override void OnExitPosture()
		{
			this.mMount.MoodManager.MoodChanged -= OnHorseMoodChanged;
			this.mRider.OnExitReasonsAdded -= OnRiderExitReasonAdded;
			this.RemoveThrowAlarm();
			this.RemoveSaddleSoreAlarm();
			this.RemoveBenefitAlarm();
			this.StopRidingSkillGains();
			this.RemoveLuckyMountAlarm();
			base.OnExitPosture();
		}

		/// <summary>
		/// Reports the rider as the single object carried along on the mount's route, with
		/// bSlavesRoute false; with no rider it reports none.
		/// </summary>
		public override bool HasSlaveRouteObjects(out List<GameObject> slaveObjs, out bool bSlavesRoute)
		{
			if (this.mRider != null)
			{
				slaveObjs = new List<GameObject>();
				slaveObjs.Add(this.mRider);
				bSlavesRoute = false;
				return true;
			}
			slaveObjs = null;
			bSlavesRoute = false;
			return false;
		}

		/// <summary>
		/// Registered in StartSkillGains to fire every kRidingCallbackTime minutes while the mount
		/// travels. Ride events go out on each call. For example, a PetGallopFaster step starts
		/// riding-skill gain, and a later walking step stops it through OnHorseDoneRoutingCallback.
		/// </summary>
		public void OnHorseRoutingCallback(RouteEvent re, Sim.WalkStyle style)
		{
			EventTracker.SendEvent(EventTypeId.kSimRodeHorse, this.mRider, this.mMount);
			EventTracker.SendEvent(EventTypeId.kHorseRodeBySim, this.mMount, this.mRider);
			if (this.mMount.CurrentOutfitCategory == OutfitCategories.Bareback)
			{
				EventTracker.SendEvent(EventTypeId.kSimRodeHorseBareback, this.mRider, this.mMount);
			}
			bool flag = false;
			foreach (Sim.WalkStyle walkStyle in BeingRiddenPosture.kHorseWalkStylesThatCountAsGalloping)
			{
				if (walkStyle == style)
				{
					// The flag keeps repeated gallop callbacks from starting the gain twice. If
					// StartSkillGain returns false, the next gallop callback tries again.
					if (!this.mGainingRoutingRidingSkill)
					{
						this.mGainingRoutingRidingSkill = this.mRider.SkillManager.StartSkillGain(SkillNames.Riding, BeingRiddenPosture.kSimRidingSkillGainWhileGalloping);
					}
					flag = true;
					break;
				}
			}
			if (!flag)
			{
				this.OnHorseDoneRoutingCallback(this.mMount, true);
			}
		}

		/// <summary>
		/// Also attached to OnRouteActionsFinished. It acts only while a gallop gain is running, so
		/// calling it at other times does nothing.
		/// </summary>
		private void OnHorseDoneRoutingCallback(GameObject routingObject, bool routeSuccess)
		{
			if (this.mGainingRoutingRidingSkill)
			{
				this.mRider.SkillManager.StopSkillGain(SkillNames.Riding, BeingRiddenPosture.kSimRidingSkillGainWhileGalloping);
				this.mRider.SkillManager.HideSkillMeter();
				this.mGainingRoutingRidingSkill = false;
			}
		}

		/// <summary>
		/// The threshold and chance come from the first matching case: untrained, then mean, then
		/// default. With the defaults, a mood of -50 (at or below -45) gives a 10% throw roll,
		/// while -40 rolls nothing. A mean horse at mood 30 is below 50 and rolls 25%. Each mood
		/// change rolls again.
		/// </summary>
		private void OnHorseMoodChanged()
		{
			TraitManager traitManager = this.mMount.TraitManager;
			float num;
			float chance;
			if (traitManager.HasElement(TraitNames.UntrainedHorse))
			{
				num = TraitTuning.UntrainedHorseThrowRiderLtrThreshold;
				chance = TraitTuning.UntrainedHorseChanceToThrowRider;
			}
			else if (traitManager.HasElement(TraitNames.MeanPet))
			{
				num = (float)BeingRiddenPosture.kOrneryMoodThresholdToThrowRider;
				chance = BeingRiddenPosture.kOrneryChanceToThrowRiderWhileInBadMood;
			}
			else
			{
				num = (float)BeingRiddenPosture.kMoodThresholdToThrowRider;
				chance = BeingRiddenPosture.kChanceToThrowRiderWhileInBadMood;
			}
			if ((float)this.mMount.MoodManager.MoodValue <= num && RandomUtil.RandomChance01(chance))
			{
				this.PushThrowRider();
			}
		}

		public void PushThrowRider()
		{
			// Runs at CriticalNPCBehavior priority and is added through the duplicate-checking
			// queue call, since mood rolls, the distress timer and outside callers can all push a
			// throw.
			InteractionInstance interaction = Sim.ThrowRider.Singleton.CreateInstance(this.mRider, this.mMount, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), true, false);
			this.mMount.InteractionQueue.AddAfterCheckingForDuplicates(interaction);
		}

		public void OnRiderExitReasonAdded(ExitReason exitReasonsAdded)
		{
			this.mMount.AddExitReason(exitReasonsAdded);
		}

		/// <summary>
		/// Returns false if an alarm already exists. Otherwise it adds one only for a
		/// LuckyMountPet, then reports whether an alarm now exists. The alarm is global and owned
		/// by the mount; it first fires after one interval and repeats every interval. As
		/// DeleteOnReset, it is cleared on reset without OnReset touching it.
		/// </summary>
		public bool TryAddLuckyMountAlarm()
		{
			if (this.mLuckyMountAlarm != AlarmHandle.kInvalidHandle)
			{
				return false;
			}
			if (this.mMount.TraitManager.HasElement(TraitNames.LuckyMountPet))
			{
				this.mLuckyMountAlarm = AlarmManager.Global.AddAlarmRepeating(BeingRiddenPosture.kLuckyMountInterval, TimeUnit.Minutes, new AlarmTimerCallback(this.HandleLuckyMount), BeingRiddenPosture.kLuckyMountInterval, TimeUnit.Minutes, "LuckyMount" + this.mMount.Name, AlarmType.DeleteOnReset, this.mMount);
			}
			return this.mLuckyMountAlarm != AlarmHandle.kInvalidHandle;
		}

		public void HandleLuckyMount()
		{
			// Rolled with RandomChance, not the RandomChance01 used with the 0–1 throw chances.
			if (RandomUtil.RandomChance(BeingRiddenPosture.kLuckyMountChance))
			{
				this.mRider.BuffManager.AddElement(BuffNames.FeelingLucky, Origin.FromRidingHorse);
			}
		}

		public void RemoveLuckyMountAlarm()
		{
			if (this.mLuckyMountAlarm != AlarmHandle.kInvalidHandle)
			{
				AlarmManager.Global.RemoveAlarm(this.mLuckyMountAlarm);
				this.mLuckyMountAlarm = AlarmHandle.kInvalidHandle;
			}
		}

		/// <summary>
		/// Replaces any pending alarm, so only one saddle-sore timer exists. Riding level is
		/// clamped at 0 and mapped over 0–10 onto MinSaddleSoreTime..MaxSaddleSoreTime: level 0
		/// gives the minimum, level 5 the midpoint and level 10 the maximum. It fires once.
		/// </summary>
		public void AddSaddleSoreAlarm()
		{
			this.RemoveSaddleSoreAlarm();
			int val = Math.Max(0, this.mRider.SkillManager.GetSkillLevel(SkillNames.Riding));
			float num = MathHelpers.LinearInterpolate(0f, 10f, RidingSkill.MinSaddleSoreTime, RidingSkill.MaxSaddleSoreTime, val);
			this.mSaddleSoreSimAlarm = this.mMount.AddAlarm(num, TimeUnit.Minutes, new AlarmTimerCallback(this.SaddleSoreCallback), "Saddle Sore", AlarmType.AlwaysPersisted);
		}

		public void RemoveSaddleSoreAlarm()
		{
			// The handle is cleared after removal, so later calls pass kInvalidHandle.
			this.mMount.RemoveAlarm(this.mSaddleSoreSimAlarm);
			this.mSaddleSoreSimAlarm = AlarmHandle.kInvalidHandle;
		}

		private void SaddleSoreCallback()
		{
			// Clears the handle first, so a later AddSaddleSoreAlarm or exit does not remove an
			// alarm that has already fired.
			this.RemoveSaddleSoreAlarm();
			this.mRider.BuffManager.AddElementPaused(BuffNames.SaddleSore, Origin.FromRidingHorse);
		}

		public void AddThrowAlarm()
		{
			this.RemoveThrowAlarm();
			// Reads exactly two entries as the lower and upper bounds, so with 15 and 30 the throw
			// comes somewhere between 15 and 30 minutes in, such as 22.4.
			float time = RandomUtil.GetFloat(BeingRiddenPosture.kDistressThrowRiderDelay[0], BeingRiddenPosture.kDistressThrowRiderDelay[1]);
			this.mDistressThrowSimAlarm = this.mMount.AddAlarm(time, TimeUnit.Minutes, new AlarmTimerCallback(this.ThrowRiderCallback), "Throw Rider Alarm", AlarmType.AlwaysPersisted);
		}

		public void RemoveThrowAlarm()
		{
			this.mMount.RemoveAlarm(this.mDistressThrowSimAlarm);
			this.mDistressThrowSimAlarm = AlarmHandle.kInvalidHandle;
		}

		private void ThrowRiderCallback()
		{
			this.RemoveThrowAlarm();
			this.PushThrowRider();
		}

		private void RemoveBenefitAlarm()
		{
			this.mMount.RemoveAlarm(this.mBenefitUpdateAlarm);
			this.mBenefitUpdateAlarm = AlarmHandle.kInvalidHandle;
		}

		private void RidingBenefitsCallback()
		{
			// The relationship is looked up from the mount's side, so with the defaults liking
			// rises by 0.1 every 5 minutes, or 1.2 per sim hour.
			Relationship relationship = this.mMount.GetRelationship(this.mRider, true);
			relationship.LTR.UpdateLiking(BeingRiddenPosture.kBenefitLTRDelta);
		}

		private void StartSkillGains()
		{
			// Skill lists and delta lists are paired by index, so each delta array must be at
			// least as long as its skill array. AddElement gives the Sim the skill before gain
			// starts.
			for (int i = 0; i < BeingRiddenPosture.kBenefitSimSkillsToUpdate.Length; i++)
			{
				Skill skill = this.mRider.SkillManager.AddElement(BeingRiddenPosture.kBenefitSimSkillsToUpdate[i]);
				skill.StartSkillGain(BeingRiddenPosture.kBenefitSimSkillsToUpdateDeltas[i], false, true);
			}
			for (int j = 0; j < BeingRiddenPosture.kBenefitHorseSkillsToUpdate.Length; j++)
			{
				SkillNames skillNames = BeingRiddenPosture.kBenefitHorseSkillsToUpdate[j];
				float num = BeingRiddenPosture.kBenefitHorseSkillsToUpdateDeltas[j];
				if (skillNames == SkillNames.Racing)
				{
					RidingSkill skill2 = this.mRider.SkillManager.GetSkill<RidingSkill>(SkillNames.Riding);
					if (skill2 != null)
					{
						// Horse racing gain is scaled by the rider's riding skill, such as 0.1 ×
						// RacingSkillMultiplier; a rider without the skill leaves the base delta.
						num *= skill2.RacingSkillMultiplier;
					}
				}
				Skill skill3 = this.mMount.SkillManager.AddElement(skillNames);
				skill3.StartSkillGain(num, false, true);
			}
			this.mGainingRoutingRidingSkill = false;
			// Gallop tracking starts fresh here; the routing callbacks are removed again in
			// StopRidingSkillGains.
			this.mMount.RoutingComponent.AddTravellingEventCallback(new RoutingComponent.RouteTravelingEventCallback(this.OnHorseRoutingCallback), BeingRiddenPosture.kRidingCallbackTime);
			this.mMount.SimRoutingComponent.OnRouteActionsFinished += this.OnHorseDoneRoutingCallback;
		}

		private void StopRidingSkillGains()
		{
			SkillNames[] array = BeingRiddenPosture.kBenefitSimSkillsToUpdate;
			foreach (SkillNames name in array)
			{
				this.mRider.SkillManager.StopSkillGain(name);
			}
			array = BeingRiddenPosture.kBenefitHorseSkillsToUpdate;
			foreach (SkillNames name2 in array)
			{
				this.mMount.SkillManager.StopSkillGain(name2);
			}
			// A new delegate for the same method on this instance compares equal, so it removes
			// the callback added in StartSkillGains.
			this.mMount.RoutingComponent.RemoveTravellingEventCallback(new RoutingComponent.RouteTravelingEventCallback(this.OnHorseRoutingCallback));
			this.mMount.SimRoutingComponent.OnRouteActionsFinished -= this.OnHorseDoneRoutingCallback;
		}

		/// <summary>
		/// Every alarm handle starts as kInvalidHandle and goes back to it on removal, which lets
		/// TryAddLuckyMountAlarm tell whether an alarm exists.
		/// </summary>
		private AlarmHandle mDistressThrowSimAlarm = AlarmHandle.kInvalidHandle;

		private AlarmHandle mSaddleSoreSimAlarm = AlarmHandle.kInvalidHandle;

		private AlarmHandle mBenefitUpdateAlarm = AlarmHandle.kInvalidHandle;

		private AlarmHandle mLuckyMountAlarm = AlarmHandle.kInvalidHandle;

		private Sim mMount;

		private Sim mRider;

		/// <summary>
		/// True while OnHorseRoutingCallback has a gallop riding-skill gain running.
		/// </summary>
		private bool mGainingRoutingRidingSkill;

		private static readonly string sLocalizationKey = "Sims3/Gameplay/ActorSystems/BeingRiddenPosture";

		/// <summary>
		/// Lower and upper bounds in minutes, read by index in AddThrowAlarm.
		/// </summary>
		[TunableComment("Range in sim minutes before a rider is thrown when the horse is in distress.")]
		[Tunable]
		public static float[] kDistressThrowRiderDelay = new float[]
		{
			15f,
			30f
		};

		/// <summary>
		/// Compared against the mount's MoodValue with &lt;=, so a mood equal to the threshold can
		/// also trigger a throw.
		/// </summary>
		[Tunable]
		[TunableComment("Mood threshold for the horse under which there's a chance the horse will throw the rider.")]
		public static int kMoodThresholdToThrowRider = -45;

		[Tunable]
		[TunableComment("Chance between 0-1 that a horse will throw the rider")]
		public static float kChanceToThrowRiderWhileInBadMood = 0.1f;

		/// <summary>
		/// Used instead of the default threshold when the mount has the MeanPet trait.
		/// </summary>
		[Tunable]
		[TunableComment("Mood threshold for the horse under which there's a chance the horse will throw the rider.")]
		public static int kOrneryMoodThresholdToThrowRider = 50;

		[Tunable]
		[TunableComment("Chance between 0-1 that a horse will throw the rider")]
		public static float kOrneryChanceToThrowRiderWhileInBadMood = 0.25f;

		[Tunable]
		[TunableComment("List of rider commodities to update while riding a horse.")]
		public static CommodityKind[] kBenefitSimCommoditiesToUpdate = new CommodityKind[]
		{
			CommodityKind.Fun,
			CommodityKind.Social
		};

		[Tunable]
		[TunableComment("List of values to update each commodity when the  rider's commodities get updated.  Should match the commodities listed in 'kSimCommoditiesToUpdate'.")]
		public static float[] kBenefitSimCommoditiesToUpdateDeltas = new float[]
		{
			5f,
			5f
		};

		[Tunable]
		[TunableComment("List of sim skills to update while being ridden.")]
		public static SkillNames[] kBenefitSimSkillsToUpdate = new SkillNames[]
		{
			SkillNames.Riding
		};

		[Tunable]
		[TunableComment("List of values to update each sim's skill.  Should match the skills listed in 'kSimSkillsToUpdate'.")]
		public static float[] kBenefitSimSkillsToUpdateDeltas = new float[]
		{
			0.1f
		};

		[Tunable]
		[TunableComment("List of horse commodities to update while being ridden.")]
		public static CommodityKind[] kBenefitHorseCommoditiesToUpdate = new CommodityKind[]
		{
			CommodityKind.Fun,
			CommodityKind.Social
		};

		[Tunable]
		[TunableComment("List of values to update each commodity when the horse's commodities get updated.  Should match the commodities listed in 'kHorseCommoditiesToUpdate'.")]
		public static float[] kBenefitHorseCommoditiesToUpdateDeltas = new float[]
		{
			5f,
			5f
		};

		[Tunable]
		[TunableComment("List of horse commodities to update while being ridden.")]
		public static SkillNames[] kBenefitHorseSkillsToUpdate = new SkillNames[]
		{
			SkillNames.Racing
		};

		[TunableComment("List of values to update each horse's skill.  Should match the skills listed in 'kHorseSkillsToUpdate'.")]
		[Tunable]
		public static float[] kBenefitHorseSkillsToUpdateDeltas = new float[]
		{
			0.1f
		};

		[Tunable]
		[TunableComment("LTR gain between rider and horse per benefit update.")]
		public static float kBenefitLTRDelta = 0.1f;

		[Tunable]
		[TunableComment("Time in sim minutes between updating relationship while sim is horseback.")]
		public static float kBenefitTimeBetweenUpdates = 5f;

		[TunableComment("Time in sim minutes between checking if a horse is galloping or not.")]
		[Tunable]
		public static float kRidingCallbackTime = 2f;

		/// <summary>
		/// OnHorseRoutingCallback compares the current walk style against each entry in this list.
		/// </summary>
		[Tunable]
		[TunableComment("Points added to the rider's riding skill while the horse is galloping per callback.")]
		public static Sim.WalkStyle[] kHorseWalkStylesThatCountAsGalloping = new Sim.WalkStyle[]
		{
			Sim.WalkStyle.PetRun,
			Sim.WalkStyle.PetRun,
			Sim.WalkStyle.PetGallopFaster,
			Sim.WalkStyle.PetGallopFastest
		};

		/// <summary>
		/// Used both to start and to stop the gallop gain, so both calls pass the same rate.
		/// </summary>
		[Tunable]
		[TunableComment("Points added to the rider's riding skill while the horse is galloping per callback.")]
		private static float kSimRidingSkillGainWhileGalloping = 10f;

		[Tunable]
		[TunableComment("Points added to the horse's racing skill while the horse is galloping with a rider per callback.")]
		public static float kHorseRacingSkillGainWhileGalloping = 10f;

		[Tunable]
		[TunableComment("Lucky Mount: Interval of time to check for a sim riding a horse getting 'feelin lucky' when riding a lucky mount")]
		public static float kLuckyMountInterval = 120f;

		/// <summary>
		/// Passed to RandomUtil.RandomChance in HandleLuckyMount on every lucky-mount alarm.
		/// </summary>
		[Tunable]
		[TunableComment("Lucky Mount: Chance for a sim riding a horse getting 'feelin lucky' when riding a lucky mount")]
		public static float kLuckyMountChance = 60f;
	}
}
