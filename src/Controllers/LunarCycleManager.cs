/*
 * Drives the moon's effects across each in-game day. CreateLunarCycle applies the lunar option
 * settings to the world and registers three daily alarms: one at sunset, one an hour after sunset
 * and one at sunrise. At sunset TriggerLunarEvents announces moonrise, and on a full moon only it
 * zombifies some sims, starts a repeating zombie-spawn alarm and hands out the lunacy buff; the
 * later alarm switches to full-moon lighting. At sunrise CreateSolarEvent stops the spawn alarm,
 * restores day lighting and strips the zombie buff from sims recorded in the shared
 * sFullMoonZombies list. EndLunarCycle removes all four alarms.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Responder = Sims3.Gameplay.UI.Responder;

namespace Sims3.Gameplay.Controllers
{
    public class LunarCycleManager
    {
        /// <summary>
        /// Phases take the values 0 to 7 in declaration order, so kFullMoon is 0, the value the
        /// checks below compare World.GetLunarPhase() against; kNumberPhases (8) is a count, not a
        /// phase.
        /// </summary>
        public enum LunarPhase : uint
        {
            kFullMoon,
            kWaxingCrescent,
            kFirstQuarter,
            kWaxingGibbous,
            kNewMoon,
            kWaningGibbous,
            kThirdQuarter,
            kWaningCrescent,
            kNumberPhases
        }

        private static float kLunarEffectsDelayHours = 1;
        /// <summary>
        /// Each handle holds kInvalidHandle until CreateLunarCycle or a full moon assigns it, and
        /// is reset to kInvalidHandle after every removal so a later removal does not reuse an old
        /// handle.
        /// </summary>
        private static AlarmHandle mLunarCycleAlarm = AlarmHandle.kInvalidHandle;
        private static AlarmHandle mLunarEffectsAlarm = AlarmHandle.kInvalidHandle;
        private static AlarmHandle mSunRiseAlarm = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Assigned only on a full-moon night, in TriggerLunarEvents, and removed again by the next
        /// sunrise alarm or by EndLunarCycle.
        /// </summary>
        private static AlarmHandle mZombieAlarm = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Sims zombified by this manager during the current full moon; IsZombifiable rejects
        /// anyone already listed, and CreateSolarEvent clears the list at sunrise.
        /// </summary>
        private static List<SimDescription> sFullMoonZombies = new List<SimDescription>();

        [Tunable, TunableComment("Mood threshold at sims get the lunacy buff (along with fun motive tunable)")]
        public static int kThresholdMoodLunacy = -10;
        [Tunable, TunableComment("Fun motive threshold at which sims get the lunacy buff (along with stree tunable)")]
        public static int kThresholdFunLunacy = -25;
        [Tunable, TunableComment("Number of random sims to be zombified on full moon")]
        public static int kNumSimsToBeZombifiedOnFullMoon = 2;
        [Tunable, TunableComment("Percent hance to spawn a zombie, at each check.  Range: 0-100")]
        public static float kChanceToSpawnZombie = 20;
        [Tunable, TunableComment("How often to check whether to spawn a zombie, during a full moon, in minutes")]
        public static float kTimeBetweenZombieSpawnChecks = 60;
        [Tunable, TunableComment("Whether to auto-greet zombies that spawn on the active lot")]
        public static bool kAutoGreetZombies = true;

        [Tunable, TunableComment("Tunable list of traits that prevents a sim from getting the afraid of the dark buff")]
        private static TraitNames[] kDisableAfraidOfDarkTraitList = new TraitNames[] { TraitNames.Brave, TraitNames.Daredevil };

        public LunarCycleManager()
        { }

        public static void CreateLunarCycle()
        {
            uint value = 2;
            OptionsModel.GetOptionSetting("LunarCycleLength", out value);
            // The cycle option is passed to the world one lower than it is stored, so a setting of
            // 3 becomes 2.
            World.ForceLunarCycle((int)(value - 1));

            uint flag = 0;
            OptionsModel.GetOptionSetting("EnableLunarPhase", out flag);

            // The phase-length setting is applied only when the EnableLunarPhase option is
            // nonzero; otherwise ForceLunarPhase is not called.
            if (flag > 0)
            {
                uint position = 0;
                OptionsModel.GetOptionSetting("LunarPhaseLength", out position);
                World.ForceLunarPhase((int)position);
            }

            // Refreshes the HUD once both settings have been pushed to the world.
            Responder.Instance.HudModel.OnLunarUpdate();

            float sunsetHours = World.GetSunsetTime();
            // Sunset and sunrise hours are read once here, and the alarms repeat at those hours on
            // every day of the week until EndLunarCycle; with the 1-hour delay, a sunset at 20.0
            // puts the lighting alarm at 21.0.
            mLunarCycleAlarm = AlarmManager.Global.AddAlarmDay(sunsetHours, DaysOfTheWeek.All, TriggerLunarEvents, "Lunar Cycle Alarm", AlarmType.NeverPersisted, (IAlarmOwner)null);
            mLunarEffectsAlarm = AlarmManager.Global.AddAlarmDay(sunsetHours + kLunarEffectsDelayHours, DaysOfTheWeek.All, TriggerLunarLighting, "Lunar Cycle Alarm", AlarmType.NeverPersisted, (IAlarmOwner)null);

            float sunriseHours = World.GetSunriseTime();
            mSunRiseAlarm = AlarmManager.Global.AddAlarmDay(sunriseHours, DaysOfTheWeek.All, CreateSolarEvent, "Solar Cycle Alarm", AlarmType.NeverPersisted, (IAlarmOwner)null);
        }

        public static void EndLunarCycle()
        {
            // Clears all four alarms, including the zombie alarm, which is only assigned on a
            // full-moon night.
            AlarmManager.Global.RemoveAlarm(mLunarCycleAlarm);
            mLunarCycleAlarm = AlarmHandle.kInvalidHandle;

            AlarmManager.Global.RemoveAlarm(mLunarEffectsAlarm);
            mLunarEffectsAlarm = AlarmHandle.kInvalidHandle;

            AlarmManager.Global.RemoveAlarm(mSunRiseAlarm);
            mSunRiseAlarm = AlarmHandle.kInvalidHandle;

            AlarmManager.Global.RemoveAlarm(mZombieAlarm);
            mZombieAlarm = AlarmHandle.kInvalidHandle;
        }

        private static void TriggerLunarLighting()
        {
            // Only phase 0 (kFullMoon) changes the lighting here; CreateSolarEvent sets day
            // lighting at the next sunrise.
            if (World.GetLunarPhase() == 0)
            {
                World.SetLightingValues(LightTuning.NightFullMoon);
            }
        }

        private static void TriggerLunarEvents()
        {
            // The moonrise event and the tutorial lesson fire every evening, whatever the phase,
            // with the world's phase cast to LunarPhase.
            EventTracker.SendEvent(new LunarCycleEvent(EventTypeId.kMoonRise, (LunarCycleManager.LunarPhase)((uint)World.GetLunarPhase())));

            Tutorialette.TriggerLesson(Lessons.LunarCycle, PlumbBob.SelectedActor);

            // Everything inside this block runs on a full moon only.
            if (World.GetLunarPhase() == 0)
            {
                PlumbBob.SelectedActor.ShowTNSAndPlayStingIfSelectable(Localization.LocalizeString("UI/LunarCycle/TNS:FullMoonAlert"),Sims3.UI.StyledNotification.NotificationStyle.kSystemEventHourglass, ObjectGuid.InvalidObjectGuid, PlumbBob.SelectedActor.ObjectId, "full_moon_alert");

                // randomly select some sims to be zombies
                List<SimDescription> householdsList = Household.AllNonGhostSimsLivingInWorld();
                int numToBeZombified = kNumSimsToBeZombifiedOnFullMoon;
                int numSelected = 0;
                // Draws random sims with replacement until kNumSimsToBeZombifiedOnFullMoon have
                // been zombified or twice the sim count in draws is reached; with 10 sims at most
                // 20 draws happen, an empty list skips the loop, and fewer than the target may be
                // zombified.
                while (numToBeZombified > 0 && numSelected < householdsList.Count * 2)
                {
                    numSelected++;
                    SimDescription item = RandomUtil.GetRandomObjectFromList(householdsList);
                    // A candidate needs an instantiated sim with a buff manager, must not already
                    // be a zombie or in the active household, and must pass IsZombifiable; drawing
                    // an already chosen sim again fails because it is now in sFullMoonZombies.
                    if (((item.CreatedSim != null) && (item.CreatedSim.BuffManager != null)) && !item.CreatedSim.SimDescription.IsZombie)
                    {
                        if (item.Household != Household.ActiveHousehold)
                        {
                            if (IsZombifiable(item))
                            {
                                item.CreatedSim.BuffManager.AddElement(BuffNames.Zombie, Origin.FromFullMoon);
                                sFullMoonZombies.Add(item);
                                numToBeZombified--;
                            }
                        }
                    }
                }

                // create repeated event
                mZombieAlarm = AlarmManager.Global.AddAlarmRepeating(5, TimeUnit.Minutes, PossiblySpawnZombie, kTimeBetweenZombieSpawnChecks, TimeUnit.Minutes, "Alarm for spawning zombies", AlarmType.NeverPersisted, null);
                // The spawn alarm just created first fires after 5 minutes, then every
                // kTimeBetweenZombieSpawnChecks minutes (60 by default) until CreateSolarEvent
                // removes it at sunrise.
                AlarmManager.Global.AlarmWillYield(mZombieAlarm);

                // enable lunacy
                IEnumerable<SimDescription> allsims = Household.AllSimsLivingInWorld();
                foreach (SimDescription sim in allsims)
                {
                    if (sim.CreatedSim != null && sim.CreatedSim.BuffManager != null)
                    {
                        // && binds tighter than ||, so Insane or SupernaturalFanTrait sims always
                        // qualify, while others need mood at or below kThresholdMoodLunacy and Fun
                        // below kThresholdFunLunacy: mood -12 with fun -30 qualifies, mood -12
                        // with fun -20 does not.
                        if (sim.CreatedSim.HasTrait(TraitNames.Insane) || sim.CreatedSim.HasTrait(TraitNames.SupernaturalFanTrait) || sim.CreatedSim.MoodManager.MoodValue <= kThresholdMoodLunacy && sim.CreatedSim.Motives.GetValue(CommodityKind.Fun) < kThresholdFunLunacy)
                        {
                            sim.CreatedSim.BuffManager.AddElement(BuffNames.Lunacy, Origin.FromFullMoon);
                        }
                    }
                }
            }
        }

        private static void CreateSolarEvent()
        {
            // the zombie alarm needs to be removed.  otherwise we get two zombie spawn checks a day that
            // are much shorter than kTimeBetweenZombieSpawnChecks.
            AlarmManager.Global.RemoveAlarm(mZombieAlarm);
            mZombieAlarm = AlarmHandle.kInvalidHandle;

            // Day lighting is set at every sunrise, replacing the full-moon lighting from
            // TriggerLunarLighting.
            World.SetLightingValues(LightTuning.DayClassic);

            // disable zombie
            foreach (SimDescription sim in sFullMoonZombies)
            {
                // Only sims that still carry the buff have it removed; entries whose sim is not
                // instantiated are skipped, but the whole list is still cleared below.
                if (sim != null && sim.CreatedSim != null && sim.CreatedSim.BuffManager != null && sim.CreatedSim.BuffManager.HasElement(BuffNames.Zombie))
                {
                    sim.CreatedSim.BuffManager.RemoveElement(BuffNames.Zombie);
                }
            }
            sFullMoonZombies.Clear();
        }

        private static void PossiblySpawnZombie()
        {
            // don't spawn on houseboats or diving lots
            Lot lot = PlumbBob.SelectedActor.LotCurrent;
            // The selected sim's current lot is also where a new zombie is instantiated and
            // greeted further down.
            if (lot.IsHouseboatLot() || lot.IsDivingLot)
            {
                return;
            }

            // kChanceToSpawnZombie is a percentage, so the default 20 lets about one check in five
            // continue.
            if (!RandomUtil.RandomChance(kChanceToSpawnZombie))
            {
                return;
            }

            List<SimDescription> availableMaleSimDescArray = Household.AllTownieSimDescriptions();
            if (availableMaleSimDescArray.Count < 1)
            {
                return;
            }

            SimDescription choosenSimDesc = null;
            Sim zombie = null;
            int numTries = 0;
            // Draws with replacement until a zombifiable townie turns up; the counter check
            // returns on the 102nd draw, so at most 101 candidates are tested and the loop ends
            // even when no townie qualifies.
            do
            {
                choosenSimDesc = RandomUtil.GetRandomObjectFromList(availableMaleSimDescArray);
                if (numTries++ > 100)
                { // give up if we can't find a valid zombie -- this probably means there are no valid zombies cached
                    return;
                }
            } while (!IsZombifiable(choosenSimDesc));

            // A townie without a live sim is instantiated on the selected sim's lot; one already
            // instantiated is used wherever it is.
            if (choosenSimDesc.CreatedSim == null)
            {
                zombie = choosenSimDesc.Instantiate(PlumbBob.SelectedActor.LotCurrent);
            }
            else
            {
                zombie = choosenSimDesc.CreatedSim;
            }

            if (zombie != null)
            {
                // Recording the zombie makes IsZombifiable skip it for the rest of the night and
                // lets CreateSolarEvent process it at sunrise.
                sFullMoonZombies.Add(choosenSimDesc);

                if (kAutoGreetZombies)
                {
                    zombie.GreetSimOnLot(PlumbBob.SelectedActor.LotCurrent);
                }

                InteractionDefinition beReanimatedSingleton = Sim.BeReanimatedSolo.Singleton;
                // The reanimation targets the zombie itself and is queued next at
                // CriticalNPCBehavior priority.
                InteractionInstance interactionInstance = beReanimatedSingleton.CreateInstance(zombie, zombie, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, false);
                zombie.InteractionQueue.AddNext(interactionInstance);
            }
        }

        /// <summary>
        /// Both selection paths use this check; the final test keeps a sim from being chosen twice
        /// in one full-moon night.
        /// </summary>
        private static bool IsZombifiable(SimDescription simdesc)
        {
            if (!simdesc.IsHuman)
            {
                return false;
            }
            if (simdesc.ChildOrBelow)
            {
                return false;
            }
            if (simdesc.HasActiveRole)
            {
                return false;
            }
            if (simdesc.IsWerewolf || simdesc.IsRobot || simdesc.IsMummy || simdesc.IsImaginaryFriend)
            {
                return false;
            }
            if (sFullMoonZombies.Contains(simdesc))
            {
                return false;
            }
            return true;
        }
    }
}
