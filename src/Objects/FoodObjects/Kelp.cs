/*
 * Kelp is an ingredient that sims can eat directly. OnStartup binds kelp that has no ingredient
 * data to the "Kelp" entry and registers the interactions. EatKelp started in the world first runs
 * PutInInventory, then follows the inventory path: it removes the kelp, picks animation parameters
 * from the sim's posture, plays Eat and Exit, and shows or hides the model on script events.
 * Cleanup destroys the kelp once StandardEntry has run.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Enums = Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Objects.FoodObjects
{
	public class Kelp : Ingredient, GameObject.IDoNotDuplicateOnClone, ICarryableHasProductVersion, INonPurgeableFromNPCInventory, ICarryableUseGenericSwipe
	{
		private static readonly string sLocalizationKey = "Gameplay/Objects/FoodObjects/Kelp:";
		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(Kelp.sLocalizationKey + name, parameters);
		}
		public override void OnStartup()
		{
			// Kelp made without an ingredient's init parameters (placed from the catalogue) is the ingredient its key names.
			if (Data == null && IngredientData.NameToDataMap.TryGetValue(kKey, out Data))
			{
				// The key is set only when the lookup succeeds; if "Kelp" is not in the map, Data
				// stays null.
				mIngredientKey = kKey;
			}
			base.OnStartup();
			AddInteraction(PutInInventory.Singleton);
			AddInteraction(Kelp.EatKelp.Singleton);
			// Registering EatKelp for the inventory as well lets it start through RunFromInventory
			// without the pick-up step.
			AddInventoryInteraction(Kelp.EatKelp.Singleton);
		}
		public ProductVersion CarryProductVersion
		{
			get
			{
				return ProductVersion.BaseGame;
			}
		}
		public Enums.SurfaceHeight SwipeHeight
		{
			get
			{
				return Enums.SurfaceHeight.Low;
			}
		}
		private sealed class EatKelp : Interaction<Sim, Kelp>
		{
			private sealed class Definition : InteractionDefinition<Sim, Kelp, EatKelp>, IOverridesPostureIcon,
				IImaginaryFriendAllowedInteractionDefinition, IScubaDivingInteractionDefinition
			{
				protected override bool Test(Sim a, Kelp target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// The only condition is that no one is using this kelp.
					return !target.InUse;
				}
				protected override string GetInteractionName(Sim a, Kelp target, InteractionObjectPair interaction)
				{
					return Localization.LocalizeString(a.IsFemale, "Gameplay/Objects/FoodObjects/Eat:Eat", new object[0]);
				}
				public bool AllowPostureIcon(Sim actor, IGameObject target)
				{
					// The seated icon is shown only when the kelp is in the actor's own inventory
					// and the actor is sitting.
					return actor.Inventory.Contains(target) && actor.Posture.Satisfies(CommodityKind.Sitting, actor);
				}
			}
			public static readonly InteractionDefinition Singleton = new EatKelp.Definition();

			protected override bool Run()
			{
				if (this.Target.InUse)
				{
					return false;
				}
				// The pick-up reuses this interaction's parameters; if it fails, eating stops
				// before anything is removed or animated.
				InteractionInstance putInInventory = InteractionUtil.CreateInstance(base.GetInteractionParameters(), PutInInventory.Singleton, this.Target);
				if (!putInInventory.RunInteraction())
				{
					return false;
				}
				return this.RunFromInventory();
			}
			protected override bool RunFromInventory()
			{
				if (this.Target.InUse)
				{
					return false;
				}
				if (base.Autonomous)
				{
					this.mPriority = new InteractionPriority(InteractionPriorityLevel.UserDirected);
				}
				// Removal happens before StandardEntry, so on failure Cleanup skips DestroyObject
				// and the kelp stays in the inventory.
				if (!this.Actor.Inventory.TryToRemove(this.Target))
				{
					this.Actor.AddExitReason(ExitReason.FailedToRemoveFromInventory);
					return false;
				}
				StandardEntry();
				ActorSystems.Posture posture = this.Actor.Posture;
                IGameObject seat = null;
				string faceTemplateSuffix = "";
				bool dicingBuddy = posture.Satisfies(CommodityKind.ScubaDiving, Actor);
                // Standing is tested against the posture's container, and a seat is recorded only
                // when the sim is sitting, so a sim that is neither has no seat.
                bool standing = posture.Satisfies(CommodityKind.Standing, posture.Container);
                bool barStool = false;
                if (posture.Satisfies(CommodityKind.Sitting, Actor)) {
                    ActorSystems.SittingPosture posture2 = Actor.Posture as ActorSystems.SittingPosture;
                    if (posture2 != null) {
                        // The IK suffix comes only from a SittingPosture; any other sitting
                        // posture leaves the suffix empty.
                        faceTemplateSuffix = posture2.Part.Target.IKSuffix;
                    }
                    seat = posture.Container;
                    barStool = seat is IChairBarStool;
                }
				Actor.LookAtManager.DisableLookAts();
				EnterStateMachine("EatKelp", "Enter", "x");
                SetActor("kelp", Target);
                SetActor("seat", standing ? null : seat);
                SetParameter("isStanding", standing);
                SetParameter("isDiving", dicingBuddy);
				SetParameter("isBarstool", barStool);
				SetParameter("sitTemplateSuffix", faceTemplateSuffix);
				// Event 100 makes the removed kelp visible in the world, and event 101 hides its
				// model again; each handler fires once.
				AddOneShotScriptEventHandler(100u, new SacsEventHandler(this.AnimationCallback));
				AddOneShotScriptEventHandler(101u, new SacsEventHandler(this.AnimationCallback));
				AddMotiveArrow(CommodityKind.Hunger, true);
				BeginCommodityUpdates();
                bool delete;
				// PreEatIngredient decides the delete flag, which is passed to PostEatIngredient
				// after both animation states finish.
				Target.PreEatIngredient(Actor, out delete);
				AnimateSim("Eat");
				AnimateSim("Exit");
				Target.PostEatIngredient(Actor, delete);
				EndCommodityUpdates(true);
				StandardExit();
				return true;
			}
			public void AnimationCallback(StateMachineClient sender, IEvent evt)
			{
				switch (evt.EventId)
				{
				// Events other than 100 and 101 are ignored.
				default:
					return;
				case 100u:
					Target.SetHiddenFlags(HiddenFlags.Nothing);
					Target.AddToWorld();
					return;
				case 101u:
					Target.SetHiddenFlags(HiddenFlags.Model);
					return;
				}
			}
			public override void Cleanup()
			{
				// StandardEntry is reached only after the kelp has left the inventory, so only
				// then is it destroyed and the look-ats that RunFromInventory disabled turned back
				// on.
				if (StandardEntryCalled)
				{
					DestroyObject(Target);
					Actor.LookAtManager.EnableLookAts();
				}
				base.Cleanup();
			}
		}
		public const string kKey = "Kelp";
		public const string kMedatorName = "KelpIngredient";
	}
}
