/*
 * Runs a situation in which an NPC-driven car collects a student Sim from home for boarding
 * school. The constructor makes the student a participant and enters CreateCarAndRoute, whose Init
 * spawns the car, gives its driver a role and forces the driver into GoToStudentsLot. That
 * interaction drives to the student's home lot, queues GetInCar on the student and loops until the
 * car holds more than one passenger, then drives off toward the farthest lot. GetInCar seats the
 * student, shows a departure notice and has nearby Sims react, and the state's completion or
 * failure callback settles the student's school status before exiting. Car is the shared state
 * that both interactions read and that Dispose destroys.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Vehicles;
using static Sims3.Gameplay.Services.PoliceSituation;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.ChildAndTeenUpdates
{
    public class BoardingSchoolPickUpSituation : RootSituation
    {
        #region fields
        /// <summary>
        /// The Sim being collected; GoToStudentsLot and the state callbacks read it through the
        /// situation.
        /// </summary>
        public Sim Student;
        /// <summary>
        /// Set by CreateCarAndRoute.Init and stays null if car creation fails; both interactions
        /// read it, and Dispose destroys it.
        /// </summary>
        public CarNpcWithNpcDriver Car;
        /// <summary>
        /// Supplies the car type used when the pickup car is spawned.
        /// </summary>
        public BoardingSchool.BoardingSchoolData BSD;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialize all parameters include the states
        /// </summary>
        /// <param name="lot">Residental lot</param>
        /// <param name="student">Sim of student</param>
        private BoardingSchoolPickUpSituation(Lot lot, Sim student, BoardingSchool.BoardingSchoolData bsd)
            : base(lot)
        {
            // Assigning the role makes the student a participant of this situation before the
            // first state starts.
            student.AssignRole(this);
            Student = student;
            BSD = bsd;
            // 1st state: Create car
            SetState(new CreateCarAndRoute(this));
        }
        /// <summary>
        /// Default constructor
        /// </summary>
        private BoardingSchoolPickUpSituation() { }
        #endregion

        #region BasicMethods
        /// <summary>
        /// Add this kind of situation to situation manager
        /// </summary>
        /// <param name="lot">Residental lot</param>
        /// <param name="student">Sim of student</param>
        public static BoardingSchoolPickUpSituation Create(Lot lot, Sim student, BoardingSchool.BoardingSchoolData bsd)
        {
            // The constructor already enters the first state, so the caller needs no further call
            // to start the pickup.
            return new BoardingSchoolPickUpSituation(lot, student, bsd);
        }
        /// <summary>
        /// Behavior for when Sim is removed off this situation
        /// </summary>
        /// <param name="participant">Sim will be removed.</param>
        protected override void OnParticipantDeleted(Sim participant)
        {
            // Exits when no car has been created yet or when the deleted participant is the
            // driver; deleting the student while a car exists does not exit here.
            if ((Car == null) || participant == Car.Driver)
            {
                Exit();
            }
        }
        /// <summary>
        /// Delete car while disposing than call base.
        /// </summary>
        public override void Dispose()
        {
            // The field is nulled after destroying the car, so a second Dispose skips the destroy.
            if (Car != null)
            {
                Car.Destroy();
                Car = null;
            }
            base.Dispose();
        }
        #endregion

        /// <summary>
        /// The driver's interaction. Run and LoopDel read the situation from the Definition, so
        /// they rely on an instance built with the situation-taking constructor, as
        /// CreateCarAndRoute.Init does, and not on the parameterless Singleton.
        /// </summary>
        public sealed class GoToStudentsLot : Interaction<Sim, IGameObject>
        {
            public sealed class Definition : InteractionDefinition<Sim, IGameObject, GoToStudentsLot>
            {
                public BoardingSchoolPickUpSituation pickUpSituation;
                public Definition()
                {
                }
                public Definition(BoardingSchoolPickUpSituation situation)
                {
                    pickUpSituation = situation;
                }
                protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
                {
                    return Localization.LocalizeGenderString("Gameplay/ChildAndTeenUpdates/BoardingSchool:PickUpStudentInteractionName", new object[] { a, a });
                }

                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            private CarNpcWithNpcDriver mCar;

            private Sim mStudent;

            /// <summary>
            /// Called on each DoLoop iteration in Run. It ends the loop once the car holds more
            /// than one passenger or the student is gone; otherwise it re-queues GetInCar if the
            /// student's queue has lost it, and ends the loop if the queue refuses it.
            /// </summary>
            private void LoopDel(StateMachineClient smc, InteractionInstance.LoopData ld)
            {
                if (mCar.Passengers.Length > 1 || mStudent == null || mStudent.HasBeenDestroyed)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }
                else if (!mStudent.InteractionQueue.HasInteractionOfType(GetInCar.Singleton))
                {
                    Definition definition = InteractionDefinition as Definition;
                    GetInCar.Definition interaction = new GetInCar.Definition(definition.pickUpSituation);
                    InteractionInstance instance = interaction.CreateInstance(mStudent, mStudent, new InteractionPriority(InteractionPriorityLevel.MaxDeath), false, false);
                    if (!mStudent.InteractionQueue.Add(instance))
                    {
                        Actor.AddExitReason(ExitReason.Finished);
                    }
                }
            }
            /// <summary>
            /// Find and drive to the student's lot, and then send another interaction to pick up the Sim.
            /// </summary>
            protected override bool Run()
            {
                Definition definition = InteractionDefinition as Definition;
                mCar = definition.pickUpSituation.Car;
                mStudent = definition.pickUpSituation.Student;
                Lot studentHome = mStudent.LotHome;
                // Fails the interaction when there is no car or the drive to the student's home
                // does not succeed within the 10 limit passed here.
                if ((mCar == null) || !CarNpcManager.Singleton.DriveToLotInServiceCarWithinTime(mCar, mCar.Driver, studentHome, 10f, true))
                {
                    return false;
                }
                // A student who is no longer a child or teen is not picked up: the school's cost
                // is credited back with a notice naming the school and amount, the school type is
                // cleared whether or not its data was found, and the interaction fails.
                if ((!mStudent.SimDescription.Child) && (!mStudent.SimDescription.Teen))
                {                  
                    BoardingSchool.BoardingSchoolData result;
                    if (BoardingSchool.BoardingSchoolData.sBoardingSchoolDataList.TryGetValue(mStudent.SimDescription.BoardingSchool.CurrentSchoolType, out result))//use to get cost charged for that school
                    {
                        mStudent.ModifyFunds(result.Cost);
                        string name = Localization.LocalizeString(result.SchoolNameKey, new object[0]);
                        mStudent.ShowTNSIfSelectable(Localization.LocalizeGenderString("Gameplay/ChildAndTeenUpdates/BoardingSchool:AgeNotValidTNS", new object[] { mStudent, mStudent, name, result.Cost }), StyledNotification.NotificationStyle.kSystemMessage, ObjectGuid.InvalidObjectGuid, mStudent.ObjectId);
                    }
                    mStudent.SimDescription.BoardingSchool.CurrentSchoolType = BoardingSchool.BoardingSchoolTypes.None;
                    return false;
                }
                // First GetInCar request; LoopDel queues it again if it later drops from the
                // student's queue.
                Definition definition2 = InteractionDefinition as Definition;
                GetInCar.Definition definition3 = new GetInCar.Definition(definition2.pickUpSituation);
                InteractionInstance instance = definition3.CreateInstance(mStudent, mStudent, new InteractionPriority(InteractionPriorityLevel.MaxDeath), false, false);
                if (!mStudent.InteractionQueue.Add(instance))
                {
                    return false;
                }
                // DoLoop returns true when the loop ended normally; the Finished reasons added by
                // LoopDel or by GetInCar on the driver are cleared before the car drives away.
                bool flag = DoLoop(ExitReason.Default, LoopDel, mCurrentStateMachine);
                if (flag)
                {
                    Actor.ClearExitReasons();
                    // Departs toward the lot farthest from the student's home.
                    CarNpcManager.Singleton.DriveToLotInCar(mCar, mCar.Driver, LotManager.GetFarthestLot(studentHome), false);
                }
                return flag;
            }
        }
        /// <summary>
        /// The student's interaction: shows a leaving notice, starts a reaction broadcaster, boards
        /// the car and then signals the driver to stop looping.
        /// </summary>
        public sealed class GetInCar : Interaction<Sim, IGameObject>
        {
            [TunableComment("Broadcaster for reacting to the Sim leaving for boarding school.")]
            [Tunable]
            private static ReactionBroadcasterParams kLeaveForSchoolBroadcasterParams = new ReactionBroadcasterParams();

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Created in Run and disposed in Cleanup so the reactions stop when the interaction
            /// ends.
            /// </summary>
            private ReactionBroadcaster mLeaveForSchoolBroadcaster;
            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, IGameObject, GetInCar>
            {
                public BoardingSchoolPickUpSituation pickUpSituation;
                public Definition()
                {
                }
                public Definition(BoardingSchoolPickUpSituation situation)
                {
                    pickUpSituation = situation;
                }
                protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
                {
                    return Localization.LocalizeGenderString("Gameplay/ChildAndTeenUpdates/BoardingSchool:GetInCarInteractionName", new object[] { a, a });
                }
                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            public override void Cleanup()
            {
                if (mLeaveForSchoolBroadcaster != null)
                {
                    mLeaveForSchoolBroadcaster.Dispose();
                }
                base.Cleanup();
            }

            /// <summary>
            /// Sims entering the broadcaster's range react to the student: a female Sim whose
            /// genealogy lists the student among her children cries, and any other Sim waves, so a
            /// father waves.
            /// </summary>
            private void OnEnterCallback(Sim s, ReactionBroadcaster rb)
            {
                Sim broadcastingObject = rb.BroadcastingObject as Sim;
                if (s.Genealogy.Children.Contains(broadcastingObject.Genealogy) && s.SimDescription.IsFemale)
                {
                    s.PlayReaction(ReactionTypes.Cry, broadcastingObject, ReactionSpeed.NowOrLater);
                }
                else
                {
                    s.PlayReaction(ReactionTypes.Wave, broadcastingObject, ReactionSpeed.NowOrLater);
                }
            }

            protected override bool Run()
            {
                Definition definition = InteractionDefinition as Definition;
                CarNpcWithNpcDriver pickUpCar = definition.pickUpSituation.Car;
                BoardingSchool.BoardingSchoolData result;
                if(BoardingSchool.BoardingSchoolData.sBoardingSchoolDataList.TryGetValue(Actor.SimDescription.BoardingSchool.CurrentSchoolType, out result))
                {
                    Actor.ShowTNSIfSelectable(Localization.LocalizeGenderString("Gameplay/ChildAndTeenUpdates/BoardingSchool:LeavingForSchoolTNS", new object[] { Actor,Actor,Localization.LocalizeString(result.SchoolNameKey, new object[0])}), StyledNotification.NotificationStyle.kGameMessageNegative, Actor.ObjectId);
                }
                mLeaveForSchoolBroadcaster = new ReactionBroadcaster(Actor, kLeaveForSchoolBroadcasterParams, OnEnterCallback);
                // If routing into the car fails, the student is placed in it directly so the
                // pickup still proceeds.
                if (!pickUpCar.RouteToAndGetIn(Actor, false))
                {
                    pickUpCar.PutInPassenger(Actor);
                }
                // A Wait continuation keeps the student occupied in the car; only when it is
                // pushed does the driver get Finished, which ends the driver's loop in
                // GoToStudentsLot.
                InteractionInstance instance2 = Wait.Singleton.CreateInstance(Actor, Actor, new InteractionPriority(InteractionPriorityLevel.MaxDeath), false, false);
                if (Actor.InteractionQueue.PushAsContinuation(instance2, true))
                {
                    pickUpCar.Driver.AddExitReason(ExitReason.Finished);
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// The situation's first state: it spawns the car and hands control to the driver's
        /// interaction, then ends the situation from whichever callback fires.
        /// </summary>
        private class CreateCarAndRoute : ChildSituation<BoardingSchoolPickUpSituation>
        {
            #region Cinstructors
            /// <summary>
            /// Default constructor
            /// </summary>
            protected CreateCarAndRoute()
            {
            }
            /// <summary>
            /// Add dependent state onto parent's
            /// </summary>
            /// <param name="parent">BoardingSchoolPickUpSituation</param>
            public CreateCarAndRoute(BoardingSchoolPickUpSituation parent)
                : base(parent)
            {
            }
            #endregion
            #region Methods
            /// <summary>
            /// The beginning of this state. Create car, assign driver as role for parent and force driver do GoToStudentsLot interaction
            /// </summary>
            /// <param name="parent"></param>
            public override void Init(BoardingSchoolPickUpSituation parent)
            {
                // When no car can be created the state exits immediately, leaving Car null, so
                // OnParticipantDeleted will also exit.
                CarNpcWithNpcDriver pickupCar = CarNpcManager.Singleton.CreateNpcCarWithDriver(parent.BSD.CarType);
                if (pickupCar != null)
                {
                    Parent.Car = pickupCar;
                    Sim driver = pickupCar.Driver;
                    driver.AssignRole(parent);
                    // OnCompletion runs if the driver's interaction completes and OnFailure if it
                    // fails.
                    base.ForceSituationSpecificInteraction(driver, driver, new GoToStudentsLot.Definition(Parent), null, new Callback(OnCompletion), new Callback(OnFailure), new InteractionPriority(InteractionPriorityLevel.High));
                }
                else
                {
                    Exit();
                }
            }
            private void OnCompletion(Sim actor, float x)
            {
                // If the household should now be withdrawn from boarding school, the student is
                // taken back out of the car, moved to a safe spot, reset, and every household Sim
                // is removed from school; otherwise the school alarm is set. The situation exits
                // in both cases.
                Sim student = Parent.Student;
                if (BoardingSchool.ShouldSimsBeRemovedFromBoardingSchool(student.Household))
                {
                    Parent.Car.GetOut(student);
                    student.AttemptToPutInSafeLocation(true);
                    student.SetObjectToReset();
                    BoardingSchool.RemoveAllSimsFromBoardingSchool(student.Household);
                }
                else
                {
                    Parent.Student.SimDescription.BoardingSchool.SetUpSchoolAlarm();
                }
                Exit();
            }
            private void OnFailure(Sim actor, float x)
            {
                // On failure the student leaves boarding school, is assigned a regular school, is
                // taken out of the car and moved to a safe spot; each lookup is null-checked
                // first.
                if (Parent.Student != null)
                {
                    SimDescription studentSim = Parent.Student.SimDescription;
                    if (studentSim != null)
                    {
                        if (studentSim.BoardingSchool != null)
                        {
                            studentSim.BoardingSchool.OnRemovedFromSchool();
                        }
                        studentSim.AssignSchool();
                        Parent.Car.GetOut(Parent.Student);
                        Parent.Student.AttemptToPutInSafeLocation(true);
                    }
                }
                Exit();
            }
            #endregion
        }
    }
}
