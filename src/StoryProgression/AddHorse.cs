/*
 * Story progression action that gives one randomly chosen household a new horse. The constructor
 * picks the household and builds the horse's creation spec. Only the household id and that spec
 * are kept, and every later call looks the household up again by that id. UpdateDemographics
 * reports the expected change to the demographics that track pets. Execute creates the horse and
 * places it near a random box stall. If no one in the household has the Riding skill yet, Execute
 * also gives it to a random human teen or older.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;

namespace Sims3.Gameplay.StoryProgression
{
    class AddHorse : StoryAction
    {
        /// <summary>
        /// Chance passed to RandomChance01 in the constructor. At 0.6, about six in ten new horses
        /// get Child age, and the rest keep whatever age the spec has when Normalize runs.
        /// </summary>
        [Tunable, TunableComment("Percent (0-1) that the horse should be a foal.")]
        static float kFoalChance = 0.6f;
        /// <summary>
        /// Used only in Execute, and only when no household member has the Riding skill. The value
        /// goes straight to ForceSkillLevelUp.
        /// </summary>
        [TunableComment("Riding skill level a random teen or above sim will receive if no one else in the household has the riding skill.")]
        [Tunable]
        static int kNewRiderSkillLevel = 6;

        /// <summary>
        /// Stays zero when the constructor finds no candidate household, and IsValid treats zero as
        /// having no target.
        /// </summary>
        ulong mHouseholdId;
        /// <summary>
        /// Null whenever no household was chosen. UpdateDemographics and IsValid both test for
        /// this.
        /// </summary>
        CAS.SimUtils.PetCreationSpec mHorse;

        protected override bool IsMajorAction
        {
            get { return false; }
        }

        public AddHorse(ActionTuning tuning)
            : base(tuning)
        {
            // Candidates are households living in the world that are neither special nor active,
            // that have more box stalls than horses, and that can take a horse.
            List<Household> candidateHouseholds = new List<Household>();
            foreach (Household household in Household.GetHouseholdsLivingInWorld())
            {
                if (!household.IsSpecialHousehold && !household.IsActive)
                {
                    List<Sim> sims = household.GetSimsOfType(CASAGSAvailabilityFlags.AllHorsesMask);
                    int numBoxStalls = (int)household.LotHome.CountObjects<IBoxStall>();
                    int upkeep = sims.Count;
                    // The stall count must be strictly greater than the horse count. For example,
                    // 2 stalls and 1 horse qualify, but 2 stalls and 2 horses do not. A lot with
                    // no stalls never qualifies.
                    bool enoughStalls = numBoxStalls > upkeep;

                    if (enoughStalls && household.CanAddSpeciesToHousehold(CASAgeGenderFlags.Horse))
                    {
                        candidateHouseholds.Add(household);
                    }
                }
            }

            Household selectedHousehold = null;
            // With no candidates, selectedHousehold stays null and both fields keep their
            // defaults, so IsValid returns false.
            if (candidateHouseholds.Count > 0)
                selectedHousehold = RandomUtil.GetRandomObjectFromList<Household>(candidateHouseholds);

            if (selectedHousehold != null)
            {
                mHouseholdId = selectedHousehold.HouseholdId;

                mHorse = new CAS.SimUtils.PetCreationSpec();
                mHorse.Species = CASAgeGenderFlags.Horse;
                if (RandomUtil.RandomChance01(kFoalChance))
                    mHorse.Age = CASAgeGenderFlags.Child;

                // Normalize runs after the species and optional age are set, so it works on the
                // final choices.
                mHorse.Normalize();
            }
        }

        /// <summary>
        /// Builds a copy of the household with the horse added, then calls Modify on every
        /// demographic that does not ignore pets. Add is called only in a second loop, so every
        /// Modify has finished before any Add runs. Nothing happens if there is no horse spec or
        /// the household no longer exists.
        /// </summary>
        public override void UpdateDemographics(IEnumerable<Demographics.Demographic> demographics)
        {
            if (mHorse != null)
            {
                Household household = Household.Find(mHouseholdId);
                if (household != null)
                {
                    CAS.SimUtils.HouseholdCreationSpec householdSpec = CAS.SimUtils.HouseholdCreationSpec.MakeFromHousehold(household);
                    householdSpec.Sims.Add(mHorse);

                    foreach (Demographics.Demographic demographic in demographics)
                    {
                        if (!demographic.IgnorePets)
                            demographic.Modify(household, householdSpec);
                    }

                    foreach (Demographics.Demographic demographic in demographics)
                    {
                        if (!demographic.IgnorePets)
                            demographic.Add(mHorse);
                    }
                }
            }
        }

        public override bool IsValid()
        {
            if (mHouseholdId == 0 || mHorse == null)
                return false;
            return true;
        }

        public override void Execute()
        {
            Household household = Household.Find(mHouseholdId);

            if (household != null)
            {
                // If Instantiate returns null, Execute does nothing more.
                SimDescription child = mHorse.Instantiate();
                if (child != null)
                {
                    // The horse joins the household before SendSimHome, so it already belongs
                    // there when it is sent home.
                    household.Add(child);

                    child.SendSimHome();
                    Sim sim = child.CreatedSim;

                    // If the horse has no in-world sim, placement is skipped, but the Riding step
                    // below still runs.
                    if (sim != null)
                    {
                        // The stalls are counted again here because they may have changed since
                        // the constructor ran. With none, the horse keeps wherever SendSimHome put
                        // it.
                        List<IBoxStall> stalls = new List<IBoxStall>(household.LotHome.GetObjects<IBoxStall>());

                        if (stalls.Count > 0)
                        {
                            IBoxStall stall = RandomUtil.GetRandomObjectFromList<IBoxStall>(stalls);
                            World.FindGoodLocationParams stallParams = new World.FindGoodLocationParams(stall.Position);
                            GlobalFunctions.PlaceAtGoodLocation(sim, stallParams, false);
                        }
                    }

                    bool hasRider = false;
                    List<SimDescription> teens = new List<SimDescription>();

                    // The loop stops at the first member with Riding. The teens list may then be
                    // partial, but it is not used because hasRider is true.
                    foreach (SimDescription sd in household.SimDescriptions)
                    {
                        if (sd.SkillManager.HasElement(SkillNames.Riding))
                        {
                            hasRider = true;
                            break;
                        }
                        // IsHuman keeps the new horse and other pets out of the rider pool.
                        if (sd.TeenOrAbove && sd.IsHuman)
                            teens.Add(sd);
                    }

                    // One random teen-or-older member gets Riding at the tunable level, if the
                    // household has one.
                    if (!hasRider && teens.Count > 0)
                    {
                        SimDescription sd = RandomUtil.GetRandomObjectFromList<SimDescription>(teens);
                        sd.SkillManager.AddElement(SkillNames.Riding);
                        
                        // AddElement's result is read back through GetElement, and the level is
                        // forced only if the skill is found.
                        Skill skill = sd.SkillManager.GetElement(SkillNames.Riding);
                        if (skill != null)
                        {
                            skill.ForceSkillLevelUp(kNewRiderSkillLevel);
                        }
                    }
                }
            }
        }

        public override string ToString()
        {
            Household household = Household.Find(mHouseholdId);
            // Shows "???" when the household id no longer resolves.
            return base.ToString() + ": " + (household != null ? household.ToString() : "???");
        }

        /// <summary>
        /// Maps the "Add Horse" key to a new AddHorse built from the supplied tuning. The creation
        /// params are ignored.
        /// </summary>
        class Factory : StoryActionFactory
        {
            public override string[] GetActionKeys()
            {
                return new string[] { "Add Horse" };
            }

            public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
            {
                return new AddHorse(tuning);
            }
        }
    }
}
