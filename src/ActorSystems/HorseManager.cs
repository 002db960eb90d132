/*
 * Extends PetManager with horse-specific state: genetic mane, tail, hoof and beard colours,
 * untrained-horse training progress, and a timer for foal separation. Callers run
 * DoFoalMotherRelationshipEnvironmentEffects to grant or clear foal and mother buffs from
 * household, distance and box-stall checks. Saddling and unsaddling start and stop a repeating
 * alarm whose callback adds training points until the UntrainedHorse trait is removed. Static
 * helpers price horses from age, traits, skills, a random base and champion ancestry, pick a horse
 * for an NPC to ride, and pass startle tunables to the deer logic. ExportContent and ImportContent
 * save the colours, genetic part keys and clone flag under fixed hash keys that both methods must
 * share.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.ActorSystems
{
    public class HorseManager : PetManager
    {
        #region Constants
        /// <summary>
        /// Property-stream keys for the three genetic part resource keys; ExportContent and
        /// ImportContent both use them, so changing one leaves saved data unreadable under the new
        /// key.
        /// </summary>
        const uint kHashGeneticManeKey = 0x5D30D414;
        const uint kHashGeneticTailKey = 0x6E10EBB5;
        const uint kHashGeneticHoofKey = 0x9277A60B;

        /// <summary>
        /// Per-slot stream keys for the four colour slots of each part; they are gathered into the
        /// s*HairColorKeys arrays below, which index them by slot.
        /// </summary>
        const uint kHashManeColor1Key = 0x99A746AF;
        const uint kHashManeColor2Key = 0x195B124E;
        const uint kHashManeColor3Key = 0xBC833A45;
        const uint kHashManeColor4Key = 0xAACC6664;
        const uint kHashTailColor1Key = 0xA06CEC56;
        const uint kHashTailColor2Key = 0x20B920B7;
        const uint kHashTailColor3Key = 0x8FA84118;
        const uint kHashTailColor4Key = 0xD89381E1;

        const uint kHashHoofColor1Key = 0x5E8B86BC;
        const uint kHashHoofColor2Key = 0x44A1C931;
        const uint kHashHoofColor3Key = 0xA179A13A;
        const uint kHashHoofColor4Key = 0x4FE0D007;

        const uint kHashBeardColor1Key = 0xB9AC6580;
        const uint kHashBeardColor2Key = 0x7061C0D5;
        const uint kHashBeardColor3Key = 0x0C9A99DE;
        const uint kHashBeardColor4Key = 0x11BFA673;

        /// <summary>
        /// Stream key for the IsACloneOfAnotherHorse flag, written last in ExportContent and read
        /// last in ImportContent.
        /// </summary>
        const uint kIsACloneOfAnotherHorse = 0x18C2BADE;

        /// <summary>
        /// Compared against squared distance in DoFoalRelationshipEnvironmentEffects, so the
        /// default 15 is checked as 225.
        /// </summary>
        [TunableComment("Float. If a foal and its mother is within this distance of each other, the foal gets a \"Near Mother\" buff"), Tunable]
        public static float kFoalNearMotherDistance = 15.0f;
        /// <summary>
        /// Distances between the near radius and this one, 15 to 30 by default, form a middle band:
        /// no near buff is given and the away timer is reset.
        /// </summary>
        [Tunable,
        TunableComment("Float. If a foal and its mother is this distance apart, the foal gets a \"Away From Mother\" buff and the mother gets the \"Away From Foal\" buff")]
        private static float kFoalAwayFromMotherDistance = 30.0f;
        /// <summary>
        /// The away buff is added only after the foal has stayed beyond the away distance, or in a
        /// different stall from its mother, for longer than this many hours.
        /// </summary>
        [Tunable,
        TunableComment("Float. If a foal and its mother is away from each other for this many hours, the foal gets a \"Away From Mother\" buff and the mother gets the \"Away From Foal\" buff")]
        private static float kFoalAwayFromMotherHours = 1.0f;
        [TunableComment("Float. Social Motive Delta on a foal when it has the \"Away From Mother\" buff. Negative numbers indicate faster decay."), Tunable]
        public static float kFoalAwayFromMotherSocialDecayPerHour = -25.0f;
        [TunableComment("Kick: Negative float.  The amount to change the sim's fun motive by after being kicked."), Tunable]
        public static float kKickFunDeltaSim = -10.0f;
        [TunableComment("Kick: Positive float.  The amount to change the horse's fun motive by after kicking.  Only Ornery horses will get this fun bonus."), Tunable]
        public static float kKickFunDeltaOrneryHorse = 10.0f;
        [Tunable,
        TunableComment("Kick: Negative float.  The amount to change the LTR Liking between horse and human after kicking.")]
        public static float kKickLTRLikingDelta = -10.0f;
        [TunableComment("Float. How long a horse must eat in Sim minutes before getting the Extra Nutritious buff."), Tunable]
        public static float kTimeToEatBeforeGainingExtraNutritiousBuff = 5.0f;
        [Tunable,
        TunableComment("Float. Skill gain rate additive modifier applied to all skills when horse has the Extra Nutritious buff. Note: this is *not* a multiplier.")]
        public static float kExtraNutritiousSkillGainRateModifier = 1.0f;

        // calculate horse cost
        [Tunable,
        TunableComment("int: Bonus Cost for the horse given if the horse is [adult, elder]")]
        private static int[] kCostHorseAgeValue = new int[] { 20, 20 };

        /// <summary>
        /// Index 0 is multiplied by the racing level and index 1 by the jumping level in
        /// GetHorseCost.
        /// </summary>
        [Tunable,
        TunableComment("int: Bonus Cost for the horse that we multiply for its skill points [riding, jumping]")]
        private static float[] kCostSkillMultiplier = new float[] { 20, 20 };

        /// <summary>
        /// Lower and upper bounds passed to RandomUtil.GetInt, so the base part of a price changes
        /// from call to call.
        /// </summary>
        [Tunable,
        TunableComment("Range: Value base range for the cost of a horse. [initial value, end value]")]
        private static int[] kCostBaseValue = new int[] { 20, 30 };

        /// <summary>
        /// Applied only when GetHorseCost is called with isBuy true, before the champion-ancestry
        /// multiplier.
        /// </summary>
        [TunableComment("Range: [Multiplier] Extra cost for the horse if it is being bought"), Tunable]
        private static float kCostBuyHorseValue = 1.2f;

        /// <summary>
        /// Added once per trait with a positive score; a trait with a score of zero changes
        /// nothing.
        /// </summary>
        [TunableComment("int: Cost of horse if the horse has good traits"), Tunable]
        private static int kCostGoodTraitBonus = 20;

        /// <summary>
        /// Subtracted once per trait with a negative score, which can push the running total below
        /// zero before the kMinHorseCost floor.
        /// </summary>
        [TunableComment("int: Cost of horse  if the horse has bad traits"), Tunable]
        private static int kCostBadTraitPenalty = 20;

        /// <summary>
        /// Endpoints that GetSkillOppCostBonus interpolates between by the generation depth of the
        /// nearest champion racehorse: depth 0 gives the first value and depth
        /// kRacingSkillOppGenealogyCap gives the second.
        /// </summary>
        [Tunable,
        TunableComment("Range of cost multipliers for linear interpolation for the Lifetime Opportunity. [value for sim having the skill lifetime opp, value for the sim's kRacingSkillOppGenealogyCap generation having the skill lifetime opp]")]
        private static float[] kRacingSkillOppMultiplier = new float[] { 0.5f, 0.2f };

        /// <summary>
        /// Also bounds the ancestor search, which checks depths 0 through this value inclusive, so
        /// the default 2 covers the horse, its parents and its grandparents.
        /// </summary>
        [TunableComment("int: Max genealogy level for getting the Racing Skill lifetime opportunity transfered to children"), Tunable]
        private static int kRacingSkillOppGenealogyCap = 2;

        [Tunable,
        TunableComment("Range of cost multipliers for linear interpolation  for the Lifetime Opportunity. [value for sim having the skill lifetime opp, value for the sim's kJumpingSkillOppGenealogyCap generation having the skill lifetime opp]")]
        private static float[] kJumpingSkillOppMultiplier = new float[] { 0.5f, 0.2f };

        [Tunable,
        TunableComment("int: Max genealogy level for getting the Jumping Skill lifetime opportunity transfered to children")]
        private static int kJumpingSkillOppGenealogyCap = 2;

        /// <summary>
        /// GetBreedCost applies this to a buy price without the kMinHorseCost floor, so a 150 price
        /// gives a breed cost of 45.
        /// </summary>
        [Tunable,
        TunableComment("Range: [Multiplier] Percentage of horse cost for breeding Mare")]
        private static float kBreedHorseCostMultiplier = 0.3f;

        /// <summary>
        /// Floor on the value GetHorseCost returns, applied after every multiplier.
        /// </summary>
        [Tunable,
        TunableComment("Simoleons:  Minimum cost of a horse.")]
        private static int kMinHorseCost = 50;


        // kicking deer
        [TunableComment("Range:  0 - 100  Description:  Distance in which for medium chance to startle deer"), Tunable]
        private static float kDistanceToStartleForMediumChance = 10.0f;
        /// <summary>
        /// High-chance radius; with the medium radius of 10 it gives two distance bands, both
        /// handed to DeerManager.CheckIfShouldStartle.
        /// </summary>
        [TunableComment("Range:  0 - 100  Description:  Distance in which for High chance to startle deer"), Tunable]
        private static float kDistanceToStartleHighChance = 5.0f;
        [TunableComment("Range:  0 - 100  Description:  Chance to startle at medium distance"), Tunable]
        private static float kChanceForMediumStartle = 25.0f;
        [TunableComment("Range:  0 - 100  Description:  Chance to startle at high distance"), Tunable]
        private static float kChanceForHighStartle = 25.0f;
        /// <summary>
        /// With the max below, bounds the reduction in startle chance that the deer logic scales by
        /// the sim's wildlife skill.
        /// </summary>
        [Tunable,
        TunableComment("Range:  0 - 100. Description:  if Sim has wildlife trait how much to decrement chance to startle. Linear Interpolation based on sim's wildlife friend skill. this is the min.")]
        private static float kWildlifeFriendDecrementFromChanceToStartleMin = 10.0f;
        [Tunable,
        TunableComment("Range:  0 - 100. Description:  if Sim has wildlife trait how much to decrement chance to startle. Linear Interpolation based on sim's wildlife friend skill. this is the max.")]
        private static float kWildlifeFriendDecrementFromChanceToStartleMax = 80.0f;

        #endregion // Constants

        #region Member Fields

        /// <summary>
        /// Added to by UntrainedHorseAlarmCallback and never reset in this class, so progress
        /// carries over between saddlings and is compared with
        /// TraitTuning.UntrainedHorsePointThreshold.
        /// </summary>
        public float UntrainedHorseTrainingPoints;

        /// <summary>
        /// Saved as indices into the ResKeyTable during export and resolved back through the same
        /// table on import.
        /// </summary>
        public ResourceKey GeneticManeKey = ResourceKey.kInvalidResourceKey;
        public ResourceKey GeneticTailKey = ResourceKey.kInvalidResourceKey;
        public ResourceKey GeneticHoofKey = ResourceKey.kInvalidResourceKey;

        /// <summary>
        /// Each part has exactly four colour slots; every loop over these arrays and the key arrays
        /// assumes a length of four.
        /// </summary>
        GeneticColor[] mManeHairColors = new GeneticColor[] { new GeneticColor(), new GeneticColor(), new GeneticColor(), new GeneticColor() };
        GeneticColor[] mTailHairColors = new GeneticColor[] { new GeneticColor(), new GeneticColor(), new GeneticColor(), new GeneticColor() };
        GeneticColor[] mHoofHairColors = new GeneticColor[] { new GeneticColor(), new GeneticColor(), new GeneticColor(), new GeneticColor() };
        GeneticColor[] mBeardHairColors = new GeneticColor[] { new GeneticColor(), new GeneticColor(), new GeneticColor(), new GeneticColor() };

        /// <summary>
        /// A Ticks value of zero means no away period is being timed; each branch that ends an away
        /// period writes zero back.
        /// </summary>
        private DateAndTime mFoalAwayFromMotherStartTime = DateAndTime.Invalid;

        public bool mWasMountedFromLeft;
        /// <summary>
        /// When set, DoFoalRelationshipEnvironmentEffects uses the first genealogy parent as the
        /// mother if no female parent is recorded.
        /// </summary>
        public bool IsACloneOfAnotherHorse;

        /// <summary>
        /// Replaced on every saddling and removed on unsaddling, when training ends, or when the
        /// callback finds no saddle or bridle.
        /// </summary>
        public AlarmHandle UntrainedHorseTimer = AlarmHandle.kInvalidHandle;

        #endregion // Member Fields

        #region Constructors

        private HorseManager()
        {
        }

        public HorseManager(SimDescription desc) : base(desc)
        {
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// Checks if a sim is currently riding this animal and also in free-reign
        /// </summary>
        /// <returns>True - if a sim is currently riding this animal and also in free-reign</returns>
        public bool InFreeReign()
        {
            // The rider is found through the horse's posture container, so a horse with no
            // instantiated sim or no sim rider returns false.
            Sim horse = OwnerSim;
            if (horse != null)
            {
                Sim sim = horse.Posture.Container as Sim;
                if (sim != null)
            {
                    // True only while the rider's current interaction is GiveFreeRein; queued
                    // free-rein interactions do not count.
                    return (sim.InteractionQueue.GetCurrentInteraction() is Sim.GiveFreeRein);
                }
            }
            return false;
        }

        /// <summary>
        /// Update the foal/mother environmental motive effects
        /// </summary>
        /// <param name="horse">The Horse GameObject</param>
        public void DoFoalMotherRelationshipEnvironmentEffects(Sim horse)
        {
            // Only one of the two calls can act on a given horse, since the foal path clears its
            // state for non-foals and the mother path returns early for foals.
            DoFoalRelationshipEnvironmentEffects(horse);
            DoMotherRelationshipEnvironmentEffects(horse);
        }

        /// <summary>
        /// Update the foal group/mother environmental motive effects
        /// </summary>
        /// <param name="horse">The Horse GameObject</param>
        private void DoFoalRelationshipEnvironmentEffects(Sim horse)
        {
            // Runs on each update and keeps the three foal buffs and the away timer consistent
            // with the foal's household and mother.
            Household horseHousehold = horse.Household;

            // Horses without a household, and horses that are no longer foals, lose every foal
            // buff and the running timer.
            if ((horseHousehold == null) || !horse.IsFoal)
            {
                mFoalAwayFromMotherStartTime.Ticks = 0;
                horse.BuffManager.RemoveElement(BuffNames.FoalNearMother);
                horse.BuffManager.RemoveElement(BuffNames.FoalAwayFromMother);
                horse.BuffManager.RemoveElement(BuffNames.FoalMissingMother);
                return;
            }

            // The cast gives null when the female parent is missing or is not a SimDescription,
            // which leads to the clone fallback.
            SimDescription motherDesc = horse.Genealogy.GetFemaleParent() as SimDescription;

            if (motherDesc == null)
            {
                if (horse.SimDescription.HorseManager.IsACloneOfAnotherHorse)
                    {
                        List<Genealogy> parents = horse.Genealogy.Parents;
                        if (parents.Count > 0)
                        {
                        motherDesc = parents[0].SimDescription;
                    }
                }
            }

            // A mother that exists only as a description, with no instantiated sim, is treated the
            // same as having no mother.
            Sim mother = (motherDesc == null ? null : motherDesc.CreatedSim);

            // A mother in another household counts as missing even if she stands beside the foal.
            if ((mother == null) || (mother.Household != horseHousehold))
                {
                    mFoalAwayFromMotherStartTime.Ticks = 0;
                    horse.BuffManager.RemoveElement(BuffNames.FoalNearMother);
                    horse.BuffManager.RemoveElement(BuffNames.FoalAwayFromMother);

                // Check to see if the foal should get the "foal missing mother" buff.
                if (!horse.HasTrait(TraitNames.FearlessFoalPet))
                {
                    // Holds the first household member that the foal counts as a friend; only
                    // relationships that already exist are checked, since the lookup does not
                    // create one.
                    SimDescription friendDesc = null;

                    foreach (SimDescription familyMember in horseHousehold.SimDescriptions)
                    {
                        Relationship relationship = horse.GetRelationship(familyMember, false);
                        if ((relationship != null) && relationship.AreFriends())
                        {
                            friendDesc = familyMember;
                        break;
                    }
                }

                    // With the buff present, finding a friend removes it and shows a bonding
                    // notice; with no buff and no friend, the buff is added.
                    if (horse.BuffManager.HasElement(BuffNames.FoalMissingMother))
                {
                    if (friendDesc != null)
                        {
                            //We found a friendly parential figure so we go away this buff.
                        horse.BuffManager.RemoveElement(BuffNames.FoalMissingMother);

                            horse.ShowTNSAndPlayStingIfSelectable("sting_pet_bonds_with_sim", TNSNames.FoalBondsWithSimTNS, horse, friendDesc.GetThumbnailKey(ThumbnailSize.Large, 0).mDescKey, null, null, new bool[] {
                            horse.IsFemale,
                            friendDesc.IsFemale
                            }, false, new object[] { horse, friendDesc });
                        }
                    }
                    else if (friendDesc == null)
                    {
                        // The missing-mother notice is shown only when AddElement reports that it
                        // added the buff, so it does not repeat every update.
                        if (horse.BuffManager.AddElement(BuffNames.FoalMissingMother, Origin.None))
                        {
                            horse.ShowTNSIfSelectable(TNSNames.FoalMissingMotherTNS, horse, null, new object[] { horse });
                        }
                    }
                }
                else
                {
                    // Foals with the FearlessFoalPet trait never keep the missing-mother buff.
                    horse.BuffManager.RemoveElement(BuffNames.FoalMissingMother);
                }
                return;
            }
            // From here the mother is instantiated and in the same household, so the
            // missing-mother buff no longer applies.
            horse.BuffManager.RemoveElement(BuffNames.FoalMissingMother);

            IBoxStall horseStall = horse.Posture.Container as IBoxStall;
            IBoxStall motherStall = mother.Posture.Container as IBoxStall;
            bool foalOrMomIsInBox = ((horseStall != null) || (motherStall != null));
            // Both sims must sit in the same stall object; one in a stall and one outside gives
            // different containers and counts as apart.
            bool foalAndMomInSameBoxStall = (foalOrMomIsInBox && (horseStall == motherStall));
            // Squared distance avoids a square root; it is compared with the squared tunables
            // below.
            float distSqr = horse.GetDistanceToObjectSquared(mother);

            // Example with default tunables: neither in a stall and 12 apart gives 144 < 225, so
            // the foal gets the near buff and the timer is cleared.
            if ((foalAndMomInSameBoxStall) || (!foalOrMomIsInBox && (distSqr < (kFoalNearMotherDistance * kFoalNearMotherDistance))))
                {
                mFoalAwayFromMotherStartTime.Ticks = 0;
                horse.BuffManager.AddElement(BuffNames.FoalNearMother, Origin.None);
                horse.BuffManager.RemoveElement(BuffNames.FoalAwayFromMother);

                    EventTracker.SendEvent(EventTypeId.kMotherNearFoal, mother, horse);
                }
            else
                {
                // The away buff is not removed in this branch; it stays until the foal comes back
                // within near range or the mother stops counting as present.
                horse.BuffManager.RemoveElement(BuffNames.FoalNearMother);

                // Only out-of-stall distances under 30, squared 900, reset the timer; any stall
                // separation falls through to timing.
                if (!foalOrMomIsInBox && (distSqr < (kFoalAwayFromMotherDistance * kFoalAwayFromMotherDistance)))
                    {
                    mFoalAwayFromMotherStartTime.Ticks = 0;
                    }
                else if (mFoalAwayFromMotherStartTime.Ticks == 0)
                    {
                        // The first update beyond range only records the start time; the buff
                        // check starts on later updates.
                        mFoalAwayFromMotherStartTime = SimClock.CurrentTime();
                    }
                    else if (SimClock.ElapsedTime(TimeUnit.Hours, mFoalAwayFromMotherStartTime) > kFoalAwayFromMotherHours)
                    {
                        // Example: the foal stays 40 away, 1600 > 900, and after more than one sim
                        // hour of updates the away buff is added.
                        horse.BuffManager.AddElement(BuffNames.FoalAwayFromMother, Origin.None);
                    }
                }
        }

        /// <summary>
        /// Update the mother group environmental motive effects
        /// </summary>
        /// <param name="horse">The Horse GameObject</param>
        private void DoMotherRelationshipEnvironmentEffects(Sim horse)
        {
            // Males and foals are skipped without removing MotherAwayFromFoal.
            if (!horse.IsFemale || horse.IsFoal)
                return;

            // The mother's buff follows the foals' own FoalAwayFromMother buffs, which their own
            // updates set.
            foreach (Genealogy gene in horse.Genealogy.Children)
            {
                SimDescription childDesc = gene.SimDescription;
                if ((childDesc != null) && childDesc.IsFoal)
                {
                    Sim child = childDesc.CreatedSim;
                    // One instantiated foal child with the away buff is enough; the loop returns
                    // as soon as one is found.
                    if ((child != null) && child.BuffManager.HasElement(BuffNames.FoalAwayFromMother))
                    {
                        horse.BuffManager.AddElement(BuffNames.MotherAwayFromFoal, Origin.None);
                        return;
                    }
                }
            }

            // Reached only when no foal child carries the away buff, including a mare with no
            // children.
            horse.BuffManager.RemoveElement(BuffNames.MotherAwayFromFoal);
        }

        /// <summary>
        /// The getter builds a new four-element array of new GeneticColor objects constructed from
        /// the stored ones; the setter likewise builds a new object for each slot from value.
        /// </summary>
        public GeneticColor[] ManeHairColors
        {
            get
            {
            GeneticColor[] colors = new GeneticColor[4];
                for (int i = 0; (i < 4); i++)
                {
                colors[i] = new GeneticColor(mManeHairColors[i]);
                }
            return colors;
        }
            // value must be non-null and hold at least four entries, otherwise indexing throws;
            // entries past the fourth are ignored.
            set
            {
                for (int i = 0; (i < 4); i++)
            {
                    mManeHairColors[i] = new GeneticColor(value[i]);
                }
            }
        }

        /// <summary>
        /// Same pattern as ManeHairColors for the tail slots.
        /// </summary>
        public GeneticColor[] TailHairColors
        {
            get
            {
            GeneticColor[] colors = new GeneticColor[4];
                for (int i = 0; (i < 4); i++)
                {
                colors[i] = new GeneticColor(mTailHairColors[i]);
                }
            return colors;
        }
            set
            {
                for (int i = 0; (i < 4); i++)
                {
                    mTailHairColors[i] = new GeneticColor(value[i]);
                }
            }
        }

        /// <summary>
        /// Same pattern as ManeHairColors for the hoof slots.
        /// </summary>
        public GeneticColor[] HoofHairColors
        {
            get
            {
            GeneticColor[] colors = new GeneticColor[4];
                for (int i = 0; (i < 4); i++)
                {
                colors[i] = new GeneticColor(mHoofHairColors[i]);
                }
            return colors;
        }
            set
            {
                for (int i = 0; (i < 4); i++)
                {
                    mHoofHairColors[i] = new GeneticColor(value[i]);
                }
            }
        }

        /// <summary>
        /// Slot i of each colour array is saved and loaded under entry i of the matching key array.
        /// </summary>
        private static readonly uint[] sManeHairColorKeys = new uint[]
		{
			kHashManeColor1Key,
			kHashManeColor2Key,
			kHashManeColor3Key,
			kHashManeColor4Key
		};

        private static readonly uint[] sTailHairColorKeys = new uint[]
		{
			kHashTailColor1Key,
			kHashTailColor2Key,
			kHashTailColor3Key,
			kHashTailColor4Key
		};

        private static readonly uint[] sHoofHairColorKeys = new uint[]
		{
			kHashHoofColor1Key,
			kHashHoofColor2Key,
			kHashHoofColor3Key,
			kHashHoofColor4Key
		};

        private static readonly uint[] sBeardHairColorKeys = new uint[]
		{
			kHashBeardColor1Key,
			kHashBeardColor2Key,
			kHashBeardColor3Key,
			kHashBeardColor4Key
		};

        /// <summary>
        /// Returns only the ActiveColor of each slot; the getter reads through ManeHairColors,
        /// which builds a new array for each index.
        /// </summary>
        public Color[] ActiveManeHairColors
        {
            get
            {
                Color[] colors = new Color[4];
                for (int i = 0; (i < 4); i++)
                    colors[i] = ManeHairColors[i].ActiveColor;
                return colors;
            }
            set
            {
                // A null or short array is ignored without any change; otherwise ActiveColor is
                // written on the stored slot objects directly rather than through the property.
                if (value != null && (value.Length >= 4))
                {
                    for (int i = 0; i < 4; i++)
                        mManeHairColors[i].ActiveColor = value[i];
                }
            }
        }

        public Color[] ActiveTailHairColors
        {
            get
            {
                Color[] colors = new Color[4];
                for (int i = 0; i < 4; i++)
                    colors[i] = TailHairColors[i].ActiveColor;
                return colors;
            }
            set
            {
                if (value != null && (value.Length >= 4))
                {
                    for (int i = 0; i < 4; i++)
                        mTailHairColors[i].ActiveColor = value[i];
                }
            }
        }

        public Color[] ActiveHoofHairColors
        {
            get
            {
                Color[] colors = new Color[4];
                for (int i = 0; i < 4; i++)
                    colors[i] = HoofHairColors[i].ActiveColor;
                return colors;
            }
            set
            {
                if (value != null && (value.Length >= 4))
                {
                    for (int i = 0; i < 4; i++)
                        mHoofHairColors[i].ActiveColor = value[i];
                }
            }
        }

        /// <summary>
        /// Same pattern as ManeHairColors for the four unicorn beard slots.
        /// </summary>
        public GeneticColor[] UnicornBeardHairColors
        {
            get
            {
                GeneticColor[] colors = new GeneticColor[4];
                for (int i = 0; i < 4; i++)
                {
                    colors[i] = new GeneticColor(mBeardHairColors[i]);
                }
                return colors;
            }
            set
            {
                for (int i = 0; (i < 4); i++)
                {
                    mBeardHairColors[i] = new GeneticColor(value[i]);
                }
            }
        }

        /// <summary>
        /// Same guards as ActiveManeHairColors; a null or short array leaves the beard colours
        /// unchanged.
        /// </summary>
        public Color[] ActiveUnicornBeardHairColors
        {
            get
            {
                Color[] colors = new Color[4];
                for (int i = 0; (i < 4); i++)
                    colors[i] = UnicornBeardHairColors[i].ActiveColor;
                return colors;
            }
            set
            {
                if (value != null && (value.Length >= 4))
                {
                    for (int i = 0; i < 4; i++)
                        mBeardHairColors[i].ActiveColor = value[i];
                }
            }
        }

        /// <summary>
        /// Called after the saddle is applied; a horse with no instantiated sim is left unchanged.
        /// </summary>
        public void PostSaddleHorseAction()
        {
            if (OwnerSim != null)
            {
                // A bridle-only outfit does not create the HorseSaddled motive; any other outfit
                // category does.
                if (!Saddle.IsOutfitCategoryBridleOnly(OwnerSim.GetCurrentOutfitCategoryFromOutfitInGameObject()))
                {
                    OwnerSim.Motives.CreateMotive(CommodityKind.HorseSaddled);
                }

                if (OwnerSim.HasTrait(TraitNames.UntrainedHorse))
                {
                    // Any earlier timer is removed first, so saddling again replaces the alarm
                    // instead of adding a second one.
                    OwnerSim.RemoveAlarm(UntrainedHorseTimer);
                    UntrainedHorseTimer = OwnerSim.AddAlarmRepeating(TraitTuning.UntrainedHorseAlarmDuration,
                        TimeUnit.Minutes, UntrainedHorseAlarmCallback, "UntrainedHorseAlarm",
                        AlarmType.AlwaysPersisted); //Alarm must be AlwaysPersisted since timer may live past the horse dismount
                }
            }
        }

        /// <summary>
        /// Undoes PostSaddleHorseAction; UntrainedHorseTrainingPoints is kept, so an untrained
        /// horse resumes from its earlier total next time.
        /// </summary>
        public void PostUnsaddleHorseAction()
        {
            if (OwnerSim != null)
            {
                OwnerSim.Motives.RemoveMotive(CommodityKind.HorseSaddled);
                OwnerSim.BuffManager.RemoveElement(BuffNames.UnsaddleMe);
                // Removing the alarm here stops training progress while the horse is unsaddled.
                OwnerSim.RemoveAlarm(UntrainedHorseTimer);
            }
        }

        /// <summary>
        /// Repeating alarm body; each tick checks the trait and tack, adds points, and ends
        /// training once the threshold is reached.
        /// </summary>
        public void UntrainedHorseAlarmCallback()
        {
            Sim horse = OwnerSim;
            TraitManager horseTraitManager = horse.TraitManager;
            // Points and the timer handle are read through the horse's own description rather than
            // this instance.
            HorseManager hm = horse.SimDescription.HorseManager;

            // If the trait was lost some other way, the alarm stops itself.
            if (!horseTraitManager.HasElement(TraitNames.UntrainedHorse))
            {
                horse.RemoveAlarm(hm.UntrainedHorseTimer);
                return;
            }

            bool skillGained = false;
            OutfitCategories horsesOutfitCategory = horse.CurrentOutfitCategory;
            bool saddled = Saddle.IsOutfitCategorySaddled(horsesOutfitCategory);
            // Neither saddle nor bridle means no training can happen, so the alarm is removed.
            if (!saddled && !Saddle.IsOutfitCategoryBridleOnly(horsesOutfitCategory))
            {
                horse.RemoveAlarm(hm.UntrainedHorseTimer);
                return; //Someone probably removed the saddle at runtime...
            }

            // Being saddled earns points only while the horse lacks the UnsaddleMe buff.
            if (saddled && !horse.BuffManager.HasElement(BuffNames.UnsaddleMe))
            {
                hm.UntrainedHorseTrainingPoints += TraitTuning.UntrainedHorseSaddledPoints;
                skillGained = true;
            }

            // Riding earns points separately, so a saddled horse being ridden gains both amounts
            // in one tick, while a bridled horse gains only riding points.
            if (horse.Posture is BeingRiddenPosture)
            {
                hm.UntrainedHorseTrainingPoints += TraitTuning.UntrainedHorseRiddenPoints;
                skillGained = true;
            }

            if (skillGained)
            {
                // Shows a headline for the horse's trait whenever either source added points this
                // tick.
                PetReinforcementManager.DisplayHeadline(
                    horse, false, horseTraitManager.GetElement(7744221308374786961ul));
            }

            // At the threshold the trait is removed, an event is sent, a notice is shown and the
            // alarm ends, so this branch runs once.
            if (hm.UntrainedHorseTrainingPoints >= TraitTuning.UntrainedHorsePointThreshold)
            {
                horseTraitManager.RemoveElement(TraitNames.UntrainedHorse);
                EventTracker.SendEvent(EventTypeId.kLostUntrainedTrait, horse);

                horse.ShowTNSIfSelectable(TNSNames.UntrainedHorseIsTrainedTNS, horse, null, new object[] { horse });

                horse.RemoveAlarm(hm.UntrainedHorseTimer);
            }
        }

        /// <summary>
        /// Returns zero for non-horses and foals; otherwise it adds age, trait, skill and random
        /// base values, applies the buy and ancestry multipliers, and floors the result.
        /// </summary>
        public static int GetHorseCost(SimDescription horseDesc, bool isBuy)
        {
            int cost = 0;

            if (!horseDesc.IsHorse) // Safety valve
            {
                return 0;
            }

            // Do not attempt to buy young foals.
            if (horseDesc.IsFoal)
            {
                return 0;
            }

            // age of the horse
            cost += (horseDesc.Elder ? kCostHorseAgeValue[1] : kCostHorseAgeValue[0]);

            // traits of the horse
            foreach (Trait t in horseDesc.TraitManager.List)
            {
                // Example: two positive traits and one negative add 20 + 20 - 20 = 20 with default
                // tunables.
                if (t.Score > 0)
                    cost += kCostGoodTraitBonus;
                else if (t.Score < 0)
                    cost -= kCostBadTraitPenalty;
            }

            // horse skill points
            int racing = horseDesc.SkillManager.GetSkillLevel(SkillNames.Racing);
            // A level of -1 is skipped, so that skill adds nothing.
            if (racing != -1)
                cost += (int)(racing * kCostSkillMultiplier[0]);

            int jumping = horseDesc.SkillManager.GetSkillLevel(SkillNames.Jumping);
            if (jumping != -1)
                cost += (int)(jumping * kCostSkillMultiplier[1]);

            // horse initial cost
            cost += RandomUtil.GetInt(kCostBaseValue[0], kCostBaseValue[1]);

            // now multiplied by the buy factor
            cost = (int)(cost * (isBuy ? kCostBuyHorseValue : 1.0f));

            // Each bonus is 1.0 when no champion ancestor is found, so subtracting 1 gives a
            // neutral 1.0 when neither skill applies.
            float multiplier = GetSkillOppCostBonus(horseDesc, SkillNames.Racing) + GetSkillOppCostBonus(horseDesc, SkillNames.Jumping) - 1.0f;
            // Example: adult (20), one good trait (20), racing 3 (60) and a base roll of 25 sum to
            // 125; buying makes it 150; a champion racehorse at depth 0 gives 0.5 + 1 - 1 = 0.5,
            // so cost is 75.
            cost = (int)(cost * multiplier);

            // Truncating casts and negative trait totals can leave a small or negative cost, which
            // this floor raises to 50.
            return System.Math.Max(kMinHorseCost, cost);
        }

        public static int GetBreedCost(SimDescription horseDesc)
        {
            // Because of the random base roll, repeated calls for the same horse can return
            // different breed costs.
            return (int)(kBreedHorseCostMultiplier * GetHorseCost(horseDesc, true));
        }

        /// <summary>
        /// Returns 1.0 when no qualifying ancestor lies within the cap, otherwise a multiplier
        /// taken from the skill's tunable pair at the found generation depth.
        /// </summary>
        public static float GetSkillOppCostBonus(SimDescription horse, SkillNames skill)
        {
            int depth;
            // calculate the genealogical bonus applying to each skill
            if (CheckSkillHorseCostMultiplier(horse, skill, out depth))
            {
                switch (skill)
                {
                    case SkillNames.Jumping:
                        {
                            // Per the tunable description, depth 0 maps to the first array value
                            // and depth equal to the cap maps to the second, 0.5 and 0.2 by
                            // default.
                            return MathHelpers.LinearInterpolate(0.0f, kJumpingSkillOppGenealogyCap, kJumpingSkillOppMultiplier[0],
                               kJumpingSkillOppMultiplier[1], depth);
                        }
                    case SkillNames.Racing:
                        {
                            return MathHelpers.LinearInterpolate(0.0f, kRacingSkillOppGenealogyCap, kRacingSkillOppMultiplier[0],
                                 kRacingSkillOppMultiplier[1], depth);
                        }
                }
            }

            // else there is no bonus
            return 1.0f;
        }

        /// <summary>
        /// Breadth-first walk up the family tree, one generation per loop, reporting in depth the
        /// first generation that holds a champion racehorse or show jumping star.
        /// </summary>
        private static bool CheckSkillHorseCostMultiplier(SimDescription horse, SkillNames skill, out int depth)
        {
            depth = 0;
            // Only skills other than racing and jumping use this default, and they never match in
            // the switch below.
            int kMaxDepth = 2;

            if (skill == SkillNames.Racing)
            {
                kMaxDepth = kRacingSkillOppGenealogyCap;
            }
            else if (skill == SkillNames.Jumping)
            {
                kMaxDepth = kJumpingSkillOppGenealogyCap;
            }

           // Generation 0 is the horse itself, so its own champion status gives depth 0.
           List<Genealogy> parents = new List<Genealogy>();
            parents.Add(horse.Genealogy);

            // The inclusive bound checks cap + 1 generations; with a cap of 2 that is the horse,
            // its parents and its grandparents.
            while (depth <= kMaxDepth)
            {
                // set-up the persons we check for the next iteration
                List<Genealogy> grandParents = new List<Genealogy>();
                
                // go thru and validate if any of our horses qualify
                foreach (Genealogy gene in parents)
                {
                    SimDescription horseDesc = gene.SimDescription;
                    // A genealogy entry without a description is skipped, and its parents are not
                    // added to the next generation either.
                    if (horseDesc == null)
                    {
                        continue;
                    }

                    switch (skill)
                    {
                        case SkillNames.Racing:
                            {
                                Sims3.Gameplay.Skills.Racing racingSkill = horseDesc.SkillManager.GetSkill<Sims3.Gameplay.Skills.Racing>(skill);
                                if (racingSkill != null && racingSkill.IsChampionRacehorse())
                                    return true;
                                break;
                            }
                        case SkillNames.Jumping:
                            {
                                Sims3.Gameplay.Skills.Jumping jumpingSkill = horseDesc.SkillManager.GetSkill<Sims3.Gameplay.Skills.Jumping>(skill);
                                if (jumpingSkill != null && jumpingSkill.IsShowJumpingStar())
                                    return true;
                                break;
                            }
                    }

                    // add the grand parents for the next iteration
                    grandParents.AddRange(gene.Parents);
                }

                // Shared ancestors can appear more than once in the next generation; checking them
                // again does not change the result.
                parents = grandParents;

                depth++;
            }

            // sorry - noone

            return false;
        }

        /// <summary>
        /// Picks a random horse for a non-selectable human NPC to ride from their own household's
        /// adult and elder horses on the NPC's current lot.
        /// </summary>
        public static bool NpcShouldRideHorse(Sim npc, out Sim horse)
        {
            if (npc.IsSelectable)
            {
                horse = null;
                return false;
            }
            if (!npc.IsHuman)
            {
                horse = null;
                return false;
            }

            Lot npcLot = npc.LotCurrent;

            if (npcLot.IsWorldLot)
            {
                horse = null;
                return false;
            }

            // The random roll is made only on the NPC's home lot; on other lots any eligible horse
            // is used.
            if (npc.LotHome == npcLot)
            {
                float randomChanceToRideHorse = Sims3.Gameplay.Skills.RidingSkill.GetRandomChanceForNpcToRideHorse(npc.SimDescription);
                if (!RandomUtil.RandomChance01(randomChanceToRideHorse))
                {
                    horse = null;
                    return false;
                }
            }

            Household npcHousehold = npc.Household;
      
            List<Sim> possibleHorses = null;
            // Only horses on the NPC's current lot are candidates; foals are excluded by the age
            // flags.
            List<Sim> animals = npcLot.GetAnimalsOfType( CASAGSAvailabilityFlags.HorseAdult | CASAGSAvailabilityFlags.HorseElder );
            foreach (Sim animal in animals)
            {
                if (npcHousehold == animal.Household)
                {
                    if (Sims3.Gameplay.Objects.Vehicles.GoHereWithSituation.RiderCanRideHorse(npc, animal))
                    {
                        // Lazy.Add creates the list on the first add, so it stays null when no
                        // horse qualifies.
                        Lazy.Add<List<Sim>, Sim>(ref possibleHorses, animal);
                    }
                }
            }

            // Null here means no horse in the household on this lot can carry this rider.
            if (possibleHorses == null)
            {
                horse = null;
                return false;
            }

            // Each eligible horse is equally likely to be chosen.
            horse = RandomUtil.GetRandomObjectFromList(possibleHorses);
            return true;
        }

        public static bool ShouldPushStartleBehavior(Sim animal, Sim startler)
        {
            // Passes the horse tunables in the order CheckIfShouldStartle expects: high-chance
            // distance and chance, medium distance and chance, then the wildlife-skill reduction
            // bounds.
            return DeerManager.CheckIfShouldStartle(animal, startler,
			    kDistanceToStartleHighChance, kChanceForHighStartle,
            	kDistanceToStartleForMediumChance, kChanceForMediumStartle,
				kWildlifeFriendDecrementFromChanceToStartleMin, kWildlifeFriendDecrementFromChanceToStartleMax);
        }

        /// <summary>
        /// Callers must be on a simulator task that may sleep; non-horses return at once without
        /// sleeping.
        /// </summary>
        public static void DisableLookAtsAndWaitForHeadToCenter(Sim horse)
        {
            if (!horse.IsHorse)
            {
                return;
            }

            horse.LookAtManager.DisableLookAts();

            // The idle loop runs during the pause below so the head has an animation to settle
            // into.
            horse.LoopIdle();

            // Let the animhead slowly move to center instead of snapping it.
            Simulator.Sleep(30);
        }

        /// <summary>
        /// Counterpart to DisableLookAtsAndWaitForHeadToCenter; non-horses are ignored.
        /// </summary>
        public static void EnableLookAts(Sim horse)
        {
            if (!horse.IsHorse)
            {
                return;
            }

            horse.LookAtManager.EnableLookAts();
        }
        #endregion // Methods

        #region Serialization

        /// <summary>
        /// Writes the base PetManager data first, then horse fields under keys that ImportContent
        /// reads in the same order.
        /// </summary>
        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            bool retval = base.ExportContent(resKeyTable, objIdTable, writer);

            // Resource keys are stored as integer indices into the shared ResKeyTable, not as raw
            // keys.
            writer.WriteInt32(kHashGeneticManeKey, resKeyTable.AddKey(GeneticManeKey));
            writer.WriteInt32(kHashGeneticTailKey, resKeyTable.AddKey(GeneticTailKey));
            writer.WriteInt32(kHashGeneticHoofKey, resKeyTable.AddKey(GeneticHoofKey));

            // Each slot becomes a three-element array: genetic ARGB, dye ARGB, then 1 or 0 for
            // UseDye.
            for (int i = 0; (i < 4); i++)
            {
                writer.WriteUint32(sManeHairColorKeys[i], new uint[]
			    {
				    ManeHairColors[i].Genetic.ARGB,
				    ManeHairColors[i].Dye.ARGB,
				    ManeHairColors[i].UseDye ? 1u : 0u
			    });
            }
            for (int i = 0; (i < 4); i++)
            {
                writer.WriteUint32(sTailHairColorKeys[i], new uint[]
			    {
				    TailHairColors[i].Genetic.ARGB,
				    TailHairColors[i].Dye.ARGB,
				    TailHairColors[i].UseDye ? 1u : 0u
			    });
            }
            for (int i = 0; (i < 4); i++)
            {
                writer.WriteUint32(sHoofHairColorKeys[i], new uint[]
			    {
				    HoofHairColors[i].Genetic.ARGB,
				    HoofHairColors[i].Dye.ARGB,
				    HoofHairColors[i].UseDye ? 1u : 0u
			    });
            }
            for (int i = 0; (i < 4); i++)
            {
                writer.WriteUint32(sBeardHairColorKeys[i], new uint[]
			    {
				    UnicornBeardHairColors[i].Genetic.ARGB,
				    UnicornBeardHairColors[i].Dye.ARGB,
				    UnicornBeardHairColors[i].UseDye ? 1u : 0u
			    });
            }

            // Saved so the mother fallback in the foal update still works after load.
            writer.WriteBool(kIsACloneOfAnotherHorse, IsACloneOfAnotherHorse);
            return retval;
        }

        /// <summary>
        /// Reads the base data first; every horse field is optional, and a missing key leaves the
        /// current value in place.
        /// </summary>
        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool retval = base.ImportContent(resKeyTable, objIdTable, reader);

            int tKey;
            // A default of -1 is supplied, and the field is assigned only when the read reports
            // success.
            if (reader.ReadInt32(kHashGeneticManeKey, out tKey, -1)) { GeneticManeKey = resKeyTable[tKey]; }
            if (reader.ReadInt32(kHashGeneticTailKey, out tKey, -1)) { GeneticTailKey = resKeyTable[tKey]; }
            if (reader.ReadInt32(kHashGeneticHoofKey, out tKey, -1)) { GeneticHoofKey = resKeyTable[tKey]; }

            uint[] values;
            for (int i = 0; (i < 4); i++)
            {
                // Slots whose key is absent keep their current colours; values[2] counts as UseDye
                // only when it equals exactly 1.
                if (reader.ReadUint32(sManeHairColorKeys[i], out values))
                {
                    mManeHairColors[i].Genetic.ARGB = values[0];
                    mManeHairColors[i].Dye.ARGB = values[1];
                    mManeHairColors[i].UseDye = (values[2] == 1u ? true : false);
                }
            }
            for (int i = 0; (i < 4); i++)
            {
                if (reader.ReadUint32(sTailHairColorKeys[i], out values))
                {
                    mTailHairColors[i].Genetic.ARGB = values[0];
                    mTailHairColors[i].Dye.ARGB = values[1];
                    mTailHairColors[i].UseDye = (values[2] == 1u ? true : false);
                }
            }
            for (int i = 0; (i < 4); i++)
            {
                if (reader.ReadUint32(sHoofHairColorKeys[i], out values))
                {
                    mHoofHairColors[i].Genetic.ARGB = values[0];
                    mHoofHairColors[i].Dye.ARGB = values[1];
                    mHoofHairColors[i].UseDye = (values[2] == 1u ? true : false);
                }
            }
            for (int i = 0; (i < 4); i++)
            {
                if (reader.ReadUint32(sBeardHairColorKeys[i], out values))
                {
                    mBeardHairColors[i].Genetic.ARGB = values[0];
                    mBeardHairColors[i].Dye.ARGB = values[1];
                    mBeardHairColors[i].UseDye = (values[2] == 1u ? true : false);
                }
            }

            // A missing flag reads as false through the default argument.
            reader.ReadBool(kIsACloneOfAnotherHorse, out IsACloneOfAnotherHorse, false);
            return retval;
        }

        #endregion
    }
}
