/*
 * Implements the Education career, which counts the lectures a sim gives and turns a rolling count
 * into a performance metric. LecturesGivenToday is the shared counter: both the GiveLectures
 * career tone and the GiveLectureInAtRabbitHole interaction raise it. A daily alarm at the level's
 * finish time moves that count into a fixed-length history array and then resets it.
 * MetricLecturesGiven reports the history plus today's count. The alarm is created on startup or
 * on a level change and removed when the sim leaves the job or on cleanup, while the static
 * BeIntrigueing path starts a reaction broadcaster that rewards nearby sims who watch a great
 * lecture.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
using StyledNotification = Sims3.UI.StyledNotification;
using VisualEffect = Sims3.SimIFace.VisualEffect;

namespace Sims3.Gameplay.Careers
{
    public class Education : Career
    {
        [Tunable, TunableComment("Number of days you want to remember the Lectures held per work day. Natural number (1 or above). Initial GPE default: 7.")]
        private static int kWindowForRememberingLectures = 7;
        [TunableComment("Sim hours needed to be in this tone to count it as a valid Lecture for the day. Positive float. Unit: Sim hours. Initial GPE default: 1.5f")]
        [Tunable]
        private static float kSimHoursGiveLecturesWorthwhile = 1.5f;
        [TunableComment("Min mood value to be able to give lecture in School rabbithole. Range: [-100, 100]. Initial GPE Default: 20")]
        [Tunable]
        private static int kMinMoodToGiveLecture = 20;
        [Tunable]
        [TunableComment("Earliest hour to be able to give lecture at highest level. Range: [0, 23]. Units: Sim housrs. Initial GPE Default: 7f")]
        private static float kEarliestTimeToGiveLecture = 7;
        [TunableComment("Latest hour to be able to give lecture at highest level. Range: [0, 23]. Units: Sim housrs. Initial GPE Default: 20f")]
        [Tunable]
        private static float kLatestTimeToGiveLecture = 20;
        [TunableComment("Money paid per Lecture on a rabbithole. Positive int. Initial GPE default: 100.")]
        [Tunable]
        private static int kMoneyForLecture = 100;
        [Tunable]
        [TunableComment("Range: 0-10  The career level at which 'Give Great Lecture' is availible")]
        private static int kGiveGreatLectureLevel = 10;
        [TunableComment("Broadcaster that causes Sims to be intrigued during great lecture (Education).")]
        [Tunable]
        private static ReactionBroadcasterParams kGreatLectureBroadcastParams = new ReactionBroadcasterParams();
        [Tunable]
        [TunableComment("amount to affect STC and LTR when intrigued")]
        private static float kBeIntriguedSTCAndLTRToAdd = 5f;
        [TunableComment("Range: 0-200  The look-at interestingness of looking at someone giving a Great Lecture")]
        [Tunable]
        private static int kWatchGreatLectureLookAtInterestingness = 120;
        public int LecturesGivenToday;
        /// <summary>
        /// One slot per remembered day, with the oldest at index 0 and the newest at the end. Its
        /// length is set from the tunable when the object is built, and the rollover callback and
        /// the metric both index it by that same tunable, so the two must agree.
        /// </summary>
        private int[] mLecturesInLastNDays = new int[Education.kWindowForRememberingLectures];
        /// <summary>
        /// kInvalidHandle means no rollover alarm is scheduled. UpdateLecturesHeldAlarm checks for
        /// it so a second alarm is never added on top of an existing one.
        /// </summary>
        private AlarmHandle mUpdateLecturesHeldHandle = AlarmHandle.kInvalidHandle;

        public static int GiveGreatLectureLevel => Education.kGiveGreatLectureLevel;

        public static int WatchGreatLectureLookAtInterestingness => Education.kWatchGreatLectureLookAtInterestingness;

        public Education() { }

        public Education(XmlDbRow myRow, XmlDbTable levelTable, XmlDbTable eventDataTable)
            : base(myRow, levelTable, eventDataTable) { }

        /// <summary>
        /// SetLevel also adds this topic to the live sim, so the topic is restored after a
        /// promotion as well.
        /// </summary>
        public override void AddUnforgettableActiveTopics()
        {
            ActiveTopic.AddToSim(base.OwnerSim, "Give Great Lecture");
        }

        /// <summary>
        /// Schedules the rollover alarm only when none is held, then lets the base career start up.
        /// </summary>
        public override void OnStartup()
        {
            if (mUpdateLecturesHeldHandle == AlarmHandle.kInvalidHandle)
            {
                UpdateLecturesHeldAlarm();
            }

            base.OnStartup();
        }

        /// <summary>
        /// Re-adds the lecture topic only if the sim is instantiated. It then makes sure an alarm
        /// exists, but an alarm that is already held keeps the finish time of the level it was
        /// created for.
        /// </summary>
        protected override void SetLevel(CareerLevel level)
        {
            base.SetLevel(level);

            if (OwnerDescription.CreatedSim != null)
            {
                ActiveTopic.AddToSim(OwnerDescription.CreatedSim, "Give Great Lecture");
            }

            UpdateLecturesHeldAlarm();
        }

        /// <summary>
        /// Clearing the handle after removal lets a later OnStartup or SetLevel schedule a new
        /// alarm.
        /// </summary>
        protected override void LeaveJobNow(LeaveJobReason reason)
        {
            base.LeaveJobNow(reason);

            if (mUpdateLecturesHeldHandle != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.Global.RemoveAlarm(mUpdateLecturesHeldHandle);
                mUpdateLecturesHeldHandle = AlarmHandle.kInvalidHandle;
            }
        }

        public override void Cleanup()
        {
            base.Cleanup();
            AlarmManager.Global.RemoveAlarm(mUpdateLecturesHeldHandle);
            mUpdateLecturesHeldHandle = AlarmHandle.kInvalidHandle;
        }

        /// <summary>
        /// The alarm fires at the current level's finish time on every day of the week, persists
        /// with saves and is owned by the sim's description.
        /// </summary>
        private void UpdateLecturesHeldAlarm()
        {
            if (mUpdateLecturesHeldHandle == AlarmHandle.kInvalidHandle)
            {
                mUpdateLecturesHeldHandle = AlarmManager.Global.AddAlarmDay(CurLevel.FinishTime(), DaysOfTheWeek.All, LecturesGivenCallback, nameof(Education) + " - Lectures Given Metric", AlarmType.AlwaysPersisted, OwnerDescription);
            }
        }

        /// <summary>
        /// Rolls the window forward by one day. For example, history [a,b,c,d,e,f,g] with 4
        /// lectures today becomes [b,c,d,e,f,g,4], and today's count goes back to 0.
        /// </summary>
        private void LecturesGivenCallback()
        {
            for (int i = 0; i < kWindowForRememberingLectures - 1; i++)
            {
                mLecturesInLastNDays[i] = mLecturesInLastNDays[i + 1];
            }

            // With a window of 0 the array is empty, and this guard stops a write at index -1.
            if (kWindowForRememberingLectures >= 1)
            {
                mLecturesInLastNDays[kWindowForRememberingLectures - 1] = LecturesGivenToday;
            }

            LecturesGivenToday = 0;
        }

        public class GiveLectures : CareerTone
        {
            /// <summary>
            /// The day's count when the tone began, so that only lectures earned during this tone
            /// are compared against its elapsed time.
            /// </summary>
            private int mLecturesHeldBeforeStartOfTone;
            /// <summary>
            /// Sim-hour timestamp of the tone's start, read by OnTimePassed to measure how long the
            /// tone has run.
            /// </summary>
            private float mTimeForStartOfTone;

            public class Definition : CareerToneDefinition
            {

                public Definition(string name) : base(name) { }

                protected override CareerTone CreateToneOverride()
                {
                    return new GiveLectures();
                }

            }

            /// <summary>
            /// The tone is offered only if the base test passes and the current Education level has
            /// a MetricLecturesGiven among its metrics. It is refused if the career is not
            /// Education or has no current level.
            /// </summary>
            public override bool Test(InteractionInstance ii, out StringDelegate reason)
            {
                bool valid = base.Test(ii, out reason);

                bool containsGiveLecturesMetric = false;

                Education education = Career as Education;
                if (education != null && education.CurLevel != null)
                {
                    foreach (PerfMetric metric in education.CurLevel.Metrics)
                    {
                        if (metric is MetricLecturesGiven)
                        {
                            containsGiveLecturesMetric = true;
                            break;
                        }
                    }
                }

                return valid ? containsGiveLecturesMetric : false;
            }

            protected override void BeginCareerTone(InteractionInstance interactionInstance)
            {
                // Both snapshots are taken together, so that elapsed time and lectures credited
                // are measured from the same starting point.
                mTimeForStartOfTone = SimClock.ElapsedTime(TimeUnit.Hours);

                Education education = Career as Education;
                if (education != null)
                {
                    mLecturesHeldBeforeStartOfTone = education.LecturesGivenToday;
                }
            }

            public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
            {
                Education education = Career as Education;
                if (education != null)
                {
                    float totalSimHours = SimClock.ElapsedTime(TimeUnit.Hours) - mTimeForStartOfTone;
                    // Compares the whole worthwhile intervals elapsed with the lectures already
                    // credited in this tone. For example, after 3.2 hours, floor(3.2 / 1.5) = 2;
                    // if only 1 lecture was credited since the start, one more is added.
                    if ((int)Math.Floor(totalSimHours / kSimHoursGiveLecturesWorthwhile) > education.LecturesGivenToday - mLecturesHeldBeforeStartOfTone)
                    {
                        // At most one lecture is added per call, even if several intervals have
                        // passed. Later calls catch up one at a time.
                        education.LecturesGivenToday++;

                        // The lecture is counted even without an instantiated sim, but the event
                        // is sent only when one exists.
                        if (Career.OwnerDescription != null && Career.OwnerDescription.CreatedSim != null)
                        {
                            EventTracker.SendEvent(EventTypeId.kGaveEducationLecture, Career.OwnerDescription.CreatedSim);
                        }
                    }
                }
            }
        }

        public class MetricLecturesGiven : PerfMetric
        {
            public MetricLecturesGiven(XmlDbRow row, int metricNumber) : base(row, metricNumber) { }

            /// <summary>
            /// Adds every history slot and then today's count. For example, history [1,0,2,0,0,1,3]
            /// with 2 today gives 9.
            /// </summary>
            protected override float FindMetricValue(Career career)
            {
                Education education = career as Education;

                int toReturn = 0;
                if (education != null)
                {
                    for (int i = 0; i < kWindowForRememberingLectures; i++)
                    {
                        toReturn += education.mLecturesInLastNDays[i];
                    }
                    toReturn += education.LecturesGivenToday;
                }
                return toReturn;
            }

            public override string MetricTitle(Career career)
            {
                return Localization.LocalizeString("Gameplay/Careers/Metrics:TitleGiveLectures");
            }

            public override string MetricDescription(Career career)
            {
                return Localization.LocalizeString("Gameplay/Careers/Metrics:DescriptionGiveLectures");
            }

        }

        /// <summary>
        /// A timed lecture inside a rabbit hole. On success it credits one lecture, pays the sim
        /// and shows a notice.
        /// </summary>
        public class GiveLectureInAtRabbitHole : RabbitHole.RabbitHoleInteraction<Sim, RabbitHole>
        {
            private const string sLocalizationKey = "Gameplay/Careers/Education/GiveLectureInAtRabbitHole";

            /// <summary>
            /// Shared definition with no fixed Actor, so Test falls back to the metric check.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();
            
            /// <summary>
            /// Builds the key as the class prefix, a colon and the entry name, for example
            /// ".../GiveLectureInAtRabbitHole:MoneyEarned".
            /// </summary>
            private static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, "Gameplay/Careers/Education/GiveLectureInAtRabbitHole" + ":" + name, parameters);
            }

            public override void ConfigureInteraction()
            {
                base.ConfigureInteraction();

                // Converts the 1.5 sim-hour tunable into a 90-minute stage, so one rabbit-hole
                // lecture lasts as long as one lecture earned through the career tone.
                TimedStage educationStage = new TimedStage(GetInteractionName(), kSimHoursGiveLecturesWorthwhile * 60, false, true, true);
                Stages = new List<Stage>(new Stage[] { educationStage });
                ActiveStage = educationStage;
            }

            /// <summary>
            /// Stages and commodity updates start before the loop, and commodity updates end
            /// whether or not it succeeded. Rewards are given only after a successful loop.
            /// </summary>
            protected override bool InRabbitHole()
            {
                StartStages();
                BeginCommodityUpdates();
                bool succeeded = DoLoop(ExitReason.Default);

                if (succeeded)
                {
                    // If the actor's occupation is not Education, nothing is credited or paid, but
                    // the interaction still reports the loop's result.
                    Education edu = Actor.Occupation as Education;
                    if (edu != null)
                    {
                        edu.LecturesGivenToday++;
                        EventTracker.SendEvent(EventTypeId.kGaveEducationLecture, Actor);
                        Actor.ModifyFunds(kMoneyForLecture);
                        // The notice receives the actor and the amount paid as format parameters.
                        Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "MoneyEarned", new object[] { Actor, kMoneyForLecture}), StyledNotification.NotificationStyle.kSimTalking, ObjectGuid.InvalidObjectGuid, Actor.ObjectId);
                    }
                }

                EndCommodityUpdates(succeeded);

                return succeeded;
            }

            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, RabbitHole, GiveLectureInAtRabbitHole>
            {
                /// <summary>
                /// When set, the interaction is limited to this sim. The parameterless constructor
                /// used by Singleton leaves it null.
                /// </summary>
                public Sim Actor;

                public Definition() { }
                public Definition(Sim actor)
                {
                    Actor = actor;
                }

                protected override string GetInteractionName(Sim actor, RabbitHole target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "GiveLecture", new object[0]);
                }

                /// <summary>
                /// Passes only when the sim qualifies for lectures, the clock is inside the allowed
                /// window and the sim's mood is high enough. Each time or mood failure sets a
                /// greyed-out tooltip that explains it.
                /// </summary>
                protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    bool containsGiveLecturesMetric = false;
                    if (Actor != null)
                    {
                        // With a fixed Actor, only the sim's identity and the Education career are
                        // checked, and the level's metrics are not.
                        containsGiveLecturesMetric = a == Actor && a.Occupation != null && a.Occupation.mCareerGuid == OccupationNames.Education;
                    }
                    else
                    {
                        // Without a fixed Actor, the current level must list MetricLecturesGiven.
                        Career curCareer = a.OccupationAsCareer;
                        if (curCareer != null && curCareer.mCareerGuid == OccupationNames.Education)
                        {

                            foreach (PerfMetric metric in curCareer.CurLevel.Metrics)
                            {
                                if (metric is MetricLecturesGiven)
                                {
                                    containsGiveLecturesMetric = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (containsGiveLecturesMetric)
                    {
                        float curTimeOfDay = SimClock.Hours24;
                        // Both ends are inclusive: with the defaults, 20.0 passes and 20.25 fails.
                        if (curTimeOfDay >= kEarliestTimeToGiveLecture && curTimeOfDay <= kLatestTimeToGiveLecture)
                        {
                            // With the default of 20, a mood of exactly 20 is enough.
                            if (a.MoodManager.MoodValue >= kMinMoodToGiveLecture)
                            {
                                return true;
                            }
                            else
                            {
                                // The mood tooltip is reachable only inside the time window, so a
                                // sim who is both outside the window and in a low mood sees the
                                // time message.
                                greyedOutTooltipCallback = delegate
                                {
                                    return LocalizeString(a.IsFemale, "MoodConstraintOnLectures", new object[] { a.SimDescription });
                                };
                            }
                        }
                        else
                        {
                            greyedOutTooltipCallback = delegate
                            {
                                return LocalizeString(a.IsFemale, "NoTimeToGiveLecture", new object[] { a.SimDescription });
                            };

                        }
                    }
                    // Every failing branch ends here, including a sim who does not qualify, and
                    // that case sets no tooltip.
                    return false;
                }
            }
        }

        /// <summary>
        /// Builds a broadcaster around the lecturer with the tunable parameters. The instance is
        /// not stored here.
        /// </summary>
        public static void BeIntrigueing(Sim actor)
        {
                new ReactionBroadcaster(actor, kGreatLectureBroadcastParams, BeIntriguedCallback);

        }

        /// <summary>
        /// Runs once for each sim s that reacts to the broadcast, with rb carrying the lecturer as
        /// the broadcasting object.
        /// </summary>
        private static void BeIntriguedCallback(Sim s, ReactionBroadcaster rb)
        {
            Sim broadcastingSim = rb.BroadcastingObject as Sim;

            if (broadcastingSim != null)
            {
                // The relationship step is skipped if the broadcaster is not a sim or no
                // relationship comes back.
                Relationship relation = Relationship.Get(s, broadcastingSim, true);

                if (relation != null)
                {
                    // Adds the intrigue amount, 5 by default, through the Friendly commodity.
                    relation.UpdateSTCAndLTR(s, broadcastingSim, CommodityTypes.Friendly, kBeIntriguedSTCAndLTRToAdd);
                }
            }

            // The one-shot effect, look-at and buff still apply when the relationship step was
            // skipped.
            VisualEffect effect = VisualEffect.Create("socialPlusFx");
            effect.ParentTo(s, Sim.FXJoints.HatGrip);
            effect.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);

            // Makes the watcher consider looking at the lecturer's head with the tunable
            // interestingness, 120 by default.
            s.LookAtManager.ConsiderReactionLookAt(broadcastingSim, kWatchGreatLectureLookAtInterestingness, LookAtJointFilter.HeadBones);

            // Gives the intrigued buff to s through the child utility, with the great lecture as
            // its origin.
            ChildUtils.AddBuffToParentAndChild(s, BuffNames.IntriguedByGreatLecture, Origin.FromGreatLecture);

        }

        /// <summary>
        /// Reports success without writing any of this class's fields, such as the lecture history.
        /// </summary>
        protected override bool ExportContent(IPropertyStreamWriter writer)
        {
            return true;
        }

        /// <summary>
        /// Reports success without reading anything back into this class's fields.
        /// </summary>
        protected override bool ImportContent(IPropertyStreamReader reader)
        {
            return true;
        }

    }

}
