/*
 * Manages a game object's physical presence: wall placement tests, look-at tuning, diagnostic
 * strings, moving to a usable spot, showing and hiding in the world, destruction and cloning.
 * Reset spreads through connected objects by way of a ResetInformation worklist. DoRootReset seeds
 * the worklist, and each object's DoReset adds the sims using, referencing or routing to it, along
 * with its slotted children and its parent. AddToWorld, RemoveFromWorld and Destroy each recurse
 * into the objects held in containment slots. Cloning first creates a bare copy, then copies
 * design patterns, then round-trips script data through an in-memory property stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Core;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;

namespace Sims3.Gameplay.Abstracts
{
	public abstract partial class GameObject : ScriptObject, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent, ITooltippable, IDisposable, IAlarmOwner
	{
		/// <summary>
		/// True only for an in-world wall object whose own lot tile and the tile one forward vector
		/// behind it both resolve, and a wall separates them. A zero result from GetLotLocation
		/// counts as failure.
		/// </summary>
		public virtual bool IsOnWall
		{
			get
			{
				if (!InWorld)
				{
					return false;
				}
				if (!IsWallObject)
				{
					return false;
				}
				LotLocation aLotLocation = LotLocation.Invalid;
				LotLocation bLotLocation = LotLocation.Invalid;
				if (World.GetLotLocation(Position, ref aLotLocation) == 0)
				{
					return false;
				}
				if (World.GetLotLocation(Position - ForwardVector, ref bLotLocation) == 0)
				{
					return false;
				}
				return World.WallExistsBetween(LotCurrent.LotId, aLotLocation, bLotLocation);
			}
		}

		/// <summary>
		/// Tests against LightBlocking walls between a point 0.1 ahead of testPos and a point
		/// behind it. When the product of the absolute x and z facing components exceeds 0.5, the
		/// case is treated as diagonal and the back point sits 0.6 units behind. Otherwise it sits
		/// one full forward vector behind.
		/// </summary>
		public virtual bool WouldBeOnWallAtPosition(Vector3 testPos)
		{
			if (!InWorld || !IsWallObject)
			{
				return false;
			}
			bool isDiagonal = Math.Abs(ForwardVector.x) * Math.Abs(ForwardVector.z) > 0.5f;
			if (isDiagonal)
			{
				Vector3 diagonalFront = testPos + 0.1f * ForwardVector;
				Vector3 diagonalBack = testPos - 0.6f * ForwardVector;
				return World.WallExistsBetweenPoints(LotCurrent.LotId, diagonalFront, diagonalBack, eRoomDefinition.LightBlocking);
			}
			Vector3 frontPos = testPos + 0.1f * ForwardVector;
			Vector3 backPos = testPos - ForwardVector;
			return World.WallExistsBetweenPoints(LotCurrent.LotId, frontPos, backPos, eRoomDefinition.LightBlocking);
		}

		/// <summary>
		/// Returns 0 when there is no look-at tuning or its slot name is empty. Otherwise it
		/// returns the 32-bit hash of that name.
		/// </summary>
		public uint GetSlotNameHashToLookAt()
		{
			LookAtTuning lookAtTuning = LookAtTuning;
			if (lookAtTuning != null)
			{
				string slotName = lookAtTuning.SlotNameHashToLookAt;
				if (slotName == "")
				{
					return 0u;
				}
				return ResourceUtils.HashString32(slotName);
			}
			return 0u;
		}

		/// <summary>
		/// Requires tuning with a strictly positive interestingness, so an interestingness of 0 or
		/// less means the object cannot be looked at.
		/// </summary>
		public virtual bool CanBeLookedAt => LookAtTuning != null && LookAtTuning.LookAtInterestingness > 0;

		/// <summary>
		/// The base version ignores the watcher and reports the tuned value, or 0 when there is no
		/// tuning.
		/// </summary>
		public virtual int GetLookAtInterestingness(Sim watcher)
		{
			LookAtTuning lookAtTuning = LookAtTuning;
			if (lookAtTuning != null)
			{
				return lookAtTuning.LookAtInterestingness;
			}
			return 0;
		}

		/// <summary>
		/// The base logging methods discard their input, so any output depends on an override.
		/// </summary>
		public virtual void Log(LogLevel level, string group, string message)
		{
		}

		public virtual void LogD(string group, string message)
		{
		}

		public virtual void LogI(string group, string message)
		{
		}

		public virtual void LogW(string group, string message)
		{
		}

		public virtual void LogE(string group, string message)
		{
		}

		/// <summary>
		/// Suffixes the group with the class name, for example "Anim" becomes "Anim Object:"
		/// followed by GetClassName().
		/// </summary>
		private string FormatClassnameForLog(string group)
		{
			return group + " Object:" + GetClassName();
		}

		/// <summary>
		/// Builds a multi-line report with one field per line. If anything throws while the report
		/// is built, the exception text is returned in its place, so callers always get a string.
		/// </summary>
		public string GetObjectLocationInformation()
		{
			try
			{
				StringBuilder sb = new StringBuilder();
				sb.AppendFormat($"\n Name: {GetLocalizedName()}");
				sb.AppendFormat($"\n Type: {GetType()}");
				sb.AppendFormat($"\n Object id: {ObjectId}");
				sb.AppendFormat($"\n Position: {Position}");
				sb.AppendFormat($"\n Room id: {RoomId}");
				sb.AppendFormat($"\n Level: {Level}");
				sb.AppendFormat($"\n Flags: {mFlags}");
				Lot currentLot = LotCurrent;
				if (currentLot != null)
				{
					sb.Append($"\n Lot: {currentLot}");
					sb.Append($"\n Lot Name: {currentLot.Name}");
					sb.Append($"\n Lot Address: {currentLot.Address}");
				}
				else
				{
					sb.AppendFormat("\n Lot: Invalid");
				}
				return sb.ToString();
			}
			catch (Exception ex)
			{
				return ex.ToString();
			}
		}

		/// <summary>
		/// Emits the same fields as one tab-separated row. When there is no current lot, three
		/// "Null Lot" cells are written so the column count matches rows that have a lot. There is
		/// no exception guard here.
		/// </summary>
		public string GetTabDelimitedObjectLocationInformation()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(GetLocalizedName());
			sb.AppendFormat($"\t{GetType()}");
			sb.AppendFormat($"\t{ObjectId}");
			sb.AppendFormat($"\t{Position}");
			sb.AppendFormat($"\t{RoomId}");
			sb.AppendFormat($"\t{Level}");
			sb.AppendFormat($"\t{mFlags}");
			Lot currentLot = LotCurrent;
			if (currentLot != null)
			{
				sb.Append($"\t{currentLot}");
				sb.Append($"\t{currentLot.Name}");
				sb.Append($"\t{currentLot.Address}");
			}
			else
			{
				sb.AppendFormat($"\tNull Lot");
				sb.AppendFormat($"\tNull Lot");
				sb.AppendFormat($"\tNull Lot");
			}
			return sb.ToString();
		}

		/// <summary>
		/// Objects in an inventory are already counted as safe. Otherwise it searches near the
		/// current position, then near the owner lot's mailbox. Each search is retried once with
		/// every boolean constraint removed before it is given up.
		/// </summary>
		public virtual bool AttemptToPutInSafeLocation(bool sendHome)
		{
			if (InInventory)
			{
				return true;
			}
			Vector3 returnVector = Vector3.Invalid;
			Vector3 returnForward = Vector3.Invalid;
			World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(Position);
			// When sendHome is set and the object is off its owner lot, this local search is
			// skipped. returnVector then stays Invalid, which forces the mailbox search.
			if (!sendHome || mOwnerLot == LotCurrent)
			{
				if (!GlobalFunctions.FindGoodLocation(this, fglParams, out returnVector, out returnForward))
				{
					fglParams.BooleanConstraints = FindGoodLocationBooleans.None;
					GlobalFunctions.FindGoodLocation(this, fglParams, out returnVector, out returnForward);
				}
			}
			if (returnVector == Vector3.Invalid && mOwnerLot != null)
			{
				Mailbox mailbox = mOwnerLot.FindMailbox();
				if (mailbox != null)
				{
					fglParams.StartPosition = mailbox.Position;
					// Near the mailbox the first attempt allows slopes and off-lot spots, and only
					// the retry drops all constraints.
					fglParams.BooleanConstraints = FindGoodLocationBooleans.AllowOnSlopes | FindGoodLocationBooleans.AllowOffLot;
					if (!GlobalFunctions.FindGoodLocation(this, fglParams, out returnVector, out returnForward))
					{
						fglParams.BooleanConstraints = FindGoodLocationBooleans.None;
						GlobalFunctions.FindGoodLocation(this, fglParams, out returnVector, out returnForward);
					}
				}
			}
			if (returnVector != Vector3.Invalid)
			{
				ResetBindPoseWithRotation();
				SetPosition(returnVector);
				SetForward(returnForward);
				// AddToWorld rebuilds the hidden flags and the commodity map only when the InWorld
				// flag is clear. Removing first guarantees that rebuild runs at the new spot.
				RemoveFromWorld();
				AddToWorld();
				// Clears any hiding and restores full opacity so the relocated object is visible.
				SetHiddenFlags(HiddenFlags.Nothing);
				SetOpacity(1f, 0f);
				return true;
			}
			return false;
		}

		public void ClearReferenceList()
		{
			mReferenceList.Clear();
		}

		/// <summary>
		/// When true, DoRootReset resets only this object and does not drain the worklist.
		/// </summary>
		protected virtual bool IsSimulating => false;

		/// <summary>
		/// Runs the full reset cascade from a fresh ResetInformation before the base reset runs.
		/// </summary>
		public sealed override void OnReset()
		{
			DoRootReset(new ResetInformation());
			base.OnReset();
		}

		public void SetObjectToReset()
		{
			SetObjectToReset(new ResetInformation());
		}

		protected virtual void SetObjectToReset(ResetInformation resetInformation)
		{
			DoRootReset(resetInformation);
		}

		/// <summary>
		/// A simulating object is marked and reset directly, and the objects its DoReset queues are
		/// left for whoever owns resetInformation. Otherwise this object seeds the worklist, and
		/// the loop keeps taking pending objects until none remain. Each one is marked as reset
		/// before its DoReset runs, and that DoReset can queue further objects.
		/// </summary>
		private void DoRootReset(ResetInformation resetInformation)
		{
			if (IsSimulating)
			{
				resetInformation.SetObjectAsReset(this);
				DoReset(resetInformation);
				return;
			}
			resetInformation.AddObjectToReset(this);
			while (resetInformation.HasPendingObjects)
			{
				GameObject pendingObject = resetInformation.NextPendingObject;
				resetInformation.SetObjectAsReset(pendingObject);
				pendingObject.DoReset(resetInformation);
			}
		}

		/// <summary>
		/// Resets components and alarms first, then gathers related objects into the worklist.
		/// After that it clears the user and reference lists, resets the line, stops animation and
		/// drops scheduled one-shot functions. It notifies the parent last.
		/// </summary>
		protected virtual void DoReset(ResetInformation resetInformation)
		{
			if (mObjComponents != null)
			{
				for (int i = 0; i < mObjComponents.Count; i++)
				{
					mObjComponents[i].OnReset();
				}
			}
			if (mLotCurrent != null)
			{
				AlarmManager alarmManager = mLotCurrent.AlarmManager;
				if (alarmManager != null)
				{
					alarmManager.OnReset(this);
				}
			}
			// With breakConnections false, slotted children and the parent are only queued for
			// reset. They stay attached.
			ResetParentingHierarchy(resetInformation, breakConnections: false);
			foreach (Sim item in mActorsUsingMe)
			{
				if (item != null)
				{
					resetInformation.AddObjectToReset(item);
				}
			}
			mActorsUsingMe.Clear();
			// Purging runs over a snapshot, so the loop stays valid if PurgeInteractions changes
			// mReferenceList. Sims that are already destroyed are skipped.
			List<Sim> pendingClear = new List<Sim>(mReferenceList);
			foreach (Sim item2 in pendingClear)
			{
				if (item2 != null && !item2.HasBeenDestroyed)
				{
					item2.InteractionQueue.PurgeInteractions(this);
				}
			}
			// Walks the live list after the purge, so only sims still referencing the object are
			// queued.
			foreach (Sim item3 in mReferenceList)
			{
				if (item3 != null)
				{
					resetInformation.AddObjectToReset(item3);
				}
			}
			mReferenceList.Clear();
			if (mRoutingReferenceList != null)
			{
				foreach (Sim item4 in mRoutingReferenceList)
				{
					if (item4 != null)
					{
						resetInformation.AddObjectToReset(item4);
					}
				}
				mRoutingReferenceList.Clear();
			}
			if (SimLine != null)
			{
				SimLine.DoReset();
			}
			AnimationUtil.StopAllAnimation(this);
			RemoveOneShotFunctionOnReset(ObjectId);
			if (Parent is GameObject gameObject)
			{
				gameObject.OnChildReset();
			}
		}

		/// <summary>
		/// Hook for subclasses. DoReset calls it on the parent of every child that is reset.
		/// </summary>
		protected virtual void OnChildReset()
		{
		}

		/// <summary>
		/// The ResetInformation made here is never drained, so queued objects are not reset by this
		/// call. Its lasting effects are the child handling done when breakConnections is true and
		/// the destruction of slot children that have no script object.
		/// </summary>
		public void ResetParentingHierarchy(bool breakConnections)
		{
			ResetParentingHierarchy(new ResetInformation(), breakConnections);
		}

		/// <summary>
		/// Visits every child in every containment slot, skipping invalid ids and the plumb bob.
		/// Every child that has a script object is queued for reset whether or not connections are
		/// broken.
		/// </summary>
		protected void ResetParentingHierarchy(ResetInformation resetInformation, bool breakConnections)
		{
			Inventory inventory = Inventory;
			Slot[] containmentSlots = GetContainmentSlots();
			PlumbBob plumbBob = PlumbBob.Singleton;
			Slot[] array = containmentSlots;
			for (int i = 0; i < array.Length; i++)
			{
				ObjectGuid[] children = Slots.GetChildren(ObjectId, array[i]);
				foreach (ObjectGuid guid in children)
				{
					if (guid == ObjectGuid.InvalidObjectGuid || (plumbBob != null && guid == plumbBob.ObjectId))
					{
						continue;
					}
					GameObject gameObject = GetObjectPreInit(guid);
					if (gameObject != null)
					{
						// When detaching, a child that belongs to an inventory is parked out of
						// world and released. Otherwise it goes into this object's inventory if it
						// fits, then to a safe location. A child that fits none of these is
						// destroyed.
						if (breakConnections)
						{
							gameObject.UnParent();
							bool isHandled = false;
							ItemComponent ic = gameObject.ItemComp;
							if (ic != null)
							{
								if (ic.InventoryParent != null)
								{
									gameObject.RemoveFromWorld();
									gameObject.SetPosition(Vector3.OutOfWorld);
									ic.InventoryParent.SetNotInUse(gameObject);
									isHandled = true;
								}
								else if (inventory != null && ic.CanAddToInventory(inventory))
								{
									inventory.TryToAdd(gameObject);
									isHandled = true;
								}
							}
							if (!isHandled && !gameObject.AttemptToPutInSafeLocation(sendHome: false))
							{
								gameObject.Destroy();
							}
						}
						resetInformation.AddObjectToReset(gameObject);
					}
					else
					{
						// A slotted id with no script object behind it is destroyed at the
						// simulator level.
						Simulator.DestroyObject(guid);
					}
				}
			}
			// The parent is always queued, and it is unparented only when connections are being
			// broken.
			if (Parent is GameObject gameObject2)
			{
				if (breakConnections)
				{
					UnParent();
				}
				resetInformation.AddObjectToReset(gameObject2);
			}
		}

		public virtual void OnReplace()
		{
		}

		public void SetPosition(float x, float z)
		{
			// Drops the object onto the terrain height at (x, z).
			Vector3 vector = new Vector3(x, World.GetTerrainHeight(x, z), z);
			Sims3.SimIFace.Objects.SetPosition(ObjectId, vector);
		}

		public void SetPosition(Vector3 pos)
		{
			Sims3.SimIFace.Objects.SetPosition(ObjectId, pos);
		}

		/// <summary>
		/// A null target leaves the position unchanged.
		/// </summary>
		public void SetPosition(IGameObject obj, Slot slotName)
		{
			if (obj != null)
			{
				Vector3 position = obj.GetSlotPosition(slotName);
				Sims3.SimIFace.Objects.SetPosition(ObjectId, position);
			}
		}

		public void SetRotation(float angle)
		{
			Sims3.SimIFace.Objects.SetRotation(ObjectId, angle);
		}

		public void SetForward(Vector3 forward)
		{
			// A zero vector is ignored, so the previous facing is kept.
			if (forward != Vector3.Empty)
			{
				Sims3.SimIFace.Objects.SetForward(ObjectId, forward);
			}
		}

		public void DoPreLeavingValidSpatialConfiguration()
		{
			Sims3.SimIFace.Objects.DoPreLeavingValidSpatialConfiguration(ObjectId);
		}

		public void DoPostReachingValidSpatialConfiguration()
		{
			Sims3.SimIFace.Objects.DoPostReachingValidSpatialConfiguration(ObjectId);
		}

		public float GetDistanceToObject(IGameObject other)
		{
			return (other.Position - Position).Length();
		}

		public float GetDistanceToObjectSquared(IGameObject other)
		{
			return (other.Position - Position).LengthSqr();
		}

		/// <summary>
		/// Gives the cosine between this object's facing and the direction to target. For example,
		/// 1 means straight ahead, 0 means to the side and -1 means directly behind.
		/// </summary>
		public float GetDotProductToObject(GameObject target)
		{
			Vector3 vector = ForwardVector.Normalize();
			return vector * (target.Position - Position).Normalize();
		}

		public float GetDistanceToCameraTarget()
		{
			return CameraController.GetDistanceFromTargetToObject(ObjectId);
		}

		public virtual bool IsObjectInFrontOfMe(IGameObject gameObject)
		{
			return false;
		}

		public virtual float ObjectFacingMe(IGameObject gameObject)
		{
			return ObjectFacingMeBase(gameObject);
		}

		/// <summary>
		/// Clamps negative values to 0, so results run from 0 to 1, and anything behind counts as
		/// not facing at all.
		/// </summary>
		protected float ObjectFacingMeBase(IGameObject gameObject)
		{
			float num = GetDotProductToObject(gameObject as GameObject);
			if (num < 0f)
			{
				num = 0f;
			}
			return num;
		}

		/// <summary>
		/// Multiplies the two facings, so the result is 0 if either object faces away. For example,
		/// 1 × 0.5 gives 0.5.
		/// </summary>
		public static float MutuallyFacing(IGameObject gameObjectA, IGameObject gameObjectB)
		{
			return gameObjectA.ObjectFacingMe(gameObjectB) * gameObjectB.ObjectFacingMe(gameObjectA);
		}

		/// <summary>
		/// Converts the angle between the facing and the target direction to degrees, since
		/// 57.2957… is 180/π. The allowed cone is Sim.VisionCone plus 160 divided by the squared
		/// distance, so near points get a wider cone. For example, at distance 4 the cone gains
		/// 160/16 = 10 degrees, and the angle is compared against half the total.
		/// </summary>
		public bool PointIsInVisionCone(Vector3 target)
		{
			float lengthSqr = (Position - target).LengthSqr();
			Vector3 vector = (target - Position).Normalize();
			float num = (float)(Math.Acos(vector * ForwardVector) * 57.295779513082323);
			float num2 = Sim.VisionCone + 160f / lengthSqr;
			if (num > num2 / 2f)
			{
				return false;
			}
			return true;
		}

		public HiddenFlags GetHiddenFlags()
		{
			return (HiddenFlags)World.ObjectGetHiddenFlags(ObjectId);
		}

		/// <summary>
		/// The world is updated only while the object is in it. The flag bits are always mirrored
		/// locally, with 1 as model, 2 as footprint and 4 as dark lot, so AddToWorld can reapply
		/// hiding that was set while the object was out of the world.
		/// </summary>
		public void SetHiddenFlags(HiddenFlags hiddenFlags)
		{
			if (HasFlags(FlagField.InWorld))
			{
				World.ObjectSetHiddenFlags(((ITask)Proxy).ObjectId, (uint)hiddenFlags);
			}
			SetFlags(FlagField.HiddenFlagsFootprint, ((uint)hiddenFlags & 2u) != 0);
			SetFlags(FlagField.HiddenFlagsModel, ((uint)hiddenFlags & 1u) != 0);
			SetFlags(FlagField.HiddenFlagsDarkLot, ((uint)hiddenFlags & 4u) != 0);
		}

		public void ResetParentVisibilityFlags()
		{
			World.ObjectResetParentVisibilityFlags(ObjectId);
		}

		public bool InWorld => HasFlags(FlagField.InWorld);

		public bool InInventory => HasFlags(FlagField.InInventory);

		public bool IsHiddenForDarkLot => HasFlags(FlagField.HiddenFlagsDarkLot);

		public virtual bool PreTransition(InteractionInstance instance)
		{
			return true;
		}

		/// <summary>
		/// Contained objects are removed before this one. The flag block runs only once, so a
		/// second call skips re-hiding and the state-change notification, but it still repeats the
		/// look-at removal and the recursion.
		/// </summary>
		public virtual void RemoveFromWorld()
		{
			if (LotCurrent != null && CanBeLookedAt)
			{
				LotCurrent.RemoveRoomLookAt(this, RoomId);
			}
			Slot[] containmentSlotNames = Slots.GetContainmentSlotNames(ObjectId);
			GameObject gameObject = null;
			Slot[] array = containmentSlotNames;
			foreach (Slot slotName in array)
			{
				gameObject = GetContainedObject(slotName) as GameObject;
				if (gameObject != null)
				{
					gameObject.RemoveFromWorld();
				}
			}
			if (HasFlags(FlagField.InWorld))
			{
				RemoveFlags(FlagField.InWorld);
				SetCommodityInteractionMap(null);
				// Setting every bit hides the object completely while it is out of the world.
				World.ObjectSetHiddenFlags(((ITask)Proxy).ObjectId, uint.MaxValue);
				ObjectStateChanged();
			}
		}

		/// <summary>
		/// Registers look-at interest and detects the world-lot footprint case. Only a transition
		/// into the world rebuilds the hidden mask from the locally stored bits. Contained objects
		/// are added after this one.
		/// </summary>
		public virtual void AddToWorld()
		{
			bool isWorldFootprint = false;
			if (LotCurrent != null)
			{
				if (CanBeLookedAt)
				{
					LotCurrent.AddRoomLookAt(this, RoomId);
				}
				if (LotCurrent.IsWorldLot && this is IHasFootprintOnWorldLot)
				{
					isWorldFootprint = true;
				}
			}
			if (!HasFlags(FlagField.InWorld))
			{
				AddFlags(FlagField.InWorld);
				HiddenFlags hiddenFlags = HiddenFlags.Nothing;
				if (HasFlags(FlagField.HiddenFlagsFootprint))
				{
					hiddenFlags |= HiddenFlags.Footprint;
				}
				if (HasFlags(FlagField.HiddenFlagsModel))
				{
					hiddenFlags |= HiddenFlags.Model;
				}
				// Dark-lot hiding applies only if dark-lot rendering is enabled on the current
				// lot, even when the stored bit is set.
				if (HasFlags(FlagField.HiddenFlagsDarkLot) && LotCurrent != null && World.IsDarkLotRenderingEnabled(LotCurrent.LotId))
				{
					hiddenFlags |= HiddenFlags.DarkLot;
				}
				if (isWorldFootprint)
				{
					World.ObjectSetHiddenFlagsWithWorldFootprint(((ITask)Proxy).ObjectId, (uint)hiddenFlags);
				}
				else
				{
					World.ObjectSetHiddenFlags(((ITask)Proxy).ObjectId, (uint)hiddenFlags);
				}
				UpdateCommodityInteractionMap();
			}
			Slot[] containmentSlotNames = Slots.GetContainmentSlotNames(ObjectId);
			GameObject gameObject = null;
			Slot[] array = containmentSlotNames;
			foreach (Slot slotName in array)
			{
				gameObject = GetContainedObject(slotName) as GameObject;
				if (gameObject != null)
				{
					gameObject.AddToWorld();
				}
			}
		}

		/// <summary>
		/// Non-virtual entry point to the overridable CanBeSold.
		/// </summary>
		public bool CanBeSoldBase()
		{
			return CanBeSold();
		}

		public virtual bool CanBeSold()
		{
			return true;
		}

		/// <summary>
		/// Credits the sale value to the sculptor's Sculpting skill, both as a sculpture sale and
		/// as earned-money XP. Nothing happens when there is no sculpture component, artist or
		/// skill.
		/// </summary>
		public virtual void SoldFor(int value)
		{
			if (SculptureComponent != null && SculptureComponent.Artist != null && SculptureComponent.Artist.SkillManager.GetElement(SkillNames.Sculpting) is SculptingSkill sculptingSkill)
			{
				sculptingSkill.SculptureSold(value, this);
				sculptingSkill.UpdateXpForEarningMoney(value);
			}
		}

		public static void DestroyObject(IGameObject obj)
		{
			if (obj != null)
			{
				obj.Destroy();
			}
		}

		/// <summary>
		/// Pulls the object out of its inventory first. Without an item component, the owner
		/// household's shared family inventory is used; otherwise the item component's inventory
		/// parent is used. Slot names are read before UnParent, then each contained object is
		/// destroyed before the base destroy.
		/// </summary>
		public override void Destroy()
		{
			if (InInventory)
			{
				if (ItemComp == null)
				{
					if (mOwnerLot != null && mOwnerLot.Household != null && mOwnerLot.Household.SharedFamilyInventory != null && mOwnerLot.Household.SharedFamilyInventory.Inventory != null)
					{
						mOwnerLot.Household.SharedFamilyInventory.Inventory.RemoveByForce(this, true);
					}
				}
				else
				{
					Inventory inventory = ItemComp.InventoryParent;
					if (inventory != null)
					{
						inventory.RemoveByForce(this, true);
					}
				}
			}
			Slot[] containmentSlotNames = Slots.GetContainmentSlotNames(ObjectId);
			GameObject gameObject = null;
			UnParent();
			Slot[] array = containmentSlotNames;
			for (int i = 0; i < array.Length; i++)
			{
				gameObject = GetContainedObject(array[i]) as GameObject;
				if (gameObject != null)
				{
					gameObject.Destroy();
				}
			}
			base.Destroy();
		}

		public virtual bool PackForMovingOverride()
		{
			return false;
		}

		/// <summary>
		/// If Copy yields a FailureObject, it is returned untouched. Otherwise design patterns are
		/// copied, then script data. If script data fails, the copy is destroyed, and that same
		/// reference is what gets returned.
		/// </summary>
		public virtual IGameObject Clone()
		{
			IGameObject gameObject = Copy();
			if (!(gameObject is FailureObject))
			{
				SortedList<string, bool> patchNames = new SortedList<string, bool>();
				SortedList<string, Complate> patternList = Complate.ExtractPatterns(ObjectId, patchNames);
				DesignModeSwap pTransactionRec = Complate.SetupDesignSwap(gameObject.ObjectId, patternList, false, patchNames);
				if (pTransactionRec != null)
				{
					pTransactionRec.ApplyToObject();
				}
				if (CloneScriptData(gameObject))
				{
					return gameObject;
				}
				gameObject.Destroy();
			}
			return gameObject;
		}

		public virtual ResourceKey GetResourceKeyForClone(bool movingOut)
		{
			return GetResourceKey();
		}

		public IGameObject Copy()
		{
			return Copy(movingOut: false);
		}

		/// <summary>
		/// Objects marked IDoNotDuplicateOnClone return themselves. Others are created from the
		/// clone resource key, out of the world and facing +Z.
		/// </summary>
		public virtual IGameObject Copy(bool movingOut)
		{
			if (this is IDoNotDuplicateOnClone)
			{
				return this;
			}
			return GlobalFunctions.CreateObject(GetResourceKeyForClone(movingOut), Vector3.OutOfWorld, 0, Vector3.UnitZ);
		}

		/// <summary>
		/// Copies each object with movingOut set. In-use candidates are skipped, and failed copies
		/// are destroyed. A repeated original in objList makes the dictionary Add throw. If the
		/// batch script-data copy succeeds, the loaded objects it reports are destroyed and its
		/// result list is returned. If it fails, every kept clone is destroyed and null is
		/// returned.
		/// </summary>
		public static List<IGameObject> CloneObjects(List<IGameObject> objList, Dictionary<ObjectGuid, ObjectGuid> originalsToClones)
		{
			List<IGameObject> list = new List<IGameObject>();
			List<IGameObject> list2 = new List<IGameObject>();
			foreach (IGameObject obj in objList)
			{
				IGameObject candidate = obj.Copy(movingOut: true);
				if (candidate.InUse)
				{
					continue;
				}
				if (candidate is FailureObject)
				{
					candidate.Destroy();
					continue;
				}
				originalsToClones?.Add(((IScriptObject)obj).ObjectId, ((IScriptObject)candidate).ObjectId);
				SortedList<string, bool> patchNames = new SortedList<string, bool>();
				SortedList<string, Complate> patternList = Complate.ExtractPatterns(((IScriptObject)obj).ObjectId, patchNames);
				DesignModeSwap pTransactionRec = Complate.SetupDesignSwap(((IScriptObject)candidate).ObjectId, patternList, false, patchNames);
				if (pTransactionRec != null)
				{
					pTransactionRec.ApplyToObject();
				}
				list2.Add(obj);
				list.Add(candidate);
			}
			List<IGameObject> list3 = new List<IGameObject>();
			List<IGameObject> loadedObjects = new List<IGameObject>();
			if (CloneScriptDataList(list2, list, list3, loadedObjects))
			{
				foreach (IGameObject item in loadedObjects)
				{
					item.Destroy();
				}
				return list3;
			}
			foreach (IGameObject item2 in list)
			{
				item2.Destroy();
			}
			return null;
		}

		/// <summary>
		/// Exports this object's content into a memory stream and maps its id to the clone's id, or
		/// invalidates the id when there is no entry to remap. The stream is then rewound and
		/// imported into the clone, and post-import callbacks run. Both sides must succeed, and an
		/// IDoNotDuplicateOnClone side counts as success. Any exception yields false.
		/// </summary>
		private bool CloneScriptData(IGameObject clone)
		{
			ResKeyTable resourceTable = new ResKeyTable();
			ObjectIdTable objectTable = new ObjectIdTable();
			MemoryStream outStream = new MemoryStream();
			PropertyStreamWriter propertyStreamWriter = new PropertyStreamWriter();
			PropertyStreamReader propertyStreamReader = new PropertyStreamReader();
			bool status = false;
			try
			{
				InventoryComponent ic = InventoryComp;
				BinaryWriter writer = new BinaryWriter(outStream);
				propertyStreamWriter.Open(writer);
				status = this is IDoNotDuplicateOnClone || ExportContent(resourceTable, objectTable, propertyStreamWriter);
				propertyStreamWriter.Close();
				if (!objectTable.RemapId(ObjectId, ((IScriptObject)clone).ObjectId))
				{
					objectTable.InvalidateId(ObjectId);
				}
				BinaryReader reader = new BinaryReader(writer.BaseStream);
				reader.BaseStream.Position = 0L;
				propertyStreamReader.Open(reader);
				status &= clone is IDoNotDuplicateOnClone || ((IExportableContent)clone).ImportContent(resourceTable, objectTable, propertyStreamReader);
				objectTable.InvokePostImportCallbacks();
			}
			catch
			{
				status = false;
			}
			finally
			{
				propertyStreamWriter.Close();
				propertyStreamReader.Close();
			}
			return status;
		}
	}
}
