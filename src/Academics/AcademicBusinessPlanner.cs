/*
 * Implements a carryable Business lab object that a Sim can place from inventory, use to work on
 * or present a business plan, and then return to inventory. UseBusinessPlanner runs the session:
 * it waits in the object's line, routes to the object, plays a timed animation loop, sends tracker
 * events and grants career or academic experience. During a presentation, a reaction broadcaster
 * pushes WatchPresentation onto nearby Sims. Each watcher routes to a free spot at a set distance
 * that faces the planner, and watches until the object is no longer in use. The planning type
 * stored on the object ties these together: Run sets it, WatchPresentation.Test reads it and
 * Cleanup resets it to None.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Seating;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Academics
{
	/// <summary>
	/// Serves the Business degree as a lab object and behaves as a placeable inventory item whose
	/// open or closed state carries across successive uses.
	/// </summary>
	public class AcademicBusinessPlanner : GameObject, INonPurgeableFromNPCInventory, IPlaceableObject, IHasRouteRadius, ICarryableUseGenericSwipe, IAcademicLabObject, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		#region Tunable

		[Tunable]
		[TunableComment("Minimum distance a sim will stand away from the AcademicBusinessPlanner to watch.  0+ float")]
		private static float kMinWatchDistance = 3f;

		[Tunable]
		[TunableComment("Maximum distance a sim will stand away from the AcademicBusinessPlanner to watch.  0+ float")]
		private static float kMaxWatchDistance = 6f;

		[Tunable]
		[TunableComment("Range: Positive floats.  Description: Amount of Sim minutes a Sim will wait in line before timing out and exiting.")]
		public static float kTimeToWaitInLine = 15;
		#endregion

		public static uint sFootprintHash = ResourceUtils.HashString32("businessPlanner_ftp_pathingToggleShape");

		private static readonly string sLocalizationKey = "Gameplay/Objects/Academic/BusinessPlanner";

		/// <summary>
		/// Stays true between back-to-back uses so the Open and Close animations are skipped.
		/// DoReset clears it.
		/// </summary>
		private bool mPlannerIsOpen = false;

		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}

		public bool PlannerIsOpen
		{
			get
			{
				return this.mPlannerIsOpen;
			}
			set
			{
				this.mPlannerIsOpen = value;
			}
		}

		/// <summary>
		/// The queue Sims wait in for their turn at the planner. UseBusinessPlanner.Cleanup removes
		/// the actor from it.
		/// </summary>
		public SimQueue Line = new SimQueue(SimQueue.WaitLocation.HangAroundNearObject, 2);

		/// <summary>
		/// Holds the type of the session in progress so WatchPresentation.Test can offer watching
		/// only during presentations. It is None whenever no session is running.
		/// </summary>
		private AcademicBusinessPlanner.UseBusinessPlanner.BusinessPlanning mCurrentBusinessPlanningType = AcademicBusinessPlanner.UseBusinessPlanner.BusinessPlanning.None;

		#region Some CarryableObject Interactions (Place, PutInInventory)
		private bool mBeingPlaced = false;

		private bool mPlaced = false;

		public override void OnCreation()
		{
			base.OnCreation();
		}

		/// <summary>
		/// The item component is added before PlaceableObjectUtil.OnStartup, because that call is
		/// guarded on ItemComp being present. UseBusinessPlanner is registered both as an inventory
		/// and a world interaction, so it can start from either place.
		/// </summary>
		public override void OnStartup()
		{
			// Item component
			AddComponent<ItemComponent>(new object[]
			{
				ItemComponent.SimInventoryItem
			});
			base.AddFlags(Sims3.Gameplay.Abstracts.GameObject.FlagField.DoesNotStack);

			// Start-up 
			if (ItemComp != null)
			{
				Sims3.Gameplay.Abstracts.PlaceableObjectUtil.OnStartup(this);
			}

			// Inventory interactions
			base.AddInteraction(PutInInventory.Singleton);
			base.AddInteraction(WatchPresentation.Singleton);
			base.AddInventoryInteraction(IPlaceableObject_Place.Singleton);
			base.AddInventoryInteraction(UseBusinessPlanner.Singleton);

			// World interactions
			base.AddInteraction(UseBusinessPlanner.Singleton);

			base.OnStartup();
		}

		/// <summary>
		/// Clearing the open flag on reset makes the next use play the Open animation again.
		/// </summary>
		protected override void DoReset(Sims3.Gameplay.Abstracts.GameObject.ResetInformation resetInformation)
		{
			mPlannerIsOpen = false;
			base.DoReset(resetInformation);
		}

		public float CarryRouteToObjectRadius
		{
			get
			{
				return 0.5f;
			}
		}

		public SurfaceHeight SwipeHeight
		{
			get
			{
				return SurfaceHeight.Table;
			}
		}

		/// <summary>
		/// Only the Business degree counts, so any other degree is rejected here and by
		/// GetRandomLabInteractionForAssociatedDegree.
		/// </summary>
		public bool IsObjectValidForAssociatedDegree(AcademicDegreeNames degree)
		{
			return degree == AcademicDegreeNames.Business;
		}

		//
		// Summary:
		//     Gets the business interaction that will be launched by an NPC.
		//
		// Parameters:
		//   degree:
		//     The degree associated with this lab.
		//
		// Returns:
		//     A business-related interaction definition.
		//
		public InteractionDefinition GetRandomLabInteractionForAssociatedDegree(AcademicDegreeNames degree)
		{
			// Any other degree yields null, so callers get no lab interaction for non-Business
			// degrees.
			if (degree != AcademicDegreeNames.Business)
			{
				return null;
			}

			return UseBusinessPlanner.Singleton;
		}

		public string PlaceInteractionName
		{
			get
			{
				return LocalizeString("PlaceInteractionName", new object[0]);
			}
		}

		public bool CanBeStowedInWorld
		{
			get
			{
				return true;
			}
		}

		public bool BeingPlaced
		{
			get
			{
				return this.mBeingPlaced;
			}
			set
			{
				this.mBeingPlaced = value;
			}
		}

		public bool Placed
		{
			get
			{
				return this.mPlaced;
			}
			set
			{
				this.mPlaced = value;
			}
		}

		/// <summary>
		/// Stowing is refused while any Sim is using the object. HandToolAllowUserPickup applies
		/// the same rule before deferring to PlaceableObjectUtil.
		/// </summary>
		public virtual bool CanBePutInInventory
		{
			get
			{
				return this.ActorsUsingMe.Count == 0;
			}
		}

		public bool CanBePlacedOnOtherResidentialLots
		{
			get
			{
				return true;
			}
		}

		public virtual void PostPlacedBehavior(Sim actor)
		{
		}

		public override bool HandToolAllowUserPickup()
		{
			return this.ActorsUsingMe.Count == 0 && Sims3.Gameplay.Abstracts.PlaceableObjectUtil.HandToolAllowUserPickup(this);
		}

		public override bool HandToolAllowIntersection(IGameObject objectToIntersect, Matrix44 testMatrix, bool bThisObjectShifted)
		{
			return Sims3.Gameplay.Abstracts.PlaceableObjectUtil.HandToolAllowIntersection(objectToIntersect, testMatrix, bThisObjectShifted);
		}

		public override bool PackForMovingOverride()
		{
			return true;
		}

		public override bool ExportContent(Sims3.SimIFace.CustomContent.ResKeyTable resKeyTable, Sims3.SimIFace.CustomContent.ObjectIdTable objIdTable, Sims3.SimIFace.IPropertyStreamWriter writer)
		{
			return base.ExportContent(resKeyTable, objIdTable, writer);
		}

		public override bool ImportContent(Sims3.SimIFace.CustomContent.ResKeyTable resKeyTable, Sims3.SimIFace.CustomContent.ObjectIdTable objIdTable, Sims3.SimIFace.IPropertyStreamReader reader)
		{
			return base.ImportContent(resKeyTable, objIdTable, reader);
		}
		#endregion

		#region RouteToWatch Interaction (ControlsPanel)
		private static bool IsValidVector(Vector3 v)
		{
			return v != Vector3.Zero && v != Vector3.Invalid;
		}

		/// <summary>
		/// Normalizes both forward vectors and tests their product against zero, meaning the two
		/// objects face roughly opposite directions. For example, forwards (1,0,0) and (-1,0,0)
		/// give -1, which counts as facing, while two parallel forwards give 1, which does not.
		/// </summary>
		private static bool IsMutuallyFacing(IGameObject gameObject1, IGameObject gameObject2)
		{
			Vector3 direction;
			Vector3 forward;
			direction = gameObject1.ForwardVector.Normalize();
			forward = gameObject2.ForwardVector.Normalize();
			var dotProduct = direction * forward;
			return (dotProduct < 0f);
		}

		/// <summary>
		/// Validation callback for the nearby-location search. It carries the actor, target, jig
		/// and squared distance limits so each candidate point can be checked without square roots.
		/// </summary>
		public class ValidZoneHelper
		{
			private Sim mActor;
			private GameObject mTarget;
			private GameObject mJig;
			private float mMaximumUseDistanceSquared;
			private float mMinimumUseDistanceSquared;
			private bool mCheckForMutualFacing;

			private ValidZoneHelper() { }

			public ValidZoneHelper(Sim actor, GameObject target, GameObject jig, float maximumUseDistance, float minimumUseDistance, bool checkForMutualFacing)
				: this()
			{
				this.mActor = actor;
				this.mTarget = target;
				this.mJig = jig;
				this.mMaximumUseDistanceSquared = (maximumUseDistance * maximumUseDistance);
				this.mMinimumUseDistanceSquared = (minimumUseDistance * minimumUseDistance);
				this.mCheckForMutualFacing = checkForMutualFacing;
			}

			/// <summary>
			/// A candidate fails unless the jig lands on the target's lot, in a real room (not -1)
			/// that is the target's room, within the distance ring, with a line of sight to the
			/// target, and, when requested, facing the target. With the watch tunables 3 and 6 the
			/// ring is 9 to 36 squared units, so a point 4 units away (16) passes.
			/// </summary>
			public bool IsValidEmptyZonePosition(float watchPositionX, float watchPositionY, float watchPositionZ, float angle)
			{
				Vector3 watchPosition = new Vector3(watchPositionX, watchPositionY, watchPositionZ);

				if (!IsValidVector(watchPosition))
				{
					return false;
				}

				// The jig is moved to each candidate so that its RoomId and LotCurrent, and the
				// facing test, reflect that candidate.
				this.mJig.SetPosition(watchPosition);
				this.mJig.SetRotation(angle);

				int spaceRoomId = this.mJig.RoomId;
				if (this.mJig.LotCurrent != this.mTarget.LotCurrent || spaceRoomId == -1 || spaceRoomId != this.mTarget.RoomId)
				{
					return false;
				}

				Vector3 vectorFromTarget = watchPosition - this.mTarget.Position;
				float distanceFromTargetSquared = vectorFromTarget.LengthSqr();
				if (distanceFromTargetSquared > this.mMaximumUseDistanceSquared || distanceFromTargetSquared < this.mMinimumUseDistanceSquared)
				{
					return false;
				}

				if (!this.mActor.CouldSeeObject(this.mTarget, watchPosition))
				{
					return false;
				}

				return !mCheckForMutualFacing || IsMutuallyFacing(this.mJig, this.mTarget);
			}
		}

		/// <summary>
		/// Starts the jig at the target, facing away from the target's front, and searches nearby
		/// positions that face the object. On success the jig is left in the world at the chosen
		/// spot and returned through watchJig, and the Sim's route result is returned. On failure
		/// the jig is destroyed, route failure plays, watchJig stays null and the result is false.
		/// A null jig also yields false.
		/// </summary>
		private static bool RouteToEmptyZoneNearObject(GameObject target, Sim actor, SocialJigOnePerson jig, float maximumUseDistance, float minimumUseDistance, out IGameObject watchJig)
		{
			watchJig = null;

			Vector3 targetBack = -target.ForwardVector;
			float spawnAngle = (float)System.Math.PI / 2f;
			Vector3 goodLocation = Vector3.Invalid;
			Vector3 goodForward = Vector3.Invalid;

			// Create the route to watch spot.
			Sims3.SimIFace.Route route = actor.CreateRoute();
			RouteDestinations.PointDestination routeDestination = new RouteDestinations.PointDestination();

			bool foundGoodLocation = false;
			if (jig != null)
			{
				jig.RegisterParticipants(actor, null);
				jig.SetPosition(target.Position);
				jig.SetForward(targetBack);

				ValidZoneHelper callbackObject = new ValidZoneHelper(actor, target, jig, maximumUseDistance, minimumUseDistance, true);
				// When the search returns false, foundGoodLocation is set to true, and that flag
				// leads to the failure branch below.
				if (GlobalFunctions.FindGoodLocationNearbyAndFacingObject(jig, target, maximumUseDistance, spawnAngle, new ValidatePlacementDelegate(callbackObject.IsValidEmptyZonePosition), ref goodLocation, ref goodForward) == false)
				{
					foundGoodLocation = true;
				}
				callbackObject = null;

				routeDestination.mPoint = goodLocation;
				routeDestination.mFacingDirection = goodForward;

				if (foundGoodLocation)
				{
					actor.PlayRouteFailure();
					jig.Destroy();
					return false;
				}

				route.AddDestination(routeDestination);
				// The route ignores the jig so the marker standing at the destination does not
				// block the Sim's own path there.
				route.AddObjectToIgnoreForRoute(jig.ObjectId);
				route.Plan();

				watchJig = jig;
				watchJig.SetPosition(goodLocation);
				watchJig.SetForward(goodForward);
				watchJig.AddToWorld();
				// Hides the jig from selection and hover so the player cannot pick the marker
				// while the Sim routes.
				watchJig.SetHiddenFlags(HiddenFlags.SelectableAndHovered);

				return actor.DoRoute(route);
			}

			return false;
		}

		/// <summary>
		/// The jig exists only to find and reserve the watch spot during routing. It is destroyed
		/// afterwards whether or not the route succeeded. On failure watchJig is already null, so
		/// nothing is destroyed twice.
		/// </summary>
		public bool RouteToWatch(Sim watcher)
		{
			IGameObject watchJig;

			SocialJigOnePerson newJig = null;
			newJig = GlobalFunctions.CreateObjectOutOfWorld("SocialJigOnePerson") as SocialJigOnePerson;

			bool foundZone = RouteToEmptyZoneNearObject(this, watcher, newJig, kMaxWatchDistance, kMinWatchDistance, out watchJig);

			if (watchJig != null)
			{
				watchJig.Destroy();
			}

			if (!foundZone)
			{
				return false;
			}

			return true;
		}

		private sealed class WatchPresentation : Interaction<Sim, AcademicBusinessPlanner>
		{
			public static readonly InteractionDefinition Singleton = new WatchPresentation.Definition();

			private sealed class Definition : InteractionDefinition<Sim, AcademicBusinessPlanner, AcademicBusinessPlanner.WatchPresentation>
			{
				/// <summary>
				/// Sims already using the planner cannot watch it. Others can watch only while it
				/// is in use for a presentation.
				/// </summary>
				protected override bool Test(Sim a, AcademicBusinessPlanner target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.ActorsUsingMe.Contains(a))
					{
						return false;
					}

					return target.InUse && target.mCurrentBusinessPlanningType == AcademicBusinessPlanner.UseBusinessPlanner.BusinessPlanning.PresentBusinessPlan;
				}
			}

			/// <summary>
			/// The watcher first routes to a spot; if that fails the interaction ends before
			/// entering the state machine. The result is whether the watch loop ended normally.
			/// </summary>
			protected override bool Run()
			{
				if (!Target.RouteToWatch(Actor))
				{
					return false;
				}

				StandardEntry(false);

				EnterStateMachine("WatchPresentation", "Enter", "x");

				AnimateSim("WatchLoop");

				BeginCommodityUpdates();
				bool isLoopNormalExit = base.DoLoop(ExitReason.Default, new InteractionInstance.InsideLoopFunction(WatchLoop), null);
				EndCommodityUpdates(isLoopNormalExit);

				AnimateSim("Exit");

				StandardExit(false, false);

				return isLoopNormalExit;
			}

			/// <summary>
			/// Ends the watch as Finished once the presenter is done and the object is no longer in
			/// use.
			/// </summary>
			private void WatchLoop(Sims3.SimIFace.StateMachineClient smc, InteractionInstance.LoopData data)
			{
				if (!Target.InUse)
				{
					Actor.AddExitReason(ExitReason.Finished);
					return;
				}
			}
		}
		#endregion

		#region UseBusinessPlanner Interaction
		public sealed class UseBusinessPlanner : Interaction<Sim, AcademicBusinessPlanner>, IInteractionNameCanBeOverriden
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			private const string sLocalizationKey = "Gameplay/Objects/Academic/BusinessPlanner";

			[Tunable]
			[TunableComment("Present Business Plan broadcaster.")]
			private static ReactionBroadcasterParams kPresentationBroadcastParams = new ReactionBroadcasterParams();

			[Tunable]
			[TunableComment("The min length PresentBusinessPlan, in Sim minutes.")]
			private static float kMinPresentationLength = 40f;

			[Tunable]
			[TunableComment("The max length PresentBusinessPlan, in Sim minutes.")]
			private static float kMaxPresentationLength = 80f;

			[Tunable]
			[TunableComment("Career XP performance increase per PresentBusinessPlan.")]
			private static float kXPIncreasePerPresentation = 5f;

			[Tunable]
			[TunableComment("The min length Working on Business Plan, in Sim minutes.")]
			private static float kMinWorkLength = 40f;

			[Tunable]
			[TunableComment("The max length Working on Business Plan, in Sim minutes.")]
			private static float kMaxWorkLength = 80f;

			[Tunable]
			[TunableComment("Career XP performance increase per working on business plan.")]
			private static float kXPIncreasePerWorking = 10f;

			public enum BusinessPlanning
			{
				PresentBusinessPlan,
				WorkOnBusinessPlan,
				None
			}

			/// <summary>
			/// The shared Singleton keeps the usage None. AddInteractions replaces it with two
			/// concrete entries, present and work, each carrying its own usage type.
			/// </summary>
			private sealed class Definition : InteractionDefinition<Sim, AcademicBusinessPlanner, AcademicBusinessPlanner.UseBusinessPlanner>
			{
				public BusinessPlanning mUsageType = BusinessPlanning.None;

				public Definition()
				{
				}

				public Definition(BusinessPlanning type)
				{
					mUsageType = type;
				}

				/// <summary>
				/// Both variants are offered only while nobody is using the planner.
				/// </summary>
				protected override bool Test(Sim a, AcademicBusinessPlanner target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return !target.InUse;
				}

				public override string GetInteractionName(ref InteractionInstanceParameters parameters)
				{
					return GetAutonomousInteractionName();
				}

				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, AcademicBusinessPlanner target, List<InteractionObjectPair> results)
				{
					results.Add(new InteractionObjectPair(new Definition(BusinessPlanning.PresentBusinessPlan), iop.Target));

					results.Add(new InteractionObjectPair(new Definition(BusinessPlanning.WorkOnBusinessPlan), iop.Target));
				}

				/// <summary>
				/// The name follows the usage type: present, work, or the generic start-planning
				/// text for None.
				/// </summary>
				public string GetAutonomousInteractionName()
				{
					string result;
					if (this.mUsageType == BusinessPlanning.PresentBusinessPlan)
					{
						result = LocalizeString("PresentBusinessPlan", new object[0]);
					}
					else
					{
						if (this.mUsageType == BusinessPlanning.WorkOnBusinessPlan)
						{
							result = LocalizeString("WorkOnBusinessPlan", new object[0]);
						}
						else
						{
							result = LocalizeString("StartPlanning", new object[0]);
						}
					}
					return result;
				}
			}


			/// <summary>
			/// Starts as the generic planning text. Run replaces it with the name of the chosen
			/// usage and refreshes the caption.
			/// </summary>
			private string mOverrideInteractionName = LocalizeString("StartPlanning", new object[0]);

			private bool mRunFromInventory = false;

			private float mWaitTime = 0;

			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
			}

			/// <summary>
			/// Records that the run began from inventory, so Run takes the planner out first and
			/// fades it in.
			/// </summary>
			protected override bool RunFromInventory()
			{
				this.mRunFromInventory = true;
				return Run();
			}

			protected override bool Run()
			{
				Definition definition = InteractionDefinition as Definition;

				if (definition == null)
				{
					return false;
				}

				if (Autonomous && (definition.mUsageType == BusinessPlanning.None))
				{
					// Autonomous runs with no chosen usage pick one of the first two enum values,
					// present or work, so None is never picked here. The choice goes into a new
					// Definition for this run only, so the shared one keeps None.
					definition = new Definition((BusinessPlanning)RandomUtil.GetInt(0, 1));
				}

				IInteractionNameCanBeOverriden nameBearer = this;
				if (nameBearer != null)
				{
					nameBearer.SetInteractionName(definition.GetAutonomousInteractionName());
					base.UpdateCaption = true;
				}

				// Tracks whether this run pulled the planner out of the inventory, so the failure
				// paths put it back only in that case.
				bool takenFromInventory = false;
				if (mRunFromInventory && Actor.Inventory.Contains(Target))
				{

					FindGoodLocationBooleans inventoryFindFlags = (FindGoodLocationBooleans)20;
					World.FindGoodLocationParams findParams = new World.FindGoodLocationParams(Actor.Position, inventoryFindFlags);
					Vector3 goodPosition;
					Vector3 goodFacing;
					bool foundGoodPos = GlobalFunctions.FindGoodLocation(Target, findParams, out goodPosition, out goodFacing);

					if (!foundGoodPos)
					{
						return false;
					}

					Actor.Inventory.TryToRemove(Target);
					takenFromInventory = true;
					// The planner is placed at the found spot fully transparent. It fades in
					// later, after the Sim reaches it and plays the swipe animation.
					Target.SetPosition(goodPosition);
					Target.SetForward(goodFacing);
					Target.AddToWorld();
					Target.SetOpacity(0f, 0f);
				}

				// If the sim times out in line, the planner goes back into the sim's inventory
				// only when it was just taken out above.
				if (!Target.Line.WaitForTurn(this, SimQueue.WaitBehavior.CutAheadOfLowerPrioritySims, ExitReason.Default, AcademicBusinessPlanner.kTimeToWaitInLine))
				{
					// Only a planner that this run took out is put back. A planner already in the
					// world stays where it is.
					if (takenFromInventory)
					{
						Actor.Inventory.TryToAdd(Target);
					}
					return false;
				}

				if (!Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_0))
				{
					if (takenFromInventory)
					{
						Actor.Inventory.TryToAdd(Target);
					}
					return false;
				}

				StandardEntry();

				Target.EnableFootprintAndPushSims(sFootprintHash, Actor);

				if (mRunFromInventory)
				{
					Actor.PlaySoloAnimation("a2o_object_genericSwipe_x", true);
					Target.SetOpacityTransition(0f, 1f, 1f);
				}

				#region EnterStateMachine

				this.AcquireStateMachine("BusinessPlanner");
				this.SetActor("x", Actor);
				this.SetActor("planner", Target);
				List<AcademicDegreeNames> academicDegree = new List<AcademicDegreeNames>();
				academicDegree.Add(AcademicDegreeNames.Business);
				BeginCommodityUpdatesAccountingForAcademicPerformance(academicDegree);
				// Publishes the session type before any animation, so nearby Sims reached by the
				// broadcaster see it as a presentation in WatchPresentation.Test.
				Target.mCurrentBusinessPlanningType = definition.mUsageType;

				this.mCurrentStateMachine.EnterState("x", "Enter");

				if (!Target.PlannerIsOpen)
				{
					AnimateSim("Open");
					Target.PlannerIsOpen = true;
				}

				float xp = 0f;

				ReactionBroadcaster broadcaster = null;

				// Any usage other than WorkOnBusinessPlan takes the practice branch. For example,
				// working lasts a random 40 to 80 minutes and yields 10 experience, while
				// presenting lasts the same range, yields 5, and starts the watch broadcaster.
				if (definition.mUsageType == BusinessPlanning.WorkOnBusinessPlan)
				{
					AnimateSim("Work");
					mWaitTime = RandomUtil.GetFloat(AcademicBusinessPlanner.UseBusinessPlanner.kMinWorkLength, AcademicBusinessPlanner.UseBusinessPlanner.kMaxWorkLength);
					xp = AcademicBusinessPlanner.UseBusinessPlanner.kXPIncreasePerWorking;
				}
				else
				{
					AnimateSim("Practice");
					mWaitTime = RandomUtil.GetFloat(AcademicBusinessPlanner.UseBusinessPlanner.kMinPresentationLength, AcademicBusinessPlanner.UseBusinessPlanner.kMaxPresentationLength);
					xp = AcademicBusinessPlanner.UseBusinessPlanner.kXPIncreasePerPresentation;
					broadcaster = new ReactionBroadcaster(Target, kPresentationBroadcastParams, BroadcastCallback);
				}

				DoTimedLoop(mWaitTime, ExitReason.Default);

				// Looks for another UseBusinessPlanner queued after this one. If one is found the
				// planner is left open, so the next run skips Open and this run skips Close and
				// the return to inventory.
				bool sleeping = false;
				foreach (InteractionInstance instance in Actor.InteractionQueue.InteractionList)
				{
					if (instance != this && instance is UseBusinessPlanner)
					{
						sleeping = true;
						break;
					}
				}

				if (!sleeping && Target.PlannerIsOpen)
				{
					AnimateSim("Close");
					Target.PlannerIsOpen = false;
				}

				AnimateSim("Exit");

				Target.DisableFootprint(AcademicBusinessPlanner.sFootprintHash);

				EndCommodityUpdates(true);
				StandardExit();

				// Tracker events fire only when the run was not canceled, and only for the two
				// concrete usage types.
				if (!Actor.HasExitReason(ExitReason.Canceled))
				{
					if (definition.mUsageType == BusinessPlanning.PresentBusinessPlan)
					{
						EventTracker.SendEvent(EventTypeId.kPresentedBusinessPlan, Actor, Target.LotCurrent);
					}
					else if (definition.mUsageType == BusinessPlanning.WorkOnBusinessPlan)
					{
						EventTracker.SendEvent(EventTypeId.kWorkedOnBusinessPlan, Actor, Target.LotCurrent);
					}
				}

				// The broadcaster is ended and disposed only after the loop and exit, so watchers
				// keep being recruited for the whole presentation.
				if (broadcaster != null)
				{
					broadcaster.EndBroadcast();
					broadcaster.Dispose();
					broadcaster = null;
				}
				#endregion

				#region Update Career/Degree
				// Outside the university world, the experience goes to a Business career. Inside
				// it, the experience goes to an academic career whose degree is Business. Any
				// other Sim gets nothing, but the run still returns true.
				float xpAmount = xp;

				if (!GameUtils.IsUniversityWorld())
				{
					Business business = Actor.OccupationAsCareer as Business;

					if (business != null)
					{
						business.UpdatePerformanceOrExperience(xpAmount);
					}
				}
				else
				{
					AcademicCareer academicCareer = Actor.OccupationAsAcademicCareer;

					if (academicCareer != null && (academicCareer.DegreeInformation != null && academicCareer.DegreeInformation.AcademicDegreeName == AcademicDegreeNames.Business))
					{
						academicCareer.UpdatePerformanceOrExperience(xpAmount);
					}
				}
				#endregion

				#region Put back in inventory
				// The planner goes back into the inventory only when it was closed above. After a
				// short wait, the swipe plays and it is added, unless it is already there.
				if (!Target.PlannerIsOpen)
				{
					Actor.WaitForExitReason(2f, ExitReason.Default);

					if (!Actor.Inventory.Contains((IGameObject)Target))
					{
						Actor.PlaySoloAnimation("a2o_object_genericSwipe_x", true);
						Actor.Inventory.TryToAdd((IGameObject)Target);
					}
				}
				#endregion

				return true;
			}

			/// <summary>
			/// Runs on every exit, including failures and cancels. It disables the footprint,
			/// clears the session type so WatchPresentation stops being offered, and frees the
			/// Sim's place in the line.
			/// </summary>
			public override void Cleanup()
			{
				Target.DisableFootprint(AcademicBusinessPlanner.sFootprintHash);
				Target.mCurrentBusinessPlanningType = BusinessPlanning.None;
				Target.Line.RemoveFromQueue(Actor);
				base.Cleanup();
			}

			/// <summary>
			/// Queues a watch as the next interaction for each reached Sim other than the presenter
			/// that has none yet. The watch uses the presenter's priority, autonomy and cancel
			/// setting.
			/// </summary>
			private void BroadcastCallback(Sim s, ReactionBroadcaster broadcaster)
			{
				if (s != null && s.InteractionQueue != null && s != Actor && !s.InteractionQueue.HasInteractionOfType(WatchPresentation.Singleton))
				{
					InteractionInstance interaction = WatchPresentation.Singleton.CreateInstance(Target, s, GetPriority(), Autonomous, CancellableByPlayer);
					s.InteractionQueue.AddNext(interaction);
				}
			}

			/// <summary>
			/// Returns the name set through SetInteractionName rather than the definition's name,
			/// so the caption shows the chosen usage.
			/// </summary>
			public override string GetInteractionName()
			{
				return mOverrideInteractionName;
			}

			public void SetInteractionName(string interactionName)
			{
				mOverrideInteractionName = interactionName;
			}
		}
		#endregion
	}
}
