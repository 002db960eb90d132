using System;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using System.Collections.Generic;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;

namespace Sims3.Gameplay.ChildAndTeenUpdates
{
    /// <summary>
    /// Responsible for populating and managing calls from opportunity givers for Scavenger Hunts.
    /// 
    /// The opportunity givers are: EP4_ScavengerHunt_1, EP4_ScavengerHunt_2, EP4_ScavengerHunt_3, EP4_ScavengerHunt_4
    /// </summary>
    [Persistable]
    public class ScavengerManager
    {
        #region Static Data
        /// <summary>
        /// One manager per selectable child Sim, keyed by description id; the list is persisted and
        /// set back to null whenever it empties, so null and empty both mean no managers.
        /// </summary>
        [PersistableStatic]
        private static List<ScavengerManager> sScavangerManagers = null;

        /// <summary>
        /// Not persisted; PostWorldInit registers it again after each load, and the null check
        /// there keeps it from being added twice.
        /// </summary>
        private static EventListener sAgeUpListener = null;

        /// <summary>
        /// The list of scavenger hunt opportunities.
        /// </summary>
        [Tunable, TunableComment("The list of scavenger hunt opportunities.")]
        private static OpportunityNames[] sScavengerHuntNames = new OpportunityNames[]
        {
            OpportunityNames.EP4_ScavengerHunt_1,
            OpportunityNames.EP4_ScavengerHunt_2,
            OpportunityNames.EP4_ScavengerHunt_3,
            OpportunityNames.EP4_ScavengerHunt_4
        };

        /// <summary>
        /// The minimum number of days between scavenger hunt opportunity calls.
        /// </summary>
        [Tunable, TunableComment("The minimum number of days between scavenger hunt opportunity calls.")]
        private static int kMinDaysBetweenScavengerHunts = 5;

        /// <summary>
        /// The maximum number of days between scavenger hunt opportunity calls.
        /// </summary>
        [Tunable, TunableComment("The maximum number of days between scavenger hunt opportunity calls.")]
        private static int kMaxDaysBetweenScavengerHunts = 10;

        /// <summary>
        /// The minimum time to offer a scavenger hunt opportunity.
        /// </summary>
        [Tunable, TunableComment("The minimum time to offer a scavenger hunt opportunity.")]
        private static float kMinTimeToOfferScavengerHunt = 16f;

        /// <summary>
        /// The maximum time to offer a scavenger hunt opportunity.
        /// </summary>
        [Tunable, TunableComment("The maximum time to offer a scavenger hunt opportunity.")]
        private static float kMaxTimeToOfferScavengerHunt = 20f;
        #endregion Static Data

        #region Member Data
        /// <summary>
        /// The owner is stored by description id and looked up on each use, so a manager whose Sim
        /// no longer exists simply finds null and does nothing.
        /// </summary>
        private ulong mOwnerDescriptionId;

        /// <summary>
        /// Persisted with the manager; the alarm is added with AlarmType.AlwaysPersisted, so the
        /// handle stays meaningful after a load.
        /// </summary>
        private AlarmHandle mScavengerHuntAlarm = AlarmHandle.kInvalidHandle;
        #endregion Member Data

        #region Constructors
        /// <summary>
        /// Parameterless constructor used when the manager is loaded from a save; it must not reset
        /// the alarm, which is already persisted.
        /// </summary>
        public ScavengerManager()
        {

        }

        public ScavengerManager(ulong simDescriptionId)
        {
            mOwnerDescriptionId = simDescriptionId;
            // If the owner Sim cannot be found yet, this returns without adding an alarm and the
            // handle stays invalid.
            ResetScavengerAlarm();
        }
        #endregion Constructors

        #region Static Methods

        /// <summary>
        /// Handles all loading duties necessary after the world has issued the post-world load callbacks.
        /// </summary>
        public static void PostWorldInit()
        {
            //
            // In the event someone is removing EP4...
            //
            if (!GameUtils.IsInstalled(ProductVersion.EP4))
            {
                // Without EP4 the scavenger hunt opportunities are unavailable, so all managers
                // and the listener are dropped.
                if (sScavangerManagers != null)
                {
                    sScavangerManagers.Clear();
                    sScavangerManagers = null;
                }

                if (sAgeUpListener != null)
                {
                    EventTracker.RemoveListener(sAgeUpListener);
                    sAgeUpListener = null;
                }

                return;
            }

            //
            // Add our age up event listener
            //
            if (sAgeUpListener == null)
            {
                // Children aging in or out of the child stage are added or removed through
                // OnSimAgeTransition.
                sAgeUpListener = EventTracker.AddListener(EventTypeId.kSimAgeTransition, OnSimAgeTransition);
            }

            //
            // Go through our ScavengerManager list and remove any that are no longer valid.
            //
            if (sScavangerManagers == null)
            {
                return;
            }
            else if (sScavangerManagers.Count == 0)
            {
                // Keeps the rule that an empty list is stored as null.
                sScavangerManagers = null;
                return;
            }

            List<ScavengerManager> badManagers = null;

            foreach (ScavengerManager manager in sScavangerManagers)
            {
                // Managers whose owner description is gone, invalid or has no instantiated Sim are
                // pruned after load.
                Sim sim = GetSimFromDescriptionId(manager.mOwnerDescriptionId);

                if (sim == null)
                {
                    // Removals are gathered into a second list because the list being enumerated
                    // cannot be changed inside the foreach.
                    Lazy.Allocate(ref badManagers);
                    badManagers.Add(manager);
                }
            }

            if (badManagers == null)
            {
                return;
            }

            foreach (ScavengerManager manager in badManagers)
            {
                // Remove returns false for a manager that is not in the list; only a removal that
                // leaves the list empty nulls it.
                if (sScavangerManagers.Remove(manager) && sScavangerManagers.Count == 0)
                {
                    sScavangerManagers = null;
                }
            }
        }

        public static void ClearStatics()
        {
            sAgeUpListener = null;
            sScavangerManagers = null;
        }

        /// <summary>
        /// Handles duties related to adding a sim to the ScavengerHunt system.
        /// </summary>
        /// <param name="sim">The sim being added to the ScavengerHunt system.</param>
        public static void AddSimToManager(Sim sim)
        {
            // Only selectable Sims are managed, so household children outside the player's control
            // get no calls.
            if (sim == null || !sim.IsSelectable)
            {
                return;
            }

            SimDescription mSimDescription = sim.SimDescription;

            // Only children get managers; OnSimAgeTransition removes them when they age out.
            if (!mSimDescription.Child)
            {
                return;
            }

            if (!GameUtils.IsInstalled(ProductVersion.EP4))
            {
                return;
            }

            // At most one manager per Sim description; a repeated add is ignored.
            if (GetScavengerManagerForSim(sim) != null)
            {
                return;
            }

            Lazy.Allocate(ref sScavangerManagers);

            ScavengerManager sim0SelectableManager = new ScavengerManager(mSimDescription.SimDescriptionId);

            sScavangerManagers.Add(sim0SelectableManager);
        }

        /// <summary>
        /// Handles duties related to removing a sim from the ScavengerHunt system.
        /// </summary>
        /// <param name="sim">The sim being removed from the ScavengerHunt system.</param>
        public static void RemoveSimFromManager(Sim sim)
        {
            if (sim == null || !sim.IsSelectable)
            {
                return;
            }

            if (sim.SimDescription == null)
            {
                return;
            }

            ScavengerManager manager = GetScavengerManagerForSim(sim);

            if (manager != null)
            {
                // The alarm belongs to the Sim, so it is removed through the Sim before the
                // manager is dropped.
                sim.RemoveAlarm(manager.mScavengerHuntAlarm);
                manager.mScavengerHuntAlarm = AlarmHandle.kInvalidHandle;

                //
                // Pull the manager from the global manager list.
                //
                if (sScavangerManagers.Remove(manager) && sScavangerManagers.Count == 0)
                {
                    // Keeps the rule that an empty list is stored as null.
                    sScavangerManagers = null;
                }
            }
        }

        /// <summary>
        /// Finds the sim associated with a sim description id and returns it. 
        /// </summary>
        /// <param name="simDescriptionId">The sim description id of the sim being looked for.</param>
        /// <returns>Returns the sim associated with a sim description id.</returns>
        private static Sim GetSimFromDescriptionId(ulong simDescriptionId)
        {
            SimDescription ownerDescription = SimDescription.Find(simDescriptionId);

            // Returns null both when the description is missing or invalid and when it has no
            // instantiated Sim.
            return (ownerDescription == null || !ownerDescription.IsValidDescription) ? null : ownerDescription.CreatedSim;
        }
       
        #endregion Static Methods

        #region Member Methods

        /// <summary>
        /// Determines if a sim has scavenger hunt opportunity in his/her opportunity manager at the moment.
        /// </summary>
        /// <returns>The scavenger hunt opportunity that sim has or OpportunityNames.Undefined if he/she dosen't have a 
        /// scavenger hunt opportunity.</returns>
        private OpportunityNames DoesSimHaveScavengerOpportunity()
        {
            // Returns Undefined when the owner Sim or its opportunity manager is missing.
            Sim ownerSim = GetSimFromDescriptionId(mOwnerDescriptionId);
            OpportunityManager manager = ownerSim != null ? ownerSim.OpportunityManager : null;

            if (ownerSim != null && manager != null)
            {
                //
                // Check for special opportunities first. If this sim doesn't have them, they certainly won't
                // have a ScavengerHunt opportunity.
                //
                if (!manager.HasOpportunity(OpportunityCategory.Special))
                {
                    // Scavenger hunts are special opportunities, so a Sim with no special
                    // opportunity cannot hold one.
                    return OpportunityNames.Undefined;
                }

                foreach (OpportunityNames opportunityGuid in sScavengerHuntNames)
                {
                    if (ownerSim.OpportunityManager.HasOpportunity(opportunityGuid))
                    {
                        return opportunityGuid;
                    }
                }
            }

            return OpportunityNames.Undefined;
        }
        
        /// <summary>
        /// Resets the Scavenger Hunt opportunity alarm for some number of sim hours. The duration between
        /// calls is controlled by kMinDaysBetweenScavengerHunts and kMaxDaysBetweenScavengerHunts.
        /// </summary>
        private void ResetScavengerAlarm()
        {
            // With no owner Sim, nothing is scheduled and the old alarm handle is left as it was.
            Sim ownerSim = GetSimFromDescriptionId(mOwnerDescriptionId);

            if (ownerSim == null)
            {
                return;
            }

            // Whole days only; for example, a roll of 7 gives 168 hours.
            int hoursBetween = RandomUtil.GetInt(kMinDaysBetweenScavengerHunts, kMaxDaysBetweenScavengerHunts) * 24;
            // Hour of day for the call, counted from midnight: 16 to 20 by default.
            float timeToCall = RandomUtil.GetFloat(kMinTimeToOfferScavengerHunt, kMaxTimeToOfferScavengerHunt);

            // Counted from today's midnight, not from now: 168 + 17.5 = 185.5 hours after
            // midnight.
            float hoursFromNow = hoursBetween + timeToCall;

            //
            // Calculate the date and time for this alarm to go off, then get the sim hours
            // difference between now and then.
            //
            DateAndTime currentTime = SimClock.CurrentTime();
            // Subtracts only the whole hour, so minutes already past the hour are kept and the
            // alarm shifts by that many minutes.
            DateAndTime midnight = SimClock.Subtract(currentTime, TimeUnit.Hours, currentTime.Hour);
            DateAndTime alarmTime = SimClock.Add(midnight, TimeUnit.Hours, hoursFromNow);
            // Difference from now in ticks; at 10:00 with 185.5 hours from midnight this gives
            // 175.5 hours.
            DateAndTime offset = alarmTime - currentTime;
            
            // AddAlarm takes a delay from now, so the absolute time is turned back into hours from
            // now.
            float alarmSimHours = SimClock.ConvertFromTicks(offset.Ticks, TimeUnit.Hours);

            // Removes any previous alarm first so that one manager never holds two live alarms.
            if (mScavengerHuntAlarm != AlarmHandle.kInvalidHandle)
            {
                ownerSim.RemoveAlarm(mScavengerHuntAlarm);
            }
            // Persisted with the Sim, so the schedule survives a save and load.
            mScavengerHuntAlarm = ownerSim.AddAlarm(alarmSimHours, TimeUnit.Hours, OnScavengerHuntAlarm, "ScavengerHuntAlarm", AlarmType.AlwaysPersisted);
        }

        /// <summary>
        /// Called when the Scavenger Hunt opportunity alarm goes off. Places a phone call to the Sim and
        /// resets the scavenger hunt alarm.
        /// </summary>
        private void OnScavengerHuntAlarm()
        {
            Sim ownerSim = GetSimFromDescriptionId(mOwnerDescriptionId);

            if (ownerSim == null)
            {
                return;
            }

            OpportunityManager manager = ownerSim.OpportunityManager;

            // No call is placed while the child already has a special opportunity; this avoids a
            // second offer on top of it.
            if (manager != null && !manager.HasOpportunity(OpportunityCategory.Special))
            {
                PhoneService.PlaceCall(new OpportunityCall(ownerSim, 
                    RandomUtil.GetRandomObjectFromList(sScavengerHuntNames)), 
                    OpportunityManager.PhoneCallTimeout);
            }

            // The next call is scheduled whether or not a call was placed.
            ResetScavengerAlarm();
        }

        /// <summary>
        /// Adds a Sim's manager when the Sim is a child after aging and removes it otherwise; the
        /// Add and Remove checks skip non-selectable Sims and Sims with no manager.
        /// </summary>
        private static ListenerAction OnSimAgeTransition(Event e)
        {
            SimDescriptionEvent ageUp = e as SimDescriptionEvent;
            if (ageUp != null)
            {
                SimDescription sim = ageUp.SimDescription;
                if (sim != null)
                {
                    // Descriptions with no instantiated Sim are ignored because the manager needs
                    // a Sim for its alarm.
                    Sim iactableSim = sim.CreatedSim;

                    if (iactableSim != null)
                    {
                        if (sim.Child)
                        {
                            AddSimToManager(iactableSim);
                        }
                        else
                        {
                            RemoveSimFromManager(iactableSim);
                        }
                    }
                }
            }

            // Keep means the listener stays registered for later age transitions.
            return ListenerAction.Keep;
        }

        /// <summary>
        /// Linear search by description id; returns null when there are no managers.
        /// </summary>
        private static ScavengerManager GetScavengerManagerForSim(Sim sim)
        {
            if (sScavangerManagers == null)
            {
                return null;
            }

            // The caller must pass a non-null Sim; the Sim's description is read without a null
            // check.
            SimDescription description = sim.SimDescription;

            foreach (ScavengerManager manager in sScavangerManagers)
            {
                if (manager.mOwnerDescriptionId == description.SimDescriptionId)
                {
                    return manager;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns whether the input Opportunity Name GUID is used by Scavenger Hunt.
        /// </summary>
        /// <param name="opportunityGuid">The OpportunityNames to determine if they are used by Scavenger Hunt.</param>
        /// <returns>True if the OpportunityNames are used by Scavenger hunt; False otherwise.</returns>
        public static bool IsScavengerHuntOpportunity(OpportunityNames opportunityGuid)
        {
            // Linear search over the tunable list; an empty list returns false.
            foreach (OpportunityNames name in sScavengerHuntNames)
            {
                if (name == opportunityGuid)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion Member Methods
    }
}
