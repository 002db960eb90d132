/*
 * Tracks the current world's active roles, grouped by role type in one persisted manager instance,
 * and works out how many more sims each role type still needs. PostWorldLoadFixup creates or
 * reuses the static instance, empties all roles when a new game starts, and may start a simulator
 * task. PostWorldShutdown destroys that task and drops the instance, so the two calls come in
 * pairs. AddRole and RemoveRole keep the dictionary free of empty lists.
 * UpdateAndGetRolesThatNeedPeople prunes roles that no longer hold and sorts each shortfall into
 * one of three lists by where the sim should come from.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.Roles
{
	[Persistable]
	public class RoleManager
	{
		public static void PostWorldLoadFixup()
		{
			if (sRoleManager == null)
			{
				sRoleManager = new RoleManager();
			}
			// Load runs on every world load, whether the instance came back from the save or was
			// just created.
			sRoleManager.Load();
			Deer.sDesiredFulFillingLotId = 0uL;
		}

		private void Load()
		{
			if (mRoles == null)
			{
				mRoles = new Dictionary<Role.RoleType, List<Role>>();
			}
			if (GameStates.IsNewGame)
			{
				// Roles are first gathered into a separate flat list, so the removal loop does not
				// iterate the dictionary's own lists while RemoveSimFromRole runs.
				List<Role> list = new List<Role>();
				foreach (List<Role> value in mRoles.Values)
				{
					list.AddRange(value);
				}
				foreach (Role item in list)
				{
					item.RemoveSimFromRole();
				}
				mRoles.Clear();
			}
			// If this check fails, mRoleTask keeps its default value, which is why
			// PostWorldShutdown checks IsValid before destroying it.
			if (!SimIFace.Environment.HasEditInGameModeSwitch)
			{
				mRoleTask = Simulator.AddObject(new RoleManagerTask());
			}
		}

		public static void PostWorldShutdown()
		{
			if (sRoleManager.mRoleTask.IsValid)
			{
				Simulator.DestroyObject(sRoleManager.mRoleTask);
			}
			sRoleManager = null;
		}

		public static void DestroyAllRoleBotsBeforeSwitchingWorlds()
		{
			Household serbotHousehold = Household.ServobotHousehold;
			if (serbotHousehold != null)
			{
				ICollection<Sim> allActors = serbotHousehold.AllActors;
				// The loop walks a snapshot array rather than the household's live actor
				// collection while sims are being destroyed.
				Sim[] array = new Sim[allActors.Count];
				allActors.CopyTo(array, 0);
				Sim[] array2 = array;
				foreach (Sim sim in array2)
				{
					// The assigned role is cleared before Destroy is called.
					sim.SimDescription.AssignedRole = null;
					sim.Destroy();
				}
			}
		}

		/// <summary>
		/// Any gender other than Male reads the female uniform list, and only the first entry of
		/// either list is used. If that list is empty or its first key is invalid, the method falls
		/// back to a random adult robot outfit, as a hoverbot when the role data asks for one.
		/// </summary>
		public static ResourceKey GetRobotRoleUniformKey(Role.RoleType roleType, CASAgeGenderFlags gender)
		{
			RoleData dataForCurrentWorld = RoleData.GetDataForCurrentWorld(roleType, true);
			bool flag = false;
			ResourceKey result = ResourceKey.kInvalidResourceKey;
			if (gender == CASAgeGenderFlags.Male)
			{
				if (dataForCurrentWorld.FutureWorldMaleUniform.Count > 0)
				{
					result = dataForCurrentWorld.FutureWorldMaleUniform[0];
					flag = true;
				}
			}
			else if (dataForCurrentWorld.FutureWorldFemaleUniform.Count > 0)
			{
				result = dataForCurrentWorld.FutureWorldFemaleUniform[0];
				flag = true;
			}
			if (result == ResourceKey.kInvalidResourceKey || !flag)
			{
				RobotForms robotFrom = RobotForms.Robot;
				if (dataForCurrentWorld.UseHoverbot)
				{
					robotFrom = RobotForms.Hoverbot;
				}
				string robotRandomOutfitName = OccultRobot.GetRobotRandomOutfitName(CASAgeGenderFlags.Adult, gender, robotFrom);
				result = OccultRobot.GetRobotOutfitKey(robotRandomOutfitName);
			}
			return result;
		}

		/// <summary>
		/// When the type exists, the live list inside mRoles is returned, so changes to it change
		/// the manager. Otherwise a fresh empty list is returned, and it is not stored.
		/// </summary>
		public static List<Role> GetRolesOfType(Role.RoleType t)
		{
			if (sRoleManager != null && sRoleManager.mRoles != null && sRoleManager.mRoles.TryGetValue(t, out var value))
			{
				return value;
			}
			return new List<Role>();
		}

		public void VerifyRoleGivingObjectRoles()
		{
			List<Role> list = GetRolesOfType(Role.RoleType.LocationMerchant);
			List<Role>.Enumerator enumerator = list.GetEnumerator();
			while (enumerator.MoveNext())
			{
				Role current = enumerator.Current;
				IRoleGiver roleGivingObject = current.RoleGivingObject;
				if (roleGivingObject != null && !roleGivingObject.HasBeenDestroyed)
				{
					continue;
				}
				current.RemoveSimFromRole();
				if (list == null || list.Count == 0)
				{
					mRoles.Remove(Role.RoleType.LocationMerchant);
					break;
				}
				// Enumeration restarts from the first role after each removal. The loop ends only
				// when a full pass finds no role with a missing or destroyed giver.
				enumerator = list.GetEnumerator();
			}
		}

		/// <summary>
		/// For each role type in the current world, only kept roles without a giving object count
		/// toward the quota. Example: Number is 3 and two such roles survive, so a RoleToFill of 1
		/// is produced.
		/// </summary>
		public void UpdateAndGetRolesThatNeedPeople(out List<RoleToFill> rolesThatNeedInWorldSim, out List<RoleToFill> rolesThatNeedOtherWorldSim, out List<RoleToFill> rolesThatNeedCustomCreatedSim)
		{
			rolesThatNeedInWorldSim = new List<RoleToFill>();
			rolesThatNeedOtherWorldSim = new List<RoleToFill>();
			rolesThatNeedCustomCreatedSim = new List<RoleToFill>();
			List<RoleData> rolesForWorld = RoleData.GetRolesForWorld(GameUtils.GetCurrentWorld(), true);
			foreach (RoleData item in rolesForWorld)
			{
				bool flag = item.IsValidTimeForRole();
				int num = 0;
				if (mRoles.TryGetValue(item.Type, out var value))
				{
					int i = 0;
					// The index is not advanced after a removal, so the next role is expected at
					// the same index.
					while (i < value.Count)
					{
						bool flag2 = flag;
						Role role = value[i];
						if (role.RoleGivingObject is IRoleGiverExtended roleGiverExtended)
						{
							// A giver's own hours can only narrow the window: outside them, flag2
							// turns false even when the role data's time is valid.
							roleGiverExtended.GetRoleTimes(out var roleStart, out var roleEnd);
							if (!SimClock.IsTimeBetweenTimes(roleStart, roleEnd))
							{
								flag2 = false;
							}
						}
						// A role is dropped if its sim is not good, if it is in its active time
						// yet neither starting nor holding a sim, or if its giver is no longer in
						// the world.
						if (!role.IsSimGood() || ((flag2 && !role.IsTryingToStartRole && role.SimInRole == null) || (role.RoleGivingObject != null && !role.RoleGivingObject.InWorld)))
						{
							role.RemoveSimFromRole();
						}
						else
						{
							if (role.RoleGivingObject == null)
							{
								num++;
							}
							i++;
						}
					}
				}
				if (num >= item.Number || !flag)
				{
					continue;
				}
				RoleToFill item2 = new RoleToFill(item.Type, item.Number - num);
				// Residents and Townies both go to the in-world list. Any other fill source
				// produces no request.
				if (item.FillRoleFrom == Role.RoleFillFrom.Residents || item.FillRoleFrom == Role.RoleFillFrom.Townies)
				{
					rolesThatNeedInWorldSim.Add(item2);
				}
				else if (item.FillRoleFrom == Role.RoleFillFrom.PeopleWhoDontLiveInThisWorld)
				{
					rolesThatNeedOtherWorldSim.Add(item2);
				}
				else if (item.FillRoleFrom == Role.RoleFillFrom.CustomCreatedSim)
				{
					rolesThatNeedCustomCreatedSim.Add(item2);
				}
			}
		}

		public void AddRole(Role toAdd)
		{
			if (!mRoles.TryGetValue(toAdd.Type, out var value))
			{
				value = new List<Role>();
				mRoles.Add(toAdd.Type, value);
			}
			value.Add(toAdd);
		}

		public void RemoveRole(Role toRemove)
		{
			if (mRoles.TryGetValue(toRemove.Type, out var value))
			{
				value.Remove(toRemove);
				if (value.Count == 0)
				{
					mRoles.Remove(toRemove.Type);
				}
			}
		}

		/// <summary>
		/// Ids are appended without any duplicate check.
		/// </summary>
		public static void AddPreferredSim(Role.RoleType role, ulong simDescId)
		{
			if (!sPreferredSimsForRoles.ContainsKey(role))
			{
				List<ulong> list = new List<ulong>();
				list.Add(simDescId);
				sPreferredSimsForRoles.Add(new KeyValuePair<Role.RoleType, List<ulong>>(role, list));
			}
			else
			{
				sPreferredSimsForRoles[role].Add(simDescId);
			}
		}

		public Dictionary<Role.RoleType, List<Role>> mRoles = new Dictionary<Role.RoleType, List<Role>>();

		[PersistableStatic(false)]
		public static bool sForceSimulate;

		[PersistableStatic]
		public static RoleManager sRoleManager = new RoleManager();

		[PersistableStatic(false)]
		public static PairedListDictionary<Role.RoleType, List<ulong>> sPreferredSimsForRoles = new PairedListDictionary<Role.RoleType, List<ulong>>();

		[Tunable]
		[TunableComment(" Chance of preferring tourists from EP6 world if EP6 is installed(1 is same chance as the rest)")]
		public static float kChanceOfPickingTouristWorld = 3f;

		[Tunable]
		[TunableComment(" Chance of preferring tourists from EP11 world if EP11 is installed(1 is same chance as the rest)")]
		public static float kChanceOfPickingFutureWorld = 5f;

		public ObjectGuid mRoleTask;
	}

	/// <summary>
	/// Pairs a role type with how many more sims it still needs.
	/// </summary>
	public struct RoleToFill
	{
		public RoleToFill(Role.RoleType type, int toFill)
		{
			RoleType = type;
			NumToFill = toFill;
		}

		public Role.RoleType RoleType;

		public int NumToFill;
	}
}
