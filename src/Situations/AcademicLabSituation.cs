/*
 * Runs a single lab session on one lot for one academic major, kept in a persisted static so there
 * is at most one at a time and Create replaces any existing session. Initialize collects the lot's
 * objects that fit the major, and the BeAtAcademicLab child state then pushes every student toward
 * a lab activity. PushLabSituationInteraction either sends an off-lot student to the lot or forces
 * a random lab interaction from a valid object in the student's inventory or on the lot. Its
 * finish callback calls it again, which keeps students busy until the session ends, and its fail
 * callback drops students who are not on the lot. AttendAcademicLabSituation is the self-targeted
 * interaction that adds a sim to the running session.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Careers;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Situations
{
    public class AcademicLabSituation : AcademicSituationBase
    {
        [PersistableStatic]
        private static AcademicLabSituation sSituation;
        /// <summary>
        /// Lab objects on the lot that fit the major; filled in Initialize and set to null in
        /// CleanUp.
        /// </summary>
        List<IAcademicLabObject> mAcademicLabObjects;

        public static AcademicLabSituation Instance
        {
            get { return sSituation; }
        }

        public static AcademicLabSituation Create(Lot lot, AcademicDegreeNames major, float endTime)
        {
            // Exits any earlier session first, so there is never more than one.
            if (sSituation != null)
            {
                Destroy();
            }

            sSituation = new AcademicLabSituation(lot, major, endTime);
            return sSituation;
        }

        public static void Destroy()
        {
            if (sSituation != null)
            {
                if (sSituation != null)
                {
                    sSituation.Exit();
                    sSituation = null;
                }
            }
        }

        protected AcademicLabSituation()
        {
        }

        public AcademicLabSituation(Lot lot, AcademicDegreeNames major, float endTime)
            : base(lot, major, endTime)
        {
        }

        /// <summary>
        /// Maps the major to its lab commodity; any other major gives CommodityKind.None.
        /// </summary>
        public override CommodityKind DrivingCommodity
        {
            get
            {
                switch (Major)
                {
                    case AcademicDegreeNames.Business:
                        return CommodityKind.BeAtAcademicBusinessLab;

                    case AcademicDegreeNames.Technology:
                        return CommodityKind.BeAtAcademicTechnologyLab;

                    case AcademicDegreeNames.Science:
                        return CommodityKind.BeAtAcademicScienceLab;

                    case AcademicDegreeNames.FineArts:
                        return CommodityKind.BeAtAcademicFineArtsLab;

                    case AcademicDegreeNames.Communications:
                        return CommodityKind.BeAtAcademicCommunicationsLab;

                    case AcademicDegreeNames.PhysicalEducation:
                        return CommodityKind.BeAtAcademicPhysEdLab;

                    default:
                        return CommodityKind.None;
                }
            }
        }

        public override void GoToAfterInitializationState()
        {
            SetState(new BeAtAcademicLab(this));
        }

        public override void CleanUpInstance()
        {
            // Clears the static so Instance no longer returns a session that has been cleaned up.
            sSituation = null;
        }

        public override void Initialize(Situation parent)
        {
            base.Initialize(parent);
            // The lot is scanned only once, here, so lab objects placed later are not in this
            // list.
            mAcademicLabObjects = Lot.GetObjects<IAcademicLabObject>(ItemTestFunction);
        }

        /// <summary>
        /// Two overloads give the same degree test to predicates of either shape; the form taking a
        /// game object rejects anything that is not a lab object and ignores its custom data.
        /// </summary>
        public bool ItemTestFunction(IAcademicLabObject test)
        {
            return test.IsObjectValidForAssociatedDegree(Major);
        }

        public bool ItemTestFunction(IGameObject obj, object customData)
        {
            IAcademicLabObject go = obj as IAcademicLabObject;
            if (go != null)
                return go.IsObjectValidForAssociatedDegree(Major);
            return false;
        }

        protected override void CleanUp()
        {
            base.CleanUp();
            mAcademicLabObjects = null;
        }

        public void PushLabSituationInteraction(Sim sim)
        {
            // Pushes nothing unless the current context can yield.
            if (!Simulator.CheckYieldingContext(false))
            {
                return;
            }

            if (sim == null || sim.HasBeenDestroyed)
                return;

            if (sim.LotCurrent.LotId != Lot.LotId)
            {
                // Sends the sim to the lot only if a visit is not already queued, so repeated
                // calls do not stack visits; once the visit finishes, the finish callback comes
                // back here and this time picks a lab activity.
                if (!sim.InteractionQueue.HasInteractionOfType(typeof(VisitCommunityLot.Definition)))
                    base.ForceSituationSpecificInteraction(Lot, sim, VisitCommunityLot.NoAdditionalActionsSingleton, null, new Callback(LabSituationFinished),
                        new Callback(LabSituationFailed), new InteractionPriority(InteractionPriorityLevel.UserDirected, 1.0f));
                return;
            }

            // The sim's own inventory is searched first, and lot objects are added to the result.
            // With no valid lab object in either place, the student gets no lab activity.
            List<IAcademicLabObject> labObjs = sim.Inventory.FindAll<IAcademicLabObject>(true, ItemTestFunction);

            // FindAll may give null, and a fresh list lets the lot objects still be added.
            if (labObjs == null)
                labObjs = new List<IAcademicLabObject>();

            // Inventory and lot objects are pooled in one list, so each entry has the same chance:
            // with one inventory object and three lot objects, each has a one-in-four chance.
            if (mAcademicLabObjects != null && mAcademicLabObjects.Count > 0)
                labObjs.AddRange(mAcademicLabObjects);

            if (labObjs.Count <= 0)
                return;

            IAcademicLabObject randLabObj = RandomUtil.GetRandomObjectFromList(labObjs);

            InteractionDefinition labInter = randLabObj.GetRandomLabInteractionForAssociatedDegree(Major);

            // With no interaction for this major, the student is left idle, and because nothing
            // was pushed, no callback will push again.
            if (labInter == null)
                return;

            base.ForceSituationSpecificInteraction(randLabObj, sim, labInter, null, new Callback(LabSituationFinished),
                new Callback(LabSituationFailed), new InteractionPriority(InteractionPriorityLevel.UserDirected, 1.0f));
        }

        void LabSituationFinished(Sim actor, float x)
        {
            // Chains the next activity as soon as one ends, so students keep working in the lab
            // until something else stops them.
            PushLabSituationInteraction(actor);
        }

        void LabSituationFailed(Sim actor, float x)
        {
            // A failure only removes students who are off the lot, for example when the trip there
            // failed; a student on the lot who fails stays enrolled but gets no new push.
            if (actor.LotCurrent.LotId != Lot.LotId)
            {
                RemoveSim(actor);
                mStudents.Remove(actor);
            }
        }

        public class BeAtAcademicLab : ChildSituation<AcademicLabSituation>
        {
            private BeAtAcademicLab()
            {
            }

            public BeAtAcademicLab(AcademicLabSituation parent)
                : base(parent)
            {
            }

            public override void Init(AcademicLabSituation parent)
            {
                // Loops over a copy so that changes to mStudents while the pushes run cannot
                // disturb the loop.
                List<Sim> students = new List<Sim>(parent.mStudents);
                foreach (Sim student in students)
                {
                    Parent.PushLabSituationInteraction(student);
                }
            }
        }
    }

    /// <summary>
    /// The sim runs this on itself, as Definition.Test requires, to join the current lab session.
    /// </summary>
    public class AttendAcademicLabSituation : Interaction<Sim, Sim>, ITakeSimToWorkLocation
    {
        public static readonly InteractionDefinition Singleton = new Definition();
        bool mIsTakingSimToWorkLocation;

        public bool IsTakingSimToWorkLocation
        {
            get { return mIsTakingSimToWorkLocation; }
            set { mIsTakingSimToWorkLocation = value; }
        }

        protected override bool Run()
        {
            // Adds the sim to the session before the push, so the sim is counted among its people
            // when its callbacks run.
            AcademicLabSituation.Instance.AddPerson(Actor);
            AcademicLabSituation.Instance.PushLabSituationInteraction(Actor);

            return true;
        }

        public bool IsTakingSimToWork()
        {
            return mIsTakingSimToWorkLocation;
        }

        public void SetTakingSimToWork()
        {
            mIsTakingSimToWorkLocation = true;
        }

        private sealed class Definition : InteractionDefinition<Sim, Sim, AttendAcademicLabSituation>
        {
            /// <summary>
            /// Allowed only when actor and target are the same sim, a session exists, and that
            /// session accepts the sim through CanJoin.
            /// </summary>
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (a != target)
                    return false;

                if (AcademicLabSituation.Instance == null)
                    return false;

                return AcademicLabSituation.Instance.CanJoin(a);
            }
        }
    }
}
