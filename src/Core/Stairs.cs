/*
 * Models a staircase that Sims cross as a routing portal and that can be hidden and later
 * revealed. ClimbStairs runs a fear check and then calls RouteUpOrDownStairs, which plans routes
 * to the bottom and top slot sets and walks the Sim along one of them. During that walk the
 * routing system calls StairsPortalComponent.OnPortalStart, which starts the stair animation and
 * puts the Sim's task to sleep until HandleStairsCompleted marks its entry done. The shared
 * mIsHidden flag controls footprints, portals and room passage. SetHiddenState must run after the
 * portal component exists, and the flag is saved through content import/export and world builder
 * data.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using static Sims3.Gameplay.Objects.Hoverboard;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Routing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.BuildBuy;
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.Core
{
	public class Stairs : GameObject, IStairs, IHasPortalComponent, INotHauntable, IPortalConnectionObject, ISecretObject, IHasWorldBuilderData, IHasCustomCauseEffectBehavior, ICanHasTombObjectComponent
	{
		/// <summary>
		/// Fixed slots for lane 0. They are used wherever only the first lane matters: choosing a
		/// side, room ids, portal openings and the cause-effect target. Slots for other lanes are
		/// built by name.
		/// </summary>
		public static class RoutingSlots
		{
			public static Slot Stairs_Bottom0 = (Slot)3338373960u;

			public static Slot Stairs_Top0 = (Slot)2009700790u;
		}

		/// <summary>
		/// The player-facing "Use" interaction. Its Test always passes, so any refusal happens in
		/// Run.
		/// </summary>
		public sealed class ClimbStairs : Interaction<Sim, Stairs>
		{
			private sealed class Definition : InteractionDefinition<Sim, Stairs, ClimbStairs>
			{
				protected override string GetInteractionName(Sim actor, Stairs target, InteractionObjectPair iop)
				{
					return Stairs.LocalizeString("Use");
				}

				protected override bool Test(Sim actor, Stairs target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			private ThumbnailKey mThumbnailKey = ThumbnailKey.kInvalidThumbnailKey;

			public override void Init(ref InteractionInstanceParameters parameters)
			{
				// Finds the stair product under the clicked point so the interaction icon shows
				// that product's medium thumbnail. Until Init runs, mThumbnailKey keeps the
				// invalid key.
				World.StairsGetProductInformation(parameters.Hit.mPoint, out var purchaseKey, out var _);
				BuildBuyProduct product = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.Stairs, purchaseKey);
				mThumbnailKey = new ThumbnailKey(product.ProductResourceKey, ThumbnailSize.Medium);
				base.Init(ref parameters);
			}

			public override ThumbnailKey GetIconKey()
			{
				return mThumbnailKey;
			}

			protected override bool Run()
			{
				// A fear buff stronger than kFearBuffThresholdClimbStairs blocks the climb. The
				// notification only appears for a selectable Sim, and returning false ends the
				// interaction without planning any route.
				if (!BuffFear.CanSimDoFearGatingAction(base.Actor, kFearBuffThresholdClimbStairs))
				{
					base.Actor.ShowTNSIfSelectable(Localization.LocalizeString(base.Actor.IsFemale, "Gameplay/Objects/Stairs:FearRefuseTNS", base.Actor), StyledNotification.NotificationStyle.kGameMessageNegative, ObjectGuid.InvalidObjectGuid, base.Actor.ObjectId);
					base.Actor.PlaySoloAnimation("a_fearModdlet_refuse_x", true);
					return false;
				}
				return RouteUpOrDownStairs(base.Target, base.Actor);
			}
		}

		/// <summary>
		/// Toggles the hidden state from build/buy or debug menus. It is greyed out with a tooltip
		/// while the stairs are in use, and its name reads Hide or Unhide to match the current
		/// state.
		/// </summary>
		private sealed class HideUnhide : ImmediateInteraction<IActor, Stairs>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<IActor, Stairs, HideUnhide>
			{
				protected override string GetInteractionName(IActor a, Stairs target, InteractionObjectPair interaction)
				{
					if (target.IsHidden)
					{
						return Stairs.LocalizeString("Unhide");
					}
					return Stairs.LocalizeString("Hide");
				}

				protected override bool Test(IActor a, Stairs target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.InUse)
					{
						greyedOutTooltipCallback = InUseGreyedOutTooltip;
						return false;
					}
					return true;
				}

				private static string InUseGreyedOutTooltip()
				{
					return Stairs.LocalizeString("InUseTooltip");
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				Target.SetHiddenState(!Target.IsHidden);
				return true;
			}
		}

		/// <summary>
		/// The portal that carries Sims across the stairs. mSleepingTasks maps each traversing
		/// Sim's id to the entry of its sleeping task, so the completion callback and load can wake
		/// the right task.
		/// </summary>
		[Version(2)]
		public class StairsPortalComponent : PortalComponent
		{
			/// <summary>
			/// mbSleeping keeps the wait loop in OnPortalStart running. mTask is the task to wake,
			/// and mbResult is what OnPortalStart returns; it defaults to true.
			/// </summary>
			[Persistable]
			protected class ActiveUserEntry
			{
				public bool mbSleeping;

				public ObjectGuid mTask = ObjectGuid.InvalidObjectGuid;

				public bool mbResult = true;
			}

			protected Dictionary<ObjectGuid, ActiveUserEntry> mSleepingTasks = new Dictionary<ObjectGuid, ActiveUserEntry>();

			private Stairs StairsOwner => Owner as Stairs;

			protected override bool AddToUseListDuringTraversal => true;

			protected override bool RemoveFromUseListAfterTraversal => true;

			public override bool CanUseUmbrella => true;

			public StairsPortalComponent()
			{
			}

			public StairsPortalComponent(GameObject o)
				: base(o)
			{
			}

			public override PortalObjectType GetPortalObjectType()
			{
				return PortalObjectType.AnimateThroughPortalObject;
			}

			public override uint GetNumLanes()
			{
				// Routing slots come in bottom/top pairs, so 4 slots give 2 lanes. An odd count is
				// rounded down by integer division.
				return (uint)(Owner.GetRoutingSlots().Length / 2);
			}

			public override Slot[] GetSlotsForLaneIndex(uint laneIndex)
			{
				// Index 0 is the bottom slot and index 1 the top slot of lane n.
				// IsLaneUnobstructed and OnPortalStart treat index 0 as entry and index 1 as exit.
				return new Slot[2]
				{
					Slots.Hash("RoutingSlot_Stairs_Bottom" + laneIndex),
					Slots.Hash("RoutingSlot_Stairs_Top" + laneIndex)
				};
			}

			public override List<Slot> GetStartSlotsForApproachingSim(Sim s, Vector3 preferredPos, ref bool preferredLaneSelected)
			{
				// Picks the side by comparing squared distances from preferredPos to lane 0's
				// bottom and top, with ties going to the bottom. For example, distances 1 and 2
				// give 1 ≤ 4, so the bottom slot of every lane is returned.
				Vector3 positionOfSlot = Owner.GetPositionOfSlot(RoutingSlots.Stairs_Bottom0, s.SimDescription.AgeGenderSpecies, false);
				Vector3 positionOfSlot2 = Owner.GetPositionOfSlot(RoutingSlots.Stairs_Top0, s.SimDescription.AgeGenderSpecies, false);
				float num = (preferredPos - positionOfSlot).LengthSqr();
				float num2 = (preferredPos - positionOfSlot2).LengthSqr();
				string text = (num <= num2) ? "_Bottom" : "_Top";
				uint numLanes = GetNumLanes();
				List<Slot> list = new List<Slot>((int)numLanes);
				for (uint num3 = 0u; num3 < numLanes; num3++)
				{
					list.Add(Slots.Hash("RoutingSlot_Stairs" + text + num3));
				}
				return list;
			}

			public override bool IsLaneUnobstructed(Slot[] laneSlots, Sim sim, bool checkForSims, Route.RouteOption routeOptions)
			{
				// Also requires the exit position to be free. The lane's second slot is tested as
				// its exit slot, the first as its entry.
				routeOptions |= Route.RouteOption.TestFreeAtJIPExitPosition;
				return !Owner.IsRoutingSlotObstructed(sim, laneSlots[0], sim, false, routeOptions, sim.SimDescription.AgeGenderSpecies, false) && !Owner.IsRoutingSlotObstructed(sim, laneSlots[1], sim, false, routeOptions, sim.SimDescription.AgeGenderSpecies, true);
			}

			public override void OnStartup()
			{
				// The add-portals callback is assigned before base startup so it is already in
				// place when the base component runs. AddStairsPortals skips hidden stairs.
				mAddPortalsCallback = AddStairsPortals;
				base.OnStartup();
			}

			public override void OnLoad()
			{
				// A one-shot task wakes every task recorded as sleeping when the game was saved.
				// Each woken loop then sees mbSleeping false and returns its stored mbResult.
				Simulator.AddObject(new OneShotFunctionTask(WakeAll));
			}

			private void WakeAll()
			{
				foreach (ActiveUserEntry value in mSleepingTasks.Values)
				{
					value.mbSleeping = false;
					Simulator.Wake(value.mTask);
				}
			}

			public void AddStairsPortals()
			{
				// Hidden stairs get no portals, so no route can pass through them.
				if (!StairsOwner.IsHidden)
				{
					Route.AddStairPortals(Owner.ObjectId);
				}
			}

			public void RemovePortals()
			{
				Route.RemovePortals(Owner.ObjectId);
			}

			public void HandleStairsCompleted(ObjectGuid follower, bool bSuccess)
			{
				// An id with no entry is ignored. For a known one, mbResult is set before
				// mbSleeping is cleared, so the woken loop returns the reported success.
				if (mSleepingTasks.TryGetValue(follower, out var value))
				{
					value.mbResult = bSuccess;
					value.mbSleeping = false;
					Simulator.Wake(value.mTask);
				}
			}

			public override bool OnPortalStart(Sim s)
			{
				// Hidden stairs, and toddlers, puppies and kittens, release the lane they reserved
				// and refuse the traversal by returning false.
				if (StairsOwner.IsHidden)
				{
					FreeRoutingLane(s);
					return false;
				}
				if (s.SimDescription.Age == CASAgeGenderFlags.Toddler || s.IsPuppy || s.IsKitten)
				{
					FreeRoutingLane(s);
					return false;
				}
				// If no lane information is found for the Sim, nothing is animated and the method
				// reports success.
				if (GetLaneInfo(s, out var laneInfo))
				{
					Vector3 positionOfSlot = Owner.GetPositionOfSlot(laneInfo.mLaneSlots[0], s.SimDescription.AgeGenderSpecies, false);
					Quaternion quaternion = new Quaternion(0f, 0f, 0f, 1f);
					// The exit slot is looked up with the final argument true, matching the exit
					// test in IsLaneUnobstructed. Both rotations are identity quaternions.
					Vector3 positionOfSlot2 = Owner.GetPositionOfSlot(laneInfo.mLaneSlots[1], s.SimDescription.AgeGenderSpecies, true);
					Quaternion quaternion2 = new Quaternion(0f, 0f, 0f, 1f);
					SimScriptAdaptor.CheckForClothingChangesBeforeRouting(s, positionOfSlot2);
					bool flag = false;
					// Only the active Sim sets the camera's on-stairs mode. The flag makes sure
					// every return path turns it off again.
					if (s.IsActiveSim)
					{
						Camera.SetOnStairs(true);
						flag = true;
					}
					float num = SimClock.ElapsedTime(TimeUnit.Minutes);
					// The hoverboard posture takes precedence over the HoverBot trait; any other
					// Sim gets the plain walk animation.
					string text = "WalkStairs";
					if (s.Posture is RidingHoverboardPosture)
					{
						text = "HoverboardStairs";
					}
					else if (s.TraitManager.HasElement(TraitNames.HoverBot))
					{
						text = "WalkStairsHover";
					}
					// Forward means the entry is higher than the exit, which is going down. An
					// entry at or below the exit, including level ground, gives backward. For
					// example, entry y=3 and exit y=0 gives forward.
					PortalDirection portalDirection = PortalDirection.kPortalForward;
					if (positionOfSlot.y <= positionOfSlot2.y)
					{
						portalDirection = PortalDirection.kPortalBackward;
					}
					// A large dog going down checks for a wall one unit past the exit along the
					// stairs' horizontal direction. If there is one and the route has a following
					// path, the dot product of that path's start direction with the perpendicular
					// (-z,0,x) picks the exit side. For example, stairs along (1,0,0) give the
					// perpendicular (0,0,1); a next heading of (0,0,1) gives 1, which chooses exit
					// left, and zero also chooses left.
					if (portalDirection == PortalDirection.kPortalForward && s.SimDescription.Species == CASAgeGenderFlags.LargeDog)
					{
						Vector3 vector = positionOfSlot2 - positionOfSlot;
						vector.y = 0f;
						vector.Normalize();
						LotLocation loc = LotLocation.Invalid;
						LotLocation loc2 = LotLocation.Invalid;
						ulong lotId = World.GetLotLocation(positionOfSlot2, ref loc);
						World.GetLotLocation(positionOfSlot2 + vector, ref loc2);
						if (World.WallExistsBetween(lotId, loc, loc2))
						{
							Route currentRoute = s.RoutingComponent.GetCurrentRoute();
							if (currentRoute != null && currentRoute.GetNumPaths() > 1)
							{
								Vector3 direction = default(Vector3);
								currentRoute.GetPathStartDirection(1u, ref direction);
								Vector3 vector2 = default(Vector3);
								vector2.Set(0f - vector.z, 0f, vector.x);
								float num2 = direction * vector2;
								portalDirection = ((!(num2 < 0f)) ? PortalDirection.kPortalExitToTheLeft : PortalDirection.kPortalExitToTheRight);
							}
						}
					}
					RouteAnimationSpec animationSpec = new RouteAnimationSpec(text, (uint)s.SimDescription.Age, (uint)s.SimDescription.Gender, (uint)s.SimDescription.Species);
					PortalRoutingSpec spec = new PortalRoutingSpec(Owner.ObjectId, laneInfo.mLaneIndex, (uint)laneInfo.mLaneSlots[0], (uint)laneInfo.mLaneSlots[1], positionOfSlot, quaternion, positionOfSlot2, quaternion2, (uint)portalDirection);
					StairTraversalResult result = Route.StartStairTraversal(s.ObjectId.Value, spec, animationSpec);
					if (result == StairTraversalResult.AnimationStarted)
					{
						// Only a started animation waits. The current task is recorded under the
						// Sim's id, and the loop sleeps 10 units at a time until
						// HandleStairsCompleted or WakeAll clears mbSleeping.
						Animation.DisableLargeAnimalEvalNode(s.ObjectId);
						ObjectGuid currentTask = Simulator.CurrentTask;
						ActiveUserEntry activeUserEntry = new ActiveUserEntry();
						activeUserEntry.mTask = currentTask;
						activeUserEntry.mbResult = true;
						mSleepingTasks[s.ObjectId] = activeUserEntry;
						activeUserEntry.mbSleeping = true;
						try
						{
							while (activeUserEntry.mbSleeping)
							{
								Simulator.Sleep(10u);
								// On each tick, Sims within 0.6 of the exit are pushed away so the
								// landing stays clear. The traveller and Sims that already have a
								// push-relevant interaction are dropped from the list first. The
								// index only advances when nothing is removed, so no Sim is
								// skipped.
								List<Sim> list = new List<Sim>(Queries.GetObjects<Sim>(positionOfSlot2, 0.6f));
								if (list.Count > 0)
								{
									int i = 0;
									while (i < list.Count)
									{
										Sim sim = list[i];
										if (sim == s || RoutingComponent.GetPushRelevantInteractionForSim(sim) != null)
										{
											list.RemoveAt(i);
										}
										else
										{
											i++;
										}
									}
									s.RoutingComponent.PushSims(list, false);
								}
							}
						}
						finally
						{
							// Runs even if the wait ends abnormally, so the entry never outlives
							// the traversal and the large-animal eval node is always re-enabled.
							mSleepingTasks.Remove(s.ObjectId);
							Animation.EnableLargeAnimalEvalNode(s.ObjectId);
						}
						if (flag)
						{
							Camera.SetOnStairs(false);
						}
						return activeUserEntry.mbResult;
					}
					// PathDataTooBig counts as success without any animation; every other
					// non-started result returns false.
					if (result == StairTraversalResult.PathDataTooBig)
					{
						if (flag)
						{
							Camera.SetOnStairs(false);
						}
						return true;
					}
					if (flag)
					{
						Camera.SetOnStairs(false);
					}
					return false;
				}
				return true;
			}

			protected override bool OnPortalStop(Sim s)
			{
				// Refocuses the camera on an active Sim using ClimbStairs when the camera is not
				// already following it. LastStairsUsedGuid is what RouteUpOrDownStairs checks to
				// confirm these stairs were actually used.
				if (s.CurrentInteraction is ClimbStairs && s.IsActiveSim && !Camera.sCameraFollow.IsSimBeingFollowed(s))
				{
					Camera.FocusOnSelectedSim();
				}
				s.SimRoutingComponent.LastStairsUsedGuid = Owner.ObjectId;
				return true;
			}
		}

		public class StairsRouteThroughComponent : StaticObjectComponent
		{
			private StairsRouteThroughComponent()
			{
			}

			public override Type BaseType => typeof(StairsRouteThroughComponent);
		}

		[Tunable]
		[TunableComment("Range: Negative integer. If a Sim has a fear buff with a greater strength than this value, they will not climb stairs.")]
		private static int kFearBuffThresholdClimbStairs = -45;

		private const string kStingUncoveredStairs = "sting_mystery";

		private const string kLocalizationKey = "Gameplay/Objects/Stairs";

		private const uint kStairsHidden = 3987050944u;

		public const string kSystemName = "Stairs";

		/// <summary>
		/// The hidden flag shared by the portal component, room passage checks, cause-effect
		/// targeting and persistence.
		/// </summary>
		private bool mIsHidden;

		public bool IsHidden => mIsHidden;

		public bool IsDiscovered => !IsHidden;

		public StairsPortalComponent StairsPortal => base.PortalComponent as StairsPortalComponent;

		public Slot TopSlot => RoutingSlots.Stairs_Top0;

		public Vector3 CauseEffectTargetPosition
		{
			get
			{
				// Targets the top slot when the selected actor stands at or above the stairs'
				// mid-height, and the bottom slot otherwise. For example, bottom y=0 and top y=3
				// give a midpoint of 1.5, so an actor at y=2 targets the top. With no selected
				// actor, the object's position is used.
				if (PlumbBob.SelectedActor != null)
				{
					Vector3 positionOfSlot = GetPositionOfSlot(RoutingSlots.Stairs_Top0);
					Vector3 positionOfSlot2 = GetPositionOfSlot(RoutingSlots.Stairs_Bottom0);
					return (PlumbBob.SelectedActor.Position.y >= ((positionOfSlot + positionOfSlot2) * 0.5f).y) ? positionOfSlot : positionOfSlot2;
				}
				return Position;
			}
		}

		public static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString("Gameplay/Objects/Stairs:" + name, parameters);
		}

		protected override void AddBuildBuyInteractions(List<InteractionDefinition> buildBuyInteractions)
		{
			buildBuyInteractions.Add(HideUnhide.Singleton);
			base.AddBuildBuyInteractions(buildBuyInteractions);
		}

		protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
		{
			debugInteractions.Add(HideUnhide.Singleton);
			base.AddDebugInteractions(debugInteractions);
		}

		public override void OnStartup()
		{
			// The portal component is added before SetHiddenState, which reaches StairsPortal to
			// add or remove portals.
			AddComponent<StairsPortalComponent>();
			SetHiddenFlags(HiddenFlags.Touch);
			SetHiddenState();
		}

		public override void OnLoad()
		{
			// After loading, all lane reservations are released. Hidden stairs lose their portals
			// directly, without SetHiddenState, so no reveal push or effect runs.
			PortalComponent portalComponent = base.PortalComponent;
			if (portalComponent != null)
			{
				portalComponent.FreeAllRoutingLanes();
				if (mIsHidden)
				{
					StairsPortal.RemovePortals();
				}
			}
		}

		public void OnAddTombObjectComponent(ITombObjectComponent tombObjectComponent)
		{
			tombObjectComponent.RegisterBehavior(ActivatedBehavior.Hide, OnHide);
			tombObjectComponent.RegisterBehavior(ActivatedBehavior.Unhide, OnUnhide);
		}

		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			bool result = base.ImportContent(resKeyTable, objIdTable, reader);
			// Reads the same key that ExportContent writes, defaulting to visible when it is
			// absent. The state is then applied to footprints, portals and the world.
			reader.ReadBool(3987050944u, out mIsHidden, false);
			SetHiddenState();
			return result;
		}

		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			bool result = base.ExportContent(resKeyTable, objIdTable, writer);
			writer.WriteBool(3987050944u, mIsHidden);
			return result;
		}

		public virtual void LoadWorldBuilderData()
		{
			// WorldBuilderData.Get fills mIsHidden by ref, and SetHiddenState then applies the
			// value the same way ImportContent does.
			WorldBuilderData.Get<bool>("Stairs", ObjectId, "mIsHidden", ref mIsHidden);
			SetHiddenState();
		}

		public void SaveWorldBuilderData()
		{
			WorldBuilderData.Set("Stairs", ObjectId, "mIsHidden", mIsHidden, false);
		}

		public override List<InteractionObjectPair> GetAllInteractionsForActor(IActor s)
		{
			return BuildInteractions(s, base.GetAllInteractionsForActor(s), ClimbStairs.Singleton);
		}

		public override bool HasAnyInteraction(IActor actor, ref InteractionInstanceParameters parameters)
		{
			if (TestInteractions(actor, ref parameters, ClimbStairs.Singleton))
			{
				return true;
			}
			return base.HasAnyInteraction(actor, ref parameters);
		}

		private static bool HasFreeLanes(IStairs stairs, Sim actor)
		{
			// Returns true at the first lane whose entry and exit slots are free, ignoring Sims
			// and passing no route options; IsLaneUnobstructed still adds the exit test. Without a
			// portal component it returns false.
			PortalComponent portalComponent = stairs.PortalComponent;
			if (portalComponent != null)
			{
				uint numLanes = portalComponent.GetNumLanes();
				for (uint num = 0u; num < numLanes; num++)
				{
					if (portalComponent.IsLaneUnobstructed(portalComponent.GetSlotsForLaneIndex(num), actor, false, (Route.RouteOption)0L))
					{
						return true;
					}
				}
			}
			return false;
		}

		public Slot[] GetSlotsForSide(bool isBottomSide)
		{
			string text = isBottomSide ? "_Bottom" : "_Top";
			uint numLanes = StairsPortal.GetNumLanes();
			Slot[] array = new Slot[numLanes];
			for (uint num = 0u; num < numLanes; num++)
			{
				array[num] = Slots.Hash("RoutingSlot_Stairs" + text + num);
			}
			return array;
		}

		/// <summary>
		/// For each slot, two points are added: one 0.2 behind the slot along its forward
		/// direction, then the slot itself. The stairs are set as the preferred portal. If planning
		/// fails, radial ranges up to radius 1 in a cone of angle π facing away from each slot are
		/// added with FollowRouting, and the route is planned again. The caller reads the outcome
		/// from PlanResult.
		/// </summary>
		private static void CreateRouteToSlots(IStairs stairs, Route route, Slot[] slots, CASAgeGenderFlags ageGenderSpecies)
		{
			route.SetPreferredPortal(stairs.ObjectId);
			foreach (Slot slot in slots)
			{
				Vector3 slotPosition = stairs.GetSlotPosition(slot, (uint)ageGenderSpecies, true);
				RouteDestinations.PointDestination pointDestination = new RouteDestinations.PointDestination();
				pointDestination.mPoint = slotPosition + stairs.GetForwardOfSlot(slot) * -0.2f;
				route.AddDestination(pointDestination);
				pointDestination = new RouteDestinations.PointDestination();
				pointDestination.mPoint = slotPosition;
				route.AddDestination(pointDestination);
			}
			if (!route.Plan().Succeeded())
			{
				foreach (Slot slot2 in slots)
				{
					route.SetOption(Route.RouteOption.FollowRouting, on: true);
					RouteDestinations.RadialRangeDestination radialRangeDestination = new RouteDestinations.RadialRangeDestination();
					radialRangeDestination.mCenterPoint = stairs.GetSlotPosition(slot2, (uint)ageGenderSpecies, true);
					radialRangeDestination.mConeVector = -stairs.GetForwardOfSlot(slot2);
					radialRangeDestination.mfConeAngle = (float)Math.PI;
					radialRangeDestination.mfMaxRadius = 1f;
					radialRangeDestination.mfMinRadius = 0f;
					radialRangeDestination.mfPreferredSpacing = 0.15f;
					route.AddDestination(radialRangeDestination);
				}
				route.Plan();
			}
		}

		public static bool RouteUpOrDownStairs(IStairs stairs, Sim actor)
		{
			// The public entry allows one retry.
			return RouteUpOrDownStairs(stairs, actor, shouldRetry: true);
		}

		private static bool RouteUpOrDownStairs(IStairs stairs, Sim actor, bool shouldRetry)
		{
			CASAgeGenderFlags ageGenderSpecies = actor.SimDescription.AgeGenderSpecies;
			Route route = actor.CreateRoute();
			CreateRouteToSlots(stairs, route, stairs.GetSlotsForSide(true), ageGenderSpecies);
			Route route2 = actor.CreateRoute();
			CreateRouteToSlots(stairs, route2, stairs.GetSlotsForSide(false), ageGenderSpecies);
			// The top-side route is the default. A Sim at the top slot's height gets the
			// bottom-side route, and so does any case where the bottom route is longer, meaning
			// the far side is the bottom. For example, bottom 10 and top 3 picks the bottom.
			Route route3 = route2;
			if (MathUtils.IsSimilar(actor.Position.y, stairs.GetSlotPosition(stairs.TopSlot).y))
			{
				route3 = route;
			}
			if (route.GetDistanceRemaining() > route2.GetDistanceRemaining())
			{
				route3 = route;
			}
			if (!route3.PlanResult.Succeeded())
			{
				actor.PlayRouteFailure();
				return false;
			}
			// On the retry pass, the Sim gives up if the chosen route still needs 2 or more
			// distance, instead of making a long second walk.
			if (!shouldRetry && route3.GetDistanceRemaining() >= 2f)
			{
				actor.PlayRouteFailure();
				return false;
			}
			if (actor.DoRoute(route3))
			{
				// The route can finish without crossing these stairs. That is detected through
				// OnPortalStop's record, and a retry is made once if a lane is free; otherwise the
				// failure reaction is played toward the stairs.
				if (actor.SimRoutingComponent.LastStairsUsedGuid != stairs.ObjectId)
				{
					if (shouldRetry && HasFreeLanes(stairs, actor))
					{
						return RouteUpOrDownStairs(stairs, actor, shouldRetry: false);
					}
					actor.PlayRouteFailure(stairs);
					return false;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// OnHide and OnUnhide only act when the state actually changes, play the sting sound, and
		/// return whether anything changed.
		/// </summary>
		private bool OnHide(Sim sim)
		{
			if (!mIsHidden)
			{
				SetHiddenState(hide: true);
				Audio.StartObjectSound(ObjectId, "sting_mystery", false);
				return true;
			}
			return false;
		}

		private bool OnUnhide(Sim sim)
		{
			if (mIsHidden)
			{
				SetHiddenState(hide: false);
				Audio.StartObjectSound(ObjectId, "sting_mystery", false);
				return true;
			}
			return false;
		}

		private void PlayRevealVisualEffect()
		{
			// Plays one effect per lane, placed at the horizontal midpoint of its bottom and top
			// slots, raised to the top slot's height and pointing from bottom to top.
			int num = GetRoutingSlots().Length / 2;
			for (int i = 0; i < num; i++)
			{
				VisualEffect visualEffect = VisualEffect.Create("ep1StairsReveal");
				Vector3 positionOfSlot = GetPositionOfSlot(Slots.Hash("RoutingSlot_Stairs_Bottom" + i.ToString()));
				Vector3 positionOfSlot2 = GetPositionOfSlot(Slots.Hash("RoutingSlot_Stairs_Top" + i.ToString()));
				Vector3 vector = (positionOfSlot + positionOfSlot2) * 0.5f;
				vector.y = positionOfSlot2.y;
				Vector3 direction = (positionOfSlot2 - positionOfSlot).Normalize();
				visualEffect.SetPosAndOrient(vector, direction, Vector3.UnitY);
				visualEffect.SubmitOneShotEffect();
			}
		}

		private bool PushSimsFromStairCover()
		{
			// Clears puddles and burn marks under the floor cover, then pushes Sims out of the
			// extents twice: once at the original heights and once flattened to the stairs'
			// height. The result is true only if both pushes succeed. Footprints disabled while
			// hidden are re-enabled.
			World.StairsGetFloorCoverExtents(ObjectId, out var min, out var max);
			IEnumerable<LotLocation> allLotLocations = Lot.GetAllLotLocations(min, max);
			foreach (LotLocation location in allLotLocations)
			{
				PuddleManager.RemovePuddle(LotCurrent.LotId, location);
				World.SetBurnt(LotCurrent.LotId, location, burnt: false);
			}
			bool result = PushSimsFromExtents(min, max);
			min.y = (max.y = base.Position.y);
			result &= PushSimsFromExtents(min, max);
			uint[] footprintNameHashes = GetFootprintNameHashes();
			foreach (uint instance in footprintNameHashes)
			{
				EnableFootprint(instance);
			}
			return result;
		}

		private bool PushSimsFromExtents(Vector3 min, Vector3 max)
		{
			return RoutingComponent.PushSimsOutOfRectStatic(null, new List<Sim>(), ref min, ref max, true, new InteractionPriority(InteractionPriorityLevel.High));
		}

		private void SetHiddenState()
		{
			SetHiddenState(mIsHidden);
		}

		public void SetHiddenState(bool hide)
		{
			// The reveal push and effect run only on a hidden-to-visible change, before mIsHidden
			// is updated. Showing otherwise only re-adds portals. Calling this with an unchanged
			// value still reapplies the portals, world stair state and tomb music.
			if (mIsHidden && !hide)
			{
				PushSimsFromStairCover();
				PlayRevealVisualEffect();
			}
			mIsHidden = hide;
			if (mIsHidden)
			{
				uint[] footprintNameHashes = GetFootprintNameHashes();
				foreach (uint instance in footprintNameHashes)
				{
					DisableFootprint(instance);
				}
				StairsPortal.RemovePortals();
			}
			else
			{
				StairsPortal.AddStairsPortals();
			}
			World.ChangeStairState(LotCurrent.LotId, ObjectId, mIsHidden);
			TombRoomManager.UpdateTombMusic();
		}

		public int GetAdjoiningRoom(int roomId)
		{
			// Any room that is not the bottom room maps to the bottom room, including a room that
			// touches neither end.
			int roomIdOfSlot = GetRoomIdOfSlot(RoutingSlots.Stairs_Bottom0);
			if (roomId == roomIdOfSlot)
			{
				return GetRoomIdOfSlot(RoutingSlots.Stairs_Top0);
			}
			return roomIdOfSlot;
		}

		public int[] GetRoomConnections()
		{
			return new int[2]
			{
				GetRoomIdOfSlot(RoutingSlots.Stairs_Bottom0),
				GetRoomIdOfSlot(RoutingSlots.Stairs_Top0)
			};
		}

		public Vector3[] GetPortalOpenings()
		{
			return new Vector3[2]
			{
				GetSlotPosition(RoutingSlots.Stairs_Bottom0),
				GetSlotPosition(RoutingSlots.Stairs_Top0)
			};
		}

		public PortalRestriction IsAllowedThrough(int srcRoomId, int destRoomId, Sim actor)
		{
			// Puppies, kittens, horses and wild animals are blocked, and so is anyone while the
			// stairs are hidden. A null actor is checked only against the hidden flag.
			if (actor != null && (actor.IsPuppy || actor.IsKitten || actor.IsHorse || actor.IsWildAnimal))
			{
				return PortalRestriction.DoorRestriction;
			}
			if (mIsHidden)
			{
				return PortalRestriction.DoorRestriction;
			}
			return PortalRestriction.None;
		}

		private static void OnStairsCompleted(ulong stairs, ulong follower, bool bSuccess)
		{
			// The ids arrive as raw values. The Sim is returned to its default pose if it still
			// exists, and the stairs' portal component is told to wake the task waiting in
			// OnPortalStart.
			Sim sim = new ObjectGuid(follower).ObjectFromId<Sim>();
			if (sim != null)
			{
				sim.StartDefaultPose();
			}
			Stairs stairsObject = new ObjectGuid(stairs).ObjectFromId<Stairs>();
			if (stairsObject != null && stairsObject.PortalComponent is StairsPortalComponent stairsPortalComponent)
			{
				stairsPortalComponent.HandleStairsCompleted(new ObjectGuid(follower), bSuccess);
			}
		}
	}
}
