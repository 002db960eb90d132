/*
 * Drives the Medical occupation's jobs: house calls, rabbit-hole shifts, vaccination sessions and
 * free clinics. SetupTasks first runs the base setup and then picks the start and update
 * notification keys for the job's rabbit hole. For vaccination and free clinic jobs, it also
 * creates a session situation on the job's lot. For a house call, SetupTask chooses a patient,
 * gives both the patient and the owner's sim the follow-up exam interaction, and queues a wait
 * that brings the patient onto the job's lot; CleanupTask undoes this and exits any situation. All
 * other jobs go to work through MedicalRabbitholeJob, which reads the cached stay length and shows
 * its notifications through this class.
 */
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Careers
{
    public class MedicalJob : Job
    {
        private const string kGenericRabbitHoleName = "Generic";

        private string mStartTnsKey;
        private string mUpdateTnsKey;
        /// <summary>
        /// Session situation created in SetupTasks; any call to CleanupTask exits and clears it.
        /// </summary>
        private Situation mSituation;
        /// <summary>
        /// Patient chosen by a house call's SetupTask; CleanupTask and the introduction
        /// notification both use it.
        /// </summary>
        private Sim mHouseCallSim;

        /// <summary>
        /// Cached stay length; 0 means it has not been drawn yet (see GetInRabbitholeDuration).
        /// </summary>
        public float mInRabbitholeDuration;

        public MedicalJob()
        {
        }

        public Sim TargetSim
        {
            get { return mHouseCallSim; }
        }

        public MedicalJob(JobCreationSpec spec) : base(spec)
        {
        }

        protected override bool SetupTask(TaskId taskId)
        {
            switch (taskId)
            {
                case TaskId.HouseCall:
                    // The patient is one of the household the job calls on, as for InitiateHouseCall's lot.
                    (Occupation as Medical).mHouseCallLot = Lot;
                    // If there is no sim to follow up, setup fails before any interaction or wait
                    // has been added, so nothing needs undoing.
                    mHouseCallSim = (Occupation as Medical).GetSimToFollowUp();

                    if (mHouseCallSim == null)
                    {
                        return false;
                    }

                    // Both sides get the exam interaction, and CleanupTask removes it from the
                    // same two sims.
                    mHouseCallSim.AddInteraction(Medical.GiveFollowUpExamInteraction.Singleton);

                    SimDescription ownerDesc = Occupation.OwnerDescription;
                    // The owner's sim gets the interaction only when the owner description exists
                    // and is valid.
                    if ((ownerDesc != null) && ownerDesc.IsValidDescription)
                    {
                        ownerDesc.CreatedSim.AddInteraction(Medical.GiveFollowUpExamInteraction.Singleton);
                    }

                    KeepOnLot(mHouseCallSim);
                    break;

                // These tasks need no setup and are accepted; any other task id makes setup fail.
                case TaskId.MedicalRabbitholeJob:
                case TaskId.Vaccination:
                case TaskId.FreeHealthClinic:
                    break;

                default:
                    return false;
            }

            return true;
        }

        protected override void CleanupTask(TaskId taskId)
        {
            switch (taskId)
            {
                case TaskId.HouseCall:
                    // Relies on mHouseCallSim having been set by a successful HouseCall setup.
                    mHouseCallSim.RemoveInteractionByType(Medical.GiveFollowUpExamInteraction.Singleton);

                    SimDescription ownerDesc = Occupation.OwnerDescription;
                    if ((ownerDesc != null) && ownerDesc.IsValidDescription)
                    {
                        ownerDesc.CreatedSim.RemoveInteractionByType(Medical.GiveFollowUpExamInteraction.Singleton);
                    }
                    break;

                case TaskId.MedicalRabbitholeJob:
                case TaskId.Vaccination:
                case TaskId.FreeHealthClinic:
                    break;
            }

            // Runs for every task id, so cleaning up any task ends the vaccination or free clinic
            // session.
            if (mSituation != null)
            {
                mSituation.Exit();
                mSituation = null;
            }
        }

        public override bool SetupTasks()
        {
            bool result = base.SetupTasks();

            // Runs for every medical job, so the notification keys are set before
            // MedicalRabbitholeJob shows them.
            SetupRabbitholeJobTns();

            if (Id == JobId.Innoculation)
            {
                // The two checks are independent; a job id matches at most one of them, and the
                // situation is placed on the lot from the job's specification.
                mSituation = VaccinationSessionSituation.Create(Occupation.OwnerDescription.CreatedSim, Specification.mLot);
            }

            if (Id == JobId.FreeClinic)
            {
                mSituation = FreeClinicSessionSituation.Create(Occupation.OwnerDescription.CreatedSim, Specification.mLot);
            }

            return result;
        }

        public override void GetInteractionDefinitionAndTargetToGoToWork(out InteractionDefinition definition, out GameObject target)
        {
            switch (Id)
            {
                case JobId.Innoculation:
                case JobId.FreeClinic:
                case JobId.HouseCall:
                    base.GetInteractionDefinitionAndTargetToGoToWork(out definition, out target);
                    break;

                default:
                    // Every other medical job goes to work through the rabbit-hole interaction,
                    // bound to this job and aimed at its rabbit hole.
                    definition = new MedicalRabbitholeJob.Definition(this);
                    target = RabbitHole;
                    break;
            }
        }

        protected override Sim PickSimToShowInIntroductionTNS()
        {
            if (Id == JobId.HouseCall)
            {
                // A house call introduces the patient chosen in SetupTask rather than the base
                // class's choice.
                return mHouseCallSim;
            }

            return base.PickSimToShowInIntroductionTNS();
        }

        private void SetupRabbitholeJobTns()
        {
            RabbitholeTnsInfo tnsInfo = null;
            // The generic medical rabbit-hole job always uses the generic entry; other jobs look
            // up their rabbit hole by its string form.
            if (((RabbitHole != null) && (Id != JobId.GenericMedicalRabbitHoleJob)) && Medical.sRabbitholeJobTnsInfo.ContainsKey(RabbitHole.ToString()))
            {
                tnsInfo = Medical.sRabbitholeJobTnsInfo[RabbitHole.ToString()];
            }

            if (tnsInfo == null)
            {
                // Fallback when there is no rabbit hole or no entry for it.
                tnsInfo = Medical.sRabbitholeJobTnsInfo[kGenericRabbitHoleName];
            }

            if (tnsInfo != null)
            {
                mStartTnsKey = tnsInfo.StartTns;
                // The update key is the base key with a random number appended; for example, a
                // base key of "Upd" and a draw of 2 give "Upd2".
                mUpdateTnsKey = tnsInfo.UpdateTnsKey + RandomUtil.GetInt(tnsInfo.NumUpdateTns - 1);
            }
        }

        internal float GetInRabbitholeDuration()
        {
            // 0 means the length has not been drawn yet, so the first call picks a value and later
            // calls reuse it; ConfigureInteraction and InRabbitHole therefore get the same length.
            // Without static data it stays 0, and the next call tries again.
            if (mInRabbitholeDuration == 0)
            {
                JobStaticData data = Specification.JobStaticData;

                if (data != null)
                {
                    int[] sQueryJobTimeInRabbitHoleBounds = data.RabbitHoleDurationMinMax;

                    int min = sQueryJobTimeInRabbitHoleBounds[0];
                    int max = sQueryJobTimeInRabbitHoleBounds[1];
                    mInRabbitholeDuration = RandomUtil.GetInt(min, max);
                }
            }

            return mInRabbitholeDuration;
        }

        internal void ShowStartTns(Sim s)
        {
            // The sim is both the source of the text's gender and its substitution argument; the
            // key must have been set by SetupRabbitholeJobTns.
            string sRandomMedicalRabbitholeJobTns = Localization.LocalizeString(s.IsFemale, mStartTnsKey, new object[] { s });
            Occupation.ShowOccupationTNS(sRandomMedicalRabbitholeJobTns, s, false, false);
        }

        internal void ShowUpdateTns(Sim s)
        {
            string sRandomMedicalRabbitholeJobTns = Localization.LocalizeString(s.IsFemale, mUpdateTnsKey, new object[] { s });
            Occupation.ShowOccupationTNS(sRandomMedicalRabbitholeJobTns, s, false, false);
        }

        private void KeepOnLot(Sim sim)
        {
            // The wait receives the owner's created sim and the patient, and is added to the
            // patient's queue; WaitForSimPreWait runs as its pre-wait step.
            WaitForSim.Definition eventDef = new WaitForSim.Definition(new WaitForSim.WaitForSimDelegate(WaitForSimPreWait));
            // The highest value of its level, so that a talking partner's reaction (queued at this level with its
            // autonomy score) doesn't cancel the walk; a user-directed social, the exam too, still comes first.
            InteractionInstance instance = eventDef.CreateInstance(Specification.mOccupation.OwnerDescription.CreatedSim, sim, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior, float.MaxValue), true, true);
            sim.InteractionQueue.Add(instance);
            // Keeps the patient's autonomy at a high level of detail while it waits.
            sim.Autonomy.SetIsHighAutonomyLOD(true);
        }

        private bool WaitForSimPreWait(Sim actor, Sim target)
        {
            Lot lot = actor.LotCurrent;

            NotificationSystem.Format format = new NotificationSystem.Format();
            format.mActor = target;
            // The notification swaps the roles: target is shown as its actor and actor as its
            // target, and the text's gender follows actor.
            format.mTarget = actor;
            format.mIsTextFemale = new bool[] { actor.IsFemale };

            // If actor is already on the job's lot, the notification is shown at once and the wait
            // goes ahead.
            if (lot == Lot)
            {
                target.ShowTNSIfSelectable(format, TNSNames.ReadyForFollowUpExam, actor);
                return true;
            }

            if (Lot.IsResidentialLot)
            {
                // On a residential lot the sim routes to that lot's mailbox; on any other lot it
                // routes to the lot itself. A failed route returns false and shows no
                // notification.
                if (Mailbox.RouteToMailboxOnLot(actor, Lot))
                {
                    target.ShowTNSIfSelectable(format, TNSNames.ReadyForFollowUpExam, actor);
                    return true;
                }
            }
            else if (actor.RouteToLot(Lot.LotId))
            {
                target.ShowTNSIfSelectable(format, TNSNames.ReadyForFollowUpExam, actor);
                return true;
            }

            return false;
        }
    }
}
