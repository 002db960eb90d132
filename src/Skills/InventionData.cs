/*
 * Holds the tuning for inventions and for detonating objects, and runs the detonation of an object
 * from the moment it is requested until it explodes, smashes or catches fire. InventionData prices
 * an invention in scraps and looks up its catalog name lazily. DetonateObjectData holds per-object
 * blast tuning and the simoleon cost of a detonation. Each DetonateObjectHelper adds its object to
 * InventingSkill.sObjectsBeingDetonated and schedules a persisted alarm that later calls Detonate
 * or CatchFire, and both of those remove the object from the set again. The root helper, at
 * recursion level 0, builds further helpers through GenerateChainedDetonations, each delayed by
 * its depth, and reports the total value that was lost.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.TuningValues;

namespace Sims3.Gameplay.Skills
{
    /// <summary>
    /// Fixed values for one invention, set once by the constructor and read back through getters;
    /// GetCatalogName is the only member that changes state, by caching its lookup.
    /// </summary>
    [Persistable]
    public class InventionData
    {
        #region Internal Data

        string mMedatorName;
        string mMiniModelName;
        /// <summary>
        /// Combined with MedatorName in GetCatalogName to build the product key.
        /// </summary>
        ProductVersion mProdVersion = ProductVersion.EP2;
        int mNumScrapsRequired;
        /// <summary>
        /// Used in place of mNumScrapsRequired by GetScrapCost once the skill owner has completed
        /// the master inventor opportunity.
        /// </summary>
        int mNumScrapsRequiredForMaster;
        int mSkillLevelRequired;
        InventionType mInventType;
        bool mPutInFamilyInventory;
        Slot mFinalModelSlot = Slot.ContainmentSlot_0;
        int mMinTimeToMake;
        int mMaxTimeToMake;
        /// <summary>
        /// Filled lazily by GetCatalogName; null or empty means the name has not been resolved yet.
        /// </summary>
        string mCatalogName;

        #endregion

        #region Construction

        /// <summary>
        /// Leaves every field at its default: EP2, ContainmentSlot_0, zero counts and null names.
        /// </summary>
        public InventionData()
        {
        }

        /// <summary>
        /// Copies each argument into its field; mCatalogName is not set here and is resolved on the
        /// first GetCatalogName call.
        /// </summary>
        public InventionData(string medatorName, string miniModelName, ProductVersion prodVersion, 
            InventionType inventType, int numScraps, int numScrapsForMaster, int skillLevelRequired, int minTime, int maxTime, 
            bool putInFamilyInventory, Slot finalModelSlot)
        {
            mMedatorName = medatorName;
            mMiniModelName = miniModelName;
            mProdVersion = prodVersion;
            mInventType = inventType;
            mNumScrapsRequired = numScraps;
            mNumScrapsRequiredForMaster = numScrapsForMaster;
            mSkillLevelRequired = skillLevelRequired;
            mMinTimeToMake = minTime;
            mMaxTimeToMake = maxTime;
            mPutInFamilyInventory = putInFamilyInventory;
            mFinalModelSlot = finalModelSlot;
        }

        #endregion

        #region Get Methods

        public string MedatorName
        {
            get { return mMedatorName; }
        }

        public string MiniModelName
        {
            get { return mMiniModelName; }
        }

        public ProductVersion ProdVersion
        {
            get { return mProdVersion; }
        }

        public int SkillLevelRequired
        {
            get { return mSkillLevelRequired; }
        }

        public InventionType InventType
        {
            get { return mInventType; }
        }

        public bool PutInFamilyInventory
        {
            get { return mPutInFamilyInventory; }
        }

        public Slot FinalModelSlot
        {
            get { return mFinalModelSlot; }
        }

        public int MinTimeToMake
        {
            get { return mMinTimeToMake; }
        }

        public int MaxTimeToMake
        {
            get { return mMaxTimeToMake; }
        }

        //
        // GetCatalogName()
        // 
        // This will look up the catalog name of the mini model mediator
        //
        public string GetCatalogName()
        {
            // The lookup runs only while the cache is null or empty, so when no product is found
            // the method returns null and tries again on every later call.
            if (string.IsNullOrEmpty(mCatalogName))
            {
                ResourceKey key = GlobalFunctions.CreateProductKey(MedatorName, ProdVersion);
                BuildBuyProduct product = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.Object, key);
                if (product != null)
                {
                    mCatalogName = product.CatalogName;
                }
            }
            return mCatalogName;
        }

        //
        // GetScrapCost()
        //
        // Determines how much this costs to make a model
        //
        public int GetScrapCost(Sim s, bool isCheapToy)
        {
            // When the Sim has no Inventing skill, the null skill is passed on and the overload
            // below charges base scraps with no trait term.
            InventingSkill skill = s.SkillManager.GetSkill<InventingSkill>(SkillNames.Inventing);
            return GetScrapCost(skill, isCheapToy);
        }

        /// <summary>
        /// Cost is the scrap count times a multiplier that starts at 1, and each modifier adds its
        /// tuning term instead of multiplying. With 20 scraps and terms of 0.25 and -0.5, mult is
        /// 0.75 and the result is 15.
        /// </summary>
        public int GetScrapCost(InventingSkill skill, bool isCheapToy)
        {
            //
            // Invention Cost
            //
            float cost = mNumScrapsRequired;
            if (skill != null)
            {
                if (skill.OppMasterInventorCompleted)
                {
                    cost = mNumScrapsRequiredForMaster;
                }
            }
            //
            // Modifiers
            //

            /*
             * Making a toy
            */
            float mult = 1.0f;
            if (isCheapToy)
            {
                mult += InventingSkill.kScrapCostMultiplyerIfCheapToy;
            }
            /*
             * Traits
            */
            if (skill != null)
            {
                // The trait is read from the skill's owner, so both overloads give the same price
                // for the same skill.
                if (skill.SkillOwner.TraitManager.HasElement(ActorSystems.TraitNames.EfficientBuilder))
                {
                    mult += TraitTuning.EfficientBuilderScrapCostMultiplier;
                }
            }
            // The int cast truncates toward zero: 10 scraps times 0.75 is 7.5, which becomes 7.
            return (int)(cost * mult);
        }

        public string GetInventionTypeString()
        {
            // The key is sLocalizationKey, a colon, then the enum member's name, so renaming an
            // InventionType member changes the key it looks up.
            return StringTable.GetLocalizedString(InventingSkill.sLocalizationKey + ":" + InventType.ToString());
        }
        #endregion
    }

    /// <summary>
    /// Per-object detonation tuning; every field is readonly, so nothing changes after
    /// construction.
    /// </summary>
    [Persistable]
    public class DetonateObjectData
    {
        readonly DetonateEffectSize mEffectSize = DetonateEffectSize.Small;
        readonly float mSimoleonsPerScrap;
        readonly int mNumPilesToMake;
        readonly float mChanceDetonateOccurFromEmergencyFire;
        /// <summary>
        /// Filled with slots hashed from names in the constructor; it stays null when no names are
        /// given.
        /// </summary>
        readonly Slot[] mPreferedSlots;
        readonly float mChanceDetonateFromChainReaction;
        readonly float mDistanceToTestForChainReaction;
        /// <summary>
        /// Base simoleon cost of a detonation; GetDetonateCost scales it.
        /// </summary>
        readonly int mCost;
        readonly ProductVersion mProdVersion = ProductVersion.EP2;

        /// <summary>
        /// Leaves EffectSize Small, EP2, zero numbers and a null PreferedSlots.
        /// </summary>
        public DetonateObjectData()
        {
        }

        public DetonateObjectData(ProductVersion prodVersion, DetonateEffectSize effectSize, float simoleonsPerScrap, int cost, int numPilesToMake, float chanceDetonateOccurFromEmergencyFire, 
            float chanceDetonateFromChainReaction, float distanceToTestForChainReaction, List<string> slotNames)
        {
            mProdVersion = prodVersion;
            mEffectSize = effectSize;
            mSimoleonsPerScrap = simoleonsPerScrap;
            mCost = cost;
            mNumPilesToMake = numPilesToMake;
            mChanceDetonateOccurFromEmergencyFire = chanceDetonateOccurFromEmergencyFire;
            mChanceDetonateFromChainReaction = chanceDetonateFromChainReaction;
            mDistanceToTestForChainReaction = distanceToTestForChainReaction;

            // Produces one hashed slot per name, in the same order; an empty list gives an empty
            // array and a null list leaves the field null.
            if (slotNames != null)
            {
                mPreferedSlots = new Slot[slotNames.Count];
                for (int i = 0; i < slotNames.Count; i++)
                {
                    mPreferedSlots[i] = Slots.Hash(slotNames[i]);
                }
            }
        }

        public DetonateEffectSize EffectSize
        {
            get { return mEffectSize; }
        }

        public float SimoleonsPerScrap
        {
            get { return mSimoleonsPerScrap; }
        }

        public int NumPilesToMake
        {
            get { return mNumPilesToMake; }
        }

        public float ChanceDetonateOccurFromEmergencyFire
        {
            get { return mChanceDetonateOccurFromEmergencyFire; }
        }

        /// <summary>
        /// Returns the stored array itself, so any writes into it change this data for every
        /// reader.
        /// </summary>
        public Slot[] PreferedSlots
        {
            get { return mPreferedSlots; }
        }

        public float ChanceDetonateFromChainReaction
        {
            get { return mChanceDetonateFromChainReaction; }
        }

        public float DistanceToTestForChainReaction
        {
            get { return mDistanceToTestForChainReaction; }
        }

        /// <summary>
        /// s must not be null. A Sim without the Inventing skill pays the base cost.
        /// </summary>
        public int GetDetonateCost(Sim s)
        {
            //
            // Diabolical detonator
            //
            InventingSkill skill = s.SkillManager.GetSkill<InventingSkill>(SkillNames.Inventing);
            if (skill != null)
            {
                if (skill.OppDiabolicalDetonatorCompleted)
                {
                    // The cost is scaled and then floored: with the default multiplier of 0.5, a
                    // cost of 25 becomes floor(12.5), which is 12.
                    return (int)Math.Floor((float)mCost * DetonateObjectHelper.kCostMultiplierIfDiabolicalDetonator);
                }
            }
            return mCost;
        }
    }

    /// <summary>
    /// Carries one object's detonation or ignition from the constructor, which validates and
    /// schedules it, to the alarm callback that carries it out.
    /// </summary>
    [Persistable]
    public class DetonateObjectHelper
    {
        #region Persistable

        /// <summary>
        /// Options for construction: RecursionLevel sets the alarm delay, CatchFireOnly ignites the
        /// object instead of detonating it, AllowChainReactions (true by default) lets a root
        /// detonation spread, and a non-null InteractionsToRestore skips the removal of
        /// interactions.
        /// </summary>
        [Persistable]
        public class DetonateObjectHelperParams
        {
            public bool SmashedByFrankenSim;
            public GameObject Detonator;
            public Sim SimWhoDetonated;
            public bool CatchFireOnly;
            public int RecursionLevel;
            public bool AllowChainReactions = true;
            public List<InteractionObjectPair> InteractionsToRestore;
        }

        #endregion

        #region Data

        GameObject mObj;
        VisualEffect mDetonateFX;
        DetonateObjectData mData;
        /// <summary>
        /// Captured in the constructor; CreateScrapPiles and the level-0 total use this figure and
        /// not the value at the time of the callback.
        /// </summary>
        int mObjValue;
        bool mSmashedByFrankenSim;

        /// <summary>
        /// Handle of the scheduled Detonate or CatchFire alarm; it stays invalid when the
        /// constructor returns early.
        /// </summary>
        AlarmHandle mDetonateAlarm = AlarmHandle.kInvalidHandle;
        GameObject mDetonator;
        Sim mSimWhoDetonated;
        /// <summary>
        /// True when the object sits on the active household's home lot or that lot owns it.
        /// Detonate and CatchFire use it to decide between destroying the object and handing it to
        /// DetonatedObjectRestorer.
        /// </summary>
        bool mOnPlayerLot;
        /// <summary>
        /// Interactions taken off the object before detonation and put back when it survives or is
        /// a junk pile.
        /// </summary>
        List<InteractionObjectPair> mInteractionsToRestore;

        /// <summary>
        /// The scrap multipliers below compound in CreateScrapPiles; the cost multiplier further
        /// down is read by DetonateObjectData.GetDetonateCost.
        /// </summary>
        [TunableComment("When a FrankenSim smashes an object, this is the multiplier used to determine how much more/less scrap should be created compared to detonation.")]
        [Tunable]
        public static float kScrapMultiplierFromSmashing = 1.5f;

        [TunableComment("Multiplier used to determine how much more/less scrap should be created if the object is broken.")]
        [Tunable]
        public static float kScrapMultiplierIfBroken = 0.75f;

        [TunableComment("Multiplier used to determine how much more/less scrap should be created if the object has an upgrade.")]
        [Tunable]
        public static float kScrapMultiplierIfUpgraded = 1.5f;

        [TunableComment("Multiplier used to determine how much more/less scrap should be created if the Sim who detonated it has completed the diabolical detonator lifetime opportunity.")]
        [Tunable]
        public static float kScrapMultiplierIfDiabolicalDetonator = 1.5f;

        [TunableComment("Multiplier used to determine how much it costs to detonate an object if the sim detonating it has the diabolical detonatore lifetime opp.")]
        [Tunable]
        public static float kCostMultiplierIfDiabolicalDetonator = 0.5f;

        [TunableComment("Multiplier used to determine how much more/less scrap should be created if the Sim who detonated it has completed the scrapper lifetime opportunity.")]
        [Tunable]
        public static float kScrapMultiplierIfTheScrapper = 1.5f;

        /// <summary>
        /// Radius used by PushSingeOntoSims.
        /// </summary>
        [TunableComment("Distance from object that detonated to singe sims.")]
        [Tunable]
        public static float kSingeFromDetonateDistance = 3f;

        #endregion

        #region Construction

        public DetonateObjectHelper()
        { }

        /// <summary>
        /// Main entry point. Callers do not keep the instance; after the constructor, it is reached
        /// only through the alarm callback it registers.
        /// </summary>
        public DetonateObjectHelper(GameObject objectToDetonate, DetonateObjectHelperParams helperParams)
        {
            mObj = objectToDetonate;
            mSmashedByFrankenSim = helperParams.SmashedByFrankenSim;
            mDetonator = helperParams.Detonator;
            mSimWhoDetonated = helperParams.SimWhoDetonated;
            mInteractionsToRestore = helperParams.InteractionsToRestore;

            // Read first, before the object can be altered, so the scrap count and the chain total
            // reflect what was there.
            mObjValue = mObj.Value;
            int recursionLevel = helperParams.RecursionLevel;
            bool catchFireOnly = helperParams.CatchFireOnly;
            // An object already in the shared set has an alarm pending. Returning here stops a
            // chain or a repeated request from scheduling it twice, and leaves mData null and no
            // alarm set.
            if (InventingSkill.sObjectsBeingDetonated.Contains(mObj))
            {
                return;
            }

            // Only full detonations must pass IsDetonateable; catch-fire requests skip the check.
            if (!catchFireOnly)
            {
                if (InventingSkill.IsDetonateable(mObj) != IsDetonatableResult.CanDetonate)
                {
                    return;
                }
            }

            mData = InventingSkill.GetDetonateObjectData(mObj);
            // The object joins the set before any alarm is scheduled or any chain search starts,
            // so GenerateChainedDetonations skips it. Detonate and CatchFire take it out again.
            InventingSkill.sObjectsBeingDetonated.Add(mObj);
            Lot l = mObj.LotCurrent;
            bool isCommunityLot = l.IsCommunityLot;
            if (Household.ActiveHousehold != null)
            {
                Lot lot = Household.ActiveHousehold.LotHome;
                mOnPlayerLot = (l == lot || mObj.GetOwnerLot() == lot);
            }

            // Public rooms on a lot with virtual residential slots count as community space and
            // never as the player's lot.
            if (l.HasVirtualResidentialSlots && mObj.IsInPublicResidentialRoom)
            {
                isCommunityLot = true;
                mOnPlayerLot = false;
            }

            if (catchFireOnly)
            {
                // The delay is recursionLevel times kTimeBetweenChainExplosions seconds, so level
                // 0 fires at once and a level-2 object fires two intervals after the root.
                // Interactions are left in place on this path.
                mDetonateAlarm = mObj.AddAlarm(recursionLevel * InventingSkill.kTimeBetweenChainExplosions, TimeUnit.Seconds, CatchFire, "Detonate Catch Fire Alarm", AlarmType.AlwaysPersisted);
                return;
            }

            // Callers may pass interactions that were already removed. Only when none are given
            // are they stripped here, followed by ObjectStateChanged.
            if (mInteractionsToRestore == null)
            {
                mInteractionsToRestore = InventingSkill.RemoveInteractions(mObj);
                mObj.ObjectStateChanged();
            }

            mDetonateAlarm = mObj.AddAlarm(recursionLevel * InventingSkill.kTimeBetweenChainExplosions, TimeUnit.Seconds, Detonate, "Detonate Alarm", AlarmType.AlwaysPersisted);

            // Only the root searches for chain reactions and reports the loss; the helpers built
            // by GenerateChainedDetonations are at level 1 or deeper and skip this block.
            if (recursionLevel == 0)
            {
                float totalValue = mObjValue;
                if (helperParams.AllowChainReactions)
                {
                    // Replaces the value of the single object with the summed value of everything
                    // caught in the chain.
                    totalValue = GenerateChainedDetonations(mObj, 1);
                }
                if (mSimWhoDetonated != null && !l.IsJunkyardLot)
                {
                    // Reported only on community lots that the detonating Sim's household does not
                    // own, and only when EP2 is installed. AddElement gives the Sim the skill if
                    // it is missing.
                    if (isCommunityLot && mSimWhoDetonated.Household.RealEstateManager.FindProperty(l) == null && GameUtils.IsInstalled(ProductVersion.EP2))
                    {
                        //
                        // Register that an object was detonated on the community lot.
                        //
                        InventingSkill skill = mSimWhoDetonated.SkillManager.AddElement(SkillNames.Inventing) as InventingSkill;
                        if (skill != null)
                        {
                            skill.NotifyOfCommunityDetonation(totalValue, mSmashedByFrankenSim);
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Alarm callback for full detonations; it runs after the delay set in the constructor.
        /// </summary>
        public void Detonate()
        {
            bool burnTile = true;
            if (!mSmashedByFrankenSim)
            {
                // The effect name is indexed by EffectSize's numeric value, so the enum order must
                // match kDetonateEffectNames.
                mDetonateFX = VisualEffect.Create(InventingSkill.kDetonateEffectNames[(int)mData.EffectSize]);
                mDetonateFX.SetPosAndOrient(mObj.Position, mObj.ForwardVector, mObj.UpVector);
                mDetonateFX.SubmitOneShotEffect(VisualEffect.TransitionType.HardTransition);

                if (mObj is Interfaces.IJunkPile)
                {
                    burnTile = false;
                }

                PushSingeOntoSims();

                // The event, the buff and the skill counter all need a detonating Sim and EP2.
                if (mSimWhoDetonated != null && GameUtils.IsInstalled(ProductVersion.EP2))
                {
                    EventSystem.EventTracker.SendEvent(EventSystem.EventTypeId.kDetonatedObject, mSimWhoDetonated, mObj);
                    InventingSkill skill = mSimWhoDetonated.SkillManager.GetSkill<InventingSkill>(SkillNames.Inventing);
                    mSimWhoDetonated.BuffManager.AddElement(ActorSystems.BuffNames.FightThePower, Origin.FromDetonate);
                    if (skill != null)
                    {
                        skill.RegisterObjectDetonated();
                    }
                }
            }
            else
            {
                // Small maps to the small smash effect and every other size, None included, to the
                // medium one. A smash never burns tiles.
                string fxName = mData.EffectSize == DetonateEffectSize.Small ? "ep2SmashSmall" : "ep2SmashMedium";
                mDetonateFX = VisualEffect.Create(fxName);
                mDetonateFX.SetPosAndOrient(mObj.Position, mObj.ForwardVector, mObj.UpVector);
                mDetonateFX.SubmitOneShotEffect(VisualEffect.TransitionType.HardTransition);
                burnTile = false;
            }

            // The detonator object is used up by the detonation.
            if (mDetonator != null)
            {
                mDetonator.Destroy();
                mDetonator = null;
            }
            // Leaving the set here lets the object be detonated again later if it survives.
            InventingSkill.sObjectsBeingDetonated.Remove(mObj);
            // Junk piles stay in the world: they react through their own Detonate, drop scrap and
            // get their interactions back.
            if (mObj is Interfaces.IJunkPile)
            {
                Interfaces.IJunkPile junkPile = mObj as Interfaces.IJunkPile;
                junkPile.Detonate();
                CreateScrapPiles();
                if (mInteractionsToRestore != null)
                {
                    mObj.AddInteractionList(mInteractionsToRestore);
                }
            }
            else
            {
                // The detonating Sim does not count as a user, so that Sim alone using the object
                // does not save it.
                List<Sim> actorsUsing = GetActorsUsingObject();
                actorsUsing.Remove(mSimWhoDetonated);

                // Another Sim is still using the object or something inside it, so the object
                // stays, charred and with its interactions restored, and no scrap is made.
                if (actorsUsing.Count > 0)
                {
                    if (mInteractionsToRestore != null)
                    {
                        mObj.AddInteractionList(mInteractionsToRestore);
                    }
                    mObj.Charred = true;
                    if (burnTile)
                    {
                        BurnTiles();
                    }
                }
                else
                {
                    // The object is taken out of the world and its sounds stop; BurnTiles and
                    // CreateScrapPiles below still read its Position.
                    mObj.RemoveFromWorld();
                    Audio.StopAllObjectSound(mObj.ObjectId);
                    if (burnTile)
                    {
                        BurnTiles();
                    }
                    CreateScrapPiles();
                    // On the active household's lot the object is destroyed. Elsewhere it goes,
                    // together with its removed interactions, to a DetonatedObjectRestorer whose
                    // instance is not kept here.
                    if (mOnPlayerLot)
                    {
                        mObj.Destroy();
                        mObj = null;
                    }
                    else
                    {
                        DetonatedObjectRestorer restorer = new DetonatedObjectRestorer(mObj, mInteractionsToRestore);
                    }
                }
            }
        }

        /// <summary>
        /// Sims using the object or any object in its containment slots, with no duplicates.
        /// </summary>
        private List<Sim> GetActorsUsingObject()
        {
            List<Sim> actorsUsing = new List<Sim>(mObj.ActorsUsingMe);
            List<GameObject> containedObjects = mObj.GetContainedObjectList<GameObject>(mObj.GetContainmentSlots());
            foreach (GameObject obj in containedObjects)
            {
                foreach (Sim actor in obj.ActorsUsingMe)
                {
                    if (!actorsUsing.Contains(actor))
                    {
                        actorsUsing.Add(actor);
                    }
                }
            }
            return actorsUsing;
        }

        /// <summary>
        /// Alarm callback for catch-fire-only helpers. When FireManager.AddFire returns false, the
        /// object is charred instead.
        /// </summary>
        public void CatchFire()
        {
            InventingSkill.sObjectsBeingDetonated.Remove(mObj);
            if (!FireManager.AddFire(mObj))
            {
                mObj.Charred = true;
            }
            // Off the player's lot the object goes to DetonatedObjectRestorer with no
            // interactions, because none were removed on this path.
            if (!mOnPlayerLot)
            {
                DetonatedObjectRestorer restorer = new DetonatedObjectRestorer(mObj, null);
            }
        }

        /// <summary>
        /// Turns mObjValue into scrap piles around the object. For example, a value of 1000 at 100
        /// simoleons per scrap gives 10; a smash multiplies that by 1.5 to get 15, and a broken
        /// object then by 0.75 to get 11.25, which rounds up to 12.
        /// </summary>
        void CreateScrapPiles()
        {
            if (!GameUtils.IsInstalled(ProductVersion.EP2))
            {
                return;
            }
            // Zero piles means no scrap at all, and this return also keeps numPiles from being 0
            // in the divisions below.
            if (mData.NumPilesToMake == 0)
            {
                return;
            }
            float numScraps = mObjValue / mData.SimoleonsPerScrap;
            if (mSmashedByFrankenSim)
            {
                numScraps *= kScrapMultiplierFromSmashing;
            }
            if (mObj.IsRepairable && mObj.Repairable.Broken)
            {
                numScraps *= kScrapMultiplierIfBroken;
            }
            if (mObj.IsUpgradable && mObj.Upgradable.HasUpgrade)
            {
                numScraps *= kScrapMultiplierIfUpgraded;
            }
            if (mSimWhoDetonated != null)
            {
                InventingSkill skill = mSimWhoDetonated.SkillManager.GetSkill<InventingSkill>(SkillNames.Inventing);
                if (skill != null)
                {
                    if (skill.OppDiabolicalDetonatorCompleted)
                    {
                        numScraps *= kScrapMultiplierIfDiabolicalDetonator;
                    }
                    if (skill.OppTheScrapperCompleted)
                    {
                        numScraps *= kScrapMultiplierIfTheScrapper;
                    }
                }
            }
            // Rounded up, and never below one scrap.
            int finalNumScraps = (int)Math.Ceiling(numScraps);
            if (finalNumScraps < 1)
            {
                finalNumScraps = 1;
            }
            // The number of piles is capped at the scrap count so that every pile holds at least
            // one. With 12 scraps and 5 piles there are 2 per pile and 2 left over, giving two
            // piles of 3 and three piles of 2.
            int numPiles = mData.NumPilesToMake > finalNumScraps ? finalNumScraps : mData.NumPilesToMake;
            int scrapPerPile = finalNumScraps / numPiles;
            int extraScrapPiles = finalNumScraps % numPiles;
            List<Objects.HobbiesSkills.Inventing.Scrap> scrapPiles = new List<Objects.HobbiesSkills.Inventing.Scrap>();
            AddNPilesOfScrapToList(extraScrapPiles, scrapPerPile + 1, ref scrapPiles);
            AddNPilesOfScrapToList(numPiles - extraScrapPiles, scrapPerPile, ref scrapPiles);

            Vector3 pos = new Vector3(mObj.Position);
            Vector3 fwd = new Vector3(mObj.ForwardVector);

            Objects.HobbiesSkills.Inventing.Scrap scrap;
            int totalScrapAdded = 0;
            Objects.HobbiesSkills.Inventing.Scrap scrapWithStorage = null;
            // Each pile is placed near the object with a fade-in; a pile that finds no spot is
            // destroyed.
            for (int i = 0; i < scrapPiles.Count; i++)
            {
                scrap = scrapPiles[i];
                pos = mObj.Position;
                fwd = mObj.ForwardVector;
                if (GlobalFunctions.FindGoodLocationNearby(scrap, ref pos, ref fwd))
                {
                    totalScrapAdded += scrap.NumScraps;
                    scrapWithStorage = scrap;
                    scrap.SetOpacity(0f, 0f);
                    scrap.SetPosition(pos);
                    scrap.SetForward(fwd);
                    scrap.AddToWorld();
                    scrap.FadeIn();
                }
                else
                {
                    scrap.Destroy();
                }
            }
            // Scraps from piles that were destroyed or never created go onto the last pile placed;
            // if no pile was placed, they are lost.
            if (totalScrapAdded < finalNumScraps)
            {
                if (scrapWithStorage != null)
                {
                    scrapWithStorage.NumScraps += (finalNumScraps - totalScrapAdded);
                }
            }
        }

        /// <summary>
        /// Creates the piles outside the world. Null results are skipped, so the list can end up
        /// shorter than numPiles.
        /// </summary>
        private void AddNPilesOfScrapToList(int numPiles, int amountPerPile, ref List<Objects.HobbiesSkills.Inventing.Scrap> scrapList)
        {
            Objects.HobbiesSkills.Inventing.ScrapInitParameters scrapParams = null;
            Objects.HobbiesSkills.Inventing.Scrap scrap = null;
            for (int i = 0; i < numPiles; i++)
            {
                scrapParams = new Objects.HobbiesSkills.Inventing.ScrapInitParameters(amountPerPile);
                scrap = GlobalFunctions.CreateObjectOutOfWorld("scrapPile", ProductVersion.EP2, null, scrapParams) as Objects.HobbiesSkills.Inventing.Scrap;
                if (scrap != null)
                {
                    scrapList.Add(scrap);
                }
            }
        }

        /// <summary>
        /// Returns the value of objDetonating, plus the value of each object set alight at this
        /// level, plus the totals from deeper levels.
        /// </summary>
        private float GenerateChainedDetonations(GameObject objDetonating, int recursionLevel)
        {
            List<GameObject> objectsDetonating = new List<GameObject>();
            List<GameObject> objectsCatchingFire = new List<GameObject>();

            float totalObjValue = objDetonating.Value;

            // Let's keep this from going haywire.  Pick an arbitrary number of chained detonations to stop at.
            if (recursionLevel < 100)
            {
                // The search radius comes from this helper's mData at every depth, not from the
                // data of objDetonating.
                GameObject[] objects = Queries.GetObjects<GameObject>(objDetonating.Position, mData.DistanceToTestForChainReaction);

                foreach (GameObject newObj in objects)
                {
                    // Nearby objects are mapped through GetObjectToDetonate, so several of them
                    // can resolve to one target; the local lists and the shared set remove the
                    // duplicates.
                    GameObject objToDetonate = InventingSkill.GetObjectToDetonate(newObj);
                    // The set already holds the root and every helper built at earlier levels,
                    // objDetonating included, so the search never picks any of them again.
                    if (!InventingSkill.sObjectsBeingDetonated.Contains(objToDetonate))
                    {
                        if (!objectsDetonating.Contains(objToDetonate) && !objectsCatchingFire.Contains(objToDetonate))
                        {
                            if (InventingSkill.IsDetonateable(objToDetonate) == IsDetonatableResult.CanDetonate)
                            {
                                DetonateObjectData data = InventingSkill.GetDetonateObjectData(objToDetonate);
                                // The chance comes from the target's own data.
                                if (RandomUtil.RandomChance01(data.ChanceDetonateFromChainReaction))
                                {
                                    objectsDetonating.Add(objToDetonate);
                                }
                            }
                            // An object becomes a fire candidate only if it was not chosen to
                            // detonate, is not a Sim and has the Chars fire type.
                            if (!(objectsDetonating.Contains(objToDetonate) || objToDetonate is Sim || objToDetonate.GetFireType() != FireType.Chars))
                            {
                                if (RandomUtil.RandomChance01(InventingSkill.kChanceNearbyObjCatchingFire))
                                {
                                    objectsCatchingFire.Add(objToDetonate);
                                }
                            }
                        }
                    }
                }

                // Helpers for this level are built before the recursion, which adds their objects
                // to the shared set so deeper searches skip them. They get the detonating Sim but
                // no Detonator, no smash flag and no interactions, so each one strips its own.
                foreach (GameObject objDetonate in objectsDetonating)
                {
                    DetonateObjectHelperParams helperParams = new DetonateObjectHelperParams();
                    helperParams.RecursionLevel = recursionLevel;
                    helperParams.SimWhoDetonated = mSimWhoDetonated;
                    new DetonateObjectHelper(objDetonate, helperParams);
                }
                // Burning objects never chain, and their value is added directly.
                foreach (GameObject objCatchingFire in objectsCatchingFire)
                {
                    DetonateObjectHelperParams helperParams = new DetonateObjectHelperParams();
                    helperParams.RecursionLevel = recursionLevel;
                    helperParams.CatchFireOnly = true;
                    helperParams.SimWhoDetonated = mSimWhoDetonated;
                    helperParams.AllowChainReactions = false; 
                    new DetonateObjectHelper(objCatchingFire, helperParams);
                    totalObjValue += objCatchingFire.Value;
                }

                // Each chained object searches its own surroundings one level deeper, so its
                // neighbours fire one interval after it does.
                foreach (GameObject objDetonate in objectsDetonating)
                {
                    totalObjValue += GenerateChainedDetonations(objDetonate, recursionLevel + 1);
                }
            }

            return totalObjValue;
        }

        /// <summary>
        /// Queues a singe reaction on each eligible Sim within kSingeFromDetonateDistance of the
        /// object.
        /// </summary>
        private void PushSingeOntoSims()
        {
            SingeReaction singeReaction = null;

            Sim[] sims = Queries.GetObjects<Sim>(mObj.Position, kSingeFromDetonateDistance);
            foreach (Sim sim in sims)
            {
                // Firefighters in their hot outfit, Sims already singed and toddlers or younger
                // are left out. The radius is kSingeFromDetonateDistance.
                if (sim.CurrentOutfitCategory == OutfitCategories.Hot && sim.Occupation is Sims3.Gameplay.ActiveCareer.ActiveCareers.ActiveFireFighter) continue;
                if (sim.BuffManager.HasAnyElement(ActorSystems.BuffNames.Singed, ActorSystems.BuffNames.SingedElectricity)) continue;
                if (sim.SimDescription.ToddlerOrBelow) continue;

                singeReaction = new SingeReaction(sim, mObj, mSimWhoDetonated);
                // Runs as a one-shot function that is disposed on reset; SingeReaction carries the
                // state it needs.
                sim.StartOneShotFunction(singeReaction.Callback, GameObject.OneShotFunctionDisposeFlag.OnReset);
            }
        }

        /// <summary>
        /// Persistable holder for the Sims a queued singe callback needs.
        /// </summary>
        [Persistable]
        class SingeReaction
        {
            Sim mSim;
            GameObject mObj;
            Sim mSimWhoDetonated;

            public SingeReaction()
            { }

            public SingeReaction(Sim sim, GameObject target, Sim simWhoDetonated)
            {
                mSim = sim;
                mObj = target;
                mSimWhoDetonated = simWhoDetonated;
            }

            public void Callback()
            {
                // Checked when the callback runs, so overlapping blasts do not queue the
                // interaction twice.
                if (mSim.InteractionQueue.HasInteractionOfType(InventingSkill.SingeSimNearDetonation.Singleton))
                    return;
                
                InteractionPriority priority = new InteractionPriority(InteractionPriorityLevel.Fire);
                // The Sim is both actor and target; the interaction runs at Fire priority and goes
                // next in the queue.
                InventingSkill.SingeSimNearDetonation spoof = InventingSkill.SingeSimNearDetonation.Singleton.CreateInstance(mSim, mSim, priority, false, false) as InventingSkill.SingeSimNearDetonation;
                spoof.SimWhoDetonated = mSimWhoDetonated;
                mSim.InteractionQueue.AddNext(spoof);

                // The singed outfit is set up, then the Sim is switched to the Bathrobe category
                // at index 0 before the buff is added.
                BuffSinged.SetupSingedOutfit(mSim);

                using (Sim.SwitchOutfitHelper helper = new Sim.SwitchOutfitHelper(mSim, OutfitCategories.Bathrobe, 0))
                {
                    helper.Start();
                    helper.Wait(false);
                    helper.ChangeOutfit();
                }

                mSim.BuffManager.AddElement(ActorSystems.BuffNames.Singed, Origin.FromDetonate);
            }
        }

        private void BurnTiles()
        {
            LotLocation location = new LotLocation();
            World.GetLotLocation(mObj.Position, ref location);
            ulong lotid = LotManager.GetLotAtPoint(mObj.Position).LotId;
            // None and Small burn only the object's own tile.
            if (mData.EffectSize == DetonateEffectSize.None || mData.EffectSize == DetonateEffectSize.Small)
            {
                FireManager.BurnTile(lotid, location);
            }
            else
            {
                LotLocation test = location;
                // When the centre tile has a diagonal wall, test moves to the tile that holds a
                // point one unit from the tile's world position toward the object, which is the
                // object's side of the wall.
                if (World.HasDiagonalWall(lotid, location))
                {
                    Vector3 newTarget = new Vector3();
                    World.GetWorldPosition(lotid, location, ref newTarget);

                    Vector3 mag = mObj.Position - newTarget;
                    mag = mag.Normalize();
                    mag += newTarget;
                    World.GetLotLocation(mag, ref test);
                }

                // Burns the 3 by 3 block around the centre, skipping tiles that have a diagonal
                // wall or a wall between them and test.
                for (int i = -1; i <= 1; i++)
                {
                    for (int j = -1; j <= 1; j++)
                    {
                        LotLocation newLoc = location;
                        newLoc.mX += i;
                        newLoc.mZ += j;
                        if (!World.HasDiagonalWall(lotid, newLoc))
                        {
                            if (!World.WallExistsBetween(lotid, newLoc, test))
                            {
                                FireManager.BurnTile(lotid, newLoc);
                            }
                        }
                    }
                }
            }
        }
    }
}
