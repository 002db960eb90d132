/*
 * Creates, places and reveals spirit objects. MakeSpiritFromSpawner rolls a day or night chance
 * and checks a world-wide spirit cap before calling MakeSpirit. When given a lot, MakeSpirit
 * creates the spirit out of the world, places it through MoveToNewLocation, and adds it to the
 * world. It then either hides the spirit completely or reveals it, and tags the map to match.
 * RevealSpirits uncovers hidden spirits near a sim on that sim's lot, and CanSimScan decides from
 * the sim's active career whether scanning is available.
 */
using Sims3.UI;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.UI;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Controllers;

namespace Sims3.Gameplay.Objects
{
    public static class SpiritMaker
    {
        [Tunable, TunableComment("Range: 0 - 1. When a spawner creates an object during the day, the chance a spirit will also be created.")]
        private static float kSpiritChanceDay = 0.10f;
        [Tunable, TunableComment("Range: 0 - 1. When a spawner creates an object during the night, the chance a spirit will also be created.")]
        private static float kSpiritChanceNight = 0.25f;

        [Tunable, TunableComment("The maximum number of spirits allowed in the world at once.")]
        private static int kMaxSpirits = 35;

        /// <summary>
        /// Upper bound on candidate positions tried by MoveToNewLocation before giving up.
        /// </summary>
        private const int kMakeSpiritMaxTries = 20;

        public static bool MakeSpiritFromSpawner(Lot lot)
        {
            // Day is the autonomy low-LOD day window; with the default tunables a spawn yields a
            // spirit 10% of the time in that window and 25% outside it.
            float randomChanceValue = SimClock.IsTimeBetweenTimes(Autonomy.Autonomy.LowLODBeginDayTime, Autonomy.Autonomy.LowLODEndDayTime) ? kSpiritChanceDay : kSpiritChanceNight;
            // The cap counts every ISpirit object; with the default of 35, a successful roll
            // creates nothing once 35 spirits exist.
            if ((RandomUtil.RandomChance01(randomChanceValue)) &&
                (Queries.CountObjects<ISpirit>() < kMaxSpirits))
            {
                ISpirit spirit;
                return SpiritMaker.MakeSpirit(lot, true, out spirit);
            }

            return false;
        }

        /// <summary>
        /// Same as the four-argument overload with allowMovement set to true.
        /// </summary>
        public static bool MakeSpirit(Lot lot, bool setHidden, out ISpirit spirit)
        {
            return SpiritMaker.MakeSpirit(lot, setHidden, out spirit, true);
        }

        public static bool MakeSpirit(Lot lot, bool setHidden, out ISpirit spirit, bool allowMovement)
        {
            if (lot != null)
            {
                // Created out of the world so it can be placed before AddToWorld; if no location
                // is found the spirit is destroyed and false is returned.
                spirit = GlobalFunctions.CreateObjectOutOfWorld("Spirit", ProductVersion.EP3) as ISpirit;

                if (!SpiritMaker.MoveToNewLocation(spirit, lot))
                {
                    spirit.Destroy();
                    return false;
                }
                spirit.AddToWorld();
                
            }
            else
            {
                //try to create a spirit, even though we couldn't find a good location
                //that's because there's no lot here
                spirit = GlobalFunctions.CreateObjectOutOfWorld("Spirit", ProductVersion.EP3) as ISpirit;
            }

            // The lot-less branch arrives here without placement or AddToWorld; a spirit that
            // failed the ISpirit cast returns false.
            if (spirit != null)
            {
                if (setHidden == true)
                {
                    // Hidden spirits get every hidden flag and a map tag with true; revealed ones
                    // go through RevealSpirit with allowMovement and get a map tag with false.
                    spirit.SetHiddenFlags(HiddenFlags.Everything);
                    spirit.AddSpiritMapTag(true);
                }
                else
                {
                    spirit.RevealSpirit(allowMovement);
                    spirit.AddSpiritMapTag(false);
                }
                return true;
            }

            return false;
        }

        public static bool MoveToNewLocation(ISpirit spirit, Lot lot)
        {
            int numTries = kMakeSpiritMaxTries;
            // Each pass tries a fresh random position, and a try is spent whether the position is
            // rejected or placement fails, so at most 20 positions are tried.
            while(numTries > 0)
            {
                LotLocation targetLotLocation = new LotLocation();
                Vector3 foundGoodPosition = Vector3.Empty;
                Vector3 randomPosition = lot.GetRandomPosition(true, true);
                
                // Only on lots with virtual residential slots, positions in hidden rooms or fogged
                // tomb rooms are rejected without attempting placement.
                if (lot.HasVirtualResidentialSlots)
                {
                    World.GetLotLocation(randomPosition, ref targetLotLocation);
                    int currRoomID = World.GetRoomId(lot.LotId, targetLotLocation);
                    if (lot.IsRoomHidden(currRoomID) || TombRoomManager.IsPointInAFoggedRoom(randomPosition))
                    {
                        numTries--;
                        continue;
                    }
                }
                    
                // Placement may land off the lot, prefers empty tiles, and may intersect platform
                // walls.
                World.FindGoodLocationParams findGoodLocationParams = new World.FindGoodLocationParams(randomPosition, FindGoodLocationBooleans.PreferEmptyTiles | FindGoodLocationBooleans.AllowOffLot | FindGoodLocationBooleans.AllowIntersectionWithPlatformWalls);
                if (GlobalFunctions.PlaceAtGoodLocation(spirit, findGoodLocationParams, false))
                {
                    return true;
                }
                --numTries;
            }
            return false;
        }

        public static bool RevealSpirits(Sim sim, float scanRadius)
        {
            bool revealedSomething = false;
            Lot simLot = sim.LotCurrent;
            List<ISpirit> spiritsOnLot = new List<ISpirit>(simLot.GetObjects<ISpirit>());
            foreach (ISpirit spirit in spiritsOnLot)
            {
                // A spirit counts if any hidden flag is set, it is in the world, and it lies
                // within scanRadius; the result is true if at least one was revealed.
                if ((spirit.GetHiddenFlags() != HiddenFlags.Nothing) && 
                    (spirit.InWorld) && 
                    (sim.GetDistanceToObject(spirit) <= scanRadius))
                {
                    spirit.RevealSpirit(true);
                    revealedSomething = true;
                }
            }
            return revealedSomething;
        }

        public static bool CanSimScan(Sim sim)
        {
            ActiveCareer.ActiveCareer occupationAsActiveCareer = sim.OccupationAsActiveCareer;
            // Requires the career with this GUID, a level at least
            // GhostHunter.kSpookOMeterLevelAcquired, and either no current job or the sim being
            // away from that job's lot.
            return occupationAsActiveCareer != null &&
                (occupationAsActiveCareer.CareerGuid == 18577542249709104ul &&
                occupationAsActiveCareer.Level >= GhostHunter.kSpookOMeterLevelAcquired &&
                (occupationAsActiveCareer.CurrentJob == null || sim.LotCurrent != occupationAsActiveCareer.CurrentJob.Lot));
        }
    }
}
