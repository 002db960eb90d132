/*
 * Manages the wild horse herd held in the WildHorse pet pool. It remembers which horse leads and
 * which mare mothers the herd's young, and it runs one repeating alarm. Each time the alarm fires,
 * it spawns any horse missing from the world, then either moves the whole herd to a new lot or
 * pulls stragglers back to the lead horse. StartAlarm must run for any herd behaviour to happen,
 * and Destroy removes the alarm. The alarm handle and the last lot-change time are static, while
 * the lead and mother ids live on the pool instance.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.PetSystems
{
    public class WildHorsePool : PetPool
    {
        /// <summary>
        /// kInvalidHandle means no alarm is running. StartAlarm checks this so it does not add a
        /// second alarm, and Destroy restores it after removing one.
        /// </summary>
        static AlarmHandle mHerdBehaviorAlarm = AlarmHandle.kInvalidHandle;

        [TunableComment("Frequency in SimMinutes that we should do herd behavior checks (ie, is the herd all near the lead horse)")]
        [Tunable]
        public static float kHerdBehaviorFrequency = 120f;

        [TunableComment("Minimum time (in sim minutes) the herd must stay on a lot before the lead horse changes locations")]
        [Tunable]
        public static float kMinTimeToChangeLots = 720f;

        [TunableComment("Chance of the herd changing lots when the herd behavior alarm is hit")]
        [Tunable]
        public static float kChanceToChangeLots = 10f; //10%

        /// <summary>
        /// Reset by StartAlarm and whenever the lead horse successfully queues a planned GoToLot.
        /// The off-lot and straggler branches leave it unchanged.
        /// </summary>
        static DateAndTime sTimestampSinceLastLotChange = DateAndTime.Invalid;

        /// <summary>
        /// Zero means there is no herd mother. The HerdMother setter stores zero for null.
        /// </summary>
        ulong mHerdMotherId;

        /// <summary>
        /// Set while HerdBehaviorCallback spawns horses. A callback that runs during the spawn
        /// yields finds it set and returns without doing anything.
        /// </summary>
        bool mWildHorseInstantiationInProgress;

        /// <summary>
        /// Zero means no lead has been chosen yet. GetLeadHorse fills it on demand, and RemovePet
        /// clears it when the lead leaves.
        /// </summary>
        ulong mLeadHorseId;

        public WildHorsePool()
        {
            mType = PetPoolType.WildHorse;
        }

        public static void StartAlarm()
        {
            if (mHerdBehaviorAlarm == AlarmHandle.kInvalidHandle && !Sims3.SimIFace.Environment.HasEditInGameModeSwitch)
            {
                PetPool pool;
                if (!PetPoolManager.TryGetPetPool(PetPoolType.WildHorse, out pool)) return;

                WildHorsePool wildHorsePool = pool as WildHorsePool;
                if (wildHorsePool == null) return;

                // Clearing the flag here lets the first callback spawn horses instead of returning
                // early.
                wildHorsePool.mWildHorseInstantiationInProgress = false;

                mHerdBehaviorAlarm = AlarmManager.Global.AddAlarmRepeating(kHerdBehaviorFrequency, TimeUnit.Minutes,
                    wildHorsePool.HerdBehaviorCallback, kHerdBehaviorFrequency, TimeUnit.Minutes, "WildHorseHerdBehavior",
                    AlarmType.NeverPersisted, Household.PetHousehold);
                // Marks the alarm as yielding, which the callback does through Simulator.Sleep
                // while spawning.
                AlarmManager.Global.AlarmWillYield(mHerdBehaviorAlarm);

                sTimestampSinceLastLotChange = SimClock.CurrentTime();
            }
        }

        public SimDescription HerdMother
        {
            get
            {
                // Only the id is stored, so the mother is looked up among the pet household's
                // current members on each read.
                return Household.PetHousehold.CurrentMembers.GetSimDescriptionFromId(mHerdMotherId);
            }
            set
            {
                mHerdMotherId = (value == null) ? 0 : value.SimDescriptionId;
            }
        }

        public SimDescription GetLeadHorse()
        {
            ulong test = 0; //this will be assigned again below

            SimDescription returnHorse = null;
            if (this.SimDescriptionIds == null || this.SimDescriptionIds.Count == 0)
            {
                return null;
            }

            //If we dont have a persisted lead horse id, get it
            if (mLeadHorseId == 0)
            {
                foreach (ulong simDescId in this.SimDescriptionIds)
                {
                    SimDescription testHorse = Household.PetHousehold.CurrentMembers.GetSimDescriptionFromId(simDescId);
                    // The first horse seen becomes the candidate. A later horse replaces it only
                    // while the candidate is female and younger. For ids [young mare, adult
                    // stallion, elder mare], the stallion replaces the mare and then keeps the
                    // lead.
                    if (returnHorse == null || (returnHorse.Age < testHorse.Age && returnHorse.IsFemale))
                    {
                        returnHorse = testHorse;
                        test = simDescId;
                    }
                }
                // The choice is cached, so later calls, including the wild horse creator's
                // DecideGender and DecideAge, reuse it until RemovePet or the LeadHorse setter
                // changes it.
                mLeadHorseId = test; 
            }

            return Household.PetHousehold.CurrentMembers.GetSimDescriptionFromId(mLeadHorseId);
        }

        public SimDescription LeadHorse
        {
            set
            {
                mLeadHorseId = value.SimDescriptionId;
            }
        }

        void HerdBehaviorCallback()
        {
            if (GameUtils.IsOnVacation())
            {
                return;
            }

            List<SimDescription> wildHorses = PetPoolManager.GetPetsByType(PetPoolType.WildHorse);

            if (wildHorses == null)
            {
                return;
            }

            // Instantiate them if they are not instantiated
            if (!mWildHorseInstantiationInProgress)
            {
                foreach (SimDescription horse in wildHorses)
                {
                    Sim createdHorse = horse.CreatedSim;
                    // A horse counts as missing when it has no Sim or its Sim is not in the world.
                    // Each missing horse is spawned, and the thread yields before the next one.
                    if (createdHorse == null || !createdHorse.InWorld)
                    {
                        try
                        {
                            mWildHorseInstantiationInProgress = true;
                            WildHorses.SpawnWildHorse(horse);
                            Simulator.Sleep(0);
                        }
                        catch (Exception ex)
                        {
                            mWildHorseInstantiationInProgress = false;
                            throw ex;
                        }
                        
                    }
                }

                mWildHorseInstantiationInProgress = false;
            }
            else
            {
                // When a spawn pass is already running, this callback does nothing at all,
                // including herd movement.
                return;
            }

            SimDescription leadHorseDescription = GetLeadHorse();

            Sim leadHorse = (leadHorseDescription == null) ? null : leadHorseDescription.CreatedSim;

            if (leadHorse == null)
            {
                return;
            }

            // Both conditions must hold: at least kMinTimeToChangeLots minutes since the last
            // change, and then a successful kChanceToChangeLots percent roll.
            bool shouldChangePlaces = (SimClock.ElapsedTime(TimeUnit.Minutes, sTimestampSinceLastLotChange) >= kMinTimeToChangeLots &&
                RandomUtil.RandomChance(kChanceToChangeLots));

            if (shouldChangePlaces)
            {
                Lot getGoodNeighborhoodLot = WildHorses.FindGoodLot(leadHorseDescription);
                if (getGoodNeighborhoodLot == null)
                {
                    return;
                }

                foreach (SimDescription horse in wildHorses)
                {
                    Sim horseActor = horse.CreatedSim;
                    // Every created horse not already walking to a lot is queued next to go to the
                    // chosen lot.
                    if (horseActor != null && !horseActor.InteractionQueue.HasInteractionOfType(GoToLot.Singleton))
                    {
                        InteractionInstance giddyUp = GoToLot.Singleton.CreateInstance(getGoodNeighborhoodLot, horseActor,
                            new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), true, true);
                        // Only a successful queue on the lead horse restarts the timer. If the
                        // lead was already walking, a later callback may pick another lot.
                        if (horseActor.InteractionQueue.AddNext(giddyUp) && horseActor == leadHorse)
                        {
                            sTimestampSinceLastLotChange = SimClock.CurrentTime();
                        }
                    }
                }
            }
            else
            {
                Lot currLot = leadHorse.LotCurrent;
                //if the leadHorse is off lot (without a go to lot pushed), then send the herd to the leadHorse's target
                if (currLot != null && currLot.IsWorldLot)
                {
                    if (leadHorse.InteractionQueue.HasInteractionOfType(GoToLot.Singleton))
                    {
                        //if lead horse already has a goToLot pushed, dont do anything else
                        return;
                    }
                    // Only the lead is sent, and the callback ends here. The others follow on
                    // later callbacks through the straggler loop once the lead is on a lot.
                    Lot getGoodNeighborhoodLot = WildHorses.FindGoodLot(leadHorseDescription);
                    if (getGoodNeighborhoodLot != null)
                    {
                        InteractionInstance giddyUp = GoToLot.Singleton.CreateInstance(getGoodNeighborhoodLot, leadHorse,
                            new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), true, true);
                        leadHorse.InteractionQueue.AddNext(giddyUp);
                    }

                    return;
                }

                //Iterate through the horse herd again, skipping the leadHorse
                foreach (SimDescription horse in wildHorses)
                {
                    if (horse == leadHorseDescription)
                    {
                        continue;
                    }

                    Sim horseSim = horse.CreatedSim;

                    if (horseSim == null)
                    {
                        continue;
                    }

                    Lot horsesLot = horseSim.LotCurrent;

                    //If a herd member is on the same lot, then check if it's too far away. Otherwise, send them to the leadHorse's lot
                    if (horsesLot == currLot)
                    {
                        // A member on the lead's lot is pulled back only when it is farther away
                        // than RouteToWildHorse.kMaxRadius and is not already routing.
                        if (horseSim.GetDistanceToObject(leadHorse) > WildHorses.RouteToWildHorse.kMaxRadius && !horseSim.InteractionQueue.HasInteractionOfType(WildHorses.RouteToWildHorse.Singleton))
                        {
                            InteractionInstance onYourTail = WildHorses.RouteToWildHorse.Singleton.CreateInstance(
                                leadHorse, horseSim, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), true, true);
                            horseSim.InteractionQueue.AddNext(onYourTail);
                        }
                    }
                    else if (!horseSim.InteractionQueue.HasInteractionOfType(GoToLot.Singleton))
                    {
                        // A member on another lot is sent to the lead's current lot, not to a
                        // newly chosen one.
                        InteractionInstance catchTheHerd = GoToLot.Singleton.CreateInstance(currLot, horseSim,
                            new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), true, true);
                        horseSim.InteractionQueue.AddNext(catchTheHerd);
                    }
                }
            }
        }

        public SimDescription FindNewHerdMother() 
        {
            SimDescription newMother = null;
            // Ids are scanned in order, and the first adult-or-older female other than the current
            // mother is taken. If none qualifies, the new mother is null.
            foreach (ulong simId in this.SimDescriptionIds)
            {
                if (simId != mHerdMotherId)
                {
                    SimDescription sim2 = Household.PetHousehold.CurrentMembers.GetSimDescriptionFromId(simId);
                    if (sim2 != null && sim2.IsFemale && sim2.AdultOrAbove)
                    {
                        newMother = sim2;
                        break;
                    }
                }
            }
            SimDescription currentMother = HerdMother;
            // Each child of the old mother loses her as a parent. When a new mother was found, the
            // child is attached to her instead.
            foreach (Genealogy babyGenealogy in currentMother.Genealogy.Children)
            {
                babyGenealogy.RemoveDirectRelation(currentMother.Genealogy);
                if (newMother != null)
                {
                    newMother.Genealogy.AddChild(babyGenealogy);
                }
            }

            HerdMother = newMother;
            return newMother;
        }

        public void SetupNewHerdMother(SimDescription NewMother) 
        {
            // Every horse in the pool younger than adult loses its parent links and gets NewMother
            // as its parent, including young horses born to other mares.
            foreach (ulong simId in this.SimDescriptionIds)
            {
                SimDescription sim = Household.PetHousehold.CurrentMembers.GetSimDescriptionFromId(simId);
                if (!sim.AdultOrAbove)
                {
                    for (int i = 0; i < (sim.Genealogy.Parents.Count); i++)
                    {
                        sim.Genealogy.RemoveDirectRelation(sim.Genealogy.Parents[i]);
                    }
                    NewMother.Genealogy.AddChild(sim.Genealogy);
                }
            }
        }

        public override bool RemovePet(SimDescription pet) 
        {
            // Losing the mother hands her children to another adult female before the base pool
            // removes her.
            if (pet.SimDescriptionId == mHerdMotherId)
            {
                FindNewHerdMother();
            }
            if (pet.SimDescriptionId == mLeadHorseId)
            {
                // Clearing the id makes the next GetLeadHorse call choose a lead again from the
                // pool's ids.
                mLeadHorseId = 0;
            }
            return base.RemovePet(pet);
        }

        public override void Destroy()
        {
            if (mHerdBehaviorAlarm != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.Global.RemoveAlarm(mHerdBehaviorAlarm);
                // The static handle is reset after removal so that a later StartAlarm can add a
                // new alarm.
                mHerdBehaviorAlarm = AlarmHandle.kInvalidHandle;
            }
            base.Destroy();
        }
    }
}
