/*
 * Decides at random whether a teen Sim gets a mood swing, and applies it when the roll succeeds.
 * TryToGiveMoodSwing rejects non-teens and Sims still inside either of two day windows. The first
 * window runs from the last swing and the second from the last check. It then stamps the check
 * time, builds a chance from a base plus trait, trouble-point and school-grade bonuses, and rolls
 * it. On success GiveTeenMoodSwing shows a notification, adds the TeenMoodSwing buff, queues a
 * hidden animation, stamps the swing time and sends an event. OnBecameYoungAdult removes the buff
 * when the Sim ages out.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Misc;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects;
using static Sims3.UI.StyledNotification;

namespace Sims3.Gameplay.ChildAndTeenUpdates
{
    [Persistable(false)]
    public static class TeenMoodSwings
    {


        /// <summary>
        /// Compared with the whole days since LastHadTeenMoodSwingCheck. At 0 this gate never
        /// blocks, so every call that passes the cooldown reaches the roll.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0 - 100  Description:  The check for mood swings will be done every X amount of days. 0 means every day.")]
        static int kDaysForCheck = 0;
        /// <summary>
        /// Measured from LastHadTeenMoodSwing, which is set only when a swing is actually given, so
        /// failed rolls do not start a cooldown.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0 - 100  Description:  Cooldown in days for mood swings")]
        static int kCoolDownTimeDays = 2;

        [Tunable]
        [TunableComment("Float:  0 - 1  Description:  Base chance for mood swing.")]
        static float kBaseChanceForMoodSwing = 0.2f;

        /// <summary>
        /// The test is strictly greater than, so exactly 50 trouble points adds nothing while 50.5
        /// adds kTroublePointChance.
        /// </summary>
        [Tunable]
        [TunableComment("Float:  0 - 200  Description:  Amount of trouble points required to add chance to base chance.")]
        static float kMinTroublePoints = 50f;
        [Tunable]
        [TunableComment("Float:  0 - 1  Description:  Chance to add if trouble points surpass certain value")]
        static float kTroublePointChance = 0.1f;

        [Tunable]
        [TunableComment("Float:  1 - 3  Description:  Chance to add if Sim has any of the bad traits")]
        static float kBadTraitsChance = 0.1f;
        /// <summary>
        /// Each listed trait the Sim has adds kBadTraitsChance once, so adding more traits here
        /// lets the bonus stack.
        /// </summary>
        [Tunable]
        [TunableComment("List of bad traits to consider for ")]
        static TraitNames[] kBadTraits = new TraitNames[]
        {
            TraitNames.Neurotic
        };


        /// <summary>
        /// The grade switch picks a single case, so at most one of the D and F bonuses applies.
        /// </summary>
        [Tunable]
        [TunableComment("Float:  0 - 1  Description:  Chance to add if Sim has any of the bad Grades")]
        static float kBadDGradeChance = 0.1f;

        [Tunable]
        [TunableComment("Float:  0 - 1  Description:  Chance to add if Sim has any of the bad Grades")]
        static float kBadFGradeChance = 0.1f;

        /// <summary>
        /// This sets the moodswing for the sim.
        /// </summary>
        /// <param name="sim">The sim to whom the mood swing should be given</param>
        public static bool TryToGiveMoodSwing(Sim sim)
        {
            if (sim == null)
            {
                return false;
            }
            if (!sim.SimDescription.Teen)
            {
                return false;
            }
            // The cooldown is checked before the check interval, so a Sim in cooldown does not
            // have its check time moved.
            if (SimClock.ElapsedTime(TimeUnit.Days, sim.LastHadTeenMoodSwing) < kCoolDownTimeDays)
            {
                return false;
            }
            if (SimClock.ElapsedTime(TimeUnit.Days, sim.LastHadTeenMoodSwingCheck) < kDaysForCheck)
            {
                return false;
            }
            // The check time is stamped before the roll, so a failed roll still restarts the
            // kDaysForCheck interval.
            sim.LastHadTeenMoodSwingCheck = SimClock.CurrentTime();
            float chanceForMoodSwing = GetChanceForMoodSwing(sim);
            if (RandomUtil.RandomChance01(chanceForMoodSwing))
            {
                GiveTeenMoodSwing(sim);
                return true;
            }
            return false;
        }

        /// <summary>
        /// It takes no chance roll and no checks, and both TryToGiveMoodSwing and the debug
        /// interaction call it. Stamping LastHadTeenMoodSwing here starts the cooldown that
        /// TryToGiveMoodSwing checks.
        /// </summary>
        private static void GiveTeenMoodSwing(Sim sim)
        {
            ShowTNSAndAddBuffAndMotive(sim);
            PlayTeenMoodSwingIdle(sim);
            sim.LastHadTeenMoodSwing = SimClock.CurrentTime();
            EventTracker.SendEvent(Sims3.Gameplay.EventSystem.EventTypeId.kStartHavingTeenMoodSwing, sim);
        }

        /// <summary>
        /// The chance is additive and is not clamped. For example, with the default tunables a
        /// Neurotic teen with 60 trouble points and an F grade gets 0.2 + 0.1 + 0.1 + 0.1 = 0.5.
        /// </summary>
        private static float GetChanceForMoodSwing(Sim sim)
        {
            SimDescription sd = sim.SimDescription;
            float chance = kBaseChanceForMoodSwing;
            foreach (TraitNames tn in kBadTraits)
            {
                if (sd.TraitManager.HasElement(tn))
                {
                    chance += kBadTraitsChance;
                }
            }
            float troublePoints = Punishment.GetTroublePointsForSim(sim);
            if (troublePoints > kMinTroublePoints)
            {
                chance += kTroublePointChance;
            }
            // The School is read from CreatedSim. When it is null there is no grade bonus, and any
            // grade other than D or F adds nothing.
            School school = sd.CreatedSim.School;
            if (school != null)
            {
                School.Grade grade = school.CurrentGrade();
                switch (grade)
                {
                    case School.Grade.F:
                        chance += kBadFGradeChance;
                        break;
                    case School.Grade.D:
                        chance += kBadDGradeChance;
                        break;
                }
            }
            return chance;
        }

        private static void ShowTNSAndAddBuffAndMotive(Sim sim)
        {
            sim.ShowTNSIfSelectable(Localization.LocalizeGenderString("Gameplay/ChildAndTeenUpdates/TeenMoodSwings:GotMoodSwing", new object[] { sim, sim }), NotificationStyle.kSystemMessage);
            sim.BuffManager.AddElement(BuffNames.TeenMoodSwing, Origin.FromBeingATeenager);
        }

        /// <summary>
        /// The idle animation is queued at autonomous priority with AddNext rather than being
        /// played inline.
        /// </summary>
        private static void PlayTeenMoodSwingIdle(Sim sim)
        {
            InteractionInstance huigu = PlayFirstIdle.Singleton.CreateInstance(sim, sim, new InteractionPriority(InteractionPriorityLevel.Autonomous), false, false);
            sim.InteractionQueue.AddNext(huigu);
        }

        /// <summary>
        /// This is a hidden self-interaction whose Run plays the mood-swing solo animation once and
        /// then reports success. Its Test always passes, so it is only gated by whoever queues it.
        /// </summary>
        [DoesntRequireTuning]
        sealed class PlayFirstIdle : Interaction<Sim, Sim>
        {
            public override void ConfigureInteraction()
            {
                // Hidden is set before the base configuration runs, so the queued idle is flagged
                // hidden.
                Hidden = true;
                base.ConfigureInteraction();
            }

            public static readonly InteractionDefinition Singleton = new PlayFirstIdle.Definition();

            protected override bool Run()
            {
                Actor.PlaySoloAnimation("t_idle_moodSwing_x", ProductVersion.EP4);
                return true;
            }

            [DoesntRequireTuning]
            private sealed class Definition : SoloSimInteractionDefinition<PlayFirstIdle>
            {
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString("Gameplay/ChildAndTeenUpdates/TeenMoodSwings:PlayIdle", new object[0]);
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// It applies a swing to the target directly and skips the age, cooldown, interval and
        /// chance checks. It still stamps LastHadTeenMoodSwing, so it also starts the normal
        /// cooldown.
        /// </summary>
        public class DEBUG_GiveTeenMoodSwing : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new DEBUG_GiveTeenMoodSwing.Definition();

            protected override bool Run()
            {
                TeenMoodSwings.GiveTeenMoodSwing(this.Target);
                return true;
            }

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, DEBUG_GiveTeenMoodSwing>
            {
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString("Gameplay/ChildAndTeenUpdates/TeenMoodSwings:DEBUG_TeenMoodSwing", new object[0]);
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // The interaction is offered only when the target is a teen, which matches the
                    // age gate in TryToGiveMoodSwing.
                    return target.SimDescription.Teen;
                }
            }
        }

        /// <summary>
        /// Only an instantiated Sim can have the buff removed. A description without a CreatedSim
        /// is left untouched.
        /// </summary>
        public static void OnBecameYoungAdult(SimDescription simDescription)
        {
            Sim sim = simDescription.CreatedSim;
            if (sim != null)
            {
                if (sim.BuffManager.HasElement(BuffNames.TeenMoodSwing))
                {
                    sim.BuffManager.RemoveElement(BuffNames.TeenMoodSwing);
                }
            }
        }
    }
}
