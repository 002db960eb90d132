/*
 * Tracks a game object's resale value, its flag-backed damage states, how it is torn down, how it
 * clears sims out of its footprint, and whether it can be stolen, sold or repossessed. Value
 * starts from PurchasedPrice, which falls back to the product's cached Cost, adds a ValueModifier
 * that is clamped to a floor, and is then attenuated for stolen objects. Depreciation methods
 * lower that modifier: InitialStoreDepreciation, InitialDepreciation for objects queued in
 * sNewPurchases, and a global daily alarm that walks the active sim's home lot and inventories.
 * Dispose(bool) clears static references and purges sims' queued interactions, then notifies lot
 * managers before raising ObjectDisposed and the tracker event.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Services;
using static Sims3.Gameplay.Services.BurglarSituation.Stealing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Queries = Sims3.Gameplay.Queries;
namespace Sims3.Gameplay.Abstracts
{
	public abstract partial class GameObject : ScriptObject, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent, ITooltippable, IDisposable, IAlarmOwner
	{
		/// <summary>
		/// Not persisted, so after loading it starts again at int.MaxValue.
		/// </summary>
		[Persistable(false)]
		protected int mLevel = int.MaxValue;

		/// <summary>
		/// Stays -1 until a room is assigned; Dispose passes it to RemoveRoomLookAtAndValidate.
		/// </summary>
		[Persistable(false)]
		private int mRoomId = -1;

		/// <summary>
		/// Cache for Cost; -1 means the product price has not been read yet, and because it is not
		/// persisted it is re-read after loading.
		/// </summary>
		[Persistable(false)]
		private int mIntPrice = -1;

		/// <summary>
		/// 1 is a sentinel meaning the floor for ValueModifier has not been computed; the first
		/// assignment to ValueModifier replaces it with a non-positive floor.
		/// </summary>
		[Persistable(false)]
		private int mMinValueModifier = 1;

		/// <summary>
		/// A negative value makes PurchasedPrice fall back to Cost; InitialStoreDepreciation sets
		/// it.
		/// </summary>
		private int mPurchasedPrice = -1;

		/// <summary>
		/// Sims whose interaction queues are purged of this object when it is disposed.
		/// </summary>
		private List<Sim> mReferenceList = new List<Sim>();

		/// <summary>
		/// IsHaunted scans this list for a ghost that is running a haunt interaction on this
		/// object.
		/// </summary>
		protected List<Sim> mActorsUsingMe = new List<Sim>();

		/// <summary>
		/// Holds the Charred, Scratched, Smashed, IsStolen and JustPurchased bits that the
		/// properties below read and toggle.
		/// </summary>
		private FlagField mFlags = FlagField.InWorld | FlagField.IsUsed;

		private float kMaxDeviationFromCircle = 2f;

		public event ObjectDisposedEvent ObjectDisposed;

		public virtual bool EmitsLight => false;

		public virtual bool IsOutside => World.IsPositionOutside(Position);

		public bool IsOnRoof => World.IsOnRoof(ObjectId.mValue);

		/// <summary>
		/// False unless the lot has virtual residential slots; in that case the lot decides from
		/// RoomId.
		/// </summary>
		public virtual bool IsInPublicResidentialRoom
		{
			get
			{
				Lot lotCurrent = LotCurrent;
				if (lotCurrent != null && lotCurrent.HasVirtualResidentialSlots)
				{
					return lotCurrent.IsRoomPublic(RoomId);
				}
				return false;
			}
		}

		public virtual bool IsInHiddenResidentialRoom
		{
			get
			{
				Lot lotCurrent = LotCurrent;
				if (lotCurrent != null && lotCurrent.HasVirtualResidentialSlots)
				{
					return lotCurrent.IsRoomHidden(RoomId);
				}
				return false;
			}
		}

		/// <summary>
		/// Acts only when the state actually changes. Charring switches the material to "Burnt",
		/// adds a come-and-see component except on a FireSource, and then calls the hook and
		/// ObjectStateChanged. Clearing reverts the material and removes the component, but
		/// ObjectStateChanged is raised only when charring.
		/// </summary>
		public bool Charred
		{
			get
			{
				return HasFlags(FlagField.Charred);
			}
			set
			{
				if (value)
				{
					if (!HasFlags(FlagField.Charred))
					{
						AddFlags(FlagField.Charred);
						SetMaterial("Burnt");
						if (!(this is FireSource))
						{
							ComeAndSeeComponent.AddComeAndSeeComponent(this, ComeAndSeeType.Charred);
						}
						OnCharredChanged(charred: true);
						ObjectStateChanged();
					}
				}
				else if (HasFlags(FlagField.Charred))
				{
					RemoveFlags(FlagField.Charred);
					SetMaterial("Default");
					ComeAndSeeComponent.RemoveComeAndSeeComponent(this, ComeAndSeeType.Charred);
					OnCharredChanged(charred: false);
				}
			}
		}

		/// <summary>
		/// Acts only on a change, so repeated assignments of the same value don't call
		/// OnScratchedChanged again.
		/// </summary>
		public bool Scratched
		{
			get
			{
				return HasFlags(FlagField.Scratched);
			}
			set
			{
				if (value)
				{
					if (!HasFlags(FlagField.Scratched))
					{
						AddFlags(FlagField.Scratched);
						OnScratchedChanged(scratched: true);
					}
				}
				else if (HasFlags(FlagField.Scratched))
				{
					RemoveFlags(FlagField.Scratched);
					OnScratchedChanged(scratched: false);
				}
			}
		}

		public bool Smashed
		{
			get
			{
				return HasFlags(FlagField.Smashed);
			}
			set
			{
				// Has no hook; like Charred, a smashed object's Value is 0.
				SetFlags(FlagField.Smashed, value);
			}
		}

		public virtual int Cost
		{
			get
			{
				// The product price is truncated to an int and cached, and a missing product
				// caches 0, so later reads never query the product again.
				if (mIntPrice == -1)
				{
					BuildBuyProduct product = Product;
					mIntPrice = ((product == null) ? 0 : ((int)product.Price));
				}
				return mIntPrice;
			}
		}

		/// <summary>
		/// Charred or smashed objects are worth 0. Otherwise the branches are tried in order: a
		/// sculpture's own value, then the interior designer buyback factor when the modifier is
		/// non-negative, then a custom price, and finally PurchasedPrice plus the modifier, floored
		/// at 0.
		/// </summary>
		public int Value
		{
			get
			{
				if (Charred || Smashed)
				{
					return 0;
				}
				int value = 0;
				SculptureComponent sculptureCompObject = SculptureComponent;
				if (sculptureCompObject != null)
				{
					value = sculptureCompObject.Value;
				}
				else if (mValueModifier >= 0 && ActiveCareer.ActiveCareers.InteriorDesigner.ShouldApplyDefaultBuybackFactor(this))
				{
					float buybackValue = ActiveCareer.ActiveCareers.InteriorDesigner.kBuybackValueFactor * (float)(PurchasedPrice + mValueModifier);
					value = Math.Max(0, (int)buybackValue);
				}
				else if (this is IHasCustomPrice)
				{
					value = (this as IHasCustomPrice).CustomPrice;
				}
				else
				{
					value = Math.Max(0, PurchasedPrice + mValueModifier);
				}
				// Only the part above the threshold is scaled. With a threshold of 100, an
				// attenuation of 0.5 and a value of 300: 100 + floor(200 * 0.5) = 200.
				if (HasFlags(FlagField.IsStolen) && value > kStolenObjectPriceAttenuationThreshold)
				{
					value = kStolenObjectPriceAttenuationThreshold + (int)Math.Floor((double)((float)(value - kStolenObjectPriceAttenuationThreshold) * kStolenObjectPriceAttenuation));
				}
				return value;
			}
		}

		/// <summary>
		/// A negative stored price means no purchase price was recorded, so the product-based Cost
		/// is used instead.
		/// </summary>
		public int PurchasedPrice
		{
			get
			{
				if (mPurchasedPrice < 0)
				{
					return Cost;
				}
				return mPurchasedPrice;
			}
		}

		protected int ValueModifier
		{
			get
			{
				return mValueModifier;
			}
			// Clamps every assignment to the floor, so repeated depreciation stops at
			// -PurchasedPrice * kDepreciationLimit.
			set
			{
				if (mMinValueModifier == 1)
				{
					// Computed once, from the PurchasedPrice at the time of the first assignment.
					// For example, a price of 1000 with a limit of 0.5 gives a floor of -500.
					mMinValueModifier = (int)((float)PurchasedPrice * (0f - kDepreciationLimit));
				}
				mValueModifier = Math.Max(value, mMinValueModifier);
			}
		}

		public GameObject()
		{
			// Installs the same-type comparison that other code uses to match objects of the same
			// kind.
			TypeCompareDelegate = IsThisObjectOfSameType;
		}

		/// <summary>
		/// Shared teardown for Dispose and the finalizer path; fromDtor skips the steps that touch
		/// managed components and inventories.
		/// </summary>
		private void Dispose(bool fromDtor)
		{
			// Static caches are cleared first so they don't keep pointing at a disposed object.
			RemoveOneShotFunctionOnDispose(ObjectId);
			if (sPreviousHandToolMovementParent == this)
			{
				sPreviousHandToolMovementParent = null;
			}
			if (sLastHoverTarget == this)
			{
				sLastHoverTarget = null;
			}
			if (sNewPurchases != null)
			{
				// Clears the flag and drops the object from the pending purchases, so
				// DepreciateNewPurchasesAndSendBoughtEvent won't process it.
				SetFlags(FlagField.JustPurchased, false);
				sNewPurchases.Remove(this);
			}
			if (LotCurrent != null)
			{
				// Only the first seasonal marker on the lot is told to forget this object.
				SeasonalLotMarker[] objects = LotCurrent.GetObjects<SeasonalLotMarker>();
				if (objects.Length > 0)
				{
					objects[0].Remove(ObjectId);
				}
			}
			// Removing an object in build/buy mode while a household is active counts as selling
			// it; the active actor gets no sold event.
			if (LotManager.sIsBuildBuyModeOn && Household.ActiveHousehold != null)
			{
				NotifySellBase();
				foreach (Sim allActor in Household.ActiveHousehold.AllActors)
				{
					if (allActor != Sim.ActiveActor)
					{
						SendObjectSoldEvent(allActor);
					}
				}
			}
			// Iterates a copy, so changes to mReferenceList made while interactions are purged
			// can't break the enumeration.
			List<Sim> list = new List<Sim>(mReferenceList);
			foreach (Sim item in list)
			{
				if (item != null && !item.HasBeenDestroyed)
				{
					item.InteractionQueue.PurgeInteractions(this);
				}
			}
			if (mRoutingReferenceList != null)
			{
				foreach (Sim mRoutingReference in mRoutingReferenceList)
				{
					if (mRoutingReference != null && !mRoutingReference.HasBeenDestroyed)
					{
						// Sims routing toward this object are made to cancel their routes.
						mRoutingReference.AddExitReason(ExitReason.CanceledByScript);
					}
				}
			}
			// Lot-level cleanup is skipped entirely for SocialJigOnePerson.
			if (!(this is SocialJigOnePerson))
			{
				// Puddle, fire, commodity and room cleanup apply only to objects in the world, and
				// are skipped when the game is shutting down.
				bool cleanUpInWorld = !InInventory && !GameStates.IsGameShuttingDown;
				if (mLotCurrent != null)
				{
					if (cleanUpInWorld)
					{
						mLotCurrent.PuddleManager.OnDispose(this);
						mLotCurrent.FireManager.OnDispose(this);
					}
					// Sims are unregistered from the global alarm manager even when they are on a
					// lot; other objects use the lot's own manager, if it has one.
					if (this is Sim)
					{
						AlarmManager.Global.OnDispose(this);
					}
					else
					{
						mLotCurrent.AlarmManager?.OnDispose(this);
					}
					mLotCurrent.OnDisposeReaction(this);
				}
				else
				{
					// Objects without a current lot fall back to the global alarm manager and the
					// world lot.
					if (AlarmManager.Global != null)
					{
						AlarmManager.Global.OnDispose(this);
					}
					LotManager.GetWorldLot()?.OnDisposeReaction(this);
				}
				if (cleanUpInWorld)
				{
					ChangeCommodityInteractionMap(null);
					LotManager.RemoveRoomLookAtAndValidate(this, mLotCurrent, mRoomId);
				}
			}
			mInteractions = null;
			if (Sims3.SimIFace.Environment.HasEditInGameModeSwitch && !GameStates.IsGameShuttingDown)
			{
				WorldBuilderData.Clear(ObjectId);
			}
			if (!fromDtor)
			{
				// An inventory item with no item component is forced out of the owner household's
				// shared family inventory. Every link in that chain must be non-null.
				if (InInventory && ItemComp == null && mOwnerLot != null && mOwnerLot.Household != null && mOwnerLot.Household.SharedFamilyInventory != null && mOwnerLot.Household.SharedFamilyInventory.Inventory != null)
				{
					mOwnerLot.Household.SharedFamilyInventory.Inventory.RemoveByForce(this, true);
				}
				if (mObjComponents != null)
				{
					for (int i = 0; i < mObjComponents.Count; i++)
					{
						mObjComponents[i].Dispose();
					}
					mObjComponents = null;
				}
				// The managed cleanup has already run, so the finalizer is suppressed.
				GC.SuppressFinalize(this);
			}
			// Subscribers and the event tracker are notified last, once all cleanup is done.
			if (this.ObjectDisposed != null)
			{
				this.ObjectDisposed(this);
			}
			EventTracker.SendEvent(EventTypeId.kEventObjectDisposed, null, this);
		}

		public override void Dispose()
		{
			// The base disposal runs before this class's cleanup.
			base.Dispose();
			Dispose(fromDtor: false);
		}

		public bool PushSimsFromFootprint(uint footprintNameHash, Sim actor, List<Sim> exceptions, bool waitForPushes)
		{
			return PushSimsFromFootprint(footprintNameHash, actor, exceptions, waitForPushes, kSimPlusPetRadius);
		}

		public bool PushSimsFromFootprint(uint footprintNameHash, Sim actor, List<Sim> exceptions, bool waitForPushes, float footprintExtension)
		{
			return PushSimsFromFootprint(footprintNameHash, actor, exceptions, waitForPushes, footprintExtension, bGangwayPush: false);
		}

		/// <summary>
		/// Widens the footprint extents along their diagonal, then pushes the sims it finds. For
		/// example, a footprint from x=0 to x=4 with an extension of 0.5 becomes -0.5 to 4.5, which
		/// gives a center of 2, a halfLength of 2.5 and a maximum push of 6.
		/// </summary>
		public bool PushSimsFromFootprint(uint footprintNameHash, Sim actor, List<Sim> exceptions, bool waitForPushes, float footprintExtension, bool bGangwayPush)
		{
			AddExceptions(actor, ref exceptions);
			bool result = false;
			if (GetFootprintExtents(footprintNameHash, out var extentMin, out var extentMax, out var level))
			{
				float levelHeight = World.GetLevelHeight(extentMin.x, extentMin.y, level);
				Vector3 start = new Vector3(extentMin.x, levelHeight, extentMin.y);
				Vector3 end = new Vector3(extentMax.x, levelHeight, extentMax.y);
				float extension = footprintExtension;
				// With the default sim-plus-pet radius, the segment is widened only by the sim
				// radius, while the query below still uses the full extension.
				if (footprintExtension == kSimPlusPetRadius)
				{
					extension = kSimRadius;
				}
				Vector3 direction = (end - start).Normalize();
				start -= direction * extension;
				end += direction * extension;
				Vector3 center = (start + end) * 0.5f;
				Vector3 span = end - start;
				span.y = 0f;
				float halfLength = span.Length() * 0.5f;
				List<Sim> sims = new List<Sim>(Queries.GetSimsIntersectingFootprint(ObjectId, footprintNameHash, footprintExtension));
				if (exceptions != null)
				{
					foreach (Sim exception in exceptions)
					{
						sims.Remove(exception);
					}
				}
				List<Sim> simsToPush = new List<Sim>();
				// In the default mode, humans are pushed only when they are within halfLength of
				// the center; pets found by the query are always pushed.
				if (footprintExtension == kSimPlusPetRadius)
				{
					foreach (Sim item in sims)
					{
						if (item.IsHuman)
						{
							Vector3 offset = item.Position - center;
							if (offset.Length() <= halfLength)
							{
								simsToPush.Add(item);
							}
						}
						else
						{
							simsToPush.Add(item);
						}
					}
				}
				else
				{
					simsToPush = sims;
				}
				float pushAwayDistanceMin = SimRoutingComponent.PushSimsAwayDistanceFromFootprintMin;
				float pushAwayDistanceMax = 2f * halfLength + 1f;
				if (bGangwayPush)
				{
					// A gangway push moves sims at least half the footprint length away.
					pushAwayDistanceMin = halfLength;
				}
				result = RoutingComponent.PushSimsStatic(actor, simsToPush, pushAwayDistanceMin, pushAwayDistanceMax, false, waitForPushes, new InteractionPriority(InteractionPriorityLevel.Zero), true);
			}
			return result;
		}

		/// <summary>
		/// Keeps a toddler-or-younger sim that holds the actor's posture from being pushed. The
		/// list is created when it is null, and ref lets the caller see a newly created list.
		/// </summary>
		private static void AddExceptions(Sim actor, ref List<Sim> exceptions)
		{
			if (actor == null || actor.Posture == null)
			{
				return;
			}
			if (actor.Posture.Container is Sim sim)
			{
				if (sim.SimDescription.ToddlerOrBelow)
				{
					if (exceptions == null)
					{
						exceptions = new List<Sim>();
					}
					if (!exceptions.Contains(sim))
					{
						exceptions.Add(sim);
					}
				}
			}
		}

		public bool PushSimsFromRadius(Sim actor, List<Sim> exceptions, bool waitForPushes, float radius)
		{
			AddExceptions(actor, ref exceptions);
			List<Sim> list = new List<Sim>(Queries.GetObjects<Sim>(Position, radius));
			if (exceptions != null)
			{
				foreach (Sim exception in exceptions)
				{
					list.Remove(exception);
				}
			}
			// Pushed sims end up between radius and 2 * radius + 1 away. For example, r = 2 gives
			// a range of 2 to 5.
			return RoutingComponent.PushSimsStatic(actor, list, radius, 2f * radius + 1f, false, waitForPushes, new InteractionPriority(InteractionPriorityLevel.Zero), true);
		}

		public bool DisableFootprint(uint footprintNameHash)
		{
			return World.ObjectEnableFootprint(ObjectId, footprintNameHash, false);
		}

		/// <summary>
		/// The string overloads hash the name with HashString32 and then behave like the hash-based
		/// calls.
		/// </summary>
		public bool EnableFootprint(string footprintName)
		{
			return World.ObjectEnableFootprint(ObjectId, ResourceUtils.HashString32(footprintName), true);
		}

		public bool DisableFootprint(string footprintName)
		{
			return World.ObjectEnableFootprint(ObjectId, ResourceUtils.HashString32(footprintName), false);
		}

		public bool IsFootprintEnabled(uint footprintNameHash)
		{
			return World.ObjectIsFootprintEnabled(ObjectId, footprintNameHash);
		}

		public bool GetFootprintExtents(uint footprintNameHash, out Vector2 v0, out Vector2 v1, out sbyte level)
		{
			return World.ObjectGetFootprintExtents(ObjectId, footprintNameHash, out v0, out v1, out level);
		}

		public uint[] GetFootprintNameHashes()
		{
			return World.ObjectGetFootprintNameHashes(ObjectId);
		}

		public bool ResetFootprintState()
		{
			return World.ObjectResetFootprintState(ObjectId);
		}

		public void EnablePhysicsForLineOfSightChecks()
		{
			if (ObjectId != ObjectGuid.InvalidObjectGuid)
			{
				Sims3.SimIFace.Objects.SetVisibleForLOS(ObjectId, visible: true);
			}
		}

		public void DisablePhysicsForLineOfSightChecks()
		{
			if (ObjectId != ObjectGuid.InvalidObjectGuid)
			{
				Sims3.SimIFace.Objects.SetVisibleForLOS(ObjectId, visible: false);
			}
		}

		/// <summary>
		/// An invalid object id reports true, while the enable and disable methods do nothing for
		/// it.
		/// </summary>
		public bool IsEnabledForPhysicsBasedLineOfSightChecks()
		{
			if (ObjectId != ObjectGuid.InvalidObjectGuid)
			{
				return Sims3.SimIFace.Objects.IsVisibleForLOS(ObjectId);
			}
			return true;
		}

		public static void RegisterForDeletePostWorldLoad(GameObject gameObj)
		{
			if (sDeleteObjectsPostWorldLoad == null)
			{
				sDeleteObjectsPostWorldLoad = new List<GameObject>();
			}
			sDeleteObjectsPostWorldLoad.Add(gameObj);
		}

		/// <summary>
		/// Objects in an inventory are first forced out of their parent inventory and then
		/// destroyed. The list is then cleared and set to null, so a second call does nothing.
		/// </summary>
		public static void PostWorldLoadDeleteInvalidObjects()
		{
			if (sDeleteObjectsPostWorldLoad == null)
			{
				return;
			}
			foreach (GameObject item in sDeleteObjectsPostWorldLoad)
			{
				Inventory inventory;
				if (item.InInventory)
				{
					inventory = Inventory.ParentInventory(item);
					inventory.RemoveByForce(item);
				}
				item.Destroy();
			}
			sDeleteObjectsPostWorldLoad.Clear();
			sDeleteObjectsPostWorldLoad = null;
		}

		/// <summary>
		/// The default is a single fire point on the floor under the object.
		/// </summary>
		public virtual Vector3[] GetFirePositions()
		{
			return new Vector3[1]
			{
				PositionOnFloor
			};
		}

		public FireType GetFireType()
		{
			BuildBuyProduct product = Product;
			if (product == null)
			{
				// An object without a product cannot burn.
				return FireType.DoesNotBurn;
			}
			return (FireType)product.FireType;
		}

		public virtual bool IsStealable()
		{
			return StealableFlagSet();
		}

		public virtual bool StealableFlagSet()
		{
			// An object that is already stolen can't be stolen again; otherwise the product's
			// stealable flag decides, and no product means false.
			if ((mFlags & FlagField.IsStolen) != 0)
			{
				return false;
			}
			BuildBuyProduct product = Product;
			if (product != null)
			{
				return product.IsStealable;
			}
			return false;
		}

		public virtual InteractionDefinition GetStealInteraction()
		{
			return Steal.Singleton;
		}

		/// <summary>
		/// A null thief removes ownership tracking and sends no event. Without an existing owner
		/// component, one is added with the victim, or with the thief's current lot when there is
		/// no victim. An existing component is updated instead.
		/// </summary>
		public void SetStealActors(Sim thief, GameObject victim)
		{
			if (thief == null)
			{
				RemoveComponent<ObjectOwnerComponent>();
				return;
			}
			ObjectOwnerComponent objectOwnerComponent = ObjectOwnerComponent;
			if (objectOwnerComponent == null)
			{
				if (victim != null)
				{
					AddComponent<ObjectOwnerComponent>(victim, thief);
				}
				else
				{
					AddComponent<ObjectOwnerComponent>(thief.LotCurrent, thief);
				}
			}
			else
			{
				objectOwnerComponent.ObjectStolen(thief, victim);
			}
			EventTracker.SendEvent(EventTypeId.kStoleObject, thief, this);
		}

		public void SetRewardGiver(Sim sim)
		{
			AddComponent<ObjectOwnerComponent>(sim, null);
		}

		/// <summary>
		/// Sub-objects are never packed or sold. In a public residential room, only carryable or
		/// placeable objects qualify.
		/// </summary>
		public virtual bool CanObjBePackedOrSold()
		{
			if (this is ISubObject)
			{
				return false;
			}
			if (IsInPublicResidentialRoom && !(this is ICarryable) && !(this is IPlaceableObject))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns false only when every condition holds: the object is on the active household's
		/// lot or on one of its properties, the sim is a service person, the room is public or
		/// hidden residential, and the sim is on the job.
		/// </summary>
		public bool IsServiceableBySim(Sim sim)
		{
			Lot activeHouseholdLot = Household.ActiveHouseholdLot;
			Household activeHousehold = Household.ActiveHousehold;
			RealEstateManager realEstateManager = null;
			if (activeHousehold != null)
			{
				realEstateManager = activeHousehold.RealEstateManager;
			}
			Lot lotCurrent = LotCurrent;
			if ((lotCurrent == activeHouseholdLot || (realEstateManager != null && realEstateManager.FindProperty(lotCurrent) != null)) && sim.SimDescription.IsServicePerson && (IsInPublicResidentialRoom || IsInHiddenResidentialRoom) && ServiceSituation.IsSimOnJob(sim))
			{
				return false;
			}
			return true;
		}

		public bool IsHaunted
		{
			get
			{
				foreach (Sim item in mActorsUsingMe)
				{
					if (item.IsGhostOrHasGhostBuff && item.InteractionQueue.RunningInteraction is IHauntInteraction hauntInteraction && hauntInteraction.ObjectBeingHaunted == this)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// The checks run in order: product flag, optional in-use check, in world, then not in a
		/// public or hidden residential room.
		/// </summary>
		public virtual bool CanBeRepossessed(bool doInUseCheck)
		{
			if (!CanBeRepossessedFlagSet())
			{
				return false;
			}
			if (doInUseCheck && InUse)
			{
				return false;
			}
			if (!InWorld)
			{
				return false;
			}
			if (IsInPublicResidentialRoom)
			{
				return false;
			}
			if (IsInHiddenResidentialRoom)
			{
				return false;
			}
			return true;
		}

		private bool CanBeRepossessedFlagSet()
		{
			BuildBuyProduct product = Product;
			if (product != null)
			{
				return product.CanBeReposesed;
			}
			return false;
		}

		public bool CheckObjectPlacement(UserToolUtils.BuildBuyProductType checkForType)
		{
			BuildBuyProduct product = Product;
			if (product != null)
			{
				return product.CheckObjectPlacement(checkForType);
			}
			return false;
		}

		public bool IsWallObject
		{
			get
			{
				BuildBuyProduct product = Product;
				if (product != null)
				{
					return product.IsWallObject;
				}
				return false;
			}
		}

		protected virtual void OnCharredChanged(bool charred)
		{
		}

		protected virtual void OnScratchedChanged(bool scratched)
		{
			World.ScratchObject(ObjectId, scratched);
		}

		public static void InitAppreciationDepreciation()
		{
			// A daily alarm at hour 0 on every day. It is never persisted, so it has to be added
			// again through this call, and the shutdown method removes it.
			sAppreciationDepreciationAlarm = AlarmManager.Global.AddAlarmDay(0f, DaysOfTheWeek.All, AppreciationDepreciationCallback, "Global appreciation/depreciation", AlarmType.NeverPersisted, null);
		}

		public static void ShutdownAppreciationDepreciation()
		{
			AlarmManager.Global.RemoveAlarm(sAppreciationDepreciationAlarm);
		}

		/// <summary>
		/// Only the active actor's home lot is processed: objects on the lot, then each household
		/// actor's inventory, and finally the lot's cached cost is refreshed.
		/// </summary>
		private static void AppreciationDepreciationCallback()
		{
			Sim activeActor = Sim.ActiveActor;
			if (activeActor == null)
			{
				return;
			}
			Lot lotHome = activeActor.LotHome;
			if (lotHome != null)
			{
				GameObject[] objects = Queries.GetObjects<GameObject>(lotHome);
				foreach (GameObject gameObject in objects)
				{
					gameObject.AppreciateDepreciateDailyUpdate();
				}
				foreach (Sim allActor in activeActor.Household.AllActors)
				{
					allActor.Inventory.AppreciateDepreciateInventoryItems();
				}
				lotHome.UpdateCachedCost();
			}
		}

		/// <summary>
		/// Each queued purchase gets bought events and opportunity hooks for every household actor,
		/// but only when the object is alive and a household exists; InitialDepreciation runs for
		/// every item either way.
		/// </summary>
		public static void DepreciateNewPurchasesAndSendBoughtEvent()
		{
			Sim activeActor = Sim.ActiveActor;
			Household household = null;
			if (activeActor != null && activeActor.Household != null)
			{
				household = Sim.ActiveActor.Household;
			}
			if (sNewPurchases != null)
			{
				// The loop runs over a copy of the queue, which is set to null afterwards, so each
				// purchase is processed once.
				List<GameObject> list = new List<GameObject>(sNewPurchases);
				foreach (GameObject item in list)
				{
					if (!item.HasBeenDestroyed && household != null)
					{
						foreach (Sim allActor in household.AllActors)
						{
							EventTracker.SendEvent(EventTypeId.kBoughtObject, allActor, item);
							EventTracker.SendEvent(EventTypeId.kHighTechCollector, allActor, item);
							if (item is IStageProp)
							{
								EventTracker.SendEvent(EventTypeId.kBoughtObjectStageProp, allActor, item);
							}
							if (item is IOpportunityObject && allActor.OpportunityManager != null && allActor.HasOpportunity())
							{
								allActor.OpportunityManager.AddOpportunityInteractionIfNecessary((item as IOpportunityObject));
							}
						}
					}
					item.InitialDepreciation();
				}
				sNewPurchases = null;
			}
			sObjectsPickedUpInBuildBuy = null;
			// The build/buy funds delta is negated for the home-value event.
			// SendEventsOnFundsChanged receives FamilyFunds minus the delta; for example, 9500 -
			// (-500) = 10000.
			if (sFundsDeltaInBuildBuy != 0f && household != null)
			{
				if (!Sims3.SimIFace.GameUtils.IsAnyTravelBasedWorld())
				{
					foreach (Sim sim in household.Sims)
					{
						EventTracker.SendEvent(new IncrementalEvent(EventTypeId.kHomeValueIncreasedInBB, sim, null, 0f - sFundsDeltaInBuildBuy));
					}
				}
				household.SendEventsOnFundsChanged((int)(household.FamilyFunds - sFundsDeltaInBuildBuy));
			}
			sFundsDeltaInBuildBuy = 0f;
		}

		/// <summary>
		/// Unlike DepreciateNewPurchasesAndSendBoughtEvent, this leaves sNewPurchases in place.
		/// </summary>
		public static void SendBoughtEventForEditTownMode()
		{
			if (sNewPurchases == null)
			{
				return;
			}
			foreach (GameObject sNewPurchase in sNewPurchases)
			{
				if (!sNewPurchase.HasBeenDestroyed)
				{
					EventTracker.SendEvent(EventTypeId.kBoughtObjectInEditTownMode, null, sNewPurchase);
				}
			}
		}

		/// <summary>
		/// The price must be set before the modifier, because the first ValueModifier assignment
		/// computes its floor from PurchasedPrice.
		/// </summary>
		public void InitialStoreDepreciation(int purchasedPrice)
		{
			mPurchasedPrice = purchasedPrice;
			ValueModifier = (int)((float)purchasedPrice * -kInitialStoreDepreciation);
		}

		/// <summary>
		/// Sculptures appreciate through their component. Other objects lose Cost *
		/// kDailyDepreciation, at least 1 per day; for example, a cost of 50 at 0.01 gives 0.5,
		/// which truncates to 0 and is raised to 1.
		/// </summary>
		protected void AppreciateDepreciateDailyUpdateBase()
		{
			SculptureComponent sculptureComponent = SculptureComponent;
			if (sculptureComponent != null)
			{
				sculptureComponent.AppreciateSculpture();
				return;
			}
			int depreciation = (int)((float)Cost * kDailyDepreciation);
			depreciation = Math.Max(1, depreciation);
			ValueModifier -= depreciation;
		}

		public virtual void AppreciateDepreciateDailyUpdate()
		{
			AppreciateDepreciateDailyUpdateBase();
		}

		/// <summary>
		/// Replaces the modifier rather than adding to it, so any earlier modifier is overwritten.
		/// The result is still clamped to the floor.
		/// </summary>
		protected void InitialDepreciationBase()
		{
			ValueModifier = (int)((float)Cost * (0f - kInitialDepreciation));
		}

		public virtual void InitialDepreciation()
		{
			InitialDepreciationBase();
		}
	}
}
