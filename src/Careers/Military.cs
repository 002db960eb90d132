/*
 * Gives military Sims a temporary hourly performance bonus while a brave or oddly powerful Sim
 * works, and grants the hidden CanSalute trait once a promotion reaches the configured level.
 * StartWorking and FinishWorking must run in pairs, because mPerformanceModifier holds the amount
 * the first adds and the second subtracts. The nested abstract event moves a Sim into another
 * career at a random level near the current one, after showing a localized prompt. Its two
 * subclasses choose Science or Law Enforcement as the target, and each requires a visible skill
 * before the Sim is eligible.
 */
#region

using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using System.Collections.Generic;
#endregion
namespace Sims3.Gameplay.Careers
{
    public class Military : Career
    {
        public static int CivilianSalute
        {
            get
            {
                // With the default tuning this is level 9.
                return kLevelCiviliansSalute;
            }
        }

        public static int MilitarySalute
        {
            get
            {
                // This is the same level that GivePromotionRewardObjects uses to grant CanSalute.
                return kLevelInferiorOfficersSalute;
            }
        }

        public Military()
        {
        }

        public Military(XmlDbRow myRow, XmlDbTable levelTable, XmlDbTable eventDataTable)
            : base(myRow, levelTable, eventDataTable)
        {
        }

        public override void StartWorking()
        {
            // Resetting first means a Sim who qualified on an earlier shift but no longer does
            // gets no bonus, and nothing is later subtracted for them.
            mPerformanceModifier = 0f;
            // The trait check works from the description alone; the IsBrave and buff checks need
            // an instantiated Sim, so they sit behind the null check.
            if (OwnerDescription.TraitManager.HasElement(TraitNames.Brave) || OwnerDescription.CreatedSim != null && (OwnerDescription.CreatedSim.IsBrave || OwnerDescription.CreatedSim.BuffManager.HasElement(BuffNames.OddlyPowerful)))
            {
                mPerformanceModifier = TraitTuning.BraveTraitSimPerformanceBonus;
                PerformanceBonusPerHour += mPerformanceModifier;
            }
            base.StartWorking();
        }

        public override void FinishWorking()
        {
            // This removes exactly what StartWorking added, which is zero when no bonus applied.
            PerformanceBonusPerHour -= mPerformanceModifier;
            base.FinishWorking();
        }

        protected override void GivePromotionRewardObjects(CareerLevel newLevel)
        {
            // With the default of 4, a promotion to level 4 or any higher level adds the trait.
            if (newLevel.Level >= kLevelInferiorOfficersSalute)
            {
                OwnerDescription.TraitManager.AddHiddenElement(TraitNames.CanSalute);
            }
            base.GivePromotionRewardObjects(newLevel);
        }

        /// <summary>
        /// Nothing is written, so mPerformanceModifier is not saved by this class.
        /// </summary>
        protected override bool ExportContent(IPropertyStreamWriter writer)
        {
            return true;
        }

        protected override bool ImportContent(IPropertyStreamReader reader)
        {
            return true;
        }

        [Tunable, TunableComment("Career level when sims start being saluted by lower ranked Military officials.  Actually the career level where they gain the trait CanSalute.")]
        private static int kLevelInferiorOfficersSalute = 4;

        [Tunable, TunableComment("Career level when sims start being saluted by civilians.")]
        private static int kLevelCiviliansSalute = 9;

        [Tunable, TunableComment("Broadcaster that causes other Sims to salute a military Sim.")]
        private static ReactionBroadcasterParams kSaluteBroadcasterParams = new ReactionBroadcasterParams();

        /// <summary>
        /// The amount added to PerformanceBonusPerHour for the current shift.
        /// </summary>
        private float mPerformanceModifier;

        /// <summary>
        /// A career event that transfers a military Sim to the career given by mNewCareer, into its
        /// "Base" branch.
        /// </summary>
        public abstract class TransferFromMilitary : EventTransferToDifferentCareer
        {
            public TransferFromMilitary(XmlDbRow row, Dictionary<string, Dictionary<int, CareerLevel>> careerLevels, string careerName, OccupationNames newCareer)
                : base(row, careerLevels, careerName)
            {
                mNewCareer = newCareer;
            }

            public TransferFromMilitary()
            {
            }

            private readonly OccupationNames mNewCareer;

            protected abstract string TransferStringKey { get; }

            protected override Occupation NewCareer
            {
                get
                {
                    // The career is looked up on every access instead of being stored.
                    return CareerManager.GetStaticCareer(mNewCareer);
                }
            }

            protected override string BranchName
            {
                get
                {
                    return "Base";
                }
            }

            protected override int GetNewCareerLevel(Career oldCareer)
            {
                var curLevel = oldCareer.CurLevel.Level;
                // The level is drawn at random from the range curLevel - 1 to curLevel + 1. For
                // example, a Sim at level 5 lands near level 5.
                var newCareerLevel = RandomUtil.GetInt(curLevel - 1, curLevel + 1);
                return newCareerLevel;
            }

            public override void RunEvent(Career c)
            {
                var num = GetNewCareerLevel(c);
                CareerLevel curLevel = null;
                // If the target occupation is not a Career, the event does nothing.
                var asCareer = NewCareer as Career;
                if (asCareer == null)
                {
                    return;
                }

                // The first branch whose level table contains the drawn level is used. If no
                // branch has that level, the method ends with no prompt and no transfer.
                foreach (Dictionary<int, CareerLevel> dictionary in asCareer.CareerLevels.Values)
                {
                    if (dictionary.TryGetValue(num, out curLevel))
                    {
                        // This stays a default ObjectGuid when the Sim is not instantiated.
                        var sim = new ObjectGuid();
                        if (c.OwnerDescription.CreatedSim != null)
                        {
                            sim = c.OwnerDescription.CreatedSim.ObjectId;
                        }

                        var careerManager = c.OwnerDescription.CareerManager;
                        var occupation2 = careerManager.Occupation;
                        // The arguments are the Sim, the new level's name and number, then the
                        // current job title and level.
                        var ok = Display(Localization.LocalizeString(c.OwnerDescription.IsFemale, TransferStringKey, new object[]
                        {
                            c.OwnerDescription,
                            curLevel.GetLocalizedName(c.OwnerDescription),
                            curLevel.Level,
                            occupation2.CurLevelJobTitle,
                            occupation2.Level
                        }), sim, c.OwnerDescription.IsFemale, c);
                        // A false result from Display ends the event without transferring the Sim.
                        if (!ok)
                        {
                            break;
                        }

                        DoTransfer(c, num);
                        break;
                    }
                }
            }
        }

        public class TransferToScienceCareer : TransferFromMilitary
        {
            public TransferToScienceCareer(XmlDbRow row, Dictionary<string, Dictionary<int, CareerLevel>> careerLevels, string careerName)
                : base(row, careerLevels, careerName, OccupationNames.Science)
            {
            }

            private TransferToScienceCareer()
            {
            }

            protected override string TransferStringKey
            {
                get
                {
                    return "Gameplay/Careers/Military/TransferToScienceCareer:TransferToScienceCareer";
                }
            }

            public override bool IsEligible(Career c)
            {
                // Handiness must be visible to the player before the base eligibility checks run.
                return c.OwnerDescription.SkillManager.IsPlayerVisible(SkillNames.Handiness) && base.IsEligible(c);
            }
        }

        public class TransferToLawEnforcementCareer : TransferFromMilitary
        {
            public TransferToLawEnforcementCareer(XmlDbRow row, Dictionary<string, Dictionary<int, CareerLevel>> careerLevels, string careerName)
                : base(row, careerLevels, careerName, OccupationNames.LawEnforcement)
            {
            }

            private TransferToLawEnforcementCareer()
            {
            }

            protected override string TransferStringKey
            {
                get
                {
                    return "Gameplay/Careers/Military/TransferToLawEnforcementCareer:TransferToLawEnforcementCareer";
                }
            }

            public override bool IsEligible(Career c)
            {
                // Athletic must be visible to the player before the base eligibility checks run.
                return c.OwnerDescription.SkillManager.IsPlayerVisible(SkillNames.Athletic) && base.IsEligible(c);
            }
        }
    }
}
