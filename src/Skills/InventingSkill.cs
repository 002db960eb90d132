/*
 * Implements the inventing skill: per-Sim counters and known inventions, static invention and
 * detonation tables loaded from the "Inventing" XML data, and the detonate interactions.
 * Detonation runs as a chain of interactions. Detonate_Setup charges the Sim, strips the target's
 * interactions and plants a detonator, then continues into Detonate_Wait. Detonate_Wait rolls a
 * skill-scaled failure chance and either detonates or continues into Detonate_Failure, which
 * detonates while singeing the Sim. The detonator object and the stripped interaction list are
 * handed down the chain; whichever interaction still holds the detonator in Cleanup detonates the
 * target or destroys the detonator. The static checks here decide what counts as detonatable.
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
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.Hud;
using HeaderInfo = Sims3.UI.ObjectPicker.HeaderInfo;
using RowInfo = Sims3.UI.ObjectPicker.RowInfo;
using ColumnInfo = Sims3.UI.ObjectPicker.ColumnInfo;
using TextColumn = Sims3.UI.ObjectPicker.TextColumn;
using ThumbAndTextColumn = Sims3.UI.ObjectPicker.ThumbAndTextColumn;

namespace Sims3.Gameplay.Skills
{
	public class InventingSkill : Skill
	{
		/// <summary>
		/// Base for the skill-journal stats; each subclass reads its counter from the owning skill
		/// when Description is read, so the text always reflects the current value.
		/// </summary>
		protected abstract class InventingTrackedStat : ITrackedStat
		{
			protected InventingSkill mSkill;

			public abstract string Description
			{
				get;
			}

			public InventingTrackedStat(InventingSkill skill)
			{
				mSkill = skill;
			}

			/// <summary>
			/// Forwards to the skill's helper so stat strings use the same key prefix and the
			/// owner's gender.
			/// </summary>
			public string LocalizeString(string name, params object[] parameters)
			{
				return mSkill.LocalizeString(name, parameters);
			}
		}

		private class NumScrapCollected : InventingTrackedStat
		{
			public override string Description => LocalizeString("NumScrapCollected", mSkill.mNumScrapCollected);

			public NumScrapCollected(InventingSkill skill)
				: base(skill)
			{
			}
		}

		private class NumWidgetsMadeStat : InventingTrackedStat
		{
			public override string Description => LocalizeString("NumWidgetsMade", mSkill.mNumWidgetsMade);

			public NumWidgetsMadeStat(InventingSkill skill)
				: base(skill)
			{
			}
		}

		private class NumToysMadeStat : InventingTrackedStat
		{
			public override string Description => LocalizeString("NumToysMade", mSkill.mNumToysMade);

			public NumToysMadeStat(InventingSkill skill)
				: base(skill)
			{
			}
		}

		private class NumInventionsMadeStat : InventingTrackedStat
		{
			public override string Description => LocalizeString("NumInventionsMade", mSkill.mNumInventionsMade);

			public NumInventionsMadeStat(InventingSkill skill)
				: base(skill)
			{
			}
		}

		private class NumObjectsDetonatedStat : InventingTrackedStat
		{
			public override string Description => LocalizeString("NumObjectsDetonated", mSkill.mNumObjectsDetonated);

			public NumObjectsDetonatedStat(InventingSkill skill)
				: base(skill)
			{
			}
		}

		private class NumMiningAdventuresStat : InventingTrackedStat
		{
			public override string Description => LocalizeString("NumMiningAdventures", mSkill.mNumMiningAdventures);

			public NumMiningAdventuresStat(InventingSkill skill)
				: base(skill)
			{
			}
		}

		private class NumTimeTravels : InventingTrackedStat
		{
			public override string Description => LocalizeString("NumTimeTravels", mSkill.mNumTimeTrips);

			public NumTimeTravels(InventingSkill skill)
				: base(skill)
			{
			}
		}

		private class NumInventionsDiscoveredStat : InventingTrackedStat
		{
			/// <summary>
			/// Rounds the known-to-total ratio to two places before scaling, so 7 known out of 30
			/// gives 0.2333, then 0.23, then 23.
			/// </summary>
			public override string Description => LocalizeString("PercentInventionsDiscovered", Math.Round((double)mSkill.KnownInventions.Count / kInventionDataMap.Count, 2) * 100.0);

			public NumInventionsDiscoveredStat(InventingSkill skill)
				: base(skill)
			{
			}
		}

		/// <summary>
		/// Each lifetime opportunity stores nothing of its own: IsNew reads and writes a flag on
		/// the skill, so the flag is exported with the skill, and Completed is derived from the
		/// skill's counters against the tuning thresholds.
		/// </summary>
		private class OppWidgetWonder : ILifetimeOpportunity
		{
			private InventingSkill mSkill;

			public string Title => mSkill.LocalizeString("WidgetWonderTitle", new object[0]);

			public string RewardDescription => mSkill.LocalizeString("WidgetWonderDescription", kNumWidgetsForWidgetWonder);

			public string AchievedDescription => mSkill.LocalizeString("WidgetWonderAchieved", new object[1] { mSkill.mSkillOwner });

			public bool IsNew
			{
				get
				{
					return mSkill.mOppWidgetWonderIsNew;
				}
				set
				{
					mSkill.mOppWidgetWonderIsNew = value;
				}
			}

			public bool Completed => mSkill.OppWidgetWonderCompleted;

			public OppWidgetWonder(InventingSkill skill)
			{
				mSkill = skill;
			}
		}

		private class OppDiabolicalDetonator : ILifetimeOpportunity
		{
			private InventingSkill mSkill;

			public string Title => mSkill.LocalizeString("DiabolicalDetonatorTitle", new object[0]);

			public string RewardDescription => mSkill.LocalizeString("DiabolicalDetonatorDescription", kNumDetonationsForDiabolicalDetonator);

			public string AchievedDescription => mSkill.LocalizeString("DiabolicalDetonatorAchieved", new object[1] { mSkill.mSkillOwner });

			public bool IsNew
			{
				get
				{
					return mSkill.mOppDiabolicalDetonatorIsNew;
				}
				set
				{
					mSkill.mOppDiabolicalDetonatorIsNew = value;
				}
			}

			public bool Completed => mSkill.OppDiabolicalDetonatorCompleted;

			public OppDiabolicalDetonator(InventingSkill skill)
			{
				mSkill = skill;
			}
		}

		private class OppTheScrapper : ILifetimeOpportunity
		{
			private InventingSkill mSkill;

			public string Title => mSkill.LocalizeString("TheScrapperTitle", new object[0]);

			public string RewardDescription => mSkill.LocalizeString("TheScrapperDescription", kNumScrapForTheScrapper);

			public string AchievedDescription => mSkill.LocalizeString("TheScrapperAchieved", new object[1] { mSkill.mSkillOwner });

			public bool IsNew
			{
				get
				{
					return mSkill.mOppTheScrapperIsNew;
				}
				set
				{
					mSkill.mOppTheScrapperIsNew = value;
				}
			}

			public bool Completed => mSkill.OppTheScrapperCompleted;

			public OppTheScrapper(InventingSkill skill)
			{
				mSkill = skill;
			}
		}

		private class OppMasterInventor : ILifetimeOpportunity
		{
			private InventingSkill mSkill;

			public string Title => mSkill.LocalizeString("MasterInventorTitle", new object[0]);

			public string RewardDescription => mSkill.LocalizeString("MasterInventorDescription", kNumInventionsForMasterInventor);

			public string AchievedDescription => mSkill.LocalizeString("MasterInventorAchieved", new object[1] { mSkill.mSkillOwner });

			public bool IsNew
			{
				get
				{
					return mSkill.mOppMasterInventorIsNew;
				}
				set
				{
					mSkill.mOppMasterInventorIsNew = value;
				}
			}

			public bool Completed => mSkill.OppMasterInventorCompleted;

			public OppMasterInventor(InventingSkill skill)
			{
				mSkill = skill;
			}
		}

		private class OppKnowFrankensimRecipe : ILifetimeOpportunity
		{
			private InventingSkill mSkill;

			public string Title => mSkill.LocalizeString("KnowFrankensimRecipeTitle", new object[0]);

			/// <summary>
			/// The ingredient counts are shown only once the recipe is known; before that a generic
			/// description is returned.
			/// </summary>
			public string RewardDescription
			{
				get
				{
					if (mSkill.OppKnowFrankensimRecipeCompleted)
					{
						return mSkill.LocalizeString("KnowFrankensimRecipeDescriptionCompleted", kNumFrankensimIngredients_Palladium, kNumFrankensimIngredients_Diamonds, kNumFrankensimIngredients_LifeFruit, kNumFrankensimIngredients_Scrap);
					}
					return mSkill.LocalizeString("KnowFrankensimRecipeDescriptionincomplete", new object[0]);
				}
			}

			public string AchievedDescription => mSkill.LocalizeString("KnowFrankensimRecipeAchieved", new object[1] { mSkill.mSkillOwner });

			public bool IsNew
			{
				get
				{
					return mSkill.mOppKnowFrankensimRecipeIsNew;
				}
				set
				{
					mSkill.mOppKnowFrankensimRecipeIsNew = value;
				}
			}

			public bool Completed => mSkill.OppKnowFrankensimRecipeCompleted;

			public OppKnowFrankensimRecipe(InventingSkill skill)
			{
				mSkill = skill;
			}
		}

		public class Detonate_Setup : Interaction<Sim, GameObject>
		{
			private sealed class Definition : InteractionDefinition<Sim, GameObject, Detonate_Setup>
			{
				/// <summary>
				/// Checks the skill level first, so Sims below kSkillLevelRequiredForDetonate get a
				/// plain false with no tooltip. A plain CantDetonate result also gives no tooltip,
				/// while the specific refusal reasons each set their own message. A detonatable
				/// target is still greyed out when family funds are below its cost.
				/// </summary>
				protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					InventingSkill skill = a.SkillManager.GetSkill<InventingSkill>(SkillNames.Inventing);
					if (skill != null && skill.SkillLevel >= kSkillLevelRequiredForDetonate)
					{
						IsDetonatableResult isDetonatableResult = IsDetonateable(target);
						if (isDetonatableResult == IsDetonatableResult.CanDetonate)
						{
							DetonateObjectData detonateObjectData = GetDetonateObjectData(target);
							int detonateCost = detonateObjectData.GetDetonateCost(a);
							if (a.FamilyFunds < detonateCost)
							{
								greyedOutTooltipCallback = CreateTooltipCallback(Sims3.Gameplay.Utilities.LocalizationHelper.InsufficientFunds);
								return false;
							}
							return true;
						}
						if (isDetonatableResult == IsDetonatableResult.CantDetonateContainedObject)
						{
							greyedOutTooltipCallback = CreateTooltipCallback(Sims3.Gameplay.Utilities.Localization.LocalizeString(sLocalizationKey + ":ContainsUndetonatableObj"));
						}
						else if (isDetonatableResult == IsDetonatableResult.CantDetonateToddlerOrBelow)
						{
							greyedOutTooltipCallback = CreateTooltipCallback(Sims3.Gameplay.Utilities.Localization.LocalizeString(sLocalizationKey + ":NoDetonateBaby"));
						}
						else if (isDetonatableResult == IsDetonatableResult.CantDetonatePet)
						{
							greyedOutTooltipCallback = CreateTooltipCallback(Sims3.Gameplay.Utilities.Localization.LocalizeString(sLocalizationKey + ":NoDetonatePets"));
						}
						else if (isDetonatableResult == IsDetonatableResult.CantDetonateInTombRoom)
						{
							greyedOutTooltipCallback = CreateTooltipCallback(Sims3.Gameplay.Utilities.Localization.LocalizeString(sLocalizationKey + ":NoDetonateTombObjects"));
						}
						else if (isDetonatableResult == IsDetonatableResult.CantDetonateJunkPileAtThisTime)
						{
							greyedOutTooltipCallback = CreateTooltipCallback(Sims3.Gameplay.Utilities.Localization.LocalizeString(sLocalizationKey + ":CannotDetonateJunkPile"));
						}
					}
					return false;
				}

				protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
				{
					DetonateObjectData detonateObjectData = GetDetonateObjectData(target);
					// A target with no detonate data shows a cost of 0 in the name instead of
					// failing.
					int detonateCost = ((detonateObjectData != null) ? detonateObjectData.GetDetonateCost(actor) : 0);
					return Sims3.Gameplay.Utilities.Localization.LocalizeString(actor.IsFemale, sLocalizationKey + ":DetonateInteraction", detonateCost);
				}
			}

			/// <summary>
			/// Shared definition instance used to create and register this interaction.
			/// </summary>
			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// Detonator object owned by this interaction until it is handed to Detonate_Wait;
			/// while it is non-null, Cleanup is responsible for it.
			/// </summary>
			private GameObject mDetonator;

			/// <summary>
			/// Interactions taken off the target while it waits to explode; passed along so a
			/// failed detonation can put them back.
			/// </summary>
			private List<InteractionObjectPair> mInteractionsToRestore;

			/// <summary>
			/// The target is re-checked after routing because its state may have changed while the
			/// Sim walked. Funds are also re-checked before any money is taken.
			/// </summary>
			protected override bool Run()
			{
				if (!RouteToTarget())
				{
					return false;
				}
				if (IsDetonateable(Target) != IsDetonatableResult.CanDetonate)
				{
					return false;
				}
				DetonateObjectData detonateObjectData = GetDetonateObjectData(Target);
				int detonateCost = ((detonateObjectData != null) ? detonateObjectData.GetDetonateCost(Actor) : 0);
				if (Actor.FamilyFunds < detonateCost)
				{
					return false;
				}
				StandardEntry();
				// Cost is deducted before anything else happens, and no path later in Run refunds
				// it.
				Actor.ModifyFunds(-detonateCost);
				// Stripping the target's interactions keeps other Sims from using it while the
				// charge is set.
				mInteractionsToRestore = RemoveInteractions(Target);
				// The detonator is created at the target's position and level; the animation event
				// later moves it onto the target or nearby.
				mDetonator = GlobalFunctions.CreateObject("detonator", ProductVersion.EP2, Target.Position, Target.Level, Target.ForwardVector, null, null) as GameObject;
				EnterStateMachine("Detonator", "Enter", "x");
				SetActor("detpack", mDetonator);
				// Event 101 in the "Detonator" state machine is where the charge is placed; see
				// OnAnimationEvent.
				AddSynchronousOneShotScriptEventHandler(101u, OnAnimationEvent);
				BeginCommodityUpdates();
				AnimateSim("Exit");
				EndCommodityUpdates(succeeded: true);
				PushReactionOnNearbySims();
				RequestWalkStyle(Sim.WalkStyle.ForceRun);
				// Flee radius is the footprint diagonal, ignoring height, but at least
				// kMinimumReactRoutingRadius, with the outer ring 3 units wider. A 2 by 1 object
				// gives a diagonal of about 2.24, so the Sim routes to between 5 and 8 units away.
				Vector3 vector = Target.BoundingBox.max - Target.BoundingBox.min;
				vector.y = 0f;
				float num = Math.Max(vector.Length(), kMinimumReactRoutingRadius);
				float maxRad = num + 3f;
				Route route = Actor.CreateRoute();
				RoutePlanResult routePlanResult = route.PlanToPointRadialRange(Target.Position, num, maxRad, RouteDistancePreference.ClosestToOptimal, RouteOrientationPreference.TowardsObject, Target.LotCurrent.LotId, new int[1] { Target.RoomId });
				// First plan stays in the target's room; if that fails, the second plan drops the
				// lot and room limits, and the route is followed even if that plan also fails.
				if (!routePlanResult.Succeeded())
				{
					route.PlanToPointRadialRange(Target.Position, num, maxRad, RouteDistancePreference.ClosestToOptimal, RouteOrientationPreference.TowardsObject, 0uL, null);
				}
				Actor.DoRoute(route);
				Detonate_Wait detonate_Wait = Detonate_Wait.Singleton.CreateInstance(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer) as Detonate_Wait;
				detonate_Wait.Detonator = mDetonator;
				detonate_Wait.InteractionsToRestore = mInteractionsToRestore;
				// Ownership passes to Detonate_Wait only when the continuation is pushed; clearing
				// mDetonator then stops this Cleanup from detonating or destroying it.
				if (Actor.InteractionQueue.PushAsContinuation(detonate_Wait, true))
				{
					mDetonator = null;
				}
				StandardExit();
				return true;
			}

			/// <summary>
			/// Sims within 5 units other than the actor drop everything and get a ReactToDetonate
			/// at Fire priority that the player cannot cancel, queued to run next.
			/// </summary>
			private void PushReactionOnNearbySims()
			{
				Sim[] objects = Queries.GetObjects<Sim>(Target.Position, 5f);
				Sim[] array = objects;
				foreach (Sim sim in array)
				{
					if (sim != Actor)
					{
						sim.InteractionQueue.CancelAllInteractions();
						InteractionPriority priority = new InteractionPriority(InteractionPriorityLevel.Fire);
						ReactToDetonate reactToDetonate = ReactToDetonate.Singleton.CreateInstance(Target, sim, priority, isAutonomous: false, cancellableByPlayer: false) as ReactToDetonate;
						reactToDetonate.SimWhoDetonated = Actor;
						sim.InteractionQueue.AddNext(reactToDetonate);
					}
				}
			}

			/// <summary>
			/// If the detonator was never handed on, Cleanup tries to detonate the target itself;
			/// if the game is shutting down or detonation is refused, the detonator is unparented
			/// and destroyed instead.
			/// </summary>
			public override void Cleanup()
			{
				if (mCurrentStateMachine != null)
				{
					mCurrentStateMachine.Dispose();
					mCurrentStateMachine = null;
				}
				if (mDetonator != null && (GameStates.IsGameShuttingDown || !DetonateObject()))
				{
					mDetonator.UnParent();
					mDetonator.Destroy();
					mDetonator = null;
				}
				base.Cleanup();
			}

			/// <summary>
			/// On success the helper takes the detonator, so the field is cleared. On refusal the
			/// static DetonateObject has already put the stripped interactions back.
			/// </summary>
			private bool DetonateObject()
			{
				DetonateObjectHelper.DetonateObjectHelperParams helperParams = new DetonateObjectHelper.DetonateObjectHelperParams();
				helperParams.Detonator = mDetonator;
				helperParams.SimWhoDetonated = Actor;
				helperParams.AllowChainReactions = true;
				helperParams.InteractionsToRestore = mInteractionsToRestore;
				if (InventingSkill.DetonateObject(Target, helperParams))
				{
					mDetonator = null;
					return true;
				}
				return false;
			}

			/// <summary>
			/// Routes to the topmost parent of the target, except for vehicles, which are used as
			/// they are. The ring's inner radius is half the footprint diagonal but at least
			/// kMinimumDetonateRoutingRadius, and the outer radius is 2 units more. The destination
			/// is scored on a 30-degree cone opposite the target's forward vector. If the plan
			/// fails, FavorDestLevel is turned off and planning is retried.
			/// </summary>
			private bool RouteToTarget()
			{
				Route route = Actor.CreateRoute();
				RoutePlanResult routePlanResult = default(RoutePlanResult);
				GameObject gameObject = Target;
				if (!(Target is Vehicle))
				{
					gameObject = GetBaseObject(Target);
				}
				Vector3 vector = gameObject.BoundingBox.max - gameObject.BoundingBox.min;
				vector.y = 0f;
				float num = Math.Max(vector.Length() / 2f, kMinimumDetonateRoutingRadius);
				RouteDestinations.RadialRangeDestination radialRangeDestination = new RouteDestinations.RadialRangeDestination();
				radialRangeDestination.mCenterPoint = gameObject.Position;
				radialRangeDestination.mFacingPreference = RouteOrientationPreference.TowardsObject;
				radialRangeDestination.mfMinRadius = num;
				radialRangeDestination.mfMaxRadius = num + 2f;
				radialRangeDestination.mConeVector = Target.ForwardVector * -1f;
				radialRangeDestination.mfConeAngle = 30f;
				radialRangeDestination.mTargetObject = gameObject;
				radialRangeDestination.ScoreFunctionWeights[2] = 1f;
				route.AddDestination(radialRangeDestination);
				route.SetOption(Route.RouteOption.FavorDestLevel, true);
				route.SetOption(Route.RouteOption.ForceInteraction, false);
				route.SetValidRooms(Target.LotCurrent.LotId, new int[1] { Target.RoomId });
				routePlanResult = route.Plan();
				if (!routePlanResult.Succeeded())
				{
					route.SetOption(Route.RouteOption.FavorDestLevel, false);
					routePlanResult = route.Plan();
				}
				return Actor.DoRoute(route);
			}

			/// <summary>
			/// Moves the detonator from the animation onto the target: first into the slot chosen
			/// by ChooseSlot, where 0 means none was found, then to a spot found nearby. If
			/// placement worked it is made visible; if not, it is destroyed and the field cleared,
			/// so nothing later handles it.
			/// </summary>
			private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
			{
				bool flag = false;
				Slot slot = ChooseSlot();
				mDetonator.UnParent();
				flag = slot != 0;
				if (flag)
				{
					flag = mDetonator.ParentToSlot(Target, slot);
				}
				if (!flag)
				{
					Vector3 location = new Vector3(Target.Position);
					Vector3 forwardVector = new Vector3(Target.ForwardVector);
					flag = GlobalFunctions.FindGoodLocationNearby(mDetonator, ref location, ref forwardVector);
					if (flag)
					{
						mDetonator.SetPosition(location);
						mDetonator.SetForward(forwardVector);
					}
				}
				if (flag)
				{
					mDetonator.SetHiddenFlags(HiddenFlags.Nothing);
				}
				else
				{
					mDetonator.Destroy();
					mDetonator = null;
				}
			}

			/// <summary>
			/// Tries the object's preferred slots in random order and takes the first free one. If
			/// all are taken, it tries the target's other containment slots, again in random order,
			/// skipping the preferred ones already tried. Returns slot 0 when every candidate is
			/// occupied.
			/// </summary>
			private Slot ChooseSlot()
			{
				DetonateObjectData detonateObjectData = GetDetonateObjectData(Target);
				List<Slot> list = new List<Slot>(detonateObjectData.PreferedSlots);
				List<Slot> list2 = new List<Slot>(list);
				while (list2.Count > 0)
				{
					Slot randomObjectFromList = RandomUtil.GetRandomObjectFromList(list2);
					if (!Target.IsSlotOccupied(randomObjectFromList))
					{
						return randomObjectFromList;
					}
					list2.Remove(randomObjectFromList);
				}
				list2.AddRange(Target.GetContainmentSlots());
				while (list2.Count > 0)
				{
					Slot randomObjectFromList2 = RandomUtil.GetRandomObjectFromList(list2);
					if (!list.Contains(randomObjectFromList2) && !Target.IsSlotOccupied(randomObjectFromList2))
					{
						return randomObjectFromList2;
					}
					list2.Remove(randomObjectFromList2);
				}
				return (Slot)0u;
			}
		}

		/// <summary>
		/// Runs as the continuation of Detonate_Setup and receives its detonator and stripped
		/// interactions through the public fields.
		/// </summary>
		public sealed class Detonate_Wait : Interaction<Sim, GameObject>
		{
			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, GameObject, Detonate_Wait>
			{
				/// <summary>
				/// Always passes, since the checks were made by Detonate_Setup before it pushed
				/// this interaction.
				/// </summary>
				protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
				{
					DetonateObjectData detonateObjectData = GetDetonateObjectData(target);
					int detonateCost = ((detonateObjectData != null) ? detonateObjectData.GetDetonateCost(actor) : 0);
					return Sims3.Gameplay.Utilities.Localization.LocalizeString(actor.IsFemale, sLocalizationKey + ":DetonateInteraction", detonateCost);
				}
			}

			public GameObject Detonator;

			public List<InteractionObjectPair> InteractionsToRestore;

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				StandardEntry();
				EnterStateMachine("Detonator", "Enter Detonate Wait", "x");
				AnimateSim("Loop Detonate Wait");
				BeginCommodityUpdates();
				// Waits 3 seconds in the loop animation; the loop's result becomes this
				// interaction's return value whichever way the roll goes.
				bool flag = DoTimedLoop(3f, ExitReason.Default);
				EndCommodityUpdates(flag);
				InventingSkill skill = Actor.SkillManager.GetSkill<InventingSkill>(SkillNames.Inventing);
				// The failure chance falls linearly from kChanceDetonateFailureAtMinLevel at the
				// unlock level to kChanceDetonateFailureAtMaxLevel at level 10. With the defaults,
				// a level 7 Sim has 0.5 - 0.45 * 2/5 = 0.32.
				float max = MathHelpers.LinearInterpolate(kSkillLevelRequiredForDetonate, 10f, kChanceDetonateFailureAtMinLevel, kChanceDetonateFailureAtMaxLevel, skill.SkillLevel);
				if (!RandomUtil.RandomChance01(max))
				{
					// On success the actual detonation happens at animation event 102 during the
					// exit animation, not immediately.
					AddOneShotScriptEventHandler(102u, OnAnimationEvent);
					AnimateSim("Exit Detonate Success");
				}
				else
				{
					AnimateSim("Exit Detonate Fail");
					Detonate_Failure detonate_Failure = Detonate_Failure.Singleton.CreateInstance(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer) as Detonate_Failure;
					detonate_Failure.Detonator = Detonator;
					detonate_Failure.InteractionsToRestore = InteractionsToRestore;
					// As in Detonate_Setup, the detonator passes to the failure interaction only
					// if the continuation is pushed; otherwise Cleanup here detonates or destroys
					// it.
					if (Actor.InteractionQueue.PushAsContinuation(detonate_Failure, true))
					{
						Detonator = null;
					}
				}
				StandardExit();
				return flag;
			}

			/// <summary>
			/// Same hand-off rule as Detonate_Setup.Cleanup: a detonator still held here is used to
			/// detonate, or destroyed if that is refused or the game is closing.
			/// </summary>
			public override void Cleanup()
			{
				if (mCurrentStateMachine != null)
				{
					mCurrentStateMachine.Dispose();
					mCurrentStateMachine = null;
				}
				if (Detonator != null && (GameStates.IsGameShuttingDown || !DetonateObject()))
				{
					Detonator.UnParent();
					Detonator.Destroy();
					Detonator = null;
				}
				base.Cleanup();
			}

			private bool DetonateObject()
			{
				DetonateObjectHelper.DetonateObjectHelperParams helperParams = new DetonateObjectHelper.DetonateObjectHelperParams();
				helperParams.Detonator = Detonator;
				helperParams.SimWhoDetonated = Actor;
				helperParams.AllowChainReactions = true;
				helperParams.InteractionsToRestore = InteractionsToRestore;
				if (InventingSkill.DetonateObject(Target, helperParams))
				{
					Detonator = null;
					return true;
				}
				return false;
			}

			/// <summary>
			/// Handler for event 102 of the success exit animation; a successful detonation clears
			/// the held detonator so Cleanup leaves it alone.
			/// </summary>
			private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
			{
				if (DetonateObject())
				{
					Detonator = null;
				}
			}
		}

		public sealed class Detonate_Failure : Interaction<Sim, GameObject>
		{
			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, GameObject, Detonate_Failure>
			{
				protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
				{
					DetonateObjectData detonateObjectData = GetDetonateObjectData(target);
					int detonateCost = ((detonateObjectData != null) ? detonateObjectData.GetDetonateCost(actor) : 0);
					return Sims3.Gameplay.Utilities.Localization.LocalizeString(actor.IsFemale, sLocalizationKey + ":DetonateInteraction", detonateCost);
				}
			}

			public GameObject Detonator;

			public List<InteractionObjectPair> InteractionsToRestore;

			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// The Sim walks back to the target, looks puzzled, is switched into the singed outfit,
			/// and the detonation happens between the outfit preparation and the outfit change. The
			/// Singed buff is added after the change.
			/// </summary>
			protected override bool Run()
			{
				RequestWalkStyle(Sim.WalkStyle.FastWalk);
				RouteToTarget();
				StandardEntry();
				Actor.PlaySoloAnimation("a_idle_neutral_scratchHead_x", true);
				BuffSinged.SetupSingedOutfit(Actor);
				Sim.SwitchOutfitHelper switchOutfitHelper = new Sim.SwitchOutfitHelper(Actor, OutfitCategories.Singed, 0);
				switchOutfitHelper.Start();
				switchOutfitHelper.Wait(true);
				BeginCommodityUpdates();
				EndCommodityUpdates(succeeded: true);
				// The return value is not checked here; if detonation is refused, the detonator is
				// still held and Cleanup destroys it.
				DetonateObject();
				switchOutfitHelper.ChangeOutfit();
				switchOutfitHelper.Dispose();
				Actor.BuffManager.AddElement(BuffNames.Singed, Origin.FromDetonate);
				Actor.PlaySoloAnimation("a_react_annoyed_sigh_standing_x", true);
				StandardExit();
				return true;
			}

			public override void Cleanup()
			{
				if (mCurrentStateMachine != null)
				{
					mCurrentStateMachine.Dispose();
					mCurrentStateMachine = null;
				}
				if (Detonator != null && (GameStates.IsGameShuttingDown || !DetonateObject()))
				{
					Detonator.UnParent();
					Detonator.Destroy();
					Detonator = null;
				}
				base.Cleanup();
			}

			private bool DetonateObject()
			{
				DetonateObjectHelper.DetonateObjectHelperParams helperParams = new DetonateObjectHelper.DetonateObjectHelperParams();
				helperParams.Detonator = Detonator;
				helperParams.SimWhoDetonated = Actor;
				helperParams.AllowChainReactions = true;
				helperParams.InteractionsToRestore = InteractionsToRestore;
				if (InventingSkill.DetonateObject(Target, helperParams))
				{
					Detonator = null;
					return true;
				}
				return false;
			}

			/// <summary>
			/// A fixed ring 1 to 4 units from the target, scored on the same rear cone as
			/// Detonate_Setup. The plan result is not checked and the route is followed regardless.
			/// </summary>
			private bool RouteToTarget()
			{
				Route route = Actor.CreateRoute();
				RouteDestinations.RadialRangeDestination radialRangeDestination = new RouteDestinations.RadialRangeDestination();
				radialRangeDestination.mCenterPoint = Target.Position;
				radialRangeDestination.mFacingPreference = RouteOrientationPreference.TowardsObject;
				radialRangeDestination.mfMinRadius = 1f;
				radialRangeDestination.mfMaxRadius = 4f;
				radialRangeDestination.mConeVector = Target.ForwardVector * -1f;
				radialRangeDestination.mfConeAngle = 30f;
				radialRangeDestination.mTargetObject = Target;
				radialRangeDestination.ScoreFunctionWeights[2] = 1f;
				route.AddDestination(radialRangeDestination);
				route.SetOption(Route.RouteOption.FavorDestLevel, true);
				route.SetOption(Route.RouteOption.ForceInteraction, false);
				route.SetValidRooms(Target.LotCurrent.LotId, new int[1] { Target.RoomId });
				route.Plan();
				return Actor.DoRoute(route);
			}
		}

		/// <summary>
		/// Pushed onto bystanders by Detonate_Setup: the Sim flees, shows anger at the detonating
		/// Sim and loses relationship with them.
		/// </summary>
		private sealed class ReactToDetonate : Interaction<Sim, GameObject>
		{
			private sealed class Definition : InteractionDefinition<Sim, GameObject, ReactToDetonate>
			{
				protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			[Tunable]
			[TunableComment("Increase in LTR Due to detonation")]
			private static float kLtrIncrease = -0.75f;

			[Tunable]
			[TunableComment("Target STC due to detonation.  Must be Valid STC enum value")]
			private static CommodityTypes kStcFromDetonate = CommodityTypes.Steamed;

			[Tunable]
			[TunableComment("Target STC value due to detonation")]
			private static float kStcValueFromDetonate = -75f;

			[Tunable]
			[TunableComment("Minimum Distance sim should run away from the object being detonated.")]
			private static float kMinRunAwayRadius = 5f;

			[Tunable]
			[TunableComment("Maximum Distance sim should run away from the object being detonated.")]
			private static float kMaxRunAwayRadius = 11f;

			public Sim SimWhoDetonated;

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				RunAway();
				StandardEntry(false);
				BeginCommodityUpdates();
				Actor.LoopIdle();
				PlayReactionAndUpdateRelationship(Actor, SimWhoDetonated);
				Actor.LoopIdle();
				EndCommodityUpdates(succeeded: true);
				StandardExit(false);
				return true;
			}

			/// <summary>
			/// Flees to 5 to 11 units from the target, first within the target's room and, if that
			/// fails, anywhere on the lot. Humans use the forced run; other Sims use the pet run
			/// style.
			/// </summary>
			private bool RunAway()
			{
				Route route = Actor.CreateRoute();
				RoutePlanResult routePlanResult = default(RoutePlanResult);
				RouteDestinations.RadialRangeDestination radialRangeDestination = new RouteDestinations.RadialRangeDestination();
				radialRangeDestination.mCenterPoint = Target.Position;
				radialRangeDestination.mFacingPreference = RouteOrientationPreference.TowardsObject;
				radialRangeDestination.mfMinRadius = kMinRunAwayRadius;
				radialRangeDestination.mfMaxRadius = kMaxRunAwayRadius;
				radialRangeDestination.mTargetObject = Target;
				radialRangeDestination.ScoreFunctionWeights[0] = 1f;
				route.AddDestination(radialRangeDestination);
				route.SetValidRooms(Target.LotCurrent.LotId, new int[1] { Target.RoomId });
				routePlanResult = route.Plan();
				if (!routePlanResult.Succeeded())
				{
					// Yields one simulator tick before replanning the relaxed route.
					Simulator.Sleep(0u);
					route.SetValidRooms(Target.LotCurrent.LotId, null);
					routePlanResult = route.Plan();
				}
				if (Actor.IsHuman)
				{
					RequestWalkStyle(Sim.WalkStyle.ForceRun);
				}
				else
				{
					RequestWalkStyle(Sim.WalkStyle.PetRun);
				}
				return Actor.DoRoute(route);
			}

			/// <summary>
			/// The angry reaction always plays; the relationship change needs a known detonating
			/// Sim whom this Sim can socialize with. Liking drops by kLtrIncrease, which is
			/// negative by default, and the short-term context is pushed towards kStcFromDetonate.
			/// </summary>
			public static void PlayReactionAndUpdateRelationship(Sim s, Sim simWhoDetonated)
			{
				s.PlayReaction(ReactionTypes.Angry, simWhoDetonated, ThoughtBalloonAxis.kDislike, ReactionSpeed.Immediate);
				if (simWhoDetonated != null && OccultImaginaryFriend.CanSimSocializeWithSim(s, simWhoDetonated))
				{
					Relationship relationship = Relationship.Get(s, simWhoDetonated, true);
					if (relationship != null)
					{
						relationship.LTR.UpdateLiking(kLtrIncrease);
						relationship.UpdateSTCFromOutsideConversation(s, simWhoDetonated, kStcFromDetonate, kStcValueFromDetonate);
					}
				}
			}
		}

		/// <summary>
		/// A Sim caught near a blast idles, is switched to the singed outfit unless already singed,
		/// waits kReactToSingedByDetonateIdleTime, then reacts like a bystander towards the
		/// detonating Sim.
		/// </summary>
		public class SingeSimNearDetonation : Interaction<Sim, Sim>
		{
			private sealed class Definition : InteractionDefinition<Sim, Sim, SingeSimNearDetonation>
			{
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			public Sim SimWhoDetonated;

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				StandardEntry();
				EnterStateMachine("Detonator", "Enter Idle", "x");
				AnimateSim("Loop Idle");
				if (!Actor.BuffManager.HasAnyElement(BuffNames.Singed, BuffNames.SingedElectricity))
				{
					BuffSinged.SetupSingedOutfit(Actor);
					using (Sim.SwitchOutfitHelper switchOutfitHelper = new Sim.SwitchOutfitHelper(Actor, OutfitCategories.Singed, 0))
					{
						switchOutfitHelper.Start();
						switchOutfitHelper.Wait(true);
						switchOutfitHelper.ChangeOutfit();
					}
					Actor.BuffManager.AddElement(BuffNames.Singed, Origin.FromDetonate);
				}
				BeginCommodityUpdates();
				DoTimedLoop(kReactToSingedByDetonateIdleTime, ExitReason.Default);
				ReactToDetonate.PlayReactionAndUpdateRelationship(Actor, SimWhoDetonated);
				EndCommodityUpdates(succeeded: true);
				// Adds Singed again after the reaction; this also runs for Sims who already had a
				// singed buff and skipped the outfit change.
				Actor.BuffManager.AddElement(BuffNames.Singed, Origin.FromDetonate);
				AnimateSim("Exit Idle");
				StandardExit();
				return true;
			}
		}

		/// <summary>
		/// Prefix for this skill's localization keys; names are appended after a colon.
		/// </summary>
		public static string sLocalizationKey = "Gameplay/Skills/Inventing";

		/// <summary>
		/// Keys that tag each value in the export property stream; ImportContent reads by the same
		/// keys, so a changed key would make import fall back to its defaults.
		/// </summary>
		private const uint kExportGuidNumScrapCollected = 156424287u;

		private const uint kExportGuidNumWidgetsMade = 156424288u;

		private const uint kExportGuidNumToysMade = 156424289u;

		private const uint kExportGuidNumInventionsMade = 156424290u;

		private const uint kExportGuidNumObjectsDetonated = 156424291u;

		private const uint kExportGuidNumMiningAdventures = 156424292u;

		private const uint kExportGuidNumTimeTrips = 156424293u;

		private const uint kExportGuidKnowsFrankensimRecipe = 159296210u;

		private const uint kExportGuidKnownInventions = 156434260u;

		private const uint kExportGuidOppWidgetWonderIsNew = 156512031u;

		private const uint kExportGuidOppDiabolicalDetonatorIsNew = 156512509u;

		private const uint kExportGuidOppMasterInventorIsNew = 156513284u;

		private const uint kExportGuidOppTheScrapperIsNew = 156512961u;

		private const uint kExportGuidOppKnowFrankensimRecipeIsNew = 159037165u;

		private const uint kExportGuidInventionsMadeString = 160165229u;

		private const uint kExportGuidInventionsMadeCount = 160165230u;

		[Tunable]
		[TunableComment("How much the Inventing class costs, in Simoleons")]
		public static int kClassInventCost = 300;

		[Tunable]
		[TunableComment("How much the Inventing class lasts, in Sim minutes")]
		public static float kClassInventDuration = 120f;

		[Tunable]
		[TunableComment("How many widgets a Sim must make to achieve Widget Wonder lifetime opp")]
		public static int kNumWidgetsForWidgetWonder = 150;

		[Tunable]
		[TunableComment("How many objects a sim must detonate to achieve Diabolical Detonator lifetime opp")]
		public static int kNumDetonationsForDiabolicalDetonator = 150;

		[Tunable]
		[TunableComment("How many units of scrap a Sim must to achieve The scrapper lifetime opp")]
		public static int kNumScrapForTheScrapper = 200;

		[Tunable]
		[TunableComment("How many specialty inventions a Sim must make to achieve Master Inventor lifetime opp")]
		public static int kNumInventionsForMasterInventor = 50;

		[Tunable]
		[TunableComment("Skill level at which Detonate Interaction is Unlocked")]
		public static int kSkillLevelRequiredForDetonate = 5;

		[Tunable]
		[TunableComment("Range: 0-1 Description: Chance of detonation failure at min skill level")]
		public static float kChanceDetonateFailureAtMinLevel = 0.5f;

		[Tunable]
		[TunableComment("Range: 0-1 Description: Chance of detonation failure at max skill level")]
		public static float kChanceDetonateFailureAtMaxLevel = 0.05f;

		[Tunable]
		[TunableComment("Range: 0-1 Description: Chance of nearby object catching on fire when current object explodes")]
		public static float kChanceNearbyObjCatchingFire = 0.3f;

		[Tunable]
		[TunableComment("Range: 0 - N Description: Time delay between chain reaction explosion depths in Sim seconds")]
		public static float kTimeBetweenChainExplosions = 20f;

		[Tunable]
		[TunableComment("Range: 0 - N Description: The minimum radius a sim will route to detonate an object.")]
		public static float kMinimumDetonateRoutingRadius = 1.5f;

		[Tunable]
		[TunableComment("Range: 0 - N Description: The minimum radius a sim will route away after throwing the detonator on an object.")]
		public static float kMinimumReactRoutingRadius = 5f;

		[Tunable]
		[TunableComment("How many bars of palladium are needed to make Frankensim")]
		public static int kNumFrankensimIngredients_Palladium = 3;

		[Tunable]
		[TunableComment("How many pink heart cut diamonds are needed to make Frankensim")]
		public static int kNumFrankensimIngredients_Diamonds = 1;

		[Tunable]
		[TunableComment("How many life fruits are needed to make Frankensim")]
		public static int kNumFrankensimIngredients_LifeFruit = 3;

		[Tunable]
		[TunableComment("How many units of scrap are needed to make Frankensim")]
		public static int kNumFrankensimIngredients_Scrap = 3;

		[Tunable]
		[TunableComment("Multiplier for giving sim extra scrap for all interactions if they have gotten 'The Scrapper' lifetime opportunity")]
		public static float kTheScraperScrapMultiplier = 2f;

		[Tunable]
		[TunableComment("Additive multiplier for how much scrap is needed to make an invention if its a cheap toy.")]
		public static float kScrapCostMultiplyerIfCheapToy = -0.5f;

		[Tunable]
		[TunableComment("[Singing Sims near blast] Amount of time in sim Minutes to idle before playing reaction animations.")]
		public static float kReactToSingedByDetonateIdleTime = 1f;

		[Tunable]
		[TunableComment("Num Days on Notice for Community Detonate Damage. How many days since the last detonation on community property at which point you go back to getting a warning.")]
		public static int kDaysOnNotice = 2;

		[Tunable]
		[TunableComment("Community Detonate damage amount at which to start giving Low Fine.")]
		public static int kCommunityDamageAmountLow = 100;

		[Tunable]
		[TunableComment("Community Detonate damage amount at which to start giving Medium Fine.")]
		public static int kCommunityDamageAmountMedium = 500;

		[Tunable]
		[TunableComment("Community Detonate damage amount at which to start giving High Fine.")]
		public static int kCommunityDamageAmountHigh = 1000;

		[Tunable]
		[TunableComment("Multiplier for how much to fine the player for detonating on a community lot. Fine = [amount damage done * Multiplier]")]
		public static float kCommunityDamageFineMultiplier = 0.9f;

		[Tunable]
		[TunableComment("Range: 0-1 Description: Additive chance of a sim with diabolical detonator not getting caught for detonating on a community lot")]
		public static float kChanceNotCaughtAndFined = 0.5f;

		[Tunable]
		[TunableComment("Range: 0-1 Description: Additive chance of a sim with lucky trait not getting caught for detonating on a community lot")]
		public static float kChanceNotCaughtAndFinedLucky = 0.2f;

		/// <summary>
		/// Every invention loaded from the "Inventions" table, keyed by medator name; filled by
		/// LoadInventionData and shared by all Sims.
		/// </summary>
		public static Dictionary<string, InventionData> kInventionDataMap = new Dictionary<string, InventionData>();

		/// <summary>
		/// Detonation tuning per object class, loaded by LoadDetonateData; lookups walk base types,
		/// so an entry for a base class covers its subclasses.
		/// </summary>
		public static Dictionary<Type, DetonateObjectData> kTypeToDetonateDataMap = new Dictionary<Type, DetonateObjectData>();

		/// <summary>
		/// Five detonation effect names, listed from smallest to largest.
		/// </summary>
		public static readonly string[] kDetonateEffectNames = new string[5] { "ep2DetonateMini", "ep2DetonateSmall", "ep2DetonateMedium", "ep2DetonateLarge", "ep2DetonateXLarge" };

		/// <summary>
		/// Objects currently exploding; the detonatability checks treat them as not detonatable
		/// again and skip them as contained objects.
		/// </summary>
		public static List<GameObject> sObjectsBeingDetonated = new List<GameObject>();

		public static readonly string kInventionTooltipStringKey = "Gameplay/Objects/HobbiesSkills/Inventing:CustomTooltip";

		public static readonly string kInventionCatalogStringKey = "Gameplay/Skills/Inventing:MasterNameOverride";

		/// <summary>
		/// Medator names of the inventions this Sim has discovered; a name may be kept here even
		/// when its data is not in kInventionDataMap.
		/// </summary>
		public List<string> KnownInventions;

		public bool KnowsFrankensimRecipe;

		/// <summary>
		/// Journal lists are rebuilt by CreateSkillJournalInfo and are not persisted.
		/// </summary>
		[Persistable(false)]
		private List<ITrackedStat> mTrackedStats;

		[Persistable(false)]
		private List<ILifetimeOpportunity> mLifetimeOpportunities;

		/// <summary>
		/// Times each invention has been made, keyed by medator name; a missing key means zero.
		/// </summary>
		private Dictionary<string, int> mNumInventionsMadeMap;

		private int mNumScrapCollected;

		private int mNumWidgetsMade;

		private int mNumToysMade;

		private int mNumInventionsMade;

		private int mNumObjectsDetonated;

		private int mNumMiningAdventures;

		private int mNumTimeTrips;

		/// <summary>
		/// Alarm that marks the community-detonation notice period; while it is valid, the next
		/// community detonation is fined instead of warned.
		/// </summary>
		private AlarmHandle mDetonateWarningHandle = AlarmHandle.kInvalidHandle;

		/// <summary>
		/// Whether each lifetime opportunity is still unseen; all start as true and are exported
		/// with the skill.
		/// </summary>
		private bool mOppWidgetWonderIsNew = true;

		private bool mOppDiabolicalDetonatorIsNew = true;

		private bool mOppTheScrapperIsNew = true;

		private bool mOppMasterInventorIsNew = true;

		private bool mOppKnowFrankensimRecipeIsNew = true;

		public bool OppWidgetWonderCompleted => mNumWidgetsMade >= kNumWidgetsForWidgetWonder;

		public bool OppDiabolicalDetonatorCompleted => mNumObjectsDetonated >= kNumDetonationsForDiabolicalDetonator;

		public bool OppTheScrapperCompleted => mNumScrapCollected >= kNumScrapForTheScrapper;

		public bool OppMasterInventorCompleted => mNumInventionsMade >= kNumInventionsForMasterInventor;

		public bool OppKnowFrankensimRecipeCompleted => KnowsFrankensimRecipe;

		public override List<ITrackedStat> TrackedStats => mTrackedStats;

		public override List<ILifetimeOpportunity> LifetimeOpportunities => mLifetimeOpportunities;

		/// <summary>
		/// Builds "Gameplay/Skills/Inventing:" plus the name and localizes it for the owner's
		/// gender.
		/// </summary>
		public string LocalizeString(string name, params object[] parameters)
		{
			return Sims3.Gameplay.Utilities.Localization.LocalizeString(base.SkillOwner.IsFemale, sLocalizationKey + ":" + name, parameters);
		}

		public InventingSkill(SkillNames guid)
			: base(guid)
		{
		}

		private InventingSkill()
		{
		}

		/// <summary>
		/// A clone gets fresh empty invention collections so it does not share them with the skill
		/// it was cloned from.
		/// </summary>
		public override Skill Clone(SimDescription owner)
		{
			InventingSkill obj = base.Clone(owner) as InventingSkill;
			obj.KnownInventions = new List<string>();
			obj.mNumInventionsMadeMap = new Dictionary<string, int>();
			return obj;
		}

		/// <summary>
		/// Copies counters and flags from the other skill; the two lists and the made-count map are
		/// assigned by reference, so both skills then share the same instances.
		/// </summary>
		public override void MergeTravelData(Skill skill)
		{
			base.MergeTravelData(skill);
			InventingSkill inventingSkill = skill as InventingSkill;
			KnownInventions = inventingSkill.KnownInventions;
			KnowsFrankensimRecipe = inventingSkill.KnowsFrankensimRecipe;
			mNumInventionsMadeMap = inventingSkill.mNumInventionsMadeMap;
			mNumScrapCollected = inventingSkill.mNumScrapCollected;
			mNumWidgetsMade = inventingSkill.mNumWidgetsMade;
			mNumToysMade = inventingSkill.mNumToysMade;
			mNumInventionsMade = inventingSkill.mNumInventionsMade;
			mNumObjectsDetonated = inventingSkill.mNumObjectsDetonated;
			mNumMiningAdventures = inventingSkill.mNumMiningAdventures;
			mNumTimeTrips = inventingSkill.mNumTimeTrips;
			mOppWidgetWonderIsNew = inventingSkill.mOppWidgetWonderIsNew;
			mOppDiabolicalDetonatorIsNew = inventingSkill.mOppDiabolicalDetonatorIsNew;
			mOppTheScrapperIsNew = inventingSkill.mOppTheScrapperIsNew;
			mOppMasterInventorIsNew = inventingSkill.mOppMasterInventorIsNew;
		}

		/// <summary>
		/// Reads the "Inventing" data itself rather than the table passed in. It fails when that
		/// data or its "Inventions" table is missing.
		/// </summary>
		public override bool ParseSkillData(XmlDbTable skillData)
		{
			XmlDbData xmlDbData = XmlDbData.ReadData("Inventing");
			if (xmlDbData == null)
			{
				return false;
			}
			xmlDbData.Tables.TryGetValue("Inventions", out var value);
			if (value == null)
			{
				return false;
			}
			LoadInventionData(value);
			return true;
		}

		/// <summary>
		/// Skips rows whose pack version does not parse or is not installed, or whose required
		/// registration is missing or not registered. A missing MiniModelName falls back to the
		/// medator name. Rows whose category or slot does not parse are dropped, and MinTime and
		/// MaxTime default to 30 and 60. Dictionary.Add throws if two loaded rows share a medator
		/// name.
		/// </summary>
		private static void LoadInventionData(XmlDbTable table)
		{
			InventionData inventionData = null;
			foreach (XmlDbRow row in table.Rows)
			{
				if (!ParserFunctions.TryParseEnum<ProductVersion>(row["EPVersion"], out var result, ProductVersion.EP2) || !GameUtils.IsInstalled(result) || !row.TryGetEnum<ProductVersion>("ProductRegistrationRequired", out var resultEnum, ProductVersion.BaseGame))
				{
					continue;
				}
				if (resultEnum != 0 && !GameUtils.IsProductRegistered(resultEnum))
				{
					continue;
				}
				string @string = row.GetString("Medator_Instance_Name");
				string text = row.GetString("MiniModelName");
				if (string.IsNullOrEmpty(text))
				{
					text = @string;
				}
				if (ParserFunctions.TryParseEnum<InventionType>(row["Category"], out var result2, InventionType.Invention) && ParserFunctions.TryParseEnum<Slot>(row["FinalModelSlotName"], out var result3, Slot.LightAttachmentPoint))
				{
					int @int = row.GetInt("ScrapCost");
					int int2 = row.GetInt("ScrapCostIfMaster");
					int int3 = row.GetInt("SkillLevel");
					int int4 = row.GetInt("MinTime", 30);
					int int5 = row.GetInt("MaxTime", 60);
					bool @bool = row.GetBool("PutInFamilyInventory");
					inventionData = new InventionData(@string, text, result, result2, @int, int2, int3, int4, int5, @bool, result3);
					kInventionDataMap.Add(inventionData.MedatorName, inventionData);
				}
			}
		}

		/// <summary>
		/// Builds kTypeToDetonateDataMap from the "Detonate" table. The class is resolved from
		/// "ClassName,Assembly" without throwing, and rows whose type, version or effect size does
		/// not resolve are skipped, as are rows with no PreferedSlots. Cost and NumPiles default to
		/// 1 and the chance and distance values to 0.
		/// </summary>
		public static void LoadDetonateData()
		{
			XmlDbData xmlDbData = XmlDbData.ReadData("Inventing");
			if (xmlDbData == null)
			{
				return;
			}
			xmlDbData.Tables.TryGetValue("Detonate", out var value);
			if (value == null)
			{
				return;
			}
			foreach (XmlDbRow row in value.Rows)
			{
				Type type = Type.GetType(row.GetString("ClassName") + "," + row.GetString("Assembly"), throwOnError: false);
				if (type != null && ParserFunctions.TryParseEnum<ProductVersion>(row["EPVersion"], out var result, ProductVersion.EP2) && ParserFunctions.TryParseEnum<DetonateEffectSize>(row["EffectSize"], out var result2, DetonateEffectSize.Small))
				{
					float @float = row.GetFloat("SimoleonsPerScrap");
					int @int = row.GetInt("Cost", 1);
					int int2 = row.GetInt("NumPiles", 1);
					float float2 = row.GetFloat("ChanceDetonateFromEmergencyFire", 0f);
					float float3 = row.GetFloat("DetonateChainChance", 0f);
					float float4 = row.GetFloat("DistCanChainReact", 0f);
					List<string> stringList = row.GetStringList("PreferedSlots", ',');
					if (stringList != null)
					{
						DetonateObjectData value2 = new DetonateObjectData(result, result2, @float, @int, int2, float2, float3, float4, stringList);
						kTypeToDetonateDataMap.Add(type, value2);
					}
				}
			}
		}

		/// <summary>
		/// Increments the per-invention count, starting it at 1 on first use, then bumps the
		/// counter for the invention's category and re-evaluates lifetime opportunities, which is
		/// how Widget Wonder and Master Inventor get completed.
		/// </summary>
		public void RegisterInventionMade(InventionData data)
		{
			if (!mNumInventionsMadeMap.ContainsKey(data.MedatorName))
			{
				mNumInventionsMadeMap.Add(data.MedatorName, 1);
			}
			else
			{
				Dictionary<string, int> dictionary;
				Dictionary<string, int> dictionary2 = (dictionary = mNumInventionsMadeMap);
				string medatorName;
				string key = (medatorName = data.MedatorName);
				int num = dictionary[medatorName];
				dictionary2[key] = num + 1;
			}
			switch (data.InventType)
			{
			case InventionType.Widget:
				mNumWidgetsMade++;
				break;
			case InventionType.Toy:
				mNumToysMade++;
				break;
			case InventionType.Invention:
				mNumInventionsMade++;
				break;
			}
			TestForNewLifetimeOpp();
		}

		/// <summary>
		/// Sends the scrap event before adding to the total; The Scrapper is re-checked afterwards.
		/// </summary>
		public void RegisterScrapCollected(int numScrap)
		{
			EventTracker.SendEvent(EventTypeId.kCollectedSomeScrap, base.SkillOwner.CreatedSim);
			mNumScrapCollected += numScrap;
			TestForNewLifetimeOpp();
		}

		/// <summary>
		/// Each call counts one detonation towards Diabolical Detonator.
		/// </summary>
		public void RegisterObjectDetonated()
		{
			mNumObjectsDetonated++;
			TestForNewLifetimeOpp();
		}

		/// <summary>
		/// This counter and the time-travel one only feed the journal stats, so no opportunity test
		/// follows.
		/// </summary>
		public void RegisterMiningAdventureHad()
		{
			mNumMiningAdventures++;
		}

		public void RegisterTimeTravelDone()
		{
			mNumTimeTrips++;
		}

		/// <summary>
		/// The order added here is the order the journal shows the stats and opportunities.
		/// </summary>
		public override void CreateSkillJournalInfo()
		{
			mTrackedStats = new List<ITrackedStat>();
			mTrackedStats.Add(new NumScrapCollected(this));
			mTrackedStats.Add(new NumWidgetsMadeStat(this));
			mTrackedStats.Add(new NumToysMadeStat(this));
			mTrackedStats.Add(new NumInventionsMadeStat(this));
			mTrackedStats.Add(new NumObjectsDetonatedStat(this));
			mTrackedStats.Add(new NumMiningAdventuresStat(this));
			mTrackedStats.Add(new NumTimeTravels(this));
			mTrackedStats.Add(new NumInventionsDiscoveredStat(this));
			mLifetimeOpportunities = new List<ILifetimeOpportunity>();
			mLifetimeOpportunities.Add(new OppWidgetWonder(this));
			mLifetimeOpportunities.Add(new OppDiabolicalDetonator(this));
			mLifetimeOpportunities.Add(new OppTheScrapper(this));
			mLifetimeOpportunities.Add(new OppMasterInventor(this));
			mLifetimeOpportunities.Add(new OppKnowFrankensimRecipe(this));
		}

		/// <summary>
		/// Column headers for the inventions tab; their order matches the columns built in
		/// SecondaryTabs.
		/// </summary>
		public override List<HeaderInfo> HeaderInfo(int page)
		{
			return new List<HeaderInfo>
			{
				new HeaderInfo(sLocalizationKey + ":LevelRequired", sLocalizationKey + ":LevelRequiredTooltip", 70),
				new HeaderInfo(sLocalizationKey + ":RecipeName", sLocalizationKey + ":RecipeTooltip", 200),
				new HeaderInfo(sLocalizationKey + ":ScrapCost", sLocalizationKey + ":ScrapCostTooltip", 80),
				new HeaderInfo(sLocalizationKey + ":InventionType", sLocalizationKey + ":InventionTypeTooltip", 70),
				new HeaderInfo(sLocalizationKey + ":NumMade", sLocalizationKey + ":NumMadeTooltip", 70)
			};
		}

		/// <summary>
		/// Builds one row per known invention found in kInventionDataMap, with columns for required
		/// level, thumbnail and name, scrap cost, type and times made, each with a sort value.
		/// Unknown names are skipped. The scrap cost shown is the non-master cost for this skill.
		/// </summary>
		public override List<Sims3.UI.ObjectPicker.TabInfo> SecondaryTabs
		{
			get
			{
				List<RowInfo> list = new List<RowInfo>();
				foreach (string knownInvention in KnownInventions)
				{
					kInventionDataMap.TryGetValue(knownInvention, out var value);
					if (value == null)
					{
						continue;
					}
					List<ColumnInfo> list2 = new List<ColumnInfo>();
					TextColumn textColumn = new TextColumn(Sims3.Gameplay.Utilities.LocalizationHelper.Number(value.SkillLevelRequired));
					textColumn.SortValue = value.SkillLevelRequired;
					list2.Add(textColumn);
					ThumbAndTextColumn thumbAndTextColumn = new ThumbAndTextColumn(new ThumbnailKey(UIUtils.GetModelResourceKey(value.MedatorName, value.ProdVersion), ThumbnailSize.Medium), value.GetCatalogName());
					list2.Add(thumbAndTextColumn);
					int scrapCost = value.GetScrapCost(this, false);
					textColumn = new TextColumn(Sims3.Gameplay.Utilities.LocalizationHelper.Number(scrapCost));
					textColumn.SortValue = scrapCost;
					list2.Add(textColumn);
					textColumn = new TextColumn(value.GetInventionTypeString());
					textColumn.SortValue = (int)value.InventType;
					list2.Add(textColumn);
					// The scrapCost variable is reused here to hold the times-made count, and a
					// missing entry shows 0.
					if (!mNumInventionsMadeMap.TryGetValue(value.MedatorName, out scrapCost))
					{
						scrapCost = 0;
					}
					textColumn = new TextColumn(Sims3.Gameplay.Utilities.LocalizationHelper.Number(scrapCost));
					textColumn.SortValue = scrapCost;
					list2.Add(textColumn);
					list.Add(new RowInfo(null, list2));
				}
				return new List<Sims3.UI.ObjectPicker.TabInfo>
				{
					new Sims3.UI.ObjectPicker.TabInfo("coupon", LocalizeString("InventionsTabName"), list)
				};
			}
		}

		/// <summary>
		/// An invention is undiscovered when the owner's level meets its requirement and its name
		/// is not in KnownInventions; higher-level inventions are left out until the skill reaches
		/// them.
		/// </summary>
		public List<InventionData> GetUndiscoveredInventions()
		{
			List<InventionData> list = new List<InventionData>();
			foreach (InventionData value in kInventionDataMap.Values)
			{
				if (base.SkillLevel >= value.SkillLevelRequired && !KnownInventions.Contains(value.MedatorName))
				{
					list.Add(value);
				}
			}
			return list;
		}

		/// <summary>
		/// Resolves sub-objects to their owner, then walks the type chain up to object, returning
		/// the first entry found, or null when no class in the chain has detonate data.
		/// </summary>
		public static DetonateObjectData GetDetonateObjectData(GameObject target)
		{
			target = GetObjectToDetonate(target);
			Type baseType = target.GetType();
			while (baseType != null)
			{
				if (kTypeToDetonateDataMap.TryGetValue(baseType, out var value))
				{
					return value;
				}
				baseType = baseType.BaseType;
			}
			return null;
		}

		/// <summary>
		/// Applies the master multiplier, then the CarefulCrafter multiplier, truncating to int
		/// after each. A base of 100 with multipliers of 2 and 1.5 gives 200 and then 300.
		/// </summary>
		public static int GetModifiedCostForInvention(IInvention invention, int baseCost)
		{
			int num = baseCost;
			if (invention.IsMasterInvention)
			{
				num = (int)((float)num * invention.CostMultiplierIfMasterInvention);
			}
			if (invention.Inventor != null && invention.Inventor.TraitManager.HasElement(TraitNames.CarefulCrafter))
			{
				num = (int)((float)num * TraitTuning.CarefulCrafterInventionValueMultiplier);
			}
			return num;
		}

		/// <summary>
		/// Picks uniformly among undiscovered inventions; returns null when nothing is left at the
		/// current level.
		/// </summary>
		public InventionData PickInvention()
		{
			List<InventionData> undiscoveredInventions = GetUndiscoveredInventions();
			if (undiscoveredInventions.Count > 0)
			{
				return RandomUtil.GetRandomObjectFromList(undiscoveredInventions);
			}
			return null;
		}

		/// <summary>
		/// Same as PickInvention but records the pick, so it will not be offered again.
		/// </summary>
		public InventionData PickInventionAndAddToKnownInventions()
		{
			InventionData inventionData = PickInvention();
			if (inventionData != null)
			{
				KnownInventions.Add(inventionData.MedatorName);
			}
			return inventionData;
		}

		/// <summary>
		/// Damage under kCommunityDamageAmountLow is ignored. The escape chance starts at
		/// kChanceNotCaughtAndFined for a detonation, not a smash, once Diabolical Detonator is
		/// done, and rises by kChanceNotCaughtAndFinedLucky with the checked trait or the LuckyLime
		/// buff. Escaping shows a notice and leaves the notice period untouched.
		/// </summary>
		public void NotifyOfCommunityDetonation(float damageDone, bool fromSmashing)
		{
			if (!(damageDone < (float)kCommunityDamageAmountLow))
			{
				float num = 0f;
				if (!fromSmashing && OppDiabolicalDetonatorCompleted)
				{
					num = kChanceNotCaughtAndFined;
				}
				if (SkillOwner.HasTrait(344525470744996528uL) || mSkillOwner.CreatedSim.BuffManager.HasElement(BuffNames.LuckyLime))
				{
					num += kChanceNotCaughtAndFinedLucky;
				}
				if (RandomUtil.RandomChance01(num))
				{
					mSkillOwner.CreatedSim.ShowTNSIfSelectable(Sims3.Gameplay.Actors.TNSNames.CommunityDetonateNotCaught, null, null, null, mSkillOwner.IsFemale, mSkillOwner.IsFemale, new object[1] { mSkillOwner });
					return;
				}
				// With no notice period running, the Sim only gets a warning. During one, the old
				// alarm is removed, the tier is picked from the damage, and the fine is the floor
				// of damage times kCommunityDamageFineMultiplier. For example, 600 damage is the
				// medium tier with a fine of 540. In the future world no notice is shown and no
				// fine is added.
				if (mDetonateWarningHandle == AlarmHandle.kInvalidHandle)
				{
					if (!GameUtils.IsFutureWorld())
					{
						mSkillOwner.CreatedSim.ShowTNSIfSelectable(Sims3.Gameplay.Actors.TNSNames.CommunityDetonateDamageWarning, null, null, null, mSkillOwner.IsFemale, mSkillOwner.IsFemale, new object[1] { mSkillOwner });
					}
				}
				else
				{
					mSkillOwner.CreatedSim.RemoveAlarm(mDetonateWarningHandle);
					TNSNames tNSNames = ((damageDone < (float)kCommunityDamageAmountMedium) ? Sims3.Gameplay.Actors.TNSNames.CommunityDetonateDamageLevelLow : ((!(damageDone < (float)kCommunityDamageAmountHigh)) ? Sims3.Gameplay.Actors.TNSNames.CommunityDetonateDamageLevelHigh : Sims3.Gameplay.Actors.TNSNames.CommunityDetonateDamageLevelMedium));
					int num2 = (int)Math.Floor(damageDone * kCommunityDamageFineMultiplier);
					if (!GameUtils.IsFutureWorld())
					{
						mSkillOwner.CreatedSim.ShowTNSIfSelectable(tNSNames, null, null, null, mSkillOwner.IsFemale, mSkillOwner.IsFemale, new object[3] { mSkillOwner, num2, kDaysOnNotice });
						mSkillOwner.UnpaidBills += num2;
					}
				}
				// Every non-escaped detonation restarts the notice period for kDaysOnNotice days.
				mDetonateWarningHandle = mSkillOwner.CreatedSim.AddAlarm(kDaysOnNotice, TimeUnit.Days, ForgetDetonateAlarmCallback, "Detonate Damage notice remove", AlarmType.AlwaysPersisted);
			}
		}

		/// <summary>
		/// When the notice period ends, the handle is reset so the next community detonation gets a
		/// warning again.
		/// </summary>
		private void ForgetDetonateAlarmCallback()
		{
			mDetonateWarningHandle = AlarmHandle.kInvalidHandle;
		}

		public override void SetupAmbientRabbitholeSkillClassSounds(ObjectGuid targetGuid, ref ObjectSound classSound1, ref ObjectSound classSound2)
		{
			classSound1 = new ObjectSound(targetGuid, "rhole_slab_inv_loop");
			classSound1.StartLoop();
			classSound2 = new ObjectSound(targetGuid, "rhole_slab_inv_oneshot");
			classSound2.StartLoop();
		}

		/// <summary>
		/// An Eccentric owner gets the trait multiplier minus one added to the skill-gain modifier,
		/// so a multiplier of 1.5 adds 0.5.
		/// </summary>
		public override void OnSkillAddition(bool suppressTNS)
		{
			base.OnSkillAddition(suppressTNS);
			if (SkillOwner.TraitManager.HasElement(TraitNames.Eccentric))
			{
				SkillOwner.SkillManager.AddToSkillGainModifier(SkillNames.Inventing, TraitTuning.EccentricSkillMultiplier - 1f);
			}
		}

		/// <summary>
		/// Writes each value under its own key and then lets the base skill write its data.
		/// </summary>
		public override bool ExportContent(IPropertyStreamWriter writer)
		{
			ExportKnownInventions(writer);
			ExportNumInventionsMade(writer);
			writer.WriteInt32(kExportGuidNumScrapCollected, mNumScrapCollected);
			writer.WriteInt32(kExportGuidNumWidgetsMade, mNumWidgetsMade);
			writer.WriteInt32(kExportGuidNumToysMade, mNumToysMade);
			writer.WriteInt32(kExportGuidNumInventionsMade, mNumInventionsMade);
			writer.WriteInt32(kExportGuidNumObjectsDetonated, mNumObjectsDetonated);
			writer.WriteInt32(kExportGuidNumMiningAdventures, mNumMiningAdventures);
			writer.WriteInt32(kExportGuidNumTimeTrips, mNumTimeTrips);
			writer.WriteBool(kExportGuidKnowsFrankensimRecipe, KnowsFrankensimRecipe);
			writer.WriteBool(kExportGuidOppWidgetWonderIsNew, mOppWidgetWonderIsNew);
			writer.WriteBool(kExportGuidOppDiabolicalDetonatorIsNew, mOppDiabolicalDetonatorIsNew);
			writer.WriteBool(kExportGuidOppTheScrapperIsNew, mOppTheScrapperIsNew);
			writer.WriteBool(kExportGuidOppMasterInventorIsNew, mOppMasterInventorIsNew);
			writer.WriteBool(kExportGuidOppKnowFrankensimRecipeIsNew, mOppKnowFrankensimRecipeIsNew);
			return base.ExportContent(writer);
		}

		/// <summary>
		/// Missing keys leave counters at 0, the Frankensim recipe unknown, and every opportunity
		/// flagged as new.
		/// </summary>
		public override bool ImportContent(IPropertyStreamReader reader)
		{
			ImportKnownInventions(reader);
			ImportNumInventionsMade(reader);
			reader.ReadInt32(kExportGuidNumScrapCollected, out mNumScrapCollected, 0);
			reader.ReadInt32(kExportGuidNumWidgetsMade, out mNumWidgetsMade, 0);
			reader.ReadInt32(kExportGuidNumToysMade, out mNumToysMade, 0);
			reader.ReadInt32(kExportGuidNumInventionsMade, out mNumInventionsMade, 0);
			reader.ReadInt32(kExportGuidNumObjectsDetonated, out mNumObjectsDetonated, 0);
			reader.ReadInt32(kExportGuidNumMiningAdventures, out mNumMiningAdventures, 0);
			reader.ReadInt32(kExportGuidNumTimeTrips, out mNumTimeTrips, 0);
			reader.ReadBool(kExportGuidKnowsFrankensimRecipe, out KnowsFrankensimRecipe, false);
			reader.ReadBool(kExportGuidOppWidgetWonderIsNew, out mOppWidgetWonderIsNew, true);
			reader.ReadBool(kExportGuidOppDiabolicalDetonatorIsNew, out mOppDiabolicalDetonatorIsNew, true);
			reader.ReadBool(kExportGuidOppTheScrapperIsNew, out mOppTheScrapperIsNew, true);
			reader.ReadBool(kExportGuidOppMasterInventorIsNew, out mOppMasterInventorIsNew, true);
			reader.ReadBool(kExportGuidOppKnowFrankensimRecipeIsNew, out mOppKnowFrankensimRecipeIsNew, true);
			return base.ImportContent(reader);
		}

		/// <summary>
		/// A null list writes nothing and still reports success.
		/// </summary>
		private bool ExportKnownInventions(IPropertyStreamWriter writer)
		{
			if (KnownInventions == null)
			{
				return true;
			}
			string[] array = new string[KnownInventions.Count];
			int num = 0;
			foreach (string knownInvention in KnownInventions)
			{
				array[num] = KnownInventions[num];
				num++;
			}
			return writer.WriteString(kExportGuidKnownInventions, array);
		}

		/// <summary>
		/// Appends imported names to any existing list instead of replacing it.
		/// </summary>
		private bool ImportKnownInventions(IPropertyStreamReader reader)
		{
			if (KnownInventions == null)
			{
				KnownInventions = new List<string>();
			}
			reader.ReadString(kExportGuidKnownInventions, out string[] result);
			string[] array = result;
			foreach (string item in array)
			{
				KnownInventions.Add(item);
			}
			return true;
		}

		/// <summary>
		/// An empty map writes no keys, so importing that data leaves the map empty.
		/// </summary>
		private bool ExportNumInventionsMade(IPropertyStreamWriter writer)
		{
			if (mNumInventionsMadeMap.Count == 0)
			{
				return true;
			}
			string[] array = new string[mNumInventionsMadeMap.Count];
			int[] array2 = new int[mNumInventionsMadeMap.Count];
			int num = 0;
			foreach (KeyValuePair<string, int> item in mNumInventionsMadeMap)
			{
				array[num] = item.Key;
				array2[num] = item.Value;
				num++;
			}
			writer.WriteString(kExportGuidInventionsMadeString, array);
			writer.WriteInt32(kExportGuidInventionsMadeCount, array2);
			return true;
		}

		/// <summary>
		/// Names and counts are stored as two parallel arrays and paired by index. If either key is
		/// absent the map stays as it was and false is returned, which ImportContent ignores.
		/// </summary>
		private bool ImportNumInventionsMade(IPropertyStreamReader reader)
		{
			bool result = true;
			if (mNumInventionsMadeMap == null)
			{
				mNumInventionsMadeMap = new Dictionary<string, int>();
			}
			result = reader.ReadString(kExportGuidInventionsMadeString, out string[] result2);
			if (!result)
			{
				return false;
			}
			result = reader.ReadInt32(kExportGuidInventionsMadeCount, out int[] result3);
			if (!result)
			{
				return false;
			}
			for (int i = 0; i < result2.Length; i++)
			{
				mNumInventionsMadeMap.Add(result2[i], result3[i]);
			}
			return result;
		}

		/// <summary>
		/// Reports whether any object in the target's containment slots is a detonator or is
		/// already exploding.
		/// </summary>
		public static bool IsBeingDetonated(GameObject target)
		{
			List<GameObject> list = target.GetContainedObjectList<GameObject>(target.GetContainmentSlots());
			foreach (GameObject item in list)
			{
				if (item is DetonatorObj || sObjectsBeingDetonated.Contains(item))
				{
					return true;
				}
			}
			return false;
		}

		public static IsDetonatableResult IsDetonateable(GameObject target)
		{
			return IsDetonateableInternal(GetObjectToDetonate(target));
		}

		/// <summary>
		/// The order of checks decides which refusal reason the tooltip shows. Sims using the
		/// object block it when they are pets, wild animals, or toddlers or younger. Contained
		/// objects are checked recursively, except detonators and objects already exploding, and
		/// any refusal among them becomes CantDetonateContainedObject.
		/// </summary>
		private static IsDetonatableResult IsDetonateableInternal(GameObject target)
		{
			if (!IndividualObjectIsDetonatable(target))
			{
				return IsDetonatableResult.CantDetonate;
			}
			if (target is IJunkPile)
			{
				IJunkPile junkPile = target as IJunkPile;
				if (!junkPile.CanDetonate())
				{
					return IsDetonatableResult.CantDetonateJunkPileAtThisTime;
				}
			}
			IStove stove = target as IStove;
			if (stove != null && stove.HasGasLeak)
			{
				return IsDetonatableResult.CantDetonate;
			}
			if (target.ActorsUsingMe.Count > 0)
			{
				foreach (Sim actorsUsingMe in target.ActorsUsingMe)
				{
					if (actorsUsingMe.IsPet || actorsUsingMe.IsWildAnimal)
					{
						return IsDetonatableResult.CantDetonatePet;
					}
					if (actorsUsingMe.SimDescription.ToddlerOrBelow)
					{
						return IsDetonatableResult.CantDetonateToddlerOrBelow;
					}
				}
			}
			if (TombRoomManager.IsObjectInATombOrHiddenRoom(target))
			{
				return IsDetonatableResult.CantDetonateInTombRoom;
			}
			List<GameObject> list = target.GetContainedObjectList<GameObject>(target.GetContainmentSlots());
			foreach (GameObject item in list)
			{
				if (!(item is DetonatorObj) && !sObjectsBeingDetonated.Contains(item) && IsDetonateableInternal(item) != IsDetonatableResult.CanDetonate)
				{
					return IsDetonatableResult.CantDetonateContainedObject;
				}
			}
			return IsDetonatableResult.CanDetonate;
		}

		/// <summary>
		/// Sub-objects pass outright; their owner is checked through GetObjectToDetonate. Otherwise
		/// the object needs detonate data and must be in the world, not already exploding, and not
		/// marked as undetonatable. It must also not be ice sculpture, not a booby-trapped shower,
		/// and not on a lot with interior designer or ghost hunter jobs.
		/// </summary>
		private static bool IndividualObjectIsDetonatable(GameObject target)
		{
			if (target is ISubObject)
			{
				return true;
			}
			if (GetDetonateObjectData(target) == null)
			{
				return false;
			}
			if (target is ICantBeDetonated)
			{
				return false;
			}
			if (sObjectsBeingDetonated.Contains(target))
			{
				return false;
			}
			if (!target.InWorld)
			{
				return false;
			}
			if (target.SculptureComponent != null && target.SculptureComponent.Material == SculptureComponent.SculptureMaterial.Ice)
			{
				return false;
			}
			if (target.BoobyTrapComponent != null && target.BoobyTrapComponent.TrapSet && target is IShower)
			{
				return false;
			}
			if (Occupation.DoesLotHaveAnyJobsForOccupation(target.LotCurrent, OccupationNames.InteriorDesigner))
			{
				return false;
			}
			if (Occupation.DoesLotHaveAnyJobsForOccupation(target.LotCurrent, OccupationNames.GhostHunter))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Climbs from the detonatable object to its topmost parent and falls back to the object
		/// itself if the climb ends on null.
		/// </summary>
		public static GameObject GetBaseObject(GameObject obj)
		{
			obj = GetObjectToDetonate(obj);
			GameObject gameObject = obj;
			while (gameObject.Parent != null)
			{
				gameObject = gameObject.Parent as GameObject;
			}
			if (gameObject == null)
			{
				gameObject = obj;
			}
			return gameObject;
		}

		/// <summary>
		/// Follows sub-object owners recursively until it reaches an object that is not a
		/// sub-object.
		/// </summary>
		public static GameObject GetObjectToDetonate(GameObject target)
		{
			if (target is ISubObject)
			{
				return GetObjectToDetonate((target as ISubObject).SubObjectOwner);
			}
			return target;
		}

		/// <summary>
		/// Convenience overload with chain reactions allowed and no detonating Sim or interaction
		/// list.
		/// </summary>
		public static bool DetonateObject(GameObject target)
		{
			DetonateObjectHelper.DetonateObjectHelperParams helperParams = new DetonateObjectHelper.DetonateObjectHelperParams();
			helperParams.AllowChainReactions = true;
			return DetonateObject(target, helperParams);
		}

		/// <summary>
		/// When the target can be detonated, a disgraceful-action event is sent for any known
		/// detonating Sim, and constructing DetonateObjectHelper starts the explosion. Otherwise
		/// the interactions taken from the target are put back and the list is cleared, so a later
		/// attempt cannot restore them twice.
		/// </summary>
		public static bool DetonateObject(GameObject target, DetonateObjectHelper.DetonateObjectHelperParams helperParams)
		{
			target = GetObjectToDetonate(target);
			if (IsDetonateableInternal(target) == IsDetonatableResult.CanDetonate)
			{
				if (helperParams.SimWhoDetonated != null)
				{
					DisgracefulActionEvent e = new DisgracefulActionEvent(EventTypeId.kSimCommittedDisgracefulAction, helperParams.SimWhoDetonated, DisgracefulActionType.DetonatedObject);
					EventTracker.SendEvent(e);
				}
				new DetonateObjectHelper(target, helperParams);
				return true;
			}
			RestoreInteractions(target, helperParams.InteractionsToRestore);
			helperParams.InteractionsToRestore.Clear();
			return false;
		}

		/// <summary>
		/// Like DetonateObject but marked as a smash, with no chain reactions, and always reports
		/// the disgraceful action for the given Sim. Nothing is restored when the target is
		/// refused.
		/// </summary>
		public static bool FrankenSimSmashObject(GameObject target, Sim simWhoDetonated)
		{
			target = GetObjectToDetonate(target);
			if (IsDetonateableInternal(target) == IsDetonatableResult.CanDetonate)
			{
				DetonateObjectHelper.DetonateObjectHelperParams helperParams = new DetonateObjectHelper.DetonateObjectHelperParams();
				helperParams.SmashedByFrankenSim = true;
				helperParams.SimWhoDetonated = simWhoDetonated;
				helperParams.AllowChainReactions = false;
				DisgracefulActionEvent e = new DisgracefulActionEvent(EventTypeId.kSimCommittedDisgracefulAction, simWhoDetonated, DisgracefulActionType.DetonatedObject);
				EventTracker.SendEvent(e);
				new DetonateObjectHelper(target, helperParams);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns every interaction except ComeAndSee so they can be put back later, then removes
		/// all of them from the target. ObjectStateChanged lets the object react to its changed
		/// interaction set.
		/// </summary>
		public static List<InteractionObjectPair> RemoveInteractions(GameObject target)
		{
			List<InteractionObjectPair> list = new List<InteractionObjectPair>();
			foreach (InteractionObjectPair interaction in target.Interactions)
			{
				if (!(interaction.InteractionDefinition is ComeAndSeeComponent.ComeAndSee.Definition))
				{
					list.Add(interaction);
				}
			}
			target.RemoveAllInteractions();
			target.ObjectStateChanged();
			return list;
		}

		public static void RestoreInteractions(GameObject target, List<InteractionObjectPair> iops)
		{
			target.AddInteractionList(iops);
		}
	}
}
