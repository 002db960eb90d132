/*
 * Implements ice-cream treats, and snow cones that derive from them, as morsels whose eating
 * sequence lives in the nested EatIceCreamMorsel interaction rather than in the morsel hooks. The
 * interaction moves a standing sim with up to three wander attempts and loops the eat animation
 * for a tunable number of sim minutes. It then hands off to PostIceCreamEatBehavior, which adds
 * weight and rolls in turn for a dropped treat, brain freeze and a flavour buff. Cleanup destroys
 * the treat whenever it is still set.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Routing;

namespace Sims3.Gameplay.Objects.FoodObjects
{
	public class IceCreamItem : Morsel, ICarryableHasProductVersion
	{
		public sealed class EatIceCreamMorsel : EatMorselBase
		{
			private sealed class Definition : InteractionDefinition<Sim, IceCreamItem, IceCreamItem.EatIceCreamMorsel>
			{
				protected override bool Test(Sim a, IceCreamItem target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				protected override string GetInteractionName(Sim actor, IceCreamItem target, InteractionObjectPair iop)
				{
					if (target is SnowCone)
					{
						return Morsel.LocalizeString("EatSnowCone", new object[]
						{
							target
						});
					}
					return base.GetInteractionName(actor, target, iop);
				}
			}

			public static readonly InteractionDefinition Singleton = new IceCreamItem.EatIceCreamMorsel.Definition();

			public VisualEffect SnowConeEffect;

			protected override bool Run()
			{
				bool flag = this.Actor.Posture.Satisfies(CommodityKind.Sitting, this.Actor);
				// Autonomous runs take user-directed priority for the rest of the interaction.
				if (this.Autonomous)
				{
					this.mPriority = new InteractionPriority(InteractionPriorityLevel.UserDirected);
				}
				base.StandardEntry(false);
				// Read before eating, so the Stuffed check below reflects fullness at the start,
				// not after the treat.
				bool bCheckStuff = this.Actor.Motives.IsFullEnoughForStuffedBuff();
				bool stuffed;
				base.Target.PreConsumptionBehavior(this.Actor, this, out stuffed);
				bool flag2 = true;
				// Standing sims try up to three wanders within their current room. For example,
				// num 3 allows attempts at 3, 2 and 1 and stops at 0, which leaves flag2 false if
				// every attempt failed.
				int num = 3;
				if (!flag)
				{
					flag2 = false;
					while (!flag2)
					{
						int num2 = num;
						num = num2 - 1;
						if (num2 <= 0)
						{
							break;
						}
						flag2 = this.Actor.Wander(IceCreamTruck.kStandingWanderDistanceMin, IceCreamTruck.kStandingWanderDistanceMax, RouteDistancePreference.PreferMostDirect, new int[]
						{
							this.Actor.RoomId
						}, false);
					}
				}
				CarrySystem.ExitAndKeepHolding(this.Actor);
				base.EnterStateMachine("EatTreat", "EnterEatIceCream", new string[]
				{
					"x"
				});
				base.SetActor("iceCream", base.Target);
				// If wandering failed, no loop animation is played, but the timed eat still runs.
				if (flag2)
				{
					if (flag)
					{
						SittingPosture sittingPosture = this.Actor.Posture as SittingPosture;
						if (sittingPosture != null)
						{
							base.SetActor("sitTemplate", this.Actor.Posture.Container);
							base.SetParameter("sitTemplateSuffix", sittingPosture.Part.Target.IKSuffix);
						}
						base.AnimateSim("LoopSitEatTreat");
					}
					else
					{
						base.AnimateSim("LoopEatTreat");
					}
				}
				this.BeginCommodityUpdates();
				// kEatTime is in sim minutes. On an early exit the sim plays the exit animation
				// and the run counts as failed.
				if (base.DoTimedLoop((float)IceCreamItem.kEatTime, ExitReason.Default))
				{
					// Stuffed is added only when the morsel asked for the check, the sim was
					// already full before eating, and the buff isn't present.
					if (stuffed && bCheckStuff && !this.Actor.BuffManager.HasElement(BuffNames.Stuffed))
					{
						this.Actor.BuffManager.AddElement(BuffNames.Stuffed, Origin.FromOvereating);
					}
					this.PostIceCreamEatBehavior(this.Actor, base.Target);
				}
				else
				{
					flag2 = false;
					base.AnimateSim("ExitEatIceCream");
				}
				this.EndCommodityUpdates(flag2);
				// The treat is unparented before exit; Cleanup then destroys it.
				base.Target.UnParent();
				base.StandardExit(false, false);
				return flag2;
			}

			public override void Cleanup()
			{
				// If StandardEntry was never reached, the carried treat is released: directly when
				// yielding is allowed here, otherwise by resetting the carry state machine.
				if (!base.StandardEntryCalled)
				{
					if (Simulator.CheckYieldingContext(false))
					{
						CarrySystem.ExitCarry(this.Actor);
					}
					else
					{
						StateMachineClient carryStateMachine = this.Actor.CarryStateMachine;
						if (carryStateMachine != null)
						{
							carryStateMachine.Reset();
						}
					}
				}
				if (base.Target != null)
				{
					base.DestroyObject(base.Target);
				}
				base.Cleanup();
			}

			public void PostIceCreamEatBehavior(Sim sim, Morsel treat)
			{
				// Weight rises by kFatPercentageGain only if the result stays at or below 1. With
				// the default 0.05, weight 0.50 becomes 0.55, but 0.97 would give 1.02 and is left
				// unchanged.
				float scalar = this.Actor.SimDescription.Weight + IceCreamItem.kFatPercentageGain;
				if (scalar <= 1f)
				{
					this.Actor.SimDescription.SetBodyShape(scalar, this.Actor.SimDescription.Fitness);
				}
				float num = IceCreamTruck.kChanceOfDroppingIceCream;
				// Only standing sims can drop the treat. A drop plays the fail animation and ends
				// here with no buff.
				if (!this.Actor.Posture.Satisfies(CommodityKind.Sitting, this.Actor))
				{
					if (sim.TraitManager.HasAnyElement(IceCreamItem.kTraitsForIncreasedIceCreamDroppingChance))
					{
						num += IceCreamTruck.kChanceIncreaseOfDroppingIceCream;
					}
					if (RandomUtil.RandomChance01(num))
					{
						base.AnimateSim("EatIceCreamFail");
						return;
					}
				}
				SnowCone snowCone = treat as SnowCone;
				Origin cause = (snowCone != null) ? Origin.FromEatingSnowCone : Origin.FromEatingIceCream;
				// SimBots skip the brain-freeze roll. Brain freeze also ends the sequence without
				// a flavour buff.
				if (!sim.IsSimBot)
				{
					num = IceCreamTruck.kChanceToGetBrainFreezBuff;
					if (sim.TraitManager.HasAnyElement(IceCreamItem.kTraitsForIncreasedBrainFreezeChance))
					{
						num += IceCreamTruck.kChanceIncreaseToGetBrainFreezBuff;
					}
					if (RandomUtil.RandomChance01(num))
					{
						base.AnimateSim("BrainFreeze");
						sim.BuffManager.AddElement(BuffNames.BrainFreeze, cause);
						return;
					}
				}
				base.AnimateSim("ExitEatIceCream");
				// Snow cones always add their own buff. Ice cream rolls Yummy Goodness first and
				// tries Freezer Burn only if that roll fails.
				if (snowCone != null)
				{
					sim.BuffManager.AddElement(snowCone.BuffToAdd, cause);
					return;
				}
				if (RandomUtil.RandomChance01(IceCreamTruck.kChanceYummyGoodness))
				{
					sim.BuffManager.AddElement(BuffNames.YummyGoodness, cause);
					return;
				}
				if (RandomUtil.RandomChance01(IceCreamTruck.kChanceToGetFreezerBurnBuff))
				{
					sim.BuffManager.AddElement(BuffNames.FreezerBurn, cause);
				}
			}
		}

		[Tunable]
		[TunableComment("Range: Fat percentage.  Description:  Fat percentage gain from eating Ice Cream.")]
		private static float kFatPercentageGain = 0.05f;

		[TunableComment("Num Sim Minutes to eat ice cream"), Tunable]
		private static int kEatTime = 5;

		[Tunable, TunableComment("Traits that apply the additive chance.")]
		private static TraitNames[] kTraitsForIncreasedIceCreamDroppingChance = new TraitNames[]
		{
			TraitNames.Clumsy
		};

		[Tunable, TunableComment("Traits that apply the additive chance.")]
		private static TraitNames[] kTraitsForIncreasedBrainFreezeChance = new TraitNames[]
		{
			TraitNames.Slob
		};

		/// <summary>
		/// Eating is never refused here, and PostConsumptionBehavior is empty because the
		/// interaction applies all after-effects.
		/// </summary>
		public override bool EatMorselTest(Sim sim, bool bIsAutonomous)
		{
			return true;
		}

		public override void PostConsumptionBehavior(Sim sim)
		{
		}

		public override void PreConsumptionBehavior(Sim sim, InteractionInstance ii, out bool checkForStuffed)
		{
			ii.AddMotiveArrow(CommodityKind.Hunger, true);
			checkForStuffed = true;
			if (this is SnowCone)
			{
				EventTracker.SendEvent(EventTypeId.kEatSnowCone, sim);
			}
		}

		public override bool HandToolAllowUserPickup()
		{
			return false;
		}

		public override void OnStartup()
		{
		}

		public override string CarryModelName
		{
			get
			{
				return "treat";
			}
		}

		public ProductVersion CarryProductVersion
		{
			get
			{
				return ProductVersion.BaseGame;
			}
		}
	}
}
