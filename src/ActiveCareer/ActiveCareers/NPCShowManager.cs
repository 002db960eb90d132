/*
 * Schedules one NPC performance show at a time, and sometimes a one-off street performance for
 * tips, keeping the show's lot, time, occupation and flags in persistable static fields.
 * CreateNPCShows registers a daily alarm whose callback, CreateNPCShow, does the work. That
 * callback clears old show icons and may start a delayed tips alarm. It then picks or creates a
 * performer through GetRandomNPC, asks that sim's performance career for a gig, and sends the sim
 * to the gig lot with autonomy disabled. AddMapTags and GetTNSStringIfNPCEventScheduled read that
 * state afterwards. EndENPCShows removes both alarms and resets every static to its default.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.MapTags;
using Sims3.UI;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;
using Sims3.Gameplay.EventSystem;
using Sims3.Metadata;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Interfaces;
using Sims3.UI.Controller;
using Sims3.UI.GameEntry;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
    public class NPCShowManager
    {
        /// <summary>
        /// Splits performance career levels into two tiers: below 5 is low (park, bistro and
        /// hangout gigs), 5 and above is high (private and big show gigs). It is also the bound for
        /// the random level given to a new performer.
        /// </summary>
        private const int CAREER_LOW_THRESHOLD = 5;
        /// <summary>
        /// Both alarms are NeverPersisted, so these handles are not persistable statics.
        /// kInvalidHandle means no alarm is pending, and CreateNPCShow only starts a tips alarm
        /// while mPerformForTipsAlarm holds it.
        /// </summary>
        private static AlarmHandle mNPCShowAlarm = AlarmHandle.kInvalidHandle;
        private static AlarmHandle mPerformForTipsAlarm = AlarmHandle.kInvalidHandle;

        #region StaticData
        /// <summary>
        /// Set true once a show is fully scheduled and cleared by EndENPCShows or the public
        /// setter. While true, CreateNPCShow returns at once.
        /// </summary>
        [PersistableStatic]
        private static bool m_NPCShowScheduled = false;

        /// <summary>
        /// Date of the npc show 
        /// </summary>
        [PersistableStatic]
        private static DateAndTime m_DataTime = DateAndTime.Invalid;

        /// <summary>
        /// Lot where the show will be performed.
        /// </summary>
        [PersistableStatic]
        private static Lot mTargetLot = null;

        /// <summary>
        /// Indicates to Tutorialette the first npc 
        /// show was created and that it should be shown.
        /// </summary>
        [PersistableStatic]
        private static bool IsFirstTime = true;

        /// <summary>
        /// Type of performance that is scheduled.
        /// </summary>
        [PersistableStatic]
        private static OccupationNames m_PerformanceType = OccupationNames.Undefined;
        #endregion

        /// <summary>
        /// Percent passed to RandomUtil.RandomChance. It is rolled only on daily callbacks where no
        /// show is already scheduled and no tips alarm is pending.
        /// </summary>
        [TunableComment("Chance a NPC will perform for tips today 0 - 100")]
        [Tunable]
        public static int kChanceOfPerformForTips = 15;

        /// <summary>
        /// Lot where the show will be performed.
        /// </summary>
        public static Sims3.Gameplay.Core.Lot TargetLot
        {
            get { return mTargetLot; }
            set { mTargetLot = value; }
        }

        /// <summary>
        /// Have we scheduled an tonw's event for today.
        /// </summary>
        public static bool isNPCShowScheduled
        {
            get { return m_NPCShowScheduled; }
            set { m_NPCShowScheduled = value; }
        }

        /// <summary>
        /// Type of performanc that is scheduled for today.
        /// </summary>
        public static OccupationNames PerformanceType
        {
            get { return m_PerformanceType; }
            set { m_PerformanceType = value; }
        }

        /// <summary>
        /// Read-only here. CreateNPCShow writes it through the out argument of CreateNPCGig.
        /// </summary>
        public static DateAndTime DataTime { get { return m_DataTime; } }

        /// <summary>
        /// Creates a timer to schedule an NPC show.
        /// </summary>
        public static void CreateNPCShows()
        {
            // In a future world no daily alarm is made. The handle stays invalid, so EndENPCShows
            // only removes an invalid handle.
            if (GameUtils.IsFutureWorld()) 
                mNPCShowAlarm = AlarmHandle.kInvalidHandle;
            else
                mNPCShowAlarm = AlarmManager.Global.AddAlarmDay(1.0f, DaysOfTheWeek.All, new AlarmTimerCallback(
                        CreateNPCShow),
                        "NPC Show Alarm", AlarmType.NeverPersisted, null);
        }

        /// <summary>
        /// Clean up all show data.
        /// </summary>
        public static void EndENPCShows()
        {
            // Each alarm is removed before its handle is reset, so no callback can fire after
            // teardown and reschedule a show.
            AlarmManager.Global.RemoveAlarm(mNPCShowAlarm);
            mNPCShowAlarm = AlarmHandle.kInvalidHandle;

            AlarmManager.Global.RemoveAlarm(mPerformForTipsAlarm);
            mPerformForTipsAlarm = AlarmHandle.kInvalidHandle;

            isNPCShowScheduled = false;
            m_DataTime = DateAndTime.Invalid;

            TargetLot = null;

            // Resetting this lets the NPC show tutorial lesson trigger again on the next scheduled
            // show.
            IsFirstTime = true;

            PerformanceType = OccupationNames.Undefined;
        }

        /// <summary>
        /// Callback of the tips alarm. Clearing the handle first lets a later CreateNPCShow roll
        /// for another tips performer. With isPerformForTips true, GetRandomNPC ignores careerLow,
        /// and the lot it returns is replaced below by a random community lot.
        /// </summary>
        private static void CreateNPCTipsPerformer()
        {
            AlarmManager.Global.RemoveAlarm(mPerformForTipsAlarm);
            mPerformForTipsAlarm = AlarmHandle.kInvalidHandle;

            Sim performingSim = null;
            Lot targetLot = null;
            GetRandomNPC(ref performingSim, ref targetLot, true, true);

            #region choose random community lot
            List<Lot> communityLots = new List<Lot>();
            foreach (Lot lot in LotManager.AllLots)
            {
                if (lot.IsCommunityLot)
                {
                    communityLots.Add(lot);
                }
            }

            // With no community lot the method returns here. GetRandomNPC may already have
            // instantiated a townie and given it the occupation by this point.
            if (communityLots.Count <= 0)
            {
                return;
            }

            targetLot = RandomUtil.GetRandomObjectFromList<Lot>(communityLots);
            #endregion


            if (performingSim != null && targetLot != null)
            {
                InteractionInstance interaction;

                // Both interactions run at CriticalNPCBehavior priority and go in with AddNext.
                // The order of the two calls decides how the queue orders travelling to the lot
                // and performing.
                interaction = PerformanceCareer.PerformerPerformForTips.Singleton.CreateInstance(performingSim, performingSim, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, false);
                performingSim.InteractionQueue.AddNext(interaction);

                interaction = GoToLot.Singleton.CreateInstance(targetLot, performingSim, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, false);
                performingSim.InteractionQueue.AddNext(interaction);
            }
        }
        /// <summary>
        /// Random chance of a show being performed.  Pick a random NPC Sim to act in the show.
        /// </summary>
        private static void CreateNPCShow()
        {
            // While a show is pending, the day's tips roll is skipped as well.
            if (isNPCShowScheduled)
            {
                return;
            }

            // Removes the previous show's icons before a new show may be tagged.
            ClearShowTags();

            float delay;
            /// Random chance that an one shot performance will be scheduled
            if (RandomUtil.RandomChance(kChanceOfPerformForTips) && mPerformForTipsAlarm == AlarmHandle.kInvalidHandle)
            {
                // The performer is picked 6 to 17 hours after this callback. For example, a draw
                // of 10 picks the performer ten hours after the daily alarm fires.
                delay = RandomUtil.GetFloat(6, 17);
                mPerformForTipsAlarm = AlarmManager.Global.AddAlarm(delay, TimeUnit.Hours,
                    new AlarmTimerCallback(CreateNPCTipsPerformer),
                    "NPC Perform for tips alarm", AlarmType.NeverPersisted, null);
            }

            Sim performingSim = null;
            Lot targetLot = null;
            // One coin flip chooses both the performer's level tier in GetRandomNPC and the job
            // list below. A low-tier sim (level under 5) therefore gets a park, bistro or hangout
            // gig.
            bool careerLow = RandomUtil.CoinFlip();
            // The lot returned here is overwritten by CreateNPCGig's out argument.
            GetRandomNPC(ref performingSim, ref targetLot, false, careerLow);

            if (performingSim == null)
            {
                return;
            }

            JobId[] lowJobs = new JobId[] { JobId.GigPark, JobId.GigBistro, JobId.GigHangout };
            JobId[] highJobs = new JobId[] { JobId.GigPrivate, JobId.GigBigShow };
            // Being an out argument, m_DataTime is assigned on every return of CreateNPCGig,
            // including a false one. isNPCShowScheduled stays false in that case, so the stored
            // time is not reported.
            bool createdGig = performingSim.OccupationAsPerformanceCareer.CreateNPCGig(RandomUtil.GetRandomObjectFromList<JobId>(
                (careerLow ? lowJobs : highJobs)), out targetLot, out m_DataTime);
            if (!createdGig)
            {
                return;
            }

            /// Some gigs don't require a special tagged object so make sure one exists.
            if (Sims3.Gameplay.Queries.GetObjects<IShowController>(targetLot).Length <= 0)
            {
                return;
            }

            // Stores the career's Guid as an OccupationNames. GetTNSStringIfNPCEventScheduled
            // switches on it to choose the notification text.
            PerformanceType = performingSim.OccupationAsPerformanceCareer.Guid;
            TargetLot = targetLot;

            isNPCShowScheduled = true;

            InteractionInstance interaction = GoToLot.Singleton.CreateInstance(targetLot, performingSim, new
                InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, false);
            performingSim.InteractionQueue.AddNext(interaction);
            // Keeps the performer from wandering off autonomously before the gig. No matching
            // decrement happens in this class.
            performingSim.Autonomy.IncrementAutonomyDisabled();

            if (IsFirstTime)
            {
                // Shown to the selected sim once, until EndENPCShows sets IsFirstTime back to
                // true.
                Tutorialette.TriggerLesson(Lessons.NPCShows, PlumbBob.SelectedActor);
                IsFirstTime = false;
            }
        }
        /// <summary>
        /// Filter for townies that may be instantiated and turned into performers. The sim must be
        /// a human that is not a child or younger, holds no active role and is not a bot.
        /// </summary>
        private static bool BasicNPCTest(SimDescription simdesc)
        {
            // The person selected must be human.
            if (!simdesc.IsHuman)
            {
                return false;
            }

            // The selectable one cannot be a child.
            if (simdesc.ChildOrBelow)
            {
                return false;
            }

            // The person selected cannot be a shopkeeper.
            if (simdesc.HasActiveRole)
            {
                return false;
            }

            // The person selected cannot be a bot
            if (simdesc.IsEP11Bot)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Picks one of three occupations at random. It first looks for instantiated,
        /// non-selectable sims already in that exact career that match the tips check or the level
        /// tier. If none exist, it instantiates a random townie that passes BasicNPCTest, replaces
        /// any performance career with the chosen one and promotes it. NPCSim is left as passed in
        /// when no candidate exists.
        /// </summary>
        public static void GetRandomNPC(ref Sim NPCSim, ref Lot targetLot, bool isPerformForTips, bool careerLow)
        {
            OccupationNames[] avail = new OccupationNames[] { OccupationNames.SingerCareer, OccupationNames.MagicianCareer, OccupationNames.PerformanceArtistCareer };
            AcquireOccupationParameters occ = new AcquireOccupationParameters(RandomUtil.GetRandomObjectFromList<OccupationNames>(avail), false, true);
            List<SimDescription> testSims = new List<SimDescription>();
            List<SimDescription> allSims = Household.AllSimsLivingInWorld();

            foreach (SimDescription simdesc in allSims)
            {
                Sim sim = simdesc.CreatedSim;

                // Sim must have been instantiated
                if (sim == null)
                {
                    continue;
                }

                // Do not acquire occupation for user controlled sims
                if (sim.IsSelectable)
                {
                    continue;
                }

                // Make sure this sim has performance career.
                if (sim.OccupationAsPerformanceCareer == null)
                {
                    continue;
                }

                // The sim's career must be the occupation drawn above, not just any performance
                // career.
                if (sim.Occupation.CareerGuid == (ulong)occ.TargetJob)
                {
                    /// Performance for tips careers all have a special check
                    /// to see if they can do the perform for tips performance.
                    if (isPerformForTips)
                    {
                        if (sim.OccupationAsPerformanceCareer.CanPerformTips())
                        {
                            testSims.Add(simdesc);
                        }
                    }
                    else
                    {
                        /// Choose a sim that is at the appropriate low/high career level for the 
                        /// type of gig
                        if (sim.Occupation.CareerLevel < CAREER_LOW_THRESHOLD)
                        {
                            if (careerLow)
                            {
                                testSims.Add(simdesc);
                            }
                        }
                        else
                        {
                            if (!careerLow)
                            {
                                testSims.Add(simdesc);
                            }
                        }
                    }
                }
            }

            if (testSims.Count > 0)
            {
                SimDescription simdesc = RandomUtil.GetRandomObjectFromList<SimDescription>(testSims);
                // On this path targetLot is not touched.
                NPCSim = simdesc.CreatedSim;
                return;
            }

            List<SimDescription> possibleSims = new List<SimDescription>();
            foreach (SimDescription sim in Household.AllTownieSimDescriptions())
            {
                // Only townies that are not yet instantiated qualify. So CreatedSim below is
                // always null, and the chosen sim is always instantiated.
                if (sim.CreatedSim == null)
                {
                    if (BasicNPCTest(sim))
                    {
                        possibleSims.Add(sim);
                    }
                }
            }

            if (possibleSims.Count > 0)
            {
                SimDescription simdesc = RandomUtil.GetRandomObjectFromList<SimDescription>(possibleSims);
                NPCSim = simdesc.CreatedSim;
                if (NPCSim == null)
                {
                    List<Lot> allLots = new List<Lot>();
                    foreach (Lot lot in LotManager.AllLots)
                    {
                        allLots.Add(lot);
                    }
                    // The spawn lot is drawn from all lots, not only community lots. It is
                    // returned to the caller through targetLot.
                    targetLot = RandomUtil.GetRandomObjectFromList<Lot>(allLots);
                    NPCSim = simdesc.Instantiate(targetLot);
                }               
            }
            else
            {
                // No townie offered up a sim
                return;
            }

            // Quit the current career if they have one.
            if (NPCSim.CareerManager.OccupationAsPerformanceCareer != null)
            {
                // The old performance career is quit first so AcquireOccupation sets the chosen
                // one.
                NPCSim.CareerManager.OccupationAsPerformanceCareer.LeaveJob(false, Career.LeaveJobReason.kQuit);
            }
            NPCSim.AcquireOccupation(occ);

            int careerLevel = 0;
            if (isPerformForTips)
            {
                careerLevel = NPCSim.OccupationAsPerformanceCareer.Tuning.PerformForTipsMinCareerLevel;
            }
            else
            {
                // Low tier draws a level from 0 up to the threshold, and high tier from the
                // threshold up to the career's HighestLevel. Tips performers get exactly the tuned
                // minimum for performing for tips.
                careerLevel = careerLow ? RandomUtil.GetInt(0, CAREER_LOW_THRESHOLD) :
                    RandomUtil.GetInt(CAREER_LOW_THRESHOLD, NPCSim.Occupation.HighestLevel);
            }

            // Promotes careerLevel minus one times. For example, a level of 3 gives two
            // promotions, while 0 or 1 gives none.
            for (int ii = 1; ii < careerLevel; ii++)
            {
                NPCSim.CareerManager.Occupation.PromoteSim();
            }
        }

        /// <summary>
        /// Tags the first IShowController on TargetLot for each human, child-or-older sim in the
        /// active household. It expects TargetLot to be set and to hold at least one controller.
        /// </summary>
        public static void AddMapTags()
        {
            if (Household.ActiveHousehold == null)
            {
                return;
            }

            IShowController[] lotTagged = TargetLot.GetObjects<IShowController>();
            // If that controller is not a GameObject the cast gives null, and no sim is tagged.
            GameObject gameObjDesired = lotTagged[0] as GameObject;

            if (gameObjDesired != null)
            {
                foreach (Sim sim in Household.ActiveHousehold.Sims)
                {
                    if(sim.IsHuman && sim.SimDescription.ChildOrAbove)
                    {
                        MapTagManager manager = sim.MapTagManager;
                        if (manager != null)
                        {
                            // add to sim map tag manager
                            NPCShowMapTag npcShowMapTag = new NPCShowMapTag(gameObjDesired, sim);
                            // Any existing tag on the same object is removed first, so each sim
                            // keeps only one tag for it.
                            manager.RemoveTag(gameObjDesired);
                            manager.AddTag(npcShowMapTag);
                            manager.RefreshTag(npcShowMapTag);
                        }
                    }
                }
            }
           
        }

        public static string GetTNSStringIfNPCEventScheduled()
        {
            string message = string.Empty;
            // Returns string.Empty when no show is scheduled. Otherwise the time and lot name fill
            // the localized text.
            if (isNPCShowScheduled)
            {
                switch (PerformanceType)
                {
                    // Magician is also the default, so any other PerformanceType, including
                    // Undefined, gets the magic show text.
                    case OccupationNames.MagicianCareer:
                    default:
                        message = Localization.LocalizeString("Gameplay/Excel/Notifications/Notifications:NPCMagicShowTNS", new
                            object[] { DataTime, TargetLot.Name });
                        break;

                    case OccupationNames.SingerCareer:
                        message = Localization.LocalizeString("Gameplay/Excel/Notifications/Notifications:NPCSingerShowTNS", new
                            object[] { DataTime, TargetLot.Name });
                        break;

                    case OccupationNames.PerformanceArtistCareer:
                        message = Localization.LocalizeString("Gameplay/Excel/Notifications/Notifications:NPCPerformerShowTNS", new
                            object[] { DataTime, TargetLot.Name });
                        break;

                }
            }

            return message;
        }

        /// <summary>
        /// Remove the show icon from all of the household's Sims.
        /// </summary>
        public static void ClearShowTags()
        {
            if (Household.ActiveHousehold == null)
            {
                return;
            }               

            foreach (Sim sim in Household.ActiveHousehold.Sims)
            {
                MapTagManager manager = sim.MapTagManager;           
	            if (manager != null)
	            {       
                    manager.RemoveMapTagsOfType(MapTagType.MapTag_CommunityLot_NPCShow);
		        }         
            }
        }
    }
}
