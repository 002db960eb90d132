/*
 * Runs a sports career in which levels with a win-loss metric turn some shifts into scheduled
 * games at a stadium rabbit hole. SetLevel registers daily alarms on the tuned game days, and the
 * regular work alarms stand aside on those days. The game-day alarms warn the Sim, then queue
 * PlayGame or let a carpool carry it there. At game end they settle the result from the stadium's
 * score into season and lifetime records, performance and pay. The mPlayInNextGame flag, set when
 * a regular shift ends, gates every game-day handler, while StartGame and PlayGame set the
 * attendance flags that decide whether a win earns rewards. Two career tones train fitness or fill
 * a 0 to 100 preparation value, and ProSportsNumDaysTillWork decides whether the next shift is a
 * game, which the work interaction and HUD text then follow.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Careers
{
    /// <summary>
    /// Season counts can be cleared through ResetSeasonRecord, while the lifetime totals are only
    /// ever incremented here.
    /// </summary>
    public class ProSports : Career
    {
        private const string sLocalizationKey = "Gameplay/Careers/ProfessionalSports";
        /// <summary>
        /// Property-stream keys under which ExportContent and ImportContent store the season win
        /// and loss counts.
        /// </summary>
        private const uint kHashWinRecord = 3905285418u;
        private const uint kHashLossRecord = 567010887u;

        /// <summary>
        /// Joins this career's localization table and the entry name with a colon, so "WinTNS" is
        /// looked up as an entry of that table.
        /// </summary>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, "Gameplay/Careers/ProfessionalSports:" + name, parameters);
        }

        /// <summary>
        /// Season wins; with mLossRecord it feeds the metric, the boo test and the saved stream,
        /// and ResetSeasonRecord zeroes both.
        /// </summary>
        private int mWinRecord;

        private int mLossRecord;

        /// <summary>
        /// Lifetime totals, incremented alongside the season counts in GameDayEndAlarmHandler and
        /// never cleared in this class.
        /// </summary>
        private int mTotalWins;

        private int mTotalLoss;

        /// <summary>
        /// Built up by the PrepareForGame tone, clamped at 100, and set back to 0 whenever a played
        /// game is settled.
        /// </summary>
        private float mPreparationForGame;

        /// <summary>
        /// Handles of the game-day alarms; kInvalidHandle marks an alarm that is not registered,
        /// and SetLevel reads this end handle to tell whether the set already exists.
        /// </summary>
        private AlarmHandle mGameDayEndHandle = AlarmHandle.kInvalidHandle;

        private AlarmHandle mGameDayStartHandle = AlarmHandle.kInvalidHandle;

        private AlarmHandle mGameDayHourBeforeStartHandle = AlarmHandle.kInvalidHandle;

        private AlarmHandle mGameDayEarlyWarningBeforeStartHandle = AlarmHandle.kInvalidHandle;

        private AlarmHandle mGameDayHourAfterStartHandle = AlarmHandle.kInvalidHandle;

        private AlarmHandle mGameSeasonResetHandle = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Written by ProSportsNumDaysTillWork; true when the next shift it found is a game, which
        /// switches the work interaction and the countdown text.
        /// </summary>
        private bool mNextWorkIsGameDay;

        /// <summary>
        /// Set when the PlayGame loop ends before the game does; at game end it withholds the win
        /// buff, performance and win event.
        /// </summary>
        private bool mActorLeftGame;

        /// <summary>
        /// Set by StartGame on entering the stadium; without it game end sends a missed-game event
        /// and skips the win rewards.
        /// </summary>
        private bool mActorAttendedGame;

        /// <summary>
        /// Whether the Sim takes part in coming games; a finished regular shift sets it, and every
        /// game-day alarm handler does nothing while it is false.
        /// </summary>
        private bool mPlayInNextGame;

        /// <summary>
        /// Game-day carpools, kept apart from the regular ones so both pairs can exist for the same
        /// Sim at once.
        /// </summary>
        private CarpoolManager.CarpoolData mGameDayPickupCarpool;

        private CarpoolManager.CarpoolData mGameDayTakeHomeCarpool;

        [Tunable]
        [TunableComment("Range: Sim Days.  Description:  Days to reach desired fitness shape from the other end of the fit/fat spectrum.")]
        private static float kProSportsDaysToReachBodyShape = 5f;

        /// <summary>
        /// Read as a list by IsGameDay and combined into a flag set for alarms and carpools; an
        /// empty list leaves the career with no game days.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  Days of the week.  Description:  Days of the week on which a Sim will play a sports game.")]
        private static DaysOfTheWeek[] kDaysToPlayGame = new DaysOfTheWeek[3]  {

            DaysOfTheWeek.Monday,

            DaysOfTheWeek.Wednesday,

            DaysOfTheWeek.Friday
        };

        /// <summary>
        /// With the defaults the stadium opens to the Sim at 18.0, kickoff is at 18.75 and the game
        /// ends at 21.0.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  Sim time.  Description:  Time of day when a sports game allows entry (game begins later).  (0.0f - 24.0f) scale.")]
        private static float kGameStartTime = 18f;

        [Tunable]
        [TunableComment("Range:  Sim minutes.  Description:  Number of minutes after a game start time at which the game actually kicks off and score begins simulating.")]
        private static float kGameKickoffMinutes = 45f;

        [Tunable]
        [TunableComment("Range:  Sim hours.  Description:  Number of hours that a game lasts for.")]
        private static float kGameLength = 3f;

        [Tunable]
        [TunableComment("Range:  Career performance.  Description:  Amount of performance to add for a Sim winning a game.")]
        private static float kGameWinPerformance = 5f;

        [Tunable]
        [TunableComment("Range:  Career performance.  Description:  Amount of performance to lose for a Sim losing a game.")]
        private static float kGameLossPerformance = -5f;

        [Tunable]
        [TunableComment("Range: Float values below 1.0f.  Description:  Win percentage chance if the Sim does not attend the game.")]
        private static float kGameMissingWinChance = 0.05f;

        [Tunable]
        [TunableComment("Range:  Float below 1.0f.  Description:  Base win percentage chance of the Sim to win a game.")]
        private static float kGameBaseWinChance = 0.5f;

        /// <summary>
        /// Only exposed through GameMoodWinChance; the result of a game in this class comes from
        /// the stadium's points, not from these chances.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  Float below 1.0f.  Description:  Mood effect on the percentage chance of the Sim to win.  Tuning 0.1f means that -100 mood will be a 10% reduction in chance to win.")]
        private static float kGameMoodWinChance = 0.1f;

        [Tunable]
        [TunableComment("Range:  Float below 1.0f.  Description:  Preparation effect on the percentage chance of the Sim to win.  This can only help the Sim, never hurt.  Tuning 0.1f here means that the Sim gets an extra 10% chance to win if fully prepared for the game (linearly scaled).")]
        private static float kGamePreparationWinChance = 0.1f;

        [Tunable]
        [TunableComment("Range:  Float below 1.0f.  Description:  Minimum record for other Sims to boo at your Sim as a reaction.  Having a value below this amount means you will get booed.")]
        private static float kWinLossRecordForBoo = 0.25f;

        /// <summary>
        /// Multiplied by PayPerHourOrStipend when a game is settled: at 37.5 per hour a win pays
        /// 150 and a loss pays 37 after truncation.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  Number of hours.  Description:  Number of hours of pay a Sim gets for winning a game.")]
        private static float kGameWinHoursOfPay = 4f;

        [Tunable]
        [TunableComment("Range:  Number of hours.  Description:  Number of hours of pay a Sim gets for losing a game.")]
        private static float kGameLossHoursOfPay = 1f;

        [Tunable]
        [TunableComment("Broadcaster for being boo'ed while having a bad win loss record..")]
        private static ReactionBroadcasterParams kBooReactionBroadcastParams = new ReactionBroadcasterParams();

        [Tunable]
        [TunableComment("Range:  Sim minutes.  Description:  Number of minutes to update the score in a game.")]
        private static float kGameScoreUpdateMinutes = 5f;

        [Tunable]
        [TunableComment("Range:  Probability value.  Description:  Percent chance that no points are assigned during a game score update.")]
        private static float kGameScoreNoUpdateChance = 0.2f;

        /// <summary>
        /// Also the level for signing autographs and for IsCelebrity, and reaching it in SetLevel
        /// adds the athletic conversation topic.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  Career level.  Description:  Career level at which the Sim can be worshipped by other Sims.")]
        private static int kWorshipInteractionLevel = 8;

        [Tunable]
        [TunableComment("Range:  Career level.  Description:  Career level at which the Sim can hold an autograph session.")]
        private static int kHoldAutographSessionLevel = 10;

        /// <summary>
        /// Created in SetLevel around the owner's Sim and disposed when the level drops the metric
        /// or the job ends.
        /// </summary>
        private ReactionBroadcaster mBooReactionBroadcaster;

        /// <summary>
        /// Performance metric whose presence on the current level switches games on;
        /// HasWinLossRecordMetric looks for this type.
        /// </summary>
        public class MetricWinLossRecord : PerfMetric
        {
            private const string sLocalizationKey = "Gameplay/Careers/ProSports/MetricPrepareForGame";

            private static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, "Gameplay/Careers/ProSports/MetricPrepareForGame:" + name, parameters);
            }

            public MetricWinLossRecord(XmlDbRow row, int metricNumber)
                : base(row, metricNumber)
            {
            }

            /// <summary>
            /// Scores the season as wins minus losses, so 7 wins and 3 losses give 4; a career of
            /// another type scores 0.
            /// </summary>
            protected override float FindMetricValue(Career career)
            {
                ProSports proSports = career as ProSports;
                if (proSports != null)
                {
                    return proSports.mWinRecord - proSports.mLossRecord;
                }
                return 0f;
            }

            public override string MetricTitle(Career career)
            {
                return Localization.LocalizeString(career.OwnerDescription.IsFemale, "Gameplay/Careers/Metrics:TitleWinLossRecord");
            }

            /// <summary>
            /// Fills the description with games left in the season, season wins and losses, then
            /// lifetime wins and losses, in that order; other careers get an empty string.
            /// </summary>
            public override string MetricDescription(Career career)
            {
                ProSports proSports = career as ProSports;
                if (proSports != null)
                {
                    return Localization.LocalizeString(career.OwnerDescription.IsFemale, "Gameplay/Careers/Metrics:DescriptionWinLossRecord", proSports.GamesTillSeasonEnds, proSports.GamesWon, proSports.GamesLost, proSports.GamesWonTotal, proSports.GamesLostTotal);
                }
                return "";
            }
        }

        /// <summary>
        /// Career tone that trains athletic skill and speeds body-shape change while it is active.
        /// </summary>
        public class WorkOutInGym : CareerTone
        {
            public class Definition : CareerToneDefinition
            {
                public Definition(string name) : base(name)
                {
                }

                protected override CareerTone CreateToneOverride()
                {
                    return new WorkOutInGym();
                }
            }

            [Tunable]
            [TunableComment("Range: Fitness Multiplier.  Description:  A Pro Sports Sim using this work out tone will get a fitness multiplier applied.  1.0f means twice as fast.")]
            private static float kWorkOutFitnessMultiplier = 2f;

            [Tunable]
            [TunableComment("Range: Skill gain rate per hour.  Description:  Amount of Athletic Skill a Sim gains while using the work out in gym tone.")]
            private static float kWorkOutAthleticSkillGainRate = 100f;

            /// <summary>
            /// Adds the skill if the Sim lacks it before starting gain at the hourly rate over 60,
            /// so the default 100 gives about 1.67 per minute. Workout dreams are excluded while
            /// the tone runs so it does not also fulfil them.
            /// </summary>
            protected override void BeginCareerTone(InteractionInstance interactionInstance)
            {
                Sim instanceActor = interactionInstance.InstanceActor;
                instanceActor.SkillManager.AddElement(SkillNames.Athletic);
                instanceActor.SkillManager.StartSkillGain(SkillNames.Athletic, kWorkOutAthleticSkillGainRate / 60f);
                instanceActor.SimDescription.UpdateShapeDeltaMultiplier(kWorkOutFitnessMultiplier);
                interactionInstance.AddExcludedDream(DreamNames.workout);
                interactionInstance.AddExcludedDream(DreamNames.workout_for_num_hours);
                interactionInstance.AddExcludedDream(DreamNames.workout_for_num_hours_straight);
                interactionInstance.AddExcludedDream(DreamNames.workout_until_fatigued);
            }

            /// <summary>
            /// Undoes BeginCareerTone with the same rate and the negated multiplier; the two must
            /// stay matched or the gain rate and shape multiplier are left changed after the tone
            /// ends.
            /// </summary>
            protected override void EndCareerTone(InteractionInstance interactionInstance)
            {
                interactionInstance.InstanceActor.SkillManager.StopSkillGain(SkillNames.Athletic, kWorkOutAthleticSkillGainRate / 60f);
                interactionInstance.InstanceActor.SimDescription.UpdateShapeDeltaMultiplier(-kWorkOutFitnessMultiplier);

                // Time spent in the tone, in minutes, is converted to hours and credited to both
                // cardio and strength, then cleared so the next session starts from zero.
                Sims3.Gameplay.Skills.Athletic athleticSkill = interactionInstance.InstanceActor.SkillManager.GetElement(SkillNames.Athletic) as Sims3.Gameplay.Skills.Athletic;
                if (athleticSkill != null)
                {
                    athleticSkill.AddCardioTime(mTotalTime / 60f);
                    athleticSkill.AddStrengthTime(mTotalTime / 60f);
                }
                mTotalTime = 0f;
                interactionInstance.RemoveExcludedDream(DreamNames.workout);
                interactionInstance.RemoveExcludedDream(DreamNames.workout_for_num_hours);
                interactionInstance.RemoveExcludedDream(DreamNames.workout_for_num_hours_straight);
                interactionInstance.RemoveExcludedDream(DreamNames.workout_until_fatigued);
            }

            /// <summary>
            /// A fatigued Sim loses the tone on this tick; the workout event still fires with the
            /// elapsed delta whenever the owner's Sim is instantiated.
            /// </summary>
            public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
            {
                if (interactionInstance.InstanceActor.BuffManager.HasElement(BuffNames.Fatigued))
                {
                    interactionInstance.CurrentTone = null;
                }
                if (Career.OwnerDescription.CreatedSim != null)
                {
                    EventTracker.SendEvent(new TimePassedEvent(EventTypeId.kWorkedOut, Career.OwnerDescription.CreatedSim, null, deltaTime));
                }
            }

            /// <summary>
            /// Refuses the tone for a fatigued Sim with a reason string built only when shown;
            /// otherwise the base test decides.
            /// </summary>
            public override bool Test(InteractionInstance ii, out StringDelegate reason)
            {
                StringDelegate stringDelegate = null;
                if (ii.InstanceActor.BuffManager.HasElement(BuffNames.Fatigued))
                {
                    if (stringDelegate == null)
                    {
                        stringDelegate = delegate
                        {
                            return Localization.LocalizeString("Gameplay/Objects/Electronics/Stereo:FailWorkoutWithStereo", ii.InstanceActor);
                        };
                    }
                    reason = stringDelegate;
                    return false;
                }
                return base.Test(ii, out reason);
            }
        }

        /// <summary>
        /// Progress tone whose time adds to the career's shared preparation value, shown as the
        /// tone's progress bar.
        /// </summary>
        public class PrepareForGame : CareerTone
        {
            public class Definition : CareerToneDefinition
            {
                public Definition(string name) : base(name)
                {
                }

                protected override CareerTone CreateToneOverride()
                {
                    return new PrepareForGame();
                }
            }

            [Tunable]
            [TunableComment("Range: Value per sim hour.  Description:  Maximum preparation is 100.  Minimum is 0.  This is the amount of 'preparation' an Athletic Sim gets when using the 'Prepare for Game' tone at the Stadium.")]
            private static float kPrepareForGamePerSimHour = 20f;

            /// <summary>
            /// Offered only when the current level has the win-loss metric; a refusal carries no
            /// reason string.
            /// </summary>
            public override bool Test(Sims3.Gameplay.Interactions.InteractionInstance ii, out StringDelegate reason)
            {
                reason = null;
                return (Career as ProSports).HasWinLossRecordMetric();
            }

            public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
            {
                ProSports proSports = Career as ProSports;
                if (proSports != null && proSports.CurLevel != null)
                {
                    // At 20 per hour a 30-minute delta adds 10; Min caps the value at 100, so five
                    // hours take it from 0 to full.
                    proSports.mPreparationForGame = Math.Min(100f, proSports.mPreparationForGame + deltaTime * kPrepareForGamePerSimHour / 60f);
                    OnProgressChanged(this);
                }
            }

            public override bool IsProgressTone => true;

            /// <summary>
            /// Reads the career's value rather than per-tone state, so progress carries over
            /// between sessions until a game is settled.
            /// </summary>
            public override float Progress
            {
                get
                {
                    ProSports proSports = Career as ProSports;
                    if (proSports != null && proSports.CurLevel != null)
                    {
                        return proSports.mPreparationForGame;
                    }
                    return 0f;
                }
            }
        }

        /// <summary>
        /// Work interaction run inside the stadium while a game is on; WorkInteractionDefinition
        /// returns it in place of regular work when the next shift is a game.
        /// </summary>
        public class PlayGame : WorkInRabbitHole
        {
            internal sealed class Definition : MetaInteractionDefinition<Sim, RabbitHole, PlayGame>
            {
                /// <summary>
                /// Vehicle the player picked for the trip; RouteNearEntranceAndIntoBuilding
                /// reserves it before routing.
                /// </summary>
                public Vehicle PlayerChosenVehicle;

                public Definition()
                {
                }

                public Definition(Vehicle playerChosenVehicle)
                {
                    PlayerChosenVehicle = playerChosenVehicle;
                }

                protected override string GetInteractionName(Sim actor, RabbitHole target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "InteractionName");
                }

                /// <summary>
                /// Hidden unless the actor has this career, the target is its own career location,
                /// today is a played game day and the level has the metric; greyed out with a
                /// countdown tooltip when the game window is closed or it is a day off.
                /// </summary>
                protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    GreyedOutTooltipCallback greyedOutTooltipCallback2 = null;
                    ProSports proSports = a.Occupation as ProSports;
                    RabbitHole key = target;
                    if (proSports == null)
                    {
                        return false;
                    }
                    // The rabbit hole must host this career under its Guid and be the same
                    // location the career itself points to.
                    if (!key.CareerLocations.TryGetValue((ulong)proSports.Guid, out var value) || proSports.CareerLoc != value)
                    {
                        return false;
                    }
                    // True when the current time lies in the window that opens at kGameStartTime
                    // and lasts kGameLength hours.
                    bool flag = proSports.IsAllowedToWorkThisTime(kGameStartTime, kGameLength);
                    if (!proSports.SpecialWorkDay || !proSports.HasWinLossRecordMetric())
                    {
                        return false;
                    }
                    if (!flag || proSports.IsDayOff)
                    {
                        if (greyedOutTooltipCallback2 == null)
                        {
                            greyedOutTooltipCallback2 = delegate
                            {
                                // A count of 0 picks the tooltip for a game later today; for
                                // example a Tuesday check against Monday, Wednesday and Friday
                                // gives 1 and the future form.
                                int num = DaysUntilNextGame();
                                return (num == 0) ? LocalizeString(a.IsFemale, "GameGreyedTooltip", SimClockUtils.GetText(kGameStartTime)) : LocalizeString(a.IsFemale, "GameGreyedTooltipFuture", SimClockUtils.GetText(kGameStartTime), num);
                            };
                        }
                        greyedOutTooltipCallback = greyedOutTooltipCallback2;
                        return false;
                    }
                    return true;
                }
            }

            private const string sLocalizationKey = "Gameplay/Careers/ProfessionalSports/PlayGame";

            public static readonly InteractionDefinition Singleton = new Definition();

            private static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, "Gameplay/Careers/ProfessionalSports/PlayGame:" + name, parameters);
            }

            /// <summary>
            /// Until kickoff, 18.75 by default, the caption reads warm-up; after it the caption
            /// shows the stadium's team and opponent points.
            /// </summary>
            public override string GetInteractionName()
            {
                if (SimClock.HoursPassedOfDay <= kGameStartTime + kGameKickoffMinutes / 60f)
                {
                    return LocalizeString(Actor.IsFemale, "WarmUp");
                }
                IStadium stadium = Target as IStadium;
                return LocalizeString(Actor.IsFemale, "ScoreInteractionName", stadium.GetTeamPoints(), stadium.GetOpponentPoints());
            }

            public override void ConfigureInteraction()
            {
                // A single stage that runs to the game end time, 21.0 with the defaults, so the
                // interaction finishes with the game.
                TimeOfDayStage stage = new TimeOfDayStage(WorkInRabbitHole.LocalizeString("InteractionName"), kGameStartTime + kGameLength, 24f);
                Stages = new List<Stage>(new Stage[1]
                {
                    stage
                });
                mCareer = Actor.OccupationAsCareer;
                UpdateCaption = true;
                InteractionIconKey = new ThumbnailKey(ResourceKey.CreatePNGKey(mCareer.WorkInteractionIcon, 0u), ThumbnailSize.Medium);
            }

            protected override bool RouteNearEntranceAndIntoBuilding(bool canUseCar, Route.RouteMetaType routeMetaType)
            {
                Definition definition = InteractionDefinition as Definition;
                if (definition != null && definition.PlayerChosenVehicle != null)
                {
                    Actor.SetReservedVehicle(definition.PlayerChosenVehicle);
                }
                return base.RouteNearEntranceAndIntoBuilding(canUseCar, routeMetaType);
            }

            /// <summary>
            /// Enters at once when work is allowed or when the current time is outside the game
            /// window; only inside the window while work is not yet allowed does it wait through
            /// WaitForWork and use its result.
            /// </summary>
            protected override bool BeforeEnteringRabbitHole()
            {
                ProSports proSports = Actor.Occupation as ProSports;
                return proSports.IsAllowedToWork() || !proSports.IsAllowedToWorkThisTime(kGameStartTime, kGameLength) || proSports.WaitForWork(Actor, Target);
            }

            /// <summary>
            /// Order matters: StartWorking applies the body-shape change, StartGame marks
            /// attendance, the loop runs until the stage ends or is cancelled, and FinishWorking
            /// resets the shape. A loop that returns false records that the Sim left and raises a
            /// work-canceled event, so game end withholds win rewards.
            /// </summary>
            protected override bool InRabbitHole()
            {
                bool flag = false;
                BeginCommodityUpdates();
                if (Actor.OccupationAsCareer.IsAllowedToWork())
                {
                    Actor.OccupationAsCareer.StartWorking();
                    (Actor.Occupation as ProSports).StartGame();
                    flag = DoLoop(ExitReason.Default, GameLoop, null);
                    Actor.Occupation.FinishWorking();
                    if (!flag)
                    {
                        (Actor.Occupation as ProSports).mActorLeftGame = true;
                    }
                    if (!flag)
                    {
                        Sims3.Gameplay.EventSystem.EventTracker.SendEvent(EventTypeId.kWorkCanceled, Actor);
                    }
                }
                EndCommodityUpdates(flag);
                return flag;
            }

            /// <summary>
            /// Setting UpdateCaption on every tick keeps the live score in the interaction name as
            /// points change.
            /// </summary>
            private void GameLoop(StateMachineClient smc, LoopData loopData)
            {
                UpdateCaption = true;
                LoopDelegate(smc, loopData);
            }
        }

        public ProSports()
        {
        }

        public ProSports(XmlDbRow myRow, XmlDbTable levelTable, XmlDbTable eventDataTable)
            : base(myRow, levelTable, eventDataTable)
        {
        }

        public CarpoolManager.CarpoolData GameDayPickupCarpool => mGameDayPickupCarpool;

        public CarpoolManager.CarpoolData GameDayTakeHomeCarpool => mGameDayTakeHomeCarpool;

        public static float GameStartTime => kGameStartTime;

        public static float GameLength => kGameLength;

        public static float GameMissingWinChance => kGameMissingWinChance;

        public static float GameBaseWinChance => kGameBaseWinChance;

        public static float GameMoodWinChance => kGameMoodWinChance;

        public static float GamePreparationWinChance => kGamePreparationWinChance;

        public static float WinLossRecordForBoo => kWinLossRecordForBoo;

        public static float GameScoreUpdateMinutes => kGameScoreUpdateMinutes;

        public static float GameScoreNoUpdateChance => kGameScoreNoUpdateChance;

        public static int WorshipInteractionLevel => kWorshipInteractionLevel;

        /// <summary>
        /// Start time plus kickoff minutes in hours: 18 + 45 / 60 = 18.75 with the defaults.
        /// </summary>
        public static float GameKickOffTime => kGameStartTime + kGameKickoffMinutes / 60f;

        /// <summary>
        /// 18 + 3 = 21 with the defaults; the end alarm and the ride home both use this time.
        /// </summary>
        public static float GameEndTime => kGameStartTime + kGameLength;

        /// <summary>
        /// ORs the tuned days into one flag value, Monday, Wednesday and Friday by default; an
        /// empty list gives None.
        /// </summary>
        public static DaysOfTheWeek GameDays
        {
            get
            {
                DaysOfTheWeek daysOfTheWeek = DaysOfTheWeek.None;
                DaysOfTheWeek[] array = kDaysToPlayGame;
                foreach (DaysOfTheWeek daysOfTheWeek2 in array)
                {
                    daysOfTheWeek |= daysOfTheWeek2;
                }
                return daysOfTheWeek;
            }
        }

        public float PreparationForGame => mPreparationForGame;

        /// <summary>
        /// Taken from the career location's owner when it is a stadium; any other owner gives 0.
        /// </summary>
        public int GamesTillSeasonEnds
        {
            get
            {
                if (CareerLoc.Owner is IStadium stadium)
                {
                    return stadium.GamesLeftInSeason;
                }
                return 0;
            }
        }

        public int GamesWon => mWinRecord;

        public int GamesLost => mLossRecord;

        public int GamesWonTotal => mTotalWins;

        public int GamesLostTotal => mTotalLoss;

        /// <summary>
        /// Celebrity from level 8 by default; a career without a current level is not a celebrity.
        /// </summary>
        public override bool IsCelebrity
        {
            get
            {
                if (CurLevel == null)
                {
                    return false;
                }
                return CurLevel.Level >= kWorshipInteractionLevel;
            }
        }

        /// <summary>
        /// On a game day at a level with the metric the regular alarm does nothing and the game-day
        /// alarms handle the day; on every other day, or at a level without the metric, the base
        /// behaviour runs. The next three handlers follow the same rule.
        /// </summary>
        protected override void RegularWorkDayTwoHourBeforeStartAlarmHandler()
        {
            if (!IsGameDay(SimClock.CurrentDayOfWeek) || !HasWinLossRecordMetric())
            {
                base.RegularWorkDayTwoHourBeforeStartAlarmHandler();
            }
        }

        protected override void RegularWorkDayStartAlarmHandler()
        {
            if (!IsGameDay(SimClock.CurrentDayOfWeek) || !HasWinLossRecordMetric())
            {
                base.RegularWorkDayStartAlarmHandler();
            }
        }

        protected override void RegularWorkDayHourAfterStartAlarmHandler()
        {
            if (!IsGameDay(SimClock.CurrentDayOfWeek) || !HasWinLossRecordMetric())
            {
                base.RegularWorkDayHourAfterStartAlarmHandler();
            }
        }

        /// <summary>
        /// On non-game days this also arms the next game: a finished shift sets mPlayInNextGame,
        /// except on the day the level started when kWaitOneDayBeforeStartingJob is set.
        /// </summary>
        protected override void RegularWorkDayEndAlarmHandler()
        {
            if (!IsGameDay(SimClock.CurrentDayOfWeek) || !HasWinLossRecordMetric())
            {
                if (!kWaitOneDayBeforeStartingJob || !SimClock.IsSameDay(mWhenCurLevelStarted, SimClock.CurrentTime()))
                {
                    if (HasWinLossRecordMetric())
                    {
                        mPlayInNextGame = true;
                    }
                }
                base.RegularWorkDayEndAlarmHandler();
            }
        }

        /// <summary>
        /// Fires six hours before the game, 12.0 by default, and tells a selectable Sim that it has
        /// a game today.
        /// </summary>
        private void GameDayEarlyWarningBeforeStartAlarmHandler()
        {
            if (mPlayInNextGame && !IsDayOff)
            {
                Sim createdSim = base.OwnerDescription.CreatedSim;
                if (createdSim != null)
                {
                    createdSim.ShowTNSIfSelectable(Localization.LocalizeString(createdSim.IsFemale, "Gameplay/Careers/ProfessionalSports:GameToday", createdSim, kGameStartTime), StyledNotification.NotificationStyle.kSystemMessage, ObjectGuid.InvalidObjectGuid, createdSim.ObjectId);
                }
            }
        }

        /// <summary>
        /// An hour before the game, queues PlayGame at high priority for a Sim the carpool will not
        /// carry: one that is not selectable, has carpools disabled or whose level has no carpool.
        /// </summary>
        private void GameDayHourBeforeStartAlarmHandler()
        {
            if (mPlayInNextGame && !IsDayOff)
            {
                Sim createdSim = OwnerDescription.CreatedSim;
                if (createdSim != null && (!createdSim.IsSelectable || !mbCarpoolEnabled || !CurLevel.HasCarpool))
                {
                    createdSim.ShowTNSIfSelectable(Localization.LocalizeString("Gameplay/Careers/ProfessionalSports:GoingToGame", createdSim), StyledNotification.NotificationStyle.kSystemMessage, ObjectGuid.InvalidObjectGuid, createdSim.ObjectId);
                    createdSim.InteractionQueue.AddNext(PlayGame.Singleton.CreateInstance(createdSim.CareerLocation, createdSim, new InteractionPriority(InteractionPriorityLevel.High), isAutonomous: true, cancellableByPlayer: true));
                }
            }
        }

        /// <summary>
        /// Runs the base start and hour-after handlers at game times instead of shift times, and
        /// only when the Sim is set to play and it is not a day off.
        /// </summary>
        private void GameDayStartAlarmHandler()
        {
            if (mPlayInNextGame && !IsDayOff)
            {
                base.RegularWorkDayStartAlarmHandler();
            }
        }

        private void GameDayHourAfterStartAlarmHandler()
        {
            if (mPlayInNextGame && !IsDayOff)
            {
                base.RegularWorkDayHourAfterStartAlarmHandler();
            }
        }

        /// <summary>
        /// Settles the game at its end time from the stadium's points. Season and lifetime counters
        /// move whether or not the Sim attended, but rewards and events depend on the attendance
        /// flags.
        /// </summary>
        private void GameDayEndAlarmHandler()
        {
            if (IsDayOff || !mPlayInNextGame)
            {
                return;
            }
            // Preparation is used up by every settled game, won or lost.
            mPreparationForGame = 0f;
            IStadium stadium = CareerLoc.Owner as IStadium;
            if (!mActorAttendedGame)
            {
                EventTracker.SendEvent(EventTypeId.kMissedProSportsGame, OwnerDescription.CreatedSim, stadium as IGameObject);
            }
            // Strictly greater, so a tie such as 14 to 14 is settled as a loss.
            bool flag = stadium.GetTeamPoints() > stadium.GetOpponentPoints();
            if (flag)
            {
                // The buff, performance and win event go only to a Sim that attended and stayed to
                // the end.
                if (!mActorLeftGame && mActorAttendedGame && OwnerDescription.CreatedSim != null)
                {
                    OwnerDescription.CreatedSim.BuffManager.AddElement(BuffNames.Winner, Origin.FromWinningSportsGame);
                    AddPerformance(kGameWinPerformance);
                    EventTracker.SendEvent(EventTypeId.kWonProSportsGame, OwnerDescription.CreatedSim, stadium as IGameObject);
                }
                mWinRecord++;
                mTotalWins++;
            }
            else
            {
                mLossRecord++;
                mTotalLoss++;
                // The loss penalty applies even to a Sim that missed the game, while the loss
                // event needs attendance.
                AddPerformance(kGameLossPerformance);
                if (OwnerDescription.CreatedSim != null && mActorAttendedGame)
                {
                    EventTracker.SendEvent(EventTypeId.kLostProSportsGame, OwnerDescription.CreatedSim, stadium as IGameObject);
                }
            }
            // Hours of pay at the current rate, truncated to whole funds, paid for any settled
            // game including a missed one.
            int simoleons = (int)(PayPerHourOrStipend * (flag ? kGameWinHoursOfPay : kGameLossHoursOfPay));
            OwnerDescription.ModifyFunds(simoleons);
            if (ShouldShowNotification() && OwnerDescription.CreatedSim != null)
            {
                if (flag)
                {
                    ShowOccupationTNS(LocalizeString(OwnerDescription.IsFemale, "WinTNS", stadium.GetTeamPoints(), stadium.GetOpponentPoints(), OwnerDescription));
                }
                else
                {
                    ShowOccupationTNS(LocalizeString(OwnerDescription.IsFemale, "LoseTNS", stadium.GetTeamPoints(), stadium.GetOpponentPoints(), OwnerDescription));
                }
            }
            // The attendance flags are cleared here so the next game starts as missed until
            // StartGame runs again.
            mActorLeftGame = false;
            mActorAttendedGame = false;
            base.RegularWorkDayEndAlarmHandler();
        }

        /// <summary>
        /// Schedules the game-day carpool pair right after the regular one whenever carpools are
        /// scheduled.
        /// </summary>
        public override void ScheduleCarpool(bool bReschedule)
        {
            base.ScheduleCarpool(bReschedule);
            ScheduleGameDayCarpool(bReschedule);
        }

        private void ScheduleGameDayCarpool(bool bReschedule)
        {
            Sim createdSim = base.OwnerDescription.CreatedSim;
            // Needs an instantiated, selectable Sim with a home lot and a level with a carpool and
            // the metric; an existing pair is kept unless bReschedule asks for a new one.
            if (createdSim == null || !createdSim.IsSelectable || CurLevel == null || !CurLevel.HasCarpool || createdSim.LotHome == null || !HasWinLossRecordMetric() || (mGameDayPickupCarpool != null && mGameDayTakeHomeCarpool != null && !bReschedule))
            {
                return;
            }
            // Old carpools are removed from the manager before new ones are scheduled so no stale
            // pair stays registered.
            if (mGameDayPickupCarpool != null)
            {
                CarpoolManager.Singleton.RemoveCarpool(mGameDayPickupCarpool, this);
            }
            if (mGameDayTakeHomeCarpool != null)
            {
                CarpoolManager.Singleton.RemoveCarpool(mGameDayTakeHomeCarpool, this);
            }
            DaysOfTheWeek daysOfWeek = ParserFunctions.ParseListOfDaysToFlagEnum(new List<DaysOfTheWeek>(kDaysToPlayGame));
            CarpoolManager.CarpoolTuning carpoolTuning = new CarpoolManager.CarpoolTuning();
            // The pickup arrives kHoursBeforeStartCarpoolArrives before the game and drops off at
            // game start; the ride home picks up at game end, 21.0, and arrives an hour later.
            carpoolTuning.TimeOfPickUp = kGameStartTime - kHoursBeforeStartCarpoolArrives;
            carpoolTuning.TimeOfDropOff = kGameStartTime;
            mGameDayPickupCarpool = CarpoolManager.Singleton.ScheduleCarpool(CurLevel.CarpoolType, daysOfWeek, GetWorkersForGameDayPickup, carpoolTuning, createdSim.LotHome, CareerLoc.Owner.RabbitHoleProxy.LotCurrent, GetWorkDelegate(), "Gameplay/Careers/ProfessionalSports/PlayGame:InteractionName");
            CarpoolManager.CarpoolTuning carpoolTuning2 = new CarpoolManager.CarpoolTuning();
            carpoolTuning2.TimeOfPickUp = GameEndTime;
            carpoolTuning2.TimeOfDropOff = GameEndTime + 1f;
            mGameDayTakeHomeCarpool = CarpoolManager.Singleton.ScheduleCarpool(CurLevel.CarpoolType, daysOfWeek, GetWorkersForGameDayTakeHome, carpoolTuning2, CareerLoc.Owner.RabbitHoleProxy.LotCurrent, createdSim.LotHome, GetOnArrivedDelegate(), GetTakeHomeCarpoolInteractionKey());
        }

        public override void RemoveCarpool()
        {
            base.RemoveCarpool();
            RemoveGameDayCarpool();
        }

        /// <summary>
        /// Removal tolerates a missing CarpoolManager, and the fields are nulled in either case;
        /// the early-warning alarm is also removed when the level lacks the metric.
        /// </summary>
        private void RemoveGameDayCarpool()
        {
            if (mGameDayPickupCarpool != null)
            {
                if (CarpoolManager.Singleton != null)
                {
                    CarpoolManager.Singleton.RemoveCarpool(mGameDayPickupCarpool, this);
                }
                mGameDayPickupCarpool = null;
            }
            if (mGameDayTakeHomeCarpool != null)
            {
                if (CarpoolManager.Singleton != null)
                {
                    CarpoolManager.Singleton.RemoveCarpool(mGameDayTakeHomeCarpool, this);
                }
                mGameDayTakeHomeCarpool = null;
            }
            if (!HasWinLossRecordMetric() && mGameDayEarlyWarningBeforeStartHandle != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.Global.RemoveAlarm(mGameDayEarlyWarningBeforeStartHandle);
                mGameDayEarlyWarningBeforeStartHandle = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// Riders are the owner's Sim plus household members in this career who may work now and
        /// share this same pickup carpool; the lot check is skipped when bCheckCurrentLot is false.
        /// </summary>
        private List<Sim> GetWorkersForGameDayPickup(Lot startLot, Lot destLot, bool bCheckCurrentLot)
        {
            List<Sim> list = new List<Sim>();
            foreach (Sim sim in Sim.ActiveActor.Household.Sims)
            {
                if (sim.Occupation is ProSports proSports && (sim.LotCurrent == startLot || !bCheckCurrentLot) && proSports.IsAllowedToWork())
                {
                    if (sim == OwnerDescription.CreatedSim)
                    {
                        list.Add(sim);
                    }
                    else if (proSports.GameDayPickupCarpool == mGameDayPickupCarpool)
                    {
                        list.Add(sim);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Same roster rule for the ride home, with this career's ShouldBeAtWork test in place of
        /// IsAllowedToWork.
        /// </summary>
        private List<Sim> GetWorkersForGameDayTakeHome(Lot startLot, Lot destLot, bool bCheckCurrentLot)
        {
            List<Sim> list = new List<Sim>();
            foreach (Sim sim in Sim.ActiveActor.Household.Sims)
            {
                if (sim.Occupation is ProSports proSports && (sim.LotCurrent == startLot || !bCheckCurrentLot) && ShouldBeAtWork())
                {
                    if (sim == OwnerDescription.CreatedSim)
                    {
                        list.Add(sim);
                    }
                    else if (proSports.GameDayTakeHomeCarpool == mGameDayTakeHomeCarpool)
                    {
                        list.Add(sim);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Rebinds the roster and arrival callbacks of a carpool record to this career's methods,
        /// pickup or take-home by bIsPickup; a null record is ignored.
        /// </summary>
        public void FixupGameDayCarpools(CarpoolManager.CarpoolData info, bool bIsPickup)
        {
            if (info != null)
            {
                if (bIsPickup)
                {
                    info.SetDelegates(GetWorkersForGameDayPickup, GetWorkDelegate());
                }
                else
                {
                    info.SetDelegates(GetWorkersForGameDayTakeHome, GetOnArrivedDelegate());
                }
            }
        }

        /// <summary>
        /// A special work day needs all three: the metric, today on the game-day list and the play
        /// flag.
        /// </summary>
        public override bool SpecialWorkDay => HasWinLossRecordMetric() && IsTodayGameDay() && mPlayInNextGame;

        /// <summary>
        /// Picks PlayGame when ProSportsNumDaysTillWork last found a game as the next shift.
        /// </summary>
        protected override InteractionDefinition WorkInteractionDefinition
        {
            get
            {
                if (mNextWorkIsGameDay)
                {
                    return PlayGame.Singleton;
                }
                return base.WorkInteractionDefinition;
            }
        }

        /// <summary>
        /// Starts body-shape change toward the target shape over kProSportsDaysToReachBodyShape
        /// days; FinishWorking resets it.
        /// </summary>
        public override void StartWorking()
        {
            OwnerDescription.CreatedSim.AddCardioAndMuscleDelta(kProSportsDaysToReachBodyShape);
            base.StartWorking();
        }

        public void StartGame()
        {
            mActorLeftGame = false;
            mActorAttendedGame = true;
            EventTracker.SendEvent(EventTypeId.kAttendedProSportsGame, OwnerDescription.CreatedSim, CareerLoc.Owner);
        }

        public override void FinishWorking()
        {
            OwnerDescription.CreatedSim.ResetShapeDelta();
            base.FinishWorking();
        }

        /// <summary>
        /// On a special work day that is not a day off, work is allowed only inside the game
        /// window, 18 to 21 by default.
        /// </summary>
        public override bool IsAllowedToWork()
        {
            if (SpecialWorkDay && !IsDayOff)
            {
                return IsAllowedToWorkThisTime(kGameStartTime, kGameLength);
            }
            return base.IsAllowedToWork();
        }

        /// <summary>
        /// On a special work day the Sim belongs at the stadium between game start and end, unless
        /// it is a day off.
        /// </summary>
        public override bool ShouldBeAtWork()
        {
            if (SpecialWorkDay)
            {
                return SimClock.IsTimeBetweenTimes(SimClock.HoursPassedOfDay, kGameStartTime, kGameStartTime + kGameLength) && !IsDayOff;
            }
            return base.ShouldBeAtWork();
        }

        /// <summary>
        /// Registers the game-day alarms, boo broadcaster and carpools once, using an invalid end
        /// handle as the sign they are absent, and only while the Sim is instantiated; a level
        /// without the metric instead clears the play flag and removes all of them. Celebrity
        /// status is refreshed after either path.
        /// </summary>
        protected override void SetLevel(CareerLevel level)
        {
            base.SetLevel(level);
            if (level.Level >= kWorshipInteractionLevel)
            {
                ActiveTopic.AddToSim(OwnerDescription.CreatedSim, "Career Athletic");
            }
            if (HasWinLossRecordMetric() && mGameDayEndHandle == AlarmHandle.kInvalidHandle && OwnerDescription.CreatedSim != null)
            {
                // Same combined flag value as GameDays, built here for the alarm registration.
                DaysOfTheWeek daysOfTheWeek = DaysOfTheWeek.None;
                DaysOfTheWeek[] array = kDaysToPlayGame;
                foreach (DaysOfTheWeek daysOfTheWeek2 in array)
                {
                    daysOfTheWeek |= daysOfTheWeek2;
                }
                AlarmManager global = AlarmManager.Global;
                // Daily alarms on the game days at 12.0, 17.0, 21.0, 18.0 and 19.0 with the
                // defaults; each handler checks the play flag and day off itself.
                mGameDayEarlyWarningBeforeStartHandle = global.AddAlarmDay(kGameStartTime - 6f, daysOfTheWeek, GameDayEarlyWarningBeforeStartAlarmHandler, "Career: Two hours before regular starting time", AlarmType.AlwaysPersisted, OwnerDescription);
                mGameDayHourBeforeStartHandle = global.AddAlarmDay(kGameStartTime - 1f, daysOfTheWeek, GameDayHourBeforeStartAlarmHandler, "Career: hour before regular starting time", AlarmType.AlwaysPersisted, OwnerDescription);
                mGameDayEndHandle = global.AddAlarmDay(kGameStartTime + kGameLength, daysOfTheWeek, GameDayEndAlarmHandler, "Pro Sports: Game ending time", AlarmType.AlwaysPersisted, OwnerDescription);
                mGameDayStartHandle = global.AddAlarmDay(kGameStartTime, daysOfTheWeek, GameDayStartAlarmHandler, "Pro Sports: Game start time", AlarmType.AlwaysPersisted, OwnerDescription);
                mGameDayHourAfterStartHandle = global.AddAlarmDay(kGameStartTime + 1f, daysOfTheWeek, GameDayHourAfterStartAlarmHandler, "Pro Sports: Hour after game start time", AlarmType.AlwaysPersisted, OwnerDescription);
                // The broadcaster centres on the owner's Sim and calls BooReactionCallback for
                // each Sim it reaches.
                mBooReactionBroadcaster = new ReactionBroadcaster(OwnerDescription.CreatedSim, kBooReactionBroadcastParams, BooReactionCallback);
                ScheduleGameDayCarpool(bReschedule: false);
            }
            else if (!HasWinLossRecordMetric())
            {
                mPlayInNextGame = false;
                if (mGameDayEarlyWarningBeforeStartHandle != AlarmHandle.kInvalidHandle)
                {
                    AlarmManager.Global.RemoveAlarm(mGameDayEarlyWarningBeforeStartHandle);
                    mGameDayEarlyWarningBeforeStartHandle = AlarmHandle.kInvalidHandle;
                }
                if (mGameDayEndHandle != AlarmHandle.kInvalidHandle)
                {
                    AlarmManager.Global.RemoveAlarm(mGameDayEndHandle);
                    mGameDayEndHandle = AlarmHandle.kInvalidHandle;
                }
                if (mGameDayHourAfterStartHandle != AlarmHandle.kInvalidHandle)
                {
                    AlarmManager.Global.RemoveAlarm(mGameDayHourAfterStartHandle);
                    mGameDayHourAfterStartHandle = AlarmHandle.kInvalidHandle;
                }
                if (mGameDayHourBeforeStartHandle != AlarmHandle.kInvalidHandle)
                {
                    AlarmManager.Global.RemoveAlarm(mGameDayHourBeforeStartHandle);
                    mGameDayHourBeforeStartHandle = AlarmHandle.kInvalidHandle;
                }
                if (mGameDayStartHandle != AlarmHandle.kInvalidHandle)
                {
                    AlarmManager.Global.RemoveAlarm(mGameDayStartHandle);
                    mGameDayStartHandle = AlarmHandle.kInvalidHandle;
                }
                if (mGameSeasonResetHandle != AlarmHandle.kInvalidHandle)
                {
                    AlarmManager.Global.RemoveAlarm(mGameSeasonResetHandle);
                    mGameSeasonResetHandle = AlarmHandle.kInvalidHandle;
                }
                if (mBooReactionBroadcaster != null)
                {
                    mBooReactionBroadcaster.Dispose();
                    mBooReactionBroadcaster = null;
                }
                RemoveGameDayCarpool();
            }
            if (OwnerDescription.CreatedSim != null)
            {
                OwnerDescription.CreatedSim.UpdateCelebrity();
            }
        }

        /// <summary>
        /// After the base leave, clears the play flag, removes each game-day alarm and the
        /// broadcaster, and refreshes celebrity status.
        /// </summary>
        protected override void LeaveJobNow(LeaveJobReason reason)
        {
            base.LeaveJobNow(reason);
            mPlayInNextGame = false;
            AlarmManager.Global.RemoveAlarm(mGameDayEarlyWarningBeforeStartHandle);
            AlarmManager.Global.RemoveAlarm(mGameDayEndHandle);
            AlarmManager.Global.RemoveAlarm(mGameDayHourAfterStartHandle);
            AlarmManager.Global.RemoveAlarm(mGameDayHourBeforeStartHandle);
            AlarmManager.Global.RemoveAlarm(mGameDayStartHandle);
            AlarmManager.Global.RemoveAlarm(mGameSeasonResetHandle);
            if (mBooReactionBroadcaster != null)
            {
                mBooReactionBroadcaster.Dispose();
                mBooReactionBroadcaster = null;
            }
            if (OwnerDescription.CreatedSim != null)
            {
                OwnerDescription.CreatedSim.UpdateCelebrity();
            }
        }

        /// <summary>
        /// Turns the day count into hours: today with the Sim due now gives 0, otherwise hours to
        /// the game or shift start plus 24 per counted day; 2 days and 8 hours to the start give
        /// 56.
        /// </summary>
        public override void SetHoursUntilWork()
        {
            int num = ProSportsNumDaysTillWork();
            if (num == 0)
            {
                if (ShouldBeAtWork())
                {
                    mHoursUntilWork = 0f;
                }
                else if (mNextWorkIsGameDay && mPlayInNextGame)
                {
                    mHoursUntilWork = SimClock.HoursUntil(kGameStartTime);
                }
                else
                {
                    mHoursUntilWork = SimClock.HoursUntil(StartTime);
                }
            }
            else if (mNextWorkIsGameDay && mPlayInNextGame)
            {
                mHoursUntilWork = 24 * num + SimClock.HoursUntil(kGameStartTime);
            }
            else
            {
                mHoursUntilWork = 24 * num + SimClock.HoursUntil(StartTime);
            }
        }

        /// <summary>
        /// Removes every game-day alarm and resets each handle to invalid, so a later SetLevel sees
        /// them as absent and registers fresh ones.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            AlarmManager.Global.RemoveAlarm(mGameDayEarlyWarningBeforeStartHandle);
            AlarmManager.Global.RemoveAlarm(mGameDayEndHandle);
            AlarmManager.Global.RemoveAlarm(mGameDayHourAfterStartHandle);
            AlarmManager.Global.RemoveAlarm(mGameDayHourBeforeStartHandle);
            AlarmManager.Global.RemoveAlarm(mGameDayStartHandle);
            AlarmManager.Global.RemoveAlarm(mGameSeasonResetHandle);
            mGameDayEarlyWarningBeforeStartHandle = AlarmHandle.kInvalidHandle;
            mGameDayEndHandle = AlarmHandle.kInvalidHandle;
            mGameDayHourAfterStartHandle = AlarmHandle.kInvalidHandle;
            mGameDayHourBeforeStartHandle = AlarmHandle.kInvalidHandle;
            mGameDayStartHandle = AlarmHandle.kInvalidHandle;
            mGameSeasonResetHandle = AlarmHandle.kInvalidHandle;
        }

        /// <summary>
        /// True when the day after the given day is on the game-day list.
        /// </summary>
        private bool IsFollowingDayInTheGameDayList(DaysOfTheWeek day)
        {
            day = SimClock.DayAfter(day);
            return IsGameDay(day);
        }

        /// <summary>
        /// Returns how many days lie before the next shift and records in mNextWorkIsGameDay
        /// whether that shift is a game. On a day off, paid and unpaid days off together are used
        /// up one per work day or played game day passed. Otherwise a game today counts while the
        /// hour is at or before game end, and a work day today while the hour is at or before
        /// finishing time.
        /// </summary>
        protected int ProSportsNumDaysTillWork()
        {
            int result = 0;
            DateAndTime dateAndTime = SimClock.CurrentTime();
            DaysOfTheWeek daysOfTheWeek = SimClock.CurrentDayOfWeek;
            int num = mDaysOff + mUnpaidDaysOff;
            // A level with no work days reports 0 days and a regular shift.
            if (CurLevel.DaysToWork == DaysOfTheWeek.None)
            {
                mNextWorkIsGameDay = false;
                return result;
            }
            if (IsDayOff)
            {
                // Before the shift start hour, today itself counts as one day off used.
                if ((float)dateAndTime.Hour < StartTime)
                {
                    result++;
                    if (num > 0)
                    {
                        num--;
                    }
                }
                while (true)
                {
                    // The first following work day or played game day reached with no days off
                    // left becomes the next shift; regular work is checked before games for each
                    // day.
                    if (IsFollowingDayInTheWorkDayList(daysOfTheWeek))
                    {
                        if (num <= 0)
                        {
                            mNextWorkIsGameDay = false;
                            return result;
                        }
                        result++;
                        num--;
                    }
                    else if (IsFollowingDayInTheGameDayList(daysOfTheWeek) && mPlayInNextGame)
                    {
                        if (num <= 0)
                        {
                            mNextWorkIsGameDay = true;
                            return result;
                        }
                        result++;
                        num--;
                    }
                    else
                    {
                        result++;
                    }
                    daysOfTheWeek = SimClock.DayAfter(daysOfTheWeek);
                }
            }
            // Example: on Monday at 20:00 while playing this returns 0 with a game next; since
            // only the whole hour is compared, 21:30 still passes, while 22:00 fails and the
            // search moves on.
            if (IsGameDay(daysOfTheWeek) && (float)dateAndTime.Hour <= kGameStartTime + kGameLength && mPlayInNextGame)
            {
                mNextWorkIsGameDay = true;
                return 0;
            }
            // The AND with DaysToWork tests whether today is a regular work day.
            if ((CurLevel.DaysToWork & daysOfTheWeek) != DaysOfTheWeek.None && (float)dateAndTime.Hour <= CurLevel.FinishTime())
            {
                mNextWorkIsGameDay = false;
                return 0;
            }
            // Walks forward a day at a time, counting each day that has neither regular work nor a
            // played game.
            while (true)
            {
                if (IsFollowingDayInTheWorkDayList(daysOfTheWeek))
                {
                    mNextWorkIsGameDay = false;
                    return result;
                }
                if (IsFollowingDayInTheGameDayList(daysOfTheWeek) && mPlayInNextGame)
                {
                    mNextWorkIsGameDay = true;
                    return result;
                }
                result++;
                daysOfTheWeek = SimClock.DayAfter(daysOfTheWeek);
            }
        }

        /// <summary>
        /// For a coming game, an empty countdown or a Sim at work shows playing, going or missing
        /// text, picked by whether it is at work or running a work interaction; otherwise the
        /// countdown is wrapped in the game-starts-in caption.
        /// </summary>
        public override string GetHoursUntilWorkString()
        {
            if (mNextWorkIsGameDay)
            {
                string text = GetHoursUntilWorkStringRaw();
                if (text.Length == 0 || mIsAtWork)
                {
                    if (IsAtWork)
                    {
                        return Localization.LocalizeString("Gameplay/Careers/Career:PlayingInGame");
                    }
                    if (OwnerDescription.CreatedSim != null && OwnerDescription.CreatedSim.CurrentInteraction is WorkInRabbitHole)
                    {
                        return Localization.LocalizeString("Gameplay/Careers/Career:GoingToGame");
                    }
                    return Localization.LocalizeString("Gameplay/Careers/Career:MissingGameText");
                }
                text = Localization.LocalizeString("Ui/Caption/Hud/CareerPanel:GameStartsIn", text);
                return text;
            }
            return base.GetHoursUntilWorkString();
        }

        /// <summary>
        /// These three HUD overrides show game days and times only when the level has the metric,
        /// returning empty strings otherwise; without an OwnerDescription they fall back to the
        /// male form.
        /// </summary>
        public override string DaysToHighlight
        {
            get
            {
                if (HasWinLossRecordMetric())
                {
                    List<DaysOfTheWeek> daysOfWeek = new List<DaysOfTheWeek>(kDaysToPlayGame);
                    return ParserFunctions.ParseListOfDaysToString(daysOfWeek);
                }
                return string.Empty;
            }
        }

        public override string DaysToWorkTootlipHeader
        {
            get
            {
                if (HasWinLossRecordMetric())
                {
                    if (OwnerDescription != null)
                    {
                        return LocalizeString(OwnerDescription.IsFemale, "GameTimeTooltipHeader");
                    }
                    return LocalizeString(isFemale: false, "GameTimeTooltipHeader");
                }
                return string.Empty;
            }
        }

        public override string DaysToWorkTooltip
        {
            get
            {
                if (HasWinLossRecordMetric())
                {
                    string daysEnum = string.Empty;
                    List<DaysOfTheWeek> daysOfWeek = new List<DaysOfTheWeek>(kDaysToPlayGame);
                    daysEnum = ParserFunctions.ParseDayEnumToString(ParserFunctions.ParseListOfDaysToFlagEnum(daysOfWeek));
                    if (OwnerDescription != null)
                    {
                        return LocalizeString(OwnerDescription.IsFemale, "GameTimeTooltipDescription", daysEnum, SimClockUtils.GetText(kGameStartTime), SimClockUtils.GetText(kGameStartTime + kGameLength));
                    }
                    return LocalizeString(isFemale: false, "GameTimeTooltipDescription", daysEnum, SimClockUtils.GetText(kGameStartTime), SimClockUtils.GetText(kGameStartTime + kGameLength));
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Counts days forward to a game day, skipping today once its start time has passed: on
        /// Monday at 17.0 it returns 0, at 19.0 it returns 2 for Wednesday. It ends only if the
        /// tuning lists at least one game day.
        /// </summary>
        public static int DaysUntilNextGame()
        {
            DaysOfTheWeek daysOfTheWeek = SimClock.CurrentDayOfWeek;
            int num = 0;
            while (!IsGameDay(daysOfTheWeek) || (num == 0 && SimClock.HoursPassedOfDay > kGameStartTime))
            {
                daysOfTheWeek = SimClock.DayAfter(daysOfTheWeek);
                num++;
            }
            return num;
        }

        /// <summary>
        /// Clears only the season record; lifetime totals and preparation are untouched.
        /// </summary>
        public void ResetSeasonRecord()
        {
            mWinRecord = 0;
            mLossRecord = 0;
        }

        public static bool IsTodayGameDay()
        {
            return IsGameDay(SimClock.CurrentDayOfWeek);
        }

        /// <summary>
        /// Membership test over the tuned list, comparing single-day values.
        /// </summary>
        public static bool IsGameDay(DaysOfTheWeek checkDay)
        {
            DaysOfTheWeek[] array = kDaysToPlayGame;
            foreach (DaysOfTheWeek daysOfTheWeek in array)
            {
                if (daysOfTheWeek == checkDay)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gates every game-day feature: true only when the current level lists a
        /// MetricWinLossRecord, and false with no current level.
        /// </summary>
        public bool HasWinLossRecordMetric()
        {
            ProSports proSports = this;
            if (proSports != null && proSports.CurLevel != null)
            {
                foreach (PerfMetric metric in proSports.CurLevel.Metrics)
                {
                    if (metric is MetricWinLossRecord)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Season win fraction: 0 before any games, 1 with no losses, else wins over games; 3 wins
        /// and 1 loss give 0.75.
        /// </summary>
        private float WinRecord()
        {
            if (mWinRecord == 0 && mLossRecord == 0)
            {
                return 0f;
            }
            if (mLossRecord == 0)
            {
                return 1f;
            }
            return (float)mWinRecord / (float)(mWinRecord + mLossRecord);
        }

        /// <summary>
        /// Called for Sims the broadcaster reaches; one with no relationship to the broadcasting
        /// Sim, or liking at or below 0, boos when ShouldBoo holds for this career.
        /// </summary>
        public void BooReactionCallback(Sim s, ReactionBroadcaster rb)
        {
            Sim sim = rb.BroadcastingObject as Sim;
            if (sim != null && sim.Occupation is ProSports proSports)
            {
                Relationship relationship = Relationship.Get(s, sim, createIfNone: false);
                if (ShouldBoo() && (relationship == null || relationship.LTR.Liking <= 0f))
                {
                    s.PlayReaction(ReactionTypes.Boo, sim, ReactionSpeed.AfterInteraction);
                }
            }
        }

        /// <summary>
        /// True only once games have been played and the fraction is under the threshold: 1 win in
        /// 4 games gives 0.25, not below the 0.25 default, while 1 in 5 gives 0.2 and draws boos.
        /// </summary>
        public bool ShouldBoo()
        {
            if (WinRecord() < kWinLossRecordForBoo && mWinRecord + mLossRecord != 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Signing needs level 8 by default, and any other autograph type needs level 10.
        /// </summary>
        public override bool CanGiveAutograph(AutographType autographType)
        {
            if (CurLevel == null)
            {
                return false;
            }
            int num = (autographType == AutographType.Sign) ? kWorshipInteractionLevel : kHoldAutographSessionLevel;
            return CurLevel.Level >= num;
        }

        /// <summary>
        /// Only the season counts are written here; lifetime totals, preparation and flags are not
        /// part of this stream.
        /// </summary>
        protected override bool ExportContent(IPropertyStreamWriter writer)
        {
            writer.WriteInt32(kHashWinRecord, mWinRecord);
            writer.WriteInt32(kHashLossRecord, mLossRecord);
            return true;
        }

        /// <summary>
        /// A stream without these keys loads as an empty season, since both reads default to 0.
        /// </summary>
        protected override bool ImportContent(IPropertyStreamReader reader)
        {
            reader.ReadInt32(kHashWinRecord, out mWinRecord, 0);
            reader.ReadInt32(kHashLossRecord, out mLossRecord, 0);
            return true;
        }
    }
}
