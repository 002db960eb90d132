/*
 * Holds per-pet state and shared pet logic: the owning SimDescription, favorite sleeping spot
 * choice, animation prefix and age lookup by species, skill fatigue tests and an on-demand
 * reinforcement manager. The owner is stored only as an id, resolved through SimDescription.Find
 * and cached until it turns invalid or ResetOwnerSimDescription clears it. A favorite sleeping
 * spot is either an object or a bare position, and ChangeSleepingSpot keeps at most one of them
 * set. The reinforcement manager is the only part passed through content export and import. Two
 * small persisted classes hold commodity precondition lists and sets of weighted options.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.CAS;
using Tunings = Sims3.Gameplay.TuningValues;

namespace Sims3.Gameplay.ActorSystems
{
    /// <summary>
    /// Ordered list of commodity checks plus a value; the public constructor puts the posture
    /// first, and Commodity reports that first entry.
    /// </summary>
    [Persistable]
    public class PosturePreconditionSetData
    {
        List<CommodityKind>         mPreconditions = null;
        float                       mValue;

        /// <summary>
        /// Returns the first check, or CommodityKind.None when the list is empty.
        /// </summary>
        public CommodityKind Commodity
        {
            get
            {
                if (mPreconditions.Count > 0)
                    return mPreconditions[0];
                else
                    return CommodityKind.None;
            }
        }

        public IEnumerable<CommodityKind> Conditions
        {
            get
            {
                return mPreconditions;
            }
        }

        /// <summary>
        /// Appends in order and keeps duplicates; ContainsCheck still returns true for any copy.
        /// </summary>
        public void AddConditions(List<CommodityKind> commodities)
        {
            mPreconditions.AddRange(commodities);
        }

        /// <summary>
        /// Set only by the public constructor.
        /// </summary>
        public float Value
        {
            get
            {
                return mValue;
            }
        }

        /// <summary>
        /// Leaves mPreconditions null and mValue zero.
        /// </summary>
        private PosturePreconditionSetData()
        { }
 
        public PosturePreconditionSetData(CommodityKind posture, float value)
        {
            mPreconditions = new List<CommodityKind>();
            mPreconditions.Add(posture);
            mValue = value;
        }

        public void AddCheck(CommodityKind postureCheck)
        {
            mPreconditions.Add(postureCheck);
        }

        public bool ContainsCheck(CommodityKind postureCheck)
        {
            return mPreconditions.Contains(postureCheck);
        }
    }

    /// <summary>
    /// Persisted list of alternative precondition sets kept in insertion order; Options returns the
    /// list itself, not a copy.
    /// </summary>
    [Persistable]
    public class PosturePreconditionOptionsData
    {
        List<PosturePreconditionSetData> mOptions = new List<PosturePreconditionSetData>();

         public void AddOption(PosturePreconditionSetData set)
        {
            mOptions.Add(set);
        }

        public IEnumerable<PosturePreconditionSetData> Options
        {
            get
             {
                 return mOptions;
             }
        }

        public void ClearOptions()
        {
            mOptions.Clear();
        }
    }
    
    /// <summary>
    /// Base manager for every pet species; CatManager and DogManager derive from it.
    /// </summary>
    [Persistable]
    public class PetManager : IExportableContent
    {
        public bool HasABFFThroughInteraction;
        public bool HasBeenNamed = true;

        /// <summary>
        /// Selects which localized tooltip PetSkillFatigueTest shows.
        /// </summary>
        public enum PetSkillFatigeGreyedOutTooltipType
        {
            Default,
            CatHunting
        }

        [Tunable, TunableComment("Range: Probability 0 - 1.0. Chance that a puppy or kitten will stumble at the " +
            "end of a running route.")]
        public static float kPuppyKittenChanceToStumbleWhileRunning = .6f;
        [Tunable, TunableComment("Range: Positive float 0 - 100. Chance that a puppy or kitten will stumble at the " +
            "end of a walking route.")]
        public static float kPuppyKittenChanceToStumbleWhileWalking = .4f;
        [Tunable, TunableComment("Range: Floats above 1.0. Autonomy score multiplier for being the pet's favorite " +
            "spot to sleep on.")]
        public static float kFavoriteSleepingSpotScoreMultiplier = 5.0f;
        /// <summary>
        /// Indexes as used by CheckForChangeOfFavoriteSleepingSpot: 0 takes the current spot, 1
        /// picks a bed near a well-liked sim, and 2 changes nothing. With the defaults {1, 3, 6},
        /// the chances are 10%, 30% and 60%.
        /// </summary>
        [Tunable, TunableComment("Range: Floats 0-100. [Weighting for a Dog to decide that this new spot " +
            "is their favorite sleeping spot, Weighting to pick a spot near a high rel sim (if exists), " +
            "Weighting to do neither]")]
        public static float[] kDogFavoriteSleepingSpotWeights = { 1f, 3f, 6f }; 
        [Tunable, TunableComment("Range: Floats 0-100. [Weighting for a Cat to decide that this new spot " +
            "is their favorite sleeping spot, Weighting to pick a spot near a high rel sim (if exists), " +
            "Weighting to do neither]")]
        public static float[] kCatFavoriteSleepingSpotWeights = { 1f, 3f, 6f };
        /// <summary>
        /// Horses roll this single chance instead of starting with the three-way weighting.
        /// </summary>
        [Tunable, TunableComment("Range: Floats 0-100. Weighting for a Horse to decide that this new spot " +
            "is their favorite sleeping spot.")]
        public static float kHorseFavoriteSleepingSpotChance = 10f;
        /// <summary>
        /// Added to index 1 of the copied weights; with the defaults, a loyal pet gets {1, 5, 6},
        /// which raises the near-bed chance from 30% to about 42%.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats. Weighting to add to kFavoriteSleepingSpotWeights " +
            "for sleeping near high rel sim when the pet is a Loyal Pet.")]
        public static float kFavoriteSleepingSpotWeightNearHighRelSimIfLoyal = 2f;
        /// <summary>
        /// The comparison is strict greater-than, so a liking of exactly 75 does not qualify.
        /// </summary>
        [Tunable, TunableComment("Range: Floats -100 - 100. LTR Liking threshold to be considered for having " +
            "the pet pick a spot near this sim's bed as the pet's favorite sleeping spot.")]
        public static float kLikingThresholdToConsiderSleepingNearBed = 75f;
        [Tunable, TunableComment("Range: Floats 0-100. Chance for a pet to sleep in its favorite spot, if that spot is " +
            "a surface/floor spot. (i.e. one that uses the PetSurfacePosture.LayDownHere interaction)")]
        public static float kChanceToUseFavoriteSurfaceOrFloorSpot = 75f;
        /// <summary>
        /// Index 3, no special spot, is the only weight always in play in
        /// CheckForSpecialCaseSleepingSpot; each other weight counts only when its sleeper is
        /// found.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats. Weighting to choose to " +
            "[SleepNearMom, SleepNearMate, SleepNearBFF, NoSpecialSpot].")]
        public static float[] kSpecialSleepingSpotWeighting = { 1f, 1f, 1f, 1f };
        [Tunable, TunableComment("Range: Positive floats. Weighting to add to kSpecialSleepingSpotWeighting for SleepingNearBFF " +
            "when the pet is a Loyal Pet.")]
        public static float kSleepNearBFFLoyalPetAdditionalWeighting = .5f;
        [Tunable, TunableComment("Sniff: Float in range -100 to 100.  The LTR liking required for two pets (or a sim and " +
            "a pet) to be considered having a high LTR.")]
        public static float kSniffHighLikingThreshold = 25f;

        /// <summary>
        /// Marked not persistable; it is a cache that Owner rebuilds from mSimDescriptionId.
        /// </summary>
        [Persistable(false)]
        private SimDescription mOwner;
        /// <summary>
        /// Persisted key for the owner; 0 means no owner and makes Owner return null.
        /// </summary>
        private ulong mSimDescriptionId;
        /// <summary>
        /// Null until GetPetReinforcementManager or ImportContent creates it.
        /// </summary>
        private PetReinforcementManager mPetReinforcementManager;
        
        public DateAndTime LastStartleTime = new DateAndTime(0);
        public IGameObject FavoriteSleepingSpotObject;
        /// <summary>
        /// Vector3.Invalid while the favorite is an object or unset.
        /// </summary>
        public Vector3 FavoriteSleepingSpotPosition = Vector3.Invalid;
        public string BreedName = string.Empty;
        public DateAndTime TimeLastFedScrap = DateAndTime.Invalid;
        
        /// <summary>
        /// Leaves the owner id at 0, so Owner returns null until ResetOwnerSimDescription supplies
        /// an id.
        /// </summary>
        public PetManager()
        { }
        
        /// <summary>
        /// Stores only the id; the description is looked up lazily by Owner.
        /// </summary>
        public PetManager(SimDescription desc)
        {
            mSimDescriptionId = desc.SimDescriptionId;
        } 

        /// <summary>
        /// Empty hook; CatManager overrides this and OnSimDisposed to destroy its surface jig.
        /// </summary>
        public virtual void Dispose()
        { }

        public virtual void OnSimDisposed()
        {
        }
                        
        /// <summary>
        /// Clearing the cache forces the next Owner read to look up the new id.
        /// </summary>
        public void ResetOwnerSimDescription(ulong simDescriptionId)
        {
            mSimDescriptionId = simDescriptionId;
            mOwner = null;
        }

        public SimDescription Owner
        {
            get
            {
                // A cached description is reused only while it passes both validity checks;
                // otherwise it is looked up again, and a failed Find leaves the cache null.
                if (mOwner != null && mOwner.IsValid && mOwner.IsValidDescription)
                {
                    return mOwner;
                }
                if (mSimDescriptionId == 0)
                {
                    return null;
                }
                mOwner = SimDescription.Find(mSimDescriptionId);
                return mOwner;
            }
        }
        public Sim OwnerSim
        {
            get
            {
                // Returns null when there is no owner description, otherwise whatever CreatedSim
                // holds.
                SimDescription desc = Owner;
                if (desc == null)
                {
                    return null;
                }
                return desc.CreatedSim;
            }
        }

        public static void GetAnimationAgeForAgeSpecies(CASAgeGenderFlags age, CASAgeGenderFlags species, 
            out AnimationAge animationAge) 
        {
            // The prefix is computed but discarded; only the age is returned.
            string dummy;
            PetManager.GetAnimationPrefixAndAnimationAgeForAgeSpecies(age, species, out dummy, out animationAge);
        }

        public static void GetAnimationPrefixAndAnimationAgeForAgeSpecies(CASAgeGenderFlags age, CASAgeGenderFlags species, 
            out string animationPrefix, out AnimationAge animationAge)
        {
            System.Text.StringBuilder prefixString = new System.Text.StringBuilder();

            // Value used when the species matches no case below; it is the same value the human
            // Adult branch assigns.
            animationAge = unchecked((AnimationAge)0xA4135FF7);

            // Young means any of the Baby, Toddler or Child bits is set; for example, a child cat
            // gives the prefix "cc" and an adult dog gives "ad".
            bool isPuppyOrKitten = (!((((uint)(age & (CASAgeGenderFlags.Baby | CASAgeGenderFlags.Toddler | CASAgeGenderFlags.Child)))==0)));

            prefixString.Append(isPuppyOrKitten ? "c" : "a");

            switch (species)
            {
                // Humans add no species letter, so their prefix is just "c" or "a"; the age comes
                // from the first set bit, checked from youngest to oldest.
                case CASAgeGenderFlags.Human:
                    if ((((uint)(age & CASAgeGenderFlags.Baby))!=0))
                    {
                        animationAge = (AnimationAge)0x5BF9CDE9;
                    } else if ((((uint)(age & CASAgeGenderFlags.Toddler))!=0))
                    {
                        animationAge = unchecked((AnimationAge)0x9F4202B7);                        
                    } else if ((((uint)(age & CASAgeGenderFlags.Child))!=0))
                    {
                        animationAge = unchecked((AnimationAge)0xFFF75A95);                        
                    } else if ((((uint)(age & CASAgeGenderFlags.Teen))!=0))
                    {
                        animationAge = unchecked((AnimationAge)0xC62C1B35);                         
                    } else if ((((uint)(age & CASAgeGenderFlags.YoungAdult))!=0))
                    {
                        animationAge = unchecked((AnimationAge)0x9994B2AE);                         
                    } else if ((((uint)(age & CASAgeGenderFlags.Adult))!=0))
                    {
                        animationAge = unchecked((AnimationAge)0xA4135FF7);                        
                    } else { 
                        animationAge = (AnimationAge)0x3A256B2B;
                    }
                    break;
                case CASAgeGenderFlags.Cat:
                    prefixString.Append("c");
                    animationAge = isPuppyOrKitten ? (AnimationAge)0x76ECBD50 : (AnimationAge)0x2410DB06; 
                    break;
                case CASAgeGenderFlags.Dog:
                    prefixString.Append("d");
                    animationAge = isPuppyOrKitten ? (AnimationAge)0x435695E1 : (AnimationAge)0x260A22B4;  
                    break;
                case CASAgeGenderFlags.LittleDog:
                    prefixString.Append("l");
                    // LittleDog shares the young value with Dog and differs only for adults.
                    animationAge = isPuppyOrKitten ? (AnimationAge)0x435695E1 : (AnimationAge)0x126D9995;    
                    break;
                case CASAgeGenderFlags.Horse:
                    prefixString.Append("h");
                    animationAge = isPuppyOrKitten ? unchecked((AnimationAge)0x85B7E893) : (AnimationAge)0x17E230A1;  
                    break;
                case CASAgeGenderFlags.Deer:
                    prefixString.Append("b");
                    // Deer and Raccoon get one age value regardless of the age bits.
                    animationAge = unchecked((AnimationAge)0x940E366E);
                    break;
                case CASAgeGenderFlags.Raccoon:
                    prefixString.Append("c");
                    animationAge = unchecked((AnimationAge)0xCBAFD7FD);
                    break;
            }

            // An unlisted species keeps only the age letter and the default age value.
            animationPrefix = prefixString.ToString();
        }

        /// <summary>
        /// Autonomy score weight found by reference equality with the favorite object; with the
        /// defaults, the favorite bed gives 5 and any other object gives 1.
        /// </summary>
        public float GetScoringMultiplierForObject(IGameObject obj)
        {
            float multiplier = 1.0f;
            if (FavoriteSleepingSpotObject == obj)
            {
                multiplier = kFavoriteSleepingSpotScoreMultiplier;
            }
            return multiplier;
        }

        public void CheckForChangeOfFavoriteSleepingSpot(IGameObject obj, Vector3 pos)
        {
            // If we just selected the favorite sleeping spot, so there's no reason to change it.

            if ((obj != null) && (FavoriteSleepingSpotObject == obj))
                return;

            // A position-only favorite equal to pos also needs no change.
            if (FavoriteSleepingSpotObject == null && pos != Vector3.Invalid && FavoriteSleepingSpotPosition == pos)
                return;

            //Horses decide randomly to change spots .. Everytime they nap on a surface
            if (Owner.IsHorse && RandomUtil.RandomChance(kHorseFavoriteSleepingSpotChance))
            {
                // A horse that wins the roll takes this spot at once, on any lot.
                ChangeSleepingSpot(obj, pos);

                return;
            }

            // Copies into a local array so the loyal bonus below never alters the shared tuning; a
            // horse whose roll failed gets the dog weights here, because only IsCat selects the
            // cat table.
            float[] favoriteSleepingSpotWeights = { 0f, 0f, 0f };
            if (Owner.IsCat)
            {
                kCatFavoriteSleepingSpotWeights.CopyTo(favoriteSleepingSpotWeights, 0);                
            }
            else
            {
                kDogFavoriteSleepingSpotWeights.CopyTo(favoriteSleepingSpotWeights, 0);
            }

            if (Owner.TraitManager.HasElement(TraitNames.LoyalPet))
                favoriteSleepingSpotWeights[1] += kFavoriteSleepingSpotWeightNearHighRelSimIfLoyal;

            // Weighted pick over the three entries described at kDogFavoriteSleepingSpotWeights.
            int favoriteSleepingSpotsResult = RandomUtil.GetWeightedIndex(favoriteSleepingSpotWeights);

            switch (favoriteSleepingSpotsResult)
            {
                // An object is accepted only on the home lot; a bare position with a null obj is
                // accepted anywhere.
                case 0:
                    // Favorite sleeping spot is right here, right now.
                    if (obj == null || (obj.LotCurrent == Owner.LotHome))
                        ChangeSleepingSpot(obj, pos);
                    break;
                case 1:
                    // Favorite sleeping spot is near a high rel sim.
                    List<Sim> simList = null;
                    // Collects household members liked above
                    // kLikingThresholdToConsiderSleepingNearBed whose bed is on the home lot;
                    // Lazy.Add creates the list on the first match, so it stays null if nobody
                    // qualifies.
                    foreach (Sim sim in Owner.Household.Sims)
                    {
                        Relationship rel = Relationship.Get(Owner, sim.SimDescription, false);
                        if (rel != null && rel.LTR.Liking > kLikingThresholdToConsiderSleepingNearBed)
                        {
                            IGameObject bed = sim.Bed;
                            if (bed != null && bed.LotCurrent == Owner.LotHome)
                                Lazy.Add(ref simList, sim);
                        }
                    }
                    // If nobody qualifies, the current favorite is left unchanged.
                    if (simList != null && simList.Count > 0)
                    {
                        Sim simToPickSleepingSpotFrom = RandomUtil.GetRandomObjectFromList(simList);
                        // The bed position is stored as a position favorite, with no object.
                        ChangeSleepingSpot(null, simToPickSleepingSpotFrom.Bed.Position);
                    }
                    break;
                default:
                    //Nah, not a favorite sleeping spot.
                    break;
            }
        }

        /// <summary>
        /// Keeps at most one of object or position as the favorite: setting an object clears the
        /// position, and a null object clears the object and stores pos.
        /// </summary>
        public void ChangeSleepingSpot(IGameObject obj, Vector3 pos)
        {
            if (obj != null)
            {
                FavoriteSleepingSpotObject = obj;
                FavoriteSleepingSpotPosition = Vector3.Invalid;
            } else 
            {
                FavoriteSleepingSpotObject = null;
                FavoriteSleepingSpotPosition = pos;
            }
        }

        /// <summary>
        /// Looks for a sleeping mother (child pets only), spouse or BFF on the pet's current lot
        /// and picks among them by weight. Returns true and overwrites pos with that sim's
        /// position, or returns false and leaves pos as passed.
        /// </summary>
        public bool CheckForSpecialCaseSleepingSpot(ref Vector3 pos)
        {
            Sim pet = Owner.CreatedSim;
            Lot lotCurrent = pet.LotCurrent;

            // Example with the defaults: a loyal pet whose BFF sleeps nearby gets weights {0, 0,
            // 1.5, 1}, so 60% the BFF spot and 40% no special spot.
            float[] sleepingSpotWeights = new float[] { 0f, 0f, 0f, kSpecialSleepingSpotWeighting[3] };
            // Only three slots; index 3 is never read, because that pick returns false.
            Vector3[] sleepingSpots = { Vector3.Invalid, Vector3.Invalid, Vector3.Invalid};
            bool found = false;
            
            if (Owner.Child)
            {
                // Check for SleepNearMom .. only available to a Child.
                IMiniSimDescription mom = Owner.Genealogy.GetFemaleParent();
                if (mom != null)
                {
                    // Resolves the genealogy entry to a full description so its sim can be
                    // checked.
                    SimDescription momSimDescription = SimDescription.Find(mom.SimDescriptionId);
                    if (momSimDescription != null)
                    {
                        Sim momSim = momSimDescription.CreatedSim;
                        if (momSim != null && momSim.LotCurrent == lotCurrent && momSim.IsSleeping == true)
                        {
                            sleepingSpotWeights[0] = kSpecialSleepingSpotWeighting[0];
                            sleepingSpots[0] = momSim.Position;
                            found = true;
                        }
                    }
                }
            }

            // Check for SleepNearSpouse
            Genealogy simGenealogyTracker = Owner.Genealogy.Spouse;
            // Unlike the mother check, the spouse check applies at any age.
            if (simGenealogyTracker != null)
            {
                SimDescription spouseSimDescription = simGenealogyTracker.SimDescription;
                if (spouseSimDescription != null)
                {
                    Sim spouseSim = spouseSimDescription.CreatedSim;
                    if (spouseSim != null && spouseSim.LotCurrent == lotCurrent && spouseSim.IsSleeping == true)
                    {
                        sleepingSpotWeights[1] = kSpecialSleepingSpotWeighting[1];
                        sleepingSpots[1] = spouseSim.Position;
                        found = true;
                    }
                }
            }

            // Check for SleepNearBFF
            Sim bff = Relationship.GetBFFForPet(pet);
            if (bff != null && bff.LotCurrent == lotCurrent && bff.IsSleeping == true)
            {
                float sleepingSpotWeight = kSpecialSleepingSpotWeighting[2];
                // Loyal pets add kSleepNearBFFLoyalPetAdditionalWeighting, for example 1 + 0.5 =
                // 1.5.
                sleepingSpotWeights[2] = Owner.TraitManager.HasElement(TraitNames.LoyalPet) ? sleepingSpotWeight +
                    kSleepNearBFFLoyalPetAdditionalWeighting : sleepingSpotWeight;
                sleepingSpots[2] = bff.Position;
                found = true;
            }

            // When no sleeper qualified, the weighted pick is skipped and false is returned
            // directly.
            if (found == true)
            {
                // Found a special sleeping spot, determine what this pets favorite sleepings spot will be.
                int indexOfWeight = RandomUtil.GetWeightedIndex(sleepingSpotWeights);
                if (indexOfWeight != sleepingSpotWeights.Length - 1)
                {
                    pos = sleepingSpots[indexOfWeight];
                    return true;
                }
                // indexOfWeight == 3 means pick no special spot.
                return false;
            }
            // Don't have a special sleeping spot.
            return false;
        }

        public bool HasReinforcementManager
        {
            get
            {
                return mPetReinforcementManager != null;
            }
        }

        /// <summary>
        /// Creates the manager with the current Owner on first call; later calls return the same
        /// instance.
        /// </summary>
        public PetReinforcementManager GetPetReinforcementManager()
        {
            if (mPetReinforcementManager == null)
            {
                mPetReinforcementManager = new PetReinforcementManager(Owner, this);
            }
            return mPetReinforcementManager;
        }

        /// <summary>
        /// Returns 1 (no change) unless the pet has SkittishPet, in which case it returns the trait
        /// tuning multiplier.
        /// </summary>
        public static float GetSkittishPetNausousMultiplier(Sim pet)
        {
            if (!pet.HasTrait(TraitNames.SkittishPet))
            {
                return 1.0f;
            }
            return Tunings.TraitTuning.SkittishPetNauseousBuffChanceMultiplier;
        }

        public static bool PetSkillFatigueTest(Sim pet, ref GreyedOutTooltipCallback callback)
        {
            // Uses the general fatigue tooltip.
            return PetSkillFatigueTest(pet, PetSkillFatigeGreyedOutTooltipType.Default, ref callback);
        }

        /// <summary>
        /// Returns true when the pet lacks the PetSkillFatigue buff. Otherwise it sets callback to
        /// a species-localized tooltip and returns false, so callback is written only on the false
        /// path.
        /// </summary>
        public static bool PetSkillFatigueTest(Sim pet, PetSkillFatigeGreyedOutTooltipType tooltipType, ref GreyedOutTooltipCallback callback)
        {
            if (pet.BuffManager.HasElement(BuffNames.PetSkillFatigue))
            {
                string tooltipKey;

                switch (tooltipType)
                {
                    case PetSkillFatigeGreyedOutTooltipType.CatHunting:
                        tooltipKey = "Gameplay/Actors/Sim:PetSkillFatigueHuntingTooltip";
                        break;

                    // The default label shares the Default branch, so any other enum value still
                    // gets a tooltip key.
                    default:
                    case PetSkillFatigeGreyedOutTooltipType.Default:
                        tooltipKey = "Gameplay/Actors/Sim:PetSkillFatigueTooltip";
                        break;
                }

                callback = InteractionInstance.CreateTooltipCallback(
                    Localization.LocalizeSpeciesString(pet, pet.IsFemale, tooltipKey, pet));

                return false;
            }

            return true;
        }    
 
        #region IExportableContent
        /// <summary>
        /// Returns true whether or not anything was written; a pet with no reinforcement manager
        /// exports nothing.
        /// </summary>
        public virtual bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            // If we're holding onto a PetReinforcementManager then we need to delegate the
            // request to it.
            if (mPetReinforcementManager != null )
            {
                mPetReinforcementManager.ExportContent(resKeyTable, objIdTable, writer);
            }

            return true;
        }

        public virtual bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            // If we've been asked to import data then we should create a PetReinforcementManager 
            // if we explicitly don't have one.
            if (mPetReinforcementManager == null)
            {
                // Built with the single-argument constructor, while GetPetReinforcementManager
                // also passes Owner.
                mPetReinforcementManager = new PetReinforcementManager(this);
            }

            // If the PetReinforcementManager isn't able to initialize from the imported data then
            // we nil the reference to our instance of it since it's not valid. 
            if (!mPetReinforcementManager.ImportContent(resKeyTable, objIdTable, reader))
            {
                mPetReinforcementManager = null;
            }
            // Returns true in both cases; a rejected import only leaves the pet without a
            // reinforcement manager.
            return true;
        }        
        #endregion
    }
}
