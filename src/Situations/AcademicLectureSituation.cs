/*
 * Runs a university lecture as a single live situation held in a static field: Create exits any
 * previous lecture before replacing it, and GoToAfterInitializationState enters the GivingLecture
 * child state. GivingLecture.Init finds a podium on the lot, then collects the whiteboards and
 * parented sittable objects in the podium's room and maps students to chair indices. It then
 * pushes the first professor and student interactions. Each forced interaction carries finish and
 * fail callbacks that push the next one, so the lecture keeps itself going until CleanUp cancels
 * the queues, releases the whiteboards and grants a one-time first-lecture buff. A student's
 * AskQuestion is answered by the professor's AnswerQuestion, and ProfessorAnsweredQuestion tells
 * each waiting student whether they were the one chosen.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Situations
{
    public class AcademicLectureSituation : AcademicSituationBase
    {
        #region Public Member Variables

        /// <summary>
        /// Rolled in PushRandomStudentInteraction only when allowQuestion is true, which comes from
        /// StudentFinished (after note-taking, sleeping or travelling), never straight after
        /// sitting or asking.
        /// </summary>
        [Tunable]
        [TunableComment("Every time a student finishes an interaction, they have this percent chance (out of 100) to raise their hand")]
        static public float kChanceToAskQuestion = 50f;

        /// <summary>
        /// Rolled only when the question roll was skipped or failed; a failed roll pushes
        /// SleepAtDesk. With both chances at 50 and questions allowed, the outcome is 50% ask, 25%
        /// notes, 25% sleep.
        /// </summary>
        [Tunable]
        [TunableComment("After a student has decided whether to ask a question they have this percent chance (out of 100) to take notes.  Otherwise they will sleep.")]
        static public float kChanceToTakeNotes = 50f;

        /// <summary>
        /// The one lecture that Instance, IsGivingLecture and Destroy act on; Create overwrites it
        /// and CleanUpInstance clears it.
        /// </summary>
        [PersistableStatic]
        static private AcademicLectureSituation sSituation = null;

        #endregion

        #region Internal Member Variables

        /// <summary>
        /// Cached on the parent and looked up only when still null, so a podium found once is
        /// reused.
        /// </summary>
        internal IPodium mPodium;
        internal List<IWhiteboard> mWhiteboards;
        /// <summary>
        /// Sittable objects in the podium's room; the values in mChairAssignments index into this
        /// list.
        /// </summary>
        internal List<IGameObject> mChairs;
        /// <summary>
        /// Maps a student's SimDescriptionId to an index in mChairs; an index is only added after
        /// ContainsValue shows it is not taken, so no two students share a chair index.
        /// </summary>
        internal Dictionary<ulong, int> mChairAssignments;

        #endregion

        #region Public Properties

        public static AcademicLectureSituation Instance
        {
            get
            {
                return AcademicLectureSituation.sSituation;
            }
        }

        public Sim Professor
        {
            get
            {
                return this.mProfessor;
            }
        }

        public override CommodityKind DrivingCommodity
        {
            get
            {
                return CommodityKind.BeAtAcademicLecture;
            }
        }

        #endregion

        #region Implementation of AcademicSituationBase

        /// <summary>
        /// Starts the lecture loop; all object lookup and initial pushes happen in
        /// GivingLecture.Init.
        /// </summary>
        public override void GoToAfterInitializationState()
        {
            this.SetState(new GivingLecture(this));
        }

        /// <summary>
        /// Only clears the static reference; unlike Destroy it does not call Exit.
        /// </summary>
        public override void CleanUpInstance()
        {
            sSituation = null;
        }

        #endregion

        #region Static Public Methods

        /// <summary>
        /// Any existing lecture is exited through Destroy before the new one is stored.
        /// </summary>
        public static AcademicLectureSituation Create(Lot lot, AcademicDegreeNames major, float endTime)
        {
            if (sSituation != null)
            {
                Destroy();
            }

            sSituation = new AcademicLectureSituation(lot, major, endTime);

            return sSituation;
        }

        public static void Destroy()
        {
            if (sSituation != null)
            {
                sSituation.Exit();
                sSituation = null;
            }
        }

        #endregion

        #region Protected Constructors

        protected AcademicLectureSituation()
        {
        }

        public AcademicLectureSituation(Lot lot, AcademicDegreeNames major, float endTime)
            : base(lot, major, endTime)
        {
        }
        #endregion

        #region Miscellaneous Public Methods

        /// <summary>
        /// Tells whether or not you're currently giving a lecture at a university
        /// </summary>        
        public static bool IsGivingLecture(Sim sim)
        {
            // Returns false when no lecture exists; otherwise compares the sim with the lecture's
            // professor by reference.
            if ((Instance != null) && (Instance.mProfessor == sim))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Only students whose current interaction is AskQuestion are notified: the target is
        /// called on with the professor's interaction and every other asker is told someone else
        /// was picked. A targetSim that is not asking gets no call.
        /// </summary>
        public void ProfessorAnsweredQuestion(Sim targetSim, AnswerQuestion professorInteraction)
        {
            foreach (Sim student in this.mStudents)
            {
                AskQuestion currentStudentInter = student.InteractionQueue.GetCurrentInteraction() as AskQuestion;                
                if (currentStudentInter != null)
                {
                    if (student == targetSim)
                    {
                        currentStudentInter.ProfessorCalledOnMe(professorInteraction);
                    }
                    else
                    {
                        currentStudentInter.ProfessorCalledOnSomeoneElse();
                    }
                }
            }
        }

        #endregion	
	
        #region Nested Classes
        /// <summary>
        /// Child state that runs the lecture as a callback loop: every finish or fail callback
        /// decides the next interaction for the same sim.
        /// </summary>
        public class GivingLecture : ChildSituation<AcademicLectureSituation>
        {
            /// <summary>
            /// Set at the start of CleanUp so StudentInteractionFailed stops removing students
            /// while the lecture is being torn down.
            /// </summary>
            bool mCleaningUp;

            /// <summary>
            /// Consecutive professor failures; ProfessorFinished resets it to 0. With
            /// kMaxProfessorTries at 3, the first attempt plus three retries are pushed, and the
            /// fourth failure stops the professor loop.
            /// </summary>
            int mProfessorFailCount = 0;
            readonly int kMaxProfessorTries = 3;

            private GivingLecture()
            {
            }

            public GivingLecture(AcademicLectureSituation parent)
                : base(parent)
            {
            }

            public override void Init(AcademicLectureSituation parent)
            {
                // Setup the chairs and the whiteboards
                if (this.Parent.mPodium == null)
                {
                    IPodium[] objs = this.Parent.Lot.GetObjects<IPodium>();
                    if (objs != null && objs.Length > 0)
                    {
                        this.Parent.mPodium = objs[0];
                    }
                }

                // Flagged as in use for the lecture here and cleared again in CleanUp.
                this.Parent.mWhiteboards = this.Parent.Lot.GetObjectsInRoom<IWhiteboard>(this.Parent.mPodium.RoomId);

                foreach (IWhiteboard whiteboard in this.Parent.mWhiteboards)
                {
                    whiteboard.SetInUseInLecture(true);
                }

                List<IGameObject> objectsInRoom = this.Parent.Lot.GetObjectsInRoom<IGameObject>(this.Parent.mPodium.RoomId);
                this.Parent.mChairs = new List<IGameObject>();
                foreach (IGameObject obj in objectsInRoom)
                {
                    // Only ISittable objects that have a non-null Parent are taken as chairs.
                    if (obj is ISittable && obj.Parent != null)
                    {
                        this.Parent.mChairs.Add(obj);
                    }
                }

                this.Parent.mChairAssignments = new Dictionary<ulong, int>();
                // Bounded by both counts. Example: 5 students and 3 chairs give students 0–2
                // chairs 0–2, and students 3 and 4 look for a free chair when they are pushed to
                // sit.
                for (int i = 0; i < this.Parent.mStudents.Count && i < this.Parent.mChairs.Count; i++)
                {
                    this.Parent.mChairAssignments.Add(this.Parent.mStudents[i].SimDescription.SimDescriptionId, i);
                }
                // Socials stay disabled on the professor for the whole lecture; CleanUp re-enables
                // them.
                if (parent.mProfessor != null)
                    parent.mProfessor.DisableSocialsOnSim();

                // push the starting interactions
                this.PushRandomProfessorInteraction();

                // Iterates a copy because StudentInteractionFailed can remove students from
                // mStudents.
                List<Sim> mStudentsCopy = new List<Sim>(parent.mStudents);
                foreach (Sim student in mStudentsCopy)
                {
                    this.PushRandomStudentInteraction(student, false);
                }
            }

            /// <summary>
            /// Chooses in priority order: travel to the lot, route near the podium if in another
            /// room, answer a random asking student, then a podium or whiteboard lecture on a coin
            /// flip. With no whiteboards and nobody asking, nothing is pushed.
            /// </summary>
            void PushRandomProfessorInteraction()
            {
                // Nothing is pushed when called outside a context that can yield.
                if (!Simulator.CheckYieldingContext(false))
                    return;
                if (this.Parent.mProfessor != null && !this.Parent.mProfessor.HasBeenDestroyed)
                {
                    if (this.Parent.mProfessor.LotCurrent != this.Parent.Lot)
                    {
                        this.ForceSituationSpecificInteraction(this.Lot,
                            this.Parent.mProfessor, VisitCommunityLot.NoAdditionalActionsSingleton, null,
                            new Callback(ProfessorFinished), new Callback(ProfessorFailed),
                            new InteractionPriority(InteractionPriorityLevel.UserDirected, 1f));
                    }
                    else
                    {
                        if (this.Parent.mProfessor.RoomId != this.Parent.mPodium.RoomId)
                        {
                            Sim.RouteToObjectRadialRangeInteraction interaction = CreateSituationSpecificInteraction(this.Parent.mPodium, 
                                this.Parent.mProfessor, Sim.RouteToObjectRadialRangeInteraction.Singleton, 
                                new InteractionPriority(InteractionPriorityLevel.UserDirected), null, 
                                new Callback(this.ProfessorFinished), new Callback(this.ProfessorFailed)) as Sim.RouteToObjectRadialRangeInteraction;

                            // The route ends anywhere from the podium up to 3 units away, which is
                            // enough to bring the professor into the podium's room for the next
                            // push.
                            interaction.MinRouteRadius = 0;
                            interaction.MaxRouteRadius = 3f;
                            ForceSituationSpecificInteraction(this.Parent.mProfessor, interaction);
                        }
                        else
                        {
                            List<Sim> studentsWhoWantToAskQuestions = new List<Sim>();

                            foreach (Sim student in this.Parent.mStudents)
                            {
                                if (student.InteractionQueue.GetCurrentInteraction() is AskQuestion)
                                {
                                    studentsWhoWantToAskQuestions.Add(student);
                                }
                            }

                            if (studentsWhoWantToAskQuestions.Count > 0)
                            {
                                Sim chosenStudent = RandomUtil.GetRandomObjectFromList(studentsWhoWantToAskQuestions);

                                this.ForceSituationSpecificInteraction(chosenStudent, this.Parent.mProfessor,
                                    AnswerQuestion.Singleton, null, new Callback(ProfessorFinished),
                                    new Callback(ProfessorFailed), 
                                    new InteractionPriority(InteractionPriorityLevel.UserDirected, 1f));
                            }
                            else if (this.Parent.mPodium != null && this.Parent.mWhiteboards.Count > 0)
                            {
                                if (RandomUtil.CoinFlip())
                                {
                                    this.ForceSituationSpecificInteraction(this.Parent.mPodium,
                                        this.Parent.mProfessor, this.Parent.mPodium.GetRandomLectureInteraction(), null,
                                        new Callback(ProfessorFinished), new Callback(ProfessorFailed), 
                                        new InteractionPriority(InteractionPriorityLevel.UserDirected, 1f));                                        
                                }
                                else
                                {
                                    // Unlike the other professor pushes, the whiteboard
                                    // interaction is forced without an explicit priority.
                                    IWhiteboard chosenBoard = this.Parent.mWhiteboards[RandomUtil.GetInt(this.Parent.mWhiteboards.Count - 1)];
                                    this.ForceSituationSpecificInteraction(chosenBoard, this.Parent.mProfessor,
                                        chosenBoard.GetRandomLectureInteraction(), null, new Callback(ProfessorFinished),
                                        new Callback(ProfessorFailed));
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Chooses in order: travel to the lot, sit if not sitting, otherwise ask, take notes
            /// or sleep. Callers pass false after sitting, asking, at Init and on takeover, so a
            /// question never follows those directly.
            /// </summary>
            public void PushRandomStudentInteraction(Sim student, bool allowQuestion)
            {
                if (!Simulator.CheckYieldingContext(false))
                    return;
                if (student != null && !student.HasBeenDestroyed)
                {
                    if (student.LotCurrent != this.Parent.Lot)
                    {
                        this.ForceSituationSpecificInteraction(this.Lot, student, VisitCommunityLot.NoAdditionalActionsSingleton, null,
                            new Callback(StudentFinished), new Callback(StudentInteractionFailed),
                            new InteractionPriority(InteractionPriorityLevel.UserDirected, 1f));
                    }
                    else if (!student.Posture.Satisfies(CommodityKind.Sitting, student))
                    {
                        // When TryGetValue fails, chairIndex is left at 0.
                        int chairIndex = 0;
                        // A missing assignment or an assigned chair that is now in use drops the
                        // old entry and takes the first index that is neither assigned nor in use.
                        // Example: chairs 0 and 1 held, chair 2 free, so the student gets 2.
                        if (!this.Parent.mChairAssignments.TryGetValue(student.SimDescription.SimDescriptionId, out chairIndex) ||
                            this.Parent.mChairs[chairIndex].InUse)
                        {
                            this.Parent.mChairAssignments.Remove(student.SimDescription.SimDescriptionId);
                            for (int i = 0; i < this.Parent.mChairs.Count; i++)
                            {
                                if (!this.Parent.mChairAssignments.ContainsValue(i) &&
                                    !this.Parent.mChairs[i].InUse)
                                {
                                    chairIndex = i;
                                    this.Parent.mChairAssignments.Add(student.SimDescription.SimDescriptionId, chairIndex);
                                    break;
                                }
                            }
                        }

                        // With an empty chair list, 0 < 0 is false and no sit is pushed.
                        if (chairIndex < this.Parent.mChairs.Count)
                        {
                            // Sitting finishes through StudentFinishedAskingQuestion so the next
                            // push does not allow a question.
                            ForceSituationSpecificInteraction(this.Parent.mChairs[chairIndex], student,
                                Sit.Singleton, null, new Callback(StudentFinishedAskingQuestion), new Callback(StudentInteractionFailed),
                                new InteractionPriority(InteractionPriorityLevel.UserDirected, 1f));
                        }
                    }
                    else
                    {
                        if (allowQuestion && RandomUtil.RandomChance(AcademicLectureSituation.kChanceToAskQuestion))
                        {
                            this.ForceSituationSpecificInteraction(student, student, AskQuestion.Singleton, null,
                                new Callback(StudentFinishedAskingQuestion), new Callback(StudentInteractionFailed),
                                new InteractionPriority(InteractionPriorityLevel.UserDirected, 1f));
                        }                        
                        else
                        {
                            if (RandomUtil.RandomChance(AcademicLectureSituation.kChanceToTakeNotes))
                            {
                                this.ForceSituationSpecificInteraction(student, student, TakeNotes.Singleton, null,
                                    new Callback(StudentFinished), new Callback(StudentInteractionFailed),
                                    new InteractionPriority(InteractionPriorityLevel.UserDirected, 1f));                                    
                            }
                            else
                            {
                                this.ForceSituationSpecificInteraction(student, student, SleepAtDesk.Singleton, null,
                                    new Callback(StudentFinished), new Callback(StudentInteractionFailed),
                                    new InteractionPriority(InteractionPriorityLevel.UserDirected, 1f));
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Answers the first asking student in mStudents order, not a random one, and returns
            /// so that only one answer is queued per completion; otherwise it falls back to the
            /// random choice.
            /// </summary>
            private void ProfessorFinished(Sim actor, float x)
            {
                mProfessorFailCount = 0;

                foreach (Sim student in this.Parent.mStudents)
                {
                    if (student.InteractionQueue.GetCurrentInteraction() is AskQuestion)
                    {
                        this.ForceSituationSpecificInteraction(student as IGameObject, this.Parent.mProfessor,
                            AnswerQuestion.Singleton, null, new Callback(this.ProfessorFinished),
                            new Callback(this.ProfessorFailed));

                        return;
                    }
                }

                this.PushRandomProfessorInteraction();
            }

            /// <summary>
            /// Retries only while under the limit; past it the professor gets no further push from
            /// this callback.
            /// </summary>
            private void ProfessorFailed(Sim actor, float x)
            {
                if (mProfessorFailCount < kMaxProfessorTries)
                {
                    mProfessorFailCount++;
                    this.PushRandomProfessorInteraction();
                }
            }

            private void StudentFinished(Sim actor, float x)
            {
                this.PushRandomStudentInteraction(actor, true);
            }

            /// <summary>
            /// Students are dropped only if they are off the lecture lot and cleanup has not
            /// started. A failure on the lot pushes nothing new for that student.
            /// </summary>
            private void StudentInteractionFailed(Sim actor, float x)
            {
                if (actor.LotCurrent.LotId != this.Parent.Lot.LotId && !mCleaningUp)
                {
                    this.Parent.RemoveSim(actor);
                    this.Parent.mStudents.Remove(actor);
                }
            }

            /// <summary>
            /// Passing false keeps a student from asking twice in a row.
            /// </summary>
            private void StudentFinishedAskingQuestion(Sim actor, float x)
            {
                this.PushRandomStudentInteraction(actor, false);
            }

            /// <summary>
            /// Whiteboards are released and queues canceled before base.CleanUp runs.
            /// </summary>
            protected override void CleanUp()
            {
                mCleaningUp = true;

                // Set each whiteboard's inUse bool to false
                foreach (IWhiteboard whiteboard in this.Parent.mWhiteboards)
                {
                    whiteboard.SetInUseInLecture(false);
                }

                if (this.Parent.mProfessor != null)
                {
                    this.Parent.mProfessor.InteractionQueue.CancelAllInteractions();
                    this.Parent.mProfessor.EnableSocialsOnSim();
                }
                foreach (Sim student in this.Parent.mStudents)
                {
                    student.InteractionQueue.CancelAllInteractions();
                    if (student.BuffManager != null && student.DegreeManager != null)
                    {
                        // The flag on DegreeManager makes the FirstLecture buff a one-time reward
                        // per student across lectures.
                        if (!student.DegreeManager.HasTriggeredFirstLectureBuff)
                        {
                            student.DegreeManager.HasTriggeredFirstLectureBuff = true;
                            student.BuffManager.AddElement(BuffNames.FirstLecture, Origin.None);
                        }
                    }

                }
                base.CleanUp();
            }

            /// <summary>
            /// Restarts the loop for a sim, routing the professor to the professor logic and anyone
            /// else to the student logic without a question.
            /// </summary>
            public void TakeSimIntoYourControl(Sim actor)
            {
                if (this.Parent.mProfessor != null && actor == this.Parent.mProfessor)
                {
                    this.PushRandomProfessorInteraction();
                }
                else
                {
                    this.PushRandomStudentInteraction(actor, false);
                }
            }
        }
        #endregion	
    }
}
