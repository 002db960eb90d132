/*
 * Holds the interactions a sim can run on a grave or its ghost. A ghost resurrects through an
 * animation whose script event asks the ghost's grave to turn it back into a sim. Sims can engrave
 * and read the epitaph kept in mEpitaph. Mourning a grave whose instance name contains "Future"
 * also spawns a temporary hologram of the dead sim, which HolographicGraveSimWait holds in place.
 * Mourn tracks that hologram through mSimDescId until it is removed at the end or in Cleanup.
 * Graves move between the world and a sim's inventory, and a service sim can reap a grave's ghost
 * using the gun shared through BurialGroundSituation.RepoGun.
 */
namespace Sims3.Gameplay.Objects
{
	using Sims3.Gameplay.Abstracts;
	using Sims3.Gameplay.Actors;
	using Sims3.Gameplay.ActorSystems;
	using Sims3.Gameplay.Autonomy;
	using Sims3.Gameplay.Controllers;
	using Sims3.Gameplay.Core;
	using Sims3.Gameplay.CAS;
	using Sims3.Gameplay.EventSystem;
	using Sims3.Gameplay.Interactions;
	using Sims3.Gameplay.Interfaces;
	using Sims3.Gameplay.Objects.Fishing;
	using Sims3.Gameplay.ObjectComponents;
	using Sims3.Gameplay.Scenarios;
	using Sims3.Gameplay.Socializing;
	using Sims3.Gameplay.Services;
	using Sims3.SimIFace;
	using Sims3.SimIFace.CAS;
	using System;
	using System.Collections.Generic;
	using Sims3.Gameplay.Utilities;
	using Sims3.Gameplay.ThoughtBalloons;
	using Sims3.Gameplay.UI;
	using Sims3.SimIFace.CustomContent;
	using Sims3.Gameplay.WorldBuilderUtil;
	using Sims3.UI;

	public abstract partial class Urnstone : GameObject, IGraveyardObject, IUrnstone, GameObject.IDoNotDuplicateOnClone, ICanHasTombObjectComponent, IHasWorldBuilderData, Sim.GiveGift.IGiveGiftCustomTest, INonPurgeableFromNPCInventory, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		public sealed partial class ResurrectSim : Interaction<Sim, Sim>
		{
			/// <summary>
			/// When false, Run skips the kResurrectedSim event; a caller can set it on the instance
			/// before the interaction runs.
			/// </summary>
			public bool ShouldSendRessurectEvent = true;

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				// A horse indoors is first moved outside: a temporary jig is placed at terrain
				// height with no required room, off-lot allowed, and the horse teleports to the
				// jig's position and facing; if that fails, a safe-location search runs with false
				// and then again with true.
				if (Actor.IsHorse && !Actor.IsOutside) {
					World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(Actor.Position);
					fglParams.StartPosition.y = World.GetTerrainHeight(fglParams.StartPosition.x, fglParams.StartPosition.z);
					fglParams.RequiredRoomID = 0;
					fglParams.BooleanConstraints = FindGoodLocationBooleans.AllowOffLot;
					IGameObject jig = null;
					try {
						jig = GlobalFunctions.CreateObjectOutOfWorld("horse_ageTransitionJig", ProductVersion.EP5);
						if (jig != null && GlobalFunctions.PlaceAtGoodLocation(jig, fglParams, false)) {
							Sims3.Gameplay.Core.Terrain.Teleport(Actor, jig.Position, jig.ForwardVector, null, false, false, true, true, true);
						} else if (!Actor.AttemptToPutInSafeLocation(false)) {
							Actor.AttemptToPutInSafeLocation(true);
						}
					} finally {
						// The finally block destroys the jig even when placement or teleport
						// throws, so the helper object never lingers out of the world.
						if (jig != null) {
							jig.Destroy();
						}
					}
				}
				StateMachineClient smc = StateMachineClient.Acquire(Actor, "Resurrection");
				// Script event 101 fires partway through the animation and runs
				// EventCallbackGhostToSim once; the ghost-to-sim swap happens there, not after the
				// state requests.
				smc.AddOneShotScriptEventHandler(101u, EventCallbackGhostToSim);
				smc.SetActor("x", Actor);
				smc.EnterState("x", "Enter");
				smc.RequestState("x", "ResurrectionAmbrosia");
				// The event is sent after the ambrosia state is requested and before the exit
				// state, and only when ShouldSendRessurectEvent is still true.
				if (ShouldSendRessurectEvent) {
					EventTracker.SendEvent(EventTypeId.kResurrectedSim, Actor);
				}
				smc.RequestState("x", "Exit");
				// A resurrected fairy has its wings granted again; sims without an occult manager
				// or fairy occult are left alone.
				if (Actor.SimDescription.OccultManager != null) {
					OccultFairy fairy = Actor.SimDescription.OccultManager.GetOccultType(Sims3.UI.Hud.OccultTypes.Fairy) as OccultFairy;
					if (fairy != null) {
						fairy.GrantWings();
					}
				}
				// The default idle is reset only when the sim is in the standing posture.
				Sim.StandingPosture standing = Actor.Standing as Sim.StandingPosture;
				if (standing != null) {
					standing.SetDefaultIdleAnim();
				}
				return true;
			}

			private void EventCallbackGhostToSim(StateMachineClient sender, IEvent evt)
			{
				// The grave is looked up from Target, not Actor; if no grave is found the sim
				// stays a ghost. The last argument is true when the description is not a playable
				// ghost.
				Urnstone grave = Urnstone.FindGhostsGrave(Target);
				if (grave != null) {
					grave.GhostToSim(Target, ResetAge, !Target.SimDescription.IsPlayableGhost);
				}
			}

			private sealed class Definition : InteractionDefinition<Sim, Sim, ResurrectSim>, IUsableDuringFire
			{
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Offered only to ghost actors; the target is not checked.
					return a.SimDescription.IsGhost;
				}
			}
		}

		private sealed class Engrave : ImmediateInteraction<Sim, Urnstone>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				string text;
				// An empty epitaph gets a default text whose key is EngraveDialogDefault plus a
				// number from RandomUtil.GetInt(1, 3), filled with the dead sim's description.
				if (Target.mEpitaph == "") {
					text = Urnstone.LocalizeString("EngraveDialogDefault" + RandomUtil.GetInt(1, 3), new object[] {
						Target.DeadSimsDescription
					});
				} else {
					text = Target.mEpitaph;
				}
				// The dialog starts from the current epitaph (or the default), so the player edits
				// rather than retypes, and its result becomes the new epitaph.
				Target.mEpitaph = StringInputDialog.Show(
					Urnstone.LocalizeString("EngraveDialogTitle", new object[0]),
					Urnstone.LocalizeString("EngraveDialogPrompt", new object[] {
						Target.DeadSimsDescription
					}),
					text);
				return true;
			}

			protected override bool RunFromInventory()
			{
				return Run();
			}

			private sealed class Definition : ImmediateInteractionDefinition<Sim, Urnstone, Engrave>
			{
				protected override bool Test(Sim a, Urnstone target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Never autonomous, and only for graves that hold a dead sim's description.
					return !isAutonomous && target.DeadSimsDescription != null;
				}
			}
		}

		private sealed class ReadEpitaph : ImmediateInteraction<Sim, Urnstone>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				// The epitaph shows as a talking notification only for selectable sims; for others
				// the interaction does nothing but still succeeds.
				if (Actor.IsSelectable) {
					StyledNotification.Format format = new StyledNotification.Format(Target.mEpitaph, Target.ObjectId, StyledNotification.NotificationStyle.kSimTalking);
					StyledNotification.Show(format);
				}
				return true;
			}

			protected override bool RunFromInventory()
			{
				return Run();
			}

			private sealed class Definition : ImmediateInteractionDefinition<Sim, Urnstone, ReadEpitaph>
			{
				protected override bool Test(Sim a, Urnstone target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Hidden while the epitaph is empty and never chosen autonomously.
					return !isAutonomous && target.mEpitaph != "";
				}
			}
		}

		private sealed class Mourn : Interaction<Sim, Urnstone>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// From the inventory the sim mourns in place, without routing to the grave.
			/// </summary>
			protected override bool RunFromInventory()
			{
				return RunInternal(false);
			}

			protected override bool Run()
			{
				return RunInternal(true);
			}

			private bool RunInternal(bool bDoRoute)
			{
				SimOutfit outfit = null;
				// The dead sim's everyday thumbnail is generated first so the thought balloon
				// below can show it; outfit stays null without a dead sim, and the balloon code is
				// guarded by the same check.
				if (Target.DeadSimsDescription != null) {
					outfit = Target.DeadSimsDescription.GetOutfit(OutfitCategories.Everyday, 0);
					ThumbnailManager.GenerateHouseholdSimThumbnail(outfit.Key, outfit.Key.InstanceId, 0, ThumbnailSizeMask.Large, ThumbnailTechnique.Default, false, false, Target.DeadSimsDescription.AgeGenderSpecies);
				}
				if (bDoRoute) {
					Route r = Actor.CreateRoute();
					// Routes to a ring between kMournMinDistance and kMournMaxDistance from the
					// grave, facing it, inside the grave's room on its lot; a failed route ends
					// the interaction before StandardEntry.
					r.PlanToPointRadialRange(Target.Position, Urnstone.kMournMinDistance, Urnstone.kMournMaxDistance, RouteDistancePreference.PreferNearestToRouteOrigin, RouteOrientationPreference.TowardsObject, Target.LotCurrent.LotId, new int[] {
						Target.RoomId
					});
					if (!Actor.DoRoute(r)) {
						return false;
					}
				}

				StandardEntry();
				BeginCommodityUpdates();

				bool isFuture = false;
				if (Target.ObjectInstanceName.Contains("Future")) {
					isFuture = true;
				}

				Sim future = null;
				if (Target.DeadSimsDescription != null && isFuture) {

					Target.StartFutureVFX();

					// The dead sim's description joins the NPC household for the hologram's
					// lifetime; it is removed after mourning, and again in Cleanup.
					CAS.Household.NpcHousehold.AddTemporary(Target.DeadSimsDescription);

					// The hologram appears above the grave, raised by kHologramYPosition.
					Vector3 p = new Vector3(Target.Position.x, Target.Position.y + (float)Urnstone.kHologramYPosition, Target.Position.z);

					future = Target.DeadSimsDescription.Instantiate(p);
					// mSimDescId records the hologram so Cleanup can find and destroy it if the
					// interaction stops early.
					Target.mSimDescId = future.SimDescription.SimDescriptionId;

					uint ghostState = 26;

					World.ObjectSetGhostState(future.ObjectId, ghostState, (uint)future.SimDescription.AgeGenderSpecies);

					// The hologram starts fully transparent, waits one tick, then the grave
					// switches to its base geometry while the sim fades in.
					future.SetOpacity(0f, 0f);

					Simulator.Sleep(1);

					Target.SetGeometryState("tombstoneBase");
					future.FadeIn();

					// The hologram's queue is cleared and replaced with HolographicGraveSimWait,
					// which keeps it idle and turning until it is removed.
					future.InteractionQueue.CancelAllInteractions();

					InteractionInstance wait = HolographicGraveSimWait.Singleton.CreateInstance(future, future, GetPriority(), true, false);
					future.InteractionQueue.PushAsContinuation(wait, true);

				}

				if (Target.DeadSimsDescription != null) {
					
					ThumbnailKey key = new ThumbnailKey(outfit, 0, ThumbnailSize.Large, ThumbnailCamera.Default);
					ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData(key);
					balloonData.mPriority = ThoughtBalloonPriority.Low;
					Actor.ThoughtBalloonManager.ShowBalloon(balloonData);

					EventTracker.SendEvent(EventTypeId.kMournedSim, Actor, Target);
				}

				// Species picks the reaction; None counts as Human. A human with the brooding
				// trait plays the brooding loop instead of the three-part cry, and species not
				// listed play nothing.
				switch (Actor.SimDescription.Species)
				{
					case CASAgeGenderFlags.None:
					case CASAgeGenderFlags.Human:
						if (Actor.TraitManager.HasElement(TraitNames.BroodingTrait)) {
							Actor.PlaySoloAnimation("a_trait_brooding_idles_loop_x", true, ProductVersion.EP7);
							break;
						}
						Actor.PlaySoloAnimation("a_react_cry_start", true);
						Actor.PlaySoloAnimation("a_react_cry_loop", true);
						Actor.PlaySoloAnimation("a_react_cry_stop", true);
						break;
					case CASAgeGenderFlags.Dog:
					case CASAgeGenderFlags.LittleDog:
						Actor.PlaySoloAnimation("al_react_stand_howl_x", true, ProductVersion.EP5);
						break;
					case CASAgeGenderFlags.Cat:
						Actor.PlaySoloAnimation("ac_idle_stand_yowl_x", true, ProductVersion.EP5);
						break;
					case CASAgeGenderFlags.Horse:
						Actor.PlaySoloAnimation("ah_petNeeds_standing_hunger_whinyHeadBob_intense_x", true, ProductVersion.EP5);
						break;
				}

				// The heartbroken boost applies once per buff and only when the buff is for this
				// dead sim. The mood change is mAdjustedEffectValue times MournEffectMultiplier
				// truncated to int, e.g. 25 × 0.5 gives 12.
				BuffHeartBroken.BuffInstanceHeartBroken buffInstanceHeartBroken = Actor.BuffManager.GetElement(BuffNames.HeartBroken) as BuffHeartBroken.BuffInstanceHeartBroken;
				if (buffInstanceHeartBroken != null && buffInstanceHeartBroken.MissedSim == Target.DeadSimsDescription && !buffInstanceHeartBroken.HasMourned) {
					buffInstanceHeartBroken.HasMourned = true;
					Actor.BuffManager.ChangeMoodValue(BuffNames.HeartBroken, (int)((float)buffInstanceHeartBroken.mAdjustedEffectValue * BuffHeartBroken.MournEffectMultiplier));
				}
				// Same one-time rule for the mourning buff, tied to the same dead sim.
				BuffMourning.BuffInstanceMourning buffInstanceMourning = Actor.BuffManager.GetElement(BuffNames.Mourning) as BuffMourning.BuffInstanceMourning;
				if (buffInstanceMourning != null && buffInstanceMourning.MissedSim == Target.DeadSimsDescription && !buffInstanceMourning.HasMourned) {
					buffInstanceMourning.HasMourned = true;
					Actor.BuffManager.ChangeMoodValue(BuffNames.Mourning, (int)((float)buffInstanceMourning.mAdjustedEffectValue * BuffMourning.MournEffectMultiplier));
				}
				Target.TombObjectComponent.ActivateTrigger(Trigger.Mourn, Actor);

				EndCommodityUpdates(true);
				StandardExit();

				// After exit the hologram fades, leaves the NPC household, and mSimDescId is
				// cleared so Cleanup will not destroy it again; the grave returns to its normal
				// geometry with a fade effect.
				if (isFuture && Target.DeadSimsDescription != null) {

					future.FadeOut(false, true);

					CAS.Household.NpcHousehold.Remove(Target.DeadSimsDescription);
					Target.mSimDescId = 0;

					Target.StopFutureVFX();

					VisualEffect.FireOneShotEffect("ep11HoloGraveFade_main", Target, Slot.RoutingSlot_0);
					Target.SetGeometryState("tombstone");
				}

				return true;
			}

			public override void Cleanup()
			{
				base.Cleanup();
				// Cleanup runs on every end of the interaction, so the household removal repeats
				// here even when mourning finished normally.
				if (Target.DeadSimsDescription != null) {
					CAS.Household.NpcHousehold.Remove(Target.DeadSimsDescription);
				}

				// A nonzero mSimDescId means the hologram was not torn down in RunInternal, so its
				// sim is faded and destroyed here.
				if (Target.mSimDescId != 0) {

					SimDescription desc = SimDescription.Find(Target.mSimDescId);
					Sim ghostSim = desc.CreatedSim;
					if (ghostSim != null) {
						ghostSim.FadeOut(false, true);
						ghostSim.Destroy();
					}
					Target.mSimDescId = 0;
				}
				Target.StopFutureVFX();
			}

			private sealed class Definition : InteractionDefinition<Sim, Urnstone, Mourn>
			{
				protected override bool Test(Sim a, Urnstone target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// A "Future" grave can't be mourned while its dead sim already exists in the
					// world or while the grave stands in a room (nonzero RoomId).
					if (target.ObjectInstanceName.Contains("Future")) {
						if(target.DeadSimsDescription != null) {
							if (target.DeadSimsDescription.CreatedSim != null) {
								return false;
							}
						}

						if (target.RoomId != 0) {
							return false;
						}
					}

					// Autonomously, an insane Grim Reaper or any ghost may always mourn. Other
					// sims need a friendly or romantic relationship with the dead sim and a death
					// less than kMournAutonomousTimeLimit hours ago; e.g. with a limit of 48, a
					// death 30 hours ago qualifies. Graves without a dead sim stay open.
					if (isAutonomous)
					{
						if (a.Service is GrimReaper && a.TraitManager.HasElement(TraitNames.Insane) || a.SimDescription.IsGhost)
						{
							return true;
						}
						if (target.DeadSimsDescription != null)
						{
							Relationship relationship = a.GetRelationship(target.DeadSimsDescription, false);
							if (relationship != null)
							{
								if (relationship.AreFriends() || relationship.AreRomantic())
								{
									float a2 = SimClock.ElapsedTime(TimeUnit.Hours, target.mTimeOfDeath);
									return a2 < kMournAutonomousTimeLimit;
								}
							}
							return false;
						}
					}
					return true;
				}
			}
		}

		/// <summary>
		/// Holds the hologram sim still: autonomy, autonomous interactions, motive decay and
		/// socials are switched off, then each tick it turns until an exit reason appears.
		/// </summary>
		public class HolographicGraveSimWait : Interaction<Sim, Sim>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				Actor.Autonomy.IncrementAutonomyDisabled();
				Actor.DisableAutonomousInteractions();
				Actor.Motives.FreezeDecayEverythingExcept(new CommodityKind[0]);
				Actor.DisableSocialsOnSim();

				float startTime = SimClock.ElapsedTime(TimeUnit.Seconds);

				float num = 0f;
				while (true) {
					Simulator.Sleep(1);
					if (Actor.HasExitReason()) {
						break;
					}
					// The angle grows with the seconds since the loop began, scaled by
					// kHologramSpinFactor converted from degrees to radians, so the turning rate
					// stays steady.
					float elapsedTime = startTime - SimClock.ElapsedTime(TimeUnit.Seconds);
					num = elapsedTime * MathUtils.Degree2Radian(Urnstone.kHologramSpinFactor);
					Actor.SetRotation(num);
				}
				return true;
			}

			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, Sim, HolographicGraveSimWait>
			{
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
				{
					// The name is localized using the actor's gender.
					return Urnstone.LocalizeString(actor.IsFemale, "HolographicSimDisplay", new object[0]);
				}
			}
		}

		private sealed class PlaceGrave : ImmediateInteraction<Sim, Urnstone>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				// Not allowed on the world lot; the grave must first come out of the actor's
				// inventory.
				if (Actor.LotCurrent.IsWorldLot)
				{
					return false;
				}
				if (!Actor.Inventory.TryToRemove(Target))
				{
					return false;
				}
				bool lockLot = false;
				// Away from home, the active lot is locked while the grave is moved and unlocked
				// afterwards.
				if (Actor.LotCurrent != Actor.LotHome)
				{
					LotManager.LockActiveLot(Actor.LotCurrent);
					lockLot = true;
				}
				// If MoveGrave fails the grave goes back into the inventory; the interaction still
				// reports success.
				if (!Target.MoveGrave())
				{
					Actor.Inventory.TryToAdd(Target);
				}
				else if (Actor.LotCurrent.GetMetaAutonomyType == Lot.MetaAutonomyType.Graveyard)
				{
					// The laid-to-rest event is sent only for a successful placement on a
					// graveyard lot.
					EventTracker.SendEvent(EventTypeId.kLaidSimToRestInGraveyard, Actor, Target);
				}
				if (lockLot)
				{
					LotManager.UnlockActiveLot();
				}
				return true;
			}

			protected override bool RunFromInventory()
			{
				return Run();
			}

			private sealed class Definition : ImmediateInteractionDefinition<Sim, Urnstone, PlaceGrave>
			{
				protected override bool Test(Sim a, Urnstone target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Map view greys the option out with the placeable-object tooltip.
					if (CameraController.IsMapViewModeEnabled()) {
						greyedOutTooltipCallback = MapViewGreyedTooltip;
						return false;
					}

					// Needs a non-world lot, the grave in the actor's inventory, no ghost out of
					// it, and either the actor's home lot or a graveyard lot.
					return !a.LotCurrent.IsWorldLot && a.Inventory.Contains(target) && target.MyGhost == null && (a.LotCurrent == a.LotHome || a.LotCurrent.GetMetaAutonomyType == Lot.MetaAutonomyType.Graveyard);
				}

				private string MapViewGreyedTooltip() {
					return Localization.LocalizeString("Gameplay/Abstracts/PlaceableObject/Place:MapViewGreyedOutTooltip", new object[] {  });
				}
			}
		}

		private sealed class PickUpGrave : ImmediateInteraction<Sim, Urnstone>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				// Every sim that references the grave has its queued interactions on it purged
				// before the grave leaves the world, so none targets an object that is no longer
				// placed.
				foreach (IActor actor in Target.ReferenceList)
				{
					actor.InteractionQueue.PurgeInteractions(Target);
				}
				Target.RemoveFromWorld();
				Target.PlayerMoveable = true;
				return Actor.Inventory.TryToAdd(Target);
			}

			private sealed class Definition : ImmediateInteractionDefinition<Sim, Urnstone, PickUpGrave>
			{
				protected override bool Test(Sim a, Urnstone target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// A grave that isn't player-movable can be picked up only by a sim whose
					// liking for the dead sim reaches kPickUpMinLTR; a missing dead sim or
					// relationship blocks it.
					if (!target.mPlayerMoveable)
					{
						if (target.DeadSimsDescription == null)
						{
							return false;
						}
						Relationship relationship = Relationship.Get(a.SimDescription, target.DeadSimsDescription, false);
						if (relationship == null)
						{
							return false;
						}
						if (relationship.LTR.Liking < kPickUpMinLTR)
						{
							return false;
						}
					}
					// In every case the grave must have no ghost out, be in the world and have no
					// current users.
					return target.MyGhost == null && (target.InWorld && target.UseCount == 0);
				}
			}
		}

		public class ReapSoul : Interaction<Sim, Urnstone>
		{
			/// <summary>
			/// The beam effect belongs to this instance and is disposed in Run or Cleanup; ghost is
			/// kept for WaitForGhost.
			/// </summary>
			private VisualEffect mGhostbusterEffect;
			private Sim ghost;

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				Route r = Actor.CreateRoute();
				r.PlanToPointRadialRange(Target, Target.Position, RepomanSituation.kMinRaduisToRoute, RepomanSituation.kMaxRaduisToRoute, RouteDistancePreference.NoPreference, RouteOrientationPreference.TowardsObject, Target.LotCurrent.LotId, new int[] {
					Target.RoomId
				});
				r.DoRouteFail = false;
				// The route never reports failure to the player; the reap stops if routing fails
				// or the ghost is already gone.
				if (!Actor.DoRoute(r) || Target.MyGhost == null)
				{
					return false;
				}
				StandardEntry();
				// The shared gun is created and put in the actor's right hand only when none
				// exists; Run destroys it and clears the shared field at the end.
				if (BurialGroundSituation.RepoGun == null)
				{
					BurialGroundSituation.RepoGun = GlobalFunctions.CreateObjectOutOfWorld("RepomanGun") as RepomanGun;
					Actor.ParentToRightHand(BurialGroundSituation.RepoGun);
				}
				mGhostbusterEffect = VisualEffect.Create("repoGunWorld");
				mGhostbusterEffect.SetPosAndOrient(Target.Position, Target.ForwardVector, Target.UpVector);
				// The beam runs from the grave toward the gun's routing slot.
				Vector3 position = BurialGroundSituation.RepoGun.GetSlotPosition(Slot.RoutingSlot_0);
				mGhostbusterEffect.SetAttractorLocation(position, 1f);
				EnterStateMachine("repoman", "Enter", "x");
				SetActor("repomangun", BurialGroundSituation.RepoGun);
				// Animation events 100 and 101 start and stop the beam and gun effects through
				// StartStopVFX.
				AddPersistentScriptEventHandler(100u, StartStopVFX);
				AddPersistentScriptEventHandler(101u, StartStopVFX);
				BeginCommodityUpdates();
				AnimateSim("idle");
				AnimateSim("Repo Loop");
				// The ghost is queued to return to this grave at high priority, and the loop waits
				// until WaitForGhost sees its queue empty; only then is the grave faded and
				// destroyed.
				ghost = Target.DeadSimsDescription.CreatedSim;
				ghost.InteractionQueue.Add(ReturnToGrave.Singleton.CreateInstance(Target, ghost, new InteractionPriority(InteractionPriorityLevel.High), true, false));
				DoLoop(ExitReason.Default, WaitForGhost, mCurrentStateMachine);

				Target.FadeOut(true);
				AnimateSim("Exit");
				Target.Destroy();

				EndCommodityUpdates(true);
				if (mGhostbusterEffect != null) {
					mGhostbusterEffect.Stop();
					mGhostbusterEffect.Dispose();
					mGhostbusterEffect = null;
				}
				BurialGroundSituation.RepoGun.UnParent();
				BurialGroundSituation.RepoGun.Destroy();
				BurialGroundSituation.RepoGun = null;
				StandardExit();
				return true;
			}

			private void WaitForGhost(StateMachineClient smc, InteractionInstance.LoopData ld)
			{
				// The loop ends once the ghost has no queue or no head interaction left.
				if (ghost.InteractionQueue == null || ghost.InteractionQueue.GetHeadInteraction() == null) {
					Actor.AddExitReason(ExitReason.Finished);
				}
			}

			private void StartStopVFX(StateMachineClient sender, IEvent evt)
			{
				switch (evt.EventId) {
					default:
						return;
					case 100u:
						mGhostbusterEffect.Start();
						BurialGroundSituation.RepoGun.StartFx();
						return;
					case 101u:
						mGhostbusterEffect.Stop();
						BurialGroundSituation.RepoGun.StopFx();
						return;
				}
			}

			public override void Cleanup()
			{
				// A soft stop here covers runs that end before Run disposes the effect itself.
				if (mGhostbusterEffect != null) {
					mGhostbusterEffect.Stop(VisualEffect.TransitionType.SoftTransition);
					mGhostbusterEffect.Dispose();
					mGhostbusterEffect = null;
				}
				base.Cleanup();
			}

			private sealed class Definition : InteractionDefinition<Sim, Urnstone, ReapSoul>
			{
				protected override bool Test(Sim a, Urnstone target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Only sims performing a service, and only while the grave's ghost is out.
					return a.IsPerformingAService && target.MyGhost != null;
				}
			}
		}

		private sealed partial class AppeaseGhost : Interaction<Sim, Urnstone>
		{
			private ISpirit mSpirit;
		}
	}
}
