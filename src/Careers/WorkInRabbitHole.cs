/*
 * Runs a Sim's work shift inside the rabbit hole where their career is located. The Definition's
 * Test gates the shift by career location, work hours and carpool state. ConfigureInteraction
 * caches the career in mCareer, sets the icon, tones and a progress stage, and picks a starting
 * tone from the last tone used or from the Sim's traits. Routing chooses the outfit and walking
 * speed from the hours left before work and records the travel time. InRabbitHole waits for work
 * hours, then brackets a DoLoop that calls WhileWorking through LoopDelegate between StartWorking
 * and FinishWorking, raising events for a cancelled shift or a late stay. Afterwards the Sim may
 * be promoted, NPCs are sent home, and Cleanup removes any beam effects and runs the career's
 * leave-on-exit check.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using static Sims3.SimIFace.Route;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Pools;

namespace Sims3.Gameplay.Careers
{
    public class WorkInRabbitHole : Abstracts.RabbitHole.RabbitHoleInteraction<Sim, Abstracts.RabbitHole>, IPreventSocialization, IAutoGameSpeedRabbitHoleInteraction, ICountsAsWorking
    {
        private const string sLocalizationKey = "Gameplay/Careers/WorkInRabbitHole";
        public static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/Careers/WorkInRabbitHole:" + name, parameters);
        }

        public static int NumSuccess = 0;
        public static int NumFail = 0;

        /// <summary>
        /// Set in ConfigureInteraction. Routing, InRabbitHole, AfterExitingRabbitHole and
        /// LoopDelegate all dereference it, so ConfigureInteraction must have run first. Cleanup
        /// checks it for null.
        /// </summary>
        public Career mCareer;

        /// <summary>
        /// Created only for the Astronomer SpaceExplorer branch; Cleanup stops, disposes and clears
        /// both.
        /// </summary>
        private VisualEffect mDepartureBeam;
        private VisualEffect mArrivalBeam;

        public static readonly InteractionDefinition Singleton = new Definition();
        public class Definition : MetaInteractionDefinition<Sim, Abstracts.RabbitHole, WorkInRabbitHole>
        {
            public Definition()
            {
            }
            /// <summary>
            /// Null for the Singleton, in which case routing reserves no vehicle.
            /// </summary>
            public Vehicle PlayerChosenVehicle = null;
            public Definition(Vehicle playerChosenVehicle)
            {
                PlayerChosenVehicle = playerChosenVehicle;
            }

            protected override string GetInteractionName(Sim actor, Abstracts.RabbitHole target, InteractionObjectPair iop)
            {
                return target.WorkInRabbitHoleName(actor);
            }

            protected override bool Test(Sim a, Abstracts.RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                Career career = a.OccupationAsCareer;
                Abstracts.RabbitHole rabbitHole = target;
                if (career == null)
                {
                    return false;
                }

                // NPC party guests are excluded; selectable Sims are not.
                if (!a.IsSelectable && Party.IsGuestAtAParty(a))
                {
                    return false;
                }
                CareerLocation careerLocation;
                // The same career listed at another building fails the reference comparison.
                if (!rabbitHole.CareerLocations.TryGetValue((ulong)career.Guid, out careerLocation) || career.CareerLoc != careerLocation)
                {
                    return false;
                }
                bool flag = career.IsAllowedToWork() || career.ShouldBeAtWork();
                if (career.SpecialWorkDay)
                {
                    return false;
                }
                if (!flag || career.DayLength == 0f)
                {
                    // Built lazily. A zero-length day takes priority over the closed message with
                    // hours until work.
                    greyedOutTooltipCallback = delegate
                    {
                        if (career.DayLength == 0f)
                        {
                            return WorkInRabbitHole.LocalizeString("ZeroDayLengthError", new object[0]);
                        }
                        return Localization.LocalizeString("Gameplay/Careers/WorkInRabbitHole:Closed", new object[]
						{
							career.GetHoursUntilWorkStringRaw()
						});
                    };
                    return false;
                }
                // The >= comparison also refuses an autonomous start exactly at the carpool
                // threshold.
                if (isAutonomous && a.IsSelectable && career.CurLevel.HasCarpool && career.CarpoolEnabled && career.HoursUntilWork >= Career.kHoursBeforeStartCarpoolArrives)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Stay-late tolerance in hours, compared against maxHours in InRabbitHole.
        /// </summary>
        [Tunable]
        [TunableComment("The number of hours the sim has to work within the overtime shift length to have stayed late.")]
        private static float kStayLateThreshold = 0.5f;

        public static float HoursUntilWorkToRun
        {
            get { return kHoursUntilWorkToRun; }
        }

        public static float HoursUntilWorkToFastWalk
        {
            get { return kHoursUntilWorkToFastWalk; }
        }

        [Tunable]
        [TunableComment("Range: Sim hours.  Description:  Number of hours before work at which if the 'Work' interaction is queued, the Sim will start running.")]
        private static float kHoursUntilWorkToRun = 0.25f;

        [Tunable]
        [TunableComment("Range: Sim hours.  Description:  Number of hours before work at which if the 'Work' interaction is queued, the Sim will start walking fast.")]
        private static float kHoursUntilWorkToFastWalk = 0.5f;



        public bool SocializationAllowed(Sim simA, Sim simB)
        {
            return SocialInteraction.SocializationAllowedCommonTest(simA, simB);
        }

        public string GreyedOutTooltipText(Sim simA, Sim simB)
        {
            string name = "Gameplay/Socializing/SocialInteractionA:CannotSocializeWhileGoingToWork";


            return Localization.LocalizeString(simB.IsFemale, name, new object[]
			{
				simB.SimDescription
			});
        }

        public override bool IsWorkingInCareerInteraction
        {
            get
            {
                return true;
            }
        }

        public ThumbnailKey InteractionIconKey;

        public MotiveDelta mFunMotiveDelta;

        public override string DefaultToneText
        {
            get
            {
                return Sims3.Gameplay.Utilities.Localization.LocalizeString("Ui/Caption/HUD/InteractionQueue/Tones:NeutralText", new object[0]);
            }
        }

        public override string DefaultToneDescription
        {
            get
            {
                return Sims3.Gameplay.Utilities.Localization.LocalizeString("Ui/Caption/HUD/InteractionQueue/Tones:NeutralDescription", new object[0]);
            }
        }

        public override ThumbnailKey GetIconKey()
        {
            return InteractionIconKey;
        }

        public override void ConfigureInteraction()
        {
            mCareer = Actor.OccupationAsCareer;

            // The icon is a medium PNG thumbnail taken from the career's DreamsAndPromisesIcon.
            InteractionIconKey = new ThumbnailKey(ResourceKey.CreatePNGKey(mCareer.DreamsAndPromisesIcon, 0u), ThumbnailSize.Medium);

            // Tones are registered first. LastTone is then restored only when it should still be
            // offered for this career and its Test passes against this interaction.
            mCareer.SetTones(this);
            StringDelegate stringDelegate;
            if (mCareer.LastTone != null && mCareer.LastTone.ShouldAddTone(mCareer) && mCareer.LastTone.Test(this, out stringDelegate))
            {
                CurrentTone = mCareer.LastTone;
            }

            TimeOfDayStage timeOfDayStage;
            // During special work time the stage runs from HourSpecialWorkTimeEnds to 24 and the
            // method returns early, so ActiveStage stays unset and the trait-based tone choice
            // below is skipped.
            if (mCareer.IsSpecialWorkTime)
            {
                timeOfDayStage = new TimeOfDayStage(WorkInRabbitHole.LocalizeString("WorkStage", new object[0]), mCareer.HourSpecialWorkTimeEnds, 24f);

                Stages = new List<Stage>(new Stage[]
			{
				timeOfDayStage
			});
                return;
            }
            else
            {
                // Upper bound for the shift stage: day length plus the allowed early arrival plus
                // overtime. Example: an 8-hour day, 1 early hour and 2 overtime hours give 11.
                float maxTimeLeft = mCareer.DayLength + Career.kNumHoursEarlyCanShowUpForWork + mCareer.OvertimeHours;
                WorkInRabbitHoleStage workInRabbitHoleStage = new WorkInRabbitHoleStage(WorkInRabbitHole.LocalizeString("WorkEndShiftStage", new object[0]), mCareer.CurLevel.FinishTime(), maxTimeLeft, mCareer);
                Stages = new List<Stage>(new Stage[]
			{
				workInRabbitHoleStage
			});
                ActiveStage = workInRabbitHoleStage;
            }

            // A trait tone replaces any restored LastTone. Workaholic is checked before Schmoozer,
            // so a Sim with both starts on the first WorkHardTone found. With no matching tone,
            // CurrentTone stays as set above.
            if (Actor.TraitManager.HasElement(TraitNames.Workaholic))
            {
                foreach (CareerTone tone in mCareer.Tones)
                {
                    if (tone is WorkHardTone)
                    {
                        CurrentTone = tone;
                        break;
                    }
                }

            }
            else if (Actor.TraitManager.HasElement(TraitNames.Schmoozer))
            {
                foreach (CareerTone tone in mCareer.Tones)
                {
                    if (tone is SuckUpToBossTone)
                    {
                        CurrentTone = tone;
                        break;
                    }
                }
            }

        }

        protected override bool RouteNearEntranceAndIntoBuilding(bool canUseCar, RouteMetaType routeMetaType)
        {
            Definition definition = InteractionDefinition as WorkInRabbitHole.Definition;
            if (definition != null && definition.PlayerChosenVehicle != null)
            {
                Actor.SetReservedVehicle(definition.PlayerChosenVehicle);



            }

            // Ensures the occupation outfit exists before the going-to-work clothing change below
            // uses it.
            Actor.Occupation.EnsureSimHasOccupationOutfit();
            // Start time for measuring how long the trip takes.
            DateAndTime currentTime = SimClock.CurrentTime();


            OutfitCategories outfit;
            if (Actor.Posture == Actor.Standing)
            {
                Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToWork);
            }
            else
            {
                if (Actor.LotCurrent != Target.LotCurrent)
                {
                    Actor.GetOutfitForClothingChange(Sim.ClothesChangeReason.GoingToWork, out outfit);
                    Actor.OutfitCategoryToUseForRoutingOffLot = outfit;
                }
            }

            // Run is tested first because its threshold is the smaller one. With the defaults of
            // 0.25 and 0.5: 0.2 hours left gives Run, 0.4 gives FastWalk, 0.6 keeps the normal
            // pace, and a negative value (already late) gives Run.
            if (mCareer.HoursUntilWork <= kHoursUntilWorkToRun)
            {
                RequestWalkStyle(Sim.WalkStyle.Run);
            }
            else if (mCareer.HoursUntilWork <= kHoursUntilWorkToFastWalk)
            {
                RequestWalkStyle(Sim.WalkStyle.FastWalk);
            }

            VisitSituation.OnSimLeavingLot(Actor);


            // The meta type is forced to GoToWork. Only a successful route adds its elapsed hours
            // to the career's travel-time history.
            bool result = base.RouteNearEntranceAndIntoBuilding(canUseCar, RouteMetaType.GoToWork);
            if (result)
            {
                float timeElapsed = SimClock.ElapsedTime(TimeUnit.Hours, currentTime);

                if (mCareer != null)
                {
                    mCareer.UpdateHistoryOfTimeTakeToReachWork(timeElapsed);
                }
            }
            return result;
        }

        protected override bool BeforeEnteringRabbitHole()
        {
            return mCareer.IsAllowedToWork() || !mCareer.IsAllowedToWork() || mCareer.WaitForWork(Actor, Target);
        }

        /// <summary>
        /// Starts true. LoopDelegate clears it the first time the clock reaches the career's start
        /// hour, and refreshes the caption once at that point.
        /// </summary>
        private bool mArrivedToWorkEarly = true;

        public override void Cleanup()
        {
            // Each beam is stopped and disposed before base cleanup, then nulled so a repeated
            // Cleanup skips it.
            if (mDepartureBeam != null)
            {
                mDepartureBeam.Stop();
                mDepartureBeam.Dispose();
                mDepartureBeam = null;
            }
            if (mArrivalBeam != null)
            {
                mArrivalBeam.Stop();
                mArrivalBeam.Dispose();
                mArrivalBeam = null;
            }
            base.Cleanup();
            // Runs after base cleanup, and only when mCareer was set and the Sim still has a
            // career manager.
            if (mCareer != null && Actor.CareerManager != null)
            {
                mCareer.LeaveJobOnExitCheck();
            }
        }

        protected override bool InRabbitHole()
        {
            // Game speed is adjusted here on entry and again in AfterExitingRabbitHole.
            LotManager.SetAutoGameSpeed();
            bool flag = false;

            // Every return path below ends the commodity updates: with false on an early exit, or
            // with the shift result.
            BeginCommodityUpdates();


            // A Sim neither allowed nor expected to work runs no shift and returns false. The
            // After Work topic is still added for a non-academic career.
            if (mCareer.IsAllowedToWork() || mCareer.ShouldBeAtWork())
            {
                if (mCareer is Astronomer && mCareer.CurLevelBranchName == "SpaceExplorer")
                {
                    mDepartureBeam = VisualEffect.Create("ep11StellarTravelUp_main");
                    if (mDepartureBeam != null)
                    {
                        mDepartureBeam.ParentTo(Target, Slot.RootPosition);
                        mDepartureBeam.Start();
                    }
                }
                // Both hoursWorked and maxHours start from this moment, so time spent waiting for
                // the shift counts toward both.
                DateAndTime beforeStart = SimClock.CurrentTime();
                float hours = SimClock.HoursUntil(mCareer.CurLevel.FinishTime());
                float maxHours = hours + mCareer.OvertimeHours;
                // Polls until regular or special work time begins. The loop also stops when
                // WaitForExitReason reports a Default exit reason, which the check below handles.
                while (!Actor.WaitForExitReason(1f, ExitReason.Default))
                {
                    if (mCareer.IsRegularWorkTime())
                    {
                        break;
                    }
                    if (mCareer.IsSpecialWorkTime)
                    {
                        break;
                    }
                }
                // An interrupted wait returns before StartWorking, so FinishWorking never runs
                // without a matching StartWorking.
                if (Actor.HasExitReason(ExitReason.Default))
                {
                    EndCommodityUpdates(false);
                    return false;
                }
                mCareer.StartWorking();
                // DoLoop drives LoopDelegate. A false result sends kWorkCanceled below and becomes
                // this method's return value.
                flag = DoLoop(ExitReason.Default, LoopDelegate, null);

                mCareer.FinishWorking();

                if (!flag)
                {
                    EventTracker.SendEvent(EventTypeId.kWorkCanceled, Actor);
                }

                float hoursWorked = SimClock.ElapsedTime(TimeUnit.Hours, beforeStart);

                // Late stay means working past maxHours or ending within kStayLateThreshold of it.
                // Example: with maxHours 9, working 9.3 or 8.6 hours (difference 0.4) sends the
                // event, but 8.4 hours does not.
                if (hoursWorked > maxHours || Math.Abs(hoursWorked - maxHours) <= kStayLateThreshold)
                {
                    EventTracker.SendEvent(EventTypeId.kCareerOpportunity_StayedLate, Actor);
                }

                // The arrival beam starts only after the shift has run. Cleanup disposes it.
                if (mCareer is Astronomer && mCareer.CurLevelBranchName == "SpaceExplorer")
                {
                    mArrivalBeam = VisualEffect.Create("ep11StellarTravelDown_main");
                    if (mArrivalBeam != null)
                    {
                        mArrivalBeam.ParentTo(Target, Slot.RootPosition);
                        mArrivalBeam.Start();
                    }
                }


            }
            EndCommodityUpdates(flag);
            // The topic goes to every Sim in a non-academic career, whether or not a shift ran,
            // but not after the early return above.
            if (!mCareer.IsAcademicCareer)
            {
                ActiveTopic.AddToSim(Actor, "After Work");
            }

            return flag;
        }

        protected override bool AfterExitingRabbitHole()
        {
            // The promotion check runs only when the exit reason matches Finished or
            // StageComplete.
            if (Actor.HasExitReason(ExitReason.Finished | ExitReason.StageComplete))
            {
                mCareer.PromoteIfShould();
            }
            // NPCs are sent home unless their next queued interaction is WaitForSim, which keeps
            // that pending wait in place.
            if (Actor.IsNPC && !(Actor.InteractionQueue.GetNextInteraction() is WaitForSim))
            {
                Sim.MakeSimGoHome(Actor, false);
            }

            LotManager.SetAutoGameSpeed();
            return base.AfterExitingRabbitHole();
        }

        /// <summary>
        /// Called by DoLoop on each iteration. Once the clock's hour reaches StartTime the caption
        /// flag flips; after that only WhileWorking runs.
        /// </summary>
        protected void LoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
        {
            if (mArrivedToWorkEarly)
            {
                if (SimClock.CurrentTime().Hour >= mCareer.StartTime)
                {
                    UpdateCaption = true;
                    mArrivedToWorkEarly = false;
                }
            }
            mCareer.WhileWorking();
        }
    }
}
