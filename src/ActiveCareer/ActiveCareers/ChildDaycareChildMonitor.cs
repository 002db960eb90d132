/*
 * Monitors a school-age child during a daycare workday, adding homework and extra interactions on
 * top of the base daycare monitor. On setup it gives the child homework that is already partly
 * done, with a start percentage depending on whether the child is a problem child, and adds the
 * interactions, which PostLoad adds again after a load. Dispose takes them off the sim if it still
 * exists. Scoring adds a fixed bonus once that homework is complete, and motive data and the
 * bad-motive chance come from the after-school tables.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using System.Collections.Generic;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
    internal class ChildDaycareChildMonitor : DaycareChildMonitor
    {
        public ChildDaycareChildMonitor()
        {
        }

        public ChildDaycareChildMonitor(Sim sim, Daycare daycare, DaycareWorkdaySituation daycareSituation) : base(sim, daycare, daycareSituation)
        {
        }

        protected override void SetupStartingConditions(Sim daycareChild)
        {
            base.SetupStartingConditions(daycareChild);
            this.AddInteractions();
            // Homework is assigned first; OwnersHomework may still be null afterwards, so the
            // start percentage is only applied when homework exists.
            daycareChild.School.AddHomeworkToStudent(false);
            Homework ownersHomework = daycareChild.School.OwnersHomework;
            if (ownersHomework != null)
            {
                float homeworkStartPercent = this.GetHomeworkStartPercent();
                ownersHomework.PercentComplete = homeworkStartPercent;
            }
        }

        private void AddInteractions()
        {
            Sim childSim = base.ChildSim;
            childSim.AddInteraction(Daycare.HelpDaycareChildWithHomework.Singleton);
            // Every monitored child gets the homework help interaction, but TalkAboutProblems is
            // added only for children flagged as problem children by description id.
            if (Daycare.IsProblemChildStatic(childSim.SimDescription.SimDescriptionId))
            {
                childSim.AddInteraction(Daycare.TalkAboutProblems.Singleton);
            }
        }

        private float GetHomeworkStartPercent()
        {
            if (Daycare.IsProblemChildStatic(this.mChildSimDescId))
            {
                return Daycare.kHomeworkStartingPercentageProblemChild;
            }
            return Daycare.kHomeworkStartingPercentageNormal;
        }

        public override void PostLoad()
        {
            base.PostLoad();
            this.AddInteractions();
        }

        public override void Dispose()
        {
            // The sim is found again by its stored description id and checked for destruction, so
            // cleanup is skipped when the child has no live sim.
            SimDescription simDescription = SimDescription.Find(this.mChildSimDescId);
            if (simDescription != null)
            {
                Sim createdSim = simDescription.CreatedSim;
                if (createdSim != null && !createdSim.HasBeenDestroyed)
                {
                    // Both interaction types are removed whatever the child's problem status, and
                    // this happens before base disposal.
                    createdSim.RemoveInteractionByType(Daycare.TalkAboutProblems.Singleton);
                    createdSim.RemoveInteractionByType(Daycare.HelpDaycareChildWithHomework.Singleton);
                }
            }
            base.Dispose();
        }

        public override Dictionary<CommodityKind, Daycare.DaycareMotiveStaticData> GetMotiveDataDictionary()
        {
            return Daycare.sMotiveDataAfterschoolChild;
        }

        protected override float GetBadMotiveChance()
        {
            return Daycare.kDaycareAfterschoolChildChanceBadMotive;
        }

        public override int GetBonusScore()
        {
            // For example, a base score of 5 becomes 5 plus kBonusForFinishingAfterschoolHomework
            // only when the school's homework exists and IsComplete returns true.
            int num = base.GetBonusScore();
            SimDescription simDescription = SimDescription.Find(this.mChildSimDescId);
            if (simDescription != null)
            {
                School school = simDescription.CareerManager.School;
                if (school != null && school.OwnersHomework != null && school.OwnersHomework.IsComplete())
                {
                    num += Daycare.kBonusForFinishingAfterschoolHomework;
                }
            }
            return num;
        }

        public override string GetBonusScoreDebugString()
        {
            // The value tested is the full GetBonusScore result, base part included, so any
            // positive total produces the homework message.
            int bonusScore = this.GetBonusScore();
            if (bonusScore > 0)
            {
                return string.Concat(new object[]
                {
                    "Bonus score of ",
                    bonusScore,
                    " for completing homework"
                });
            }
            return "No bonus score for homework";
        }
    }
}
