/*
 * Implements a houseboat helm: an object whose interactions let a permitted Sim steer, dock,
 * upgrade, repair and sound the houseboat on the lot where the helm sits. Most interactions find
 * the houseboat through the helm's current lot and check SimAllowedToUse and the repairable
 * component's Broken flag before acting. Proxy interactions on lots, houseboats and terrain use
 * GetPreferredHelm to find a helm, then forward to that helm's own interactions. Enter installs a
 * HelmPosture that keeps the helm state machine running, and Exit, CruiseHere and BlowFoghorn read
 * from that posture. Finished upgrades set flags on the houseboat through UpgradeChangedCallback,
 * and the rental hooks set the household id that SimAllowedToUse accepts.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Routing;
using static Sims3.Gameplay.Skills.Handiness;
using static Sims3.Gameplay.Objects.Vehicles.Boat;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Tutorial;
using Sims3.SimIFace.CustomContent;
using Sims3.Metadata;

namespace Sims3.Gameplay.Objects.Island
{
	/// <summary>
	/// Per-instance state is limited to the broken effect handle and the renting household id;
	/// tuning, icons and the localization prefix are static and shared by all helms.
	/// </summary>
	public class Helm : GameObject, IHelm, ICannotBeDestroyedByMeteor, ICantBeDetonated, IObjectUI
	{
		/// <summary>
		/// Posture held while a Sim stands at the helm. It keeps the state machine that Enter left
		/// in Loop, so later interactions can play states on it, and it refuses routing until the
		/// standing transition pops it.
		/// </summary>
		public class HelmPosture : Posture
		{
			private Sim mSim;

			private Helm mHelm;

			private HelmPosture()
			{
			}

			public HelmPosture(Sim sim, Helm helm, StateMachineClient smc)
				: base(smc)
			{
				mSim = sim;
				mHelm = helm;
			}

			protected override void PopulateInteractions()
			{
			}

			public override IGameObject Container => mHelm;

			public override string Name => LocalizeString(mSim.IsFemale, "ManningHelmPosture");

			public override bool PerformIdleLogic => false;

			/// <summary>
			/// Scores 1 for the manning-helm commodity whatever the target. For IsTarget it scores
			/// 1 only when the target is this helm; that case breaks out to the final 0 for any
			/// other object. Every other condition also gives 0. Example: IsTarget with a chair as
			/// target returns 0.
			/// </summary>
			public override float Satisfaction(CommodityKind condition, IGameObject target)
			{
				switch (condition)
				{
				case CommodityKind.ManningHelm:
					return 1f;
				case CommodityKind.IsTarget:
					if (target == mHelm)
					{
						return 1f;
					}
					break;
				}
				return 0f;
			}

			/// <summary>
			/// The way out of this posture is a non-autonomous, non-cancellable Exit on the same
			/// helm, which plays Exit and pops the posture.
			/// </summary>
			public override InteractionInstance GetStandingTransition()
			{
				return Exit.Singleton.CreateInstance(mHelm, mSim, default(InteractionPriority), isAutonomous: false, cancellableByPlayer: false);
			}

			public override ScriptPosture GetSacsPostureParameter()
			{
				return ScriptPosture.kHold;
			}

			public override void Shoo(bool yield, List<Sim> shooedSims)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			/// <summary>
			/// When both the helm and its houseboat still exist, the houseboat is marked for reset.
			/// The method returns null rather than a replacement posture.
			/// </summary>
			public override Sims3.Gameplay.ActorSystems.Posture OnReset(IGameObject objectBeingReset)
			{
				if (mHelm != null && !mHelm.HasBeenDestroyed)
				{
					Houseboat houseboat = mHelm.GetHouseboat();
					if (houseboat != null && !houseboat.HasBeenDestroyed)
					{
						houseboat.SetObjectToReset();
					}
				}
				return null;
			}

			public override bool AllowsReactionOverlay()
			{
				return true;
			}

			public override bool AllowsNormalSocials()
			{
				return true;
			}

			public override bool AllowsRouting()
			{
				return false;
			}

			/// <summary>
			/// Convenience overload that shows the route-fail balloon with no thumbnail.
			/// </summary>
			public void DoRouteFail()
			{
				DoRouteFail(ThumbnailKey.kInvalidThumbnailKey);
			}

			/// <summary>
			/// Drops the helm machine out of its loop, then plays a route-fail animation on a
			/// separate, short-lived "routeFail" machine with a thought balloon. It disposes that
			/// machine and re-enters the helm machine with Loop requested, so the Sim ends back in
			/// the helm idle. The helm machine is exited before the other animation plays and
			/// restored after it.
			/// </summary>
			public void DoRouteFail(ThumbnailKey key)
			{
				CurrentStateMachine.RequestState("x", "Exit");
				mSim.PlayRouteFailThoughtBalloon(key);
				StateMachineClient stateMachineClient = StateMachineClient.Acquire(mSim, "routeFail");
				stateMachineClient.SetActor("x", mSim);
				stateMachineClient.EnterState("x", "Enter");
				stateMachineClient.RequestState("x", "RouteFail");
				stateMachineClient.RequestState("x", "Exit");
				stateMachineClient.Dispose();
				stateMachineClient = null;
				CurrentStateMachine.EnterState("x", "Enter");
				CurrentStateMachine.RequestState("x", "Loop");
			}
		}
		/// <summary>
		/// Repairable component that keeps the helm's broken effect in step with its state.
		/// Breaking with effects requested starts the effect, and a forced repair stops it. Both
		/// then defer to the base component.
		/// </summary>
		public class HelmRepairable : RepairableComponent
		{
			private HelmRepairable()
			{
			}

			public HelmRepairable(Helm o, RepairableType type, Tuning tuning)
				: base(o, type, tuning)
			{
			}

			protected override void OnBroken(Sim actor, bool startFx)
			{
				// Only a break that asks for effects starts one; a break without effects leaves
				// the visual state as it is.
				if (startFx)
				{
					// The cast succeeds because the only public constructor takes a Helm as owner.
					Helm helm = base.Owner as Helm;
					helm.CreateAndStartBrokenFX();
				}
				base.OnBroken(actor, startFx);
			}

			public override void ForceRepaired(IActor actor)
			{
				Helm helm = base.Owner as Helm;
				helm.StopAndDisposeBrokenFX();
				base.ForceRepaired(actor);
			}
		}
		/// <summary>
		/// Lot interaction with an empty name that only supplies a child. It offers the terrain
		/// return-to-port interaction with LotOverride set to the clicked lot, so that test checks
		/// this lot instead of a hit point.
		/// </summary>
		public class ReturnToPortLotProxy : Interaction<Sim, Lot>
		{
			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, Lot, ReturnToPortLotProxy>
			{
				protected override bool Test(Sim actor, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				protected override string GetInteractionName(Sim actor, Lot target, InteractionObjectPair iop)
				{
					return string.Empty;
				}

				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Lot target, List<InteractionObjectPair> results)
				{
					// A new definition is made on each call because LotOverride is per-lot state
					// and cannot live on the shared singleton.
					ReturnToPortTerrainProxy.Definition definition = new();
					definition.LotOverride = target;
					results.Add(new InteractionObjectPair(definition, Terrain.Singleton));
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();
		}
		/// <summary>
		/// Lot-targeted shortcut that sends the actor's houseboat to the clicked lot's port by
		/// pushing the helm's MoveToPort with that lot fixed as the destination.
		/// </summary>
		public class MoveToPortLotProxy : Interaction<Sim, Lot>
		{
			[DoesntRequireTuning]
			private class Definition : InteractionDefinition<Sim, Lot, MoveToPortLotProxy>
			{
				/// <summary>
				/// Runs the base checks, then finds a usable helm on the actor's current lot and
				/// re-tests MoveToPort against that helm, with the clicked lot as its destination.
				/// The shortcut therefore passes only when the real interaction would. No usable
				/// helm gives a generic failure.
				/// </summary>
				public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					InteractionTestResult interactionTestResult = base.Test(ref parameters, ref greyedOutTooltipCallback);
					if (!interactionTestResult.IsPass())
					{
						return interactionTestResult;
					}
					Sim sim = parameters.Actor as Sim;
					Lot lotCurrent = sim.LotCurrent;
					Helm preferredHelm = GetPreferredHelm(sim, lotCurrent);
					if (preferredHelm == null)
					{
						return InteractionTestResult.GenericFail;
					}
					MoveToPort.Definition interactionDef = new()
					{
						DestinationPort = (parameters.Target as Lot)
					};
					InteractionInstanceParameters interactionInstanceParameters = parameters.CloneForNewInteraction(interactionDef, preferredHelm);
					return interactionDef.Test(ref interactionInstanceParameters, ref greyedOutTooltipCallback);
				}

				/// <summary>
				/// Returns true; the real filtering is done by the parameter-based Test above.
				/// </summary>
				protected override bool Test(Sim actor, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				protected override string GetInteractionName(Sim actor, Lot target, InteractionObjectPair iop)
				{
					return Localization.LocalizeString(actor.IsFemale, "Gameplay/Core/Maptag/MoveToPort:InteractionName", new object[1] { actor });
				}
			}

			/// <summary>
			/// The helm chosen at Init, stored as an id. Run resolves it again and stops if the id
			/// leads to no helm.
			/// </summary>
			private ObjectGuid mHelmToUse = ObjectGuid.InvalidObjectGuid;

			public static readonly InteractionDefinition Singleton = new Definition();

			public override ThumbnailKey GetIconKey()
			{
				return kIconMoveToPort;
			}

			/// <summary>
			/// Picks the helm from the actor's current lot, not from the clicked lot. When no helm
			/// there is usable, the id stays invalid.
			/// </summary>
			public override void Init(ref InteractionInstanceParameters parameters)
			{
				base.Init(ref parameters);
				Sim sim = parameters.Actor as Sim;
				Helm preferredHelm = GetPreferredHelm(sim, sim.LotCurrent);
				if (preferredHelm != null)
				{
					mHelmToUse = preferredHelm.ObjectId;
				}
			}

			/// <summary>
			/// Builds a fresh MoveToPort definition that carries the clicked lot and pushes it on
			/// the stored helm as a continuation. The result is whether the push succeeded.
			/// </summary>
			protected override bool Run()
			{
				Helm helm = mHelmToUse.ObjectFromId<Helm>();
				if (helm == null)
				{
					return false;
				}
				MoveToPort.Definition interactionDefinition = new()
				{
					DestinationPort = Target
				};
				return TryPushAsContinuation(interactionDefinition, helm);
			}
		}
		/// <summary>
		/// Terrain interaction that sends the actor's houseboat back to the clicked port lot, or to
		/// the lot proxy's LotOverride, by continuing into the helm's ReturnToPort.
		/// </summary>
		public class ReturnToPortTerrainProxy : TerrainInteraction
		{
			[DoesntRequireTuning]
			public sealed class Definition : InteractionDefinition<Sim, Terrain, ReturnToPortTerrainProxy>
			{
				/// <summary>
				/// Set only by ReturnToPortLotProxy. When non-null, the hit point is ignored and
				/// this lot is treated as the clicked port.
				/// </summary>
				public Lot LotOverride;

				public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					InteractionTestResult interactionTestResult = base.Test(ref parameters, ref greyedOutTooltipCallback);
					if (!interactionTestResult.IsPass())
					{
						return interactionTestResult;
					}
					// Resolves the port lot: the override when given, otherwise the lot under the
					// hit point. A zero or invalid hit point passes at once, with no helm or port
					// checks. A hit on no lot, or on the world lot, fails.
					Lot lot = LotOverride;
					if (lot == null)
					{
						Vector3 point = parameters.Hit.mPoint;
						if (point == Vector3.Zero || point == Vector3.Invalid)
						{
							return InteractionTestResult.Pass;
						}
						lot = LotManager.GetLotAtPoint(point);
						if (lot == null || lot.IsWorldLot)
						{
							return InteractionTestResult.GenericFail;
						}
					}
					// The helm is looked up on the lot the actor stands on, which is expected to
					// be the houseboat lot.
					Sim sim = parameters.Actor as Sim;
					Lot lotCurrent = sim.LotCurrent;
					Helm preferredHelm = GetPreferredHelm(sim, lotCurrent);
					if (preferredHelm == null)
					{
						return InteractionTestResult.GenericFail;
					}
					// The clicked lot's port houseboat must be the one the actor is on: its
					// houseboat lot id has to equal the actor's current lot id. Example: standing
					// on houseboat lot 7 and clicking a port whose houseboat lot is 9 fails.
					Houseboat portHouseboat = lot.GetPortHouseboat();
					if (portHouseboat == null || portHouseboat.GetHouseboatLotId() != lotCurrent.LotId)
					{
						return InteractionTestResult.GenericFail;
					}
					// ReturnToPort's own test on the preferred helm decides the rest, so docked,
					// broken or gangway-less boats are rejected there.
					InteractionInstanceParameters parameters2 = parameters.CloneForNewInteraction(ReturnToPort.Singleton, preferredHelm);
					return ReturnToPort.Singleton.Test(ref parameters2, ref greyedOutTooltipCallback);
				}

				protected override bool Test(Sim actor, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				protected override string GetInteractionName(Sim actor, Terrain target, InteractionObjectPair iop)
				{
					return Localization.LocalizeString("Gameplay/Objects/Island/Helm/ReturnToPort:InteractionName");
				}
			}
			/// <summary>
			/// Same pattern as MoveToPortLotProxy: the helm is chosen at Init and resolved again in
			/// Run.
			/// </summary>
			private ObjectGuid mHelmToUse = ObjectGuid.InvalidObjectGuid;

			public static readonly InteractionDefinition Singleton = new Definition();

			public override ThumbnailKey GetIconKey()
			{
				return kIconMoveToPort;
			}

			public override void Init(ref InteractionInstanceParameters parameters)
			{
				base.Init(ref parameters);
				Sim sim = parameters.Actor as Sim;
				Helm preferredHelm = GetPreferredHelm(sim, sim.LotCurrent);
				if (preferredHelm != null)
				{
					mHelmToUse = preferredHelm.ObjectId;
				}
			}

			protected override bool Run()
			{
				Helm helm = mHelmToUse.ObjectFromId<Helm>();
				if (helm == null)
				{
					return false;
				}
				return TryPushAsContinuation(ReturnToPort.Singleton, helm);
			}
		}
		/// <summary>
		/// Lot interaction with an empty name that lists every interaction the lot's preferred helm
		/// offers the actor. A lot with no helm the actor may use adds nothing.
		/// </summary>
		public class LotProxy : Interaction<Sim, Lot>
		{
			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, Lot, LotProxy>
			{
				protected override bool Test(Sim actor, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				protected override string GetInteractionName(Sim actor, Lot target, InteractionObjectPair iop)
				{
					return string.Empty;
				}

				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Lot target, List<InteractionObjectPair> results)
				{
					Helm preferredHelm = GetPreferredHelm(actor, target);
					if (preferredHelm == null)
					{
						return;
					}
					List<InteractionObjectPair> helmInteractions = preferredHelm.GetAllInteractionsForActor(actor);
					results.AddRange(helmInteractions);
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();
		}
		/// <summary>
		/// Does the same as LotProxy, but for a clicked houseboat. It goes through the houseboat's
		/// lot, and a houseboat with no lot, or no usable helm, adds nothing.
		/// </summary>
		public class HouseboatProxy : Interaction<Sim, Houseboat>
		{
			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, Houseboat, HouseboatProxy>
			{
				protected override bool Test(Sim actor, Houseboat target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				protected override string GetInteractionName(Sim actor, Houseboat target, InteractionObjectPair iop)
				{
					return string.Empty;
				}

				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Houseboat target, List<InteractionObjectPair> results)
				{
					Lot houseboatLot = target.GetHouseboatLot();
					if (houseboatLot == null)
					{
						return;
					}
					Helm preferredHelm = GetPreferredHelm(actor, houseboatLot);
					if (preferredHelm == null)
					{
						return;
					}
					List<InteractionObjectPair> helmInteractions = preferredHelm.GetAllInteractionsForActor(actor);
					results.AddRange(helmInteractions);
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();
		}
		/// <summary>
		/// Routes the actor to the helm's routing slot and starts the helm state machine in Loop.
		/// It then installs a HelmPosture that holds that machine, so the Sim stays posed at the
		/// helm after this interaction exits.
		/// </summary>
		private class Enter : Interaction<Sim, Helm>
		{
			private sealed class Definition : InteractionDefinition<Sim, Helm, Enter>
			{
				protected override bool Test(Sim actor, Helm target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return target.SimAllowedToUse(actor);
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				// If routing to the slot fails, the interaction ends with no animation and no
				// posture change.
				if (!Actor.RouteToSlot(Target, kRoutingSlotHelm))
				{
					return false;
				}
				StandardEntry();
				BeginCommodityUpdates();
				EnterStateMachine("helm", "Enter", "x", "helm");
				AnimateSim("Loop");
				// The posture takes the machine just entered, so that Exit and BlowFoghorn can
				// later reuse it.
				Actor.Posture = new HelmPosture(Actor, Target, mCurrentStateMachine);
				EndCommodityUpdates(succeeded: true);
				StandardExit(false, false);
				return true;
			}
		}
		/// <summary>
		/// Works only while the actor holds a HelmPosture. It takes over that posture's state
		/// machine to play Exit, then pops the posture.
		/// </summary>
		private class Exit : Interaction<Sim, Helm>
		{
			private sealed class Definition : InteractionDefinition<Sim, Helm, Exit>
			{
				protected override bool Test(Sim actor, Helm target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				HelmPosture helmPosture = Actor.Posture as HelmPosture;
				if (helmPosture == null)
				{
					return false;
				}
				StandardEntry(false);
				BeginCommodityUpdates();
				// Reuses the machine that Enter left in Loop, so the Exit state follows on from
				// the running loop.
				mCurrentStateMachine = helmPosture.CurrentStateMachine;
				AnimateSim("Exit");
				Actor.PopPosture();
				EndCommodityUpdates(succeeded: true);
				StandardExit();
				return true;
			}
		}
		/// <summary>
		/// Gives the houseboat a new port and sets off for it. It picks the destination lot,
		/// undocks if docked, records the new port's gangway, refreshes the return-to-port button,
		/// and continues with ReturnToPort.
		/// </summary>
		public class MoveToPort : Interaction<Sim, Helm>
		{
			public sealed class Definition : InteractionDefinition<Sim, Helm, MoveToPort>
			{
				/// <summary>
				/// Null means the player picks a port at run time; a set lot skips the picker.
				/// </summary>
				public Lot DestinationPort;

				public Definition()
				{
				}

				public Definition(Lot portLot)
				{
					DestinationPort = portLot;
				}

				protected override bool Test(Sim actor, Helm target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// With no preset destination, the household must have at least one valid port.
					// With a preset destination, that lot must still be an unoccupied port. In
					// both cases the helm must be unbroken and usable by the actor.
					if (DestinationPort == null)
					{
						List<Lot> validPortsForHousehold = GetValidPortsForHousehold(actor.Household);
						if (validPortsForHousehold.Count == 0)
						{
							return false;
						}
					} else if (!DestinationPort.IsUnoccupiedPortLot())
					{
						return false;
					}
					if (target.Repairable.Broken)
					{
						return false;
					}
					if (!target.SimAllowedToUse(actor))
					{
						return false;
					}
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			public override ThumbnailKey GetIconKey()
			{
				return kIconMoveToPort;
			}
			protected override bool Run()
			{
				Definition definition = InteractionDefinition as Definition;
				Lot lot = definition.DestinationPort;
				// Only a selectable actor gets the picker. An unselectable actor with no preset
				// destination keeps a null lot and stops at the gangway check. A picker that
				// returns no lot stops there as well.
				if (lot == null && Actor.IsSelectable)
				{
					List<Lot> validPortsForHousehold = GetValidPortsForHousehold(Actor.Household);
					if (validPortsForHousehold.Count == 0)
					{
						return false;
					}
					string titleText = LocalizeString("MoveToPortDialogTitle");
					string confirmText = LocalizeString("MoveToPortDialogAccept");
					lot = ChooseLotWithPicker(validPortsForHousehold, titleText, confirmText);
				}
				Gangway gangway = lot?.GetGangway();
				if (gangway == null)
				{
					return false;
				}
				Houseboat houseboat = Target.GetHouseboat();
				if (houseboat == null)
				{
					return false;
				}
				StandardEntry(false);
				BeginCommodityUpdates();
				// Undocking runs before the gangway is replaced, so LeavePort acts while the old
				// port is still the recorded one.
				if (houseboat.CurrentStatus == Houseboat.Status.Docked)
				{
					houseboat.LeavePort(Actor);
				}
				houseboat.SetPortGangway(gangway);
				houseboat.RefreshReturnToPortButton();
				// The actual voyage is the continued ReturnToPort, whose test needs the gangway
				// just set. This interaction itself only reassigns the port.
				TryPushAsContinuation(ReturnToPort.Singleton);
				EndCommodityUpdates(succeeded: true);
				StandardExit(false, false);
				return true;
			}
		}
		/// <summary>
		/// Terrain click that becomes a CruiseHere toward the clicked point. It uses the same
		/// houseboat and helm checks as CruiseHere.
		/// </summary>
		public sealed class GoToScubaLot : TerrainInteraction
		{
			public sealed class Definition : InteractionDefinition<Sim, Terrain, GoToScubaLot>
			{
				protected override bool Test(Sim actor, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return SharedCruiseHereTests(actor, target, isAutonomous, ref greyedOutTooltipCallback);
				}

				public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// A click on the lot the houseboat occupies fails before the base tests run,
					// so the boat cannot be sent to its own lot.
					Houseboat houseboat = parameters.Actor.LotCurrent.GetHouseboat();
					if (houseboat != null)
					{
						Lot lotAtPoint = LotManager.GetLotAtPoint(parameters.Hit.mPoint);
						if (lotAtPoint == houseboat.LotCurrent)
						{
							return InteractionTestResult.GenericFail;
						}
					}
					return base.Test(ref parameters, ref greyedOutTooltipCallback);
				}
			}
			public static readonly InteractionDefinition Singleton = new Definition();

			public override ThumbnailKey GetIconKey()
			{
				return kIconMoveToLocation;
			}
	
			protected override bool Run()
			{
				// The destination is set both in the new definition and on the instance. The hit
				// is marked as terrain so that CruiseHere's terrain test accepts it. The new
				// interaction is then queued as this one's continuation.
				InteractionDefinition interactionDefinition = new CruiseHere.Definition(Destination);
				CruiseHere cruiseHere = interactionDefinition.CreateInstance(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer) as CruiseHere;
				cruiseHere.SetDestination(Destination);
				cruiseHere.Hit.mType = GameObjectHitType.BreakTerrain;
				return Actor.InteractionQueue.TryPushAsContinuation(this, cruiseHere);
			}
		}
		/// <summary>
		/// Steers the houseboat toward a terrain point. The actor must be in a posture whose
		/// container is a helm, and that helm's lot must have a houseboat.
		/// </summary>
		public class CruiseHere : TerrainInteraction
		{
			public sealed class Definition : InteractionDefinition<Sim, Terrain, CruiseHere>
			{
				/// <summary>
				/// Invalid means no preset point, and the terrain test then uses the click's hit
				/// point.
				/// </summary>
				private Vector3 mDestination = Vector3.Invalid;

				public Definition()
				{
				}

				public Definition(Vector3 destination)
				{
					mDestination = destination;
				}

				public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					InteractionTestResult interactionTestResult = base.Test(ref parameters, ref greyedOutTooltipCallback);
					// Any base result other than exactly Pass is returned unchanged before the
					// terrain check.
					if (interactionTestResult != InteractionTestResult.Pass)
					{
						return interactionTestResult;
					}
					return SharedCruiseHereTerrainTests(ref parameters, ref greyedOutTooltipCallback, mDestination);
				}

				protected override bool Test(Sim actor, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return SharedCruiseHereTests(actor, target, isAutonomous, ref greyedOutTooltipCallback);
				}
			}
			public static readonly InteractionDefinition Singleton = new Definition();

			public override ThumbnailKey GetIconKey()
			{
				return kIconMoveToLocation;
			}

			public void SetDestination(Vector3 dest)
			{
				Destination = dest;
			}

			protected override bool Run()
			{
				if (!(Actor.Posture.Container is Helm helm))
				{
					return false;
				}
				Houseboat houseboat = helm.GetHouseboat();
				if (houseboat == null)
				{
					return false;
				}
				StandardEntry();
				BeginCommodityUpdates();
				// Run returns true even when routing fails; the route outcome only feeds commodity
				// success.
				bool succeeded = houseboat.RouteToRadialRange(Actor, Destination);
				EndCommodityUpdates(succeeded);
				StandardExit();
				return true;
			}
		}
		/// <summary>
		/// Immediate terrain interaction that queues an autopilot trip to the clicked point on the
		/// houseboat of the actor's lot. It does not require the helm posture.
		/// </summary>
		public class CruiseHereOnAutopilot : ImmediateInteractionGameObjectHit<Sim, GameObject>
		{
			private sealed class Definition : InteractionDefinition<Sim, Terrain, CruiseHereOnAutopilot>
			{
				public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					InteractionTestResult interactionTestResult = base.Test(ref parameters, ref greyedOutTooltipCallback);
					if (interactionTestResult != InteractionTestResult.Pass)
					{
						return interactionTestResult;
					}
					return SharedCruiseHereTerrainTests(ref parameters, ref greyedOutTooltipCallback, Vector3.Invalid);
				}

				protected override bool Test(Sim actor, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					Houseboat houseboat = actor.LotCurrent.GetHouseboat();
					if (houseboat == null)
					{
						return false;
					}
					if (!houseboat.AutopilotAllowed)
					{
						return false;
					}
					// Once the number of pending autopilot requests reaches the maximum, the
					// option is refused with a greyed-out tooltip. Example: if the maximum were 3,
					// a fourth request would be greyed out while 3 are pending.
					if (houseboat.AutopilotQueueCount >= Houseboat.kAutopilotQueueMax)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/Objects/Helm/Autopilot:QueueLimit"));
						return false;
					}
					return SharedCruiseHereTests(actor, target, isAutonomous, ref greyedOutTooltipCallback);
				}

				public override string GetInteractionName(ref InteractionInstanceParameters parameters)
				{
					return LocalizeString(parameters.Actor.IsFemale, "CruiseHereOnAutoPilot");
				}
			}

			/// <summary>
			/// Taken from the click's hit point at Init; Run hands it to the houseboat.
			/// </summary>
			private Vector3 mDestination = Vector3.Invalid;

			public static readonly InteractionDefinition Singleton = new Definition();

			public override void Init(ref InteractionInstanceParameters parameters)
			{
				base.Init(ref parameters);
				mDestination = Hit.mPoint;
			}

			protected override bool Run()
			{
				Houseboat houseboat = Actor.LotCurrent.GetHouseboat();
				// A missing houseboat is skipped, and Run still reports success.
				if (houseboat != null)
				{
					houseboat.RequestAutopilotToLocation(mDestination);
				}
				return true;
			}
		}
		/// <summary>
		/// Offered only while the helm's houseboat is autopiloting and the helm is usable and
		/// unbroken. Running it cancels the autopilot.
		/// </summary>
		public class StopAutopilot : ImmediateInteraction<Sim, Helm>
		{
			private sealed class Definition : ImmediateInteractionDefinition<Sim, Helm, StopAutopilot>
			{
				protected override bool Test(Sim actor, Helm target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (!target.SimAllowedToUse(actor))
					{
						return false;
					}
					if (target.Repairable.Broken)
					{
						return false;
					}
					Houseboat houseboat = target.GetHouseboat();
					if (houseboat == null)
					{
						return false;
					}
					return houseboat.IsAutopiloting;
				}

				protected override string GetInteractionName(Sim actor, Helm target, InteractionObjectPair iop)
				{
					return Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/Island/Helm/StopHouseboat:InteractionName");
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				Houseboat houseboat = Target.GetHouseboat();
				if (houseboat == null)
				{
					return false;
				}
				houseboat.CancelAutopilot();
				return true;
			}
		}
		/// <summary>
		/// Sails the houseboat to its recorded port gangway. It is offered only when the boat is
		/// away from port, a gangway is set, and the helm is unbroken and usable by the actor.
		/// </summary>
		public class ReturnToPort : Interaction<Sim, Helm>
		{
			private sealed class Definition : InteractionDefinition<Sim, Helm, ReturnToPort>
			{
				protected override bool Test(Sim actor, Helm target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					Houseboat houseboat = target.GetHouseboat();
					if (houseboat == null)
					{
						return false;
					}
					if (houseboat.CurrentStatus == Houseboat.Status.Docked)
					{
						return false;
					}
					if (target.Repairable.Broken)
					{
						return false;
					}
					if (!target.SimAllowedToUse(actor))
					{
						return false;
					}
					if (houseboat.GetPortGangway() == null)
					{
						return false;
					}
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			public override ThumbnailKey GetIconKey()
			{
				return kIconMoveToPort;
			}

			protected override bool Run()
			{
				Houseboat houseboat = Target.GetHouseboat();
				StandardEntry(false);
				BeginCommodityUpdates();
				// The houseboat's ReturnToPort outcome only feeds commodity success; Run returns
				// true either way.
				bool succeeded = houseboat.ReturnToPort(Actor);
				EndCommodityUpdates(succeeded);
				StandardExit(false, false);
				return true;
			}
		}
		/// <summary>
		/// Lets the player pick a spot in map view and routes the houseboat toward it.
		/// </summary>
		private class GoCruising : Interaction<Sim, Helm>
		{
			private sealed class Definition : InteractionDefinition<Sim, Helm, GoCruising>
			{
				protected override bool Test(Sim actor, Helm target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.Repairable.Broken)
					{
						return false;
					}
					if (!target.SimAllowedToUse(actor))
					{
						return false;
					}
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			public override ThumbnailKey GetIconKey()
			{
				return kIconMoveToLocation;
			}

			protected override bool Run()
			{
				Houseboat houseboat = Target.GetHouseboat();
				if (houseboat == null)
				{
					return false;
				}
				ConsiderShowingBoatMapViewTNS(houseboat);
				StandardEntry(false);
				BeginCommodityUpdates();
				bool succeeded = false;
				// Movement happens only for a terrain hit on a point the houseboat's route can
				// reach. Any other outcome, including no hit, leaves succeeded false, but Run
				// still returns true.
				if (Camera.GetHitFromMapView(Actor, out var hit) && hit.mType == GameObjectHitType.BreakTerrain)
				{
					Route route = houseboat.CreateRoute();
					if (route.IsPointRoutable(hit.mPoint))
					{
						succeeded = houseboat.RouteToRadialRange(Actor, hit.mPoint);
					}
				}
				EndCommodityUpdates(succeeded);
				StandardExit(false, false);
				return true;
			}
		}
		/// <summary>
		/// Upgrade that adds autopilot to the helm's houseboat. The actor routes to the upgrade
		/// slot and loops the upgrade animation while the upgradable component tracks staged
		/// progress. On completion, UpgradeChangedCallback sets the houseboat flag.
		/// </summary>
		public class UpgradeAutoPilot : Interaction<Sim, Helm>
		{
			private sealed class Definition : InteractionDefinition<Sim, Helm, UpgradeAutoPilot>
			{
				protected override string GetInteractionName(Sim a, Helm target, InteractionObjectPair interaction)
				{
					return target.Upgradable.GetInteractionName(Upgrade.HouseboatAutoPilot);
				}

				protected override bool Test(Sim a, Helm target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// A helm in use by another Sim is refused; a Sim already using it may go
					// ahead.
					if (target.InUse && !target.ActorsUsingMe.Contains(a))
					{
						return false;
					}
					Houseboat houseboat = target.LotCurrent.GetHouseboat();
					if (houseboat == null || houseboat.HasAutoPilotUpgrade)
					{
						return false;
					}
					if (target.Repairable.Broken)
					{
						return false;
					}
					// Rental use does not count here (allowRental false), so a renting household
					// cannot install upgrades.
					if (!target.SimAllowedToUse(a, allowRental: false))
					{
						return false;
					}
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			public override string GetInteractionName()
			{
				return Target.Upgradable.GetInteractionQueueName(Upgrade.HouseboatAutoPilot);
			}

			public override void ConfigureInteraction()
			{
				Target.Upgradable.ConfigureStages(this, Target.UpgradeHouseboatAutoPilotTuning, Upgrade.HouseboatAutoPilot);
			}

			protected override bool Run()
			{
				// Repeats the test's houseboat and already-installed checks, because state can
				// change between the test and the run.
				Houseboat houseboat = Target.LotCurrent.GetHouseboat();
				if (houseboat == null || houseboat.HasAutoPilotUpgrade)
				{
					return false;
				}
				if (!Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_1))
				{
					return false;
				}
				StandardEntry();
				EnterStateMachine("Helm", "EnterUpgrade", "x", "helm");
				AnimateSim("UpgradeLoop");
				UpgradableComponent upgradable = Target.Upgradable;
				upgradable.StartUpgrade(Upgrade.HouseboatAutoPilot, this, Target.UpgradeHouseboatAutoPilotTuning);
				BeginCommodityUpdates();
				// The DoLoop result becomes both the commodity success and the interaction's
				// return value.
				bool flag = DoLoop(ExitReason.Default);
				EndCommodityUpdates(flag);
				AnimateSim("ExitUpgrade");
				UpgradeResult upgradeResult = upgradable.StopUpgrade(this, Target.UpgradeHouseboatAutoPilotTuning);
				// A bad failure from StopUpgrade breaks the helm through its repairable component.
				if (upgradeResult == UpgradeResult.BadFailure)
				{
					Target.Repairable.BreakObject(Actor, true);
				}
				StandardExit();
				return flag;
			}

			/// <summary>
			/// If StandardEntry ran and this upgrade is still marked current, it is cleared to
			/// None, so an interrupted run does not leave it marked in progress.
			/// </summary>
			public override void Cleanup()
			{
				base.Cleanup();
				if (StandardEntryCalled && Target.Upgradable.CurrentUpgrade == Upgrade.HouseboatAutoPilot)
				{
					Target.Upgradable.CurrentUpgrade = Upgrade.None;
				}
			}
		}
		/// <summary>
		/// Same flow as UpgradeAutoPilot, for the engine speed upgrade that ToggleSpeed requires.
		/// </summary>
		public class UpgradeEngineSpeed : Interaction<Sim, Helm>
		{
			private sealed class Definition : InteractionDefinition<Sim, Helm, UpgradeEngineSpeed>
			{
				protected override string GetInteractionName(Sim a, Helm target, InteractionObjectPair interaction)
				{
					return target.Upgradable.GetInteractionName(Upgrade.HouseboatEngineSpeed);
				}

				protected override bool Test(Sim a, Helm target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.InUse && !target.ActorsUsingMe.Contains(a))
					{
						return false;
					}
					Houseboat houseboat = target.LotCurrent.GetHouseboat();
					if (houseboat == null || houseboat.HasEngineSpeedUpgrade)
					{
						return false;
					}
					if (target.Repairable.Broken)
					{
						return false;
					}
					if (!target.SimAllowedToUse(a, allowRental: false))
					{
						return false;
					}
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			public override string GetInteractionName()
			{
				return Target.Upgradable.GetInteractionQueueName(Upgrade.HouseboatEngineSpeed);
			}

			public override void ConfigureInteraction()
			{
				Target.Upgradable.ConfigureStages(this, Target.UpgradeHouseboatEngineSpeedTuning, Upgrade.HouseboatEngineSpeed);
			}

			protected override bool Run()
			{
				Houseboat houseboat = Target.LotCurrent.GetHouseboat();
				if (houseboat == null || houseboat.HasEngineSpeedUpgrade)
				{
					return false;
				}
				if (!Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_1))
				{
					return false;
				}
				StandardEntry();
				EnterStateMachine("Helm", "EnterUpgrade", "x", "helm");
				AnimateSim("UpgradeLoop");
				UpgradableComponent upgradable = Target.Upgradable;
				upgradable.StartUpgrade(Upgrade.HouseboatEngineSpeed, this, Target.UpgradeHouseboatEngineSpeedTuning);
				BeginCommodityUpdates();
				bool num = DoLoop(ExitReason.Default);
				EndCommodityUpdates(num);
				AnimateSim("ExitUpgrade");
				UpgradeResult upgradeResult = upgradable.StopUpgrade(this, Target.UpgradeHouseboatEngineSpeedTuning);
				if (upgradeResult == UpgradeResult.BadFailure)
				{
					Target.Repairable.BreakObject(Actor, true);
				}
				StandardExit();
				return num;
			}

			public override void Cleanup()
			{
				base.Cleanup();
				if (StandardEntryCalled && Target.Upgradable.CurrentUpgrade == Upgrade.HouseboatEngineSpeed)
				{
					Target.Upgradable.CurrentUpgrade = Upgrade.None;
				}
			}
		}
		/// <summary>
		/// Same flow as UpgradeAutoPilot, for the foghorn upgrade that BlowFoghorn requires.
		/// </summary>
		public class UpgradeFoghorn : Interaction<Sim, Helm>
		{
			private sealed class Definition : InteractionDefinition<Sim, Helm, UpgradeFoghorn>
			{
				protected override string GetInteractionName(Sim a, Helm target, InteractionObjectPair interaction)
				{
					return target.Upgradable.GetInteractionName(Upgrade.HouseboatFoghorn);
				}

				protected override bool Test(Sim a, Helm target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.InUse && !target.ActorsUsingMe.Contains(a))
					{
						return false;
					}
					Houseboat houseboat = target.LotCurrent.GetHouseboat();
					if (houseboat == null || houseboat.HasFoghornUpgrade)
					{
						return false;
					}
					if (target.Repairable.Broken)
					{
						return false;
					}
					if (!target.SimAllowedToUse(a, allowRental: false))
					{
						return false;
					}
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			public override string GetInteractionName()
			{
				return Target.Upgradable.GetInteractionQueueName(Upgrade.HouseboatFoghorn);
			}

			public override void ConfigureInteraction()
			{
				Target.Upgradable.ConfigureStages(this, Target.UpgradeHouseboatFoghornTuning, Upgrade.HouseboatFoghorn);
			}

			protected override bool Run()
			{
				Houseboat houseboat = Target.LotCurrent.GetHouseboat();
				if (houseboat == null || houseboat.HasFoghornUpgrade)
				{
					return false;
				}
				if (!Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_1))
				{
					return false;
				}
				StandardEntry();
				EnterStateMachine("Helm", "EnterUpgrade", "x", "helm");
				AnimateSim("UpgradeLoop");
				UpgradableComponent upgradable = Target.Upgradable;
				upgradable.StartUpgrade(Upgrade.HouseboatFoghorn, this, Target.UpgradeHouseboatFoghornTuning);
				BeginCommodityUpdates();
				bool num = DoLoop(ExitReason.Default);
				EndCommodityUpdates(num);
				AnimateSim("ExitUpgrade");
				UpgradeResult upgradeResult = upgradable.StopUpgrade(this, Target.UpgradeHouseboatFoghornTuning);
				if (upgradeResult == UpgradeResult.BadFailure)
				{
					Target.Repairable.BreakObject(Actor, true);
				}
				StandardExit();
				return num;
			}

			public override void Cleanup()
			{
				base.Cleanup();
				if (StandardEntryCalled && Target.Upgradable.CurrentUpgrade == Upgrade.HouseboatFoghorn)
				{
					Target.Upgradable.CurrentUpgrade = Upgrade.None;
				}
			}
		}
		/// <summary>
		/// Repairs a broken helm using the upgrade animations; the repairable component's staged
		/// progress drives the loop.
		/// </summary>
		public class RepairHelm : Interaction<Sim, Helm>
		{
			private sealed class Definition : InteractionDefinition<Sim, Helm, RepairHelm>
			{
				protected override bool Test(Sim a, Helm target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Autonomous repair is limited to Sims with the servitude buff, Sims
					// performing a service, or Sims flagged IsBonehilda. Player-directed repairs
					// skip this check.
					if (isAutonomous && !a.BuffManager.HasElement(BuffNames.Servitude) && !a.IsPerformingAService && !a.SimDescription.IsBonehilda)
					{
						return false;
					}
					if (!target.IsServiceableBySim(a))
					{
						return false;
					}
					return target.Repairable.Broken;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			public override void ConfigureInteraction()
			{
				Target.Repairable.ConfigureStages(this);
			}

			protected override bool Run()
			{
				if (!Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_1))
				{
					return false;
				}
				RepairableComponent repairable = Target.Repairable;
				// The broken state is checked again after routing, because the helm may have been
				// repaired in the meantime.
				if (!repairable.Broken)
				{
					return false;
				}
				StandardEntry();
				EnterStateMachine("Helm", "EnterUpgrade", "x", "helm");
				AnimateSim("UpgradeLoop");
				repairable.StartRepair(this);
				BeginCommodityUpdates();
				bool succeeded = DoLoop(ExitReason.Default);
				EndCommodityUpdates(succeeded);
				repairable.StopRepair(Actor);
				// The effect stops only if the repair actually finished; a partial repair leaves
				// it running.
				if (!repairable.Broken)
				{
					Target.StopAndDisposeBrokenFX();
				}
				AnimateSim("ExitUpgrade");
				StandardExit();
				return succeeded;
			}
		}
		/// <summary>
		/// Plays the foghorn state on the helm posture's machine. It needs the foghorn upgrade and
		/// an actor already at the helm.
		/// </summary>
		public class BlowFoghorn : Interaction<Sim, Helm>
		{
			private sealed class Definition : InteractionDefinition<Sim, Helm, BlowFoghorn>
			{
				protected override bool Test(Sim a, Helm target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					Houseboat houseboat = target.LotCurrent.GetHouseboat();
					if (houseboat == null || !houseboat.HasFoghornUpgrade)
					{
						return false;
					}
					if (target.Repairable.Broken)
					{
						return false;
					}
					if (!target.SimAllowedToUse(a))
					{
						return false;
					}
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				HelmPosture helmPosture = Actor.Posture as HelmPosture;
				if (helmPosture == null)
				{
					return false;
				}
				// Borrows the machine that Enter placed in the posture. Without one there is
				// nothing to play BlowFoghorn on.
				mCurrentStateMachine = helmPosture.CurrentStateMachine;
				if (mCurrentStateMachine == null)
				{
					return false;
				}
				// The sound handler is attached as a one-shot to a script event of the animation
				// before that animation plays.
				AddOneShotScriptEventHandler(201u, new SacsEventHandler(PlayFoghornSound));
				StandardEntry(false);
				BeginCommodityUpdates();
				AnimateSim("BlowFoghorn");
				EndCommodityUpdates(succeeded: true);
				StandardExit(false, false);
				return true;
			}

			/// <summary>
			/// Every Sim that the helm's lot reports reacts with immediate annoyance.
			/// </summary>
			public void PlayFoghornSound(StateMachineClient sender, IEvent evt)
			{
				foreach (Sim sim in Target.LotCurrent.GetSims())
				{
					sim.PlayReaction(ReactionTypes.Annoyed, ReactionSpeed.Immediate);
				}
			}
		}
		/// <summary>
		/// Toggles the houseboat between slow and fast speed. It is offered only once the engine
		/// speed upgrade is installed.
		/// </summary>
		public class ToggleSpeed : ImmediateInteraction<Sim, Helm>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ImmediateInteractionDefinition<Sim, Helm, ToggleSpeed>
			{
				protected override string GetInteractionName(Sim actor, Helm target, InteractionObjectPair iop)
				{
					Houseboat houseboat = target.LotCurrent.GetHouseboat();
					if (houseboat == null)
					{
						return string.Empty;
					}
					// The label names the opposite of the current setting: a boat set fast shows
					// SetToSlowSpeed, and a slow one shows SetToFastSpeed.
					string key = (houseboat.IsSetToFastSpeed ? "SetToSlowSpeed" : "SetToFastSpeed");
					return LocalizeString(actor.IsFemale, key);
				}

				protected override bool Test(Sim a, Helm target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					Houseboat houseboat = target.LotCurrent.GetHouseboat();
					if (houseboat == null || !houseboat.HasEngineSpeedUpgrade)
					{
						return false;
					}
					if (target.Repairable.Broken)
					{
						return false;
					}
					if (!target.SimAllowedToUse(a))
					{
						return false;
					}
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				Houseboat houseboat = Target.LotCurrent.GetHouseboat();
				if (houseboat == null)
				{
					return false;
				}
				houseboat.IsSetToFastSpeed = !houseboat.IsSetToFastSpeed;
				// If the boat is already on a route with a boat steering adaptor, the adaptor
				// refreshes the walk style on that route so the new speed can take effect
				// mid-route.
				Route currentRoute = houseboat.CurrentRoute;
				if (currentRoute != null)
				{
					FollowRouteAction followRouteAction = houseboat.RoutingComponent.GetCurrentRouteAction() as FollowRouteAction;
					if (followRouteAction != null && followRouteAction.SteeringAdaptor is BoatSteeringAdaptor boatSteeringAdaptor)
					{
						boatSteeringAdaptor.ForceUpdateWalkStyle(currentRoute);
					}
				}
				return true;
			}
		}
		/// <summary>
		/// Drops the houseboat's port: it undocks first if docked, removes the gangway, and
		/// refreshes the return-to-port button. Without a gangway, ReturnToPort's test fails until
		/// a new port is set.
		/// </summary>
		public class AbandonPort : Interaction<Sim, Helm>
		{
			private sealed class Definition : InteractionDefinition<Sim, Helm, AbandonPort>
			{
				protected override string GetInteractionName(Sim actor, Helm target, InteractionObjectPair iop)
				{
					return Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/Island/Helm/AbandonPort:InteractionName", new object[1] { actor });
				}

				protected override bool Test(Sim a, Helm target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.Repairable.Broken)
					{
						return false;
					}
					// Renters are excluded (allowRental false); only home, owner or
					// property-holding households may abandon the port.
					if (!target.SimAllowedToUse(a, allowRental: false))
					{
						return false;
					}
					Houseboat houseboat = target.GetHouseboat();
					if (houseboat == null || houseboat.GetPortGangway() == null)
					{
						return false;
					}
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				Houseboat houseboat = Target.GetHouseboat();
				if (houseboat == null)
				{
					return false;
				}
				if (houseboat.CurrentStatus == Houseboat.Status.Docked)
				{
					houseboat.LeavePort(Actor);
				}
				houseboat.UnsetPortGangway();
				houseboat.RefreshReturnToPortButton();
				return true;
			}
		}
		/// <summary>
		/// Slot that Enter routes to; upgrades and repairs route to RoutingSlot_1 instead.
		/// </summary>
		private const Slot kRoutingSlotHelm = Slot.RoutingSlot_0;
		private const string kBrokenEffectName = "ep10_elecbreakhelm";
		/// <summary>
		/// Property key under which the houseboat design preset is written and read; ExportContent
		/// and ImportContent use the same value as a literal.
		/// </summary>
		private const uint kHullPresetString = 263048684u;
		/// <summary>
		/// Prefix joined to short names by the LocalizeString helpers. For example,
		/// "OnlyOnePerLotError" is looked up as this prefix followed by that name.
		/// </summary>
		private static readonly string sLocalizationKey = "Sims3/Gameplay/Objects/Island/Helm:";
		private static readonly ThumbnailKey kIconMoveToPort = new(ResourceKey.CreatePNGKey("iq_movehouseboat_toport", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP10)), ThumbnailSize.Medium);
		private static readonly ThumbnailKey kIconMoveToLocation = new(ResourceKey.CreatePNGKey("iq_movehouseboat_here", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP10)), ThumbnailSize.Medium);
		private VisualEffect mBrokenFX;
		/// <summary>
		/// Household id of the current renter. OnRentalStarted sets it and OnRentalEnded clears it,
		/// and the default SimAllowedToUse rule admits this household.
		/// </summary>
		private ulong mRenterHouseholdId;

		/// <summary>
		/// Static tuning shared by all helms. The instance properties below expose it to the
		/// upgrade and repair interactions.
		/// </summary>
		[Tunable]
		[TunableComment("Houseboat AutoPilot Upgrade tuning.")]
		private static UpgradeTuning kUpgradeHouseboatAutoPilotTuning = new UpgradeTuning();

		[Tunable]
		[TunableComment("Houseboat Engine Speed Upgrade tuning.")]
		private static UpgradeTuning kUpgradeHouseboatEngineSpeedTuning = new UpgradeTuning();

		[Tunable]
		[TunableComment("Houseboat Foghorn Upgrade tuning.")]
		private static UpgradeTuning kUpgradeHouseboatFoghornTuning = new UpgradeTuning();

		[Tunable]
		private static RepairableComponent.Tuning kRepairableTuning = new RepairableComponent.Tuning();

		public UpgradeTuning UpgradeHouseboatAutoPilotTuning => kUpgradeHouseboatAutoPilotTuning;

		public UpgradeTuning UpgradeHouseboatEngineSpeedTuning => kUpgradeHouseboatEngineSpeedTuning;

		public UpgradeTuning UpgradeHouseboatFoghornTuning => kUpgradeHouseboatFoghornTuning;

		public RepairableComponent.Tuning RepairableTuning => kRepairableTuning;

		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + name, parameters);
		}

		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
		}

		public override void OnStartup()
		{
			// The repairable is electrical and uses the shared repair tuning. Its subclass also
			// drives the broken effect.
			AddComponent<HelmRepairable>(RepairableComponent.RepairableType.Electrical, kRepairableTuning);
			// These three upgrades are the ones this helm's upgradable component is given. Their
			// completion reaches UpgradeChangedCallback.
			List<Upgrade> list = new List<Upgrade>();
			list.Add(Upgrade.HouseboatAutoPilot);
			list.Add(Upgrade.HouseboatEngineSpeed);
			list.Add(Upgrade.HouseboatFoghorn);
			AddComponent<UpgradableComponent>(new UpgradableComponent.UpgradeChanged(UpgradeChangedCallback), list);
			// Only helm-targeted interactions are registered here; the proxy and terrain
			// interactions target lots, houseboats and terrain.
			AddInteraction(Enter.Singleton);
			AddInteraction(MoveToPort.Singleton);
			AddInteraction(ReturnToPort.Singleton);
			AddInteraction(GoCruising.Singleton);
			AddInteraction(UpgradeAutoPilot.Singleton);
			AddInteraction(UpgradeEngineSpeed.Singleton);
			AddInteraction(UpgradeFoghorn.Singleton);
			AddInteraction(BlowFoghorn.Singleton);
			AddInteraction(ToggleSpeed.Singleton);
			AddInteraction(RepairHelm.Singleton);
			AddInteraction(StopAutopilot.Singleton);
			AddInteraction(AbandonPort.Singleton);
		}

		public override bool HandToolAllowPlacement(ref string errorStr)
		{
			// Placement fails when the lot's helm count is above one. Example: a count of 2 gives
			// the one-per-lot error, and a count of 1 passes.
			uint num = LotCurrent.CountObjects<Helm>();
			if (num > 1)
			{
				errorStr = LocalizeString("OnlyOnePerLotError");
				return false;
			}
			return true;
		}

		public override bool ExportContent(SimIFace.CustomContent.ResKeyTable resKeyTable, SimIFace.CustomContent.ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			// The houseboat's design preset is added only after a successful base export and only
			// if a houseboat exists. The write result then becomes the return value.
			bool flag = base.ExportContent(resKeyTable, objIdTable, writer);
			if (flag)
			{
				Houseboat houseboat = GetHouseboat();
				if (houseboat != null)
				{
					string objectDesignPreset = ObjectDesigner.GetObjectDesignPreset(houseboat.ObjectId);
					flag = writer.WriteString(263048684u, objectDesignPreset);
				}
			}
			return flag;
		}

		public override bool ImportContent(SimIFace.CustomContent.ResKeyTable resKeyTable, SimIFace.CustomContent.ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			// The base import result is returned whatever happens in the preset step. A missing
			// preset, a missing houseboat, or a preset that does not parse into a name-to-complate
			// pair leaves the houseboat unchanged.
			bool flag = base.ImportContent(resKeyTable, objIdTable, reader);
			if (reader.ReadString(263048684u, out var value, string.Empty))
			{
				Houseboat houseboat = GetHouseboat();
				if (houseboat != null)
				{
					object presetEntryFromPresetString = SimBuilder.GetPresetEntryFromPresetString(value);
					if (presetEntryFromPresetString is KeyValuePair<string, Dictionary<string, Complate>> keyValuePair)
					{
						// Designing is opened by SetObject and closed by EndDesigning. The early
						// return below also calls EndDesigning, so the session is closed on that
						// path too.
						ObjectDesigner.SetObject(houseboat.ObjectId);
						SortedList<string, Complate> complatesList = new SortedList<string, Complate>();
						foreach (KeyValuePair<string, Complate> item in keyValuePair.Value)
						{
							complatesList.Add(item.Key, item.Value);
						}
						// Existing compositors are cleared only when the swap accepts the
						// houseboat as its source.
						DesignModeSwap designModeSwap = new DesignModeSwap();
						if (designModeSwap.SetSourceObject(houseboat.ObjectId))
						{
							designModeSwap.ClearOldCompositors();
						}
						string key = keyValuePair.Key;
						// The preset's key must name one of its own complates. If it does not,
						// designing ends without applying anything.
						if (!complatesList.TryGetValue(key, out var value2))
						{
							ObjectDesigner.EndDesigning(true);
							return flag;
						}
						// Collects only boolean variables whose lower-cased name starts with
						// "stencil " and ends with " enabled", keyed by the original name with the
						// parsed value. Example: "Stencil 2 Enabled" set to "true" is kept, while
						// "Stencil 2 Tile" is skipped.
						SortedList<string, bool> sortedList = new SortedList<string, bool>();
						foreach (Complate.Variable variable in value2.Variables)
						{
							if (variable.Type == Complate.Variable.Types.Bool)
							{
								string text = variable.Name.ToLower();
								if (text.StartsWith("stencil ") && text.EndsWith(" enabled"))
								{
									sortedList.Add(variable.Name, bool.Parse(variable.Value));
								}
							}
						}
						Complate.SetupDesignSwap(designModeSwap, complatesList, value, useVisualInfo: true, sortedList);
						// Sound materials are reported by position, numbering from 0 in the
						// dictionary's enumeration order. Example: the third complate enumerated
						// is reported as index 2.
						uint num = 0u;
						foreach (KeyValuePair<string, Complate> item2 in keyValuePair.Value)
						{
							World.OnObjectSoundMaterialUpdated(houseboat.ObjectId, num, item2.Value.SoundMaterial);
							num++;
						}
						designModeSwap.ApplyToObject();
						ObjectDesigner.SetPresetInfo(houseboat.ObjectId, value);
						ObjectDesigner.EndDesigning(true);
					}
				}
			}
			return flag;
		}

		/// <summary>
		/// Does nothing while an effect already exists, so repeated breaks never stack effects.
		/// </summary>
		private void CreateAndStartBrokenFX()
		{
			if (mBrokenFX == null)
			{
				mBrokenFX = VisualEffect.Create("ep10_elecbreakhelm");
				mBrokenFX.ParentTo(this, Slot.FXHelmBreak);
				mBrokenFX.Start();
			}
		}

		/// <summary>
		/// Does nothing when no effect exists, so a repair on a helm that never showed the effect
		/// is harmless.
		/// </summary>
		private void StopAndDisposeBrokenFX()
		{
			if (mBrokenFX != null)
			{
				mBrokenFX.Stop();
				mBrokenFX.Dispose();
				mBrokenFX = null;
			}
		}

		/// <summary>
		/// Returns the first helm the lot reports, without consulting SimAllowedToUse, or null when
		/// the lot has none.
		/// </summary>
		public static Helm GetHelmIgnoringUseRestrictions(Lot lot)
		{
			Helm[] objects = lot.GetObjects<Helm>();
			for (int i = 0; i < objects.Length; i++)
			{
				Helm result = objects[i];
				return result;
			}
			return null;
		}

		/// <summary>
		/// Returns the first helm on the lot, in the lot's order, that the Sim may use. It returns
		/// null for a null lot or when no helm qualifies. The proxies and cruise tests rely on it
		/// to choose the helm they act through.
		/// </summary>
		public static Helm GetPreferredHelm(Sim sim, Lot lot)
		{
			if (lot == null)
			{
				return null;
			}
			foreach (Helm item in lot.GetObjects<Helm>())
			{
				if (item.SimAllowedToUse(sim))
				{
					Helm result = item;
					return result;
				}
			}
			return null;
		}

		/// <summary>
		/// The houseboat is whatever the helm's current lot reports. A helm on a lot without one
		/// gives null, which most callers check.
		/// </summary>
		private Houseboat GetHouseboat()
		{
			return LotCurrent.GetHouseboat();
		}

		/// <summary>
		/// Lists unoccupied port lots among the scuba commercial lots, leaving out the household's
		/// current port. The home houseboat and its port are looked up null-safely, so a household
		/// without one excludes nothing. Example: ports A (current), B (free) and C (occupied) give
		/// [B].
		/// </summary>
		public static List<Lot> GetValidPortsForHousehold(Household household)
		{
			Lot lotHome = household.LotHome;
			Houseboat houseboat = lotHome?.GetHouseboat();
			Lot lot = houseboat?.GetPortLot();
			List<Lot> list = new List<Lot>();
			List<Lot> commercialLots = LotManager.GetCommercialLots(CommercialLotSubType.kScuba);
			if (commercialLots != null)
			{
				foreach (Lot item in commercialLots)
				{
					if (item != lot && item.IsUnoccupiedPortLot())
					{
						list.Add(item);
					}
				}
				return list;
			}
			return list;
		}

		public static Lot GetRandomValidPortForHousehold(Household household)
		{
			List<Lot> validPortsForHousehold = GetValidPortsForHousehold(household);
			if (validPortsForHousehold.Count == 0)
			{
				return null;
			}
			return RandomUtil.GetRandomObjectFromList(validPortsForHousehold);
		}

		/// <summary>
		/// Returns null instead of showing the dialog while the intro tutorial runs and is not
		/// being exited, or when a modal dialog may not start now.
		/// </summary>
		private static IMapTagPickerInfo ChooseMapTagWithPicker(List<IMapTagPickerInfo> candidates, string titleText, string confirmText)
		{
			if (IntroTutorial.IsRunning && !IntroTutorial.AreYouExitingTutorial())
			{
				return null;
			}
			if (!UIUtils.IsOkayToStartModalDialog())
			{
				return null;
			}
			return MapTagPickerDialog.Show(candidates, titleText, confirmText);
		}

		/// <summary>
		/// Wraps each lot as a port map tag. The chosen tag's lot id is looked up again, and a null
		/// pick gives a null lot.
		/// </summary>
		private static Lot ChooseLotWithPicker(List<Lot> lots, string titleText, string confirmText)
		{
			List<IMapTagPickerInfo> list = new List<IMapTagPickerInfo>();
			foreach (Lot lot in lots)
			{
				MapTagPickerLotInfo item = new MapTagPickerLotInfo(lot, MapTagType.Port);
				list.Add(item);
			}
			IMapTagPickerInfo mapTagPickerInfo = ChooseMapTagWithPicker(list, titleText, confirmText);
			Lot result = (mapTagPickerInfo != null) ? LotManager.GetLot(mapTagPickerInfo.LotId) : null;
			return result;
		}

		/// <summary>
		/// Accepts only terrain hits whose destination is camera-routable by x and z. The
		/// destination is the preset point, or the hit point when the preset is Invalid. Example: a
		/// preset point is checked instead of wherever the player clicked.
		/// </summary>
		private static InteractionTestResult SharedCruiseHereTerrainTests(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback, Vector3 destination)
		{
			GameObjectHit hit = parameters.Hit;
			if (hit.mType != GameObjectHitType.BreakTerrain)
			{
				return InteractionTestResult.Gen_BadTerrainType;
			}
			Vector3 vector = destination == Vector3.Invalid ? hit.mPoint : destination;
			if (!World.IsCameraRoutable(vector.x, vector.z))
			{
				return InteractionTestResult.Gen_BadTerrainType;
			}
			return InteractionTestResult.Pass;
		}

		/// <summary>
		/// Shared cruise checks: the actor's lot must be a houseboat lot with a usable, unbroken
		/// helm whose houseboat can be found.
		/// </summary>
		private static bool SharedCruiseHereTests(Sim actor, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			Lot lotCurrent = actor.LotCurrent;
			if (!lotCurrent.IsHouseboatLot())
			{
				return false;
			}
			Helm preferredHelm = GetPreferredHelm(actor, lotCurrent);
			if (preferredHelm == null || preferredHelm.Repairable.Broken)
			{
				return false;
			}
			Houseboat houseboat = preferredHelm.GetHouseboat();
			if (houseboat == null)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// The default rule admits renters; upgrades and AbandonPort call the two-argument form
		/// with false to exclude them.
		/// </summary>
		private bool SimAllowedToUse(Sim sim)
		{
			return SimAllowedToUse(sim, allowRental: true);
		}

		/// <summary>
		/// Grants use in this order: the helm's lot is the Sim's home; the household is the renter,
		/// when rental is allowed; or the household's real-estate manager owns the lot or any
		/// rabbit hole on it. Anything else is refused. Example: a household owning one rabbit hole
		/// on the lot qualifies even though the lot is not its home.
		/// </summary>
		private bool SimAllowedToUse(Sim sim, bool allowRental)
		{
			Lot lotCurrent = LotCurrent;
			if (sim.LotHome == lotCurrent)
			{
				return true;
			}
			Household household = sim.Household;
			if (allowRental && household.HouseholdId == mRenterHouseholdId)
			{
				return true;
			}
			RealEstateManager realEstateManager = household.RealEstateManager;
			if (realEstateManager != null)
			{
				if (realEstateManager.FindProperty(lotCurrent) != null)
				{
					return true;
				}
				RabbitHole[] objects = lotCurrent.GetObjects<RabbitHole>();
				foreach (RabbitHole rabbitHole in objects)
				{
					if (realEstateManager.FindProperty(rabbitHole) != null)
					{
						return true;
					}
				}
			}
			return false;
		}

		public void OnRentalStarted(Sim renter)
		{
			mRenterHouseholdId = renter.Household.HouseholdId;
		}

		/// <summary>
		/// Clears the renter. If the houseboat is out of port, it cancels every Sim using the helm
		/// and asks the autopilot to bring the boat back.
		/// </summary>
		public void OnRentalEnded(Sim renter)
		{
			mRenterHouseholdId = 0uL;
			Houseboat houseboat = GetHouseboat();
			if (houseboat != null && houseboat.CurrentStatus != Houseboat.Status.Docked)
			{
				if (InUse)
				{
					// Loops over an array snapshot of the users rather than over ActorsUsingMe
					// itself.
					Sim[] actorsUsingMe = ActorsUsingMe.ToArray();
					Sim[] array = actorsUsingMe;
					foreach (Sim sim in array)
					{
						sim.AddExitReason(ExitReason.CanceledByScript);
					}
				}
				houseboat.RequestAutopilotReturnToPort();
			}
		}

		/// <summary>
		/// Converts a finished upgrade into the matching houseboat flag. None, any other upgrade,
		/// or a missing houseboat changes nothing, and this callback only ever sets flags to true.
		/// </summary>
		public void UpgradeChangedCallback(Upgrade oldUpgrade, Upgrade newUpgrade)
		{
			if (newUpgrade == Upgrade.None)
			{
				return;
			}
			Houseboat houseboat = GetHouseboat();
			if (houseboat == null)
			{
				return;
			}
			switch (newUpgrade)
			{
			default:
				break;
			case Upgrade.HouseboatAutoPilot:
				houseboat.HasAutoPilotUpgrade = true;
				break;
			case Upgrade.HouseboatEngineSpeed:
				houseboat.HasEngineSpeedUpgrade = true;
				break;
			case Upgrade.HouseboatFoghorn:
				houseboat.HasFoghornUpgrade = true;
				break;
			}
		}
	}
}
