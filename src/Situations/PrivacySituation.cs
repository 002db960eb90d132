/*
 * Keeps other sims out of one sim's room for as long as a privacy situation runs on a lot. It does
 * this through a room-restriction callback and a portal path-planning handler registered on the
 * lot, and it reacts to sims who walk in anyway. The public constructor and PostLoad both register
 * the callbacks, CleanUp removes them, and OnExitBuildBuyMode moves the room callback when the
 * protected room's id changes. Subclasses decide who belongs to the situation and who may ignore
 * privacy. An intrusion is scored from the relationship and the actor's traits, which picks the
 * shoo animations and the relationship penalties.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Elevator;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.RouteDestinations;
using Sims3.UI;
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.Situations
{
	public abstract class PrivacySituation : RootSituation
	{
		/// <summary>
		/// Moves its actor out of the current room through RouteToAdjacentRoom, and records that
		/// room so a second shoo for the same room is not queued.
		/// </summary>
		public sealed class BeShooedToNextRoom : Interaction<Sim, Sim>
		{
			private sealed class Definition : InteractionDefinition<Sim, Sim, BeShooedToNextRoom>
			{
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Available only when the actor and the target share both the lot and the
					// room.
					return a.LotCurrent == target.LotCurrent && a.RoomId == target.RoomId;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// Stays -2 until ConfigureInteraction copies the actor's room, and
			/// MakeSimGoToAdjacentRoom compares against it.
			/// </summary>
			public int RoomId = -2;

			public override void ConfigureInteraction()
			{
				base.ConfigureInteraction();
				if (Actor != null)
				{
					RoomId = Actor.RoomId;
				}
			}

			public override void Init(ref InteractionInstanceParameters parameters)
			{
				parameters.Priority = new InteractionPriority(InteractionPriorityLevel.Privacy, 0f);
				base.Init(ref parameters);
			}

			protected override bool Run()
			{
				StandardEntry();
				BeginCommodityUpdates();
				// When the route fails and nothing else is waiting in the queue, the sim faces the
				// shooer and plays the route failure. The result is also what Run returns and what
				// ends the commodity updates.
				bool flag = RouteToAdjacentRoom(Actor);
				if (!flag && Actor.InteractionQueue.GetNextInteraction() == null)
				{
					Actor.RouteTurnToFace(Target.Position);
					Actor.PlayRouteFailure();
				}
				EndCommodityUpdates(flag);
				StandardExit();
				return flag;
			}
		}

		/// <summary>
		/// Liking deltas applied by UpdateSTCUponPrivacyIntrusion: High loses 3, Medium 5 and Low
		/// 8, so a closer relationship takes a smaller penalty.
		/// </summary>
		[Tunable]
		[TunableComment("Amount of loss in LTR. Used when another sim with high LTR intrudes privacy. Should be a small negative float. Bounds -100.0 and 100.0")]
		private static float kLossInHighLTRLiking = -3f;

		[Tunable]
		[TunableComment("Amount of loss in LTR. Used when another sim with medium LTR intrudes privacy. Should be a small negative float. Should be a smaller float than the loss for high LTR. Bounds -100.0 and 100.0")]
		private static float kLossInMediumLTRLiking = -5f;

		[Tunable]
		[TunableComment("Amount of loss in LTR. Used when another sim with low LTR intrudes privacy. Should be a small negative float. Should be a smaller float than the loss for medium LTR. Bounds -100.0 and 100.0")]
		private static float kLossInLowLTRLiking = -8f;

		/// <summary>
		/// Radius band around each paired portal slot in RouteToAdjacentRoom; the preferred radius
		/// is the midpoint, (1.5 + 5) * 0.5 = 3.25 m.
		/// </summary>
		[Tunable]
		[TunableComment("Distance in meters. Used as minimum distance to shoo away privacy intruder.")]
		private static float kMinDistancetoPushSimOutOfRoom = 1.5f;

		[Tunable]
		[TunableComment("Distance in meters. Used as maximum distance to shoo away privacy intruder.")]
		private static float kMaxDistancetoPushSimOutOfRoom = 5f;

		/// <summary>
		/// The protected sim; its room is the one restricted, and it must be non-null whenever Lot
		/// is set, because RegisterCallbacks reads its RoomId.
		/// </summary>
		public Sim SyncTarget;

		/// <summary>
		/// Ensures the lot's privacy count is decremented and the handlers are removed once, even
		/// if CleanUp runs again.
		/// </summary>
		private bool mHasCalledCleanup;

		/// <summary>
		/// The room id the restriction callback is registered under; unregistering must use this
		/// same id.
		/// </summary>
		private int mRoomId;

		public int RoomId => mRoomId;

		public PrivacySituation(Lot lot, Sim syncTarget)
			: base(lot)
		{
			SyncTarget = syncTarget;
			RegisterCallbacks();
		}

		/// <summary>
		/// Sets no SyncTarget and registers nothing; registration happens in PostLoad.
		/// </summary>
		protected PrivacySituation()
		{
		}

		public override void Initialize(Situation parent)
		{
		}

		/// <summary>
		/// Raises the lot's privacy-situation count, subscribes to portal planning and registers
		/// the room check under the target's current room. Nothing happens when Lot is null.
		/// </summary>
		private void RegisterCallbacks()
		{
			if (base.Lot != null)
			{
				base.Lot.AddPrivacySituation();
				base.Lot.PortalPathPlan += OnPortalPathPlan;
				mRoomId = SyncTarget.RoomId;
				base.Lot.RegisterRoomRestrictionCheckCallback(mRoomId, OnAllowedInRoomCheck);
			}
		}

		public override void PostLoad()
		{
			base.PostLoad();
			RegisterCallbacks();
		}

		/// <summary>
		/// Unregisters with the stored mRoomId rather than the target's present room, so the call
		/// matches the registration.
		/// </summary>
		protected override void CleanUp()
		{
			if (!mHasCalledCleanup)
			{
				mHasCalledCleanup = true;
				if (base.Lot != null)
				{
					base.Lot.RemovePrivacySituation();
					base.Lot.PortalPathPlan -= OnPortalPathPlan;
					base.Lot.UnRegisterRoomRestrictionCheckCallback(mRoomId, OnAllowedInRoomCheck);
				}
			}
			base.CleanUp();
		}

		/// <summary>
		/// Building can change room ids, so the callback is re-keyed when the target's room
		/// differs. mRoomId is updated even without a lot.
		/// </summary>
		public override void OnExitBuildBuyMode()
		{
			if (!(SyncTarget != null))
			{
				return;
			}
			int roomId = SyncTarget.RoomId;
			if (roomId != mRoomId)
			{
				if (base.Lot != null)
				{
					base.Lot.UnRegisterRoomRestrictionCheckCallback(mRoomId, OnAllowedInRoomCheck);
					base.Lot.RegisterRoomRestrictionCheckCallback(roomId, OnAllowedInRoomCheck);
				}
				mRoomId = roomId;
			}
		}

		public abstract bool SimIsInPrivacySituation(Sim actor);

		public abstract bool OtherSimCanJoinSituation(Sim otherSim);

		/// <summary>
		/// Shifts the relationship class by relationshipLevelOffset and clamps the integer sum:
		/// above 3 becomes High, below 1 becomes Low. For example, a class whose value is 2 with an
		/// offset of +2 gives 4, which becomes High. None is not shifted.
		/// </summary>
		public void ReactToPrivacyIntrusion(Sim actor, Sim intruder, int relationshipLevelOffset)
		{
			Relationship relationship = Relationship.Get(actor, intruder, createIfNone: true);
			LTRData lTRData = LTRData.Get(relationship.LTR.CurrentLTR);
			LTRData.RelationshipClassification relationshipClassification = lTRData.RelationshipClass;
			if (relationshipClassification != LTRData.RelationshipClassification.None)
			{
				int num = (int)relationshipClassification + relationshipLevelOffset;
				if (num > 3)
				{
					relationshipClassification = LTRData.RelationshipClassification.High;
				}
				else if (num < 1)
				{
					relationshipClassification = LTRData.RelationshipClassification.Low;
				}
				else
				{
					relationshipClassification = (LTRData.RelationshipClassification)num;
				}
			}
			// Traits may override the class; a None result, for example from the Insane roll,
			// suppresses the whole reaction.
			relationshipClassification = ApplySpecialCasesForReactionToPrivacyIntrusion(actor, intruder, relationshipClassification);
			if (relationshipClassification != LTRData.RelationshipClassification.None)
			{
				DoReactToPrivacyIntrusion(actor, intruder);
				UpdateSTCUponPrivacyIntrusion(actor, intruder, relationshipClassification);
			}
		}

		/// <summary>
		/// Queues two interactions at the front of the queues. The participant shoos the intruder
		/// out of the room at the participant's inherited priority, and the intruder plays an
		/// embarrassed response at Privacy priority without moving. The player can cancel neither.
		/// </summary>
		public virtual void DoReactToPrivacyIntrusion(Sim participant, Sim intruder)
		{
			Sim.TurnToFaceAndAskToLeave.Definition definition = new Sim.TurnToFaceAndAskToLeave.Definition();
			definition.AnimationName = "a_neutral_shoo_x";
			definition.GoingWhere = Sim.TurnToFaceAndAskToLeave.Definition.GoWhere.LeaveRoom;
			InteractionInstance intr = definition.CreateInstance(intruder, participant, participant.InheritedPriority(), isAutonomous: false, cancellableByPlayer: false);
			participant.InteractionQueue.AddNext(intr);
			definition = new Sim.TurnToFaceAndAskToLeave.Definition();
			definition.AnimationName = "embarrassed";
			definition.GoingWhere = Sim.TurnToFaceAndAskToLeave.Definition.GoWhere.Nowhere;
			// A new definition is built because the animation and destination differ from the
			// first one.
			InteractionInstance intr2 = definition.CreateInstance(participant, intruder, new InteractionPriority(InteractionPriorityLevel.Privacy), isAutonomous: false, cancellableByPlayer: false);
			intruder.InteractionQueue.AddNext(intr2);
		}

		/// <summary>
		/// Appends a shoo unless the head interaction is already a shoo recorded for the sim's
		/// present room, which prevents duplicates. A null sim is ignored.
		/// </summary>
		public static void MakeSimGoToAdjacentRoom(Sim shooingSim, Sim shooedSim)
		{
			if (shooedSim != null)
			{
				BeShooedToNextRoom beShooedToNextRoom = shooedSim.InteractionQueue.GetHeadInteraction() as BeShooedToNextRoom;
				if (beShooedToNextRoom == null || beShooedToNextRoom.RoomId != shooedSim.RoomId)
				{
					shooedSim.InteractionQueue.Add(BeShooedToNextRoom.Singleton.CreateInstance(shooingSim, shooedSim, new InteractionPriority(InteractionPriorityLevel.Privacy), isAutonomous: false, cancellableByPlayer: true));
				}
			}
		}

		/// <summary>
		/// Excitable, Insane or Neurotic actors play an immediate repel without changing the
		/// result. Grumpy or MeanSpirited actors force Low. Insane is checked last and replaces any
		/// earlier result with a random one.
		/// </summary>
		private LTRData.RelationshipClassification ApplySpecialCasesForReactionToPrivacyIntrusion(Sim actor, Sim intruder, LTRData.RelationshipClassification situationReaction)
		{
			TraitManager traitManager = actor.TraitManager;
			if (traitManager.HasElement(TraitNames.Excitable) || traitManager.HasElement(TraitNames.Insane) || traitManager.HasElement(TraitNames.Neurotic))
			{
				actor.PlayReaction(ReactionTypes.Repel, ReactionSpeed.Immediate);
			}
			if (traitManager.HasElement(TraitNames.Grumpy) || traitManager.HasElement(TraitNames.MeanSpirited))
			{
				situationReaction = LTRData.RelationshipClassification.Low;
			}
			if (traitManager.HasElement(TraitNames.Insane))
			{
				int @int = RandomUtil.GetInt(4);
				// A roll of 0, 1 or 2 gives Low, Medium or High; any other value gives None and
				// cancels the reaction.
				if (@int == 0)
				{
					situationReaction = LTRData.RelationshipClassification.Low;
				}
				else if (@int == 1)
				{
					situationReaction = LTRData.RelationshipClassification.Medium;
				}
				else if (@int == 2)
				{
					situationReaction = LTRData.RelationshipClassification.High;
				}
				else
				{
					situationReaction = LTRData.RelationshipClassification.None;
				}
			}
			return situationReaction;
		}

		/// <summary>
		/// Low applies Insulting at 50 with the largest liking loss, and High applies Amused at 40
		/// with the smallest. Medium applies Embarrassed at 50 and also gives each sim the
		/// Embarrassed buff, unless that sim is Inappropriate or MeanSpirited.
		/// </summary>
		private void UpdateSTCUponPrivacyIntrusion(Sim actor, Sim intruder, LTRData.RelationshipClassification relationshipClassificationForReaction)
		{
			Relationship relationship = Relationship.Get(actor, intruder, createIfNone: true);
			switch (relationshipClassificationForReaction)
			{
			case LTRData.RelationshipClassification.Low:
			{
				relationship.UpdateSTCFromOutsideConversation(intruder, actor, CommodityTypes.Insulting, 50f);
				relationship.LTR.UpdateLiking(kLossInLowLTRLiking);
				break;
			}
			case LTRData.RelationshipClassification.Medium:
			{
				relationship.UpdateSTCFromOutsideConversation(intruder, actor, CommodityTypes.Embarrassed, 50f);
				relationship.LTR.UpdateLiking(kLossInMediumLTRLiking);
				TraitManager traitManager = actor.TraitManager;
				if (!traitManager.HasElement(TraitNames.Inappropriate) && !traitManager.HasElement(TraitNames.MeanSpirited))
				{
					actor.BuffManager.AddElement(BuffNames.Embarrassed, Origin.FromBeingWalkedInOn);
				}
				TraitManager traitManager2 = intruder.TraitManager;
				if (!traitManager2.HasElement(TraitNames.Inappropriate) && !traitManager2.HasElement(TraitNames.MeanSpirited))
				{
					intruder.BuffManager.AddElement(BuffNames.Embarrassed, Origin.FromWalkingInOnSomeone);
				}
				break;
			}
			case LTRData.RelationshipClassification.High:
			{
				relationship.UpdateSTCFromOutsideConversation(intruder, actor, CommodityTypes.Amused, 40f);
				relationship.LTR.UpdateLiking(kLossInHighLTRLiking);
				break;
			}
			}
		}

		/// <summary>
		/// Builds one route with a destination just past every portal that starts in the actor's
		/// room, and limits it to the rooms collected on the way. Returns false when there is no
		/// actor, no lot or no portal.
		/// </summary>
		public static bool RouteToAdjacentRoom(Sim actor)
		{
			if (actor != null && actor.LotCurrent != null)
			{
				IHasPortalComponent[] objects = actor.LotCurrent.GetObjects<IHasPortalComponent>();
				if (objects.Length > 0)
				{
					Route route = actor.CreateRoute();
					List<int> list = new List<int>();
					IHasPortalComponent[] array = objects;
					foreach (IHasPortalComponent hasPortalComponent in array)
					{
						PortalComponent portalComponent = ((IGameObject)hasPortalComponent).PortalComponent;
						if (portalComponent == null)
						{
							continue;
						}
						bool flag = true;
						List<Slot> startSlotsForApproachingSim = portalComponent.GetStartSlotsForApproachingSim(actor, actor.Position, ref flag);
						foreach (Slot item in startSlotsForApproachingSim)
						{
							LotLocation outLocation = LotLocation.Invalid;
							Vector3 slotPosition = ((IGameObject)hasPortalComponent).GetSlotPosition(item);
							World.GetLotLocation(slotPosition, ref outLocation);
							// Skips start slots outside the actor's current room, so only exits
							// from this room count.
							if (outLocation == LotLocation.Invalid || outLocation.mRoom != actor.RoomId)
							{
								continue;
							}
							// For elevators, the target is the doors of the car below, or above
							// when there is none below. The valid rooms list gets those doors'
							// room, the destination's room and every shaft room in the column.
							ElevatorDoors elevatorDoors = hasPortalComponent as ElevatorDoors;
							if (elevatorDoors != null)
							{
								ElevatorDoors elevatorDoors2 = null;
								if (elevatorDoors.InteriorObj.ElevatorInteriorBelow != null)
								{
									elevatorDoors2 = elevatorDoors.InteriorObj.ElevatorInteriorBelow.DoorsObj;
								}
								else if (elevatorDoors.InteriorObj.ElevatorInteriorAbove != null)
								{
									elevatorDoors2 = elevatorDoors.InteriorObj.ElevatorInteriorAbove.DoorsObj;
								}
								if (elevatorDoors2 == null)
								{
									continue;
								}
								RadialRangeDestination routeDestinationForElevator = elevatorDoors2.GetRouteDestinationForElevator();
								route.AddDestination(routeDestinationForElevator);
								list.Add(elevatorDoors2.RoomId);
								World.GetLotLocation(routeDestinationForElevator.mCenterPoint, ref outLocation);
								list.Add(outLocation.mRoom);
								List<IElevatorObject> elevatorColumnObjects = ElevatorInterior.GetElevatorColumnObjects(elevatorDoors2, true);
								foreach (IElevatorObject item2 in elevatorColumnObjects)
								{
									ElevatorShaft elevatorShaft = item2 as ElevatorShaft;
									if (elevatorShaft != null)
									{
										list.Add(elevatorShaft.RoomId);
									}
								}
							}
							else
							{
								// For ordinary portals, the room on the far side comes from the
								// paired slot, and the destination circles that slot's position.
								Slot pairedSlot = portalComponent.GetPairedSlot(item);
								if (pairedSlot == default(Slot))
								{
									continue;
								}
								outLocation = LotLocation.Invalid;
								Vector3 slotPosition2 = ((IGameObject)hasPortalComponent).GetSlotPosition(pairedSlot);
								World.GetLotLocation(slotPosition2, ref outLocation);
								if (outLocation != LotLocation.Invalid)
								{
									list.Add(outLocation.mRoom);
									RadialRangeDestination radialRangeDestination = new RadialRangeDestination();
									// The tag is the list size after the room is added, so the
									// first door destination gets a tag of at least 1.
									radialRangeDestination.Tag = (uint)list.Count;
									radialRangeDestination.mCenterPoint = slotPosition2;
									radialRangeDestination.mfMinRadius = kMinDistancetoPushSimOutOfRoom;
									radialRangeDestination.mfMaxRadius = kMaxDistancetoPushSimOutOfRoom;
									radialRangeDestination.mfPreferredRadius = (kMinDistancetoPushSimOutOfRoom + kMaxDistancetoPushSimOutOfRoom) * 0.5f;
									radialRangeDestination.mfPreferredSpacing = 1f;
									radialRangeDestination.ScoreFunctionWeights[5u] = 1f;
									radialRangeDestination.ScoreFunctionWeights[3u] = 1f;
									radialRangeDestination.ScoreFunctionWeights[6u] = 0.5f;
									route.AddDestination(radialRangeDestination);
								}
							}
						}
					}
					// objects came from the actor's lot, so objects[0] gives that lot's id. Route
					// failure is turned off on the route itself; Run decides whether to play it.
					route.SetValidRooms(((IGameObject)objects[0]).LotCurrent.LotId, list.ToArray());
					route.DoRouteFail = false;
					route.Plan();
					return actor.DoRoute(route);
				}
			}
			return false;
		}

		/// <summary>
		/// Sims are always allowed once the situation has exited or when they take part in it;
		/// anyone else is left to OtherSimCanIgnorePrivacy.
		/// </summary>
		private bool OnAllowedInRoomCheck(int srcRoom, Sim sim)
		{
			if (!SituationExited && !SimIsInPrivacySituation(sim))
			{
				return OtherSimCanIgnorePrivacy(sim);
			}
			return true;
		}

		public abstract bool OtherSimCanIgnorePrivacy(Sim sim);

		/// <summary>
		/// Acts only on paths entering SyncTarget's current room on its own lot, and falls back to
		/// the transition interaction when nothing is running.
		/// </summary>
		protected virtual void OnPortalPathPlan(PortalPlanEventArgs args)
		{
			if (args.RoomTo != SyncTarget.RoomId || args.Lot != SyncTarget.LotCurrent)
			{
				return;
			}
			Sim actor = args.Actor;
			if (actor != null)
			{
				InteractionInstance interactionInstance = actor.InteractionQueue.GetCurrentInteraction();
				if (interactionInstance == null)
				{
					interactionInstance = actor.InteractionQueue.TransitionInteraction;
				}
				if (interactionInstance == null)
				{
					return;
				}
				// Autonomous interactions above High and player-directed ones at User or above
				// pass through unblocked.
				if ((interactionInstance.Autonomous && interactionInstance.GetPriority().Level > InteractionPriorityLevel.High) || (!interactionInstance.Autonomous && interactionInstance.GetPriority().Level >= InteractionPriorityLevel.User))
				{
					return;
				}
				// OR-assignment means this handler can lock a portal but never unlocks one locked
				// elsewhere.
				args.Locked |= !OtherSimCanIgnorePrivacy(actor);
			}
		}
	}
}
