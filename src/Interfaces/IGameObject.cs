/*
 * Sets out the common surface of a world object: worth, placement and room queries, lot ownership,
 * interaction lists, model and visual effects, component accessors, slot parenting, build/buy hand
 * tool hooks, cloning and a disposal event. Members split into read-only queries, commands that
 * change the object, and void On or Internal hooks that carry the state they concern. Many
 * interfaces beside it extend IGameObject and re-list its base interfaces, which C# treats as the
 * same inherited set, so an implementer satisfies them once.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IGameObject : IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		bool IsOnDivingFloor
		{
			get;
		}

		bool InUse
		{
			get;
		}

		int UseCount
		{
			get;
		}

		int Value
		{
			get;
		}

		int Cost
		{
			get;
		}

		/// <summary>
		/// Value and Cost are read-only here. This daily hook and InitialStoreDepreciation, which
		/// takes the purchase price, are the members on this contract named for changing worth.
		/// </summary>
		void AppreciateDepreciateDailyUpdate();

		void InitialStoreDepreciation(int purchasedPrice);

		SimQueue SimLine
		{
			get;
		}

		List<InteractionObjectPair> Interactions
		{
			get;
		}

		/// <summary>
		/// Log takes an explicit LogLevel, while the LogD, LogI, LogW and LogE variants after it
		/// take only a group and a message.
		/// </summary>
		void Log(LogLevel level, string group, string message);

		void LogD(string group, string message);

		void LogI(string group, string message);

		void LogW(string group, string message);

		void LogE(string group, string message);

		string GetObjectLocationInformation();

		Vector3 Position
		{
			get;
		}

		/// <summary>
		/// Several placement views are offered: Position, DisplayPosition and PositionOnFloor as
		/// Vector3, HeightAboveFloor as a float, and PositionXZ as a two-component Vector2.
		/// </summary>
		Vector3 DisplayPosition
		{
			get;
		}

		Vector3 PositionOnFloor
		{
			get;
		}

		float HeightAboveFloor
		{
			get;
		}

		Vector3 ForwardVector
		{
			get;
		}

		Vector3 UpVector
		{
			get;
		}

		Vector2 PositionXZ
		{
			get;
		}

		int Level
		{
			get;
		}

		int RoomId
		{
			get;
		}

		int StaleRoomId
		{
			get;
		}

		bool IsOutside
		{
			get;
		}

		bool IsOnRoof
		{
			get;
		}

		bool IsInHiddenResidentialRoom
		{
			get;
		}

		bool IsInPublicResidentialRoom
		{
			get;
		}

		bool IsServiceableBySim(Sim sim);

		bool MovingToOtherLot
		{
			get;
		}

		Lot LotCurrent
		{
			get;
		}

		float GetBlockingScore();

		/// <summary>
		/// InternalLotCurrent is a second Lot getter beside LotCurrent. The Internal-prefixed
		/// setters below take the new lot, level or room.
		/// </summary>
		Lot InternalLotCurrent
		{
			get;
		}

		void InternalOnSetLotCurrent(Lot lot);

		void InternalOnSetLevel(int level);

		/// <summary>
		/// Receives the new room and level together with the previous room and lot, so an
		/// implementer can compare old and new placement in one call.
		/// </summary>
		void InternalOnSetRoomAndLevel(int roomId, int level, int previousRoomId, Lot previousLot);

		void InternalOnVideoStopped();

		void InternalOnCameraFollowEnabled(bool enabled);

		void SetOwnerLot(Lot lot);

		Lot GetOwnerLot();

		/// <summary>
		/// The float overload takes only x and z, with no height, while the Vector3 overload takes
		/// a full position.
		/// </summary>
		void SetPosition(float x, float z);

		void SetPosition(Vector3 pos);

		void SetRotation(float angle);

		void SetForward(Vector3 forward);

		/// <summary>
		/// Paired hooks that bracket a move out of, and back into, a valid spatial configuration.
		/// </summary>
		void DoPreLeavingValidSpatialConfiguration();

		void DoPostReachingValidSpatialConfiguration();

		float GetDistanceToObject(IGameObject other);

		float GetDistanceToCameraTarget();

		bool IsObjectInFrontOfMe(IGameObject gameObject);

		float ObjectFacingMe(IGameObject gameObject);

		bool PointIsInVisionCone(Vector3 target);

		HiddenFlags GetHiddenFlags();

		void SetHiddenFlags(HiddenFlags hiddenFlags);

		/// <summary>
		/// AddToWorld and RemoveFromWorld sit beside the read-only InWorld and InInventory flags.
		/// </summary>
		void AddToWorld();

		void RemoveFromWorld();

		bool InWorld
		{
			get;
		}

		bool InInventory
		{
			get;
		}

		void AddFlags(GameObject.FlagField add);

		void RemoveFlags(GameObject.FlagField remove);

		bool PreTransition(InteractionInstance instance);

		/// <summary>
		/// Interaction lists come per category. Every one takes an IActor except the cheat list,
		/// which takes a Sim.
		/// </summary>
		List<InteractionObjectPair> GetAllInteractionsForActor(IActor a);

		List<InteractionObjectPair> GetAllDebugInteractionsForActor(IActor a);

		List<InteractionObjectPair> GetAllCheatInteractionsForActor(Sim s);

		List<InteractionObjectPair> GetAllInventoryInteractionsForActor(IActor a);

		List<InteractionObjectPair> GetAllBuildBuyInteractionsForActor(IActor s);

		/// <summary>
		/// InteractionInstanceParameters is passed by ref, so the implementer can change the
		/// caller's variable.
		/// </summary>
		bool HasAnyInteraction(IActor actor, ref InteractionInstanceParameters parameters);

		bool HasAnyInventoryInteraction(IActor activeActor, ref InteractionInstanceParameters parameters);

		/// <summary>
		/// Interactions can be switched off and on as a whole. InteractionsAreDisabled also takes
		/// the parameters by ref.
		/// </summary>
		void DisableInteractions();

		void EnableInteractions();

		bool InteractionsDisabled
		{
			get;
		}

		bool InteractionsAreDisabled(ref InteractionInstanceParameters parameters);

		IGameObject FindSlotted(Type type);

		/// <summary>
		/// Models can be set by name or by ResourceKey, or by index for modular objects.
		/// </summary>
		void SetModel(string modelName);

		void SetModel(ResourceKey modelKey);

		void SetModelForModularObject(int modelIndex);

		void SetGeometryState(string state);

		void PreloadMaterial(string materialSetName);

		void SetMaterial(string materialSetName);

		void SetOpacity(float opacity, float transitionTime);

		/// <summary>
		/// Transition variants take a starting value, one transition time and an ending value.
		/// SetColorTintTransition does the same with two red, green, blue triples.
		/// </summary>
		void SetOpacityTransition(float opacity1, float transitionTime, float opacity2);

		void FadeIn();

		void FadeIn(bool yield);

		void FadeOut();

		void FadeOut(bool yield);

		void SetColorTint(float red, float green, float blue, float transitionTime);

		void SetColorTintTransition(float red1, float green1, float blue1, float transitionTime, float red2, float green2, float blue2);

		void ResetBindPose();

		void ResetBindPoseWithRotation();

		void SetObjectToReset();

		/// <summary>
		/// Components are read-only getters. Five of them, Repairable, Cleanable, Sittable,
		/// ItemComp and InventoryComp, are paired with an Is or Has flag, and Inventory is a getter
		/// separate from InventoryComp.
		/// </summary>
		bool IsRepairable
		{
			get;
		}

		RepairableComponent Repairable
		{
			get;
		}

		bool IsCleanable
		{
			get;
		}

		CleanableComponent Cleanable
		{
			get;
		}

		bool IsSittable
		{
			get;
		}

		SittableComponent Sittable
		{
			get;
		}

		bool IsItem
		{
			get;
		}

		ItemComponent ItemComp
		{
			get;
		}

		bool HasInventory
		{
			get;
		}

		InventoryComponent InventoryComp
		{
			get;
		}

		RoutingComponent RoutingComponent
		{
			get;
		}

		Inventory Inventory
		{
			get;
		}

		PlantableComponent Plantable
		{
			get;
		}

		FertilizerComponent FertilizerComp
		{
			get;
		}

		NameComponent NameComponent
		{
			get;
		}

		PartComponent PartComponent
		{
			get;
		}

		PortalComponent PortalComponent
		{
			get;
		}

		HarvestableComponent HarvestableComponent
		{
			get;
		}

		UpgradableComponent UpgradableComponent
		{
			get;
		}

		ITombObjectComponent TombObjectComponent
		{
			get;
		}

		TreasureComponent TreasureComponent
		{
			get;
		}

		SandsOfUnderstandingComponent SandsOfUnderstandingComponent
		{
			get;
		}

		AdventureFXComponent AdventureFXComponent
		{
			get;
		}

		SculptureComponent SculptureComponent
		{
			get;
		}

		ObjectOwnerComponent ObjectOwnerComponent
		{
			get;
		}

		MaintenanceComponent MaintenenceComponent
		{
			get;
		}

		BoobyTrapComponent BoobyTrapComponent
		{
			get;
		}

		CatHuntingComponent CatHuntingComponent
		{
			get;
		}

		ResortStaffedObjectComponent ResortStaffedObjectComponent
		{
			get;
		}

		string AdventureKey
		{
			get;
		}

		IViewableBase GetViewable();

		/// <summary>
		/// Three Add/Remove pairs each take a Sim: a reference list, a routing reference list and a
		/// use list. IsActorUsingMe also takes a Sim.
		/// </summary>
		void AddToReferenceList(Sim actor);

		void RemoveFromReferenceList(Sim actor);

		void AddToRoutingReferenceList(Sim actor);

		void RemoveFromRoutingReferenceList(Sim actor);

		void AddToUseList(Sim a);

		void RemoveFromUseList(Sim a);

		bool IsActorUsingMe(Sim a);

		IGameObject Parent
		{
			get;
		}

		/// <summary>
		/// Six ParentToSlot overloads name the slot either as a Slot or as a uint. Some add a ref
		/// TransformParentingReturnCode for the caller to read, others an angle in radians, and all
		/// return bool.
		/// </summary>
		bool ParentToSlot(IGameObject objectWithSlot, Slot slotID);

		bool ParentToSlot(IGameObject objectWithSlot, Slot slotID, ref TransformParentingReturnCode returnCode);

		bool ParentToSlot(IGameObject objectWithSlot, uint slotID);

		bool ParentToSlot(IGameObject objectWithSlot, uint slotName, ref TransformParentingReturnCode returnCode);

		bool ParentToSlot(IGameObject objectWithSlot, Slot slotName, float angleInRadians);

		bool ParentToSlot(IGameObject objectWithSlot, uint slotName, float angleInRadians);

		bool UnParent();

		bool IsTransformDescendantOf(IGameObject obj);

		bool IsTransformAncestorOrDescendant(IGameObject obj);

		IGameObject GetTopMostTransformAncestor();

		Slot[] GetContainmentSlots();

		Slot[] GetRoutingSlots();

		Slot GetNearestRoutingSlot(Vector3 pos);

		Slot GetNearestContainmentSlot(Vector3 pos);

		Slot GetNearestUnusedContainmentSlot(Vector3 pos);

		/// <summary>
		/// The params array lets callers list candidate slots inline. The overload after it takes a
		/// Sim, an exit-slot flag and a plain array.
		/// </summary>
		Slot GetNearestSlot(Vector3 pos, params Slot[] slots);

		Slot GetNearestSlot(Sim s, bool isExitSlot, Vector3 pos, Slot[] slots);

		/// <summary>
		/// Slot lookups are offered for both Slot values and uint names. GetSlotPosition adds a
		/// form that takes an age-gender-species value and an exit-slot flag.
		/// </summary>
		bool IsSlotOccupied(Slot slotName);

		bool IsSlotOccupied(uint slotName);

		void SnapToSlot(IGameObject objectWithSlot, Slot slot);

		IGameObject GetContainedObject(Slot slotName);

		IGameObject GetContainedObject(uint slotName);

		Vector3 GetSlotPosition(uint slotName);

		Vector3 GetSlotPosition(Slot slotName);

		Vector3 GetSlotPosition(Slot slotName, uint ageGenderSpecies, bool isExitSlot);

		Matrix44 GetMatrixOfSlot(Slot slotName);

		Vector3 GetSideOfSlot(Slot slotName);

		Vector3 GetUpOfSlot(Slot slotName);

		Vector3 GetForwardOfSlot(Slot slotName);

		ulong ObjectGroupId
		{
			get;
		}

		CommodityInteractionMap CurrentCommodityInteractionMap
		{
			get;
		}

		/// <summary>
		/// Among the Base-suffixed hand tool members, the HandToolAllow ones return a bool or
		/// SlotPlacementCheckResults, HandToolGetObjectToAttachBase returns an object, and each
		/// OnHandTool member returns void.
		/// </summary>
		bool HandToolAllowIntersectionBase(IGameObject objectToIntersect, Matrix44 testMatrix, bool bThisObjectShifted);

		bool HandToolAllowUserPickupBase();

		/// <summary>
		/// The ref string lets the implementer pass an error text back to the caller.
		/// </summary>
		bool HandToolAllowPlacementBase(ref string errorStr);

		SlotPlacementCheckResults HandToolAllowPlacementInSlotBase(IGameObject objectToPlaceInSlot, Slot slot);

		bool HandToolChildAllowPlacementInSlotBase(IGameObject objectWithSlot, Slot slot);

		bool HandToolAllowDragDropBase();

		IGameObject HandToolGetObjectToAttachBase();

		void HandToolLetScriptRotateObjectBase();

		void HandToolLetScriptChangeModelBase(Vector3 testPos);

		void DisableHandToolUserPickup();

		void EnableHandToolUserPickup();

		void OnHandToolWallAdjacencyChangedBase(WallAdjacencyFlags flags);

		void OnHandToolMovementBase();

		void OnHandToolInvalidMovementBase();

		void OnHandToolPickupBase(ePickupTypeHandTool pickupType);

		void OnHandToolChildUnslottedBase(IGameObject objectRemovedFromSlot, Slot slot);

		void OnHandToolUnslottedBase(IGameObject objectSlottedInto, Slot slot);

		void OnHandToolPlacementOnTerrainBase();

		void OnHandToolDeletedBase();

		void OnHandToolHiddenBase();

		void OnHandToolMovementInSlotBase(IGameObject objectPlacedInSlot, Slot slot);

		void OnHandToolMovementFromSlotBase(IGameObject objectRemovedFromSlot, Slot slot);

		void OnHandToolChildSlottedBase(IGameObject objectPlacedInSlot, Slot slot);

		void OnHandToolPlacementInSlotBase(IGameObject objectSlottedInto, Slot slot);

		void OnHandToolRotatedBase();

		void OnHandToolPlacementValidityChangedBase(uint valid);

		void OnHandToolPlacementModeChangedBase(HandToolPlacementMode mode);

		bool DoesObjectHaveBuildBuyInteractionsBase();

		void ShowBuildBuyInteractionsBase();

		void OnHandToolDragDropBase();

		void OnHandToolUndoPlacedFailedBase();

		/// <summary>
		/// Selling is split into an action, a CanBeSold test that returns bool, and a notification.
		/// </summary>
		void SellBase();

		bool CanBeSoldBase();

		void NotifySellBase();

		bool IsOnHandTool
		{
			get;
		}

		void OnFootprintChanged(uint footprintNameHash, bool enabled);

		/// <summary>
		/// Clone takes no argument, while Copy and GetResourceKeyForClone both take the same
		/// movingOut flag.
		/// </summary>
		IGameObject Clone();

		IGameObject Copy(bool movingOut);

		/// <summary>
		/// Charred and Scratched are the only properties on this contract with setters.
		/// </summary>
		bool Charred
		{
			get;
			set;
		}

		bool Scratched
		{
			get;
			set;
		}

		bool IsLiveDraggingEnabled();

		bool StaysAfterEvict();

		string GetLocalizedName();

		string GetLocalizedNameForInventoryStack();

		int GetStackCapacity();

		LookAtTuning LookAtTuning
		{
			get;
		}

		/// <summary>
		/// IsBlocked and IsOrHasBeenBlocked are read alongside UpdateBlockTime, ClearBlockTime and
		/// GetBlockingScore above.
		/// </summary>
		bool IsBlocked
		{
			get;
		}

		bool IsOrHasBeenBlocked
		{
			get;
		}

		void UpdateBlockTime();

		void ClearBlockTime();

		ThumbnailKey GetThumbnailKey();

		ThumbnailKey GetThoughtBalloonThumbnailKey();

		float GetInUseAutonomyMultiplier(Sim actor);

		ResourceKey GetResourceKeyForClone(bool movingOut);

		/// <summary>
		/// Receives the previous lot, level and room id, matching the previous values passed to
		/// InternalOnSetRoomAndLevel.
		/// </summary>
		void LotChanged(Lot previousLot, int previousLevel, int previousRoomId);

		BoundingBox BoundingBox
		{
			get;
		}

		Matrix44 Transform
		{
			get;
		}

		bool StacksWith(IGameObject obj1);

		/// <summary>
		/// An interface event declares add and remove accessors, so subscribers attach and detach
		/// GameObject.ObjectDisposedEvent handlers with += and -=.
		/// </summary>
		event GameObject.ObjectDisposedEvent ObjectDisposed;
	}
}
