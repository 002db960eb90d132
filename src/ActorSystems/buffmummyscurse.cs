/*
 * Runs the Mummy's Curse, a long timed buff that grows in stages and ends by turning the Sim evil
 * and killing it where possible. Each buff instance keeps the cursed Sim, the current stage and
 * one persisted alarm; every alarm callback advances the stage, schedules the next alarm and
 * updates screen effects for the active Sim. Fresh additions start the full timeline and count the
 * curse, while travel re-additions rebuild the pending alarm from the remaining timeout. Removal
 * cancels the alarm and clears the screen effect, and the stage is saved and loaded with the
 * instance.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;

using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;
using Sims3.UI.Store;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffMummysCurse : Buff
    {
        /// <summary>
        /// Carries the per-Sim curse state that the alarm callback reads and advances.
        /// </summary>
        public class BuffInstanceMummysCurse : BuffInstance
        {
            /// <summary>
            /// Property keys for saving the cursed Sim's id and the curse stage; they must match
            /// between ExportContent and ImportContentSpecial.
            /// </summary>
            private const uint kHashCursedSim = 0x88FE601;
            private const uint kHashCurseStage = 0x88FE619;
            public SimDescription CursedSim;
            /// <summary>
            /// Starts at 0 and is raised by one per alarm callback, reaching 3 at most along the
            /// scheduled timeline.
            /// </summary>
            public int CurseStage;
            /// <summary>
            /// Holds the single pending stage alarm, or kInvalidHandle when none is scheduled.
            /// </summary>
            public AlarmHandle MummysCurseAlarm = AlarmHandle.kInvalidHandle;

            public BuffInstanceMummysCurse()
            {
            }

            public BuffInstanceMummysCurse(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            /// <summary>
            /// Built from the base fields only, so the clone has no cursed Sim, stage 0 and no
            /// alarm.
            /// </summary>
            public override BuffInstance Clone()
            {
                return new BuffInstanceMummysCurse(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            public override SimDescription TargetSim
            {
                get { return CursedSim; }
            }

            /// <summary>
            /// Writes the cursed Sim's id only when one is set, but always writes the stage.
            /// </summary>
            public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
            {
                base.ExportContent(resKeyTable, objIdTable, writer);

                if (CursedSim != null)
                {
                    writer.WriteUint64(kHashCursedSim, CursedSim.SimDescriptionId);
                }
                writer.WriteInt32(kHashCurseStage, CurseStage);

                return true;
            }

            /// <summary>
            /// A stored id of 0 means no Sim was saved, so CursedSim stays unset; a missing stage
            /// reads as 0.
            /// </summary>
            public override void ImportContentSpecial(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
            {
                base.ImportContentSpecial(resKeyTable, objIdTable, reader);

                ulong value;

                reader.ReadUint64(kHashCursedSim, out value, 0);
                if (value != 0)
                {
                    CursedSim = SimDescription.Find(value);
                }
                reader.ReadInt32(kHashCurseStage, out CurseStage, 0);
            }

            /// <summary>
            /// Fired by the stage alarms: each call clears the old handle, advances the stage,
            /// schedules the next stage alarm and, for the active Sim, plays that stage's screen
            /// effect and sound.
            /// </summary>
            public void MummyCurseCallback()
            {
                Sim mySim = TargetSim.CreatedSim;

                // The handle is cleared first, since this alarm has already fired and must not be
                // removed later.
                MummysCurseAlarm = AlarmHandle.kInvalidHandle;

                CurseStage++;

                // If the Sim has no created instance, the stage still advances but no later alarm
                // is scheduled.
                if (mySim != null)
                {
                    if (CurseStage == 1)
                    {
                        // With defaults, stage 1 schedules stage 2 in 15840 - 10080 = 5760
                        // minutes, and stage 2 schedules stage 3 in 10080 - 4320 = 5760; stage 3
                        // schedules nothing, leaving the remaining timeout to run out.
                        MummysCurseAlarm = AlarmManager.Global.AddAlarm(kMummysCurseMinutesRemainingStage1FX - kMummysCurseMinutesRemainingStage2FX, TimeUnit.Minutes, MummyCurseCallback, "Mummys Curse Alarm", AlarmType.AlwaysPersisted, mySim);
                    }
                    else if (CurseStage == 2)
                    {
                        MummysCurseAlarm = AlarmManager.Global.AddAlarm(kMummysCurseMinutesRemainingStage2FX - kMummysCurseMinutesRemainingStage3FX, TimeUnit.Minutes, MummyCurseCallback, "Mummys Curse Alarm", AlarmType.AlwaysPersisted, mySim);
                    }

                    if (mySim.IsActiveSim)
                        SetCursedScreenFX(CurseStage, true);
                }
            }
        }

        /// <summary>
        /// The full timeline with defaults: stage 1 after 20160 - 15840 = 4320 minutes, stage 2
        /// after 5760 more, stage 3 after 5760 more, then 4320 more until timeout.
        /// </summary>
        [TunableComment("The initial amount of time the Mummy's Curse buff will last.")]
        [Tunable]
        public static int kMummysCurseMinuteTimeOutLength = 20160;

        [Tunable]
        [TunableComment("Once the time out length on the buff is below this level, the stage 1 screen fx will be shown when this Sim is selected.")]
        public static int kMummysCurseMinutesRemainingStage1FX = 15840;
        [TunableComment("Once the time out length on the buff is below this level, the stage 2 screen fx will be shown when this Sim is selected.")]
        [Tunable]
        public static int kMummysCurseMinutesRemainingStage2FX = 10080;
        [Tunable]
        [TunableComment("Once the time out length on the buff is below this level, the stage 3 screen fx will be shown when this Sim is selected.")]
        public static int kMummysCurseMinutesRemainingStage3FX = 4320;

        public BuffMummysCurse(BuffData info)
            : base(info)
        { }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceMummysCurse(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        /// <summary>
        /// Mummies and robots are always refused; other Sims go through the base rules.
        /// </summary>
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if ((bm.Actor.SimDescription.IsMummy) || (bm.Actor.SimDescription.IsRobot))
                return false;

            return base.ShouldAdd(bm, axisEffected, moodValue);
        }

        /// <summary>
        /// While cursed, the WentToLocation buff is always blocked; every other buff is left to the
        /// base.
        /// </summary>
        public override bool ShouldBlock(Buff b)
        {
            if (b.BuffGuid == BuffNames.WentToLocation)
                return true;

            return base.ShouldBlock(b);
        }

        /// <summary>
        /// Binds the instance to the Sim, then either resumes the stage timeline after travel or
        /// starts a fresh curse.
        /// </summary>
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            Sim actor = bm.Actor;
            if (actor != null)
            {
                BuffInstanceMummysCurse instance = bi as BuffInstanceMummysCurse;
                instance.CursedSim = actor.SimDescription;

                // After travel, the next alarm is timed from the remaining timeout; at stage 0
                // with 18000 minutes left, stage 1 arrives in 18000 - 15840 = 2160 minutes, and at
                // stage 3 no alarm is set.
                if (travelReaddition)
                {
                    switch (instance.CurseStage)
                    {
                        case 0:
                            instance.MummysCurseAlarm = AlarmManager.Global.AddAlarm(bi.TimeoutCount - kMummysCurseMinutesRemainingStage1FX, TimeUnit.Minutes, instance.MummyCurseCallback, "Mummys Curse Alarm", AlarmType.AlwaysPersisted, actor);
                            break;
                        case 1:
                            instance.MummysCurseAlarm = AlarmManager.Global.AddAlarm(bi.TimeoutCount - kMummysCurseMinutesRemainingStage2FX, TimeUnit.Minutes, instance.MummyCurseCallback, "Mummys Curse Alarm", AlarmType.AlwaysPersisted, actor);
                            break;
                        case 2:
                            instance.MummysCurseAlarm = AlarmManager.Global.AddAlarm(bi.TimeoutCount - kMummysCurseMinutesRemainingStage3FX, TimeUnit.Minutes, instance.MummyCurseCallback, "Mummys Curse Alarm", AlarmType.AlwaysPersisted, actor);
                            break;
                    }

                    // At stage 0 the active Sim's post-process style is reset to 0 with no sound;
                    // later stages replay their effect and sound.
                    if (actor.IsActiveSim)
                        SetCursedScreenFX(instance.CurseStage, instance.CurseStage > 0);
                }
                else
                {
                    actor.ShowTNSIfSelectable(Localization.LocalizeString(actor.IsFemale, "Gameplay/Buffs/MummysCurse:NotificationTNS", new object[] { actor }), StyledNotification.NotificationStyle.kSystemMessage, ObjectGuid.InvalidObjectGuid, actor.ObjectId);

                    // The first stage alarm on a fresh curse comes after 20160 - 15840 = 4320
                    // minutes with defaults.
                    instance.MummysCurseAlarm = AlarmManager.Global.AddAlarm(kMummysCurseMinuteTimeOutLength - kMummysCurseMinutesRemainingStage1FX, TimeUnit.Minutes, instance.MummyCurseCallback, "Mummys Curse Alarm", AlarmType.AlwaysPersisted, actor);

					TraitFunctions.TraitReactionToDanger(actor, ReactionSpeed.NowOrLater);

                    actor.SimDescription.TombStats.IncrementTimesCursed();
                    // The fresh timeout comes from the tunable, replacing whatever the buff
                    // instance was created with, so it matches the stage thresholds.
                    bi.mTimeoutCount = kMummysCurseMinuteTimeOutLength;
                }
            }
        }

        /// <summary>
        /// Cancels any pending stage alarm, so no stage callback fires after the buff is gone.
        /// </summary>
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            BuffInstanceMummysCurse instance = bi as BuffInstanceMummysCurse;
            if (instance != null)
            {
                // The handle is reset so later code sees that no alarm is pending.
                AlarmManager.Global.RemoveAlarm(instance.MummysCurseAlarm);
                instance.MummysCurseAlarm = AlarmHandle.kInvalidHandle;
            }

            if (bm.Actor.IsActiveSim)
            {
                // Set_Screen_PostProcess_OverrideStyle to <nothing> 
                SetCursedScreenFX(0, true);
            }
        }

        /// <summary>
        /// Every re-curse of an already cursed Sim is counted, in addition to the count made on a
        /// fresh addition.
        /// </summary>
        public override bool OnReAddition(BuffManager bm, BuffInstance existingBuff, BuffInstance newBuff, BuffNames guid, Origin origin, bool timeoutPaused)
        {
            // Got cursed again
            bm.Actor.SimDescription.TombStats.IncrementTimesCursed();
            return base.OnReAddition(bm, existingBuff, newBuff, guid, origin, timeoutPaused);
        }

        /// <summary>
        /// A Sim without the Evil trait first loses Good, or else one random trait if it has any,
        /// and then receives Evil; afterwards the Sim dies of the curse if it can be killed.
        /// </summary>
        public override void OnTimeout(BuffManager bm, BuffInstance bi, Buff.OnTimeoutReasons reason)
        {
            Sim actor = bm.Actor;
            TraitManager traitManager = actor.TraitManager;
            if (!traitManager.HasElement(TraitNames.Evil))
            {
                if (traitManager.HasElement(TraitNames.Good))
                    traitManager.RemoveElement(TraitNames.Good);
                else
                {
                    Trait trait = traitManager.GetRandomElement();
                    if (trait != null)
                    {
                        traitManager.RemoveElement(trait.Guid);
                    }
                }
                traitManager.AddElement(TraitNames.Evil);
            }

            // Trait changes happen first, so a Sim that cannot be killed still keeps the Evil
            // trait.
            if (actor.CanBeKilled())
            {
                actor.Kill(SimDescription.DeathType.MummyCurse);
            }
        }

        /// <summary>
        /// Sets the post-process override style directly to the level number and, if asked, plays
        /// the matching curse sound.
        /// </summary>
        public static void SetCursedScreenFX(int level, bool playAudio)
        {
            string soundName;
            switch (level)
            {
                case 1:
                    soundName = "mummy_curse_a";
                    break;
                case 2:
                    soundName = "mummy_curse_b";
                    break;
                case 3:
                    soundName = "mummy_curse_c";
                    break;
                // Level 0, and any level outside 1 to 3, uses the end sound, which is what removal
                // plays when it resets the effect.
                default:
                    soundName = "mummy_curse_end";
                    break;
            }
            if (playAudio)
            {
                Audio.StartSound(soundName);
            }
            GameUtils.SetScreenPostProcessOverrideStyle(level);
        }
    }
}
