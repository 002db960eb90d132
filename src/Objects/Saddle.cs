/*
 * Saddles, unsaddles and edits a horse's tack by swapping the horse's outfit. The static helpers
 * play a two-actor animation state machine, swap the horse into the target outfit with a spin and
 * notify the horse's HorseManager. SaddleHorse, UnsaddleHorse and EditOutfit are social
 * interactions. Each Definition.Test decides when the interaction is offered. Each Run creates a
 * mount jig, starts the linked reaction on the horse and then does the work. Saddling and
 * unsaddling finish by queuing any continuations. EditOutfit opens the game's CAS tack mode, and
 * Cleanup releases the state-change semaphore that Run may have taken.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.TuningValues;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using ObjectPicker = Sims3.UI.ObjectPicker;

namespace Sims3.Gameplay.Objects
{
	public static class Saddle
	{
		private static readonly string sLocalizationKey = "Sims3/Gameplay/Objects/Pets/Saddle:";

		public static string kSaddleInteractionPath = "SaddlePath";

		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, Saddle.sLocalizationKey + name, parameters);
		}

		public static void ChangeOutfit(Sim actor, OutfitCategories category)
		{
			// The helper is started, waited on and only then told to change outfit, all inside the
			// using block so it is disposed afterwards.
			using (Sim.SwitchOutfitHelper switchOutfitHelper = new Sim.SwitchOutfitHelper(actor, Sim.ClothesChangeReason.Force, category))
			{
				switchOutfitHelper.Start();
				switchOutfitHelper.Wait(false);
				switchOutfitHelper.ChangeOutfit();
			}
		}

		public static void ChangeOutfit(Sim actor, ResourceKey key)
		{
			using (Sim.SwitchOutfitHelper switchOutfitHelper = new Sim.SwitchOutfitHelper(actor, key))
			{
				switchOutfitHelper.Start();
				switchOutfitHelper.Wait(false);
				switchOutfitHelper.ChangeOutfit();
			}
		}

		public static bool AnimateAndSaddleHorse(Sim actor, Sim horse, OutfitCategories category, bool usingLeftSide)
		{
			// Only the first outfit (index 0) of the category is used; if the horse has none,
			// nothing animates and false is returned.
			SimOutfit outfit = horse.SimDescription.GetOutfit(category, 0);
			if (outfit == null)
			{
				return false;
			}
			return Saddle.AnimateAndSaddleHorse(actor, horse, outfit.Key, usingLeftSide);
		}

		public static bool AnimateAndSaddleHorse(Sim actor, Sim horse, ResourceKey outfit, bool usingLeftSide)
		{
			// Plays the "saddle" machine with the rider as actor x and the horse as actor y. Both
			// enter at "enter" and are asked to exit, and then the outfit swap is applied. The
			// horse manager gets its post-saddle call before the client is disposed. Always
			// returns true.
			StateMachineClient stateMachineClient = StateMachineClient.Acquire(actor, "saddle");
			stateMachineClient.SetActor("x", actor);
			stateMachineClient.SetActor("y", horse);
			stateMachineClient.EnterState("x", "enter");
			stateMachineClient.EnterState("y", "enter");
			stateMachineClient.RequestState(false, "x", "exit");
			stateMachineClient.RequestState(true, "y", "exit");
			horse.SwitchToOutfitWithSpin(outfit, usingLeftSide);
			HorseManager horseManager = horse.SimDescription.HorseManager;
			horseManager.PostSaddleHorseAction();
			stateMachineClient.Dispose();
			return true;
		}

		public static bool AnimateAndUnsaddleHorse(Sim actor, Sim horse, bool usingLeftSide)
		{
			// Unsaddling with no category returns the horse to its Everyday outfit.
			return Saddle.AnimateAndUnsaddleHorse(actor, horse, OutfitCategories.Everyday, usingLeftSide);
		}

		public static bool AnimateAndUnsaddleHorse(Sim actor, Sim horse, OutfitCategories targetOutfitCategory, bool usingLeftSide)
		{
			SimOutfit outfit = horse.SimDescription.GetOutfit(targetOutfitCategory, 0);
			if (outfit == null)
			{
				return false;
			}
			return Saddle.AnimateAndUnsaddleHorse(actor, horse, outfit.Key, usingLeftSide);
		}

		public static bool AnimateAndUnsaddleHorse(Sim actor, Sim horse, ResourceKey outfit, bool usingLeftSide)
		{
			// If the horse already wears the target outfit, no animation plays and false is
			// returned.
			if (horse.CurrentOutfit.Key == outfit)
			{
				return false;
			}
			StateMachineClient stateMachineClient = StateMachineClient.Acquire(actor, "unsaddle");
			stateMachineClient.SetActor("x", actor);
			stateMachineClient.SetActor("y", horse);
			stateMachineClient.EnterState("x", "enter");
			stateMachineClient.EnterState("y", "enter");
			stateMachineClient.RequestState(false, "x", "exit");
			stateMachineClient.RequestState(true, "y", "exit");
			// The current outfit is refreshed before switching to the target outfit.
			horse.RefreshCurrentOutfit(false);
			horse.SwitchToOutfitWithSpin(outfit, usingLeftSide);
			HorseManager horseManager = horse.SimDescription.HorseManager;
			horseManager.PostUnsaddleHorseAction();
			stateMachineClient.Dispose();
			return true;
		}

		public static bool IsOutfitCategorySaddled(OutfitCategories category)
		{
			OutfitCategories outfitCategories = category;
			// Formal, Racing and Jumping count as saddled; Bridle is handled separately by
			// IsOutfitCategoryBridleOnly and is not counted here.
			switch (outfitCategories)
			{
			case OutfitCategories.Formal:
			case OutfitCategories.Racing:
			case OutfitCategories.Jumping:
				return true;
			default:
				return false;
			}
		}

		public static bool IsOutfitCategoryBridleOnly(OutfitCategories category)
		{
			return category == OutfitCategories.Bridle;
		}

		public static InteractionInstance CreateSaddleInteractionInstance(Sim target, Sim actor, InteractionPriority priority, bool isAutonomous, bool cancellableByPlayer, InteractionInstance continuationA, InteractionInstance continuationB, OutfitCategories desiredCategory)
		{
			// Unlike Definition.CreateInstance, this also sets mDesiredCategory, so Run saddles
			// into that category instead of reading the picker selection.
			Saddle.SaddleHorse saddleHorse = Saddle.SaddleHorse.Singleton.CreateInstance(target, actor, priority, isAutonomous, cancellableByPlayer) as Saddle.SaddleHorse;
			saddleHorse.mContinuationA = continuationA;
			saddleHorse.mContinuationB = continuationB;
			saddleHorse.mDesiredCategory = desiredCategory;
			return saddleHorse;
		}

		public sealed class SaddleHorse : SocialInteraction
		{
			private sealed class Definition : InteractionDefinition<Sim, Sim, Saddle.SaddleHorse>
			{
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// The interaction is refused when the horse is asleep or ridden by someone
					// else. It is also refused when the target is not a horse, is in a wild-horse
					// topic, or is the actor. A foal already in its bridle is refused as well.
					if (target.IsSleeping)
					{
						return false;
					}
					BeingRiddenPosture beingRiddenPosture = target.Posture as BeingRiddenPosture;
					if (beingRiddenPosture != null && beingRiddenPosture.Rider != a)
					{
						return false;
					}
					if (!target.SimDescription.IsHorse)
					{
						return false;
					}
					if (target.SocialComponent.HasActiveTopic("Wild Horse"))
					{
						return false;
					}
					if (target == a)
					{
						return false;
					}
					if (target.IsFoal && target.CurrentOutfitCategory == OutfitCategories.Bridle)
					{
						return false;
					}
					return true;
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[]
					{
						Saddle.LocalizeString(isFemale, Saddle.kSaddleInteractionPath)
					};
				}

				public InteractionInstance CreateInstance(Sim target, Sim actor, InteractionPriority priority, bool isAutonomous, bool cancellableByPlayer, InteractionInstance continuationA, InteractionInstance continuationB)
				{
					// Leaves mDesiredCategory unset; Run reads the picked outfit only when the
					// category equals None.
					Saddle.SaddleHorse saddleHorse = this.CreateInstance(target, actor, priority, isAutonomous, cancellableByPlayer) as Saddle.SaddleHorse;
					saddleHorse.mContinuationA = continuationA;
					saddleHorse.mContinuationB = continuationB;
					return saddleHorse;
				}

				public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
				{
					// Fills the pie-menu picker with the target horse's outfits; Run reads the
					// chosen entry back as a ResourceKey.
					OutfitUtils.PopulatePieMenuPickerWithOutfits(parameters.Target as Sim, out listObjs, out headers, out NumSelectableRows, null);
				}
			}

			public InteractionInstance mContinuationA;
			public InteractionInstance mContinuationB;
			public OutfitCategories mDesiredCategory;
			public static string kBeSaddledNameKey = "BeSaddled";
			public new static readonly InteractionDefinition Singleton = new Saddle.SaddleHorse.Definition();

			protected override bool Run()
			{
				// Run aborts before creating the jig when SafeToSync fails.
				if (!base.SafeToSync())
				{
					return false;
				}
				base.SocialJig = (GlobalFunctions.CreateObjectOutOfWorld("horseMountDismountJig", ProductVersion.EP5) as SocialJig);
				base.SocialJig.RegisterParticipants(base.Actor, base.Target);
				// Starts the horse's linked side under the localized "BeSaddled" name; if it
				// cannot begin, Run stops before any entry or animation.
				if (!base.BeginSocialInteraction(new SocialInteractionB.Definition(null, Saddle.LocalizeString(base.Target.IsFemale, Saddle.SaddleHorse.kBeSaddledNameKey, new object[0]), false), true, false))
				{
					return false;
				}
				ResourceKey resourceKey = ResourceKey.kInvalidResourceKey;
				if (this.mDesiredCategory == OutfitCategories.None)
				{
					resourceKey = (ResourceKey)base.GetSelectedObject();
				}
				// An untrained horse refuses with a pet reject unless the request is bridle-only
				// or the actor's long-term liking reaches the tuning threshold; a missing
				// relationship also refuses. For example, with mDesiredCategory None and a Racing
				// outfit picked, the picked outfit is not bridle-only, so liking decides. Picking
				// a bridle outfit, or asking for the Bridle category, skips the check.
				if (base.Target.HasTrait(TraitNames.UntrainedHorse))
				{
					if (this.mDesiredCategory != OutfitCategories.None || !Saddle.IsOutfitCategoryBridleOnly(base.Target.SimDescription.GetOutfitCategoryFromResKey(resourceKey)))
					{
						if (this.mDesiredCategory != OutfitCategories.Bridle)
						{
							Relationship relationship = Relationship.Get(base.Actor, base.Target, false);
							if (relationship == null || relationship.CurrentLTRLiking < TraitTuning.UntrainedHorseSaddleLtrThreshold)
							{
								base.RunGenericPetReject();
								return false;
							}
						}
					}
				}
				base.StandardEntry();
				base.BeginCommodityUpdates();
				// The side defaults to right; only a two-person mount jig supplies the real side
				// for the spin.
				bool usingLeftSide = false;
				SocialJigTwoPersonMountHorse socialJigTwoPersonMountHorse = base.SocialJig as SocialJigTwoPersonMountHorse;
				if (socialJigTwoPersonMountHorse != null)
				{
					usingLeftSide = socialJigTwoPersonMountHorse.UsingLeftSide;
				}
				// A requested category takes priority over the picker's resource key.
				if (this.mDesiredCategory != OutfitCategories.None)
				{
					Saddle.AnimateAndSaddleHorse(base.Actor, base.Target, this.mDesiredCategory, usingLeftSide);
				}
				else
				{
					Saddle.AnimateAndSaddleHorse(base.Actor, base.Target, resourceKey, usingLeftSide);
				}
				// The linked interaction is finished and commodities ended before continuations
				// are queued, so they run after this interaction exits.
				base.FinishLinkedInteraction(true);
				base.EndCommodityUpdates(true);
				base.StandardExit();
				if (this.mContinuationA != null)
				{
					// Both continuations go on the rider's queue and inherit this interaction's
					// MustRun.
					base.Actor.InteractionQueue.PushAsContinuation(this.mContinuationA, base.MustRun);
				}
				if (this.mContinuationB != null)
				{
					base.Actor.InteractionQueue.PushAsContinuation(this.mContinuationB, base.MustRun);
				}
				// Run returns true only after the two sides have finished syncing.
				base.WaitForSyncComplete();
				return true;
			}
		}

		public sealed class UnsaddleHorse : SocialInteraction
		{
			private sealed class Definition : InteractionDefinition<Sim, Sim, Saddle.UnsaddleHorse>
			{
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.IsSleeping)
					{
						return false;
					}
					BeingRiddenPosture beingRiddenPosture = target.Posture as BeingRiddenPosture;
					if (beingRiddenPosture != null && beingRiddenPosture.Rider != a)
					{
						return false;
					}
					if (target.SocialComponent.HasActiveTopic("Wild Horse"))
					{
						return false;
					}
					// When autonomous, the interaction is offered only if the horse has the
					// UnsaddleMe buff and is not tied to a post.
					if (isAutonomous && (!target.BuffManager.HasElement(BuffNames.UnsaddleMe) || target.Posture is TiedToPost))
					{
						return false;
					}
					// The check reads the category from the outfit on the game object; anything
					// other than Everyday, such as Bridle, counts as tack to remove.
					return target.IsHorse && target.GetCurrentOutfitCategoryFromOutfitInGameObject() != OutfitCategories.Everyday;
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[]
					{
						Saddle.LocalizeString(isFemale, Saddle.kSaddleInteractionPath)
					};
				}

				public InteractionInstance CreateInstance(Sim target, Sim actor, InteractionPriority priority, bool isAutonomous, bool cancellableByPlayer, InteractionInstance continuationA, InteractionInstance continuationB)
				{
					Saddle.UnsaddleHorse unsaddleHorse = this.CreateInstance(target, actor, priority, isAutonomous, cancellableByPlayer) as Saddle.UnsaddleHorse;
					unsaddleHorse.mContinuationA = continuationA;
					unsaddleHorse.mContinuationB = continuationB;
					return unsaddleHorse;
				}

				protected override string GetInteractionName(Sim Actor, Sim Target, InteractionObjectPair iop)
				{
					// A horse in its bridle shows "UnbridleHorse"; every other category shows
					// "UnsaddleHorse".
					if (Target.CurrentOutfitCategory == OutfitCategories.Bridle)
					{
						return Saddle.LocalizeString(Actor.IsFemale, "UnbridleHorse", new object[0]);
					}
					return Saddle.LocalizeString(Actor.IsFemale, "UnsaddleHorse", new object[0]);
				}
			}

			public InteractionInstance mContinuationA;
			public InteractionInstance mContinuationB;
			public new static readonly InteractionDefinition Singleton = new Saddle.UnsaddleHorse.Definition();
			public static string kBeUnsaddledNameKey = "BeUnsaddled";

			protected override bool Run()
			{
				if (!base.SafeToSync())
				{
					return false;
				}
				base.SocialJig = (GlobalFunctions.CreateObjectOutOfWorld("horseMountDismountJig", ProductVersion.EP5) as SocialJig);
				base.SocialJig.RegisterParticipants(base.Actor, base.Target);
				if (!base.BeginSocialInteraction(new SocialInteractionB.Definition(null, Saddle.LocalizeString(base.Target.IsFemale, Saddle.UnsaddleHorse.kBeUnsaddledNameKey, new object[0]), false), true, false))
				{
					return false;
				}
				base.StandardEntry();
				base.BeginCommodityUpdates();
				bool usingLeftSide = false;
				SocialJigTwoPersonMountHorse socialJigTwoPersonMountHorse = base.SocialJig as SocialJigTwoPersonMountHorse;
				if (socialJigTwoPersonMountHorse != null)
				{
					usingLeftSide = socialJigTwoPersonMountHorse.UsingLeftSide;
				}
				// Unsaddling always targets the Everyday outfit; no picker or category is used.
				Saddle.AnimateAndUnsaddleHorse(base.Actor, base.Target, usingLeftSide);
				base.FinishLinkedInteraction(true);
				base.EndCommodityUpdates(true);
				base.StandardExit();
				if (this.mContinuationA != null)
				{
					base.Actor.InteractionQueue.PushAsContinuation(this.mContinuationA, base.MustRun);
				}
				if (this.mContinuationB != null)
				{
					// Unlike SaddleHorse, the second continuation goes on the horse's queue, not
					// the rider's.
					base.Target.InteractionQueue.PushAsContinuation(this.mContinuationB, base.MustRun);
				}
				base.WaitForSyncComplete();
				return true;
			}
		}

		public sealed class EditOutfit : SocialInteraction
		{
			private sealed class Definition : InteractionDefinition<Sim, Sim, Saddle.EditOutfit>
			{
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.IsSleeping)
					{
						return false;
					}
					if (a.Household != target.Household)
					{
						return false;
					}
					if (!target.IsHorse || !target.SimDescription.YoungAdultOrAbove)
					{
						return false;
					}
					// A ridden horse can be edited only by its rider, and that branch returns
					// before the wild-horse check.
					if (target.Posture is BeingRiddenPosture)
					{
						return ((BeingRiddenPosture)target.Posture).Rider == a;
					}
					return !target.SocialComponent.HasActiveTopic("Wild Horse");
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[]
					{
						Saddle.LocalizeString(isFemale, Saddle.kSaddleInteractionPath)
					};
				}
			}

			private bool mTookSemaphore;

			public new static readonly InteractionDefinition Singleton = new Saddle.EditOutfit.Definition();

			protected override bool Run()
			{
				// Editing is blocked during the intro tutorial unless the tutorial is being
				// exited.
				if (IntroTutorial.IsRunning && !IntroTutorial.AreYouExitingTutorial())
				{
					return false;
				}
				base.SocialJig = (GlobalFunctions.CreateObjectOutOfWorld("horseMountDismountJig", ProductVersion.EP5) as SocialJig);
				base.SocialJig.RegisterParticipants(base.Actor, base.Target);
				bool result = false;
				if (!base.BeginSocialInteraction(new SocialInteractionB.Definition(null, Saddle.LocalizeString(base.Target.IsFemale, "HaveOutfitEdited", new object[0]), false), true, false))
				{
					return false;
				}
				base.StandardEntry();
				// While a save is in progress, Run ends straight away with an empty commodity
				// update and reports success without opening CAS.
				if (Sims3.Gameplay.UI.Responder.Instance.OptionsModel.SaveGameInProgress)
				{
					base.BeginCommodityUpdates();
					base.EndCommodityUpdates(true);
					base.StandardExit();
					return true;
				}
				// The flag records whether the semaphore was taken, so Cleanup releases it only in
				// that case.
				this.mTookSemaphore = GameStates.WaitForInteractionStateChangeSemaphore(base.Target, ExitReason.Default);
				if (!this.mTookSemaphore)
				{
					base.StandardExit();
					return false;
				}
				if (!base.Target.IsSelectable)
				{
					base.StandardExit();
					return false;
				}
				// Waits while the game is paused or a move dialog is open, so CAS does not open
				// over either.
				while (Gameflow.CurrentGameSpeed == Sims3.SimIFace.Gameflow.GameSpeed.Pause || MoveDialog.InProgress())
				{
					Simulator.Sleep(0u);
				}
				base.BeginCommodityUpdates();
				SimDescription simDescription = base.Target.SimDescription;
				if (simDescription == null)
				{
					throw new Exception("ChangeOutfit:  sim doesn't have a description!");
				}
				CASChangeReporter.Instance.ClearChanges();
				GameStates.TransitionToCASTackMode();
				CASLogic singleton = CASLogic.GetSingleton();
				// The aging value is saved before CAS loads the sim and is written back in the
				// finally block, whether or not CAS completes.
				float agingYearsSinceLastAgeTransition = simDescription.AgingYearsSinceLastAgeTransition;
				try
				{
					// Loads the horse's current category at outfit index 0. The loop then sleeps
					// until the game's next in-world state is Live Mode, so the code after it runs
					// after the player leaves CAS.
					singleton.LoadSim(simDescription, base.Target.CurrentOutfitCategory, 0);
					while (GameStates.NextInWorldStateId != InWorldState.SubState.LiveMode)
					{
						Simulator.Sleep(0u);
					}
					CASChangeReporter.Instance.SendChangedEvents(base.Target);
					CASChangeReporter.Instance.ClearChanges();
					EventTracker.SendEvent(EventTypeId.kPlannedOutfitPet, base.Target, base.Target);
					result = true;
					// Any other queued EditOutfit on the horse is cancelled after a successful
					// edit.
					base.Target.InteractionQueue.CancelAllInteractionsByType(Saddle.EditOutfit.Singleton);
				}
				finally
				{
					simDescription.AgingYearsSinceLastAgeTransition = agingYearsSinceLastAgeTransition;
				}
				base.EndCommodityUpdates(result);
				// If outfits were removed in CAS so the current index is past the end, it is
				// refreshed. For example, index 2 with only 2 outfits left triggers
				// UpdateOutfitInfo.
				if (base.Target.CurrentOutfitIndex >= simDescription.GetOutfitCount(base.Target.CurrentOutfitCategory))
				{
					base.Target.UpdateOutfitInfo();
				}
				HudModel hudModel = Sims3.UI.Responder.Instance.HudModel as HudModel;
				hudModel.NotifySimChanged(base.Target.ObjectId);
				base.StandardExit();
				return result;
			}

			public override void Cleanup()
			{
				if (this.mTookSemaphore)
				{
					// Release happens only here, so every path through Run that took the semaphore
					// relies on Cleanup running.
					GameStates.ReleaseInteractionStateChangeSemaphore();
				}
				base.Cleanup();
			}
		}
	}
}
