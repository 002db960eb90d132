using System;
using System.Collections.Generic;

using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ChildAndTeenUpdates;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.Core;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.CAS;

namespace Sims3.Gameplay.Careers
{
    /// <summary>
    /// Attending school inside a rabbit hole: the school day, then either detention or an
    /// after-school activity, then NPCs are sent home and bad grades are punished.
    /// </summary>
    public class GoToSchoolInRabbitHole : RabbitHole.RabbitHoleInteraction<Sim, RabbitHole>, IAutoGameSpeedRabbitHoleInteraction, ICountsAsWorking, IPreventSocialization
    {
        public override bool IsWorkingInCareerInteraction
        {
            get { return true; }
        }

        /// <summary>
        /// Must be positive; it sets how often the after-school activity loop gives liking to
        /// classmates.
        /// </summary>
        [Tunable, TunableComment("Positive float.  The number of sim minutes between LTR updates.")]
        private static float kSimMinutesBetweenLTRUpdates = 20.0f;

        [Tunable, TunableComment("Positive float.  The amount of LTR liking increase between the active household sim in the afterschool activity and the other children/teens.")]
        private static float kAfterschoolActivityLTRLikingDelta = 1.0f;

        public MotiveDelta mFunMotiveDelta;

        private bool mParticipatedInAfterschoolActivity = false;

        /// <summary>
        /// Cleared in the first loop tick at or after the school start hour, which also refreshes
        /// the caption.
        /// </summary>
        private bool mArrivedToSchoolEarly = true;

        private DateAndTime mLastLTRUpdateDateAndTime = DateAndTime.Invalid;

        private Homework mHomework = null;
        private float mHomeworkCompletionRate = 0f;

        public override string DefaultToneText
        {
            get { return Localization.LocalizeString("Gameplay/Careers/School/Tones:NeutralText"); }
        }

        public override string DefaultToneDescription
        {
            get { return Localization.LocalizeString("Gameplay/Careers/School/Tones:NeutralDescription"); }
        }

        public override void ConfigureInteraction()
        {
            // School must not be null here; Definition.Test makes sure of that.
            Career school = Actor.School;
            school.SetTones(this);

            // If our last tone was in the current available tones, set it
            // as our initial tone.
            StringDelegate greyedOutTooltipCallback;
            // The last tone is reused only if it is still offered and still passes its test.
            if ((school.LastTone != null) &&
                (school.LastTone.ShouldAddTone(school) &&
                (school.LastTone.Test(this, out greyedOutTooltipCallback))))
            {
                CurrentTone = school.LastTone;
            }

            // Schmoozers always start on the suck-up tone, even when a previous tone was restored.
            if (Actor.TraitManager.HasElement(TraitNames.Schmoozer))
            {
                foreach (CareerTone schoolTone in school.Tones)
                {
                    if (schoolTone is SuckUpToBossTone)
                    {
                        CurrentTone = schoolTone;
                        break;
                    }
                }
            }

            // The maximum stage length allows for arriving early and for a possible detention, so
            // a stage made while the day is running is not wrongly marked complete.
            float dayLength = school.DayLength + Career.kNumHoursEarlyCanShowUpForWork + Actor.School.SchoolTuning.DetentionLengthInHours;

            // This interaction is about working in a Rabbit Hole.  All the work stages use this same wait stage.  It has  a duration until the end of this work day, even though that might
            // be different for each stage, because it is buggy to mix types.
            WorkInRabbitHoleStage stage = new WorkInRabbitHoleStage(Localization.LocalizeString(Actor.IsFemale, "Gameplay/Careers/WorkInRabbitHole:SchoolAttend"), school.CurLevel.FinishTime(), dayLength, school);
            Stages = new List<Stage>() { stage };
            ActiveStage = stage;
        }

        public override void Cleanup()
        {
            // If this sim is enrolled in a boarding school, we need to make them leave that school when
            // they are done "going" to school.  The player needs to be able to enroll them in a different
            // school the next morning.
            if (Actor.SimDescription.IsEnrolledInBoardingSchool())
            {
                Actor.School.LeaveJob(false, Career.LeaveJobReason.kJobBecameInvalid);
            }

            base.Cleanup();
        }

        /// <summary>
        /// With the expansion missing, always returns null and sets the flag to false. An activity
        /// whose recital is already done counts as no activity, but it is still returned.
        /// </summary>
        private AfterschoolActivity GetAfterschoolActivity(Sim actor, School school, ISchoolRabbitHole schoolRabbitHole, ref bool hasAfterschoolActivity)
        {
            if (GameUtils.IsInstalled(ProductVersion.EP4))
            {
                // Set up the afterschool activity.  Does this sim have one?
                AfterschoolActivity afterschoolActivity = AfterschoolActivity.GetAfterschoolActivityForToday(actor);
                hasAfterschoolActivity = (afterschoolActivity != null && !AfterschoolActivity.HasCompletedRecitalForType(school, afterschoolActivity.CurrentActivityType));

                if (hasAfterschoolActivity)
                {
                    // Only ever set to true here; it is cleared after a real activity ends.
                    schoolRabbitHole.HasAfterschoolActivityToday = true;
                }
                return afterschoolActivity;
            }

            hasAfterschoolActivity = false;
            return null;
        }

        protected override bool RouteNearEntranceAndIntoBuilding(bool canUseCar, Route.RouteMetaType routeMetaType)
        {
            Definition definition = InteractionDefinition as Definition;
            if (definition != null && definition.PlayerChosenVehicle != null)
            {
                Actor.SetReservedVehicle(definition.PlayerChosenVehicle);
            }

            // A standing sim changes clothes on the spot; otherwise, when leaving the lot, the
            // school outfit is saved for routing off the lot.
            if (Actor.Posture == Actor.Standing)
            {
                Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToSchool);
            }
            else if (Actor.LotCurrent != Target.LotCurrent)
            {
                OutfitCategories ignored;
                Actor.GetOutfitForClothingChange(Sim.ClothesChangeReason.GoingToSchool, out ignored);
                Actor.OutfitCategoryToUseForRoutingOffLot = ignored;
            }

            VisitSituation.OnSimLeavingLot(Actor);

            return base.RouteNearEntranceAndIntoBuilding(canUseCar, routeMetaType);
        }

        protected override bool BeforeEnteringRabbitHole()
        {
            Career school = Actor.School;
            return (school.IsAllowedToWork() || !school.IsAllowedToWork() || school.WaitForWork(Actor, Target));
        }

        protected override bool InRabbitHole()
        {
            // The time-of-day stages rely on auto game speed being set while the sim is inside.
            LotManager.SetAutoGameSpeed();
            CancellableByPlayer = false;

            bool normalExit = false;

            BeginCommodityUpdates();

            School school = Actor.School;
            // Outside school hours nothing runs and the interaction ends with normalExit false.
            if (school.IsAllowedToWork()) 
            {
                // Named this variable to anticipate code in the future calculating the probability of doing additional
                // Afterschooled things.
                bool hasAfterschoolActivity = false;
                ISchoolRabbitHole schoolRabbitHole = Target as ISchoolRabbitHole;
                AfterschoolActivity afterschoolActivity = GetAfterschoolActivity(Actor, school, schoolRabbitHole, ref hasAfterschoolActivity);

                school.StartWorking();
                // Returns when the school-day stage completes.
                normalExit = DoLoop(ExitReason.StageComplete, LoopDelegate, null);
                
                // Asked again after the school day, since the activity or its recital state may
                // have changed in the meantime.
                afterschoolActivity = GetAfterschoolActivity(Actor, school, schoolRabbitHole, ref hasAfterschoolActivity);

                bool isOnFieldTrip = (FieldTripSituation.GetFieldTripSituation(Actor) != null);

                // Read before the status changes to InDetention; the same flag later keeps
                // after-school activities from running.
                bool hasDetention = (Actor.School.CurentDetentionStatus == School.DetentionStatus.HasDetention);
                float workDayRemainingInHours;
                TimeOfDayStage stage;
                // A field trip skips detention, and the status stays HasDetention.
                if (hasDetention && !isOnFieldTrip)
                {
                    school.CurentDetentionStatus = School.DetentionStatus.InDetention;
                    workDayRemainingInHours = school.DayLength + Career.kNumHoursEarlyCanShowUpForWork + school.SchoolTuning.DetentionLengthInHours;

                    // Detention ends DetentionLengthInHours after the normal finish time.
                    stage = new TimeOfDayStage(Localization.LocalizeString(Actor.IsFemale, "Gameplay/Careers/WorkInRabbitHole:SchoolDetention"), school.CurLevel.FinishTime() + school.SchoolTuning.DetentionLengthInHours, workDayRemainingInHours);
                    Stages = new List<Stage>() { stage };
                    ActiveStage = stage;

                    school.SetTones(this);

                    // The StageComplete exit reason left over from the school-day loop has to be
                    // removed, or this loop would end at once.
                    Actor.RemoveExitReason(ExitReason.StageComplete);
                    normalExit = DoLoop(ExitReason.StageComplete, LoopDelegate, null);

                    // The buff is added even when the detention loop is cut short.
                    Actor.BuffManager.AddElement(BuffNames.Detention, Origin.FromSchool);
                }

                // Only run these if no detention and we aren't on a field trip.
                bool runAfterschoolActivity = false;
                bool doAdHocAfterschoolActivity = false;
                if (!isOnFieldTrip && !hasDetention)
                {
                    // If I was already doing an afterschool activity, keep doing that.
                    if (hasAfterschoolActivity)
                    {
                        runAfterschoolActivity = true;
                    }
                    // If I wasn't in an afterschool activity, and this is a non-household sim in a school that has activities, flip to see if this sim will join one.
                    else if (!Actor.IsInActiveHousehold && schoolRabbitHole.HasAfterschoolActivityToday)
                    {
                        // Only NPCs join without a scheduled activity, with a 50% chance; the flag
                        // is set even when the flip fails, but only runAfterschoolActivity decides
                        // whether anything runs.
                        runAfterschoolActivity = RandomUtil.CoinFlip();
                        doAdHocAfterschoolActivity = true;
                    }
                }

                if (runAfterschoolActivity)
                {
                    mParticipatedInAfterschoolActivity = true;
                    
                    // An ad-hoc join is always labelled as art club; a real activity is never null
                    // here because hasAfterschoolActivity implies it.
                    String activityName = (doAdHocAfterschoolActivity ? AfterschoolActivityType.ArtClub.ToString() : afterschoolActivity.CurrentActivityType.ToString());
                    workDayRemainingInHours = school.DayLength + Career.kNumHoursEarlyCanShowUpForWork + AfterschoolActivity.kAfterschoolActivityLength;
                    stage = new TimeOfDayStage(Localization.LocalizeString(Actor.IsFemale, "Gameplay/Careers/AfterschoolActivity:" + activityName), school.CurLevel.FinishTime() + AfterschoolActivity.kAfterschoolActivityLength, workDayRemainingInHours);
                    Stages = new List<Stage>() { stage };
                    ActiveStage = stage;

                    // While doing the after-school activity, we can't socialize with anyone.
                    SetAvailableTones(null);

                    Actor.RemoveExitReason(ExitReason.StageComplete);

                    // Only start skill gain if this is not an ad hoc training
                    if (!doAdHocAfterschoolActivity)
                    {
                        afterschoolActivity.StartSkillGainForActivity(Actor);
                        afterschoolActivity.StartAmbientSounds(Actor, Target);

                        // Are we doing homework?
                        if (afterschoolActivity.CurrentActivityType == AfterschoolActivityType.StudyClub)
                        {
                            // Add homework if we don't have any.
                            school.AddHomeworkToStudent(false);
                            // The homework is reset to zero so the club session always runs a full
                            // assignment; the rate is computed once and used on every tick.
                            mHomework = school.OwnersHomework;
                            if (mHomework != null)
                            {
                                school.DidHomeworkInStudyClubToday = true;
                                mHomework.PercentComplete = 0;
                                mHomeworkCompletionRate = mHomework.GetCompletionRate(Actor, false, true);
                            }
                        }

                        // Only send events for real afterschool activities, not ad-hoc ones.
                        mLastLTRUpdateDateAndTime = SimClock.CurrentTime();

                        // The SkillManager's skill gain is stopped by hand after this loop, since
                        // nothing stops it automatically.
                        normalExit = DoLoop(ExitReason.StageComplete, AfterschoolActivityLoopDelegate, mCurrentStateMachine);

                        Target.ClearAmbientSounds(Target);
                        Target.AddAmbientSound("rhole_school_oneshot");

                        foreach (SkillNames skillName in afterschoolActivity.ActivitySkillNameList)
                        {
                            // We need to manually stop the skill gain because we can't use
                            // an stc file since we need a looping loop and there's no "oneShot"
                            // loop type for an stc file.  We cannot do "SkillManager.Skill.StartActivity",
                            // because that screws up the interactions the Sim does after this.  Since this
                            // is a work interaction, the necessary #s are all 2DUP'ed in the exit conditions
                            // anyways
                            Actor.SkillManager.StopSkillGain(skillName);
                        }
                        schoolRabbitHole.HasAfterschoolActivityToday = false;

                        // check to see if we have previously produced a painting
                        if (afterschoolActivity.CurrentActivityType == AfterschoolActivityType.ArtClub)
                        {
                            afterschoolActivity.CheckForNewPainting(Actor);
                        }

                    }
                    else
                    {
                        normalExit = DoLoop(ExitReason.StageComplete);
                    }
                }

                // Very important to clean this up.
                school.FinishWorking();
            }

            EndCommodityUpdates(normalExit);

            return normalExit;
        }

        protected override bool AfterExitingRabbitHole()
        {
            School school = Actor.School;

            // NPCs go home unless they are bringing or visiting a sim, on a field trip, or at
            // daycare; player sims go home only after an after-school activity.
            bool isNPC = Actor.IsNPC;
            if (isNPC)
            {
                // potentially we want to send these guys home.
                if ((school.SimToBringOver == null) && 
                    (school.SimToVisit == null) && 
                    (FieldTripSituation.GetFieldTripSituation(Actor) == null) &&
                    (DaycareSituation.GetDaycareSituationForChild(Actor) == null))
                {
                    Sim.MakeSimGoHome(Actor, false);
                }
            }
            else if (mParticipatedInAfterschoolActivity)
            {
                // if I did an afterschool activity, go straight home.
                Sim.MakeSimGoHome(Actor, false);
            }

            if (!isNPC)
            {
                AfterschoolActivity.CheckForSpecialEvent(Actor);
            }

            School.Grade grade = school.CurrentGrade();
            switch (grade)
            {
                // D and F both count as bad grades.
                case School.Grade.D:
                case School.Grade.F:
                    // Deviant Behavior.
                    // Sim got a bad grade, so put "Poor Results" negative situation on him.
                    Punishment.ApplyDeviantBehaviorToSim(Actor, Punishment.DeviantBehaviorType.BadGrades);
                    break;
            }
            LotManager.SetAutoGameSpeed();

            return base.AfterExitingRabbitHole();
        }

        #region Loops
        protected void LoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
        {
            // This block of code is to deal with the child going to school so early that it doesn't start yet (before being late).
            if (mArrivedToSchoolEarly)
            {
                if (SimClock.CurrentTime().Hour >= Actor.School.StartTime)
                {
                    UpdateCaption = true;
                    mArrivedToSchoolEarly = false;
                }
            }

            Actor.School.WhileWorking();
        }

        private void AfterschoolActivityLoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
        {
            School school = Actor.School;
            // When no update has happened yet, the time is measured from the invalid starting
            // value.
            float minutesSinceLastLTRUpdate = SimClock.ElapsedTime(TimeUnit.Minutes, mLastLTRUpdateDateAndTime);
            
            // For example, with the 20-minute default, a sim three hours into an activity gives
            // liking about nine times.
            if (minutesSinceLastLTRUpdate >= kSimMinutesBetweenLTRUpdates)
            {
                mLastLTRUpdateDateAndTime = SimClock.CurrentTime();

                RabbitHole rabbitHole = Actor.RabbitHoleCurrent;
                
                // send LTR events out to nearby coworkers
                foreach (SimDescription simToLike in school.Coworkers)
                {
                    Sim simCreated = simToLike.CreatedSim;
                    // Liking is given only to classmates who are in the same rabbit hole.
                    if (simCreated != null && rabbitHole == simCreated.RabbitHoleCurrent)
                    {
                        LongTermRelationship.UpdateLiking(Actor.SimDescription, simToLike, kAfterschoolActivityLTRLikingDelta);
                    }
                }
            }

            // Do Study Club homework if necessary
            if (mHomework != null && !mHomework.IsComplete())
            {
                EventTracker.SendEvent(new HomeworkEvent(EventTypeId.kDidHomework, Actor, null, mHomework));
                mHomework.UpdateProgress(Actor, mHomeworkCompletionRate, loopData.mDeltaTime);

                // The absolving action applies only when the finished homework belongs to the
                // actor.
                if (mHomework.IsComplete() && mHomework.IsSimsHomework(Actor))
                {
                    Punishment.ApplyAbsolvingActionToSim(Actor, Punishment.AbsolvingActionType.DoingHomework);
                }
            }

        }
        #endregion

        #region IPreventSocialization Members

        public bool SocializationAllowed(Sim simA, Sim simB)
        {
            // While the sim is at school, only selectable sims can socialize with them.
            return simB.IsSelectable;
        }

        public string GreyedOutTooltipText(Sim simA, Sim simB)
        {
            string loc = "Gameplay/Socializing/SocialInteractionA:CannotSocializeAtSchool";
            return Localization.LocalizeString(simB.IsFemale, loc, new object[] { simB });
        }

        #endregion

        public static readonly InteractionDefinition Singleton = new Definition();

        internal sealed class Definition : InteractionDefinition<Sim, RabbitHole, GoToSchoolInRabbitHole>
        {
            // This implies that we only have one instance, because we can only track one player chosen vehicle.
            public Vehicle PlayerChosenVehicle = null;

            public Definition()
            {
            }

            public Definition(Vehicle playerChosenVehicle)
            {
                PlayerChosenVehicle = playerChosenVehicle;
            }

            protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                School school = a.School;
                if (school == null)
                {
                    return false;
                }

                if (!a.IsSelectable)
                {
                    if (Party.IsGuestAtAParty(a))
                    {
                        return false;
                    }
                }

                if (a.Service != null)
                {
                    return false;
                }

                bool scheduledShift = school.IsAllowedToWork();

                CareerLocation location;
                // The target must host this school's location and that location must be the one
                // the school currently uses.
                if (!target.CareerLocations.TryGetValue((ulong)school.Guid, out location) || school.CareerLoc != location)
                {
                    return false;
                }

                if (a.School.IsHavingSickDay)
                {
                    greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Gameplay/Excel/Notifications/Notifications:CallInSickApprovedTNS"));
                    return false;
                }

                // A zero-length day counts as closed. The tooltip is built when it is shown, so it
                // can say whether an after-school activity is running at that time.
                if (!scheduledShift || (school.DayLength == 0))
                {
                    greyedOutTooltipCallback = delegate
                    {
                        float hour = school.FinishTime;
                        bool currentlyAtAfterSchoolActivity = SimClock.IsTimeBetweenTimes(hour, hour + AfterschoolActivity.kAfterschoolActivityLength);
                        if (currentlyAtAfterSchoolActivity && AfterschoolActivity.HasAfterschoolActivityOnDays(a, SimClock.CurrentDayOfWeek))
                        {
                            return Localization.LocalizeString(a.IsFemale, "Gameplay/Careers/WorkInRabbitHole:SchoolClosedAfterschoolActivity");
                        }

                        return Localization.LocalizeString(a.IsFemale, "Gameplay/Careers/WorkInRabbitHole:SchoolClosed");
                    };
                    return false;
                }
                return true;
            }
        }
    }
}
