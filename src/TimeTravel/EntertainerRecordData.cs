/*
 * Awards the Entertainer time statue to an active-household Sim with a maxed laser harp skill once
 * Sims from outside that household have watched them play enough times. AddEventListeners and
 * RemoveEventListeners subscribe and unsubscribe OnSimWatchedPerformance for watched-laser-harp
 * events. The handler keeps a per-performer tally in mWatchCounts and calls the base
 * MakeSimBreakTheRecord when the tally reaches kNumberOfWatchersNeeded. GetStatueRequirements puts
 * that threshold into the localized requirement text.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI.Dialogs;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.TimeTravel
{
    public class EntertainerRecordData : TimeStatueRecordData
    {
        [Tunable]
        public static string kTimeStatueIconPngName = "Time_Almanac_Statue03";

        [Tunable]
        public static string kTimeStatueImagePngName = "Time_Almanac_Statue03";

        [Tunable]
        [TunableComment("A Sim must be watched this many times, after reaching max Laser Harp Skill, to get this time statue. The watchers don't all have to be unique, but Sims in your household don't count.")]
        public static int kNumberOfWatchersNeeded = 10;

        [Tunable]
        [TunableComment("Honored Entertainer buff gives this multiplier to LTR gains with Sims who are watching the entertainer play the laser harp")]
        public static float kLaserHarpLTRMultiplier = 2f;

        /// <summary>
        /// Icon and image keys are built from the tunable PNG names in the base game resource
        /// group. The tally dictionary must exist before any event arrives.
        /// </summary>
        public EntertainerRecordData()
        {
            mType = TimeStatueType.Entertainer;
            mStatueIcon = ResourceKey.CreatePNGKey(kTimeStatueIconPngName, ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame));
            mStatueImage = ResourceKey.CreatePNGKey(kTimeStatueImagePngName, ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame));
            mWatchCounts = new Dictionary<ulong, int>();
        }

        public override void AddEventListeners()
        {
            mSimWatchingListener = EventTracker.AddListener(EventTypeId.kWatchedLaserHarp, OnSimWatchedPerformance);
        }

        public override void RemoveEventListeners()
        {
            EventTracker.RemoveListener(mSimWatchingListener);
            mSimWatchingListener = null;
        }

        /// <summary>
        /// Counts one watched performance for the performer, who is the event's target, and then
        /// checks the threshold. Some events are ignored and leave the tally unchanged: those in
        /// the future world, performances by the current holder, watchers from the active
        /// household, and performers without a maxed laser harp skill.
        /// </summary>
        public ListenerAction OnSimWatchedPerformance(Event e)
        {
            Sim target = e.TargetObject as Sim;
            Sim actor = e.Actor as Sim;
            if (!(GameUtils.IsFutureWorld() || target == null || target.SimDescription.SimDescriptionId == mRecordHolderId))
            {
                if (actor != null)
                {
                    if (target.IsInActiveHousehold)
                    {
                        if (!actor.IsInActiveHousehold)
                        {
                            Skill laserHarp = target.SkillManager.GetElement(SkillNames.LaserHarp);
                            if (laserHarp != null)
                            {
                                if (laserHarp.ReachedMaxLevel())
                                {
                                    // A performer's first qualifying watch only seeds the tally at
                                    // 1; each later watch increments it and tests the threshold.
                                    // With the default of 10, the watch that moves the tally from
                                    // 9 to 10 awards the statue.
                                    int count = 0;
                                    if (mWatchCounts.TryGetValue(target.SimDescription.SimDescriptionId, out count))
                                    {
                                        count++;
                                        mWatchCounts[target.SimDescription.SimDescriptionId] = count;
                                        // Teens and younger keep accumulating watches, so once
                                        // they age up, their next qualifying watch awards the
                                        // statue if the tally already meets the threshold. Tallies
                                        // are never reset, and that includes after the record
                                        // passes to another Sim.
                                        if (!target.SimDescription.TeenOrBelow)
                                        {
                                            if (count >= kNumberOfWatchersNeeded)
                                            {
                                                MakeSimBreakTheRecord(target);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        mWatchCounts.Add(target.SimDescription.SimDescriptionId, 1);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return ListenerAction.Keep;
        }

        public override string GetStatueRequirements()
        {
            // The tunable threshold is the only format argument of the localized requirements
            // string.
            return Localization.LocalizeString(kStringKeyPrefix + mType.ToString() + "Reqs", new Object[]
            {
                kNumberOfWatchersNeeded
            });
        }

        private EventListener mSimWatchingListener;

        /// <summary>
        /// Keyed by the performer's SimDescriptionId; each value is the number of qualifying
        /// watches counted so far.
        /// </summary>
        private Dictionary<ulong, int> mWatchCounts;
    }
}
