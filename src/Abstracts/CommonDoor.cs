/*
 * Shared door logic: it holds a lock state (type, owner, a list of allowed SimDescriptionIds and a
 * one-way destination room), and IsAllowedThrough reads that state whenever routing asks whether a
 * sim may pass. Nested interactions let players lock a door, assign it to resort VIP room groups,
 * toggle tomb locks, walk through tomb doors, and send household pets through. Every lock change
 * goes through the three-argument SetLockTypeAndOwner. That method refreshes the lot's object
 * cache users and then calls OnLockChanged, which updates geometry, effects, tomb music, the
 * world's door state and the household callback. The rest of the file plans routes through, beside
 * or away from the door, and saves or loads the lock through world builder data and content import
 * and export.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.View;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.UI.CAS;
using Sims3.Gameplay.Socializing;
using Sims3.UI.Controller;

namespace Sims3.Gameplay.Abstracts
{
/// <summary>
/// Derived doors supply CanGoThrough, the side lookup, the routing slots for each side and the
/// portal openings. All other logic here works from those members plus the lot's room data.
/// </summary>
public abstract class CommonDoor : RoomConnectionObject, IPortalConnectionObject, IHasWorldBuilderData, IHasCustomCauseEffectBehavior, ICanHasTombObjectComponent, INotHauntable, IStayInCommonSeason
	{
		/// <summary>
		/// Used as the system name in every WorldBuilderData Get and Set call below, so saved keys
		/// and loaded keys match.
		/// </summary>
		public const string kSystemName = "SecretDoor";

		/// <summary>
		/// Same numeric value that ImportContent and ExportContent use as the lock-type property
		/// key. Its string form is also remapped to "LockType" for world builder data.
		/// </summary>
		private const uint kCommonDoorLockType = 1168332911;

		/// <summary>
		/// Its string form is paired with "VIPGroupId" in kWorldBuilderDataKeyRemap.
		/// </summary>
		private const uint kVIPGroupIdHash = 261062184;

		/// <summary>
		/// Slot at which OnLockChanged fires its one-shot lock effects.
		/// </summary>
		private const Slot kCameraPointSlot = (Slot)831137836u;

		/// <summary>
		/// A door that holds velvet ropes in this slot offers neither the LockDoor nor the
		/// SwitchVIPDoor interactions.
		/// </summary>
		private const Slot kDoorBusterSlot = (Slot)2820733094u;

		/// <summary>
		/// Starts as Anybody, which IsLocked reports as unlocked and IsAllowedThrough lets every
		/// sim pass.
		/// </summary>
		private tLock mLockType = tLock.Anybody;

		/// <summary>
		/// Read by the SelectedActor, SelectedHousehold and VIPRoom checks. SetLockType resets it
		/// to null.
		/// </summary>
		private SimDescription mLockOwner;

		/// <summary>
		/// SimDescriptionIds that may pass under an OwnerList lock. HouseholdSimChanged prunes sims
		/// who leave the lot's household.
		/// </summary>
		private List<ulong> mOwnerList = new List<ulong>();

		/// <summary>
		/// IsAllowedThrough applies the one-way rule only when this differs from 36863. In that
		/// case a sim may only move into the stored room. Both SetLockType and the two-argument
		/// SetLockTypeAndOwner put 36863 back.
		/// </summary>
		private int mOneWayDestinationRoomId = 36863;

		public bool PlayOpenAnimation = true;

		/// <summary>
		/// ImportContent reads these numeric values and ExportContent writes them, so renumbering
		/// them changes how saved doors load.
		/// </summary>
		public enum tLock : uint
		{
			Nobody = 0x0u,
			SelectedActor = 0x1u,
			SelectedHousehold = 0x2u,
			Anybody = 0x3u,
			Pets = 0x4u,
			OwnerList = 0x5u,
			VIPRoom = 0x6u
		}

		/// <summary>
		/// Chooses which routing slots GetRoutingSlotsOnSide returns. The pet commands treat Front
		/// as the side of room connection index 0.
		/// </summary>
		public enum tSide : uint
		{
			Front = 0x0u,
			Back = 0x1u
		}

		/// <summary>
		/// Build-mode and debug toggle between Nobody (fully locked) and Anybody (unlocked), with
		/// no owner recorded.
		/// </summary>
		private sealed class LockTombDoor : ImmediateInteraction<IActor, CommonDoor>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<IActor, CommonDoor, LockTombDoor>
			{
				private tLock mLockType;

				public tLock LockType => mLockType;

				public Definition()
				{
				}

				/// <summary>
				/// Used by AddInteractions to build one definition for each offered lock state.
				/// </summary>
				private Definition(tLock lockType)
				{
					mLockType = lockType;
				}

				protected override string GetInteractionName(IActor a, CommonDoor target, InteractionObjectPair interaction)
				{
					// Only Anybody and Nobody are ever offered, so Anybody reads as "Unlock" and
					// the other choice as "Lock".
					if (mLockType == tLock.Anybody)
					{
						return Localization.LocalizeString("Gameplay/Abstracts/Doors/Locking:Unlock");
					}
					return Localization.LocalizeString("Gameplay/Abstracts/Doors/Locking:Lock");
				}

				protected override bool Test(IActor a, CommonDoor target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Hides the entry that matches the door's current state, so a locked door
					// shows only Unlock and an unlocked door shows only Lock.
					if (target.LockType == mLockType)
					{
						return false;
					}
					return true;
				}

				protected override void AddInteractions(InteractionObjectPair iop, IActor actor, CommonDoor target, List<InteractionObjectPair> results)
				{
					results.Add(new InteractionObjectPair(new Definition(tLock.Anybody), target));
					results.Add(new InteractionObjectPair(new Definition(tLock.Nobody), target));
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				// The lock type comes from the per-choice definition that AddInteractions built,
				// not from the Singleton.
				Definition definition = InteractionDefinition as Definition;
				Target.SetLockType(definition.LockType);
				return true;
			}
		}

		/// <summary>
		/// Adds the door to a VIP room group kept by the lot's ResortManager, moves it between
		/// groups, or removes it from one. A door in a group carries the VIPRoom lock type.
		/// </summary>
		private sealed class SwitchVIPDoor : ImmediateInteraction<Sim, CommonDoor>
		{
			private const string kLocalizationKey = "Gameplay/Abstracts/Doors/Locking:";

			private enum VIPLockType
			{
				CreateVIPPass,
				ChangeVIPPass,
				RemoveVIPPass
			}

			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, CommonDoor, SwitchVIPDoor>
			{
				private VIPLockType mVIPLockType;

				/// <summary>
				/// Group targeted by a ChangeVIPPass entry. The create and remove entries carry 0.
				/// </summary>
				private ulong mVIPGroupId;

				public VIPLockType GetVIPLockType => mVIPLockType;

				public ulong GetVIPGroupId => mVIPGroupId;

				public Definition()
				{
				}

				private Definition(VIPLockType vipLockType, ulong groupId)
				{
					mVIPLockType = vipLockType;
					mVIPGroupId = groupId;
				}

				protected override string GetInteractionName(Sim actor, CommonDoor target, InteractionObjectPair iop)
				{
					switch (mVIPLockType)
					{
						case VIPLockType.CreateVIPPass:
							return Localization.LocalizeString("Gameplay/Abstracts/Doors/Locking:CreateVIPDoor");
						case VIPLockType.ChangeVIPPass:
							{
								ResortManager resortManager = target.LotCurrent.ResortManager;
								if (resortManager != null)
								{
									// The group's position in the VIPRooms list is the number
									// shown in the name. FindIndex gives -1 when no group has this
									// id.
									int parameter = target.LotCurrent.ResortManager.VIPRooms.FindIndex((ResortManager.VIPRoomData roomData) => roomData.GroupId == mVIPGroupId);
									return Localization.LocalizeString("Gameplay/Abstracts/Doors/Locking:ChangeVIPDoor", parameter);
								}
								return Localization.LocalizeString("Gameplay/Abstracts/Doors/Locking:CannotChangeVIPDoor");
							}
						case VIPLockType.RemoveVIPPass:
							return Localization.LocalizeString("Gameplay/Abstracts/Doors/Locking:RemoveVIPDoor");
						default:
							return Localization.LocalizeString("Gameplay/Abstracts/Doors/Locking:CreateVIPDoor");
					}
				}

				protected override bool Test(Sim a, CommonDoor target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Installed-content check comes first, so none of the VIP entries appear
					// without it.
					if (!GameUtils.IsInstalled(ProductVersion.EP10))
					{
						return false;
					}
					// In live mode a door between public rooms cannot become a VIP door.
					// Build-like states skip that check.
					if (!target.CanBeLocked || (!GameStates.IsBuildBuyLikeState && target.IsInPublicResidentialRoom))
					{
						return false;
					}
					if (target.GetContainedObject(kDoorBusterSlot) is IVelvetRopes)
					{
						return false;
					}
					Door door = target as Door;
					// Only Door instances qualify, and NPC doors are excluded.
					if (door == null || door.IsNPCDoor)
					{
						return false;
					}
					if (target.LotCurrent.CommercialLotSubType != CommercialLotSubType.kSubTypeVIPLot)
					{
						return false;
					}
					ulong currVipGroupId = 0uL;
					ResortManager resortManager = target.LotCurrent.ResortManager;
					int parameter;
					if (resortManager != null)
					{
						// The switch below treats a group id of 0 as "in no group". parameter is
						// that group's list index, used in the tooltips.
						currVipGroupId = resortManager.GetVIPIdContiansDoor(target.ObjectId);
						parameter = resortManager.VIPRooms.FindIndex((ResortManager.VIPRoomData roomData) => roomData.GroupId == currVipGroupId);
					}
					else
					{
						return false;
					}
					// Outside build-like states, the active household must own the lot through its
					// real estate manager.
					if (!GameStates.IsBuildBuyLikeState && Household.ActiveHousehold.RealEstateManager.FindProperty(target.LotCurrent) == null)
					{
						return false;
					}
					// A VIP room with a checked-in sim (LockOwner set) cannot be changed. The
					// greyed tooltip names the room's index.
					if (door.LockOwner != null)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/Abstracts/Doors/Locking:ThisRoomHasBeenCheckedIn", parameter));
						return false;
					}
					// Example: a door already in the group at index 2. Create is greyed with
					// AlreadyHasVIPPass, Change is offered for every other group, and Remove is
					// offered.
					switch (mVIPLockType)
					{
						case VIPLockType.CreateVIPPass:
							if (currVipGroupId == 0L)
							{
								return true;
							}
							greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/Abstracts/Doors/Locking:AlreadyHasVIPPass", parameter));
							break;
						case VIPLockType.ChangeVIPPass:
							{
								// Change needs at least one group to exist and is hidden for the
								// group the door already belongs to.
								if (resortManager.VIPRooms.Count <= 0)
								{
									break;
								}
								if (mVIPGroupId != currVipGroupId)
								{
									return true;
								}
								break;
							}
						case VIPLockType.RemoveVIPPass:
							if (currVipGroupId != 0L)
							{
								return true;
							}
							break;
					}
					return false;
				}

				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, CommonDoor target, List<InteractionObjectPair> results)
				{
					// Builds one Create entry, one Change entry per existing group and one Remove
					// entry. Test then prunes the list.
					results.Add(new InteractionObjectPair(new Definition(VIPLockType.CreateVIPPass, 0uL), target));
					ResortManager resortManager = target.LotCurrent.ResortManager;
					if (resortManager != null)
					{
						foreach (ResortManager.VIPRoomData vIPRoom in resortManager.VIPRooms)
						{
							results.Add(new InteractionObjectPair(new Definition(VIPLockType.ChangeVIPPass, vIPRoom.GroupId), target));
						}
					}
					results.Add(new InteractionObjectPair(new Definition(VIPLockType.RemoveVIPPass, 0uL), target));
				}

				/// <summary>
				/// All entries are grouped under a single SetVIP submenu.
				/// </summary>
				public override string[] GetPath(bool isFemale)
				{
					return new string[1]
					{
						Localization.LocalizeString("Gameplay/Abstracts/Doors/Locking:SetVIP")
					};
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				Definition definition = InteractionDefinition as Definition;
				Lot lotCurrent = Target.LotCurrent;
				// Run relies on a ResortManager being present, which Test required before the
				// entry could appear.
				List<ResortManager.VIPRoomData> vIPRooms = lotCurrent.ResortManager.VIPRooms;
				switch (definition.GetVIPLockType)
				{
					// The lock is set before the new group is created. Then every actor on the lot
					// is checked so nobody stays inside the newly restricted room.
					case VIPLockType.CreateVIPPass:
						Target.SetLockType(tLock.VIPRoom);
						lotCurrent.ResortManager.CreateNewVIPDoorGroup(0uL, Target.ObjectId);
						foreach (Sim actor in lotCurrent.GetAllActors())
						{
							lotCurrent.ResortManager.ForceSimToLeaveInaccessibleRoom(actor);
						}
						break;
					case VIPLockType.RemoveVIPPass:
						lotCurrent.ResortManager.RemoveDoorFromVIPRoom(Target.ObjectId);
						Target.SetLockType(tLock.Anybody);
						break;
					case VIPLockType.ChangeVIPPass:
						{
							// The door is removed from its current group first, so it ends up in
							// the target group only.
							lotCurrent.ResortManager.RemoveDoorFromVIPRoom(Target.ObjectId);
							lotCurrent.ResortManager.AddDoorToVIPRoom(Target.ObjectId, definition.GetVIPGroupId);
							ResortManager.VIPRoomData vIPRoomData = lotCurrent.ResortManager.FindVIPRoomData(definition.GetVIPGroupId);
							ulong simDescriptionId = vIPRoomData.SimDescriptionId;
							// If the target group already has a checked-in sim, that sim becomes
							// the lock owner, so IsAllowedThrough admits the sim and the sim's
							// guests.
							if (simDescriptionId != 0)
							{
								SimDescription simDescription = SimDescription.Find(simDescriptionId);
								if (simDescription != null)
								{
									Target.SetLockTypeAndOwner(tLock.VIPRoom, simDescription);
									foreach (Sim actor2 in lotCurrent.GetAllActors())
									{
										lotCurrent.ResortManager.ForceSimToLeaveInaccessibleRoom(actor2);
									}
								}
							}
							else
							{
								Target.SetLockType(tLock.VIPRoom);
								foreach (Sim actor3 in lotCurrent.GetAllActors())
								{
									lotCurrent.ResortManager.ForceSimToLeaveInaccessibleRoom(actor3);
								}
							}
							break;
						}
				}
				// After any branch, every sim on the lot recomputes its allowed rooms so that
				// routing sees the new restriction.
				foreach (Sim item in lotCurrent.GetSims())
				{
					item.RecalculateAllowedRooms();
				}
				return true;
			}
		}

		/// <summary>
		/// Live-mode lock menu for household members on their home lot. Each allowed tLock becomes
		/// an entry, and OwnerList opens a two-pane sim picker.
		/// </summary>
		private sealed class LockDoor : ImmediateInteraction<Sim, CommonDoor>
		{
			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, CommonDoor, LockDoor>
			{
				private tLock mLockType;

				public tLock LockType => mLockType;

				public Definition()
				{
				}

				private Definition(tLock lockType)
				{
					mLockType = lockType;
				}

				public override string[] GetPath(bool isFemale)
				{
					// Every locking choice sits under a "Lock..." submenu. Only Unlock stays at
					// the top level.
					if (mLockType != tLock.Anybody)
					{
						return new string[1]
						{
							Localization.LocalizeString("Gameplay/Abstracts/Doors/Locking:Lock") + Localization.Ellipsis
						};
					}
					return base.GetPath(isFemale);
				}

				protected override string GetInteractionName(Sim a, CommonDoor target, InteractionObjectPair interaction)
				{
					switch (mLockType)
					{
						case tLock.Anybody:
							return Localization.LocalizeString("Gameplay/Abstracts/Doors/Locking:Unlock");
						case tLock.Nobody:
							return Localization.LocalizeString("Gameplay/Abstracts/Doors/Locking:Nobody");
						case tLock.SelectedActor:
							return Localization.LocalizeString(a.IsFemale, "Gameplay/Abstracts/Doors/Locking:SelectedActor");
						case tLock.SelectedHousehold:
							return Localization.LocalizeString(a.IsFemale, "Gameplay/Abstracts/Doors/Locking:SelectedHousehold");
						case tLock.Pets:
							return Localization.LocalizeString(a.IsFemale, "Gameplay/Abstracts/Doors/Locking:Pets");
						case tLock.OwnerList:
							return Localization.LocalizeString(a.IsFemale, "Gameplay/Abstracts/Doors/Locking:OwnerList");
						default:
							return string.Empty;
					}
				}

				protected override bool Test(Sim a, CommonDoor target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Unlike SwitchVIPDoor, this has no build-mode exemption: doors between public
					// rooms are never lockable here.
					if (!target.CanBeLocked || target.IsInPublicResidentialRoom)
					{
						return false;
					}
					if (target.GetContainedObject(kDoorBusterSlot) is IVelvetRopes)
					{
						return false;
					}
					Door door = target as Door;
					if (door == null || door.IsNPCDoor)
					{
						return false;
					}
					// Unlock appears only on a door that is currently locked in some way.
					if (mLockType == tLock.Anybody && target.LockType == tLock.Anybody)
					{
						return false;
					}
					// The Pets lock needs installed content and is hidden when the lot reports
					// IsOwned.
					if (mLockType == tLock.Pets && (!GameUtils.IsInstalled(ProductVersion.EP5) || target.LotCurrent.IsOwned))
					{
						return false;
					}
					// The actor must live on the door's lot, and that lot must be residential or a
					// dormitory.
					return a.LotHome == target.LotCurrent && (a.LotHome.IsResidentialLot || a.LotHome.IsDormitoryLot);
				}

				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, CommonDoor target, List<InteractionObjectPair> results)
				{
					foreach (tLock value in Enum.GetValues(typeof(tLock)))
					{
						// Pets is skipped in university and future worlds, VIPRoom is always
						// skipped, and the current type is skipped except OwnerList, which stays
						// so the list can be edited again. Example: a door locked to SelectedActor
						// offers Nobody, SelectedHousehold, Anybody, Pets and OwnerList.
						if ((value != tLock.Pets || (!GameUtils.IsUniversityWorld() && !GameUtils.IsFutureWorld())) && value != tLock.VIPRoom && (target.LockType != value || value == tLock.OwnerList))
						{
							results.Add(new InteractionObjectPair(new Definition(value), target));
						}
					}
				}
			}

			private const string kLocalizationKey = "Gameplay/Abstracts/Doors/Locking:";

			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// Builds one picker row showing targetSim from referenceSim's point of view.
			/// Relationship fields come from their long-term relationship when one exists.
			/// </summary>
			public static PhoneSimPicker.SimPickerInfo CreateSimPickerInfo(SimDescription referenceSim, SimDescription targetSim)
			{
				PhoneSimPicker.SimPickerInfo result = default(PhoneSimPicker.SimPickerInfo);
				result.SimDescription = targetSim;
				result.FirstName = targetSim.FirstName;
				result.LastName = targetSim.LastName;
				result.Thumbnail = targetSim.GetThumbnailKey(ThumbnailSize.Large, 0);
				Relationship relationship = Relationship.Get(targetSim, referenceSim, false);
				if (relationship != null)
				{
					LTRData lTRData = LTRData.Get(relationship.LTR.CurrentLTR);
					string name = lTRData.GetName(referenceSim, targetSim);
					result.RelationShip = relationship.LTR.Liking;
					result.RelationshipText = name;
					result.LtrType = relationship.LTR.CurrentLTR;
					result.IsPetToPetRel = relationship.IsPetToPetRelationship;
					result.CoWorker = false;
					result.Friend = relationship.AreFriends();
					result.RelationshipWithFirstName = referenceSim.FirstName;
				}
				else
				{
					// With no relationship, the row shows an acquaintance label and a liking of 0.
					LTRData lTRData2 = LTRData.Get(LongTermRelationshipTypes.Acquaintance);
					result.RelationshipText = lTRData2.GetName(referenceSim, targetSim);
					result.LtrType = LongTermRelationshipTypes.Acquaintance;
					result.RelationShip = 0f;
				}
				// Runs after the relationship branch, so CoWorker becomes true when the target is
				// the reference sim's boss or appears in the coworker list.
				if (referenceSim.CareerManager != null && referenceSim.CareerManager.Occupation != null)
				{
					if (targetSim == referenceSim.CareerManager.Occupation.Boss)
					{
						result.CoWorker = true;
					}
					else if (referenceSim.CareerManager.Occupation.Coworkers != null)
					{
						foreach (SimDescription coworker in referenceSim.CareerManager.Occupation.Coworkers)
						{
							if (coworker == targetSim)
							{
								result.CoWorker = true;
								break;
							}
						}
					}
				}
				result.PreSelected = false;
				return result;
			}

			public static SimDescription SimPickerInfoToSimDescription(PhoneSimPicker.SimPickerInfo info)
			{
				return info.SimDescription as SimDescription;
			}

			protected override bool Run()
			{
				Definition definition = InteractionDefinition as Definition;
				// The left pane lists every member of the actor's household. The right pane is
				// preset to those the current lock already lets through.
				if (definition.LockType == tLock.OwnerList)
				{
					List<PhoneSimPicker.SimPickerInfo> list = new List<PhoneSimPicker.SimPickerInfo>();
					foreach (SimDescription simDescription in Actor.Household.SimDescriptions)
					{
						PhoneSimPicker.SimPickerInfo item = CreateSimPickerInfo(Actor.SimDescription, simDescription);
						list.Add(item);
					}
					List<PhoneSimPicker.SimPickerInfo> list2 = new List<PhoneSimPicker.SimPickerInfo>();
					// Example: a door locked to Pets presets every non-pet member, and
					// SelectedActor presets only the lock owner. Nobody and VIPRoom leave the
					// right pane empty.
					switch (Target.LockType)
					{
						case tLock.Anybody:
							list2.AddRange(list);
							break;
						case tLock.Pets:
							foreach (PhoneSimPicker.SimPickerInfo item2 in list)
							{
								if (!(item2.SimDescription as SimDescription).IsPet)
								{
									list2.Add(item2);
								}
							}
							break;
						case tLock.SelectedActor:
							foreach (PhoneSimPicker.SimPickerInfo item3 in list)
							{
								if (item3.SimDescription == Target.mLockOwner)
								{
									list2.Add(item3);
								}
							}
							break;
						case tLock.SelectedHousehold:
							foreach (PhoneSimPicker.SimPickerInfo item4 in list)
							{
								if ((item4.SimDescription as SimDescription).Household == Target.mLockOwner.Household)
								{
									list2.Add(item4);
								}
							}
							break;
						case tLock.OwnerList:
							foreach (PhoneSimPicker.SimPickerInfo item5 in list)
							{
								if (Target.mOwnerList.Contains((item5.SimDescription as SimDescription).SimDescriptionId))
								{
									list2.Add(item5);
								}
							}
							break;
					}
					List<PhoneSimPicker.SimPickerInfo> list3 = DualPaneSimPicker.Show(list, list2, Localization.LocalizeString("Gameplay/Abstracts/Doors/Locking:CanOpen"), Localization.LocalizeString("Gameplay/Abstracts/Doors/Locking:CannotOpen"));
					// A null result, from a dismissed picker, leaves the lock unchanged. Otherwise
					// the returned sims become the new owner list.
					if (list3 != null)
					{
						Target.SetLockTypeOwnerList(list3.ConvertAll((PhoneSimPicker.SimPickerInfo info) => SimPickerInfoToSimDescription(info)));
					}
				}
				else
				{
					// Every other type records the actor as owner, and the SelectedActor and
					// SelectedHousehold checks compare against that owner.
					Target.SetLockTypeAndOwner(definition.LockType, Actor.SimDescription);
				}
				return true;
			}
		}

		/// <summary>
		/// Walks a sim through a door that links tomb rooms, after a fear check.
		/// </summary>
		public sealed class EnterDoor : Interaction<Sim, CommonDoor>
		{
			private sealed class Definition : InteractionDefinition<Sim, CommonDoor, EnterDoor>
			{
				protected override bool Test(Sim actor, CommonDoor target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (!target.CanGoThrough)
					{
						return false;
					}
					// Offered only when the lot's TombRoomManager reports that this door connects
					// tomb rooms.
					if (target.LotCurrent == null || target.LotCurrent.TombRoomManager == null || !target.LotCurrent.TombRoomManager.DoesObjectConnectAnyTombRooms(target))
					{
						return false;
					}
					// A locked door stays in the menu, greyed with a tooltip, instead of being
					// hidden.
					if (!target.IsAllowedThrough(actor))
					{
						greyedOutTooltipCallback = LockedDoorGreyedOutTooltip;
						return false;
					}
					return true;
				}

				private string LockedDoorGreyedOutTooltip()
				{
					return Localization.LocalizeString("Gameplay/Abstracts/Doors/Locking:CannotGoThrough");
				}
			}

			[TunableComment("Range: Negative integer. If a Sim has a fear buff with a greater strength than this value, they will not enter doors.")]
			[Tunable]
			private static int kFearBuffThresholdEnterDoor = -45;

			public static readonly InteractionDefinition Singleton = new Definition();

			public override bool Test()
			{
				// When the re-test fails, the sim plays a route-failure reaction toward the door.
				if (!base.Test())
				{
					Actor.PlayRouteFailure(Target);
					return false;
				}
				return true;
			}

			protected override bool Run()
			{
				// A sim whose fear buff is stronger than the tunable threshold refuses. It shows a
				// notification, plays a refusal animation and fails without routing.
				if (!BuffFear.CanSimDoFearGatingAction(Actor, kFearBuffThresholdEnterDoor))
				{
					Actor.ShowTNSIfSelectable(Localization.LocalizeString(Actor.IsFemale, "Gameplay/Objects/Door:FearRefuseTNS", Actor), StyledNotification.NotificationStyle.kGameMessageNegative, ObjectGuid.InvalidObjectGuid, Actor.ObjectId);
					Actor.PlaySoloAnimation("a_fearModdlet_refuse_x", true);
					return false;
				}
				return Target.RouteThroughDoor(Actor);
			}
		}

		/// <summary>
		/// Routes a sim to a chosen side of the door. Pet commands queue it on pets with
		/// IgnoreDoorLocks set.
		/// </summary>
		private sealed class GoToSideOfDoor : Interaction<Sim, CommonDoor>
		{
			[DoesntRequireTuning]
			public sealed class Definition : InteractionDefinition<Sim, CommonDoor, GoToSideOfDoor>
			{
				private tSide mDoorSide;

				public tSide DoorSide => mDoorSide;

				private Definition()
				{
				}

				public Definition(tSide doorSide)
				{
					mDoorSide = doorSide;
				}

				protected override bool Test(Sim a, CommonDoor target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				protected override string GetInteractionName(Sim a, CommonDoor target, InteractionObjectPair interaction)
				{
					// Room 0 under the walls definition counts as outside, so any non-zero room on
					// that side yields "Go Inside".
					GetPointAndRoomOnSideOfDoor(target, out var _, out var roomId, eRoomDefinition.Walls);
					if (roomId != 0)
					{
						return Localization.LocalizeString("Gameplay/Abstracts/Doors:GoInside");
					}
					return Localization.LocalizeString("Gameplay/Abstracts/Doors:GoOutside");
				}

				/// <summary>
				/// Uses only the first routing slot on the side. With no slots, pos is
				/// Vector3.Invalid and roomId is 36863.
				/// </summary>
				public void GetPointAndRoomOnSideOfDoor(CommonDoor door, out Vector3 pos, out int roomId, eRoomDefinition roomDef)
				{
					List<Slot> routingSlotsOnSide = door.GetRoutingSlotsOnSide(mDoorSide);
					if (routingSlotsOnSide.Count > 0)
					{
						pos = door.GetPositionOfSlot(routingSlotsOnSide[0]);
						roomId = door.GetRoomIdOfSlot(routingSlotsOnSide[0], roomDef);
					}
					else
					{
						pos = Vector3.Invalid;
						roomId = 36863;
					}
				}
			}

			private const string kLocalizationKey = "Gameplay/Abstracts/Doors:";

			/// <summary>
			/// Set by the pet commands before queueing, so the pet may cross a locked door for this
			/// one trip.
			/// </summary>
			public bool IgnoreDoorLocks;

			private bool mActorWasPreviouslyIgnoringDoorLocks;

			protected override bool Run()
			{
				// The prior flag is remembered so that Cleanup restores it rather than simply
				// clearing it.
				mActorWasPreviouslyIgnoringDoorLocks = Actor.FlagIsSet(Sim.SimFlags.IgnoreDoorLocks);
				if (IgnoreDoorLocks && !mActorWasPreviouslyIgnoringDoorLocks)
				{
					Actor.FlagSet(Sim.SimFlags.IgnoreDoorLocks, true);
				}
				Definition definition = InteractionDefinition as Definition;
				// The walls lookup supplies the target point. The plex-definition room on the same
				// side limits the route so the sim ends up on that side.
				definition.GetPointAndRoomOnSideOfDoor(Target, out var pos, out var roomId, eRoomDefinition.Walls);
				definition.GetPointAndRoomOnSideOfDoor(Target, out var _, out var roomId2, eRoomDefinition.Plex);
				int[] validRooms = new int[]
				{
					roomId2
				};
				Route route = Actor.CreateRoute();
				// Picks a spot 1 to 3 metres from the slot point on the door's lot.
				route.PlanToPointRadialRange(pos, 1f, 3f, RouteDistancePreference.NoPreference, RouteOrientationPreference.NoPreference, Target.LotCurrent.LotId, validRooms);
				return Actor.DoRoute(route);
			}

			public override void Cleanup()
			{
				// The flag is restored only when this instance could have changed it.
				if (IgnoreDoorLocks)
				{
					Actor.FlagSet(Sim.SimFlags.IgnoreDoorLocks, mActorWasPreviouslyIgnoringDoorLocks);
				}
				base.Cleanup();
			}
		}

		/// <summary>
		/// Lets a non-pet member of the active household send household pets outside, or call them
		/// inside, through this door. It works for one pet or for all valid pets at once.
		/// </summary>
		private sealed class PetGoToSideOfDoor : ImmediateInteraction<Sim, CommonDoor>
		{
			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, CommonDoor, PetGoToSideOfDoor>
			{
				private const string kLocalizationKey = "Gameplay/Abstracts/Doors/Pets:";

				private ObjectGuid mPetGuid;

				private bool mGoOutside;

				public ObjectGuid PetGuid => mPetGuid;

				public bool GoOutside => mGoOutside;

				private Definition()
				{
				}

				public Definition(ObjectGuid petToGoOutside, bool goOutside)
				{
					mPetGuid = petToGoOutside;
					mGoOutside = goOutside;
				}

				public override string[] GetPath(bool isFemale)
				{
					if (mGoOutside)
					{
						return new string[1]
						{
							Localization.LocalizeString("Gameplay/Abstracts/Doors/Pets:PetGoOutsidePath") + Localization.Ellipsis
						};
					}
					return new string[1]
					{
						Localization.LocalizeString("Gameplay/Abstracts/Doors/Pets:PetCallInsidePath") + Localization.Ellipsis
					};
				}

				protected override string GetInteractionName(Sim a, CommonDoor target, InteractionObjectPair interaction)
				{
					// An invalid guid marks the "all pets" entry.
					if (mPetGuid.IsValid)
					{
						Sim @object = GameObject.GetObject<Sim>(mPetGuid);
						string text = (mGoOutside ? "PetGoOutside" : "PetCallInside");
						return Localization.LocalizeString("Gameplay/Abstracts/Doors/Pets:" + text, @object.SimDescription);
					}
					string text2 = (mGoOutside ? "PetGoOutsideAll" : "PetCallInsideAll");
					return Localization.LocalizeString("Gameplay/Abstracts/Doors/Pets:" + text2);
				}

				protected override bool Test(Sim a, CommonDoor target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (a.IsPet)
					{
						return false;
					}
					bool flag = false;
					// A single-pet entry checks that pet only. The "all" entry needs at least one
					// valid pet on the lot.
					flag = ((!mPetGuid.IsValid) ? (GetValidPetsToCommandForLot(a, target.LotCurrent, target is IBarnDoor).Count > 0) : SharedPetValidityChecks(mPetGuid, target is IBarnDoor));
					int[] roomConnections = target.GetRoomConnections(eRoomDefinition.Walls);
					// IgnoreDoorLocks is forced on just for this check and then restored. The lock
					// type therefore never hides the command, but hidden rooms, one-way settings
					// and stray or service checks still apply.
					bool flag2 = a.FlagIsSet(Sim.SimFlags.IgnoreDoorLocks);
					a.FlagSet(Sim.SimFlags.IgnoreDoorLocks, true);
					bool flag3 = target.IsAllowedThrough(a);
					a.FlagSet(Sim.SimFlags.IgnoreDoorLocks, flag2);
					// The door must separate room 0 (outside) from a different room. The actor
					// must also live on this lot, and the lot must be residential.
					if (flag && flag3 && (roomConnections[0] == 0 || roomConnections[1] == 0) && roomConnections[0] != roomConnections[1] && a.LotHome == target.LotCurrent)
					{
						return a.LotHome.IsResidentialLot;
					}
					return false;
				}

				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, CommonDoor target, List<InteractionObjectPair> results)
				{
					// The same definition's mGoOutside is set to true and then false so
					// AddInteractionsLocal filters pets for each direction. It is left false
					// afterwards.
					mGoOutside = true;
					AddInteractionsLocal(actor, target, results);
					mGoOutside = false;
					AddInteractionsLocal(actor, target, results);
				}

				private void AddInteractionsLocal(Sim actor, CommonDoor target, List<InteractionObjectPair> results)
				{
					List<Sim> validPetsToCommandForLot = GetValidPetsToCommandForLot(actor, target.LotCurrent, target is IBarnDoor);
					foreach (Sim item in validPetsToCommandForLot)
					{
						results.Add(new InteractionObjectPair(new Definition(item.ObjectId, mGoOutside), target));
					}
					// The "all" entry is added only with more than one pet, since a single pet
					// already has its own entry.
					if (validPetsToCommandForLot.Count > 1)
					{
						results.Add(new InteractionObjectPair(new Definition(ObjectGuid.InvalidObjectGuid, mGoOutside), target));
					}
				}

				private bool SharedPetValidityChecks(ObjectGuid petGuid, bool bAllowHorses)
				{
					Sim @object = GameObject.GetObject<Sim>(petGuid);
					return @object != null && SharedPetValidityChecks(@object, bAllowHorses);
				}

				private bool SharedPetValidityChecks(Sim pet, bool bAllowHorses)
				{
					if (!bAllowHorses && pet.IsHorse)
					{
						return false;
					}
					// Sending a pet outside needs it in a non-zero room, and calling it inside
					// needs it in room 0. Either way the pet must belong to the active household.
					if (mGoOutside)
					{
						if (pet.GetRoomId(eRoomDefinition.Walls) == 0)
						{
							return false;
						}
					}
					else if (pet.GetRoomId(eRoomDefinition.Walls) != 0)
					{
						return false;
					}
					if (pet.Household != null && pet.Household.IsActive)
					{
						return pet.SimDescription != null;
					}
					return false;
				}

				public List<Sim> GetValidPetsToCommandForLot(Sim actor, Lot lot, bool bAllowHorses)
				{
					List<Sim> list = new List<Sim>();
					foreach (Sim animal in lot.GetAnimals())
					{
						if (SharedPetValidityChecks(animal, bAllowHorses))
						{
							list.Add(animal);
						}
					}
					return list;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition(ObjectGuid.InvalidObjectGuid, goOutside: false);

			protected override bool Run()
			{
				Definition definition = InteractionDefinition as Definition;
				// A specific pet is queued alone. The "all" entry re-queries valid pets at run
				// time and queues each one.
				if (definition.PetGuid.IsValid)
				{
					Sim @object = GameObject.GetObject<Sim>(definition.PetGuid);
					@object.InteractionQueue.Add(CreatePetInstance(@object));
				}
				else
				{
					List<Sim> validPetsToCommandForLot = definition.GetValidPetsToCommandForLot(Actor, Target.LotCurrent, Target is IBarnDoor);
					foreach (Sim item in validPetsToCommandForLot)
					{
						item.InteractionQueue.Add(CreatePetInstance(item));
					}
				}
				return true;
			}

			private tSide GetSideOfDoorToRouteTo()
			{
				Definition definition = InteractionDefinition as Definition;
				// Example: with connections {0, 7}, going outside gives Front (the room-0 side)
				// and calling inside gives Back. With {7, 0} the sides swap.
				int[] roomConnections = Target.GetRoomConnections(eRoomDefinition.Walls);
				if (definition.GoOutside)
				{
					if (roomConnections[0] == 0)
					{
						return tSide.Front;
					}
					return tSide.Back;
				}
				if (roomConnections[0] == 0)
				{
					return tSide.Back;
				}
				return tSide.Front;
			}

			private InteractionInstance CreatePetInstance(Sim pet)
			{
				tSide doorSideToRouteTo = GetSideOfDoorToRouteTo();
				InteractionDefinition interactionDefinition = new GoToSideOfDoor.Definition(doorSideToRouteTo);
				// The pet's interaction copies this interaction's priority, autonomy and cancel
				// settings. IgnoreDoorLocks lets the pet cross a door that is locked to pets.
				GoToSideOfDoor goToSideOfDoor = interactionDefinition.CreateInstance(Target, pet, GetPriority(), Autonomous, CancellableByPlayer) as GoToSideOfDoor;
				goToSideOfDoor.IgnoreDoorLocks = true;
				return goToSideOfDoor;
			}
		}

		/// <summary>
		/// Moves one pet of the active household to the far side of a door that borders the pet's
		/// current room.
		/// </summary>
		private sealed class PetLetThroughDoor : ImmediateInteraction<Sim, CommonDoor>
		{
			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, CommonDoor, PetLetThroughDoor>
			{
				private const string kLocalizationKey = "Gameplay/Abstracts/Doors/Pets:";

				private ObjectGuid mPetGuid;

				public ObjectGuid PetGuid => mPetGuid;

				private Definition()
				{
				}

				public Definition(ObjectGuid petGuid)
				{
					mPetGuid = petGuid;
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[1]
					{
						Localization.LocalizeString("Gameplay/Abstracts/Doors/Pets:PetLetThroughPath") + Localization.Ellipsis
					};
				}

				protected override string GetInteractionName(Sim a, CommonDoor target, InteractionObjectPair interaction)
				{
					Sim @object = GameObject.GetObject<Sim>(mPetGuid);
					return Localization.LocalizeString("Gameplay/Abstracts/Doors/Pets:PetLetThrough", @object.SimDescription);
				}

				protected override bool Test(Sim a, CommonDoor target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (a.IsPet)
					{
						return false;
					}
					Sim @object = GameObject.GetObject<Sim>(mPetGuid);
					if (@object == null)
					{
						return false;
					}
					if (!SharedPetValidityChecks(@object, target is IBarnDoor))
					{
						return false;
					}
					bool flag = a.FlagIsSet(Sim.SimFlags.IgnoreDoorLocks);
					a.FlagSet(Sim.SimFlags.IgnoreDoorLocks, true);
					bool flag2 = target.IsAllowedThrough(a);
					a.FlagSet(Sim.SimFlags.IgnoreDoorLocks, flag);
					int roomId = @object.GetRoomId(eRoomDefinition.Walls);
					int[] roomConnections = target.GetRoomConnections(eRoomDefinition.Walls);
					// The pet's room must be one of the door's two different rooms. The
					// lock-bypass test works as in PetGoToSideOfDoor.
					if (flag2 && (roomConnections[0] == roomId || roomConnections[1] == roomId) && roomConnections[0] != roomConnections[1] && a.LotHome == target.LotCurrent)
					{
						return a.LotHome.IsResidentialLot;
					}
					return false;
				}

				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, CommonDoor target, List<InteractionObjectPair> results)
				{
					List<Sim> validPetsToCommandForLot = GetValidPetsToCommandForLot(actor, target.LotCurrent, target is IBarnDoor);
					foreach (Sim item in validPetsToCommandForLot)
					{
						results.Add(new InteractionObjectPair(new Definition(item.ObjectId), target));
					}
				}

				public List<Sim> GetValidPetsToCommandForLot(Sim actor, Lot lot, bool bAllowHorses)
				{
					List<Sim> list = new List<Sim>();
					foreach (Sim animal in lot.GetAnimals())
					{
						if (SharedPetValidityChecks(animal, bAllowHorses))
						{
							list.Add(animal);
						}
					}
					return list;
				}

				/// <summary>
				/// Unlike the check in PetGoToSideOfDoor, there is no room or direction test here,
				/// only the horse rule and active-household membership.
				/// </summary>
				private bool SharedPetValidityChecks(Sim pet, bool bAllowHorses)
				{
					if (!bAllowHorses && pet.IsHorse)
					{
						return false;
					}
					if (pet.Household == null)
					{
						return false;
					}
					return pet.Household.IsActive;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition(ObjectGuid.InvalidObjectGuid);

			protected override bool Run()
			{
				Definition definition = InteractionDefinition as Definition;
				// The Singleton carries an invalid guid, so Run does nothing and returns false
				// unless a per-pet definition is used.
				if (definition.PetGuid.IsValid)
				{
					Sim @object = GameObject.GetObject<Sim>(definition.PetGuid);
					@object.InteractionQueue.Add(CreatePetInstance(@object));
					return true;
				}
				return false;
			}

			private tSide GetSideOfDoorToRouteTo(Sim pet)
			{
				int roomId = pet.GetRoomId(eRoomDefinition.Walls);
				int[] roomConnections = Target.GetRoomConnections(eRoomDefinition.Walls);
				// Picks the side away from the pet's room. Example: with connections {3, 0} and
				// the pet in room 0, index 0 holds 3, so the result is Front, the room-3 side. A
				// pet in room 3 gets Back.
				if (roomConnections[0] != roomId)
				{
					return tSide.Front;
				}
				return tSide.Back;
			}

			private InteractionInstance CreatePetInstance(Sim pet)
			{
				tSide doorSideToRouteTo = GetSideOfDoorToRouteTo(pet);
				InteractionDefinition interactionDefinition = new GoToSideOfDoor.Definition(doorSideToRouteTo);
				GoToSideOfDoor goToSideOfDoor = interactionDefinition.CreateInstance(Target, pet, GetPriority(), Autonomous, CancellableByPlayer) as GoToSideOfDoor;
				goToSideOfDoor.IgnoreDoorLocks = true;
				return goToSideOfDoor;
			}
		}

		protected abstract bool CanGoThrough { get; }

		public abstract bool GetSideOfDoorInRoom(int roomId, out tSide side);

		/// <summary>
		/// GoToSideOfDoor uses only the first slot from this list, while GetRouteThroughDoor adds a
		/// destination for every slot.
		/// </summary>
		public abstract List<Slot> GetRoutingSlotsOnSide(tSide side);

		public abstract Vector3[] GetPortalOpenings();

		public tLock LockType => mLockType;

		public SimDescription LockOwner => mLockOwner;

		public List<ulong> OwnerList => mOwnerList;

		public int OneWayRoomDestinationId => mOneWayDestinationRoomId;

		/// <summary>
		/// Both LockDoor and SwitchVIPDoor require this to be true.
		/// </summary>
		protected virtual bool CanBeLocked => true;

		/// <summary>
		/// Every type other than Anybody counts as locked, including Pets, OwnerList and VIPRoom.
		/// </summary>
		public bool IsLocked => LockType != tLock.Anybody;

		/// <summary>
		/// When false, OnLockChanged and UpdateLockVisualState skip geometry and effects entirely.
		/// </summary>
		protected virtual bool HasLockedGeostate => false;

		protected virtual string LockingVfxName => string.Empty;

		protected virtual string UnlockingVfxName => "ep1DoorUnlockLock";

		public Vector3 CauseEffectTargetPosition
		{
			get
			{
				// Rotates both bounding-box corners by the door's facing, averages them and adds
				// Position, giving the box centre in world space.
				Quaternion rotation = Quaternion.MakeFromForwardVector(ForwardVector);
				BoundingBox boundingBox = BoundingBox;
				return (Quaternion.VRotate(rotation, boundingBox.min) + Quaternion.VRotate(rotation, boundingBox.max)) * 0.5f + Position;
			}
		}

		/// <summary>
		/// Static list shared by every door. GetAllInteractionsForActor and HasAnyInteraction add
		/// these entries on top of the base ones.
		/// </summary>
		private static Interactions.InteractionDefinition[] sInteractionDefinitions = new Interactions.InteractionDefinition[2]
		{
			LockDoor.Singleton,
			SwitchVIPDoor.Singleton
		};

		/// <summary>
		/// Pairs of numeric key strings and names, passed to WorldBuilderData.SetKeyRemap before
		/// saving.
		/// </summary>
		private static readonly string[] kWorldBuilderDataKeyRemap = new string[4]
		{
			kCommonDoorLockType.ToString(),
			"LockType",
			kVIPGroupIdHash.ToString(),
			"VIPGroupId"
		};

		protected CommonDoor()
		{
		}

		/// <summary>
		/// The pet interactions replace the definition list only while it holds exactly two entries.
		/// </summary>
		public override void OnStartup()
		{
			// The array is static, so the first door to start up swaps it for every door. Later
			// doors find four entries and leave it alone.
			if (GameUtils.IsInstalled(ProductVersion.EP5) && sInteractionDefinitions.Length == 2)
			{
				sInteractionDefinitions = new Interactions.InteractionDefinition[4]
				{
					LockDoor.Singleton,
					SwitchVIPDoor.Singleton,
					PetGoToSideOfDoor.Singleton,
					PetLetThroughDoor.Singleton
				};
			}
			base.OnStartup();
		}

		protected override void AddBuildBuyInteractions(List<Interactions.InteractionDefinition> buildBuyInteractions)
		{
			// Build mode gets the tomb lock toggle and VIP assignment, but not the live LockDoor
			// menu.
			buildBuyInteractions.Add(LockTombDoor.Singleton);
			buildBuyInteractions.Add(SwitchVIPDoor.Singleton);
			base.AddBuildBuyInteractions(buildBuyInteractions);
		}

		protected override void AddDebugInteractions(List<Interactions.InteractionDefinition> debugInteractions)
		{
			debugInteractions.Add(LockTombDoor.Singleton);
			base.AddDebugInteractions(debugInteractions);
		}

		public virtual void OnAddTombObjectComponent(ITombObjectComponent tombObjectComponent)
		{
			// Tomb Lock and Unlock behaviours map to OnLockBehavior and OnUnlockBehavior. The
			// walk-through trigger registered here is what OnWalkedThrough fires.
			tombObjectComponent.RegisterBehavior(ActivatedBehavior.Lock, OnLockBehavior);
			tombObjectComponent.RegisterBehavior(ActivatedBehavior.Unlock, OnUnlockBehavior);
			tombObjectComponent.RegisterTrigger(Trigger.WalkThrough);
		}

		public override List<InteractionObjectPair> GetAllInteractionsForActor(IActor s)
		{
			return BuildInteractions(s, base.GetAllInteractionsForActor(s), sInteractionDefinitions);
		}

		public override bool HasAnyInteraction(IActor actor, ref InteractionInstanceParameters parameters)
		{
			// The door's own definitions are tested first, and the base is asked only if none of
			// them pass.
			if (TestInteractions(actor, ref parameters, sInteractionDefinitions))
			{
				return true;
			}
			return base.HasAnyInteraction(actor, ref parameters);
		}

		public override bool InUse
		{
			get
			{
				// A VIP door with a checked-in owner reports itself in use whatever the base says.
				if (mLockType == tLock.VIPRoom && mLockOwner != null)
				{
					return true;
				}
				return base.InUse;
			}
		}

		public override void OnHandToolDeleted()
		{
			// A VIP door leaves its resort group when deleted with the hand tool or disposed, so
			// the resort manager keeps no id for a gone door.
			if (mLockType == tLock.VIPRoom && LotCurrent.ResortManager != null)
			{
				LotCurrent.ResortManager.RemoveDoorFromVIPRoom(ObjectId);
			}
			base.OnHandToolDeleted();
		}

		public override void Dispose()
		{
			if (mLockType == tLock.VIPRoom && LotCurrent.ResortManager != null)
			{
				LotCurrent.ResortManager.RemoveDoorFromVIPRoom(ObjectId);
			}
			base.Dispose();
		}

		private bool CanServiceIgnoreLock(ServiceType serviceType)
		{
			// Firefighters, the Grim Reaper, police, child-protection social workers, burglars and
			// repo men pass any lock type, but hidden rooms still block them.
			if (serviceType != ServiceType.Firefighter && serviceType != ServiceType.GrimReaper && serviceType != ServiceType.Police && serviceType != ServiceType.SocialWorkerChildProtection && serviceType != ServiceType.Burglar)
			{
				return serviceType == ServiceType.Repoman;
			}
			return true;
		}

		/// <summary>
		/// Tests both directions between the door's two rooms and ORs the results. A restriction in
		/// either direction blocks the door. Example: with a one-way destination of room 5 between
		/// rooms 2 and 5, the 5-to-2 test returns DoorRestriction, so this returns false.
		/// </summary>
		public bool IsAllowedThrough(Sim actor)
		{
			int[] roomConnections = GetRoomConnections();
			PortalRestriction portalRestriction = IsAllowedThrough(roomConnections[0], roomConnections[1], actor) | IsAllowedThrough(roomConnections[1], roomConnections[0], actor);
			return (portalRestriction & PortalRestriction.DoorRestriction) != PortalRestriction.DoorRestriction;
		}

		/// <summary>
		/// Checks run in a fixed order and the first one that decides wins. A later lock check
		/// cannot undo an earlier block or pass.
		/// </summary>
		public virtual PortalRestriction IsAllowedThrough(int srcRoomId, int destRoomId, Sim actor)
		{
			Lot lotCurrent = LotCurrent;
			// Hidden rooms block everyone, including lock-ignoring services.
			if (lotCurrent.IsRoomHidden(srcRoomId) || lotCurrent.IsRoomHidden(destRoomId))
			{
				return PortalRestriction.DoorRestriction;
			}
			if (actor.Service != null && CanServiceIgnoreLock(actor.Service.ServiceType))
			{
				return PortalRestriction.None;
			}
			// Stray animals are blocked until greeted on this lot.
			if (actor.IsStray && !actor.IsGreetedOnLot(lotCurrent))
			{
				return PortalRestriction.DoorRestriction;
			}
			if (mOneWayDestinationRoomId != 36863 && destRoomId != mOneWayDestinationRoomId)
			{
				return PortalRestriction.DoorRestriction;
			}
			// Horses pass only through barn doors, or through double or electronic gates whose
			// CanLargeAnimalUse is true.
			if (actor.IsHorse && !(this is IBarnDoor) && !((this is GateDouble || this is IElectronicGate) && CanLargeAnimalUse))
			{
				return PortalRestriction.DoorRestriction;
			}
			// During a fire on the lot, pets and anyone using a barn door skip the lock switch, as
			// does any sim with the IgnoreDoorLocks flag.
			bool flag = (actor.IsPet || this is IBarnDoor) && lotCurrent.IsFireOnLot();
			if (!actor.FlagIsSet(Sim.SimFlags.IgnoreDoorLocks) && !flag)
			{
				switch (mLockType)
				{
					case tLock.Anybody:
						return PortalRestriction.None;
					case tLock.Nobody:
						return PortalRestriction.DoorRestriction;
					case tLock.SelectedActor:
						if (actor.SimDescription != mLockOwner)
						{
							return PortalRestriction.DoorRestriction;
						}
						break;
					case tLock.SelectedHousehold:
						if (actor.SimDescription.Household != mLockOwner.Household)
						{
							return PortalRestriction.DoorRestriction;
						}
						break;
					case tLock.VIPRoom:
						// A VIPRoom lock restricts only on a VIP lot and never restricts resort
						// workers or Bonehilda. Elsewhere it falls through to None.
						if (lotCurrent.CommercialLotSubType == CommercialLotSubType.kSubTypeVIPLot && !ResortManager.IsResortWorker(actor) && !actor.SimDescription.IsBonehilda)
						{
							ResortManager resortManager = lotCurrent.ResortManager;
							if (mLockOwner != null)
							{
								if (mLockOwner == actor.SimDescription)
								{
									return PortalRestriction.None;
								}
								if (resortManager != null)
								{
									ResortManager.VIPRoomData vIPRoomData = resortManager.FindVIPRoomDataBySimId(mLockOwner.SimDescriptionId);
									// Guests recorded in the owner's VIP room data pass as well as
									// the owner.
									if (vIPRoomData != null && vIPRoomData.IsGuest(actor.SimDescription.SimDescriptionId))
									{
										return PortalRestriction.None;
									}
								}
							}
							// When the resort is closed and the lot is controllable, VIP rooms
							// open to everyone.
							if (resortManager != null && resortManager.Closed && lotCurrent.IsControllable)
							{
								return PortalRestriction.None;
							}
							return PortalRestriction.DoorRestriction;
						}
						break;
					case tLock.Pets:
						if (actor.SimDescription.IsPet)
						{
							return PortalRestriction.DoorRestriction;
						}
						break;
					case tLock.OwnerList:
						if (!mOwnerList.Contains(actor.SimDescription.SimDescriptionId))
						{
							return PortalRestriction.DoorRestriction;
						}
						break;
				}
			}
			return PortalRestriction.None;
		}

		protected virtual void OnLockChanged(tLock previousLockType)
		{
			if (HasLockedGeostate)
			{
				UpdateLockVisualState();
				// The one-shot effect plays only when the type really changed and the door stands
				// in a tomb room.
				if (previousLockType != LockType && TombRoomManager.IsObjectInATombRoom(this))
				{
					if (!IsLocked && !string.IsNullOrEmpty(LockingVfxName))
					{
						VisualEffect.FireOneShotEffect(LockingVfxName, this, kCameraPointSlot);
					}
					else if (IsLocked && !string.IsNullOrEmpty(UnlockingVfxName))
					{
						VisualEffect.FireOneShotEffect(UnlockingVfxName, this, kCameraPointSlot);
					}
				}
			}
			// Tomb music and the world's lock notification run on every call, even when the type
			// did not change.
			TombRoomManager.UpdateTombMusic();
			World.DoorLockStateChanged(base.ObjectId, IsLocked);
			// Only an OwnerList lock needs the household callback, so every other type
			// unsubscribes it.
			if (mLockType != tLock.OwnerList)
			{
				RemoveHouseholdCallback();
			}
		}

		protected virtual bool OnLockBehavior(Sim sim)
		{
			// Returns whether the behaviour changed anything: false if the door was already
			// Nobody.
			bool result = mLockType != tLock.Nobody;
			SetLockType(tLock.Nobody);
			return result;
		}

		protected virtual bool OnUnlockBehavior(Sim sim)
		{
			bool result = mLockType != tLock.Anybody;
			SetLockType(tLock.Anybody);
			return result;
		}

		protected void OnPortalRestrictionChanged()
		{
			if (LotCurrent != null)
			{
				// Lets cached users of the lot's objects pick up the new portal restriction.
				LotCurrent.RefreshObjectCacheUsers();
			}
		}

		public void SetLockType(tLock lockType)
		{
			// Clears the owner and resets the one-way destination to 36863 along with the type.
			SetLockTypeAndOwner(lockType, null);
		}

		public void SetLockTypeAndOwner(tLock lockType, SimDescription lockOwner)
		{
			SetLockTypeAndOwner(lockType, lockOwner, 36863);
		}

		public void SetLockTypeOwnerList(List<SimDescription> ownerList)
		{
			// SetLockType comes first because OnLockChanged keeps the callback only for OwnerList.
			// The ids are then replaced and the callback subscribed.
			SetLockType(tLock.OwnerList);
			mOwnerList.Clear();
			foreach (SimDescription owner in ownerList)
			{
				mOwnerList.Add(owner.SimDescriptionId);
			}
			SetHouseholdCallback();
		}

		public void AddToOwnerList(Sim sim)
		{
			// No duplicate check is made, so an id can be stored twice, and RemoveFromOwnerList
			// takes out only one occurrence.
			mOwnerList.Add(sim.SimDescription.SimDescriptionId);
		}

		public void RemoveFromOwnerList(Sim sim)
		{
			mOwnerList.Remove(sim.SimDescription.SimDescriptionId);
		}

		private void SetHouseholdCallback()
		{
			if (LotCurrent != null && LotCurrent.Household != null)
			{
				// Unsubscribing before subscribing keeps a single subscription when this is called
				// repeatedly.
				LotCurrent.Household.HouseholdSimsChanged -= HouseholdSimChanged;
				LotCurrent.Household.HouseholdSimsChanged += HouseholdSimChanged;
			}
		}

		private void RemoveHouseholdCallback()
		{
			if (LotCurrent != null && LotCurrent.Household != null)
			{
				LotCurrent.Household.HouseholdSimsChanged -= HouseholdSimChanged;
			}
		}

		private void HouseholdSimChanged(HouseholdEvent householdEvent, IActor member, Household oldHousehold)
		{
			// Only removals prune the list. Sims who join the household are not added to it.
			if (member != null && householdEvent == HouseholdEvent.kSimRemoved)
			{
				mOwnerList.Remove(member.SimDescription.SimDescriptionId);
			}
		}

		public void SetLockTypeAndOwner(tLock lockType, SimDescription lockOwner, int oneWayDestinationRoomId)
		{
			// The previous type is captured before it is overwritten so OnLockChanged can compare.
			// The restriction refresh runs before the lock-change handling.
			tLock lockType2 = mLockType;
			mLockType = lockType;
			mLockOwner = lockOwner;
			mOneWayDestinationRoomId = oneWayDestinationRoomId;
			OnPortalRestrictionChanged();
			OnLockChanged(lockType2);
		}

		private void UpdateLockVisualState()
		{
			if (HasLockedGeostate)
			{
				// The "locked" geometry appears only for a Nobody lock inside a tomb room. Every
				// other case shows "unlocked".
				if (LockType == tLock.Nobody && TombRoomManager.IsObjectInATombRoom(this))
				{
					SetGeometryState("locked");
				}
				else
				{
					SetGeometryState("unlocked");
				}
			}
		}

		public bool RouteThroughDoor(Sim actor)
		{
			return actor.DoRoute(GetRouteThroughDoor(actor));
		}

		public virtual Route GetRouteThroughDoor(Sim actor)
		{
			Route route = actor.CreateRoute();
			// Plans a route to each side's slots. Each target point sits 0.2 m behind its slot,
			// against the slot's forward direction.
			route.SetOption2(Route.RouteOption2.PathThroughProhibitingDoorsAllowed, true);
			foreach (Slot item in GetRoutingSlotsOnSide(tSide.Front))
			{
				RouteDestinations.PointDestination pointDestination = new RouteDestinations.PointDestination();
				pointDestination.mPoint = GetPositionOfSlot(item) + GetForwardOfSlot(item) * -0.2f;
				route.AddDestination(pointDestination);
			}
			route.SetPreferredPortal(ObjectId);
			route.Plan();
			Route route2 = actor.CreateRoute();
			foreach (Slot item2 in GetRoutingSlotsOnSide(tSide.Back))
			{
				RouteDestinations.PointDestination pointDestination2 = new RouteDestinations.PointDestination();
				pointDestination2.mPoint = GetPositionOfSlot(item2) + GetForwardOfSlot(item2) * -0.2f;
				route2.AddDestination(pointDestination2);
			}
			route2.SetPreferredPortal(ObjectId);
			route2.Plan();
			Route route3 = route2;
			Vector3 mConeVector = -ForwardVector;
			// Keeps the side with more distance remaining, which is the far side. Example: front
			// 0.5 m and back 2.0 m keeps the back route with the cone along -ForwardVector.
			if (route.GetDistanceRemaining() > route2.GetDistanceRemaining())
			{
				mConeVector = ForwardVector;
				route3 = route;
			}
			route3.CanPlayReactionsAtEndOfRoute = true;
			Route route4 = actor.CreateRoute();
			RouteDestinations.RadialRangeDestination radialRangeDestination = new RouteDestinations.RadialRangeDestination();
			// Two radial targets 0.7 to 1 m around that route's end share a centre, direction,
			// radii and spacing through the chained assignments. The object initializer gets a
			// narrow π/8 cone with weight 100, and the other gets a π cone with weight 1.
			RouteDestinations.RadialRangeDestination obj = new RouteDestinations.RadialRangeDestination
			{
				mCenterPoint = radialRangeDestination.mCenterPoint = route3.GetDestPoint(),
				mConeVector = radialRangeDestination.mConeVector = mConeVector,
				mfMinRadius = radialRangeDestination.mfMinRadius = 0.7f,
				mfMaxRadius = radialRangeDestination.mfMaxRadius = 1f,
				mfPreferredRadius = radialRangeDestination.mfPreferredRadius = 1f,
				mfPreferredSpacing = radialRangeDestination.mfPreferredSpacing = 0.2f
			};
			radialRangeDestination.mfConeAngle = (float)Math.PI;
			radialRangeDestination.Weight = 1f;
			obj.mfConeAngle = 0.3926991f;
			obj.Weight = 100f;
			route4.CanPlayReactionsAtEndOfRoute = true;
			route4.AddDestination(obj);
			route4.AddDestination(radialRangeDestination);
			// The final route is limited to the door's two rooms.
			route4.SetValidRooms(LotCurrent.LotId, GetRoomConnections());
			route4.SetPreferredPortal(ObjectId);
			if (route4.Plan().Succeeded())
			{
				return route4;
			}
			// If that plan fails, the already planned side route is used.
			return route3;
		}

		/// <summary>
		/// Sets the lock to Pets for a moment so routing planned as this actor will not treat the
		/// door as passable, and a pet can reach a slot on its own side. Each SetLockType call
		/// fires the full lock-change side effects, and the original type is restored before the
		/// route runs. The lock owner is not restored because SetLockType clears it.
		/// </summary>
		public bool RouteSimToSlotWithoutPassingThroughDoor(Sim actor, Slot slot)
		{
			Route route = actor.CreateRoute();
			tLock lockType = LockType;
			SetLockType(tLock.Pets);
			route.PlanToSlot(this, slot);
			SetLockType(lockType);
			return actor.DoRoute(route);
		}

		public bool RouteSimAwayFromDoor(Sim actor)
		{
			Route r = actor.CreateRoute();
			return RouteSimAwayFromDoor(actor, r);
		}

		public bool RouteSimAwayFromDoor(Sim actor, Route r)
		{
			// Targets a 2 m radius around the door's position on its lot, with no room
			// restriction.
			r.PlanToPointRadius(Position, 2f, RouteOrientationPreference.NoPreference, LotCurrent.LotId, null);
			return actor.DoRoute(r);
		}

		protected virtual void OnWalkedThrough(Sim actor)
		{
			// Fires the walk-through trigger registered in OnAddTombObjectComponent.
			TombObjectComponent.ActivateTrigger(Trigger.WalkThrough, actor);
		}

		public override bool IsInPublicResidentialRoom
		{
			get
			{
				// True only when every connected room is public and not hidden. With no
				// connections the loop is skipped and the result is true.
				int[] roomConnections = GetRoomConnections();
				Lot lotCurrent = LotCurrent;
				int[] array = roomConnections;
				foreach (int num in array)
				{
					if (!lotCurrent.IsRoomPublic(num))
					{
						return false;
					}
					if (lotCurrent.IsRoomHidden(num))
					{
						return false;
					}
				}
				return true;
			}
		}

		public virtual bool IsVisibleInTombRoom()
		{
			// A door between fogged and unfogged rooms is visible. Otherwise it is visible only
			// while locked.
			if (LotCurrent != null && LotCurrent.TombRoomManager != null && LotCurrent.TombRoomManager.DoesObjectConnectAFoggedRoomToAnUnfoggedRoom(this, true))
			{
				return true;
			}
			if (!IsLocked)
			{
				return false;
			}
			return true;
		}

		public virtual void LoadWorldBuilderData()
		{
			// A missing lock type loads as Anybody. SetLockType runs the full lock-change
			// handling.
			SetLockType(WorldBuilderData.Get(kSystemName, ObjectId, "LockType", tLock.Anybody));
			if (LockType != tLock.VIPRoom)
			{
				return;
			}
			Lot lotCurrent = LotCurrent;
			if (lotCurrent == null || lotCurrent.CommercialLotSubType != CommercialLotSubType.kSubTypeVIPLot)
			{
				return;
			}
			// Creates a ResortManager on a VIP lot that lacks one, so the door can join a group.
			ResortManager resortManager = lotCurrent.ResortManager;
			if (resortManager == null)
			{
				resortManager = new ResortManager(lotCurrent);
				lotCurrent.ResortManager = resortManager;
			}
			ulong num = WorldBuilderData.Get(kSystemName, ObjectId, "VIPGroupId", 0uL);
			// A VIP door with no saved group id falls back to unlocked.
			if (num == 0L)
			{
				SetLockType(tLock.Anybody);
				return;
			}
			resortManager.FindVIPRoomData(num, true);
			resortManager.AddDoorToVIPRoom(ObjectId, num);
		}

		public virtual void SaveWorldBuilderData()
		{
			// The key remap is registered before the values are written.
			WorldBuilderData.SetKeyRemap(kWorldBuilderDataKeyRemap);
			WorldBuilderData.Set(kSystemName, ObjectId, "LockType", LockType, tLock.Anybody);
			if (LockType != tLock.VIPRoom)
			{
				return;
			}
			ResortManager resortManager = LotCurrent.ResortManager;
			if (resortManager != null)
			{
				ulong vIPIdContiansDoor = resortManager.GetVIPIdContiansDoor(ObjectId);
				// Without a resort manager, no group id is saved for a VIP door.
				WorldBuilderData.Set(kSystemName, ObjectId, "VIPGroupId", vIPIdContiansDoor, 0uL);
			}
		}

		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			bool result = base.ImportContent(resKeyTable, objIdTable, reader);
			// A missing key reads as 3, which is Anybody. A value not defined in tLock is ignored
			// and the current type kept. The field is written directly, so only the geometry is
			// refreshed.
			reader.ReadUint32(1168332911u, out var data, 3u);
			if (Enum.IsDefined(typeof(tLock), data))
			{
				mLockType = (tLock)data;
			}
			UpdateLockVisualState();
			return result;
		}

		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			bool result = base.ExportContent(resKeyTable, objIdTable, writer);
			// Owner-based types have no owner to export, so only Anybody, Nobody and VIPRoom are
			// written. Any other type writes nothing, and ImportContent then reads the default of
			// 3.
			if (mLockType == tLock.Anybody || mLockType == tLock.Nobody || mLockType == tLock.VIPRoom)
			{
				writer.WriteUint32(1168332911u, (uint)mLockType);
			}
			return result;
		}
	}
}
