/*
 * Keeps a short shared list of lot ids where the unicorn pool's first sim may appear, and spawns
 * and despawns that unicorn through two daily global alarms. StartSpawnAlarm registers the alarms
 * on the pet household. The spawn callback rolls a chance and, on success, creates the unicorn
 * invisibly off-screen on a listed lot and queues its spawn interaction. The despawn callback
 * queues the despawn interaction if the unicorn is in the world. Before each pick the list is
 * repaired: vanished lots are dropped, the active home is added when that household qualifies, and
 * shuffled fishing venues fill it to the cap.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.PetSystems
{
    public class UnicornPool : PetPool
    {
        /// <summary>
        /// Discards the current list and rebuilds it from fishing venue lots in the order
        /// LotManager returns them, stopping once kMaxFavoriteLots ids are held; with seven venues
        /// and a cap of five, only the first five are kept.
        /// </summary>
        public static void SelectLocationsToSpawn()
        {
            UnicornPool.sLocationsToSpawn = new List<ulong>();
            List<Lot> list = LotManager.FindAllLotsOfType(Lot.MetaAutonomyType.FishingVenue);
            foreach (Lot lot in list)
            {
                if (UnicornPool.sLocationsToSpawn.Count == UnicornPool.kMaxFavoriteLots)
                {
                    return;
                }
                UnicornPool.sLocationsToSpawn.Add(lot.LotId);
            }
        }

        /// <summary>
        /// Repairs the shared list first, then returns null if no ids remain; otherwise one listed
        /// id is picked at random and resolved to its lot.
        /// </summary>
        public Lot ChooseSpawnLocation()
        {
            this.ValidateLots();
            if (UnicornPool.sLocationsToSpawn == null || UnicornPool.sLocationsToSpawn.Count == 0)
            {
                return null;
            }
            Lot lot = LotManager.GetLot(RandomUtil.GetRandomObjectFromList<ulong>(UnicornPool.sLocationsToSpawn));
            return lot;
        }

        private static void SpawnAlarmCallBack()
        {
            // The handle is cleared before the chance roll, so it is invalid whether or not a
            // unicorn spawns, and a later StartSpawnAlarm adds a fresh spawn alarm.
            UnicornPool.sSpawnAlarm = AlarmHandle.kInvalidHandle;
            // With kChanceOfSpawningUnicorn at 0.5, about half of these callbacks go on to spawn;
            // passing false lets the list choose the lot.
            if (!RandomUtil.RandomChance01(UnicornPool.kChanceOfSpawningUnicorn))
            {
                return;
            }
            UnicornPool.SpawnNPCUnicorn(false);
        }

        private static void DespawnAlarmCallBack()
        {
            UnicornPool.sSpawnAlarm = AlarmHandle.kInvalidHandle;
            UnicornPool.DespawnNPCUnicorn();
        }

        /// <summary>
        /// Lot ids shared by every UnicornPool instance; SelectLocationsToSpawn rebuilds it and
        /// ValidateLots edits it in place.
        /// </summary>
        private static List<ulong> sLocationsToSpawn = new List<ulong>();
        [Tunable]
        [TunableComment("Max favorite lots for unicorn spawning")]
        public static int kMaxFavoriteLots = 5;
        [Tunable]
        [TunableComment("Range (0-1). Description: Chance of spawning a unicorn.")]
        public static float kChanceOfSpawningUnicorn = 0.5f;
        [Tunable]
        [TunableComment("Range (0-23). Description: Hour of the day when unicorn is going to spawn")]
        public static float kSpawnAlarmTime = 8f;
        [Tunable]
        [TunableComment("Range (0-23). Description: Hour of the day when unicorn is going to despawn")]
        public static float kDespawnAlarmTime = 18f;
        /// <summary>
        /// A value of kInvalidHandle means no alarm is registered, which is what StartSpawnAlarm
        /// checks before adding one.
        /// </summary>
        private static AlarmHandle sSpawnAlarm = AlarmHandle.kInvalidHandle;
        private static AlarmHandle sDespawnAlarm = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Tags the pool with the unicorn type that PetPoolManager.TryGetPetPool looks up in the
        /// spawn and despawn methods.
        /// </summary>
        public UnicornPool()
        {
            base.mType = PetPoolType.Unicorn;
        }

        /// <summary>
        /// Scans the list for missing lots and residential lots, then drops the missing ones. Next
        /// it either replaces one residential lot that is not a qualifying home, or adds the home
        /// if it qualifies and is absent. Finally it tops the list up from shuffled fishing venues.
        /// </summary>
        private void ValidateLots()
        {
            Lot lotHome = Household.ActiveHousehold.LotHome;
            // flag is true when the active household's home is a valid unicorn lot; flag2 records
            // that this home is already listed while valid.
            bool flag = UnicornPool.IsActiveHouseholdLotValid();
            List<ulong> list = null;
            // ulong.MaxValue means no residential lot to replace was found; when several are
            // listed, the last one scanned wins and only it is replaced.
            ulong num = ulong.MaxValue;
            bool flag2 = false;
            if (UnicornPool.sLocationsToSpawn == null)
            {
                UnicornPool.SelectLocationsToSpawn();
            }
            foreach (ulong lotId in UnicornPool.sLocationsToSpawn)
            {
                Lot lot = LotManager.GetLot(lotId);
                if (lot == null)
                {
                    // Missing lots are collected and removed after the loop, because removing from
                    // a List while enumerating it throws.
                    Lazy.Add<List<ulong>, ulong>(ref list, lotId);
                }
                else if (lot.IsResidentialLot)
                {
                    if (lot == lotHome && flag)
                    {
                        flag2 = true;
                    }
                    else
                    {
                        num = lotId;
                    }
                }
            }
            if (list != null)
            {
                foreach (ulong num2 in list)
                {
                    UnicornPool.sLocationsToSpawn.Remove(num2);
                }
            }
            // The venues are shuffled so those added below vary between calls instead of following
            // LotManager's order.
            List<Lot> list2 = LotManager.FindAllLotsOfType(Lot.MetaAutonomyType.FishingVenue);
            RandomUtil.RandomizeListOfObjects<Lot>(list2);
            // Example: the list [venue A, residential R] with a qualifying home H becomes [A, H].
            // Without a qualifying home, R is replaced by the first shuffled venue not already
            // listed.
            if (num != ulong.MaxValue)
            {
                UnicornPool.sLocationsToSpawn.Remove(num);
                if (flag)
                {
                    UnicornPool.sLocationsToSpawn.Add(lotHome.LotId);
                }
                else
                {
                    foreach (Lot lot2 in list2)
                    {
                        if (!UnicornPool.sLocationsToSpawn.Contains(lot2.LotId))
                        {
                            UnicornPool.sLocationsToSpawn.Add(lot2.LotId);
                            break;
                        }
                    }
                }
            }
            else if (flag && !flag2)
            {
                // If the list is full, a random entry is evicted first so that adding the home
                // keeps the count at kMaxFavoriteLots.
                if (UnicornPool.sLocationsToSpawn.Count == UnicornPool.kMaxFavoriteLots)
                {
                    UnicornPool.sLocationsToSpawn.Remove(RandomUtil.GetRandomObjectFromList<ulong>(UnicornPool.sLocationsToSpawn));
                }
                UnicornPool.sLocationsToSpawn.Add(lotHome.LotId);
            }
            // Adds unlisted shuffled venues until the cap is reached; with fewer venues than the
            // cap, the list stays short.
            foreach (Lot lot3 in list2)
            {
                if (UnicornPool.sLocationsToSpawn.Count == UnicornPool.kMaxFavoriteLots)
                {
                    break;
                }
                if (!UnicornPool.sLocationsToSpawn.Contains(lot3.LotId))
                {
                    UnicornPool.sLocationsToSpawn.Add(lot3.LotId);
                }
            }
        }

        /// <summary>
        /// Does nothing if the pool is missing, the game is on vacation, the description cannot be
        /// found or no lot is available. forceHouseholdLot bypasses the list and uses the active
        /// household's home.
        /// </summary>
        public static void SpawnNPCUnicorn(bool forceHouseholdLot)
        {
            PetPool pool = null;
            if (!PetPoolManager.TryGetPetPool(PetPoolType.Unicorn, out pool, false))
            {
                return;
            }
            if (GameUtils.IsOnVacation())
            {
                return;
            }
            ulong pId = pool.SimDescriptionIds[0];
            SimDescription simDescription = SimDescription.Find(pId);
            if (simDescription == null)
            {
                return;
            }
            Lot spawnLocation = null;
            if (forceHouseholdLot)
            {
                spawnLocation = Household.ActiveHousehold.LotHome;
            }
            else
            {
                spawnLocation = (pool as UnicornPool).ChooseSpawnLocation();
            }
            if (spawnLocation == null)
            {
                return;
            }
            // The unicorn is created off-screen, put in its everyday outfit and made fully
            // transparent. Then UnicornSpawn is queued next at high priority, with the unicorn as
            // both actor and target.
            Sim sim = simDescription.InstantiateOffScreen(spawnLocation);
            sim.SwitchToOutfitWithoutSpin(Sim.ClothesChangeReason.Force, OutfitCategories.Everyday, true);
            sim.SetOpacity(0f, 0f);
            InteractionInstance instance = new OccultUnicorn.UnicornSpawn.Definition(spawnLocation).CreateInstance(sim, sim, new InteractionPriority(InteractionPriorityLevel.High), false, false);
            sim.InteractionQueue.AddNext(instance);
        }

        /// <summary>
        /// Acts only when the pool's first description has a sim in the world; that sim gets
        /// UnicornDespawn queued next at high priority.
        /// </summary>
        public static void DespawnNPCUnicorn()
        {
            PetPool pool = null;
            if (!PetPoolManager.TryGetPetPool(PetPoolType.Unicorn, out pool, false))
            {
                return;
            }
            ulong petId = pool.SimDescriptionIds[0];
            SimDescription simDescription = SimDescription.Find(petId);
            if (simDescription == null)
            {
                return;
            }
            Sim sim = simDescription.CreatedSim;
            if (sim == null)
            {
                return;
            }
            InteractionInstance instance = OccultUnicorn.UnicornDespawn.Singleton.CreateInstance(sim, sim, new InteractionPriority(InteractionPriorityLevel.High), false, false);
            sim.InteractionQueue.AddNext(instance);
        }

        /// <summary>
        /// A home qualifies only if no household horse is a unicorn, no human has a missing or
        /// negative-liking relationship with any household animal, and at least one human has maxed
        /// Wildlife Friend or enough animal friends. Any failing human returns false at once,
        /// whatever earlier humans scored, and a household with no humans yields false.
        /// </summary>
        private static bool IsActiveHouseholdLotValid()
        {
            Household activeHousehold = Household.ActiveHousehold;
            foreach (Sim sim in activeHousehold.GetSimsOfType(CASAGSAvailabilityFlags.AllHorsesMask))
            {
                if (sim.SimDescription.IsUnicorn)
                {
                    return false;
                }
            }
            bool result = false;
            foreach (Sim sim2 in activeHousehold.GetSimsOfType(CASAGSAvailabilityFlags.HumanAgeMask))
            {
                if (UnicornPool.HasNegativeLTRWithOnePet(sim2))
                {
                    return false;
                }
                SimDescription simDescription = sim2.SimDescription;
                WildlifeFriendSkill skill = simDescription.SkillManager.GetSkill<WildlifeFriendSkill>(SkillNames.WildlifeFriend);
                if (skill != null && skill.SkillLevel == skill.MaxSkillLevel)
                {
                    result = true;
                }
                else if (UnicornPool.IsFriendsWithOwnedPets(sim2))
                {
                    result = true;
                }
            }
            return result;
        }

        private static bool IsFriendsWithOwnedPets(Sim sim)
        {
            int num = 0;
            // Counts household animals this sim is friends with, skipping any without a
            // relationship record; if the threshold were 2, friendship with two animals would
            // suffice.
            foreach (Sim sim2 in sim.Household.GetSimsOfType(CASAGSAvailabilityFlags.AllAnimalsMask))
            {
                Relationship relationship = Relationship.Get(sim, sim2, false);
                if (relationship != null && relationship.AreFriends())
                {
                    num++;
                }
            }
            return num >= OccultUnicorn.PetCountForValidSpawnLocation;
        }

        private static bool HasNegativeLTRWithOnePet(Sim sim)
        {
            foreach (Sim sim2 in sim.Household.GetSimsOfType(CASAGSAvailabilityFlags.AllAnimalsMask))
            {
                Relationship relationship = Relationship.Get(sim, sim2, false);
                // A missing relationship record counts as negative, so one animal without a record
                // is enough to disqualify the household.
                if (relationship == null || relationship.LTR.Liking < 0f)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes both alarms and resets their handles so a later StartSpawnAlarm registers them
        /// again; with no global alarm manager, nothing changes.
        /// </summary>
        public static void Shutdown()
        {
            if (AlarmManager.Global != null)
            {
                AlarmManager.Global.RemoveAlarm(UnicornPool.sSpawnAlarm);
                UnicornPool.sSpawnAlarm = AlarmHandle.kInvalidHandle;
                AlarmManager.Global.RemoveAlarm(UnicornPool.sDespawnAlarm);
                UnicornPool.sDespawnAlarm = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// Needs the pet household, which owns both alarms. Each alarm is added only if its handle
        /// is invalid, so repeated calls register no duplicates. With the default tunables,
        /// spawning fires at hour 8 and despawning at hour 18 every day.
        /// </summary>
        public static void StartSpawnAlarm()
        {
            Household petHousehold = Household.PetHousehold;
            if (petHousehold == null)
            {
                return;
            }
            if (UnicornPool.sSpawnAlarm == AlarmHandle.kInvalidHandle)
            {
                UnicornPool.sSpawnAlarm = AlarmManager.Global.AddAlarmDay(UnicornPool.kSpawnAlarmTime, DaysOfTheWeek.All, new AlarmTimerCallback(UnicornPool.SpawnAlarmCallBack), "PetPoolAlarm", AlarmType.NeverPersisted, petHousehold);
            }
            if (UnicornPool.sDespawnAlarm == AlarmHandle.kInvalidHandle)
            {
                UnicornPool.sDespawnAlarm = AlarmManager.Global.AddAlarmDay(UnicornPool.kDespawnAlarmTime, DaysOfTheWeek.All, new AlarmTimerCallback(UnicornPool.DespawnAlarmCallBack), "PetPoolAlarm", AlarmType.NeverPersisted, petHousehold);
            }
        }
    }
}
