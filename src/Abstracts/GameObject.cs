/*
 * Base class for script-driven world objects, wrapping engine calls keyed by this object's
 * ObjectId to read and set its position, transform, model, material, opacity and footprint. A
 * shared static list records one-shot functions started for an object, keyed by the object's id,
 * so they can be destroyed when that object resets or is disposed, or dropped when they finish.
 * Object state bits live in the mFlags bitfield and are changed only through AddFlags, RemoveFlags
 * and SetFlags. Catalog data comes from a BuildBuyProduct that is looked up once and then cached.
 * Fades and opacity go through TombRoomManager, and footprints are enabled only after nearby Sims
 * have been pushed out of the way.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;

namespace Sims3.Gameplay.Abstracts
{
	[Persistable]
	public abstract partial class GameObject : ScriptObject, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent, ITooltippable, IDisposable, IAlarmOwner
	{
		/// <summary>
		/// Same prefix LocalizeString builds, followed by a colon and the entry name.
		/// </summary>
		private const string sLocalizationKey = "Gameplay/Abstracts/GameObject";

		/// <summary>
		/// Flags a new object starts with: in the world and in use.
		/// </summary>
		private const GameObject.FlagField kDefaultFlags = GameObject.FlagField.InWorld | GameObject.FlagField.IsUsed;

		/// <summary>
		/// Same value that the EnableFootprintAndPushSims overloads pass as their default footprint
		/// extension.
		/// </summary>
		public const float kSimRadius = 0.123f;

		public const float kSimPlusPetRadius = 0.987f;

		private const int kMaximumStackHeight = 16;

		private const uint kHashObjects = 1695690031U;

		private const uint kValueModifierKey = 111236096U;

		private const uint kPurchasedPriceKey = 111236097U;

		private const uint kFlagField = 122466359U;

		private const uint kDynamicComponents = 128718515U;

		private const int kMaxSubPaths = 20;

		private const int kMaxFailPaths = 10;

		private static bool sDebugTooltipString;

		private static List<GameObject> sNewPurchases;

		private static Dictionary<GameObject, GameObject> sObjectsPickedUpInBuildBuy;

		private static AlarmHandle sAppreciationDepreciationAlarm;

		[Persistable(false)]
		protected Lot mLotCurrent;

		/// <summary>
		/// Not saved with the game, so it starts out false again after a load.
		/// </summary>
		[Persistable(false)]
		private bool mbInited;

		[Persistable(false)]
		private List<InteractionObjectPair> mInteractions;

		[Persistable(false)]
		private BuildBuyProduct mProduct;

		/// <summary>
		/// Set on the first Product read so the catalog lookup runs only once, even when it finds
		/// no product.
		/// </summary>
		[Persistable(false)]
		private bool mbProductInited;

		protected Lot mOwnerLot;

		private int mValueModifier;

		/// <summary>
		/// Sims currently routing to this object. Created on the first add and may be null;
		/// GetInUseAutonomyMultiplier reads it.
		/// </summary>
		private List<Sim> mRoutingReferenceList;

		[Persistable(false)]
		protected CommodityInteractionMap mCurrentCommodityInteractionMap;

		private List<ObjectComponent> mObjComponents;

		public GameObject.FootprintChangedDelegate OnFootprintChangedCallback;

		public readonly ItemTestFunction TypeCompareDelegate;

		public int mHandToolUserPickupRequestCount;

		private GameObject.ObjectDisposedEvent mObjectDisposedEvent;

		private static GameObject sLastHoverTarget;

		private long mLastBlocked;

		private static string LocalizeString(string name, params object[] parameters)
		{
			// For example, name "Foo" becomes the key "Gameplay/Abstracts/GameObject:Foo".
			return Localization.LocalizeString("Gameplay/Abstracts/GameObject:" + name, parameters);
		}

		public void StartOneShotFunction(Function f, OneShotFunctionDisposeFlag disposeFlags)
		{
			// Registers the function with the simulator, then records its handle with this
			// object's id and the dispose flags so reset or dispose cleanup can find it later.
			ObjectGuid objectGuid = Simulator.AddObject(new OneShotFunction(f));
			OneShotFunctionData item = new OneShotFunctionData
			{
				sourceObjectID = base.ObjectId,
				oneShotFunctionHandle = objectGuid,
				disposeFlags = disposeFlags
			};
			GameObject.sOneShotFunctionList.Add(item);
		}

		public void StartOneShotFunctionTask(Function f, OneShotFunctionDisposeFlag disposeFlags)
		{
			ObjectGuid objectGuid = Simulator.AddObject(new OneShotFunctionTask(f));
			OneShotFunctionData item = new OneShotFunctionData
			{
				sourceObjectID = base.ObjectId,
				oneShotFunctionHandle = objectGuid,
				disposeFlags = disposeFlags
			};
			GameObject.sOneShotFunctionList.Add(item);
		}

		/// <summary>
		/// Records a handle the caller already created, so reset or dispose cleanup of this object
		/// covers it too.
		/// </summary>
		public void AddOneShotFunction(ObjectGuid oneShotHandle, OneShotFunctionDisposeFlag disposeFlags)
		{
			OneShotFunctionData item = new OneShotFunctionData
			{
				sourceObjectID = base.ObjectId,
				oneShotFunctionHandle = oneShotHandle,
				disposeFlags = disposeFlags
			};
			GameObject.sOneShotFunctionList.Add(item);
		}

		private static void RemoveOneShotFunctionOnReset(ObjectGuid sourceObject)
		{
			// The index advances only when nothing is removed, because a removal shifts the next
			// entry into slot i.
			int i = 0;
			while (i < GameObject.sOneShotFunctionList.Count)
			{
				OneShotFunctionData oneShotFunctionData = GameObject.sOneShotFunctionList[i];
				// Only entries that carry the OnReset bit are torn down here; other entries for
				// the same object stay until dispose.
				if (oneShotFunctionData.sourceObjectID == sourceObject && (oneShotFunctionData.disposeFlags & OneShotFunctionDisposeFlag.OnReset) == OneShotFunctionDisposeFlag.OnReset)
				{
					GameObject.sOneShotFunctionList.Remove(oneShotFunctionData);
					// The entry is taken off the list before its simulator object is destroyed.
					Simulator.DestroyObject(oneShotFunctionData.oneShotFunctionHandle);
				}
				else
				{
					i++;
				}
			}
		}

		private static void RemoveOneShotFunctionOnDispose(ObjectGuid sourceObject)
		{
			int i = 0;
			while (i < GameObject.sOneShotFunctionList.Count)
			{
				OneShotFunctionData oneShotFunctionData = GameObject.sOneShotFunctionList[i];
				// Dispose ignores the flags and destroys every one-shot this object started.
				if (oneShotFunctionData.sourceObjectID == sourceObject)
				{
					GameObject.sOneShotFunctionList.Remove(oneShotFunctionData);
					Simulator.DestroyObject(oneShotFunctionData.oneShotFunctionHandle);
				}
				else
				{
					i++;
				}
			}
		}

		/// <summary>
		/// Drops only the first entry with this handle and does not destroy the simulator object,
		/// since the function has already finished.
		/// </summary>
		public static void RemoveOneShotFunctionOnFinish(ObjectGuid oneShotFunctionHandle)
		{
			for (int i = 0; i < GameObject.sOneShotFunctionList.Count; i++)
			{
				OneShotFunctionData oneShotFunctionData = GameObject.sOneShotFunctionList[i];
				if (oneShotFunctionData.oneShotFunctionHandle == oneShotFunctionHandle)
				{
					GameObject.sOneShotFunctionList.Remove(oneShotFunctionData);
					return;
				}
			}
		}

		public bool IsOneShotValidForThisObject(ObjectGuid oneShotHandle)
		{
			foreach (GameObject.OneShotFunctionData oneShotFunctionData in GameObject.sOneShotFunctionList)
			{
				// The handle must be in the list and also belong to this object; a handle started
				// by another object gives false.
				if (oneShotFunctionData.oneShotFunctionHandle == oneShotHandle && base.ObjectId == oneShotFunctionData.sourceObjectID)
				{
					return true;
				}
			}
			return false;
		}

		public void AddToRoutingReferenceList(Sim actor)
		{
			if (this.mRoutingReferenceList == null)
			{
				this.mRoutingReferenceList = new List<Sim>();
			}
			this.mRoutingReferenceList.Add(actor);
		}

		public void RemoveFromRoutingReferenceList(Sim actor)
		{
			if (this.mRoutingReferenceList != null)
			{
				this.mRoutingReferenceList.Remove(actor);
			}
		}

		public List<Sim> RoutingReferenceList
		{
			get
			{
				return this.mRoutingReferenceList;
			}
		}

		/// <summary>
		/// Turns the saved HiddenFlags bitmask into the three matching FlagField bits. Any other
		/// hidden bits in the saved value are dropped.
		/// </summary>
		[LoadField("mHiddenFlags")]
		private void LoadFieldHiddenFlags(Sims3.SimIFace.HiddenFlags value)
		{
			this.SetFlags(GameObject.FlagField.HiddenFlagsFootprint, (value & Sims3.SimIFace.HiddenFlags.Footprint) != 0);
			this.SetFlags(GameObject.FlagField.HiddenFlagsModel, (value & Sims3.SimIFace.HiddenFlags.Model) != 0);
			this.SetFlags(GameObject.FlagField.HiddenFlagsDarkLot, (value & Sims3.SimIFace.HiddenFlags.DarkLot) != 0);
		}

		[LoadField("mbMovingToOtherLot")]
		private void LoadFieldMovingToOtherLot(bool value)
		{
			this.MovingToOtherLot = value;
		}

		private bool HasFlags(GameObject.FlagField test)
		{
			// True only when every bit in test is set. For example, with test = A|B and only A
			// set, the masked value A is not equal to A|B, so the result is false.
			return (ushort)(this.mFlags & test) == (ushort)test;
		}

		public void AddFlags(GameObject.FlagField add)
		{
			this.mFlags |= add;
		}

		public void RemoveFlags(GameObject.FlagField remove)
		{
			this.mFlags &= ~remove;
		}

		/// <summary>
		/// Lets a caller pass a bool rather than choosing between AddFlags and RemoveFlags.
		/// </summary>
		public void SetFlags(GameObject.FlagField flags, bool add)
		{
			if (add)
			{
				this.mFlags |= flags;
				return;
			}
			this.mFlags &= ~flags;
		}

		public virtual GameObject.EnvironmentMotive EnvironmentTuning
		{
			get
			{
				return GameObject.kEnvironmentTuning;
			}
		}

		public virtual LookAtTuning LookAtTuning
		{
			get
			{
				return GameObject.sBaseLookAtTuning;
			}
		}

		public static float RouteSpeed
		{
			get
			{
				return GameObject.kRouteSpeed;
			}
		}

		public bool IsOnDivingFloor
		{
			get
			{
				// Only level 0 of a diving lot counts; a null current lot gives false.
				return this.Level == 0 && this.LotCurrent != null && this.LotCurrent.IsDivingLot;
			}
		}

		public virtual float KleptoRespawnTimeDays
		{
			get
			{
				return GameObject.kKleptoRespawnTimeDays;
			}
		}

		/// <summary>
		/// Created empty on first access, so callers never get null.
		/// </summary>
		public List<InteractionObjectPair> Interactions
		{
			get
			{
				if (this.mInteractions == null)
				{
					this.mInteractions = new List<InteractionObjectPair>();
				}
				return this.mInteractions;
			}
		}

		public virtual Vector3 DisplayPosition
		{
			get
			{
				return Sims3.SimIFace.Objects.GetDisplayPosition(base.ObjectId);
			}
		}

		public virtual Vector3 Position
		{
			get
			{
				return Sims3.SimIFace.Objects.GetPosition(base.ObjectId);
			}
		}

		public Vector2 PositionXZ
		{
			get
			{
				Vector3 position = this.Position;
				return new Vector2(position.x, position.z);
			}
		}

		public virtual Vector3 PositionOnFloor
		{
			get
			{
				Vector3 position = this.Position;
				// Sentinel positions are returned as they are, so subtracting the height cannot
				// turn them into what looks like a real point.
				if (position != Vector3.OutOfWorld && position != Vector3.Empty && position != Vector3.Invalid)
				{
					position.y -= this.HeightAboveFloor;
				}
				return position;
			}
		}

		public float HeightAboveFloor
		{
			get
			{
				return Sims3.SimIFace.Objects.GetHeightAboveFloor(base.ObjectId);
			}
		}

		public Vector3 ForwardVector
		{
			get
			{
				return Sims3.SimIFace.Objects.GetForward(base.ObjectId);
			}
		}

		public Vector3 UpVector
		{
			get
			{
				Matrix44 transform = Sims3.SimIFace.Objects.GetTransform(base.ObjectId);
				// Up and side directions come from the rows of the world transform; ForwardVector
				// asks the engine directly.
				return transform.up.V3;
			}
		}

		public Vector3 SideVector
		{
			get
			{
				Matrix44 transform = Sims3.SimIFace.Objects.GetTransform(base.ObjectId);
				return transform.right.V3;
			}
		}

		public Vector3 Dimensions
		{
			get
			{
				BoundingBox boundingBox = Sims3.SimIFace.Objects.GetBoundingBox(base.ObjectId);
				// Extent along each axis; for example, min (0,0,0) and max (2,1,1) give (2,1,1).
				return boundingBox.max - boundingBox.min;
			}
		}

		public BoundingBox BoundingBox
		{
			get
			{
				return Sims3.SimIFace.Objects.GetBoundingBox(base.ObjectId);
			}
		}

		public Matrix44 Transform
		{
			get
			{
				return Sims3.SimIFace.Objects.GetTransform(base.ObjectId);
			}
			set
			{
				Sims3.SimIFace.Objects.SetTransform(base.ObjectId, value);
			}
		}

		public int Level
		{
			get
			{
				return this.mLevel;
			}
		}

		/// <summary>
		/// Returns the same cached mRoomId as RoomId.
		/// </summary>
		public int StaleRoomId
		{
			get
			{
				return this.mRoomId;
			}
		}

		public int RoomId
		{
			get
			{
				return this.mRoomId;
			}
		}

		public int GetRoomId()
		{
			return RoomId;
		}

		public int GetRoomId(eRoomDefinition roomDef)
		{
			// Unlike RoomId, this asks the world for the room at the current position under the
			// given room definition.
			return Sims3.SimIFace.World.GetRoomId(this.Position, roomDef);
		}

		public Lot LotCurrent
		{
			get
			{
				GameObject gameObject = this;
				// Walks up the slot-parent chain and stops at the first Sim, so an object carried
				// by a Sim reports the Sim's lot. For example, a cup held by a Sim moves to the
				// Sim, whose parent is null, and returns the Sim's mLotCurrent. With no Sim in the
				// chain, the lot of the topmost parent is used.
				for (GameObject gameObject2 = (GameObject)gameObject.Parent; gameObject2 != null; gameObject2 = (GameObject)gameObject.Parent)
				{
					if (gameObject is Sim)
					{
						return gameObject.mLotCurrent;
					}
					gameObject = gameObject2;
				}
				return gameObject.mLotCurrent;
			}
		}

		/// <summary>
		/// Raw stored lot, with no parent walk.
		/// </summary>
		public Lot InternalLotCurrent
		{
			get
			{
				return this.mLotCurrent;
			}
		}

		public GameObject GameObjectStolenFrom
		{
			get
			{
				ObjectOwnerComponent objectOwnerComponent = this.ObjectOwnerComponent;
				if (objectOwnerComponent != null)
				{
					return objectOwnerComponent.GameObjectStolenFrom;
				}
				return null;
			}
		}

		protected virtual bool UsableByCommonInteractions
		{
			get
			{
				return true;
			}
		}

		public Sim Thief
		{
			get
			{
				ObjectOwnerComponent objectOwnerComponent = this.ObjectOwnerComponent;
				if (objectOwnerComponent != null)
				{
					return objectOwnerComponent.Thief;
				}
				return null;
			}
		}

		public virtual bool InUse
		{
			get
			{
				// Any ancestor that is a Sim means the object is being held, so it counts as in
				// use.
				for (IGameObject gameObject = this.Parent; gameObject != null; gameObject = gameObject.Parent)
				{
					if (gameObject is Sim)
					{
						return true;
					}
					// Stops when the chain comes back to this object, so a loop in the parenting
					// cannot spin forever.
					if (((IScriptObject)gameObject).ObjectId == base.ObjectId)
					{
						break;
					}
				}
				// Otherwise it is in use only when at least one actor is registered as using it.
				return this.mActorsUsingMe.Count > 0;
			}
		}

		public bool MovingToOtherLot
		{
			get
			{
				return this.HasFlags(GameObject.FlagField.MovingToOtherLot);
			}
			set
			{
				this.SetFlags(GameObject.FlagField.MovingToOtherLot, value);
			}
		}

		protected virtual float GetRoutePendingAutonomyMultiplier()
		{
			return GameObject.kAutonomyMultiplierForObjectSelectionWhenSomeSimIsRouting;
		}

		public virtual float GetInUseAutonomyMultiplier(Sim actor)
		{
			// Checked in order: in use first, then Sims routing toward it, and a neutral 1 when
			// neither applies.
			if (this.InUse)
			{
				return GameObject.kAutonomyMultiplierForObjectSelectionWhenInUse;
			}
			if (this.mRoutingReferenceList != null && this.mRoutingReferenceList.Count > 0)
			{
				return this.GetRoutePendingAutonomyMultiplier();
			}
			return 1f;
		}

		public bool ContainsObjectInUse()
		{
			// Checks only objects sitting directly in this object's containment slots, not objects
			// nested deeper.
			Slot[] containmentSlots = this.GetContainmentSlots();
			if (containmentSlots.Length > 0)
			{
				List<GameObject> containedObjectList = this.GetContainedObjectList<GameObject>(containmentSlots);
				foreach (GameObject gameObject in containedObjectList)
				{
					if (gameObject.InUse)
					{
						return true;
					}
				}
			}
			return false;
		}

		public int UseCount
		{
			get
			{
				return this.mActorsUsingMe.Count;
			}
		}

		public virtual SimQueue SimLine
		{
			get
			{
				return null;
			}
		}

		public bool InteractionsDisabled
		{
			get
			{
				return this.InteractionsAreDisabled(InteractionsDisabledType.All);
			}
		}

		public bool InteractionsAreDisabled(ref InteractionInstanceParameters parameters)
		{
			InteractionsDisabledType type;
			// Autonomous requests are checked against the autonomous type and user requests
			// against the user-directed type.
			if (parameters.EffectivelyAutonomous)
			{
				type = InteractionsDisabledType.Autonomous;
			}
			else
			{
				type = InteractionsDisabledType.UserDirected;
			}
			// When the actor is a Sim, the per-Sim check is used, which can block interactions for
			// that Sim only.
			Sim sim = parameters.Actor as Sim;
			if (sim != null)
			{
				return this.InteractionsAreDisabled(sim, type);
			}
			return this.InteractionsAreDisabled(type);
		}

		public bool InteractionsAreDisabled(Sim sim, InteractionsDisabledType type)
		{
			InteractionsDisabledComponent component = this.GetComponent<InteractionsDisabledComponent>();
			// With no InteractionsDisabledComponent, interactions are never reported as disabled.
			return component != null && component.InteractionsAreDisabled(sim.SimDescription.SimDescriptionId, type);
		}

		public bool InteractionsAreDisabled(InteractionsDisabledType type)
		{
			InteractionsDisabledComponent component = this.GetComponent<InteractionsDisabledComponent>();
			return component != null && component.InteractionsAreDisabled(type);
		}

		public SculptureComponent SculptureComponent
		{
			get
			{
				return this.GetComponent<SculptureComponent>();
			}
		}

		public IViewableBase GetViewable()
		{
			// Order matters: a sculpture component wins over a cat-hunting component, and the
			// object itself is used last. That last step gives null when the object does not
			// implement IViewable.
			if (this.SculptureComponent != null)
			{
				return this.SculptureComponent;
			}
			if (this.CatHuntingComponent != null)
			{
				return this.CatHuntingComponent;
			}
			return this as IViewable;
		}

		public BuildBuyProduct Product
		{
			get
			{
				// The flag is set before the lookup, so a failed lookup caches null and is not
				// tried again.
				if (!this.mbProductInited)
				{
					this.mbProductInited = true;
					ResourceKey resourceKey = this.GetResourceKey();
					this.mProduct = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.Catalog, resourceKey);
				}
				return this.mProduct;
			}
		}

		public virtual string CatalogName
		{
			get
			{
				BuildBuyProduct product = this.Product;
				if (product == null)
				{
					return "";
				}
				// Catalog names can contain localization tokens; this fills them in with no extra
				// parameters.
				return Responder.Instance.LocalizationModel.FillInTokens(false, product.CatalogName, new object[0]);
			}
		}

		public virtual string ObjectInstanceName
		{
			get
			{
				BuildBuyProduct product = this.Product;
				if (product == null)
				{
					return "";
				}
				return product.ObjectInstanceName;
			}
		}

		public virtual string CatalogDescription
		{
			get
			{
				BuildBuyProduct product = this.Product;
				if (product == null)
				{
					return "";
				}
				return product.Description;
			}
		}

		public uint BuildCategoryFlags
		{
			get
			{
				BuildBuyProduct product = this.Product;
				// Each catalog getter falls back to 0, false or an invalid key when the object has
				// no catalog product.
				if (!(product != null))
				{
					return 0U;
				}
				return product.BuildCategoryFlags;
			}
		}

		public uint BuyCategoryFlags
		{
			get
			{
				BuildBuyProduct product = this.Product;
				if (!(product != null))
				{
					return 0U;
				}
				return product.BuyCategoryFlags;
			}
		}

		public ulong BuySubCategoryFlags
		{
			get
			{
				BuildBuyProduct product = this.Product;
				if (!(product != null))
				{
					return 0UL;
				}
				return product.BuySubCategoryFlags;
			}
		}

		public ulong BuySubCategory2Flags
		{
			get
			{
				BuildBuyProduct product = this.Product;
				if (!(product != null))
				{
					return 0UL;
				}
				return product.BuySubCategory2Flags;
			}
		}

		public uint RoomTypeFlags
		{
			get
			{
				BuildBuyProduct product = this.Product;
				if (!(product != null))
				{
					return 0U;
				}
				return product.RoomTypeFlags;
			}
		}

		public ResourceKey CatalogModelKey
		{
			get
			{
				BuildBuyProduct product = this.Product;
				if (!(product != null))
				{
					return ResourceKey.kInvalidResourceKey;
				}
				return product.ModelResourceKey;
			}
		}

		public bool CanPetSitUnder
		{
			get
			{
				BuildBuyProduct product = this.Product;
				return product != null && product.CanPetSitUnder;
			}
		}

		public bool CanPetJumpOn
		{
			get
			{
				BuildBuyProduct product = this.Product;
				return product != null && product.CanPetJumpOn;
			}
		}

		public bool CanLargeAnimalUse
		{
			get
			{
				BuildBuyProduct product = this.Product;
				return product != null && product.CanLargeAnimalUse;
			}
		}

		public bool GetBuildBuyCategoryFlags(out uint buildFlags, out uint buyFlags, out ulong buySubCategoryFlags, out ulong buySubCategory2Flags)
		{
			// The outputs are cleared first, so callers get zeros when the method returns false.
			buildFlags = 0U;
			buyFlags = 0U;
			buySubCategoryFlags = 0UL;
			buySubCategory2Flags = 0UL;
			BuildBuyProduct product = this.Product;
			if (product != null)
			{
				buildFlags = product.BuildCategoryFlags;
				buyFlags = product.BuyCategoryFlags;
				buySubCategoryFlags = product.BuySubCategoryFlags;
				buySubCategory2Flags = product.BuySubCategory2Flags;
				return true;
			}
			return false;
		}

		public void SetModel(string modelName)
		{
			this.SetModel(modelName, ProductVersion.BaseGame);
		}

		public void SetModel(string modelName, ProductVersion version)
		{
			// The string overloads pick the resource group from the product version; the
			// one-argument overload uses the base game.
			uint groupId = ResourceUtils.ProductVersionToGroupId(version);
			World.ObjectSetModel(base.ObjectId, modelName, groupId);
		}

		public void SetModel(ResourceKey modelKey)
		{
			World.ObjectSetModel(base.ObjectId, modelKey);
		}

		public void SetModelForModularObject(int modelIndex)
		{
			// Every bad input returns quietly: a negative index, no key table, an index past the
			// end (index 3 in a three-key table), or a key with no product.
			if (modelIndex < 0)
			{
				return;
			}
			ResourceKey[] keyTable = ModularBuyModeObjectRegistry.GetKeyTable(this);
			if (keyTable == null)
			{
				return;
			}
			if (modelIndex >= keyTable.Length)
			{
				return;
			}
			ResourceKey resourceKey = keyTable[modelIndex];
			BuildBuyProduct product = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.Catalog, resourceKey);
			if (product == null)
			{
				return;
			}
			// Applies the product's model key rather than the table key itself.
			this.SetModel(product.ModelResourceKey);
		}

		public void PreloadMaterial(string materialSetName)
		{
			World.ObjectPreloadMaterial(base.ObjectId, materialSetName);
		}

		public void SetMaterial(string materialSetName)
		{
			// Switches the material at once (transition 0) in overlay mode.
			World.ObjectSetMaterial(base.ObjectId, materialSetName, 0f, true);
		}

		public void SetMaterialTransitionToOverlay(string materialSetName, float transitionTime)
		{
			World.ObjectSetMaterial(base.ObjectId, materialSetName, transitionTime, true);
		}

		public void SetMaterialTransitionFromOverlay(string materialSetName, float transitionTime)
		{
			World.ObjectSetMaterial(base.ObjectId, materialSetName, transitionTime, false);
		}

		public void SetOpacity(float opacity)
		{
			SetOpacity(opacity, 0f);
		}

		public virtual void SetOpacity(float opacity, float transitionTime)
		{
			// Opacity changes go through TombRoomManager, and subclasses may override this.
			TombRoomManager.SetOpacity(this, opacity, transitionTime);
		}

		public virtual void SetOpacityTransition(float opacity1, float transitionTime, float opacity2)
		{
			TombRoomManager.SetOpacityTransition(this, opacity1, transitionTime, opacity2);
		}

		public void FadeIn()
		{
			this.FadeIn(false);
		}

		public void FadeIn(bool yield)
		{
			this.FadeIn(yield, GameObject.kGlobalObjectFadeTime);
		}

		public void FadeIn(bool yield, float fadeTime)
		{
			// Clears the Model hidden bit before raising opacity, otherwise the fade would run on
			// a model that stays hidden.
			this.SetHiddenFlags(this.GetHiddenFlags() & ~Sims3.SimIFace.HiddenFlags.Model);
			this.SetOpacity(1f, fadeTime);
			// While paused the sim clock does not advance, so the wait is skipped to keep the loop
			// from running forever.
			if (yield && !GameUtils.IsPaused())
			{
				DateAndTime timeStamp = SimClock.CurrentTime();
				// Polls the sim clock in steps of 30 until more sim-minutes than fadeTime have
				// passed.
				while (SimClock.ElapsedTime(TimeUnit.Minutes, timeStamp) <= fadeTime)
				{
					Simulator.Sleep(30U);
				}
			}
		}

		public void FadeOutThisAndChildren(bool yield, List<GameObject> fadedOut)
		{
			Slot[] containmentSlots = this.GetContainmentSlots();
			// Depth first: contained objects fade before this one and are added to fadedOut ahead
			// of it. Children always fade without yielding, whatever the yield argument is.
			foreach (GameObject gameObject in this.GetContainedObjectList<GameObject>(containmentSlots))
			{
				gameObject.FadeOutThisAndChildren(fadedOut);
			}
			this.FadeOut(yield);
			fadedOut.Add(this);
		}

		public void FadeOutThisAndChildren(List<GameObject> fadedOut)
		{
			this.FadeOutThisAndChildren(false, fadedOut);
		}

		public void FadeOut()
		{
			this.FadeOut(false, false, GameObject.kGlobalObjectFadeTime);
		}

		public void FadeOut(bool yield)
		{
			this.FadeOut(yield, false, GameObject.kGlobalObjectFadeTime);
		}

		public void FadeOut(bool yield, bool destroyObject)
		{
			this.FadeOut(yield, destroyObject, GameObject.kGlobalObjectFadeTime);
		}

		public void FadeOut(bool yield, bool destroyObject, float fadeTime)
		{
			// With destroyObject set, the object is destroyed once the fade finishes.
			if (destroyObject)
			{
				this.FadeOut(yield, fadeTime, new AlarmTimerCallback(this.DestroyObjectOnFadeOutCallBack));
				return;
			}
			this.FadeOut(yield, fadeTime, null);
		}

		public void FadeOut(bool yield, float fadeTime, AlarmTimerCallback callback)
		{
			this.SetOpacity(0f, fadeTime);
			if (yield)
			{
				DateAndTime timeStamp = SimClock.CurrentTime();
				// When paused there is no wait, so the callback below runs at once.
				if (!GameUtils.IsPaused())
				{
					while (SimClock.ElapsedTime(TimeUnit.Minutes, timeStamp) <= fadeTime)
					{
						Simulator.Sleep(30U);
					}
				}
				if (callback != null)
				{
					callback();
					return;
				}
			}
			else if (callback != null)
			{
				// Without yielding, the callback runs from an always-persisted alarm owned by this
				// object, fadeTime sim-minutes from now.
				AlarmManager.Global.AddAlarm(fadeTime, TimeUnit.Minutes, callback, "Fade Out Callback", AlarmType.AlwaysPersisted, this);
			}
		}

		private void DestroyObjectOnFadeOutCallBack()
		{
			this.Destroy();
		}

		public void SetColorTint(float red, float green, float blue, float transitionTime)
		{
			World.ObjectSetColorTint(base.ObjectId, red, green, blue, transitionTime);
		}

		public void SetColorTintTransition(float red1, float green1, float blue1, float transitionTime, float red2, float green2, float blue2)
		{
			World.ObjectSetColorTintTransition(base.ObjectId, red1, green1, blue1, transitionTime, red2, green2, blue2);
		}

		public void ResetBindPose()
		{
			World.ObjectResetBindPose(base.ObjectId);
		}

		public void ResetBindPoseWithRotation()
		{
			World.ObjectResetBindPoseWithRotation(base.ObjectId);
		}

		public IGameObject Parent
		{
			get
			{
				// The parent is the object this one is slotted into; with no slot parent the
				// lookup is whatever GetObject returns for that id.
				ObjectGuid parentId = Slots.GetParentId(base.ObjectId);
				return GameObject.GetObject(parentId);
			}
		}

		public bool EnableFootprint(uint footprintNameHash)
		{
			return World.ObjectEnableFootprint(base.ObjectId, footprintNameHash, true);
		}

		public bool EnableFootprintAndPushSims(uint footprintNameHash, Sim actor)
		{
			// Defaults: no exceptions, a 0.123 extension, and wait for the pushes.
			return this.EnableFootprintAndPushSims(footprintNameHash, actor, null, 0.123f, true);
		}

		public bool EnableFootprintAndPushSims(uint footprintNameHash, Sim actor, bool waitForPushes)
		{
			return this.EnableFootprintAndPushSims(footprintNameHash, actor, null, 0.123f, waitForPushes);
		}

		public bool EnableFootprintAndPushSims(uint footprintNameHash, Sim actor, List<Sim> exceptions)
		{
			return this.EnableFootprintAndPushSims(footprintNameHash, actor, exceptions, 0.123f, true);
		}

		public bool EnableFootprintAndPushSims(uint footprintNameHash, Sim actor, List<Sim> exceptions, float footprintExtension)
		{
			return this.EnableFootprintAndPushSims(footprintNameHash, actor, exceptions, footprintExtension, true);
		}

		public bool EnableFootprintAndPushSims(uint footprintNameHash, Sim actor, List<Sim> exceptions, bool waitForPushes)
		{
			return this.EnableFootprintAndPushSims(footprintNameHash, actor, exceptions, 0.123f, waitForPushes);
		}

		public bool EnableFootprintAndPushSims(uint footprintNameHash, Sim actor, List<Sim> exceptions, float footprintExtension, bool waitForPushes)
		{
			// Sims are pushed out first and the footprint is then enabled whether or not the push
			// worked. The result is true only when both steps succeed.
			bool flag = this.PushSimsFromFootprint(footprintNameHash, actor, exceptions, waitForPushes, footprintExtension);
			bool result = World.ObjectEnableFootprint(base.ObjectId, footprintNameHash, true);
			if (flag)
			{
				return result;
			}
			return false;
		}
	}
}
