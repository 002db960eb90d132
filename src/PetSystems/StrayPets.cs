using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace.CAS;


namespace Sims3.Gameplay.PetSystems
{
    /// <summary>
    /// Hourly scheduler that picks at most one stray to visit the active household or a random
    /// other lot.
    /// </summary>
    public static class StrayPets
    {
        /// <summary>
        /// Persisted, so the forced-visit interval carries across saves. While it is Invalid the
        /// elapsed-time check decides whether the first visit is forced.
        /// </summary>
        [PersistableStatic]
        public static DateAndTime sLastActiveHouseholdVisit = DateAndTime.Invalid;

        private static AlarmHandle sStrayAlarm = AlarmHandle.kInvalidHandle;

        [Tunable, TunableComment("The max number of strays that are allowed in world at a given time.")]
        private static int kMaxStraysInWorld = 6;

        [Tunable, TunableComment("The max number of hours between stray visits at the active household before one is forced.")]
        private static int kActiveHouseholdMaxTimeBetweenVisists = 6;

        [Tunable, TunableComment("The base chance a random stray pet will be grabbed from the pool to attempt a visit.")]
        private static float kActiveHouseholdVisitBaseChance = 0.25f;

        [Tunable, TunableComment("When determing which pet to send to the active household, this is the chance we will send a stray with a tunably high LTR (if one exists).  If the chance fails or no valid strays are available a random stray will be sent.")]
        private static float kActiveHouseholdVisitChanceHighLTR = 0.5f;

        [Tunable, TunableComment("The LTR threshold used in kActiveHouseholdVisitChanceHighLTR.")]
        private static int kActiveHouseholdVisitLTRThreshold = 50;

        [Tunable, TunableComment("If not sending a hight LTR stray, this is the chance low LTR strays will be included in the list of potential strays.")]
        private static float kActiveHouseholdVisitChanceIncludeLowLTR = 0.25f;

        [Tunable, TunableComment("The LTR threshold used in kActiveHouseholdVisitChanceIncludeLowLTR.")]
        private static int kActiveHouseholdVisitLowLTRThreshold = -50;

        [Tunable, TunableComment("The chance a random stray pet will be grabbed from the pool to visit a random lot.")]
        private static float kRandomLotVisitChance = 0.25f;

        [Tunable, TunableComment("The minimum amount of time in minutes a high LTR stray will visit.")]
        private static float kVisitLengthHighLTRMin = 60;

        [Tunable, TunableComment("The max amount of time in minutes a high LTR stray will visit.")]
        private static float kVisitLengthHighLTRMax = 180;

        [Tunable, TunableComment("The minimum amount of time in minutes a stray will visit.")]
        private static float kVisitLengthMin = 30;

        [Tunable, TunableComment("The max amount of time in minutes astray will visit.")]
        private static float kVisitLengthMax = 90;


        public static void Startup()
        {
            // The first run is one hour after startup, then it repeats hourly. The alarm is not
            // persisted, so Startup must be called again after a load.
            sStrayAlarm = AlarmManager.Global.AddAlarmRepeating(1, TimeUnit.Hours, new AlarmTimerCallback(StrayPetHelper), 1, TimeUnit.Hours, "Stray Pet Alarm", AlarmType.NeverPersisted, null);
        }

        public static void Shutdown()
        {
            if (sStrayAlarm != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.Global.RemoveAlarm(sStrayAlarm);
                sStrayAlarm = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// Combines stray cats and stray dogs, cats first. With excludeInstantiated set, only
        /// strays not currently in the world are returned. A pool type that returns null adds
        /// nothing.
        /// </summary>
        public static List<SimDescription> GetStrayPets(bool excludeInstantiated)
        {
            List<SimDescription> strays = new List<SimDescription>();
            // cats
            List<SimDescription> cats = new List<SimDescription>();
            cats = PetPoolManager.GetPetsByType(PetPoolType.StrayCat);
            if (cats != null)
            {
                if (excludeInstantiated)
                {
                    foreach (SimDescription sim in cats)
                    {
                        if (sim.CreatedSim == null)
                        {
                            strays.Add(sim);
                        }
                    }
                }
                else
                {
                    strays.AddRange(cats);
                }
            }

            // dogs
            List<SimDescription> dogs = new List<SimDescription>();
            dogs = PetPoolManager.GetPetsByType(PetPoolType.StrayDog);
            if (dogs != null)
            {
                if (excludeInstantiated)
                {
                    foreach (SimDescription sim in dogs)
                    {
                        if (sim.CreatedSim == null)
                        {
                            strays.Add(sim);
                        }
                    }
                }
                else
                {
                    strays.AddRange(dogs);
                }
            }

            return strays;
        }

        private static void StrayPetHelper()
        {
            // If there is no active household, we do not want a stray to visit.
            if (Household.ActiveHousehold == null)
                return;

            // Get a list of all the strays.
            List<SimDescription> strays = GetStrayPets(false);

            // If there are no strays, bail out early to avoid unnecessary processing.
            if (strays.Count == 0)
                return;

            // Determine how many strays are currently in world.  If there are already too many strays we should not try to spawn more in an attempt to keep performance acceptable.
            int strayCount = 0;
            foreach (SimDescription strayDescription in strays)
            {
                if (strayDescription.CreatedSim != null)
                    strayCount++;
            }
            if (strayCount >= kMaxStraysInWorld)
                return;

            // Determine where the strays will visit, system will send one to the active household based on tunable parameters.
            Lot visitLot = null;
            // A visit is forced once kActiveHouseholdMaxTimeBetweenVisists hours have passed since
            // the last recorded one; otherwise there is a 25% chance. The timestamp is updated
            // only when a stray actually arrives (StrayGoToLot).
            if (SimClock.ElapsedTime(TimeUnit.Hours, StrayPets.sLastActiveHouseholdVisit) >= kActiveHouseholdMaxTimeBetweenVisists
                || RandomUtil.RandomChance01(kActiveHouseholdVisitBaseChance))
            {
                // Send to active.
                visitLot = Household.ActiveHousehold.LotHome;
            }
            else if (RandomUtil.RandomChance01(kRandomLotVisitChance))
            {
                // System will send some strays to random lots outside of the active household.
                // Select a random lot.
                List<Lot> lots = new List<Lot>();
                Lot activeHouseholdLot = Household.ActiveHouseholdLot;
                foreach (Lot lot in LotManager.AllLotsWithoutCommonExceptions)
                {
                    if (lot.LotType != LotType.World && activeHouseholdLot != lot)
                    {
                        lots.Add(lot);
                    }
                }
                // With no eligible lots, the list is empty and visitLot can end up null, which
                // leads to the early return below.
                visitLot = RandomUtil.GetRandomObjectFromList<Lot>(lots);
            }

            // If we do not have a lot to send a stray to we can bail out early because we intentionally did not want a stray to visit.
            if (visitLot == null)
                return;

            // If we are here we tried to send a stray to a lot.

            // Determine which stray will visit and for how long.
            float visitELength = 0;
            SimDescription stray = null;
            stray = GetStrayForLot(visitLot, out visitELength);
            if (stray != null)
                SendStrayToLot(stray, visitLot, visitELength);
        }

        /// <summary>
        /// Picks a stray for the lot in this order: a gnome-matched species, then a high-LTR stray
        /// for a household, then a random one. visitLength is always set, and is longer only for a
        /// chosen high-LTR stray.
        /// </summary>
        private static SimDescription GetStrayForLot(Lot lot, out float visitLength)
        {
            // Set up a default visit length, this will change below if the stray is a high LTR stray.
            visitLength = RandomUtil.GetFloat(kVisitLengthMin, kVisitLengthMax);

            // Get a list of the strays
            List<SimDescription> strays = GetStrayPets(true);

            // If there are no strays we have nothing to send so bail out early.
            if (strays.Count == 0)
                return null;

            // If we are here we have at least 1 stray so we are one step closer to sending the stray on a visit.

            // If the lot has stray gnomes, chance to send a gnome related stray there first.
            // Check what kind of stray gnome(s) is on the lot.
            CASAgeGenderFlags limitToGenderAndAge = 0;
            bool lookForCat = true;
            float chanceGnomeStrayWillGoRegardlessOfHighLTR = 0.0f;
            IStrayCatGnome[] catGnomes = lot.GetObjects<IStrayCatGnome>();
            IStrayDogGnome[] dogGnomes = lot.GetObjects<IStrayDogGnome>();
            IStrayCatGnome catGnome = catGnomes.Length > 0 ? catGnomes[0] : null;
            IStrayDogGnome dogGnome = dogGnomes.Length > 0 ? dogGnomes[0] : null;
            // If we have cat gnome, base the decision of dog/cat off the style of gnome.
            // If we have dog gnome, base the decision of dog/cat off the style of gnome.
            // If we have both, favor the cat.
            if (catGnome != null && catGnome.AllowStrayPets)
            {
                if (dogGnome == null || !dogGnome.AllowStrayPets)
                {
                    limitToGenderAndAge = CASAgeGenderFlags.Cat;
                    lookForCat = true;
                    chanceGnomeStrayWillGoRegardlessOfHighLTR = catGnome.ChanceOfStrayGoingToLotFromGnome;
                }
            }
            else if (dogGnome != null && dogGnome.AllowStrayPets)
            {
                if (catGnome == null || !catGnome.AllowStrayPets)
                {
                    limitToGenderAndAge = CASAgeGenderFlags.Dog;
                    lookForCat = false;
                    chanceGnomeStrayWillGoRegardlessOfHighLTR = dogGnome.ChanceOfStrayGoingToLotFromGnome;
                }
            }

            // If a stray gnome is present, and the lot is close to the tunable chance of the stray visiting, limit the strays to send by the type.  (Cat or Dog)
            if ((uint)limitToGenderAndAge > 0 && RandomUtil.RandomChance01(chanceGnomeStrayWillGoRegardlessOfHighLTR))
            {
                List<SimDescription> gnomeStrays = new List<SimDescription>();
                foreach (SimDescription stray in strays)
                {
                    // if we are looking for cat, add cats to the list, if not add dogs.
                    if ((lookForCat == true && stray.IsCat == true) || (lookForCat == false && stray.IsADogSpecies == true))
                        gnomeStrays.Add(stray);
                }
                // If no stray of the wanted species is free, selection falls through to the rules
                // below instead of failing.
                if (gnomeStrays.Count > 0)
                    return RandomUtil.GetRandomObjectFromList<SimDescription>(gnomeStrays);
            }

            // If we've not returned yet no gnomes were present and/or the chance to send a gnome stray failed.

            // If the lot is a household lot we want to find strays to send that has a relationship with any household members.
            if (lot.IsResidentialLot && lot.Household != null)
            {
                List<SimDescription> highLTRStrays = new List<SimDescription>();
                List<SimDescription> lowLTRStrays = new List<SimDescription>();
                List<SimDescription> otherStrays = new List<SimDescription>();
                Household lotHousehold = lot.Household;
                foreach (SimDescription stray in strays)
                {
                    bool h1 = false;
                    bool l1 = false;
                    foreach (SimDescription simDesc in lotHousehold.SimDescriptions)
                    {
                        Relationship rel = null;
                        rel = Relationship.Get(stray, simDesc, false);
                        if (rel != null)
                        {
                            // Only the best and worst liking across household members counts: any
                            // member at or above 50 makes the stray high-LTR, even if another
                            // member is at or below -50.
                            if (rel.CurrentLTRLiking >= kActiveHouseholdVisitLTRThreshold)
                            {
                                h1 = true;
                            }
                            else if (rel.CurrentLTRLiking <= kActiveHouseholdVisitLowLTRThreshold)
                            {
                                l1 = true;
                            }
                        }
                    }
                    if (h1)
                    {
                        highLTRStrays.Add(stray);
                    }
                    else if (l1)
                    {
                        lowLTRStrays.Add(stray);
                    }
                    else
                    {
                        otherStrays.Add(stray);
                    }
                }
                if (highLTRStrays.Count > 0 && RandomUtil.RandomChance01(kActiveHouseholdVisitChanceHighLTR))
                {
                    visitLength = RandomUtil.GetFloat(kVisitLengthHighLTRMin, kVisitLengthHighLTRMax);
                    return RandomUtil.GetRandomObjectFromList<SimDescription>(highLTRStrays);
                }
                // If the high-LTR roll fails, high-LTR strays stay eligible with the normal visit
                // length. Low-LTR strays join the pool only 25% of the time.
                otherStrays.AddRange(highLTRStrays);
                if (RandomUtil.RandomChance01(kActiveHouseholdVisitChanceIncludeLowLTR))
                {
                    otherStrays.AddRange(lowLTRStrays);
                }
                // If the only strays are low-LTR and they are left out, the list is empty and a
                // null result means no visit.
                return RandomUtil.GetRandomObjectFromList<SimDescription>(otherStrays);
            }

            // If we've not returned already we are goign to try and find a random stray for whatever lot this is.
            return RandomUtil.GetRandomObjectFromList<SimDescription>(strays);
        }

        /// <summary>
        /// Spawns the stray off screen on the lot and queues a high-priority StrayGoToLot that
        /// carries the visit length. If the spawn fails, nothing happens.
        /// </summary>
        public static void SendStrayToLot(SimDescription simDescription, Lot lot, float visitLength)
        {
            Sim sim = simDescription.InstantiateOffScreen(lot);
            if (sim != null)
            {
                StrayGoToLot strayGotoLot = StrayGoToLot.Singleton.CreateInstance(lot, sim, new InteractionPriority(InteractionPriorityLevel.High), false, false) as StrayGoToLot;
                strayGotoLot.VisitLength = visitLength;
                sim.InteractionQueue.Add(strayGotoLot);
            }
        }
    }
}
