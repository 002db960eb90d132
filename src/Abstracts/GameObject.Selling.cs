/*
 * Collects the per-object behaviour of game objects that concerns hand-tool editing, selling,
 * set-object bonuses, alarms, blocking, content export/import, audio naming, common-interaction
 * picking, state-change notices and routing. The public *Base methods are non-virtual entry points
 * that forward to virtual hooks, which are empty here so subclasses can override only what they
 * need. Selling goes through NotifySellBase for skill experience and sold events before funds are
 * credited to the active actor's household and the object is destroyed. Alarm calls go to the
 * global alarm manager for Sims and objects with no current lot, and to the current lot's manager
 * otherwise. Export and import write and read the same property keys, components first and then
 * price, value modifier and flags.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.StoreSystems;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.Controller;
using Slot = Sims3.SimIFace.Slot;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Gardening;

namespace Sims3.Gameplay.Abstracts
{
	public abstract partial class GameObject : ScriptObject, IGameObject, IScriptObject,
		IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent,
		ITooltippable, IDisposable, IAlarmOwner
	{
		#region Prototypes

		public virtual void OnHandToolPlacementOnTerrain()
		{
		}

		/// <summary>
		/// Entry point for a child being slotted into this object while the hand tool is active; it
		/// only forwards to the overridable hook.
		/// </summary>
		public void OnHandToolChildSlottedBase(IGameObject objectPlacedInSlot, Slot slot)
		{
			OnHandToolChildSlotted(objectPlacedInSlot, slot);
		}

		public virtual void OnHandToolChildSlotted(IGameObject objectPlacedInSlot, Slot slot)
		{
		}

		/// <summary>
		/// The slot-specific hook runs first, then the general placement handling, so an override
		/// of OnHandToolPlacementInSlot sees the object before the common placement work.
		/// </summary>
		public void OnHandToolPlacementInSlotBase(IGameObject objectSlottedInto, Slot slot)
		{
			OnHandToolPlacementInSlot(objectSlottedInto, slot);
			OnHandToolPlacementBase();
		}

		public virtual void OnHandToolPlacementInSlot(IGameObject objectSlottedInto, Slot slot)
		{
		}

		public void OnHandToolUndoPlacedFailedBase()
		{
			OnHandToolUndoPlacedFailed();
		}

		public virtual void OnHandToolUndoPlacedFailed()
		{
		}

		/// <summary>
		/// Runs this object's hook, then the moved object's own movement handling, and finally
		/// records its parent and slot in static fields shared by every GameObject. These fields
		/// change only when the moved object has a parent, so an earlier parent and slot stay in
		/// place otherwise.
		/// </summary>
		public void OnHandToolMovementInSlotBase(IGameObject objectPlacedInSlot, Slot slot)
		{
			OnHandToolMovementInSlot(objectPlacedInSlot, slot);
			objectPlacedInSlot.OnHandToolMovementBase();
			if (objectPlacedInSlot.Parent != null)
			{
				sPreviousHandToolMovementParent = objectPlacedInSlot.Parent;
				sPreviousHandToolMovementSlot = slot;
			}
		}

		public virtual void OnHandToolMovementInSlot(IGameObject objectPlacedInSlot, Slot slot)
		{
		}

		public void OnHandToolMovementFromSlotBase(IGameObject objectRemovedFromSlot, Slot slot)
		{
			OnHandToolMovementFromSlot(objectRemovedFromSlot, slot);
		}

		public virtual void OnHandToolMovementFromSlot(IGameObject objectRemovedFromSlot, Slot slot)
		{
		}

		public void OnHandToolHiddenBase()
		{
			OnHandToolHidden();
		}

		public virtual void OnHandToolHidden()
		{
		}

		public void OnHandToolRotatedBase()
		{
			OnHandToolRotated();
		}

		public virtual void OnHandToolRotated()
		{
		}

		/// <summary>
		/// The validity value is passed through to the hook unchanged as a uint.
		/// </summary>
		public void OnHandToolPlacementValidityChangedBase(uint valid)
		{
			OnHandToolPlacementValidityChanged(valid);
		}

		public virtual void OnHandToolPlacementValidityChanged(uint valid)
		{
		}

		public void OnHandToolPlacementModeChangedBase(HandToolPlacementMode mode)
		{
			OnHandToolPlacementModeChanged(mode);
		}

		public virtual void OnHandToolPlacementModeChanged(HandToolPlacementMode mode)
		{
		}

		#region BuildBuyInteraction

		/// <summary>
		/// Reports whether any build/buy interactions exist for this object, using
		/// HasAnyBuildBuyInteractions.
		/// </summary>
		public bool DoesObjectHaveBuildBuyInteractionsBase()
		{
			return HasAnyBuildBuyInteractions();
		}

		/// <summary>
		/// Feeds the scene window's most recent mouse-up pick back into OnPick, so the interactions
		/// come up for the mouse event and hit position of that click.
		/// </summary>
		public void ShowBuildBuyInteractionsBase()
		{
			ScenePickArgs args = UIManager.GetSceneWindow().GetPreviousMouseUpPickArgs();
			OnPick(args.mMouseEvent, args.AsGameObjectHit());
		}

		#endregion

		/// <summary>
		/// Nothing happens when HandToolAllowDragDropBase returns false; the virtual
		/// OnHandToolDragDrop hook only runs for objects without an inventory.
		/// </summary>
		public void OnHandToolDragDropBase()
		{
			// An object that owns an inventory takes the held object into it through the drag helper
			// instead of the normal drop handling.
			if (HandToolAllowDragDropBase())
			{
				if (Inventory != null)
				{
					LiveDragHelperModel.Singleton.RequestAddHandToolObjectToInventory(this);
					return;
				}

				// Normal drag and drop behavior
				OnHandToolDragDrop();
			}
		}

		public virtual void OnHandToolDragDrop()
		{
		}

		public void OnHandToolDeletedBase()
		{
			OnHandToolDeleted();
		}

		public virtual void OnHandToolDeleted()
		{
		}

		public virtual void OnWallsChanged()
		{
		}

		#endregion

		#region Selling

		/// <summary>
		/// Sells at the object's current Value.
		/// </summary>
		public void SellBase()
		{
			SellBase(Value);
		}

		/// <summary>
		/// NotifySellBase runs first and always reports the sale through SoldFor, even when no
		/// funds change hands. Funds are credited and destruction queued only when there is an
		/// active actor with a household and CanBeSold holds. Destroy is queued as a
		/// OneShotFunction on the simulator instead of being called directly, so the object still
		/// exists when this method returns.
		/// </summary>
		public void SellBase(int value)
		{
			NotifySellBase(value);

			Sim actor = Sim.ActiveActor;
			if ((actor != null) && (actor.Household != null) && CanBeSold())
			{
				actor.Household.ModifyFamilyFunds(value);
				Simulator.AddObject(new OneShotFunction(Destroy));
			}
		}

		/// <summary>
		/// Drains the caller's list from the front, so it is empty afterwards. Sellable items are
		/// destroyed at once and their values summed, and the total is credited in a single call.
		/// For example, items worth 10 and 25 where the second cannot be sold add 10 to household
		/// funds. No skill experience or sold events are sent here.
		/// </summary>
		public static void SellAllItems(List<IGameObject> items)
		{
			int money = 0;
			while (items.Count > 0)
			{
				IGameObject go = items[0];
				items.RemoveAt(0);
				if (go.CanBeSoldBase())
				{
					money += go.Value;
					go.Destroy();
				}
			}
			Sim actor = Sim.ActiveActor;
			if ((actor != null) && (actor.Household != null))
			{
				actor.Household.ModifyFamilyFunds(money);
			}
		}

		/// <summary>
		/// Same as the IGameObject overload, but each id is resolved first, and ids that no longer
		/// resolve to an object are dropped without adding money.
		/// </summary>
		public static void SellAllItems(List<ObjectGuid> items)
		{
			int money = 0;
			while (items.Count > 0)
			{
				IGameObject item = items[0].ObjectFromId<IGameObject>();
				items.RemoveAt(0);
				if (item != null && item.CanBeSoldBase())
				{
					money += item.Value;
					item.Destroy();
				}
			}
			Sim actor = Sim.ActiveActor;
			if ((actor != null) && (actor.Household != null))
			{
				actor.Household.ModifyFamilyFunds(money);
			}
		}

		/// <summary>
		/// Uses the active actor as seller and the object's current Value as price.
		/// </summary>
		public void NotifySellBase()
		{
			NotifySellBase(Sim.ActiveActor, Value);
		}

		public void NotifySellBase(int value)
		{
			NotifySellBase(Sim.ActiveActor, value);
		}

		/// <summary>
		/// SoldFor always runs. Skill experience and the sold event need a seller with a household
		/// and a sellable object. The checks below are independent, so an object that matches
		/// several categories feeds every matching skill. Household-wide experience goes to each
		/// Sim in the seller's household that has the skill, separate from the seller-only calls.
		/// </summary>
		public void NotifySellBase(Sim seller, int value)
		{
			SoldFor(value);

			if ((seller != null) && (seller.Household != null) && CanBeSold())
			{
				if (HasFlags(FlagField.WasHarvested))
				{
					// A harvested item counts toward the seller's gardening sales record, not
					// toward every household member's.
					Gardening gardening = seller.SkillManager.GetSkill<Gardening>(SkillNames.Gardening);
					if (gardening != null)
					{
						gardening.HarvestableSold(value);
					}

					foreach (Sim sim in seller.Household.Sims)
					{
						gardening = sim.SkillManager.GetSkill<Gardening>(SkillNames.Gardening);
						if (gardening != null)
						{
							gardening.UpdateXpForEarningMoney(value);
						}
					}
				}

				if (this is INectarBottle)
				{
					NectarSkill nectarSkill = seller.SkillManager.GetSkill<NectarSkill>(SkillNames.Nectar);
					if (nectarSkill != null)
					{
						nectarSkill.SellNectarBottle(value);
					}

					foreach (Sim sim in seller.Household.Sims)
					{
						nectarSkill = sim.SkillManager.GetSkill<NectarSkill>(SkillNames.Nectar);
						if (nectarSkill != null)
						{
							nectarSkill.UpdateXpForEarningMoney(value);
						}
					}
				}

				// For inventions the experience goes to the inventor's skill, and the inventor
				// need not be the seller or in the seller's household. It is skipped when the
				// inventor is missing or not valid.
				if (this is IInvention)
				{
					IInvention invention = this as IInvention;
					SimDescription sd = invention.Inventor;
					if ((sd != null) && sd.IsValid)
					{
						InventingSkill skill = sd.SkillManager.GetSkill<InventingSkill>(SkillNames.Inventing);
						if (skill != null)
						{
							skill.UpdateXpForEarningMoney(value);
						}
					}
				}

				if (this is IScubaCollectible)
				{
					// Uses AddElement rather than GetSkill, unlike the other branches. The sale
					// value is added to the skill's running SimoleonsFromSellingCollectibles total
					// as well as granting experience.
					ScubaDivingSkill scubaSkill = (ScubaDivingSkill)seller.SkillManager.AddElement(SkillNames.ScubaDiving);
					if (scubaSkill != null)
					{
						scubaSkill.SimoleonsFromSellingCollectibles += value;
						scubaSkill.UpdateXpForEarningMoney(value);
					}
				}

				// Sent only after all skill updates, and only when the seller and sellability
				// checks above passed.
				SendObjectSoldEvent(seller, value);
			}
		}

		public void SendObjectSoldEvent(Sim seller)
		{
			SendObjectSoldEvent(seller, Value);
		}

		/// <summary>
		/// kSoldObject is sent for every call. SoldHarvestablesEvent is added only for fruit or
		/// vegetables and carries the value used for the sale.
		/// </summary>
		public void SendObjectSoldEvent(Sim seller, float valueUsed)
		{
			EventTracker.SendEvent(EventTypeId.kSoldObject, seller, this);
			if (Ingredient.IsFruitOrVegetable(this, null))
			{
				EventTracker.SendEvent(new SoldHarvestablesEvent(seller, valueUsed));
			}
		}

		#endregion

		public bool IsOnHandTool
		{
			get
			{
				// Check if this object is the object being held by the hand tool
				if (ObjectId == World.HandToolGetObjectHeld())
					return true;

				// Check if this object is currently being dragged by the live drag interface
				SceneMgrWindow oDraggableWindow = UIManager.GetSceneWindow() as SceneMgrWindow;
				return ((oDraggableWindow != null) && (ObjectId == oDraggableWindow.TopDraggedObject));
			}
		}

		/// <summary>
		/// Counts the objects in the slot stack through this one: ancestors, itself, and its
		/// tallest chain of slotted descendants. Example: an object with one parent that has no
		/// parent gives depth 1, and a child that holds a grandchild gives height 2, so the total
		/// is 1 + 1 + 2 = 4.
		/// </summary>
		private int GetTotalStackHeight()
		{
			return GetParentDepth() + 1 + GetChildHeight();
		}

		/// <summary>
		/// Recurses up the Parent chain, adding one per level; a top-level object returns 0.
		/// </summary>
		private int GetParentDepth()
		{
			GameObject parent = (GameObject)Parent;
			return ((parent != null) ? parent.GetParentDepth() + 1 : 0);
		}

		/// <summary>
		/// For each containment slot holding an object, takes that object's own height plus one and
		/// keeps the largest. An object with no occupied slots returns 0.
		/// </summary>
		private int GetChildHeight()
		{
			int maxChildHeight = 0;
			Slot[] slots = Slots.GetContainmentSlotNames(ObjectId);
			foreach (Slot slot in slots)
			{
				GameObject containedObject = (GameObject)GetContainedObject(slot);
				if (containedObject != null)
				{
					int childHeight = containedObject.GetChildHeight() + 1;
					if (childHeight > maxChildHeight)
					{
						maxChildHeight = childHeight;
					}
				}
			}
			return maxChildHeight;
		}

		/// <summary>
		/// Passes the footprint hash and enabled state to the registered callback; nothing happens
		/// when none is set.
		/// </summary>
		public void OnFootprintChanged(uint footprintNameHash, bool enabled)
		{
			if (OnFootprintChangedCallback != null)
			{
				OnFootprintChangedCallback(this, footprintNameHash, enabled);
			}
		}

		#region SetObject Methods

		/// <summary>
		/// Objects that are not set objects return at once. Room completion is checked before lot
		/// completion, and both can fire in one call. Either one grants lifetime happiness to the
		/// active household. That grant needs the lot to be residential or the household's home
		/// lot.
		/// </summary>
		private void TriggerSetObjectBonus(SetObjectHelper.AddRemove addRemoveOption)
		{
			ISetObject setObject = this as ISetObject;
			if (setObject == null)
			{
				return;
			}
			Lot lot = LotCurrent;
			int roomId = RoomId;
			uint setObjectId = setObject.SetObjectID;
			uint objectType = setObject.ID;

			bool wasTriggered = false;

			// The order in this checking is important
			// we check for room bonus before lot bonus

			// Opening out from room to lot. This is important if the
			// room is about to be complete or just complete, and 
			// simulates bonus can activate in rooms if both are true
			if (SetObjectHelper.IsSetComplete(setObjectId, objectType,
				SetObjectHelper.LocationType.Room, lot, roomId))
			{
				wasTriggered = true;
				// Only Sims currently in the object's room get the room bonus.
				List<Sim> sims = lot.GetObjectsInRoom<Sim>(roomId);
				foreach (Sim sim in sims)
				{
					sim.ActivateSetObjectBonusesOnPlacement(SetObjectHelper.LocationType.Room,
						setObjectId, addRemoveOption);
				}
			}

			if (SetObjectHelper.IsSetComplete(setObjectId, objectType,
				SetObjectHelper.LocationType.Lot, lot, roomId))
			{
				wasTriggered = true;
				// As is now, complete all room bonuses also fulfil the lot bonus
				List<Sim> sims = lot.GetSims();
				foreach (Sim sim in sims)
				{
					sim.ActivateSetObjectBonusesOnPlacement(SetObjectHelper.LocationType.Lot,
						setObjectId, addRemoveOption);
				}
			}

			if (wasTriggered)
			{
				Household myHomeHousehold = Household.ActiveHousehold; ;

				if (myHomeHousehold != null)
				{
					if (LotCurrent.LotType == LotType.Residential ||
						LotCurrent == myHomeHousehold.LotHome)
					{
						// Happiness is applied only when the set has a positive lifetime happiness
						// value, once per actor of the active household.
						uint iLifetimeHappiness = SetObjectHelper.GetLifetimeHappynesForSet(setObjectId);
						if (iLifetimeHappiness > 0)
						{
							foreach (Sim sim in myHomeHousehold.AllActors)
							{
								sim.SimDescription.IncrementLifetimeHappiness(iLifetimeHappiness);
							}
						}
					}
				}
			}
		}

		#endregion

		#region IAlarmOwner

		/// <summary>
		/// Every alarm method here uses the same routing: Sims and objects with no current lot use
		/// the global manager, and other objects use their lot's manager. When the lot has no alarm
		/// manager the call does nothing.
		/// </summary>
		public void AlarmWillYield(AlarmHandle handle)
		{
			if (mLotCurrent == null || this is Sims3.Gameplay.Actors.Sim)
			{
				AlarmManager.Global.AlarmWillYield(handle);
			}
			else if (mLotCurrent != null && mLotCurrent.AlarmManager != null)
			{
				mLotCurrent.AlarmManager.AlarmWillYield(handle);
			}
		}

		/// <summary>
		/// The object is passed as the alarm owner. kInvalidHandle is returned when its lot has no
		/// alarm manager.
		/// </summary>
		public AlarmHandle AddAlarm(float time, TimeUnit unit, AlarmTimerCallback callback, string name, AlarmType alarmType)
		{
			if (mLotCurrent == null || this is Sims3.Gameplay.Actors.Sim)
			{
				return AlarmManager.Global.AddAlarm(time, unit, callback, name, alarmType, this);
			}
			else if (mLotCurrent != null && mLotCurrent.AlarmManager != null)
			{
				return mLotCurrent.AlarmManager.AddAlarm(time, unit, callback, name, alarmType, this);
			}

			return AlarmHandle.kInvalidHandle;
		}

		/// <summary>
		/// The first firing uses the repeat period as its delay. For example, 10 minutes fires
		/// first after 10 minutes and then every 10 minutes.
		/// </summary>
		public AlarmHandle AddAlarmRepeating(float repeatLength, TimeUnit repeatUnit, AlarmTimerCallback callback, string name, AlarmType alarmType)
		{
			return AddAlarmRepeating(repeatLength, repeatUnit, callback, repeatLength, repeatUnit, name, alarmType);
		}

		public AlarmHandle AddAlarmRepeating(float time, TimeUnit unit, AlarmTimerCallback callback, float repeatLength, TimeUnit repeatUnit, string name, AlarmType alarmType)
		{
			if (mLotCurrent == null || this is Sims3.Gameplay.Actors.Sim)
			{
				return AlarmManager.Global.AddAlarmRepeating(time, unit, callback, repeatLength, repeatUnit, name, alarmType, this);
			}
			else if (mLotCurrent != null && mLotCurrent.AlarmManager != null)
			{
				return mLotCurrent.AlarmManager.AddAlarmRepeating(time, unit, callback, repeatLength, repeatUnit, name, alarmType, this);
			}

			return AlarmHandle.kInvalidHandle;
		}

		public AlarmHandle AddAlarmDay(float hourOfDay, DaysOfTheWeek daysToTrigger, AlarmTimerCallback callback, string name, AlarmType alarmType)
		{
			if (mLotCurrent == null || this is Sims3.Gameplay.Actors.Sim)
			{
				return AlarmManager.Global.AddAlarmDay(hourOfDay, daysToTrigger, callback, name, alarmType, this);
			}
			else if (mLotCurrent != null && mLotCurrent.AlarmManager != null)
			{
				return mLotCurrent.AlarmManager.AddAlarmDay(hourOfDay, daysToTrigger, callback, name, alarmType, this);
			}
			return AlarmHandle.kInvalidHandle;
		}

		/// <summary>
		/// A valid handle only has its time reset; the callback, name and type given here are
		/// ignored for it. An invalid handle gets a new alarm, and the new handle is written back
		/// through ref.
		/// </summary>
		public void AddOrResetAlarm(ref AlarmHandle handle, float time, TimeUnit timeUnit, AlarmTimerCallback callback, string alarmName, AlarmType alarmType)
		{
			if (handle != AlarmHandle.kInvalidHandle)
			{
				SetNewAlarmTime(handle, time, timeUnit);
			}
			else
			{
				handle = AddAlarm(time, timeUnit, callback, alarmName, alarmType);
			}
		}

		public void RemoveAlarm(AlarmHandle handle)
		{
			// As in the add methods, Sims and lotless objects use the global alarm manager.
			if (mLotCurrent == null || this is Sims3.Gameplay.Actors.Sim)
			{
				AlarmManager.Global.RemoveAlarm(handle);
			}
			else if (mLotCurrent != null && mLotCurrent.AlarmManager != null)
			{
				mLotCurrent.AlarmManager.RemoveAlarm(handle);
			}
		}

		/// <summary>
		/// Returns 0 when the object's lot has no alarm manager.
		/// </summary>
		public float GetTimeLeft(AlarmHandle handle, TimeUnit unit)
		{
			if (mLotCurrent == null || this is Sims3.Gameplay.Actors.Sim)
			{
				return AlarmManager.Global.GetTimeLeft(handle, unit);
			}
			else if (mLotCurrent != null && mLotCurrent.AlarmManager != null)
			{
				return mLotCurrent.AlarmManager.GetTimeLeft(handle, unit);
			}
			return 0;
		}

		public void UpdateAlarmTime(AlarmHandle handle, float timeDelta, TimeUnit unit)
		{
			if (mLotCurrent == null || this is Sims3.Gameplay.Actors.Sim)
			{
				AlarmManager.Global.UpdateAlarmTime(handle, timeDelta, unit);
			}
			else if (mLotCurrent != null && mLotCurrent.AlarmManager != null)
			{
				mLotCurrent.AlarmManager.UpdateAlarmTime(handle, timeDelta, unit);
			}
		}

		public void SetNewAlarmTime(AlarmHandle handle, float newTime, TimeUnit unit)
		{
			if (mLotCurrent == null || this is Sims3.Gameplay.Actors.Sim)
			{
				AlarmManager.Global.SetNewAlarmTime(handle, newTime, unit);
			}
			else if (mLotCurrent != null && mLotCurrent.AlarmManager != null)
			{
				mLotCurrent.AlarmManager.SetNewAlarmTime(handle, newTime, unit);
			}
		}

		/// <summary>
		/// Returns false when the object's lot has no alarm manager.
		/// </summary>
		public bool SetAlarmType(AlarmHandle handle, AlarmType type)
		{
			if (mLotCurrent == null || this is Sims3.Gameplay.Actors.Sim)
			{
				return AlarmManager.Global.SetAlarmType(handle, type);
			}
			else if (mLotCurrent != null && mLotCurrent.AlarmManager != null)
			{
				return mLotCurrent.AlarmManager.SetAlarmType(handle, type);
			}
			return false;
		}

		#endregion

		public void SetGeometryState(string state)
		{
			World.ObjectSetGeometryVisibilityState(ObjectId, state);
		}

		public virtual bool IsLiveDraggingEnabled()
		{
			return World.IsLiveDraggingEnabled(ObjectId);
		}

		public bool StaysAfterEvict()
		{
			return World.StaysAfterEvict(ObjectId);
		}

		/// <summary>
		/// mLastBlocked is 0 only before the first UpdateBlockTime or after ClearBlockTime. The
		/// property is true while fewer than kBlockingTimeToTestOut game minutes, converted to
		/// ticks, have passed since the last block.
		/// </summary>
		public bool IsBlocked
		{
			get
			{
				// Check to see if we have ever been blocked
				if (mLastBlocked == 0) return false;

				// Need to convert from minutes to ticks first because we don't
				// know the current game speed
				long blockingTimeToTestOut = SimClock.ConvertToTicks(kBlockingTimeToTestOut, TimeUnit.Minutes);

				long timeSinceLastBlocked = SimClock.CurrentTicks - mLastBlocked;

				if (timeSinceLastBlocked < blockingTimeToTestOut)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// True while the blocking score is still below 1, that is, within
		/// kBlockingTimeToLowerScore minutes of the last block.
		/// </summary>
		public bool IsOrHasBeenBlocked
		{
			get
			{
				return (GetBlockingScore() < 1);
			}
		}

		/// <summary>
		/// The score ramps linearly from 0 just after a block back to 1 once the window has passed.
		/// For example, with a window of 100 ticks and 25 ticks elapsed, the score is 25 / 100 =
		/// 0.25. A never-blocked object scores 1.
		/// </summary>
		public float GetBlockingScore()
		{
			// Check to see if we have ever been blocked
			if (mLastBlocked == 0) return 1;

			// Need to convert from minutes to ticks first because we don't
			// know the current game speed
			long blockingTimeToLowerScore = SimClock.ConvertToTicks(kBlockingTimeToLowerScore, TimeUnit.Minutes);

			long timeSinceLastBlocked = SimClock.CurrentTicks - mLastBlocked;

			if (timeSinceLastBlocked < blockingTimeToLowerScore)
			{
				float blockingscore = (float)timeSinceLastBlocked / (float)blockingTimeToLowerScore;
				return blockingscore;
			}
			else
			{
				return 1;
			}
		}

		/// <summary>
		/// Stamps the current tick; IsBlocked and GetBlockingScore measure elapsed time from this
		/// value.
		/// </summary>
		public void UpdateBlockTime()
		{
			mLastBlocked = SimClock.CurrentTicks;
		}

		public void ClearBlockTime()
		{
			mLastBlocked = 0;
		}

		public virtual string BrokenTopic()
		{
			return null;
		}

		public virtual string DirtyTopic()
		{
			return null;
		}

		// IExportableContent Members

		public virtual bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable,
			IPropertyStreamWriter writer)
		{
			// Collects the ids of dynamic components so that import can recreate them before any
			// component reads its data. Each component writes its own data in list order. A
			// dynamic component whose id is 0 still exports its data but will not be recreated.
			// The purchased price is written only when it is not the -1 sentinel, and the flags
			// are cut to 16 bits.
			List<uint> dynamicComponentLists = new List<uint>();
			if (mObjComponents != null)
			{
				foreach (ObjectComponent comp in mObjComponents)
				{
					if (comp is DynamicObjectComponent)
					{
						uint id = DynamicObjectComponent.GetIdByType(comp.GetType());
						if (id != 0)
						{
							dynamicComponentLists.Add(id);
						}
					}
					comp.ExportContent(resKeyTable, objIdTable, writer);
				}
			}

			writer.WriteUint32(kDynamicComponents, dynamicComponentLists.ToArray());
			if (mPurchasedPrice != -1)
				writer.WriteInt32(kPurchasedPriceKey, mPurchasedPrice);
			writer.WriteInt32(kValueModifierKey, mValueModifier);
			writer.WriteUint16(kFlagField, (ushort)(mFlags));
			return true;
		}

		public virtual bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable,
			 IPropertyStreamReader reader)
		{
			// Import mirrors export: dynamic components are recreated from their ids first, then
			// each component imports its data. A failing dynamic component is removed and skipped.
			// A failing built-in component leaves it in place but makes the method return false.
			bool imported = true;
			uint[] dynamicComponentLists;
			reader.ReadUint32(kDynamicComponents, out dynamicComponentLists);
			for (int i = 0; i < dynamicComponentLists.Length; i++)
			{
				System.Type type = DynamicObjectComponent.GetTypeById(dynamicComponentLists[i]);
				if (type != null)
				{
					AddComponentInternal(type, false);
				}
			}
			if (mObjComponents != null)
			{
				int i = 0;
				while (i < mObjComponents.Count)
				{
					ObjectComponent comp = mObjComponents[i];
					if (!comp.ImportContent(resKeyTable, objIdTable, reader))
					{
						if (comp is DynamicObjectComponent)
						{
							RemoveComponentInternal(comp.GetType());
							// Need to be careful in case the component
							// deleted other components (e.g. GardeningComponent
							// removes SimComponent, DoorComponent, and GradeComponent.
							// Also, RoutingComponent.CommonConstruction can remove
							// RoutingComponent and SimComponent)
							if (mObjComponents == null) break;
							// The index is not advanced because removing the component shifts the
							// next one into position i.
							continue;
						}
						else
						{
							imported = false;
						}
					}
					i++;
				}
			}
			// A missing price reads as -1, matching the export rule that omits an unset price.
			reader.ReadInt32(kPurchasedPriceKey, out mPurchasedPrice, -1);
			// int.MinValue marks a value modifier that was never written, and only that case runs
			// InitialDepreciation.
			reader.ReadInt32(kValueModifierKey, out mValueModifier, int.MinValue);
			if (mValueModifier == int.MinValue)
			{
				// This is a new caching player object
				InitialDepreciation();
			}

			ushort field;
			reader.ReadUint16(kFlagField, out field,
				(ushort)(FlagField.IsPersisted | FlagField.DefaultNotAtHome));
			// The InWorld bit is tested on the raw value before mFlags is overwritten, so an
			// object saved outside the world is removed from it on load.
			if ((field & (ushort)FlagField.InWorld) == 0)
			{
				// not in world - e.g. this is a cached object
				RemoveFromWorld();
			}
			mFlags = (FlagField)field;

			// reset ownerlot (in case parent is set
			SetOwnerLot(LotCurrent);

			return imported;
		}

		#region AudioEventModifier

		/// <summary>
		/// Quality is always 0, so a name X becomes X_0.
		/// </summary>
		public static void AudioEventQualityModifier(ulong objectId, ref string name, out int quality)
		{
			quality = 0;
			name += "_" + quality;
		}

		/// <summary>
		/// Appends the sound material of the object's surface 0, so a name X becomes X_ followed by
		/// the material name. When the object is not a surface or the material is Default, it
		/// returns false and leaves the name unchanged.
		/// </summary>
		public static bool AudioEventMaterialModifier(ulong objectId, ref string name)
		{
			ObjectGuid og = new ObjectGuid(objectId);
			ISurface isurface = og.ObjectFromId<ISurface>();
			if (isurface != null)
			{
				SurfaceTypes surfaceType = isurface.GetSoundMaterial(0);
				if (surfaceType == SurfaceTypes.Default)
				{
					return false;
				}
				else
				{
					name += "_" + surfaceType.ToString();
					return true;
				}
			}
			return false;
		}

		#endregion

		#region common interaction

		/// <summary>
		/// Finds all game objects within kRadiusForCommonInteractionObjects of the point and picks
		/// one from them.
		/// </summary>
		internal static GameObject GetObjectForCommonInteraction(Vector3 vector3, GetObjectForCommonInteractionAdditionalTest additionalTest)
		{
			GameObject[] allFoundObjects = Queries.GetObjects<GameObject>(vector3, kRadiusForCommonInteractionObjects);
			return GetObjectForCommonInteraction(allFoundObjects, additionalTest);
		}

		/// <summary>
		/// Keeps objects that allow common interactions, are in the world, and are neither
		/// slot-child previews nor personal property. When an extra test is given it must pass too.
		/// Indices of the survivors are stored and one is picked at random, so each valid object is
		/// equally likely. Returns null when none qualify.
		/// </summary>
		internal static GameObject GetObjectForCommonInteraction(GameObject[] objects, GetObjectForCommonInteractionAdditionalTest additionalTest)
		{
			int totalNumberFound = objects.Length;
			List<int> validobjectIndexes = new List<int>(totalNumberFound);
			for (int i = 0; i < totalNumberFound; i++)
			{
				GameObject o = objects[i];
				if (o.UsableByCommonInteractions && o.HasFlags(FlagField.InWorld)
					&& (!o.CheckObjectPlacement(UserToolUtils.BuildBuyProductType.SlotChildPreview))
					&& (!o.CheckObjectPlacement(UserToolUtils.BuildBuyProductType.PersonalProperty)))
				{
					if (additionalTest != null)
					{
						if (additionalTest(o))
						{
							validobjectIndexes.Add(i);
						}
					}
					else
					{
						validobjectIndexes.Add(i);
					}
				}
			}

			if (validobjectIndexes.Count == 0)
			{
				return null;
			}
			int randomIndex = RandomUtil.GetRandomObjectFromList<int>(validobjectIndexes);
			return objects[randomIndex];
		}

		#endregion

		public void ObjectStateChanged()
		{
			ObjectStateChanged(false);
		}

		/// <summary>
		/// Sims that only reference the object are told to exit when their current interaction
		/// targets it. Sims actively using it are left alone, except that with cancelPostures true
		/// their posture is cancelled when this object is its container. Routing references get the
		/// exit reason whatever they are doing. The state-change event is sent at the end in every
		/// case.
		/// </summary>
		public void ObjectStateChanged(bool cancelPostures)
		{
			foreach (Sim sim in mReferenceList)
			{
				if (mActorsUsingMe.Contains(sim))
				{
					continue;
				}
				InteractionInstance interaction = sim.CurrentInteraction;
				if ((interaction != null) && (interaction.Target == this))
				{
					sim.AddExitReason(ExitReason.ObjectStateChanged);
				}
			}
			if (cancelPostures)
			{
				foreach (Sim sim in mActorsUsingMe)
				{
					if ((sim.Posture != null) && (sim.Posture.Container == this))
					{
						sim.Posture.CancelPosture(sim);
					}
				}
			}

			if (mRoutingReferenceList != null)
			{
				foreach (Sim sim in mRoutingReferenceList)
				{
					if (mActorsUsingMe.Contains(sim))
					{
						continue;
					}
					sim.AddExitReason(ExitReason.ObjectStateChanged);
				}
			}
			EventTracker.SendEvent(EventTypeId.kObjectStateChanged, null, this);
		}

		// Despite the name, this method is intended to be used to limit the amount of DnP notifcations sent to non-resident
		// home lot household memebers, advising them of changes made to objects on the lot they have no control over.
		public bool IsObjectValidSubjectForHouseholdDnP(Household h)
		{
			// An object on the household's home lot always qualifies. Otherwise it qualifies when
			// an actor holds it in either hand or it sits in an actor's, the shared family or the
			// shared fridge inventory. The inventory checks run only when the object is flagged as
			// in an inventory.
			if (LotCurrent == h.LotHome)
			{
				return true;
			}

			// We have the object, check if it is being held
			foreach (Sim s in h.AllActors)
			{
				if (s.GetObjectInLeftHand() == this || s.GetObjectInRightHand() == this)
				{
					return true;
				}

				if (InInventory && (s.Inventory != null) && s.Inventory.Contains(this))
				{
					return true;
				}
			}

			if (InInventory)
			{
				if ((h.SharedFamilyInventory != null) && (h.SharedFamilyInventory.Inventory != null) && h.SharedFamilyInventory.Inventory.Contains(this))
				{
					return true;
				}

				if ((h.SharedFridgeInventory != null) && (h.SharedFridgeInventory.Inventory != null) && h.SharedFridgeInventory.Inventory.Contains(this))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Compares exact runtime types, so a subclass instance does not match its base type.
		/// </summary>
		public bool IsThisObjectOfSameType(IGameObject obj, object customData)
		{
			if (obj.GetType() == this.GetType())
			{
				return true;
			}

			return false;
		}

		public virtual InteractionDefinition GetTurnOffInteraction()
		{
			return null;
		}

		#region Route Methods

		/// <summary>
		/// Returns null for objects without a routing component.
		/// </summary>
		public Route CreateRoute()
		{
			RoutingComponent routingComponent = RoutingComponent;
			if (routingComponent != null)
			{
				return routingComponent.CreateRoute();
			}

			return null;
		}

		/// <summary>
		/// Returns false when there is no routing component or the route fails.
		/// </summary>
		public virtual bool DoRoute(Route r)
		{
			RoutingComponent routingComponent = RoutingComponent;
			return ((routingComponent != null) && routingComponent.DoRoute(r));
		}

		/// <summary>
		/// Discards the lot id of the point.
		/// </summary>
		private bool ValidRoamingPathPoint(Vector3 pt)
		{
			ulong lotId;
			return ValidRoamingPathPoint(pt, out lotId);
		}

		/// <summary>
		/// Passes false as the third argument of the three-argument overload.
		/// </summary>
		private bool ValidRoamingPathPoint(Vector3 pt, out ulong lotIdOfPt)
		{
			return ValidRoamingPathPoint(pt, out lotIdOfPt, false);
		}

		#endregion
	}
}
