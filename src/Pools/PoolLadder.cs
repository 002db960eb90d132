/*
 * A pool ladder that moves sims between the deck and the water through the portal machinery of
 * PoolPortalObject. Its GetInPool interaction, added at startup, picks the direction from the
 * actor's posture. A swimmer routes to the outside slot group, and anyone else routes to the
 * inside group and then has a swim queued. The ladder supplies the PoolGetInOut state machine and
 * the names of its ladder states, registering snap handlers on their script events. It answers
 * room and portal queries from its two routing slots.
 */
using Sims3.SimIFace;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Services;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Socializing;

namespace Sims3.Gameplay.Pools
{
	public class PoolLadder : PoolPortalObject, IPortalConnectionObject
	{
		/// <summary>
		/// The ladder's two routing slots, one on the deck side and one in the water; room and
		/// opening queries read them in that order.
		/// </summary>
		public class RoutingSlots
		{
			public const Slot Pool_Outside0 = (Slot)1986264130u;

			public const Slot Pool_Inside0 = (Slot)2918633207u;
		}

		public sealed class GetInPool : Interaction<Sim, PoolLadder>
		{
			private sealed class Definition : InteractionDefinition<Sim, PoolLadder, PoolLadder.GetInPool>
			{
				/// <summary>
				/// An autonomous hydrophobic sim is refused silently, while a player-directed one
				/// is allowed. A sim in the outfit category checked here is refused with the
				/// "ClothesStolenTooltip" tooltip.
				/// </summary>
				protected override bool Test(Sim a, PoolLadder target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					bool flag = isAutonomous && a.HasTrait(TraitNames.Hydrophobic);
					bool result;
					if (flag)
					{
						result = false;
					}
					else
					{
						bool flag2 = a.CurrentOutfitCategory == (OutfitCategories)2048u;
						if (flag2)
						{
							GrayedOutTooltipHelper grayedOutTooltipHelper = new GrayedOutTooltipHelper(a.IsFemale, "ClothesStolenTooltip", null);
							greyedOutTooltipCallback = new GreyedOutTooltipCallback(grayedOutTooltipHelper.GetTooltip);
							result = false;
						}
						else
						{
							result = true;
						}
					}
					return result;
				}

				protected override string GetInteractionName(Sim actor, PoolLadder target, InteractionObjectPair iop)
				{
					// Only a sim swimming in the pool nearest this ladder sees "Get Out". A sim
					// swimming in some other pool still sees "Get In".
					bool flag = actor.Posture is SwimmingInPool && actor.Posture.Container == Pool.GetPoolNearestPoint(target.Position);
					string result;
					if (flag)
					{
						result = StringTable.GetLocalizedString("Gameplay/Pools:GetOutOfPool");
					}
					else
					{
						result = StringTable.GetLocalizedString("Gameplay/Pools:GetInPool");
					}
					return result;
				}
			}

			public static readonly InteractionDefinition Singleton = new GetInPool.Definition();

			protected override bool Run()
			{
				// Read before routing, because routing out of the pool changes the posture that
				// skinny dipping and the buddy id depend on.
				bool flag = base.Actor.IsSkinnyDipping();
				SwimmingInPool swimmingInPool = base.Actor.Posture as SwimmingInPool;
				// A buddy id of 0 means there is no buddy to notify.
				ulong num = 0uL;
				Sims3.Gameplay.Pools.PoolPortalComponent.RoutingSlotGroup slotGroup;
				if (swimmingInPool!=null)
				{
					slotGroup = Sims3.Gameplay.Pools.PoolPortalComponent.RoutingSlotGroup.Outside;
					num = swimmingInPool.SwimmingBuddyID;
				}
				else
				{
					slotGroup = Sims3.Gameplay.Pools.PoolPortalComponent.RoutingSlotGroup.Inside;
				}
				swimmingInPool = null;
				bool result = false;
				// The result is true whenever routing to the chosen slot group succeeds, in either
				// direction.
				bool flag2 = base.Target.PoolPortalComponent.RouteToSlotGroup(base.Actor, slotGroup);
				if (flag2)
				{
					if (slotGroup == Sims3.Gameplay.Pools.PoolPortalComponent.RoutingSlotGroup.Inside)
					{
						// After getting in, a SwimAround on the pool is queued next at autonomous
						// priority so the sim keeps swimming.
						InteractionInstance interactionInstance = SwimAround.Singleton.CreateInstance(base.Target.GetSwimmingPool(), base.Actor, new InteractionPriority(InteractionPriorityLevel.Autonomous, -1f), true, true);
						base.Actor.InteractionQueue.AddNextIfPossible(interactionInstance);
					}
					result = true;
				}
				// Runs even if routing failed, but only for a skinny dipper who is now standing.
				// The buddy is told to follow, the sim heads for its clothes, and it is removed
				// from the pool's skinny dippers.
				bool flag3 = flag && base.Actor.Posture == base.Actor.Standing;
				if (flag3)
				{
					bool flag4 = num != 0uL;
					if (flag4)
					{
						SwimmingInPool.TellBuddyToFollowOutOfPool(num);
					}
					SkinnyDipClothingPile.TryToFindAndRouteToClothes(base.Actor);
					base.Target.GetSwimmingPool().RemoveSkinnyDipper(base.Actor);
				}
				return result;
			}
		}

		public PoolLadder()
		{
		}

		public override void OnStartup()
		{
			base.OnStartup();
			base.AddInteraction(PoolLadder.GetInPool.Singleton);
		}

		/// <summary>
		/// A new delegate is made on each read; the base portal component uses it to register this
		/// object's pool portals.
		/// </summary>
		public override PortalComponent.AddPortalsCallback AddPortalsCallback
		{
			get
			{
				return new PortalComponent.AddPortalsCallback(this.LadderAddPortalsCallback);
			}
		}

		public void LadderAddPortalsCallback()
		{
			Route.AddPoolPortals(base.ObjectId);
		}

		public override StateMachineClient GetStateMachine(Sim s)
		{
			StateMachineClient stateMachineClient = StateMachineClient.Acquire(s, "PoolGetInOut");
			Pool.SetInterestsForStateMachine(stateMachineClient);
			stateMachineClient.SetActor("ladder", this);
			// Lets the animation choose mermaid variants for a mature mermaid wearing her tail.
			stateMachineClient.SetParameter("IsMermaid", OccultMermaid.IsMatureMermaidAndWearingTail(s));
			return stateMachineClient;
		}

		public override string GetStateAndConfigureSMCForSimEnteringPool(Sim s, StateMachineClient smc, Slot insideSlot, Slot outsideSlot, Posture targetPosture)
		{
			Vector3 positionOfSlot = this.GetPositionOfSlot(insideSlot);
			Vector3 forwardOfSlot = this.GetForwardOfSlot(insideSlot);
			PoolPortalObject.PoolSnapHandler poolSnapHandler = new PoolPortalObject.PoolSnapHandler(s, positionOfSlot, forwardOfSlot, s.GetDefaultPoseResourceKey(targetPosture));
			// Snaps the sim to the inside slot on event 401, with the default pose of the swimming
			// posture it is entering.
			smc.AddSynchronousOneShotScriptEventHandler(401u, new SacsEventHandler(poolSnapHandler.SacsEventHandler));
			return "GetInLadder";
		}

		public override string GetStateAndConfigureSMCForSimExitingPool(Sim s, StateMachineClient smc, Slot insideSlot, Slot outsideSlot, Posture targetPosture)
		{
			Vector3 positionOfSlot = this.GetPositionOfSlot(outsideSlot);
			Vector3 forwardOfSlot = this.GetForwardOfSlot(outsideSlot);
			PoolPortalObject.PoolSnapHandler poolSnapHandler = new PoolPortalObject.PoolSnapHandler(s, positionOfSlot, forwardOfSlot);
			// Two snaps on the way out. Event 702 places the sim at the outside slot facing the
			// slot forward, with no pose. Event 703 turns it to face the reverse (forward (0,0,1)
			// becomes (0,0,-1)) and plays the target posture's pose.
			smc.AddSynchronousOneShotScriptEventHandler(702u, new SacsEventHandler(poolSnapHandler.SacsEventHandler));
			PoolPortalObject.PoolSnapHandler poolSnapHandler2 = new PoolPortalObject.PoolSnapHandler(s, positionOfSlot, forwardOfSlot * -1f, s.GetDefaultPoseResourceKey(targetPosture));
			smc.AddSynchronousOneShotScriptEventHandler(703u, new SacsEventHandler(poolSnapHandler2.SacsEventHandler));
			return "GetOutLadder";
		}

		public override void PostPostureChange(Sim s, Slot insideSlot, Slot outsideSlot, Posture targetPosture)
		{
		}

		/// <summary>
		/// The ladder belongs to whichever pool lies nearest its position.
		/// </summary>
		public override Pool GetSwimmingPool()
		{
			return Pool.GetPoolNearestPoint(this.Position);
		}

		public int GetAdjoiningRoom(int roomId)
		{
			// Given one side's room, this returns the other side's room. With outside room 3 and
			// inside room 5: 3 gives 5, 5 gives 3, and any other id, such as 7, gives 3.
			int roomIdOfSlot = this.GetRoomIdOfSlot(PoolLadder.RoutingSlots.Pool_Outside0);
			bool flag = roomId == roomIdOfSlot;
			int result;
			if (flag)
			{
				result = this.GetRoomIdOfSlot(PoolLadder.RoutingSlots.Pool_Inside0);
			}
			else
			{
				result = roomIdOfSlot;
			}
			return result;
		}

		public int[] GetRoomConnections()
		{
			// Outside first, then inside, the same order GetPortalOpenings uses.
			return new int[]
			{
				this.GetRoomIdOfSlot(PoolLadder.RoutingSlots.Pool_Outside0),
				this.GetRoomIdOfSlot(PoolLadder.RoutingSlots.Pool_Inside0)
			};
		}

		public Vector3[] GetPortalOpenings()
		{
			return new Vector3[]
			{
				this.GetSlotPosition(PoolLadder.RoutingSlots.Pool_Outside0),
				this.GetSlotPosition(PoolLadder.RoutingSlots.Pool_Inside0)
			};
		}

		public PortalRestriction IsAllowedThrough(int srcRoomId, int destRoomId, Sim actor)
		{
			// Toddlers and younger are blocked like a restricted door; the room ids play no part.
			bool toddlerOrBelow = actor.SimDescription.ToddlerOrBelow;
			PortalRestriction result;
			if (toddlerOrBelow)
			{
				result = PortalRestriction.DoorRestriction;
			}
			else
			{
				result = PortalRestriction.None;
			}
			return result;
		}
	}
}
