/*
 * Implements the Sim interactions used during an academic lecture: a seated student takes notes,
 * sleeps at the desk or raises a hand to ask a question, the professor answers, and a Sim can join
 * the running lecture. Most Run methods follow one pattern: set up a state machine, call
 * StandardEntry and BeginCommodityUpdates, then run DoLoop with a per-tick callback that adds
 * ExitReason.Finished once a timer runs out or a flag is set, and finish with EndCommodityUpdates
 * and StandardExit. The student Definitions accept only a Sim acting on itself inside an
 * AcademicLectureSituation. AskQuestion and AnswerQuestion coordinate through flags:
 * AnswerQuestion hands itself to the situation via ProfessorAnsweredQuestion, and AskQuestion,
 * once given that interaction through ProfessorCalledOnMe, sets its mStudentFinishedAsking to
 * release the professor's loop.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Rewards;
using Sims3.UI;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.UI.Hud;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Metadata;

namespace Sims3.Gameplay.Situations
{
    /// <summary>
    /// Seated student writes in a temporary notepad prop at the table for kTakeNotesDuration,
    /// facing the professor; the prop exists only while the interaction runs.
    /// </summary>
    public sealed class TakeNotes : Sims3.Gameplay.Interactions.Interaction<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Actors.Sim>
    {
        // Timer
        [Sims3.SimIFace.TunableComment("Duration of the Take Notes interaction in Sim minutes")]
        [Sims3.SimIFace.Tunable]
        static float kTakeNotesDuration = 30f;

        /// <summary>
        /// Shared definition used to offer and push this interaction.
        /// </summary>
        public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Sims3.Gameplay.Situations.TakeNotes.Definition();

        /// <summary>
        /// Created out of world at the start of Run and destroyed either at the end of Run or in
        /// Cleanup, whichever reaches it first.
        /// </summary>
        IGameObject mNotePad;
        /// <summary>
        /// Assigned in Run before the animation event handlers are registered, because event 100
        /// needs it to find the slot in front of the chair.
        /// </summary>
        ITableDining mDeskSurface;

        /// <summary>
        /// Counts down from kTakeNotesDuration by each loop tick's delta time; it is reset in Run
        /// just before DoLoop starts.
        /// </summary>
        float mTakeNotesTimer;

        /// <summary>
        /// To create the homework visual build, then parent to surface
        /// </summary>
        private void EventCallbackParentToSurface(StateMachineClient sender, IEvent evt)
        {
            // Animation events drive the prop: 100 puts the notepad on the table in front of the
            // chair and opens it, 101 returns it to the closed geometry state.
            if (evt.EventId == 100)
            {
                // Relies on Definition.Test having required that the chair's parent is an
                // ITableDining, otherwise mDeskSurface would be null here.
                Slot slot = mDeskSurface.GetFoodSlotInFrontOfChair(Actor.Posture.Container);
                mNotePad.ParentToSlot(mDeskSurface, slot);
                mNotePad.SetGeometryState("geoState_open");
            }
            else if (evt.EventId == 101)
            {
                mNotePad.SetGeometryState("default");
            }
            else if (evt.EventId == 102)
            {
                mNotePad.SetHiddenFlags(~HiddenFlags.Nothing);
            }
        }

        private void TakeNotesLoop(StateMachineClient smc, Sims3.Gameplay.Interactions.InteractionInstance.LoopData loopData)
        {
            // With the default 30, ticks whose deltas add up to 30 or more bring the timer to zero
            // or below, and the interaction then finishes.
            mTakeNotesTimer -= loopData.mDeltaTime;
            if (mTakeNotesTimer <= 0)
            {
                // Adding Finished is what makes DoLoop in Run stop and return.
                Actor.AddExitReason(Sims3.Gameplay.Actors.ExitReason.Finished);
            }
        }

        /// <summary>
        /// Returns false before StandardEntry if the notepad cannot be created, so no animation or
        /// commodity updates are started in that case.
        /// </summary>
        protected override bool Run()
        {
            // Create the NoteBook
            mNotePad = GlobalFunctions.CreateObjectOutOfWorld("Homework", ProductVersion.BaseGame, "Sims3.Gameplay.Core.Null");
            if (mNotePad == null)
            {
                return false;
            }
            mNotePad.SetGeometryState("default");

            // Scooting in happens only when the seat is a dining chair; any other container is
            // left as is.
            IChairDining chair = Actor.Posture.Container as IChairDining;
            if (chair != null)
            {
                chair.ScootIn(Actor, this);
            }

            AcademicLectureSituation academicLectureSituation = AcademicLectureSituation.Instance;
            if (academicLectureSituation != null)
            {
                Sim professor = academicLectureSituation.Professor;
                if (professor != null)
                {
                    Actor.LookAtManager.SetInteractionLookAt(professor, 300, LookAtJointFilter.HeadBones);
                }
            }

            // Both homework actor names are bound to the same notepad object, so the state machine
            // animates a single prop.
            AcquireStateMachine("StudentTakeNotes");
            SetActor("x", Actor);
            SetActor("homework1", mNotePad);
            SetActor("homework2", mNotePad);
            SetActor("chair", Actor.Posture.Container);
            SetActor("table", Actor.Posture.Container.Parent);
            EnterState("x", "Enter");
            StandardEntry();

            // Must be set before the handlers below, since the first event callback reads it.
            mDeskSurface = Actor.Posture.Container.Parent as ITableDining;

            // Registered after EnterState and StandardEntry, so only events fired from the Loop
            // and Exit animations reach the callback.
            AddSynchronousOneShotScriptEventHandler(100u, new SacsEventHandler(EventCallbackParentToSurface));
            AddSynchronousOneShotScriptEventHandler(101u, new SacsEventHandler(EventCallbackParentToSurface));

            BeginCommodityUpdates();
            // Automatic look-ats are switched off for the whole loop and turned back on right
            // after it, whatever the loop result.
            Actor.LookAtManager.DisableLookAts();
            AnimateSimNoYield("Loop");
            mTakeNotesTimer = kTakeNotesDuration;

            bool success = DoLoop(Sims3.Gameplay.Actors.ExitReason.Default, TakeNotesLoop, mCurrentStateMachine);

            Actor.LookAtManager.EnableLookAts();
            EndCommodityUpdates(success);
            AnimateSim("Exit");
            StandardExit();
            // Clearing the field after destroying means Cleanup later finds null and does not
            // destroy the notepad a second time.
            if (mNotePad != null)
            {
                mNotePad.RemoveFromWorld();
                mNotePad.Destroy();
                mNotePad = null;
            }
            return success;
        }
        /// <summary>
        /// Removes the professor look-at and, for a run that never reached the end of Run, destroys
        /// the notepad that is still held.
        /// </summary>
        public override void Cleanup()
        {
            Actor.LookAtManager.ClearInteractionLookAt();
            if (mNotePad != null)
            {
                mNotePad.RemoveFromWorld();
                mNotePad.Destroy();
                mNotePad = null;
            }
            base.Cleanup();
        }

        private sealed class Definition : SoloSimInteractionDefinition<TakeNotes>
        {
            /// <summary>
            /// Besides being a seated self-interaction inside the lecture, the chair must stand at
            /// an ITableDining, because Run and the event callback place the notepad on that table.
            /// </summary>
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // This interaction is only for student sims
                if (a != target || !(a.Posture is SittingPosture) || a.Posture.Container == null)
                {
                    return false;
                }
                if (!(a.Autonomy.SituationComponent.InSituationOfType(typeof(AcademicLectureSituation))))
                {
                    return false;
                }
                if (a.Posture.Container.Parent == null || !(a.Posture.Container.Parent is ITableDining))
                {
                    return false;
                }
                return true;
            }
        }
    }

    /// <summary>
    /// Seated student dozes at the desk for kSleepDuration, playing a snore sound at regular
    /// intervals; no prop is used.
    /// </summary>
    public sealed class SleepAtDesk : Sims3.Gameplay.Interactions.Interaction<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Actors.Sim>
    {
        // Timer
        [Sims3.SimIFace.Tunable]
        [Sims3.SimIFace.TunableComment("Duration of the SleepAtDesk interaction in Sim minutes")]
        static float kSleepDuration = 30f;

        public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Sims3.Gameplay.Situations.SleepAtDesk.Definition();

        float mSleepTimer;
        /// <summary>
        /// Starts at zero and is not reset in Run; it carries the time since the last snore.
        /// </summary>
        float mSnoreTimer;

        private void SleepLoop(StateMachineClient smc, Sims3.Gameplay.Interactions.InteractionInstance.LoopData loopData)
        {
            mSleepTimer -= loopData.mDeltaTime;
            // Make snoring noise at intervals
            mSnoreTimer += loopData.mDeltaTime;
            // Subtracting 4 instead of zeroing keeps the remainder, e.g. deltas of 1.5 give 1.5,
            // 3.0, 4.5, which snores and leaves 0.5, so intervals stay even.
            if (mSnoreTimer > 4.0f)
            {
                mSnoreTimer -= 4.0f;
                Audio.StartObjectSound(Actor.ObjectId, "vo_snoreA", false);
            }
            if (mSleepTimer <= 0)
            {
                Actor.AddExitReason(Sims3.Gameplay.Actors.ExitReason.Finished);
            }
        }
        protected override bool Run()
        {
            IChairDining chair = Actor.Posture.Container as IChairDining;
            if (chair != null)
            {
                chair.ScootIn(Actor, this);
            }

            // Only the Sim and its chair are bound, since this animation has no table or prop.
            AcquireStateMachine("StudentSleepAtDesk");
            SetActor("x", Actor);
            SetActor("diningchair", Actor.Posture.Container);
            EnterState("x", "Start");
            StandardEntry();

            BeginCommodityUpdates();
            Actor.LookAtManager.DisableLookAts();
            AnimateSimNoYield("Loop");
            mSleepTimer = kSleepDuration;

            bool success = DoLoop(Sims3.Gameplay.Actors.ExitReason.Default, SleepLoop, mCurrentStateMachine);

            Actor.LookAtManager.EnableLookAts();
            EndCommodityUpdates(success);
            AnimateSim("Exit");
            StandardExit();
            return success;
        }
        private sealed class Definition : SoloSimInteractionDefinition<SleepAtDesk>
        {
            /// <summary>
            /// Unlike TakeNotes there is no table check, because nothing here uses the chair's
            /// parent.
            /// </summary>
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // This interaction is only for student sims
                if (a != target || !(a.Posture is SittingPosture) || a.Posture.Container == null)
                {
                    return false;
                }
                if (!(a.Autonomy.SituationComponent.InSituationOfType(typeof(AcademicLectureSituation))))
                {
                    return false;
                }

                return true;
            }
        }
    }

    /// <summary>
    /// Student raises a hand and waits until the professor calls on them, calls on someone else, or
    /// kMinutesToWait passes.
    /// </summary>
    public class AskQuestion : Sims3.Gameplay.Interactions.Interaction<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Actors.Sim>
    {
        // Student operations
        // Question
        // Question minutes until giving up waiting for professor to be called
        [Sims3.SimIFace.Tunable]
        [Sims3.SimIFace.TunableComment("Minutes that the Sim waits before giving up and putting hand down")]
        private static float kMinutesToWait = 30f;

        public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Sims3.Gameplay.Situations.AskQuestion.Definition();

        /// <summary>
        /// Both flags are set from outside through the public methods below and read only by the
        /// loop callback.
        /// </summary>
        bool mProfessorCalledOnMe = false;
        bool mProfessorCalledOnSomeoneElse = false;

        /// <summary>
        /// Set only together with mProfessorCalledOnMe, so the loop dereferences it only after it
        /// has been assigned.
        /// </summary>
        private AnswerQuestion mProfessorInteraction = null;

        protected override bool Run()
        {
            StandardEntry(false);
            BeginCommodityUpdates();
            AcademicLectureSituation academicLectureSituation = AcademicLectureSituation.Instance;

            if (academicLectureSituation != null)
            {
                Sim professor = academicLectureSituation.Professor;
                if (professor != null)
                {
                    Actor.LookAtManager.SetInteractionLookAt(professor, 300, LookAtJointFilter.HeadBones);
                }
            }

            // The hand stays raised through the loop; the state machine is entered here rather
            // than acquired and set up by hand as in TakeNotes.
            EnterStateMachine("StudentAskQuestion", "Enter", "x");
            SetActor("diningchair", Actor.Posture.Container);
            AnimateSim("RaiseHand");

            bool success = DoLoop(Sims3.Gameplay.Actors.ExitReason.Default, WaitingForQuestionToBeAnswered, mCurrentStateMachine);

            // When the professor called on this student, the Ask animation has already played
            // inside the loop, so the hand is lowered with Cancel only when the wait ended
            // otherwise.
            if (!mProfessorCalledOnMe)
            {
                AnimateSim("Cancel");
            }
            EndCommodityUpdates(success);
            StandardExit(false, false);
            return success;
        }
        /// <summary>
        /// Checks the called-on flag first, so a call arriving on the same tick as the time limit
        /// still gets the question asked.
        /// </summary>
        private void WaitingForQuestionToBeAnswered(StateMachineClient smc, Sims3.Gameplay.Interactions.InteractionInstance.LoopData loopData)
        {
            if (mProfessorCalledOnMe)
            {
                // Professor called on me...finish question
                Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonManager.BalloonData bd = Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonManager.GetBalloonData("PhoneUniversity", Actor);
                bd.BalloonType = Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonTypes.kSpeechBalloon;
                Actor.ThoughtBalloonManager.ShowBalloon(bd);
                AnimateSim("Ask");
                // Setting this flag is what lets the professor's WaitingForStudent loop move on to
                // laughing or answering.
                mProfessorInteraction.mStudentFinishedAsking = true; // allows professor to respond
                Actor.AddExitReason(Sims3.Gameplay.Actors.ExitReason.Finished);
            }
            else
            {
                // mLifeTime is the loop's elapsed time; with the default 30, the student gives up
                // once 30 has passed without being called on.
                if (loopData.mLifeTime >= kMinutesToWait || mProfessorCalledOnSomeoneElse)
                {
                    Actor.AddExitReason(Sims3.Gameplay.Actors.ExitReason.Finished);
                }
            }
        }
        /// <summary>
        /// Stores the professor's interaction before raising the flag, so the loop never sees the
        /// flag without the reference.
        /// </summary>
        public void ProfessorCalledOnMe(AnswerQuestion professorInteraction)
        {
            mProfessorInteraction = professorInteraction;
            mProfessorCalledOnMe = true;
        }
        /// <summary>
        /// Makes the student lower the hand on the next loop tick without asking.
        /// </summary>
        public void ProfessorCalledOnSomeoneElse()
        {
            mProfessorCalledOnSomeoneElse = true;
        }
        public override void Cleanup()
        {
            Actor.LookAtManager.ClearInteractionLookAt();
            base.Cleanup();
        }

        private sealed class Definition : InteractionDefinition<Sim, Sim, AskQuestion>
        {
            /// <summary>
            /// Sitting is checked through Posture.Satisfies rather than by posture type, and no
            /// container is required, unlike the other student tests.
            /// </summary>
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // This interaction is only for student sims
                if (a != target)
                {
                    return false;
                }
                if (!a.Posture.Satisfies(CommodityKind.Sitting, a))
                {
                    return false;
                }
                return a.Autonomy.SituationComponent.InSituationOfType(typeof(AcademicLectureSituation)); 
            }
        }
    }
    /// <summary>
    /// Professor points at the student, waits until that student has asked, then laughs or answers
    /// at random.
    /// </summary>
    public class AnswerQuestion : Sims3.Gameplay.Interactions.Interaction<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Actors.Sim>
    {
        /// <summary>
        /// Used directly as a percentage: 50 gives even odds of Laugh or Answer.
        /// </summary>
        [Sims3.SimIFace.Tunable]
        [Sims3.SimIFace.TunableComment("Percent chance (out of 100) that the Professor will laugh at the question.  Otherwise he/she will answer it.")]
        // Percent chance out of 100
        private static float kChanceToLaugh = 50f;

        public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Sims3.Gameplay.Situations.AnswerQuestion.Definition();

        /// <summary>
        /// Public so that AskQuestion can set it once its question animation has played.
        /// </summary>
        public bool mStudentFinishedAsking = false;

        protected override bool Run()
        {
            StandardEntry(false);
            BeginCommodityUpdates();
            // Turns the professor toward the student being called on before pointing.
            Actor.RouteTurnToFace(Target.Position);
           
            EnterStateMachine("ProfessorAnswerQuestion", "Enter", "x");
            AnimateSim("Point");
            Actor.LoopIdle();
            // Without a running situation nobody will notify the student, so the flag is set
            // directly to keep the loop from waiting forever.
            if (AcademicLectureSituation.Instance != null)
            {
                AcademicLectureSituation.Instance.ProfessorAnsweredQuestion(Target, this);
            }
            else
            {
                mStudentFinishedAsking = true;
            }
            bool success = DoLoop(Sims3.Gameplay.Actors.ExitReason.Default, WaitingForStudent, mCurrentStateMachine);

            EndCommodityUpdates(success);
            StandardExit(false, false);
            return success;
        }
        private void WaitingForStudent(StateMachineClient smc, Sims3.Gameplay.Interactions.InteractionInstance.LoopData loopData)
        {
            if (mStudentFinishedAsking)
            {
                // Exactly one of the two animations plays per answer, after which the interaction
                // finishes on the same tick.
                if (RandomUtil.RandomChance(kChanceToLaugh))
                {
                    // Laugh
                    AnimateSim("Laugh");
                }
                else
                {
                    // Answer
                    AnimateSim("Answer");
                }
                Actor.AddExitReason(Sims3.Gameplay.Actors.ExitReason.Finished);
            }
        }


        /// <summary>
        /// The test accepts any actor and target pair.
        /// </summary>
        private sealed class Definition : InteractionDefinition<Sim, Sim, AnswerQuestion>
        {
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }
    }

    /// <summary>
    /// Enrolls the acting Sim into the running AcademicLectureSituation and, when the lecture is in
    /// its GivingLecture stage, hands the Sim over to that stage's control.
    /// </summary>
    public class AttendAcademicLectureSituation : Sims3.Gameplay.Interactions.Interaction<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Actors.Sim>, ITakeSimToWorkLocation
    {
        /// <summary>
        /// Reported through ITakeSimToWorkLocation; only SetTakingSimToWork turns it on.
        /// </summary>
        bool mIsTakingSimToWorkLocation; // Needed for visitor SIms with the takeSimToWork interface

        public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Sims3.Gameplay.Situations.AttendAcademicLectureSituation.Definition();

        /// <summary>
        /// Returns false when no lecture situation exists; otherwise the Sim is added and the
        /// interaction ends at once, leaving further behaviour to the situation.
        /// </summary>
        protected override bool Run()
        {
            AcademicLectureSituation sit = AcademicLectureSituation.Instance;
            if (sit != null)
            {
                sit.AddPerson(Actor);

                // Handing over control happens only when the situation's current child is
                // GivingLecture; in any other stage the Sim is just added.
                AcademicLectureSituation.GivingLecture lecture = sit.Child as AcademicLectureSituation.GivingLecture;
                if (lecture != null)
                {
                    lecture.TakeSimIntoYourControl(Actor);
                }
                return true;

            }
            return false;
        }
        /// <summary>
        /// Part of ITakeSimToWorkLocation; false until SetTakingSimToWork has been called on this
        /// instance.
        /// </summary>
        public bool IsTakingSimToWork()
        {
            return mIsTakingSimToWorkLocation;
        }

        public void SetTakingSimToWork()
        {
            mIsTakingSimToWorkLocation = true;
        }
        private sealed class Definition : InteractionDefinition<Sim, Sim, AttendAcademicLectureSituation>
        {
            /// <summary>
            /// Offered only as a self-interaction while a lecture situation exists and that
            /// situation's CanJoin accepts the Sim.
            /// </summary>
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (a != target)
                {
                    return false;
                }

                if (AcademicLectureSituation.Instance == null)
                {
                    return false;
                }

                return AcademicLectureSituation.Instance.CanJoin(a);
            }
        }
    }
}
