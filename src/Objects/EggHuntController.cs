/*
 * Keeps the eggs on one Spring Festival lot. A daily alarm set at construction calls RefreshEggs,
 * which destroys the previous eggs. Only in spring with enough of the season left does it then
 * place a random number of new ones at random outdoor points the active sim can route to.
 * mPlacedEggs is the shared state: pickups and egg destruction shrink it through
 * RemoveEggAndAreMoreEggsAvailable, and search tests read its count through NumEggsLeft.
 * StopAndCleanEggHunt destroys the eggs and removes the alarm.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects;

namespace Sims3.Gameplay.Objects
{
    /// <summary>
    /// Manages placing and removing the eggs on the egg hunt lot
    /// </summary>
    [Persistable]
    public class EggHuntController
    {
        /// <summary>
        /// Lower bound of the roll for how many eggs RefreshEggs tries to place; failed placements
        /// leave fewer eggs than the roll.
        /// </summary>
        [Tunable]
        [TunableComment("Minimum number of eggs to try to place each day when eggs respawn on the Spring Festival lot.")]
        private static int kNumberOfEggsToPlaceMin = 10;
        /// <summary>
        /// Upper bound of the same roll.
        /// </summary>
        [Tunable]
        [TunableComment("Maximum number of eggs to try to place each day when eggs respawn on the Spring Festival lot.")]
        private static int kNumberOfEggsToPlaceMax = 20;

        /// <summary>
        /// Alarm hour; 4.5 means 4:30 in the morning.
        /// </summary>
        [Tunable]
        [TunableComment("Float, Hour of the day that the eggs will spawn.")]
        private static float kHourForRespawn = 4.5f;
        /// <summary>
        /// With 0.5, no eggs are placed once half a day or less of the season remains, though old
        /// eggs are still cleared.
        /// </summary>
        [TunableComment("Float, Number of days (or fraction of a day) before the end of the season where the eggs will " + 
            "no longer spawn")]
        [Tunable]
        private static float kDaysBeforeEndOfSeasonThreshold = 0.5f;
        /// <summary>
        /// Read by SearchForEggs on passes where the sim's fun is maxed; 5.0 is a 5% chance per
        /// pass.
        /// </summary>
        [TunableComment("Float, Chance for a sim with maxed fun motive to stop searching for eggs each time they try to " + 
            "wander to a new location.")]
        [Tunable]
        public static float kMaxedFunChanceToQuit = 5.0f;
        public Lot EggHuntLot;

        /// <summary>
        /// Counts only eggs still on the list, so picked-up and unreachable eggs are excluded.
        /// </summary>
        public int NumEggsLeft { get { return mPlacedEggs.Count; } }

        // save data
        List<EasterEgg> mPlacedEggs = new List<EasterEgg>();
        /// <summary>
        /// Handle of the daily refresh alarm; reset to invalid once removed so it is removed only
        /// once.
        /// </summary>
        AlarmHandle mEggPlacementAlarm = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Sets no lot and no alarm.
        /// </summary>
        public EggHuntController()
        {
        }

        public EggHuntController(Lot eggHuntLot)
        {
            EggHuntLot = eggHuntLot;
            // Fires every day at kHourForRespawn; the alarm is persisted with the save.
            mEggPlacementAlarm = AlarmManager.Global.AddAlarmDay(kHourForRespawn, DaysOfTheWeek.All, 
                RefreshEggs, "SpringFestivalEggRefreshAlarm", AlarmType.AlwaysPersisted, null);
        }

        private void RefreshEggs()
        {
            // clean up old eggs first
            List<EasterEgg> eggs = new List<EasterEgg>();
            // Copied first because destroying an egg can call back into
            // RemoveEggAndAreMoreEggsAvailable and change mPlacedEggs while it is being
            // enumerated.
            foreach (EasterEgg egg in mPlacedEggs)
            {
                eggs.Add(egg);
            }
            foreach (EasterEgg egg in eggs)
            {
                egg.Destroy();
            }
            // Empties the list whatever the Destroy calls removed.
            mPlacedEggs.Clear();

            Season season = SeasonsManager.CurrentSeason;
            // Old eggs are cleared every day, but new ones are placed only in spring.
            if (season != Season.Spring)
                return;
            if (SeasonsManager.ExpectedDaysUntilEndOfSeason <= kDaysBeforeEndOfSeasonThreshold)
                return;
            // For example, a roll of 14 makes 14 placement calls, each of which may fail.
            int eggsToPlace = RandomUtil.GetInt(kNumberOfEggsToPlaceMin, kNumberOfEggsToPlaceMax);
            for (int i = 0; i < eggsToPlace; i++)
            {
                PlaceEgg();
            }
        }

        private void PlaceEgg()
        {
            // Ten random positions are tried before the egg is given up and destroyed.
            int currentValidPositionAttempts = 10;
            EasterEgg egg = GlobalFunctions.CreateObjectOutOfWorld("EasterEgg", ProductVersion.EP8) as EasterEgg;
            Vector2 lotDimensions = BinCommon.GetLotDimensions(EggHuntLot);
            // Half extents around the lot position; a 20 by 30 lot gives x within center ±10 and z
            // within center ±15.
            float halfX = lotDimensions.x / 2.0f;
            float halfZ = lotDimensions.y / 2.0f;
            Vector3 lotCenter = EggHuntLot.Position;
            World.FindGoodLocationParams fglp = new World.FindGoodLocationParams(lotCenter);
            fglp.PlacementCheckFunc = IsValidEggPosition;
            do
            {
                float x = RandomUtil.GetFloat(lotCenter.x - halfX, lotCenter.x + halfX);
                float z = RandomUtil.GetFloat(lotCenter.z - halfZ, lotCenter.z + halfZ);
                Vector3 pos = new Vector3(x, lotCenter.y, z);
                // Snaps to the floor height at the random point before the good-location search
                // starts there.
                pos = World.SnapToFloor(pos);
                float y = pos.y;
                fglp.StartPosition = new Vector3(x, y, z);
                // The good-location search starts at this point and accepts only positions
                // IsValidEggPosition passes.
                if (GlobalFunctions.PlaceAtGoodLocation(egg, fglp, false))
                {
                    egg.AddToWorld();
                    egg.SetForward(RandomUtil.GetRandomDirXZ());
                    mPlacedEggs.Add(egg);
                    // Stopping and then starting forces a new glow effect after the egg enters the
                    // world.
                    egg.StopFx();
                    egg.StartFx();
                    return;
                }
                // if we couldn't place it keep trying... but not forever
                currentValidPositionAttempts--;
            }
            while (currentValidPositionAttempts > 0);
            // The destroyed egg was never added to mPlacedEggs, so the list is unchanged.
            egg.Destroy();
        }

        // check position against sim's routing abilities and if it is outside the lot
        private bool IsValidEggPosition(float posX, float posY, float posZ, float absAngle)
        {
            Vector3 pos = new Vector3(posX, posY, posZ);
            if (!World.IsPositionOutside(pos))
                return false;
            // Uses the active sim's routing as the test; with no active sim, only the outdoor
            // check applies.
            Sim sim = Sim.ActiveActor;
            if (sim != null)
            {
                Route route = sim.CreateRoute();
                if (route != null && !route.IsPointRoutable(pos))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Destroys the placed eggs with the same copy-then-destroy pass as RefreshEggs, then
        /// removes the alarm so no more eggs appear.
        /// </summary>
        public void StopAndCleanEggHunt()
        {
            // clean up eggs
            List<EasterEgg> eggs = new List<EasterEgg>();
            foreach(EasterEgg egg in mPlacedEggs)
            {
                eggs.Add(egg);
            }
            foreach (EasterEgg egg in eggs)
            {
                egg.Destroy();
            }
            mPlacedEggs.Clear();

            // cancel scheduled replenishment of eggs
            
            if (mEggPlacementAlarm != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.Global.RemoveAlarm(mEggPlacementAlarm);
                mEggPlacementAlarm = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// Takes care of removing an egg when it gets picked up
        /// </summary>
        /// <param name="egg">The egg to remove from the list</param>
        /// <returns>Whether or not there are more eggs available on the list</returns>
        public bool RemoveEggAndAreMoreEggsAvailable(EasterEgg egg)
        {
            // Returns false both when this removal empties the list and when the list was already
            // empty; removing an egg that is not on the list changes nothing.
            mPlacedEggs.Remove(egg);
            if (mPlacedEggs.Count < 1)
                return false;
            return true;
        }

    }
}
