/*
 * Handles university graduation: where a Sim graduates and what happens when they do. GraduateSim
 * hands the Sim to the first Annex rabbit hole when it implements IHandleUniversityGraduation.
 * Otherwise an instantiated Sim gets a GraduateInPlace interaction. That interaction dresses the
 * Sim in a degree-specific uniform from GetGraduationUniform, calls ApplyGraduationEffects for the
 * notification, diploma, trait and buff, and continues into CelebrateGraduation. The visitor and
 * graduating-Sim wrappers forward to that same rabbit hole, looked up afresh on every call, and a
 * single situation instance is created lazily into sInstance.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Academics
{
    public class CollegeGraduation : RootSituation
    {
        #region Class Constants

        public const string   kGraduationSpinAnimation = "a_graduation_changeClothes_x";
        public const ProductVersion kGraduationSpinProductVersion = ProductVersion.EP9;

        public const string   kGraduateSting = "sting_graduation_generic";

        public const string   kMaleElderGraduationUniform       = "emBodyEP9Graduation";
        public const string   kMaleGraduationUniform            = "amBodyEP9Graduation";
        public const string   kFemaleElderGraduationUniform     = "efBodyEP9Graduation";
        public const string   kFemaleGraduationUniform          = "afBodyEP9Graduation";
        public const string   kPartyMaleElderGraduationUniform     = "emBodyEP9GraduationParty";
        public const string   kPartyMaleGraduationUniform          = "amBodyEP9GraduationParty";
        public const string   kPartyFemaleElderGraduationUniform   = "efBodyEP9GraduationParty";
        public const string   kPartyFemaleGraduationUniform        = "afBodyEP9GraduationParty";
        #endregion

        #region Member Variables
        protected RabbitHole mGraduationLocation;
        #endregion

        #region Private Class Constants
        /// <summary>
        /// Middle part of every uniform name built in GetGraduationUniform, between the age/gender
        /// prefix and the degree suffix.
        /// </summary>
        private static readonly string kBaseGradUniformName = "BodyEP9Graduation";
        #endregion

        #region Setup

        protected CollegeGraduation() { }

        /// <summary>
        /// graduationLocation must be non-null, since its proxy's lot is read to place the
        /// situation.
        /// </summary>
        protected CollegeGraduation(RabbitHole graduationLocation) :
            base(graduationLocation.RabbitHoleProxy.LotCurrent)
        {
            mGraduationLocation = graduationLocation;
        }

        // The graduation keeps no Sims of its own (no fields or lists of participants), so a Sim
        // that is deleted leaves nothing to clean up here.
        protected override void OnParticipantDeleted(Sim participant)
        {
        }

        protected static CollegeGraduation CreateCollegeGraduationSituation(RabbitHole graduationLocation)
        {
            CollegeGraduation situation = new CollegeGraduation(graduationLocation);

            return situation;
        }

        /// <summary>
        /// Only the first Annex rabbit hole is considered; if it does not implement
        /// IHandleUniversityGraduation the result is null even when later ones might.
        /// </summary>
        public static RabbitHole GetGraduationRabbitHole()
        {
            List<RabbitHole> rabbitHoles = RabbitHole.GetRabbitHolesOfType(RabbitHoleType.Annex);
            if ((rabbitHoles != null) && (rabbitHoles.Count > 0) && (rabbitHoles[0] is IHandleUniversityGraduation))
            {
                return rabbitHoles[0];
            }
            return null;
        }

        #endregion

        protected static CollegeGraduation sInstance = null;

        /// <summary>
        /// When no graduation rabbit hole exists, sInstance stays null and the lookup is retried on
        /// the next call; once set, the same instance is returned every time.
        /// </summary>
        public static CollegeGraduation GetCollegeGraduationSituationAndIfNecessaryStartOne()
        {
            if (sInstance == null)
            {
                RabbitHole graduationRabbitHole = GetGraduationRabbitHole();

                if (graduationRabbitHole != null)
                {
                    sInstance = CreateCollegeGraduationSituation(graduationRabbitHole);
                }
            }
            return sInstance;
        }

        /// <summary>
        /// Returns either ResourceKey.kInvalidResourceKey or the key produced by
        /// Sim.CreateAndAddTempOutfit, so callers only need to compare against the invalid key.
        /// </summary>
        public static ResourceKey GetGraduationUniform(Sim sim)
        {
            ResourceKey uniformKey = ResourceKey.kInvalidResourceKey;


            AcademicDegreeNames uniformDegree = AcademicDegreeNames.Undefined;

            // The degree the Sim is studying in an academic career takes priority; only without
            // one is a completed degree picked at random.
            if ((sim.CareerManager != null) && (sim.CareerManager.OccupationAsAcademicCareer != null) && (sim.CareerManager.OccupationAsAcademicCareer.DegreeInformation != null))
            {
                uniformDegree = sim.CareerManager.OccupationAsAcademicCareer.DegreeInformation.AcademicDegreeName;
            }
            else if ((sim.CareerManager != null) && (sim.CareerManager.DegreeManager != null))
            {
                // An empty completed list leaves uniformDegree Undefined, so no uniform is built.
                List<IDegreeEntry> allDegrees = sim.CareerManager.DegreeManager.GetCompletedDegreeEntries();
                if (allDegrees.Count > 0)
                {
                    uniformDegree = (AcademicDegreeNames)RandomUtil.GetRandomObjectFromList<IDegreeEntry>(allDegrees).DegreeGuid;
                }
            }

            // if uniformDegree is valid
            if (uniformDegree != AcademicDegreeNames.Undefined)
            {
                // construct outfit key
                string uniformName = "";
                // Example: an elder female with a Business degree yields "ef" +
                // kBaseGradUniformName + "Business", matching the pattern of the named uniform
                // constants above.
                if (sim.SimDescription.Elder)
                    uniformName += "e";
                else
                    uniformName += "a";

                if (sim.IsFemale)
                    uniformName += "f";
                else
                    uniformName += "m";

                uniformName += kBaseGradUniformName;

                switch (uniformDegree)
                {
                    case AcademicDegreeNames.Physical_Education:
                        uniformName += "PhysEd";
                        break;
                    case AcademicDegreeNames.Fine_Art:
                        uniformName += "FineArts";
                        break;
                    case AcademicDegreeNames.Communication:
                        uniformName += "Comm";
                        break;
                    case AcademicDegreeNames.Business:
                        uniformName += "Business";
                        break;
                    case AcademicDegreeNames.Science:
                        uniformName += "ScienceMed";
                        break;
                    // Degrees without a listed suffix return the invalid key at once, skipping
                    // outfit creation.
                    default:
                        return ResourceKey.kInvalidResourceKey;
                }

                // The key is resolved against kGraduationSpinProductVersion; if that fails, the
                // invalid key falls through to the final return.
                uniformKey = ResourceKey.CreateOutfitKeyFromProductVersion(uniformName, kGraduationSpinProductVersion);

                // if the outfit key is valid, return a new temp outfit
                if (uniformKey != ResourceKey.kInvalidResourceKey)
                {
                    return Sim.CreateAndAddTempOutfit(sim, uniformKey);
                }
            }
            return uniformKey;
        }
        #region Add Visitors Wrappers

        public static void AddForeignVisitor(MiniSimDescription visitor)
        {
            IHandleUniversityGraduation graduationLocation = GetGraduationRabbitHole() as IHandleUniversityGraduation;
            if (graduationLocation != null)
            {
                graduationLocation.AddForeignVisitor(visitor);
            }
        }

        public static void AddLocalVisitor(SimDescription visitor)
        {
            IHandleUniversityGraduation graduationLocation = GetGraduationRabbitHole() as IHandleUniversityGraduation;
            if (graduationLocation != null)
            {
                graduationLocation.AddLocalVisitor(visitor);
            }
        }

        public static bool IsVisitor(SimDescription visitor)
        {
            IHandleUniversityGraduation graduationLocation = GetGraduationRabbitHole() as IHandleUniversityGraduation;
            return (graduationLocation != null) && graduationLocation.IsVisitor(visitor);
        }

        public static bool IsVisitor(MiniSimDescription visitor)
        {
            IHandleUniversityGraduation graduationLocation = GetGraduationRabbitHole() as IHandleUniversityGraduation;
            return (graduationLocation != null) && graduationLocation.IsVisitor(visitor);
        }

        public static int GraduationGuestListCount()
        {
            return 0;
        }

        /// <summary>
        /// Nothing happens when either argument is null, or when there is no graduation location
        /// and the Sim is not instantiated.
        /// </summary>
        public static void GraduateSim(SimDescription simDesc, AcademicDegree degree)
        {
            if (simDesc != null && degree != null)
            {
                IHandleUniversityGraduation graduationLocation = GetGraduationRabbitHole() as IHandleUniversityGraduation;
                if (graduationLocation != null)
                {
                    // With a graduation location the ceremony is deferred to that rabbit hole's
                    // list instead of running immediately.
                    graduationLocation.AddSimToGraduationList(simDesc, degree);
                }
                else if (simDesc.CreatedSim != null)
                {
                    // Queued next at high priority as a self-interaction, so the Sim graduates on
                    // the spot.
                    GraduateInPlace graduateInPlace =
                        GraduateInPlace.Singleton.CreateInstance(simDesc.CreatedSim, simDesc.CreatedSim,
                            new InteractionPriority(InteractionPriorityLevel.High), false, false) as GraduateInPlace;
                    simDesc.CreatedSim.InteractionQueue.AddNext(graduateInPlace);
                    // Removes the conversation topic, presumably because the graduation is
                    // happening now rather than at a ceremony.
                    ActiveTopic.RemoveTopicFromSim(simDesc.CreatedSim, "University Graduation");
                }
            }
        }

        #endregion

        public static bool IsSimGraduating(SimDescription simDesc)
        {
            IHandleUniversityGraduation graduationLocation = GetGraduationRabbitHole() as IHandleUniversityGraduation;
            return (graduationLocation != null) && graduationLocation.IsSimGraduating(simDesc);
        }

        /// <summary>
        /// Effects apply only to a completed degree; otherwise nothing is granted and false is
        /// returned so the caller can tell.
        /// </summary>
        public static bool ApplyGraduationEffects(Sim sim, AcademicDegree degree, string universityName)
        {
            if (sim != null && degree != null && degree.IsDegreeCompleted)
            {
                sim.ShowTNSAndPlayStingIfSelectable("sting_ep9_graduation",
                    TNSNames.CollegeGraduationInfo,(Sim)sim, (Sim)sim,
                    null,
                    null,
                    sim.IsFemale, sim.IsFemale, new object[] { sim, degree.DegreeName });

                // Diploma, bonus trait and buff are granted before the degree is marked, so
                // SetRewardsGranted reflects rewards already given.
                GiveDiploma(sim, universityName, degree);
                GrantBonusTrait(sim);

                GiveGraduationBuffs(sim);

                degree.SetRewardsGranted();
                return true;
            }

            return false;
        }

        public static void GiveGraduationBuffs(Sim sim)
        {
            if (sim != null)
            {
                sim.BuffManager.AddElement(BuffNames.IGraduatedFromUniversity, Origin.FromUniversityGraduation);
            }
        }

        public static void GiveDiploma(Sim sim, string schoolName, AcademicDegree degree)
        {
            degree.GiveUniversityDiploma(sim, schoolName);
        }

        /// <summary>
        /// Sims for which IsEP11Bot is true get no trait and no picker.
        /// </summary>
        public static void GrantBonusTrait(Sim sim)
        {
            if (!sim.IsEP11Bot)
            {
                sim.TraitManager.UniversityGraduateTraitEnabled = true;
                if (sim.IsSelectable)
                {
                    // The trait picker is scheduled as a one-shot simulator object rather than
                    // shown inline, so the dialog opens on a later simulator tick.
                    Simulator.AddObject(
                        new OneShotFunctionWithParams(HudModel.ShowTraitsPickerDialogForUniversityGraduateTrait, sim));
                }
            }
        }

        #region Nested Classes

        public class GraduateInPlace : Interaction<Sim, Sim>
        {
            private AcademicDegree mDegree = null;

            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            private new sealed class Definition : SoloSimInteractionDefinition<GraduateInPlace>
            {
            }

            /// <summary>
            /// When no degree was assigned, the one for the Actor's last studied degree is used.
            /// </summary>
            public override void ConfigureInteraction()
            {
                if (mDegree == null)
                {
                    mDegree = this.Actor.CareerManager.DegreeManager.GetElement(this.Actor.CareerManager.DegreeManager.LastStudiedDegree);
                }
                base.ConfigureInteraction();
            }

            /// <summary>
            /// The uniform switch is skipped when no valid uniform key exists, but effects and
            /// celebration still follow.
            /// </summary>
            protected override bool Run()
            {
                ResourceKey outfitKey = CollegeGraduation.GetGraduationUniform(Actor);
                if (outfitKey != ResourceKey.kInvalidResourceKey)
                {
                    Actor.GraduationOutfitKey = outfitKey;
                    Sim.SwitchOutfitHelper helper = new Sim.SwitchOutfitHelper(Actor, outfitKey);
                    Actor.SwitchToOutfitWithSpin(helper);
                }

                // If mDegree is null or not completed, this returns false and grants nothing; the
                // celebration is queued regardless.
                CollegeGraduation.ApplyGraduationEffects(Actor, mDegree, AcademicsUtility.kUniversityName);

                InteractionInstance celebrateGraduation =
                    CelebrateGraduation.Singleton.CreateInstance(Actor, Actor, this.GetPriority(),
                        Autonomous, CancellableByPlayer);
                // Pushed as a continuation with the same priority and flags, so the celebration
                // follows this interaction directly.
                Actor.InteractionQueue.PushAsContinuation(celebrateGraduation,true);

                return true;
            }
        }

        public class CelebrateGraduation : Interaction<Sim, Sim>
        {
            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            public sealed class Definition : SoloSimInteractionDefinition<CelebrateGraduation>
            {
                /// <summary>
                /// Always available; no conditions gate the celebration.
                /// </summary>
                protected override bool Test(Sim actor, Sim target, bool isAutonomous,
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                // Enters the celebration state machine with the Actor as "x" and plays its exit
                // state, so the whole animation runs within Run.
                EnterStateMachine("CelebrateCollegeGraduation", "EnterCelebrate", "x");
                AnimateSim("ExitCelebrate");

                return true;
            }
        }

        #endregion
    }
}
