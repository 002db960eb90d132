using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Visa;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Responder = Sims3.Gameplay.UI.Responder;
using Queries = Sims3.Gameplay.Queries;
namespace Sims3.Gameplay.Roles
{
	/// <summary>
	/// Runs forever as a script task, filling staffed roles and advancing active ones; it is not
	/// saved, so nothing here survives a load and all state is rebuilt each pass.
	/// </summary>
	[Persistable(false)]
	public class RoleManagerTask : ScriptTask
	{
		const int kNumHouseholdMemberToCreate = 1;

		const float kMinToSleepBetweenCreation = 5.0f;
		const float kMinToSleepBetweenFillingRoles = 5.0f;

		/// <summary>
		/// Per role type, the number of new households still to create; filled by this pass and
		/// emptied by AddMoreInWorldSims on every call, whether or not the sims were made.
		/// </summary>
		Dictionary<Role.RoleType, int> mSimsToAdd = new Dictionary<Role.RoleType, int>();

		const float kMinToSleepBetweenSimulate = 120f;
		const float kMinToSleepBetweenRoleSimulate = 30f;
		/// <summary>
		/// Each pass runs in order: re-verify role-giving objects, staff objects, staff in-world
		/// roles, then create new households, and only if none were created, custom and foreign
		/// sims; then simulate roles for about two game hours.
		/// </summary>
		public override void Simulate()
		{
			try
			{
				while (true)
				{
					RoleManager.sRoleManager.VerifyRoleGivingObjectRoles();

					// Fill Objects that require a Role
					List<SimDescription> residents = Household.AllSimsLivingInWorld();
					List<SimDescription> townies = Household.AllTownieSimDescriptions();

					List<IRoleGiver> objectsThatNeedRole = FillRoleGiverObjects(residents, townies);

					foreach (IRoleGiver obj in objectsThatNeedRole)
					{
						bool valid = IsValidTimeForRoleGiver(obj);
						if (valid)
						{
							int simValue;
							// Each object that is still unstaffed and in its valid hours asks for
							// one more household, so two idle objects of one type yield a count of
							// 2.
							if (mSimsToAdd.TryGetValue(obj.RoleType, out simValue))
							{
								simValue++;
								mSimsToAdd[obj.RoleType] = simValue;
							}
							else
							{
								mSimsToAdd.Add(obj.RoleType, kNumHouseholdMemberToCreate);
							}
						}
					}

					List<RoleToFill> inWorldRolesToFill;
					List<RoleToFill> foreignRolesToFill;
					List<RoleToFill> customCreateRolesToFill;

					RoleManager.sRoleManager.UpdateAndGetRolesThatNeedPeople(out inWorldRolesToFill, out foreignRolesToFill, out customCreateRolesToFill);
					foreach (RoleToFill roleNeedsPerson in inWorldRolesToFill)
					{
						int numSimsNotAdded = FillRoles(roleNeedsPerson, residents, townies);
						
						// Adds to any count the role-giver loop already queued for this role type.
						if (numSimsNotAdded > 0)
						{
							int queued;
							mSimsToAdd.TryGetValue(roleNeedsPerson.RoleType, out queued);
							mSimsToAdd[roleNeedsPerson.RoleType] = queued + numSimsNotAdded;
						}
					}

					// Give Simulate a chance to finish up any adjusts before we add new sims, to help prevent total chaos being
					// displayed in Relationship Panels if the player has them open.
					Simulator.Sleep(0);

					// Custom and foreign roles are only filled on passes that created no new
					// household, so newly created sims get a pass to be picked up first.
					if (!AddMoreInWorldSims())
					{
						if (customCreateRolesToFill.Count > 0 && TravelUtil.PlayerMadeTravelRequest == false)
						{
							foreach (RoleToFill role in customCreateRolesToFill)
							{
								RoleData data = RoleData.GetDataForCurrentWorld(role.RoleType, true);

								int numFilled = 0;
								// Stops early when the player asks to travel, so no new sims are
								// created mid-departure.
								while (numFilled < role.NumToFill && TravelUtil.PlayerMadeTravelRequest == false)
								{
									Role filledRole = FillCustomCreatedSimRole(role.RoleType, data);
									if (filledRole == null)
									{
										break;
									}

									RoleManager.sRoleManager.AddRole(filledRole);

									numFilled++;
									Simulator.Sleep((uint)SimClock.ConvertToTicks(kMinToSleepBetweenCreation, TimeUnit.Minutes));
								}
							}
						}

						if (foreignRolesToFill.Count > 0 && TravelUtil.PlayerMadeTravelRequest == false)
						{
							// Fetched once per pass; FillForeignRole removes entries it has used
							// or rejected, so later roles in this pass never see them again.
							List<MiniSimDescription> foreignMSDs = MiniSimDescription.GetVacationWorldSimDescriptions();
							do
							{
								RoleToFill role = foreignRolesToFill[0];
								RoleData data = RoleData.GetDataForCurrentWorld(role.RoleType, true);

								bool removeRole = true;
								// A role outside its valid hours is dropped for this pass even
								// though none were filled; it is requested again on the next pass.
								if (data.IsValidTimeForRole())
								{
									Role filledRole = FillForeignRole(role.RoleType, data, foreignMSDs);
									if (filledRole != null)
									{
										RoleManager.sRoleManager.AddRole(filledRole);

										// A filled role whose count is still above zero stays at
										// the head of the list, so all of one role is filled
										// before the next begins.
										role.NumToFill--;
										if (role.NumToFill > 0)
										{
											foreignRolesToFill[0] = role;
											removeRole = false;
										}
									}
								}

								if (removeRole)
								{
									foreignRolesToFill.RemoveAt(0);
								}

								Simulator.Sleep((uint)SimClock.ConvertToTicks(kMinToSleepBetweenCreation, TimeUnit.Minutes));
							}
							while (foreignRolesToFill.Count > 0 && TravelUtil.PlayerMadeTravelRequest == false);
						}
					}

					// wake up periodically to  run through the roles to see if they have timers they need to run,
					// if something needs to be added or need/for some reason don't make sense anymore.
					float minSlept = 0.0f;
					// Each loop counts 30 minutes of sleep plus one minute per active role, so
					// with many active roles fewer than four loops run before the 120-minute
					// total; sForceSimulate cuts it short to start a new pass now.
					while (minSlept < kMinToSleepBetweenSimulate && RoleManager.sForceSimulate == false)
					{
						Simulator.Sleep((uint)SimClock.ConvertToTicks(kMinToSleepBetweenRoleSimulate, TimeUnit.Minutes));
						minSlept += kMinToSleepBetweenRoleSimulate;

						// iterate through the roles and tell them to simulate

						List<List<Role>> roles = new List<List<Role>>(RoleManager.sRoleManager.mRoles.Values);
						foreach (List<Role> roleList in roles)
						{
							List<Role> actualRoles = new List<Role>(roleList); 
							foreach (Role r in actualRoles)
							{
								// Purposefully don't simulate the inactive ones b/c they'll get
								// invalidated when we come around and try to re-verify all the role giving objects 
								if (r.IsActive)
								{
									r.SimulateRole(kMinToSleepBetweenRoleSimulate);
									Simulator.Sleep((uint)SimClock.ConvertToTicks(1f, TimeUnit.Minutes));
									minSlept += 1.0f;
								}
							}
						} // foreach roles
					} // while slept

					RoleManager.sForceSimulate = false;

				}	// outer while loop
			}
			catch (ResetException)
			{
			}
		}

		/// <summary>
		/// Picks the home world for a created foreign sim, weighting only worlds whose packs are
		/// installed; the current world is excluded from the three vacation worlds.
		/// </summary>
		WorldName GetRandomVacationWorld(Role.RoleType requestedRole)
		{
			WorldName currentWorld = GameUtils.GetCurrentWorld();

			List<WorldName> worlds = new List<WorldName>();
			List<float> chances = new List<float>();

			switch (requestedRole)
			{
				// These two roles only ever draw from the future world; any other role never can.
				case Role.RoleType.FutureHobo:
				case Role.RoleType.TimeTraveler:
					// These roles do not make any sense in tourist worlds
					break;

				default:
					// Vacation worlds
					if (GameUtils.IsInstalled(ProductVersion.EP1))
					{
						if (currentWorld != WorldName.Egypt)
						{
							worlds.Add(WorldName.Egypt);
							chances.Add(1f);
						}

						if (currentWorld != WorldName.China)
						{
							worlds.Add(WorldName.China);
							chances.Add(1f);
						}

						if (currentWorld != WorldName.France)
						{
							worlds.Add(WorldName.France);
							chances.Add(1f);
						}
					}

					// Tourist World
					if (GameUtils.IsInstalled(ProductVersion.EP6))
					{
						worlds.Add(WorldName.Twilight_Sands);
						chances.Add(RoleManager.kChanceOfPickingTouristWorld);
					}
					break;
			}

			if (requestedRole == Role.RoleType.FutureHobo ||
				requestedRole == Role.RoleType.TimeTraveler)
			{
				if (GameUtils.IsInstalled(ProductVersion.EP11))
				{
					// Future world
					worlds.Add(WorldName.FutureWorld);
					chances.Add(RoleManager.kChanceOfPickingFutureWorld);
				}
			}

			// If no candidate world is installed the lists are empty, and the result then depends
			// on how the weighted pick handles an empty list.
			return RandomUtil.GetWeightedRandomObjectFromList(chances, worlds);
		}

		/// <summary>
		/// Creates one household per queued sim, returning true if any was made; a resident role
		/// with no free lot stops creating for that role at once.
		/// </summary>
		bool AddMoreInWorldSims()
		{
			bool addedSim = false;

			if (mSimsToAdd.Count > 0)
			{
				Role.RoleType roleType = Role.RoleType.None;
				int numNeeded = 0;

				foreach (KeyValuePair<Role.RoleType, int> kvp in mSimsToAdd)
				{
					roleType = kvp.Key;
					RoleData data = RoleData.GetDataForCurrentWorld(roleType, true);
					roleType = kvp.Key;
					numNeeded = kvp.Value;

					if (roleType != Role.RoleType.None)
					{
						while (numNeeded > 0)
						{
							// The preferred role sims are for roles, not for households created to fill.
							Lot targetLot = null;
							if (data.FillRoleFrom == Role.RoleFillFrom.Residents)
							{
								// Used as a filter: a lot qualifies only when empty, residential
								// and able to hold one more member.
								LotSelectionHelper lotHelper = new LotSelectionHelper(kNumHouseholdMemberToCreate);
								targetLot = LotManager.SelectRandomLotForNPCMoveIn(lotHelper.IsLotValidHomeForRoleSims);

								// If we're trying to fill residencial spots, lets skip the rest of this if we can't found a Lot to put the sim in.
								if (targetLot == null)
								{
									break;
								}
							}

							// Townies would always have a place to live, if we're filling residents as townies, we're fine or we're fill residents/found a lot
							// to put them in.
							if (data.FillRoleFrom == Role.RoleFillFrom.Townies || (data.FillRoleFrom == Role.RoleFillFrom.Residents && targetLot != null))
							{
								// Role households always hold kNumHouseholdMemberToCreate members,
								// the same count the lot filter checks room for.
								SimUtils.HouseholdCreationSpec spec = SimUtils.HouseholdCreationSpec.MakeFamilyForRoles(kNumHouseholdMemberToCreate, data);
								WorldName world = GameUtils.GetCurrentWorld();
								Household h = spec.Instantiate(world);

								// This should a resident only role, so we've already found a lot, just move them in right away.
								if (data.FillRoleFrom == Role.RoleFillFrom.Residents && targetLot != null)
								{
									targetLot.MoveIn(h);

									// We want all sims from the family to head home.
									foreach (SimDescription sim in h.AllSimDescriptions)
									{
										sim.SendSimHome();
									}
								}

								addedSim = true;
							}

							// Counted even when nothing was made, so a role filled from any other
							// source is dropped rather than retried forever.
							numNeeded--;

							Simulator.Sleep((uint)SimClock.ConvertToTicks(kMinToSleepBetweenCreation, TimeUnit.Minutes));
						}
					}
				}
			}

			mSimsToAdd.Clear();

			return addedSim;
		}

		/// <summary>
		/// Returns how many of the requested sims could not be found; 3 requested with 1 found
		/// returns 2, which the caller turns into new households.
		/// </summary>
		int FillRoles(RoleToFill roleInfo, List<SimDescription> residents, List<SimDescription> townies)
		{
			RoleData data = RoleData.GetDataForCurrentWorld(roleInfo.RoleType, true);

			// Fill InWorld Role Sims
			int numFilled = 0;
			while (numFilled < roleInfo.NumToFill)
			{
				Role filledRole = FillInWorldRole(roleInfo.RoleType, null, residents, townies);
				if (filledRole == null)
				{
					// Couldn't create a sim to fill the role, break out of trying to fill this role for now.
					break;
				}

				RoleManager.sRoleManager.AddRole(filledRole);

				numFilled++;

				Simulator.Sleep(0);
			}

			// A failed attempt ends the loop, since further attempts on the same pools would
			// likely fail the same way.
			return roleInfo.NumToFill - numFilled;
		}

		private static void RecordOnePerLotRole(IRoleGiverOneNpcPerLot objAsOnePerLot, ulong lotId, Dictionary<ulong, List<Role.RoleType>> lotIdToPerLotRoles)
		{
			List<Role.RoleType> roleTypeList;
			if (!lotIdToPerLotRoles.TryGetValue(lotId, out roleTypeList))
			{
				roleTypeList = new List<Role.RoleType>();
				lotIdToPerLotRoles.Add(lotId, roleTypeList);
			}

			roleTypeList.Add(objAsOnePerLot.RoleType);
		}

		private bool IsValidTimeForRoleGiver(IRoleGiver roleGiver)
		{
			bool valid = false;
			if (roleGiver is IRoleGiverExtended)
			{
				float hourStart, hourEnd;
				((IRoleGiverExtended)roleGiver).GetRoleTimes(out hourStart, out hourEnd);
				valid = SimClock.IsTimeBetweenTimes(hourStart, hourEnd);
			}
			else
			{
				RoleData data = RoleData.GetDataForCurrentWorld(roleGiver.RoleType, true);
				valid = data.IsValidTimeForRole();
			}

			return valid;
		}

		// Creates Sims for InWorld Role Objects
		private List<IRoleGiver> FillRoleGiverObjects(List<SimDescription> residents, List<SimDescription> townies)
		{
			// Lot id to the one-per-lot role types already staffed there, so a second object on a
			// lot is not given a duplicate role.
			Dictionary<ulong, List<Role.RoleType>> lotIdToPerLotRoles = new Dictionary<ulong, List<Role.RoleType>>();

			List<IRoleGiver> objs = new List<IRoleGiver>(Queries.GetObjects<IRoleGiver>());

			// Walks backward so RemoveAt does not skip the next item.
			for (int i = objs.Count - 1; i >= 0; i--)
			{
				IRoleGiver obj = objs[i];
				// Staffed objects are still recorded so their lots block duplicate one-per-lot
				// roles later in this pass.
				if (obj.CurrentRole != null)
				{
					IRoleGiverOneNpcPerLot objAsOnePerLot = obj as IRoleGiverOneNpcPerLot;
					if ((objAsOnePerLot != null) && objAsOnePerLot.DoesRoleLotTypeMatch(objAsOnePerLot.LotCurrent))
					{
						RecordOnePerLotRole(objAsOnePerLot, objAsOnePerLot.LotCurrent.LotId, lotIdToPerLotRoles);
					}

					// Remove objs with roles
					objs.RemoveAt(i);
					continue;
				}

				// RoleNone is not a valid Role, shouldn't fill
				if (obj.RoleType == Role.RoleType.None)
				{
					objs.RemoveAt(i);
					continue;
				}
			}

			if (objs.Count > 0)
			{
				List<IRoleGiver> objsNotNeededAnymore = new List<IRoleGiver>();
				foreach (IRoleGiver obj in objs)
				{
					// Verify it is still in the world (this would return null for
					// day time objects)
					Lot objLot = obj.LotCurrent;
					bool objInWorld = obj.InWorld;
					if (!objInWorld || (objLot == null) ||
						!objLot.IsCommunityLot)
					{
						objsNotNeededAnymore.Add(obj);
						continue;
					}

					// Make sure the role for the object is valid for the world
					if ((objLot.CommercialLotSubType == CommercialLotSubType.kEP13_Strip_Mall) &&
						(obj is IFutureFoodSynthesizer))
					{
						objsNotNeededAnymore.Add(obj);
						continue;
					}
					else if ((objLot.CommercialLotSubType == CommercialLotSubType.kEP13_Resort) &&
							 (obj is IResortStaffedObject))
					{
						objsNotNeededAnymore.Add(obj);
						continue;
					}

					// Verify current time is valid
					bool valid = IsValidTimeForRoleGiver(obj);
					// Out-of-hours objects stay in the returned list, though the caller checks the
					// time again before asking for a household.
					if (!valid)
					{
						continue;
					}

					ulong lotId = objLot.LotId;

					IRoleGiverOneNpcPerLot objAsOnePerLot = obj as IRoleGiverOneNpcPerLot;
					if (objAsOnePerLot != null)
					{
						if (!objAsOnePerLot.DoesRoleLotTypeMatch(objLot))
						{
							objsNotNeededAnymore.Add(obj);
							continue;
						}

						List<Role.RoleType> roleTypeList;
						if (lotIdToPerLotRoles.TryGetValue(lotId, out roleTypeList))
						{
							if (roleTypeList.Contains(objAsOnePerLot.RoleType))
							{
								objsNotNeededAnymore.Add(obj);
								continue;
							}
						}
					}

					// sim not found on lot, create a sim
					Role filledRole = FillInWorldRole(obj.RoleType, obj, residents, townies);

					if (filledRole != null)
					{
						objsNotNeededAnymore.Add(obj);
						RoleManager.sRoleManager.AddRole(filledRole);
						obj.CurrentRole = filledRole;

						if (objAsOnePerLot != null)
						{
							RecordOnePerLotRole(objAsOnePerLot, lotId, lotIdToPerLotRoles);
						}

						Simulator.Sleep(0);
					}
				}

				foreach (IRoleGiver objDone in objsNotNeededAnymore)
				{
					objs.Remove(objDone);
				}
			}

			// What remains are objects that need a role but found no sim; these drive household
			// creation in Simulate.
			return objs;
		}

		private Vector3 GetPositionForRobot(IRoleGiver roleGiver)
		{
			if (roleGiver != null)
			{
				// Near the role giver's own lot; with no role giver a random lot is used, which
				// assumes the world has at least one lot.
				return Services.Service.GetPositionNearLotCorners(roleGiver.LotCurrent);
			}

			// If there isn't a role giver feed them near some lot corners
			List<Lot> lots = new List<Lot>();
			foreach (Lot lot in LotManager.AllLots)
			{
				lots.Add(lot);
			}

			Lot randLot = RandomUtil.GetRandomObjectFromList(lots);
			return Services.Service.GetPositionNearLotCorners(randLot);
		}

		/// <summary>
		/// Tries the preferred sims first, then servobots in future worlds, otherwise a
		/// random-start scan of residents or townies; both pools are trimmed in place.
		/// </summary>
		private Role FillInWorldRole(Role.RoleType role, IRoleGiver roleGiver, List<SimDescription> residents, List<SimDescription> townies)
		{
			RoleData data = RoleData.GetDataForCurrentWorld(role, true);

			Role newRole = null;

			// Check for a Preferred Household to fill
			List<ulong> sims;
			bool hasSims = RoleManager.sPreferredSimsForRoles.TryGetValue(role, out sims);

			// Check for custom sims to fill, will only work with Sims that are
			// of the role type and not occupied
			if ((GameUtils.IsFutureWorld() && data.UseServobot == false) ||
				(GameUtils.IsFutureWorld() == false))
			{
				if (hasSims && sims.Count > 0)
				{
					// One random preferred sim is tried per call; a busy or unsuitable pick just
					// fails this call and is tried again later.
					ulong id = RandomUtil.GetRandomObjectFromList(sims);
					SimDescription sim = SimDescription.Find(id);
					if (sim == null)
					{
						// We couldn't find the sim, just remove them
						sims.Remove(id);
					}
					else if (sim.AssignedRole == null)
					{
						if (Role.IsSimValidForAnyRole(sim))
						{
							if (Role.IsSimGoodForRole(sim, data, roleGiver))
							{
								newRole = Role.CreateRole(data, sim, roleGiver);
								// Taken out of both pools so the caller cannot assign the same sim
								// again this pass.
								residents.Remove(sim);
								townies.Remove(sim);
							}
						}
					}
				}
			}

			if (newRole == null)
			{
				// Checks the correct sim pool depending on the role type and
				// attempts to find a valid sim for it
				if (data.UseServobot && GameUtils.IsFutureWorld())
				{
					SimDescription robotSim = null;

					// Check the servobot housheold first, if they don't have a role and no service, use that Sim
					foreach (SimDescription sim in Household.ServobotHousehold.SimDescriptions)
					{
						if (sim != null && sim.HasActiveRole == false &&
							sim.Service == null)
						{
							// Clears any leftover role reference on an idle robot before it is
							// reused.
							sim.AssignedRole = null;
							robotSim = sim;
							break;
						}
					}

					// We didn't find an existing sim, lets create a new one
					if (robotSim == null)
					{
						// The older version of the servobot wasn't gendered, so
						// just randomly choose for ones we create
						CASAgeGenderFlags gender = RandomUtil.CoinFlip() ? CASAgeGenderFlags.Female : CASAgeGenderFlags.Male;

						ResourceKey key = RoleManager.GetRobotRoleUniformKey(role, gender);

						robotSim = OccultRobot.MakeRobot(key);
						if (robotSim != null)
						{
							Household.ServobotHousehold.Add(robotSim);

							// Instantiate the robot
							Vector3 position = GetPositionForRobot(roleGiver);
							robotSim.Instantiate(position);
							Services.Service.AddRobotTraitChips(robotSim);
						}
					}
					else if (robotSim.CreatedSim == null)
					{
						Vector3 position = GetPositionForRobot(roleGiver);
						robotSim.Instantiate(position);
					}

					// Finally create the role for the sim
					newRole = Role.CreateRole(data, robotSim, roleGiver);
				}
				else
				{
					List<SimDescription> invalidList = new List<SimDescription>();

					List<SimDescription> simsToCheck = (data.FillRoleFrom == Role.RoleFillFrom.Residents) ? residents : townies;
					// Random start with wrap-around spreads picks across the pool; GetInt(Count -
					// 1) presumably reaches the last index.
					int start = RandomUtil.GetInt(simsToCheck.Count - 1);
					for (int i = 0; i < simsToCheck.Count; i++)
					{
						int pos = (i + start) % simsToCheck.Count;
						SimDescription sim = simsToCheck[pos];

						// If we find a sim with a role, add it to a list to take out of
						// the pool, so we don't keep rejecting it later.
						if (sim.AssignedRole != null)
						{
							invalidList.Add(sim);
							continue;
						}
						if (Role.IsSimValidForAnyRole(sim) == false)
						{
							invalidList.Add(sim);
							continue;
						}

						if (Role.IsSimGoodForRole(sim, data, roleGiver))
						{
							// The chosen sim is removed from the pool with the rejected ones so it
							// cannot be picked twice.
							invalidList.Add(sim);
							newRole = Role.CreateRole(data, sim, roleGiver);
							break;
						}
					}

					// Take the ones that had roles or were picked out of the pool
					foreach (SimDescription sim in invalidList)
					{
						simsToCheck.Remove(sim);
					}
				}
			}

			return newRole;
		}

		/// <summary>
		/// Prefers an unused sim from a vacation world, otherwise creates an adult in a random
		/// vacation world; the sim is kept only when it has a valid formal outfit.
		/// </summary>
		Role FillForeignRole(Role.RoleType role, RoleData data, List<MiniSimDescription> foreignMSDs)
		{
			Role newRole = null;

			SimDescription sim = null;
			MiniSimDescription msd = null;

			if (foreignMSDs != null && foreignMSDs.Count > 0)
			{
				int start = RandomUtil.GetInt(foreignMSDs.Count - 1);
				int i = 0;
				// i only grows on a rejected fit; every removal shifts the list, so the same index
				// is checked again against the shorter list.
				while (i < foreignMSDs.Count)
				{
					int pos = (i + start) % foreignMSDs.Count;
					MiniSimDescription testMsd = foreignMSDs[pos];

					if ((Role.IsSimValidForAnyRole(testMsd) == false) ||
						(testMsd.Instantiated == true))
					{
						foreignMSDs.Remove(testMsd);
						continue;
					}

					if (Role.IsSimGoodForRole(testMsd, data, null))
					{
						// Don't reuse the miniSim
						foreignMSDs.Remove(testMsd);

						sim = testMsd.UnpackSimAndUpdateRel();

						// check for occultness we don't want
						bool proprietorWithOccult = (data.Type == Role.RoleType.Proprietor) && (sim != null) && sim.OccultManager.HasAnyOccultType();

						if ((sim != null) && (proprietorWithOccult == false))
						{
							// We'll use this miniSim instead of creating a sim, mark if
							// for other households from clogging up the list
							msd = testMsd;

							if (role == Role.RoleType.Explorer)
							{
								OutfitCategories[] cats = {
												OutfitCategories.Everyday,
												OutfitCategories.Swimwear };

								sim.BuildOutfitsOfType(cats, "explorer");
							}
							else if (role == Role.RoleType.FutureHobo)
							{
								OutfitCategories[] cats = {
												OutfitCategories.Everyday,
												OutfitCategories.Swimwear };

								sim.BuildOutfitsOfType(cats, "hobo");
							}
							break;
						}

						// Reached only when the unpacked sim was null or an occult proprietor;
						// that entry is already removed, so the loop goes on.
						Simulator.Sleep(0);
					}
					else
					{
						i++;
					}
				}
			}

			// Create the sim if we didn't find one we can use
			if (sim == null)
			{
				// We should be able to make a gender and aged sim that is correct for
				// the role
				SimUtils.SimCreationSpec spec = new SimUtils.SimCreationSpec();

				spec.Gender = RandomUtil.CoinFlip() ? CASAgeGenderFlags.Female : CASAgeGenderFlags.Male;
				spec.Age = CASAgeGenderFlags.Adult;

				// It doesn't much matter what world we pick, as we're just using a Sim  to fill
				// the spot. We'll be returning the Sim later.
				WorldName homeWorld = GetRandomVacationWorld(role);

				// Create the randomly picked sim
				spec.GivenName = SimUtils.GetRandomGivenName(spec.IsMale, homeWorld);
				spec.Normalize();

				// Depending on role, we need to create the sim for the correct spots
				uint dontTrim = 2;

				if (role == Role.RoleType.Explorer)
				{
					dontTrim |= 9;
				}
				if (role == Role.RoleType.FutureHobo)
				{
					dontTrim |= 9;
				}

				sim = spec.Instantiate(homeWorld, dontTrim);
			}
			Simulator.Sleep(0);

			if (sim != null)
			{
				SimOutfit outfit = sim.GetOutfit(OutfitCategories.Formal, 0);
				if ((outfit != null) && outfit.IsValid)
				{
					// Create the role
					Household.CreateTouristHousehold();
					Household.TouristHousehold.AddTemporary(sim);

					// Only when it was a sim from our list should we update this
					if (msd != null)
					{
						msd.Instantiated = true;

						// fire on sim current world changed (for example, to update the relationship panel):
						(Responder.Instance.HudModel as Sims3.Gameplay.UI.HudModel).OnSimCurrentWorldChanged(true, msd);

						sim.AgingState.MergeTravelInformation(msd);
					}

					newRole = Role.CreateRole(data, sim, null);
				}
				else
				{
					// A sim without a valid formal outfit is discarded and the role stays unfilled
					// until a later pass.
					sim.Dispose(false, true);
				}
			}

			return newRole;
		}

		/// <summary>
		/// Returns null when no custom sim exists or the proprietor candidate has an occult type.
		/// </summary>
		Role FillCustomCreatedSimRole(Role.RoleType role, RoleData data)
		{
			Role newRole = null;

			SimDescription sim = Role.GetCustomRoleSimDescription(data);

			// check for occultness we don't want
			bool proprietorWithOccult = (data.Type == Role.RoleType.Proprietor) && (sim != null) && sim.OccultManager.HasAnyOccultType();

			if ((sim != null) && (proprietorWithOccult == false))
			{
				newRole = Role.CreateRole(data, sim, null);
			}

			return newRole;
		}

		class LotSelectionHelper
		{
			int mNumMembers;
			public LotSelectionHelper(int num)
			{
				mNumMembers = num;
			}

			public bool IsLotValidHomeForRoleSims(Lot l)
			{
				// Forces fresh lot metrics before the population check.
				l.MakeLotMetricsDirty();

				if ((l.Household == null) && !l.IsCommunityLot && l.CanSupportPopulation(mNumMembers))
				{
					return true;
				}

				return false;
			}
		}
	}
}
