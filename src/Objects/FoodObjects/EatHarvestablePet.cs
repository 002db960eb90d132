/*
 * Holds three interactions on harvested plant items: a pet eating a loose ingredient off the
 * ground, and two science-station experiments that change or replace an ingredient or seed. For
 * the eating interaction, Run routes the pet to the item and plays an animation loop. Its
 * animation event handlers start and stop crumb effects, and the finish event sets a flag that
 * later drives the eaten callback and destruction of the item in Cleanup. Both experiment classes
 * feed tunable values to the ScienceExperiment base through property overrides. They also override
 * its four outcome hooks, which adjust quality, swap in a new object on the research station, add
 * buffs and show notifications.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Opportunities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Objects.FoodObjects
{
	/// <summary>
	/// Pet interaction that eats an ingredient lying on the ground. The flag set by FinishEating
	/// connects the animation to the later outcome in Run and in Cleanup.
	/// </summary>
	internal sealed class EatHarvestablePet : Interaction<Sim, Ingredient>
	{
		private sealed class Definition : InteractionDefinition<Sim, Ingredient, EatHarvestablePet>
		{
			/// <summary>
			/// Puts the actor and the item's localized name into the menu text. It falls back to
			/// the base name when there is no target.
			/// </summary>
			protected override string GetInteractionName(Sim actor, Ingredient target, InteractionObjectPair iop)
			{
				if (target != null)
				{
					return Localization.LocalizeString("Gameplay/Objects/FoodObjects/Ingredient/EatHarvestablePet:InteractionName", new object[]
					{
						actor,
						target.GetLocalizedName()
					});
				}
				return base.GetInteractionName(actor, target, iop);
			}
			/// <summary>
			/// The item must not be parented, so only items lying free in the world qualify. A sim
			/// being ridden can't eat. The item data must also allow ground eating for the actor's
			/// CAS age, gender and species flags.
			/// </summary>
			protected override bool Test(Sim a, Ingredient target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				if (target.Parent != null)
				{
					return false;
				}
				if (a.Posture is BeingRiddenPosture)
				{
					return false;
				}
				if (!target.Data.CanBeEatenOffGroundBySim(a.SimDescription.GetCASAGSAvailabilityFlags()))
				{
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Animation event id handled by FinishEating. It is registered as a one-shot handler, so
		/// it fires at most once per run.
		/// </summary>
		private const uint kFinishEatingEvtId = 201u;

		private const string kHorseGroundVfxName = "ep5HarvestBitsGroundEat";

		private const string kHorseFallVfxName = "ep5HarvestBitsFallEat";

		private const string kDogGroundVfxName = "ep5HarvestBitsGroundEatDeer";

		private const string kDogFallEatVfxName = "ep5HarvestBitsFallEatDeer";

		private const string kLittleDogGroundVfxName = "ep5HarvestBitsGroundEatSmallDog";

		private const string kLittleDogFallVfxName = "ep5HarvestBitsFallEatSmallDog";

		private const string kPiggyVfxNameSuffix = "Piggy";

		/// <summary>
		/// Read by EatHarvestableLoop. With the default of 3, the third loop call adds the Finished
		/// exit reason.
		/// </summary>
		[Tunable]
		[TunableComment("How many animation loops should it take to eat an ingredient.")]
		private static int kTotalEatLoops = 3;

		/// <summary>
		/// Two start-ground event ids per species group, read as entries 2*num and 2*num+1 in Run.
		/// For example, num 1 uses entries 2 and 3.
		/// </summary>
		private static readonly uint[] kStartGroundVfxIds = new uint[]
		{
			119u,
			123u,
			125u,
			129u,
			131u,
			135u
		};

		/// <summary>
		/// Paired with kStartGroundVfxIds entry for entry and indexed the same way, so every start
		/// id has a matching stop id.
		/// </summary>
		private static readonly uint[] kStopGroundVfxIds = new uint[]
		{
			120u,
			124u,
			126u,
			130u,
			132u,
			136u
		};

		/// <summary>
		/// One start-fall event id per species group, indexed directly by num in Run.
		/// </summary>
		private static readonly uint[] kStartFallVfxIds = new uint[]
		{
			121u,
			127u,
			133u
		};

		/// <summary>
		/// Matches kStartFallVfxIds entry for entry.
		/// </summary>
		private static readonly uint[] kStopFallVfxIds = new uint[]
		{
			122u,
			128u,
			134u
		};

		public static readonly InteractionDefinition Singleton = new EatHarvestablePet.Definition();

		/// <summary>
		/// Counts loop callbacks during this run and is compared against kTotalEatLoops.
		/// </summary>
		private int mNumEatLoops;

		/// <summary>
		/// Set only by FinishEating. It gates the eaten callback and event in Run and the
		/// destruction of the item in Cleanup.
		/// </summary>
		private bool mAteIngredient;

		/// <summary>
		/// Active ground and fall effects, one slot each. A non-null value means that effect is
		/// running and still needs to be stopped and disposed.
		/// </summary>
		private VisualEffect mEatGroundVfx;

		private VisualEffect mEatFallVfx;

		/// <summary>
		/// Returns 1 for every case except a horse with a carrot target, which gets
		/// Ingredient.kEatingCarrotScoringMod instead. This lets tuning make horses favor carrots.
		/// </summary>
		[ScoringFunction]
		public static float EatHarvestablePetScoringFunction(Sim actor, InteractionObjectPair interactionObjectPair)
		{
			float result = 1f;
			if (actor.IsHorse)
			{
				Ingredient ingredient = interactionObjectPair.Target as Ingredient;
				if (ingredient != null && ingredient.IsCarrot())
				{
					result = Ingredient.kEatingCarrotScoringMod;
				}
			}
			return result;
		}

		/// <summary>
		/// Called once per DoLoop iteration. With kTotalEatLoops at 3, calls 1 and 2 do nothing and
		/// call 3 adds Finished, which ends DoLoop in Run.
		/// </summary>
		private void EatHarvestableLoop(StateMachineClient smc, InteractionInstance.LoopData loopData)
		{
			this.mNumEatLoops++;
			if (this.mNumEatLoops >= EatHarvestablePet.kTotalEatLoops)
			{
				this.Actor.AddExitReason(ExitReason.Finished);
			}
		}

		/// <summary>
		/// The four public handlers below are registered as persistent animation events in Run.
		/// Each passes true for the ground effect slot or false for the fall slot.
		/// </summary>
		public void StartEatingGroundVfx(StateMachineClient smc, IEvent evt)
		{
			this.StartEatingVfx(true);
		}

		public void StartEatingFallVfx(StateMachineClient smc, IEvent evt)
		{
			this.StartEatingVfx(false);
		}

		public void StopEatingGroundVfx(StateMachineClient smc, IEvent evt)
		{
			this.StopEatingVfx(true);
		}

		public void StopEatingFallVfx(StateMachineClient smc, IEvent evt)
		{
			this.StopEatingVfx(false);
		}

		/// <summary>
		/// Does nothing if the chosen slot already holds an effect, so repeated start events don't
		/// stack effects. The effect name is picked by horse, full-size dog or little dog, and
		/// "Piggy" is appended for pets with the PiggyPet trait. If Create returns null, the slot
		/// stays null and the next start event tries again.
		/// </summary>
		private void StartEatingVfx(bool onGround)
		{
			VisualEffect visualEffect = onGround ? this.mEatGroundVfx : this.mEatFallVfx;
			string text = "";
			if (visualEffect == null)
			{
				if (base.Actor.IsHorse)
				{
					text = (onGround ? "ep5HarvestBitsGroundEat" : "ep5HarvestBitsFallEat");
				}
				else if (base.Actor.IsFullSizeDog)
				{
					text = (onGround ? "ep5HarvestBitsGroundEatDeer" : "ep5HarvestBitsFallEatDeer");
				}
				else if (base.Actor.IsLittleDog)
				{
					text = (onGround ? "ep5HarvestBitsGroundEatSmallDog" : "ep5HarvestBitsFallEatSmallDog");
				}
				if (base.Actor.TraitManager.HasElement(TraitNames.PiggyPet))
				{
					text += "Piggy";
				}
				visualEffect = VisualEffect.Create(text);
				if (onGround)
				{
					this.mEatGroundVfx = visualEffect;
				}
				else
				{
					this.mEatFallVfx = visualEffect;
				}
				if (visualEffect != null)
				{
					// Attaching the effect to the mouth joint makes the crumbs follow the head
					// while the pet chews.
					visualEffect.ParentTo(this.Actor, Sim.FXJoints.Mouth);
					visualEffect.Start();
				}
			}
		}

		/// <summary>
		/// Stops the effect at once with a hard transition, disposes it and clears its slot. After
		/// that a later start event can create a new one. A null slot is a no-op, so calling this
		/// twice is harmless.
		/// </summary>
		private void StopEatingVfx(bool onGround)
		{
			VisualEffect visualEffect = onGround ? this.mEatGroundVfx : this.mEatFallVfx;
			if (visualEffect != null)
			{
				visualEffect.Stop(VisualEffect.TransitionType.HardTransition);
				visualEffect.Dispose();
				visualEffect = null;
				if (onGround)
				{
					this.mEatGroundVfx = null;
				}
				else
				{
					this.mEatFallVfx = null;
				}
			}
		}

		/// <summary>
		/// Checks the event id before acting because it is a general SACS event callback. It fades
		/// the item out rather than destroying it. Destruction waits until Cleanup, after Run has
		/// passed the item to OnEatenByPet and the event tracker.
		/// </summary>
		public void FinishEating(StateMachineClient smc, IEvent evt)
		{
			if (evt.EventId == EatHarvestablePet.kFinishEatingEvtId)
			{
				this.Target.FadeOut(false);
				this.mAteIngredient = true;
			}
		}

		/// <summary>
		/// Returns false without StandardEntry if routing or turning fails. On success it returns
		/// the DoLoop result. Look-ats stay off from the start until Cleanup turns them back on.
		/// </summary>
		protected override bool Run()
		{
			this.Actor.LookAtManager.DisableLookAts();
			if (!this.RouteToIngredient())
			{
				return false;
			}
			if (!this.Actor.RouteTurnToFace(this.Target.Position))
			{
				return false;
			}
			base.StandardEntry();
			base.AcquireStateMachine("eatharvestablepet");
			// "x" is the actor name expected by the "eatharvestablepet" state machine, and it must
			// be set before EnterState.
			this.mCurrentStateMachine.SetActor("x", this.InstanceActor);
			this.mCurrentStateMachine.EnterState("x", "Enter");
			base.SetParameter("IsEatingOnGround", true);
			// The finish and effect handlers must be registered before AnimateSim, or the
			// animation's events would arrive with no handler.
			this.mCurrentStateMachine.AddOneShotScriptEventHandler(EatHarvestablePet.kFinishEatingEvtId, new SacsEventHandler(this.FinishEating));
			// Maps species to a table group: horse 0, full-size dog 1, little dog 2. Any other
			// actor keeps 0 and uses the horse entries.
			int num = 0;
			if (base.Actor.IsHorse)
			{
				num = 0;
			}
			else if (base.Actor.IsFullSizeDog)
			{
				num = 1;
			}
			else if (base.Actor.IsLittleDog)
			{
				num = 2;
			}
			this.mCurrentStateMachine.AddPersistentScriptEventHandler(EatHarvestablePet.kStartGroundVfxIds[2 * num], new SacsEventHandler(this.StartEatingGroundVfx));
			this.mCurrentStateMachine.AddPersistentScriptEventHandler(EatHarvestablePet.kStartGroundVfxIds[2 * num + 1], new SacsEventHandler(this.StartEatingGroundVfx));
			this.mCurrentStateMachine.AddPersistentScriptEventHandler(EatHarvestablePet.kStopGroundVfxIds[2 * num], new SacsEventHandler(this.StopEatingGroundVfx));
			this.mCurrentStateMachine.AddPersistentScriptEventHandler(EatHarvestablePet.kStopGroundVfxIds[2 * num + 1], new SacsEventHandler(this.StopEatingGroundVfx));
			this.mCurrentStateMachine.AddPersistentScriptEventHandler(EatHarvestablePet.kStartFallVfxIds[num], new SacsEventHandler(this.StartEatingFallVfx));
			this.mCurrentStateMachine.AddPersistentScriptEventHandler(EatHarvestablePet.kStopFallVfxIds[num], new SacsEventHandler(this.StopEatingFallVfx));
			// The carrot hunger modifier is started before BeginCommodityUpdates so that it is
			// active within the same update window.
			if (base.Actor.IsHorse && this.Target.IsCarrot())
			{
				this.BeginCommodityUpdate(CommodityKind.Hunger, Ingredient.kEatingCarrotMod);
			}
			this.BeginCommodityUpdates();
			this.AnimateSim("EatHarvestable");
			bool flag = this.DoLoop(ExitReason.Default, new InteractionInstance.InsideLoopFunction(this.EatHarvestableLoop), this.mCurrentStateMachine);
			this.AnimateSim("Exit");
			// Passes the loop result so the commodity system knows whether the interaction
			// finished normally.
			this.EndCommodityUpdates(flag);
			// Runs only if the finish event fired during the animation. An interrupted pet leaves
			// the item in place and sends no event.
			if (this.mAteIngredient)
			{
				this.Target.OnEatenByPet(base.Actor);
				EventTracker.SendEvent(EventTypeId.kAteHarvestable, this.Actor, this.Target);
			}
			base.StandardExit();
			return flag;
		}

		/// <summary>
		/// Covers every exit path, including failed routing and interruptions. Both effect slots
		/// are stopped in case the loop ended between a start and a stop event. The item is
		/// destroyed only if the finish event marked it as eaten.
		/// </summary>
		public override void Cleanup()
		{
			base.Actor.LookAtManager.EnableLookAts();
			this.StopEatingVfx(true);
			this.StopEatingVfx(false);
			if (this.mAteIngredient)
			{
				base.DestroyObject(this.Target);
			}
			base.Cleanup();
		}

		/// <summary>
		/// Stop distance depends on species, and the first matching check wins: horse 0.9, deer
		/// 0.7, any dog species 0.5, cat 0.4, and anything else 1. The route may only end in the
		/// item's room on its lot. It ignores the item as an obstacle so the pet can get right up
		/// to it, and it faces the pet toward the item. Returns whether DoRoute succeeded.
		/// </summary>
		private bool RouteToIngredient()
		{
			float goalDistance = 1f;
			if (this.Actor.IsHorse)
			{
				goalDistance = 0.9f;
			}
			else if (this.Actor.IsDeer)
			{
				goalDistance = 0.7f;
			}
			else if (this.Actor.IsADogSpecies)
			{
				goalDistance = 0.5f;
			}
			else if (this.Actor.IsCat)
			{
				goalDistance = 0.4f;
			}
			Route route = this.Actor.CreateRoute();
			RouteDestinations.RadialRangeDestination radialRangeDestination = new RouteDestinations.RadialRangeDestination();
			radialRangeDestination.mTargetObject = Target;
			radialRangeDestination.mCenterPoint = Target.Position;
			radialRangeDestination.mfMinRadius = goalDistance;
			radialRangeDestination.mfMaxRadius = -1f;
			radialRangeDestination.mfPreferredSpacing = 0.03f;
			radialRangeDestination.ScoreFunctionWeights[2u] = 1.0f;
			radialRangeDestination.mFacingPreference = RouteOrientationPreference.TowardsObject;
			route.SetValidRooms(Target.LotCurrent.LotId, new int[]
			{
				Target.RoomId,
			});
			route.AddDestination(radialRangeDestination);
			route.AddObjectToIgnoreForRoute(Target.ObjectId);
			route.SetOption(Route.RouteOption.CarryObject, false);
			route.Plan();
			return this.Actor.DoRoute(route);
		}
	}

	/// <summary>
	/// Science station experiment on a plant ingredient. Success and failure raise or lower quality
	/// by one step. Epic success swaps the item for a prepared dish, and epic failure destroys it.
	/// </summary>
	public sealed class HorticultureExperiment : GameObject.ScienceExperiment<Ingredient>
	{
		private sealed class Definition : GameObject.ScienceExperiment<Ingredient>.Definition<HorticultureExperiment>
		{
			protected override string GetInteractionName(Sim actor, Ingredient target, InteractionObjectPair iop)
			{
				return GameObject.ScienceExperiment<Ingredient>.LocalizeString(actor.IsFemale, "HorticultureExperiment", new object[0]);
			}
			/// <summary>
			/// An item that is too large is greyed out with a tooltip. Otherwise the target must
			/// not be a Herb, must have a Plantable component, and its plant definition must not
			/// need an opportunity.
			/// </summary>
			protected override bool IsTargetValid(Sim a, Ingredient target, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				bool flag = ScienceSkill.IngredientIsTooLarge(target);
				if (flag)
				{
					greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Gameplay/Objects/HobbiesSkills/ScienceResearchStation:SubjectTooLarge", new object[0]));
					return false;
				}
				return !(target is Herb) && target.Plantable != null && target.Plantable.PlantDef.OpportunityPrerequisite == OpportunityNames.Undefined;
			}
			/// <summary>
			/// A sim who has never gained the Science skill has no skill element, so the null check
			/// makes them fail.
			/// </summary>
			protected override bool IsProperScienceSkillLevel(Sim a)
			{
				ScienceSkill scienceSkill = (ScienceSkill)a.SkillManager.GetElement(SkillNames.Science);
				return scienceSkill != null && scienceSkill.SkillLevel >= HorticultureExperiment.kMinScienceSkillLevel;
			}
		}

		[Tunable]
		[TunableComment("Range:  0 - 10  Description:  The level required in the Science Skill in order to use this interaction")]
		private static int kMinScienceSkillLevel = 1;

		[Tunable]
		[TunableComment("Description:  The skill gain the sim will receive to the science skill upon finishing this interaction")]
		private static float kScienceSkillGain = 10f;
		
		[Tunable]
		[TunableComment("Description:  The duration of the looping portion of the interaction in sim minutes")]
		private static float kExperimentLoopDuration = 5f;
		
		[Tunable]
		[TunableComment("Range:  0 - 1  Description:  This is the chance that the interaction will succeed (Higher value means higher success rate).")]
		private static float kSuccessChance = 0.6f;
		
		[Tunable]
		[TunableComment("Range:  0 - 1  Description:  The chance for a success or failure to become an Epic success or Epic Failure (Higher value means more epics).")]
		private static float kEpicChance = 0.05f;

		[Tunable]
		[TunableComment("Range:  0 - 1  Description:  This amount is added to kSuccessChance for each level the sim has in the Science skill")]
		private static float kSuccessIncreasePerLevel = 0.03f;
		/// <summary>
		/// The tuning values above reach the base class only through the property overrides below.
		/// </summary>
		public static readonly InteractionDefinition Singleton = new HorticultureExperiment.Definition();

		public static int MinScienceSkillLevel
		{
			get
			{
				return HorticultureExperiment.kMinScienceSkillLevel;
			}
		}

		protected override float ScienceSkillGain
		{
			get
			{
				return HorticultureExperiment.kScienceSkillGain;
			}
		}

		protected override float ExperimentLoopDuration
		{
			get
			{
				return HorticultureExperiment.kExperimentLoopDuration;
			}
		}

		protected override float SuccessChance
		{
			get
			{
				return HorticultureExperiment.kSuccessChance;
			}
		}

		protected override float EpicChance
		{
			get
			{
				return HorticultureExperiment.kEpicChance;
			}
		}

		protected override float SuccessIncreasePerLevel
		{
			get
			{
				return HorticultureExperiment.kSuccessIncreasePerLevel;
			}
		}

		public override ExperimentType Type
		{
			get
			{
				return ExperimentType.Horticulture;
			}
		}

		public override ScienceSkill.AnalysisType ObjectType
		{
			get
			{
				return ScienceSkill.AnalysisType.Plant;
			}
		}

		/// <summary>
		/// The name is read before the target may be destroyed so the notification still shows the
		/// original item. If no replacement is made, the target stays on the station, but the
		/// Eureka buff and the message still apply.
		/// </summary>
		protected override void OnEpicSuccess()
		{
			string localizedName = this.Target.GetLocalizedName();
			IFoodContainer epicRareObject = this.GetEpicRareObject();
			if (epicRareObject != null)
			{
				this.Target.UnParent();
				this.DestroyObject(this.Target);
				this.mReplacementObject = (epicRareObject as GameObject);
				// The replacement takes the target's place in the station's mesh slot and is
				// reserved for the actor through the use list.
				this.mReplacementObject.ParentToSlot(this.mResearchStation, Slot.Mesh_Object);
				this.mReplacementObject.AddToUseList(this.Actor);
			}
			this.Actor.BuffManager.AddElement(BuffNames.Eureka, Origin.FromSuccessfulExperiment);
			this.Actor.ShowTNSIfSelectable(HorticultureExperiment.LocalizeString(this.Actor.IsFemale, "HorticultureEpicSuccess", new object[]
			{
				this.Actor,
				localizedName
			}), StyledNotification.NotificationStyle.kGameMessagePositive);
		}

		/// <summary>
		/// Raises quality first so the notification shows the new quality.
		/// </summary>
		protected override void OnSuccess()
		{
			this.IncreaseIngredientQuality(this.Target);
			this.Actor.ShowTNSIfSelectable(HorticultureExperiment.LocalizeString(this.Actor.IsFemale, "HorticultureSuccess", new object[]
			{
				this.Actor,
				this.Target.GetLocalizedName(),
				QualityHelper.GetQualityLocalizedString(this.Target.GetQuality())
			}), StyledNotification.NotificationStyle.kGameMessagePositive);
		}

		/// <summary>
		/// The message is shown before the target is unparented and destroyed.
		/// </summary>
		protected override void OnEpicFailure()
		{
			string localizedName = this.Target.GetLocalizedName();
			this.Actor.BuffManager.AddElement(BuffNames.MinorSetback, Origin.FromFailedExperiment);
			this.Actor.ShowTNSIfSelectable(HorticultureExperiment.LocalizeString(this.Actor.IsFemale, "HorticultureEpicFailure", new object[]
			{
				this.Actor,
				localizedName
			}), StyledNotification.NotificationStyle.kGameMessageNegative);
			this.Target.UnParent();
			this.DestroyObject(this.Target);
		}

		/// <summary>
		/// Lowers quality first so the notification shows the new quality.
		/// </summary>
		protected override void OnFailure()
		{
			this.DecreaseIngredientQuality(this.Target);
			this.Actor.ShowTNSIfSelectable(HorticultureExperiment.LocalizeString(this.Actor.IsFemale, "HorticultureFailure", new object[]
			{
				this.Actor,
				this.Target.GetLocalizedName(),
				QualityHelper.GetQualityLocalizedString(this.Target.GetQuality())
			}), StyledNotification.NotificationStyle.kGameMessageNegative);
		}

		/// <summary>
		/// Skips Any and Perfect and otherwise raises quality by one step. For example, the step
		/// below Perfect becomes Perfect. The plantable's QualityLevel is set to the median of the
		/// new quality so that planting the item matches its new label.
		/// </summary>
		private void IncreaseIngredientQuality(Ingredient toIncrease)
		{
			Quality quality = toIncrease.GetQuality();
			if (quality != Quality.Any && quality < Quality.Perfect)
			{
				Quality quality2 = toIncrease.GetQuality() + 1;
				toIncrease.SetQuality(quality2);
				PlantableComponent plantable = toIncrease.Plantable;
				if (plantable != null)
				{
					plantable.QualityLevel = Plant.GetQualityLevelMedian(quality2);
				}
			}
		}

		/// <summary>
		/// Anything above Terrible drops one step, and Terrible stays as it is. The plantable's
		/// QualityLevel is resynced the same way as in IncreaseIngredientQuality.
		/// </summary>
		private void DecreaseIngredientQuality(Ingredient toDecrease)
		{
			Quality quality = toDecrease.GetQuality();
			if (quality > Quality.Terrible)
			{
				Quality quality2 = toDecrease.GetQuality() - 1;
				toDecrease.SetQuality(quality2);
				PlantableComponent plantable = toDecrease.Plantable;
				if (plantable != null)
				{
					plantable.QualityLevel = Plant.GetQualityLevelMedian(quality2);
				}
			}
		}

		/// <summary>
		/// Builds a single serving at Perfect quality from a recipe looked up by name. The
		/// dictionary indexer throws if that name is not in the table.
		/// </summary>
		private IFoodContainer GetEpicRareObject()
		{
			return Recipe.NameToRecipeHash["EP9Empanada"].CreateFinishedFood(Recipe.MealQuantity.Single, Quality.Perfect);
		}
	}

	/// <summary>
	/// Science station experiment on seeds. Success swaps in a random seed from one product's list,
	/// epic success swaps in a forbidden fruit, and epic failure destroys the target.
	/// </summary>
	public sealed class GeneSplicingExperiment : GameObject.ScienceExperiment<GameObject>
	{
		private sealed class Definition : GameObject.ScienceExperiment<GameObject>.Definition<GeneSplicingExperiment>
		{
			protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
			{
				return GameObject.ScienceExperiment<GameObject>.LocalizeString(actor.IsFemale, "GeneSplicing", new object[0]);
			}
			/// <summary>
			/// The size check applies only to Ingredient targets. A valid target is either a
			/// plantable seed ingredient that passes the plant opportunity test, or an
			/// OmniPlantSeed or MoneyTreeSeed of any kind.
			/// </summary>
			protected override bool IsTargetValid(Sim a, GameObject target, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				Ingredient ingredient = target as Ingredient;
				bool flag = false;
				if (ingredient != null)
				{
					flag = ScienceSkill.IngredientIsTooLarge(ingredient);
				}
				if (flag)
				{
					greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Gameplay/Objects/HobbiesSkills/ScienceResearchStation:SubjectTooLarge", new object[0]));
					return false;
				}
				return (ingredient != null && ingredient.Plantable != null && ingredient.IsSeed && PlantableComponent.PlantInteractionOpportunityTest(a, target)) || target is OmniPlantSeed || target is MoneyTreeSeed;
			}
			/// <summary>
			/// Same rule as in HorticultureExperiment: no Science element means the check fails.
			/// </summary>
			protected override bool IsProperScienceSkillLevel(Sim a)
			{
				ScienceSkill scienceSkill = (ScienceSkill)a.SkillManager.GetElement(SkillNames.Science);
				return scienceSkill != null && scienceSkill.SkillLevel >= GeneSplicingExperiment.kMinScienceSkillLevel;
			}
		}

		[Tunable]
		[TunableComment("Range:  0 - 10  Description:  The level required in the Science Skill in order to use this interaction")]
		private static int kMinScienceSkillLevel = 1;
		
		[Tunable]
		[TunableComment("Description:  The skill gain the sim will receive to the science skill upon finishing this interaction")]
		private static float kScienceSkillGain = 10f;
		
		[Tunable]
		[TunableComment("Description:  The duration of the looping portion of the interaction in sim minutes")]
		private static float kExperimentLoopDuration = 5f;
		
		[Tunable]
		[TunableComment("Range:  0 - 1  Description:  This is the chance that the interaction will succeed (Higher value means higher success rate).")]
		private static float kSuccessChance = 0.6f;
		
		[Tunable]
		[TunableComment("Range:  0 - 1  Description:  The chance for a success or failure to become an Epic success or Epic Failure (Higher value means more epics).")]
		private static float kEpicChance = 0.05f;
		
		[Tunable]
		[TunableComment("Range:  0 - 1  Description:  This amount is added to kSuccessChance for each level the sim has in the Science skill")]
		private static float kSuccessIncreasePerLevel = 0.03f;
		public static readonly InteractionDefinition Singleton = new GeneSplicingExperiment.Definition();

		public static int MinScienceSkillLevel
		{
			get
			{
				return GeneSplicingExperiment.kMinScienceSkillLevel;
			}
		}

		protected override float ScienceSkillGain
		{
			get
			{
				return GeneSplicingExperiment.kScienceSkillGain;
			}
		}

		protected override float ExperimentLoopDuration
		{
			get
			{
				return GeneSplicingExperiment.kExperimentLoopDuration;
			}
		}

		protected override float SuccessChance
		{
			get
			{
				return GeneSplicingExperiment.kSuccessChance;
			}
		}

		protected override float EpicChance
		{
			get
			{
				return GeneSplicingExperiment.kEpicChance;
			}
		}

		protected override float SuccessIncreasePerLevel
		{
			get
			{
				return GeneSplicingExperiment.kSuccessIncreasePerLevel;
			}
		}

		public override ExperimentType Type
		{
			get
			{
				return ExperimentType.GeneSplicing;
			}
		}

		public override ScienceSkill.AnalysisType ObjectType
		{
			get
			{
				return ScienceSkill.AnalysisType.Plant;
			}
		}

		/// <summary>
		/// If the fruit can't be created, the second name falls back to the target's name and the
		/// target is kept. The Eureka buff and the message still apply.
		/// </summary>
		protected override void OnEpicSuccess()
		{
			ForbiddenFruit forbiddenFruit = GlobalFunctions.CreateObjectOutOfWorld("forbiddenFruit", ProductVersion.EP11, null, null) as ForbiddenFruit;
			string localizedName = this.Target.GetLocalizedName();
			string localizedName2 = (forbiddenFruit != null) ? forbiddenFruit.GetLocalizedName() : localizedName;
			if (forbiddenFruit != null)
			{
				this.Target.UnParent();
				this.DestroyObject(this.Target);
				this.mReplacementObject = forbiddenFruit;
				this.mReplacementObject.ParentToSlot(this.mResearchStation, Slot.Mesh_Object);
				this.mReplacementObject.AddToUseList(this.Actor);
			}
			this.Actor.BuffManager.AddElement(BuffNames.Eureka, Origin.FromSuccessfulExperiment);
			this.Actor.ShowTNSIfSelectable(GeneSplicingExperiment.LocalizeString(this.Actor.IsFemale, "GeneSplicingEpicSuccess", new object[]
			{
				this.Actor,
				localizedName,
				localizedName2
			}), StyledNotification.NotificationStyle.kGameMessagePositive);
		}

		/// <summary>
		/// Chooses a random seed data entry and builds it only if its plant definition is found.
		/// Quality is a random integer from RandomUtil.GetInt(5, 11), cast to Quality. A non-common
		/// plant is created with the unknown-seed disclosure, and a common one is marked as a seed.
		/// If the list is empty or the lookup fails, the target stays and the message names it
		/// twice.
		/// </summary>
		protected override void OnSuccess()
		{
			Ingredient ingredient = null;
			List<IngredientData> seeds = IngredientData.GetSeeds(ProductVersion.EP11);
			if (seeds.Count > 0)
			{
				IngredientData randomObjectFromList = RandomUtil.GetRandomObjectFromList<IngredientData>(seeds);
				PlantDefinition plantDefinition;
				if (PlantDefinition.mDictionary.TryGetValue(randomObjectFromList.PlantName, out plantDefinition))
				{
					Quality quality = (Quality)RandomUtil.GetInt(5, 11);
					PlayerDisclosure plantRarity = (plantDefinition.Rarity != PlantRarity.Common) ? PlayerDisclosure.UnknownSeedDisclosure : PlayerDisclosure.MarkAsSeedDisclosure;
					ingredient = Ingredient.Create(randomObjectFromList, quality, true, plantRarity);
				}
			}
			string localizedName = this.Target.GetLocalizedName();
			string localizedName2 = localizedName;
			if (ingredient != null)
			{
				this.Target.UnParent();
				this.DestroyObject(this.Target);
				this.mReplacementObject = ingredient;
				this.mReplacementObject.ParentToSlot(this.mResearchStation, Slot.Mesh_Object);
				this.mReplacementObject.AddToUseList(this.Actor);
				localizedName2 = ingredient.GetLocalizedName();
			}
			this.Actor.ShowTNSIfSelectable(GeneSplicingExperiment.LocalizeString(this.Actor.IsFemale, "GeneSplicingSuccess", new object[]
			{
				this.Actor,
				localizedName,
				localizedName2
			}), StyledNotification.NotificationStyle.kGameMessagePositive);
		}

		/// <summary>
		/// The target's name is read for the message before it is unparented and destroyed.
		/// </summary>
		protected override void OnEpicFailure()
		{
			this.Actor.BuffManager.AddElement(BuffNames.MinorSetback, Origin.FromFailedExperiment);
			this.Actor.ShowTNSIfSelectable(GeneSplicingExperiment.LocalizeString(this.Actor.IsFemale, "GeneSplicingEpicFailure", new object[]
			{
				this.Actor,
				this.Target.GetLocalizedName()
			}), StyledNotification.NotificationStyle.kGameMessageNegative);
			this.Target.UnParent();
			this.DestroyObject(this.Target);
		}

		/// <summary>
		/// Failure only shows a message and leaves the target unchanged, unlike
		/// HorticultureExperiment, which lowers quality.
		/// </summary>
		protected override void OnFailure()
		{
			this.Actor.ShowTNSIfSelectable(GeneSplicingExperiment.LocalizeString(this.Actor.IsFemale, "GeneSplicingFailure", new object[]
			{
				this.Actor,
				this.Target.GetLocalizedName()
			}), StyledNotification.NotificationStyle.kGameMessageNegative);
		}

		/// <summary>
		/// Adds nothing to the base cleanup.
		/// </summary>
		public override void Cleanup()
		{
			base.Cleanup();
		}
	}
}
