/*
 * Gives a soaked pet dripping effects and a repeating alarm that makes it shake water off.
 * OnAddition starts the alarm and five effects on the instance, and OnRemoval stops the alarm and
 * disposes the effects. Each alarm tick queues a hidden ShakeWaterOff. That interaction sends
 * ReactToShakeWaterOff to nearby sims in the same room and level, may leave a puddle, and plays
 * the shake animation, and reacting sims can become soaked themselves. A rain origin changes the
 * delay timer and suppresses the puddle.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Objects.Environment;
using Sims3.Gameplay.Controllers;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Queries = Sims3.Gameplay.Queries;
using Responder = Sims3.UI.Responder;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffSoakedPet : Buff
	{
		public BuffSoakedPet(Buff.BuffData info) : base(info)
		{
		}
		public override BuffInstance CreateBuffInstance()
		{
			// OnAddition and OnRemoval act only on this instance type, so the alarm and effects
			// depend on it being created here.
			return new BuffSoakedPet.BuffInstanceSoakedPet(this, this.BuffGuid, this.EffectValue, this.TimeoutSimMinutes);
		}
		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			BuffSoakedPet.BuffInstanceSoakedPet buffInstanceSoakedPet = bi as BuffSoakedPet.BuffInstanceSoakedPet;
			if (buffInstanceSoakedPet != null)
			{
				// One random value is both the first delay and the repeat interval. From the 30 to
				// 45 range, a draw of 37.5 shakes at 37.5, 75, 112.5 minutes and so on.
				float @float = RandomUtil.GetFloat(BuffSoakedPet.kShakeFrequency[0], BuffSoakedPet.kShakeFrequency[1]);
				// The alarm is never persisted, so it is not saved with the game.
				buffInstanceSoakedPet.ShakeWaterAlarmHandle = bm.Actor.AddAlarmRepeating(@float, TimeUnit.Minutes, new AlarmTimerCallback(buffInstanceSoakedPet.ShakeAlarmCallback), @float, TimeUnit.Minutes, "SoakedPuddleAlarm", AlarmType.NeverPersisted);
				// The callback takes no arguments, so it reaches the sim through AlarmOwner, set
				// here right after the alarm.
				buffInstanceSoakedPet.AlarmOwner = bm.Actor;
				buffInstanceSoakedPet.StartFx(bm.Actor);
			}
		}
		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			BuffSoakedPet.BuffInstanceSoakedPet buffInstanceSoakedPet = bi as BuffSoakedPet.BuffInstanceSoakedPet;
			// The handle is reset to invalid and the owner cleared so the alarm is not removed
			// twice; the effects are disposed either way.
			if (buffInstanceSoakedPet != null && buffInstanceSoakedPet.ShakeWaterAlarmHandle != AlarmHandle.kInvalidHandle)
			{
				bm.Actor.RemoveAlarm(buffInstanceSoakedPet.ShakeWaterAlarmHandle);
				buffInstanceSoakedPet.ShakeWaterAlarmHandle = AlarmHandle.kInvalidHandle;
				buffInstanceSoakedPet.AlarmOwner = null;
			}
			bi.Dispose(bm);
		}
		public override float GetDelayTimer(BuffManager bm, BuffInstance bi, Origin origin)
		{
			if (origin == Origin.FromRain)
			{
				float delayTimerForRain = BuffSoaked.GetDelayTimerForRain(false);
				// A rain timer of -1 or less falls through to the base delay, as does any origin
				// other than rain.
				if (delayTimerForRain > -1f)
				{
					return delayTimerForRain;
				}
			}
			return base.GetDelayTimer(bm, bi, origin);
		}
		/// <summary>
		/// Low and high bounds, in Sim minutes, of the random shake interval, chosen once per
		/// addition.
		/// </summary>
		[Tunable, TunableComment("Range:  Sim minutes.  Description:  Number of minutes after which the sim will deposit a puddle under him.")]
		public static float[] kShakeFrequency = new float[]
		{
			30f,
			45f
		};
		public class BuffInstanceSoakedPet : BuffInstance
		{
			private VisualEffect mHeadFx;
			private VisualEffect mLArmFx;
			private VisualEffect mRArmFx;
			private VisualEffect mLThighFx;
			private VisualEffect mRThighFx;
			/// <summary>
			/// Holds kInvalidHandle whenever no shake alarm is running for this instance.
			/// </summary>
			public AlarmHandle ShakeWaterAlarmHandle = AlarmHandle.kInvalidHandle;
			public Sim AlarmOwner = null;
			private BuffInstanceSoakedPet()
			{
			}
			public BuffInstanceSoakedPet(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount)
			{
			}
			/// <summary>
			/// Only the base values are copied, so a clone starts with no alarm, no owner and no
			/// effects.
			/// </summary>
			public override BuffInstance Clone()
			{
				return new BuffSoakedPet.BuffInstanceSoakedPet(this.mBuff, this.mBuffGuid, this.mEffectValue, this.mTimeoutCount);
			}
			/// <summary>
			/// Fills the five effect fields that PauseEffects, UnpauseEffects and Dispose later act
			/// on. The two arms share one effect name, and so do the two thighs.
			/// </summary>
			public void StartFx(Sim owner)
			{
				this.mHeadFx = VisualEffect.Create("ep1SoakedDripsHead");
				this.mHeadFx.ParentTo(owner, Sim.FXJoints.Head);
				this.mHeadFx.Start();
				this.mLArmFx = VisualEffect.Create("ep1SoakedDripsArm");
				this.mLArmFx.ParentTo(owner, Sim.FXJoints.LeftForearm);
				this.mLArmFx.Start();
				this.mRArmFx = VisualEffect.Create("ep1SoakedDripsArm");
				this.mRArmFx.ParentTo(owner, Sim.FXJoints.RightForearm);
				this.mRArmFx.Start();
				this.mLThighFx = VisualEffect.Create("ep1SoakedDripsThigh");
				this.mLThighFx.ParentTo(owner, Sim.FXJoints.LeftThigh);
				this.mLThighFx.Start();
				this.mRThighFx = VisualEffect.Create("ep1SoakedDripsThigh");
				this.mRThighFx.ParentTo(owner, Sim.FXJoints.RightThigh);
				this.mRThighFx.Start();
			}
			/// <summary>
			/// Stopping keeps each effect object, so UnpauseEffects can start it again; null fields
			/// are skipped.
			/// </summary>
			public void PauseEffects()
			{
				this.PauseEffect(this.mHeadFx);
				this.PauseEffect(this.mLArmFx);
				this.PauseEffect(this.mRArmFx);
				this.PauseEffect(this.mLThighFx);
				this.PauseEffect(this.mRThighFx);
			}
			public void UnpauseEffects()
			{
				this.UnpauseEffect(this.mHeadFx);
				this.UnpauseEffect(this.mLArmFx);
				this.UnpauseEffect(this.mRArmFx);
				this.UnpauseEffect(this.mLThighFx);
				this.UnpauseEffect(this.mRThighFx);
			}
			public override void Dispose(BuffManager bm)
			{
				this.DisposeEffect(ref this.mHeadFx);
				this.DisposeEffect(ref this.mLArmFx);
				this.DisposeEffect(ref this.mRArmFx);
				this.DisposeEffect(ref this.mLThighFx);
				this.DisposeEffect(ref this.mRThighFx);
			}
			private void PauseEffect(VisualEffect effect)
			{
				if (effect != null)
				{
					effect.Stop();
				}
			}
			private void UnpauseEffect(VisualEffect effect)
			{
				if (effect != null)
				{
					effect.Start();
				}
			}
			/// <summary>
			/// The field is passed by ref so it is set to null after disposal, which makes a second
			/// Dispose do nothing.
			/// </summary>
			private void DisposeEffect(ref VisualEffect effect)
			{
				if (effect != null)
				{
					effect.Stop();
					effect.Dispose();
					effect = null;
				}
			}
			public void ShakeAlarmCallback()
			{
				// With seasons on, no shake is queued while it rains on an unsheltered pet, and
				// the repeating alarm still fires again later.
				if (SeasonsManager.Enabled && SeasonsManager.CurrentWeather == Weather.Rain && !SeasonsManager.IsShelteredFromPrecipitation(this.AlarmOwner))
				{
					return;
				}
				InteractionInstance interactionInstance = BuffSoakedPet.ShakeWaterOff.Singleton.CreateInstance(this.AlarmOwner, this.AlarmOwner, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, false);
				BuffSoakedPet.ShakeWaterOff shakeWaterOff = interactionInstance as BuffSoakedPet.ShakeWaterOff;
				shakeWaterOff.LowerPriority();
				shakeWaterOff.Hidden = true;
				// A puddle is left only when the soaking did not come from rain.
				shakeWaterOff.AddPuddle = (this.BuffOrigin != Origin.FromRain);
				this.AlarmOwner.InteractionQueue.AddNext((InteractionInstance)interactionInstance);
			}
		}
		private sealed class ShakeWaterOff : Interaction<Sim, Sim>
		{
			[Tunable, TunableComment("Sims within this radius of the shaking dog will react to it.")]
			public static float kReactionRadius = 10f;
			public static readonly InteractionDefinition Singleton = new BuffSoakedPet.ShakeWaterOff.Definition();
			public bool AddPuddle = true;
			protected override bool Run()
			{
				Lot lotCurrent = this.Actor.LotCurrent;
				Sim[] objects = Queries.GetObjects<Sim>(this.Actor.Position, BuffSoakedPet.ShakeWaterOff.kReactionRadius);
				Sim[] array = objects;
				// The query can return the shaking pet itself; it is skipped and gets no
				// reaction.
				for (int i = 0; i < array.Length; i++)
				{
					Sim sim = array[i];
					// A sim reacts if it is on the pet's lot, or if the pet's RoomId is 0, and it
					// must also share the pet's room and floor level.
					if (sim != this.Actor && (lotCurrent == sim.LotCurrent || this.Actor.RoomId == 0u))
					{
						if (this.Actor.RoomId == sim.RoomId && this.Actor.Level == sim.Level)
						{
							InteractionInstance interaction = BuffSoakedPet.ReactToShakeWaterOff.Singleton.CreateInstance(this.Actor, sim, new InteractionPriority(InteractionPriorityLevel.High), true, true);
							// Checking for duplicates keeps a sim from holding the same reaction
							// twice.
							sim.InteractionQueue.AddAfterCheckingForDuplicates(interaction);
						}
					}
				}
				if (this.AddPuddle)
				{
					// The puddle is placed at the pet's position before the animation plays.
					PuddleManager.AddPuddle(this.Actor.Position);
				}
				base.EnterStateMachine("ShakeOffWater", "Enter", "x");
				base.AnimateSim("Shake Off");
				base.AnimateSim("Exit");
				return true;
			}
			private sealed class Definition : InteractionDefinition<Sim, Sim, BuffSoakedPet.ShakeWaterOff>
			{
				/// <summary>
				/// Always passes, so the queued shake is never refused by its own test.
				/// </summary>
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
		}
		public class ReactToShakeWaterOff : Interaction<Sim, Sim>
		{
			[Tunable, TunableComment("Chance to add soaked buff after reacting.")]
			public static float kChanceToAddSoakedBuff = 1f;
			[Tunable, TunableComment("Max number of ticks to wait before reacting to the shake.")]
			public static int kTicksToWaitBeforeReacting = 50;
			public static readonly InteractionDefinition Singleton = new BuffSoakedPet.ReactToShakeWaterOff.Definition();
			/// <summary>
			/// Same interaction under the trough reaction name; with this definition the Soaked
			/// buff is added every time.
			/// </summary>
			public static readonly InteractionDefinition WaterTroughSingleton = new BuffSoakedPet.ReactToShakeWaterOff.WaterTroughDefinition();
			private static bool TestPosture(Sim a)
			{
				// Both definitions let only a standing sim react.
				return a.Posture is Sim.StandingPosture;
			}
			protected override bool Run()
			{
				base.Actor.LoopIdle();
				// The random wait, bounded by kTicksToWaitBeforeReacting, staggers the reactions
				// of several sims to the same shake.
				Simulator.Sleep((uint)RandomUtil.GetInt(BuffSoakedPet.ReactToShakeWaterOff.kTicksToWaitBeforeReacting));
				base.Actor.RouteTurnToFace(base.Target.Position);
				BuffSoakedPet.ReactToShakeWaterOff.WaterTroughDefinition waterTroughDefinition = this.InteractionObjectPair.InteractionDefinition as BuffSoakedPet.ReactToShakeWaterOff.WaterTroughDefinition;
				Origin origin = (waterTroughDefinition != null) ? Origin.None : Origin.FromWaterTrough;
				// The trough definition always adds Soaked, and the plain definition adds it at
				// the tunable chance.
				if (waterTroughDefinition != null || RandomUtil.RandomChance01(BuffSoakedPet.ReactToShakeWaterOff.kChanceToAddSoakedBuff))
				{
					base.Actor.BuffManager.AddElement(BuffNames.Soaked, origin);
				}
				base.EnterStateMachine("ShakeOffWater", "Enter", "x");
				base.AnimateSim("React To Shake");
				base.AnimateSim("Exit");
				return true;
			}
			private sealed class Definition : InteractionDefinition<Sim, Sim, BuffSoakedPet.ReactToShakeWaterOff>
			{
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return BuffSoakedPet.ReactToShakeWaterOff.TestPosture(a);
				}
			}
			private sealed class WaterTroughDefinition : InteractionDefinition<Sim, Sim, BuffSoakedPet.ReactToShakeWaterOff>
			{
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return BuffSoakedPet.ReactToShakeWaterOff.TestPosture(a);
				}
				protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
				{
					return Localization.LocalizeString("Gameplay/Objects/Pets/WaterTrough/SplashAround:ReactionName", new object[0]);
				}
			}
		}
	}
}
