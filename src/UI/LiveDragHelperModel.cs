/*
 * Gives live-mode drag and drop its game-side answers through a lazily created singleton. It turns
 * object guids from the scene window into game objects and decides whether they may be picked up,
 * placed, dropped on, sold or attached. PlaceWithHandTool attaches an object to the hand tool and
 * suspends the calling simulator task until a hand tool edit event reports finish, cancel or
 * delete; the nested helper's callback records that result and wakes the task. A static cache
 * holds the top dragged object until ClearCachedTopDraggedObject runs, which placement does on its
 * way out.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI;

namespace Sims3.Gameplay.UI
{
	public class LiveDragHelperModel : ILiveDragHelperModel
	{
		/// <summary>
		/// Separate flag so that a null top object can be cached too.
		/// </summary>
		private static bool sTopDraggedObjectCached;

		private static IGameObject sTopDraggedObjectCache;

		private static LiveDragHelperModel gSingleton;

		public static LiveDragHelperModel Singleton
		{
			get
			{
				if (gSingleton == null)
				{
					gSingleton = new LiveDragHelperModel();
				}
				return gSingleton;
			}
		}

		/// <summary>
		/// Must run in a simulator task that may sleep, since the helper calls CheckYieldingContext
		/// and then waits. Returns true only when the edit ended with kFinish.
		/// </summary>
		public bool PlaceWithHandTool(IGameObject obj, bool allowDelete, out World.eEditTypeHandTool editEndedType)
		{
			PlaceWithHandToolHelper placeWithHandToolHelper = new PlaceWithHandToolHelper();

			return placeWithHandToolHelper.PlaceObjectYield(obj, allowDelete, out editEndedType);
		}

		/// <summary>
		/// Hands the object held by the hand tool to the scene window, to be added to the target's
		/// inventory UI model. Fails when nothing is held, the target has no inventory component,
		/// there is no scene window, or the target refuses drag and drop.
		/// </summary>
		public bool RequestAddHandToolObjectToInventory(GameObject objectWithInventory)
		{
			IGameObject @object = GlobalFunctions.ConvertGuidToObject<IGameObject>(World.HandToolGetObjectHeld());
			InventoryComponent inventoryComponent = (objectWithInventory != null) ? objectWithInventory.InventoryComp : null;
			SceneMgrWindow sceneWindow = UIManager.GetSceneWindow();

			if (@object != null && inventoryComponent != null)
			{
				if (sceneWindow != null && objectWithInventory.HandToolAllowDragDropBase())
				{
					return sceneWindow.TryAddHandToolObjectsToInventory(inventoryComponent.InventoryUIModel);
				}
			}

			return false;
		}

		/// <summary>
		/// The scene window consumes the top dragged object, optionally removing it from the world,
		/// and the returned guid is mapped to a game object.
		/// </summary>
		public IGameObject ConsumeDraggedObjectsTopObject(bool removeFromWorld)
		{
			SceneMgrWindow sceneWindow = UIManager.GetSceneWindow();

			if (sceneWindow != null)
			{
				ObjectGuid inThisObject = sceneWindow.ConsumeDraggedObjectsTopObject(removeFromWorld);

				return GameObject.GetObject<IGameObject>(inThisObject);
			}

			return null;
		}

		public IGameObject TopDraggedObject
		{
			get
			{
				SceneMgrWindow sceneWindow = UIManager.GetSceneWindow();
				if (sceneWindow != null)
				{
					return GameObject.GetObject<IGameObject>(sceneWindow.TopDraggedObject);
				}

				return null;
			}
		}

		/// <summary>
		/// Reads TopDraggedObject once and keeps the result, even null, until
		/// ClearCachedTopDraggedObject runs, so the cache must be cleared before a new drag's
		/// object can be seen.
		/// </summary>
		public static IGameObject CachedTopDraggedObject
		{
			get
			{
				if (!sTopDraggedObjectCached)
				{
				    sTopDraggedObjectCached = true;
					sTopDraggedObjectCache = Singleton.TopDraggedObject;
				}
				return sTopDraggedObjectCache;
			}
		}

		public static int DraggedObjectsCount
		{
			get
			{
				SceneMgrWindow sceneWindow = UIManager.GetSceneWindow();
				if (sceneWindow != null)
				{
					return sceneWindow.DraggedObjectsCount;
				}

				return 0;
			}
		}

		public static void ClearCachedTopDraggedObject()
		{
			sTopDraggedObjectCached = false;
			sTopDraggedObjectCache = null;
		}

		public bool HandToolCanDropOnObject(ObjectGuid objGuid)
		{
			IGameObject @object = GameObject.GetObject<IGameObject>(objGuid);

			if (@object != null && @object.HandToolAllowDragDropBase())
			{
				return true;
			}

			return false;
		}

		public void HandToolDropOnObject(ObjectGuid objGuid)
		{
			IGameObject @object = GameObject.GetObject<IGameObject>(objGuid);
			if (@object != null)
			{
				@object.OnHandToolDragDropBase();
			}
		}

		/// <summary>
		/// Objects in a tomb or hidden room may be placed only for external requests. Otherwise the
		/// object's own placement check decides, and any message it writes to info is dropped.
		/// </summary>
		public bool HandToolCanPlace(ObjectGuid objGuid, bool external)
		{
			IGameObject @object = GameObject.GetObject<IGameObject>(objGuid);
			if (@object != null)
			{
				string info = null;
				if (external || (!TombRoomManager.IsObjectInATombOrHiddenRoom(@object)))
				{
					return @object.HandToolAllowPlacementBase(ref info);
				}
			}

			return false;
		}

		/// <summary>
		/// True while the owner of the object's inventory is moving to another lot.
		/// </summary>
		public bool IsInInventoryWhileInMove(IGameObject obj)
		{
			Inventory inventory = Inventory.ParentInventory(obj);

			return (inventory != null && inventory.Owner.MovingToOtherLot);
		}

		/// <summary>
		/// True when the inventory belongs to a Sim whose posture parameter is the car posture.
		/// </summary>
		public bool IsInInventoryWhileOwnerRidesCar(IGameObject obj)
		{
			Inventory inventory = Inventory.ParentInventory(obj);
			if (inventory != null)
			{
				Sim sim = inventory.Owner as Sim;
				if (sim != null && sim.Posture.GetSacsPostureParameter() == ScriptPosture.CarTitle)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Pickup needs an active lot and an object that is not a Sim and not in use. The object's
		/// lot must have no fire, and any inventory owner must not be moving or riding in a car.
		/// Unless the request is external, the object must also not be in a tomb or hidden room.
		/// The object's own check then decides.
		/// </summary>
		public bool HandToolCanPickupObject(ObjectGuid objGuid, bool external)
		{
			IGameObject @object = GameObject.GetObject<IGameObject>(objGuid);
			if ((@object != null) && (LotManager.ActiveLot != null) &&
				(!(@object is Sim) && (!@object.InUse)) && (!@object.LotCurrent.IsFireOnLot()) &&
				(!IsInInventoryWhileInMove(@object)) && (!IsInInventoryWhileOwnerRidesCar(@object)))
			{
					if (external || (!TombRoomManager.IsObjectInATombOrHiddenRoom(@object)))
					{
						return @object.HandToolAllowUserPickupBase();
					}
			}

			return false;
		}

		public void AddObjectToWorld(ObjectGuid objGuid)
		{
			IGameObject @object = GameObject.GetObject<IGameObject>(objGuid);
			if (@object != null)
			{
				@object.AddToWorld();
			}
		}

		/// <summary>
		/// Same steps as the world removal done for inventory adds: remove the object, then park it
		/// OutOfWorld.
		/// </summary>
		public void RemoveObjectFromWorld(ObjectGuid objGuid)
		{
			IGameObject @object = GameObject.GetObject<IGameObject>(objGuid);
			if (@object != null)
			{
				@object.RemoveFromWorld();
				@object.SetPosition(Vector3.OutOfWorld);
			}
		}

		/// <summary>
		/// Means being in any inventory, as found by Inventory.ParentInventory.
		/// </summary>
		public bool IsObjectInInventory(ObjectGuid objGuid)
		{
			IGameObject @object = GameObject.GetObject<IGameObject>(objGuid);

			return (@object != null) && (Inventory.ParentInventory(@object) != null);
		}

		/// <summary>
		/// Object hits count when the object's current lot is the active lot, and lot or terrain
		/// hits when the hit lot is the active lot. World and occlusion hits turn the world
		/// position into a lot and also count when no lot is there. Other hit types give false.
		/// </summary>
		public bool PickCurrentlyOnActiveLot(ScenePickArgs args)
		{
			GameObjectHit gameObjectHit = args.AsGameObjectHit();
			switch (gameObjectHit.mType)
			{
			    case GameObjectHitType.GameObject:
			    {
    				IGameObject @object = GameObject.GetObject<IGameObject>(new ObjectGuid(gameObjectHit.mId));
    				return (@object != null) && (@object.LotCurrent == LotManager.ActiveLot);
    			}
			    case GameObjectHitType.Lot:
			    case GameObjectHitType.Terrain:
			    {
    				Lot lot = LotManager.GetLot(gameObjectHit.mId);
    				return (lot != null) && (lot == LotManager.ActiveLot);
    			}
			    case GameObjectHitType.World:
			    case GameObjectHitType.Occlusion:
			    {
    				LotLocation outLotLoc = LotLocation.Invalid;
    				ulong lotLocation = World.GetLotLocation(args.mWorldPos, ref outLotLoc);
    				Lot lot2 = LotManager.GetLot(lotLocation);

    				return (lot2 == null) || (lot2 == LotManager.ActiveLot);
    			}
			    default:
					return false;
			}
		}

		/// <summary>
		/// Sells the slotted contents first, recursively, then the object itself. A TraitChip is
		/// sold with its own Value as the argument.
		/// </summary>
		public void SellObject(ObjectGuid objGuid)
		{
			IGameObject @object = GameObject.GetObject<IGameObject>(objGuid);
			if (@object != null)
			{
				Slot[] containmentSlots = @object.GetContainmentSlots();
				if (containmentSlots != null && containmentSlots.Length > 0)
				{
					foreach (Slot slot in containmentSlots)
					{
						IGameObject contained = @object.GetContainedObject(slot);
						if (contained != null)
						{
							SellObject(contained.ObjectId);
						}
					}
				}
				if (@object is TraitChip)
				{
					(@object as TraitChip).SellBase((@object as TraitChip).Value);
				}
				else
				{
					@object.SellBase();
				}
			}
		}

		public bool ObjectCurrentlySlotted(ObjectGuid objGuid)
		{
			IGameObject @object = GameObject.GetObject<IGameObject>(objGuid);

			return @object != null && @object.Parent != null;
		}

		/// <summary>
		/// Tests one bit of BuildCategoryFlags. Gives false when no GameObject is found for the
		/// guid.
		/// </summary>
		public bool ObjectIsRug(ObjectGuid objGuid)
		{
			GameObject @object = GameObject.GetObject<GameObject>(objGuid);

			return @object != null && (@object.BuildCategoryFlags & 0x1000u) != 0u;
		}

		public ObjectGuid HandToolGetObjectToAttach(ObjectGuid objGuid)
		{
			IGameObject @object = GameObject.GetObject<IGameObject>(objGuid);
			if (@object != null)
			{
				IGameObject iGameObject = @object.HandToolGetObjectToAttachBase();
				if (iGameObject != null)
				{
					return iGameObject.ObjectId;
				}
			}
			return ObjectGuid.InvalidObjectGuid;
		}

		/// <summary>
		/// A new helper is created for each call, so mTask and mEditEndedType belong to a single
		/// placement.
		/// </summary>
		private class PlaceWithHandToolHelper
		{
			private IGameObject mObjectToPlace;

			private ObjectGuid mTask;

			private World.eEditTypeHandTool mEditEndedType;

			public bool PlaceObjectYield(IGameObject obj, bool allowDelete, out World.eEditTypeHandTool editEndedType)
			{
				Simulator.CheckYieldingContext();
				UserToolUtils.OnClose();
				mObjectToPlace = obj;
				mTask = Simulator.CurrentTask;
				SceneMgrWindow sceneWindow = UIManager.GetSceneWindow();
				// If attaching fails, the result is kCancel and there is no wait.
				if (sceneWindow != null && sceneWindow.TryAttachToHandTool(obj.ObjectId, true))
				{
					UserToolUtils.ToolInputGeneric(UserToolUtils.ToolInputID.SetCapture, 0f, 0f, allowDelete ? 1 : 0, 0);
					Sim selectedActor = PlumbBob.SelectedActor;
					// The selected Sim is added to the object's reference list and the callback is
					// subscribed before the wait. The finally block undoes both however the wait
					// ends.
					try
					{
						obj.AddToReferenceList(selectedActor);
						World.OnHandToolEditCallback += WakeUpCallback;
						// The sleep duration is the largest int value, so in practice only
						// WakeUpCallback ends the wait.
						Simulator.Sleep(2147483647u);
					}
					finally
					{
						World.OnHandToolEditCallback -= WakeUpCallback;
						obj.RemoveFromReferenceList(selectedActor);
					}
				}
				else
				{
					mEditEndedType = World.eEditTypeHandTool.kCancel;
				}
				// Releases the state-startup delay set when the task was woken, then closes the
				// tool, clears the drag cache and sends input back to the game.
				InWorldSubState.UnDelayNextStateStartup();
				UserToolUtils.OnClose();
				ClearCachedTopDraggedObject();
				if (sceneWindow != null)
				{
					sceneWindow.StartForwardingEventsToGame();
				}
				editEndedType = mEditEndedType;

				return (mEditEndedType == World.eEditTypeHandTool.kFinish);
			}

			/// <summary>
			/// Edit events of other types return early without waking the task. Events that are not
			/// edit events skip the switch and still wake it. mTask is reset after the first wake,
			/// so later events cannot wake the task again.
			/// </summary>
			private void WakeUpCallback(object sender, World.HandToolEventArgs eventArgs)
			{
				World.HandToolEditEventArgs handToolEditEventArgs = eventArgs as World.HandToolEditEventArgs;
				if (handToolEditEventArgs != null)
				{
					switch (handToolEditEventArgs.EditType)
					{
					    case World.eEditTypeHandTool.kCancel:
					    case World.eEditTypeHandTool.kDelete:
					    case World.eEditTypeHandTool.kFinish:
							mEditEndedType = handToolEditEventArgs.EditType;
							break;
					    default:
							return;
					}
				}
				if (mTask.IsValid)
				{
					InWorldSubState.DelayNextStateStartup();
					Simulator.Wake(mTask);
					mTask = ObjectGuid.InvalidObjectGuid;
				}
			}
		}
	}
}
