/*
 * Supplies the read-only views of an opportunity, its display strings and its required-item
 * bookkeeping. Nearly every property reads a field of the `mSharedData` object, and the text
 * properties localize the key stored at `mLocalizationIndex` in the matching array. Target and
 * setup names come from the live target object, a custom target or a suspended sim description,
 * with `SavedTargetName` used when none of them gives a name. Turn-in item counts are cached in
 * each required item's `mNumItemsCollected`. They are recounted only while `mInventoryChanged` is
 * set, and `HasRequiredTurnInItemsInInventory` clears that flag once a full pass is done.
 * `SetDestinationInventory` must run before any counting, because counting and collectible
 * progress text depend on `mDestinationInventory`, which stays null until then.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
namespace Sims3.Gameplay.Opportunities
{
    public partial class Opportunity : IHasGuid<OpportunityNames>, IPersistPostLoad
    {
        /// <summary>
        /// Predicate that is true for any rabbit hole not implementing `IUniversityRabbitHole`,
        /// shaped for use as a filter over rabbit holes.
        /// </summary>
        private bool IsNotUniversityRabbitHole(RabbitHole r) { return !(r is IUniversityRabbitHole); }
        /// <summary>
        /// Turns the setup object type into a display title. The general, skill and sheet music
        /// types look up `BookData` by book type and the `SetupObjectData` key. The recipe type
        /// asks the actor's cooking skill for its next recipe book. A failed lookup, or any other
        /// object type, falls through to `string.Empty`.
        /// </summary>
        private string GetSetupObjectName()
        {
            switch (SetupObjectType)
            {
                case OpportunityObjectTypes.BookGeneral:
                    {
                        BookData bookData = BookData.GetBookData(BookData.BookType.General, SetupObjectData);
                        if (bookData != null)
                        {
                            return bookData.Title;
                        }
                        break;
                    }
                case OpportunityObjectTypes.BookRecipe:
                    {
                        // The `as` cast yields null when the actor has no cooking skill element,
                        // and the case then breaks to the empty result.
                        Skills.Cooking cooking = Actor.SkillManager.GetElement(SkillNames.Cooking) as Skills.Cooking;
                        if (cooking != null)
                        {
                            BookRecipeData book = cooking.GetNextRecipeBook();
                            if (book != null)
                            {
                                return book.Title;
                            }
                        }
                        break;
                    }
                case OpportunityObjectTypes.BookSkill:
                    {
                        BookData bookData2 = BookData.GetBookData(BookData.BookType.Skill, SetupObjectData);
                        if (bookData2 != null)
                        {
                            return bookData2.Title;
                        }
                        break;
                    }
                case OpportunityObjectTypes.SheetMusic:
                    {
                        BookData bookData3 = BookData.GetBookData(BookData.BookType.SheetMusic, SetupObjectData);
                        if (bookData3 != null)
                        {
                            return bookData3.Title;
                        }
                        break;
                    }
            }
            return string.Empty;
        }
        /// <summary>
        /// Builds the target's display name by target type. Each branch leaves the name empty when
        /// it finds nothing usable, and only then does `SavedTargetName` take over.
        /// </summary>
        public string GetTargetName()
        {
            string empty = string.Empty;
            // The local copy shadows the property so that "previous" target kinds can be swapped
            // for the type the opportunity was authored with. For example, `PreviousTarget` with
            // an `OriginalTargetType` of `Venue` takes the lot-name branch below.
            OpportunityTargetTypes TargetType = this.TargetType;
            if (TargetType == OpportunityTargetTypes.PreviousTarget || TargetType == OpportunityTargetTypes.PreviousSource)
                TargetType = OriginalTargetType;
            switch (TargetType)
            {
                case OpportunityTargetTypes.SetupObject:
                case OpportunityTargetTypes.ObjectOnHomeLot:
                    SetTargetObjectNameSpecial(ref empty);
                    break;
                // Sim targets prefer a live `Sim` object, then a `MiniSimDescription` custom
                // target, then the suspended sim's description, so a name is still available while
                // the sim is not instantiated.
                case OpportunityTargetTypes.Sim:
                case OpportunityTargetTypes.SavedStakeoutSim:
                    if (this.TargetObject != null && this.TargetObject is Sim)
                    {
                        empty = (this.TargetObject as Sim).Name;
                    }
                    else if (this.CustomTarget != null && this.CustomTarget is MiniSimDescription)
                    {
                        empty = (this.CustomTarget as MiniSimDescription).FullName;
                    }
                    else if (this.mSuspendedSim != null)
                    {
                        empty = this.mSuspendedSim.FullName;
                    }
                    break;
                case OpportunityTargetTypes.Venue:
                case OpportunityTargetTypes.VenueForGig:
                case OpportunityTargetTypes.VenueForGigWithBartender:
                    {
                        Lot lot = this.TargetObject as Lot;
                        if (lot != null)
                        {
                            empty = lot.Name;
                        }
                        break;
                    }
                // Rabbit holes are named by their proxy's catalog name. When the target is not a
                // rabbit hole, has no proxy, or the proxy name is empty, the special lookup uses
                // the target's own catalog name or the setup object's title.
                case OpportunityTargetTypes.RabbitHole:
                case OpportunityTargetTypes.RabbitHoleForGig:
                    {
                        RabbitHole rabbitHole = this.TargetObject as RabbitHole;
                        if (rabbitHole != null)
                        {
                            RabbitHole rabbitHoleProxy = rabbitHole.RabbitHoleProxy;
                            if (rabbitHoleProxy != null)
                            {
                                empty = rabbitHoleProxy.CatalogName;
                            }
                        }
                        if (string.IsNullOrEmpty(empty))
                        {
                            SetTargetObjectNameSpecial(ref empty);
                        }
                        break;
                    }
                // Recipe targets keep the recipe in `CustomTarget`, and the recipe's generic name
                // is shown.
                case OpportunityTargetTypes.RandomKnownRecipe:
                    if (this.CustomTarget != null)
                    {
                        empty = (this.CustomTarget as Recipe).GenericName;
                    }
                    break;
            }
            // The saved name is only a fallback: a name computed from live data always wins. For
            // example, a null `TargetObject` on a `Venue` target returns `SavedTargetName` when
            // one is stored.
            if (string.IsNullOrEmpty(empty) && !string.IsNullOrEmpty(this.SavedTargetName))
            {
                return this.SavedTargetName;
            }
            return empty;
        }
        /// <summary>
        /// Fills `name` through `ref` so callers keep their current value when nothing applies. A
        /// live target object's catalog name wins; otherwise the setup object's title is used when
        /// a setup object type is configured; otherwise `name` is left as passed in.
        /// </summary>
        private void SetTargetObjectNameSpecial(ref string name)
        {
            GameObject gameObject = this.TargetObject;
            if (gameObject != null)
            {
                name = gameObject.CatalogName;
                return;
            }
            if (SetupObjectType != OpportunityObjectTypes.NotAnObject)
            {
                name = GetSetupObjectName();
            }
        }
        /// <summary>
        /// Uses the same source order as the sim branch of `GetTargetName`, but returns first names
        /// and ignores `TargetType`, so it returns whichever of the three sources is set first.
        /// </summary>
        public string GetTargetFirstName()
        {
            if (this.TargetObject != null && this.TargetObject is Sim)
            {
                return (this.TargetObject as Sim).SimDescription.FirstName;
            }
            if (this.CustomTarget != null && this.CustomTarget is MiniSimDescription)
            {
                return (this.CustomTarget as MiniSimDescription).FirstName;
            }
            if (this.mSuspendedSim != null)
            {
                return this.mSuspendedSim.FirstName;
            }
            return string.Empty;
        }
        /// <summary>
        /// The remaining accessors mostly read fields of this object, so any change made to it
        /// through them is visible to every reader of `SharedData`.
        /// </summary>
        public OpportunitySharedData SharedData
        {
            get
            {
                return this.mSharedData;
            }
        }
        public ProductVersion ProductVersion
        {
            get
            {
                return this.mSharedData.mProductVersion;
            }
        }
        public Repeatability RepeatLevel
        {
            get
            {
                return this.mSharedData.mRepeatLevel;
            }
        }
        public bool IsOrdered
        {
            get
            {
                return this.mSharedData.HasFlags(OpportunitySharedData.FlagField.Ordered);
            }
        }
        public OpportunityType OpportunityType
        {
            get
            {
                return this.mSharedData.mOpportunityType;
            }
        }
        public OpportunityCategory OpportunityCategory
        {
            get
            {
                // The category is derived from the stored opportunity type, not stored separately.
                return OpportunityTypeAsCategory(this.mSharedData.mOpportunityType);
            }
        }
        /// <summary>
        /// True for skill opportunities and for the three adventure types tested by `IsAdventure`.
        /// </summary>
        public bool CanGetOnPhone
        {
            get
            {
                return (this.IsSkill || this.IsAdventure);
            }
        }
        /// <summary>
        /// True when the type is any one of the China, Egypt or France adventure types.
        /// </summary>
        public bool IsAdventure
        {
            get
            {
                return (this.IsAdventureChina || this.IsAdventureEgypt || this.IsAdventureFrance);
            }
        }
        public bool IsAdventureChina
        {
            get
            {
                return (this.mSharedData.mOpportunityType == OpportunityType.AdventureChina);
            }
        }
        public bool IsAdventureEgypt
        {
            get
            {
                return (this.mSharedData.mOpportunityType == OpportunityType.AdventureEgypt);
            }
        }
        public bool IsAdventureFrance
        {
            get
            {
                return (this.mSharedData.mOpportunityType == OpportunityType.AdventureFrance);
            }
        }
        public bool IsLocationBased
        {
            get
            {
                return (this.mSharedData.mOpportunityType == OpportunityType.Location);
            }
        }
        public bool IsCareer
        {
            get
            {
                return (this.mSharedData.mOpportunityType == OpportunityType.Career);
            }
        }
        public bool IsSkill
        {
            get
            {
                return (this.mSharedData.mOpportunityType == OpportunityType.Skill);
            }
        }
        public bool IsSocialGroup
        {
            get
            {
                return (this.mSharedData.mOpportunityType == OpportunityType.SocialGroup);
            }
        }
        public bool IsDayJob
        {
            get
            {
                return (this.mSharedData.mOpportunityType == OpportunityType.DayJob);
            }
        }
        public bool IsDare
        {
            get
            {
                return (this.mSharedData.mOpportunityType == OpportunityType.Dare);
            }
        }
        public bool IsSocial
        {
            get
            {
                return (this.mSharedData.mOpportunityType == OpportunityType.Social);
            }
        }
        /// <summary>
        /// Requires a career-type opportunity and an actor whose occupation is the `PrivateEye`
        /// career. A null `Actor` gives false rather than throwing.
        /// </summary>
        public bool IsPrivateEyeCase
        {
            get
            {
                return (this.IsCareer && this.Actor != null && this.Actor.Occupation is Sims3.Gameplay.ActiveCareer.ActiveCareers.PrivateEye);
            }
        }
        /// <summary>
        /// An opportunity counts as chained whenever a completion trigger opportunity is set.
        /// `TurnInText` uses this to append the "Chain" suffix to its localization keys.
        /// </summary>
        public bool IsChainedOpportunity
        {
            get
            {
                return (this.mSharedData.mCompletionTriggerOpportunity != OpportunityNames.Undefined);
            }
        }
        /// <summary>
        /// `Timeout`, `TimeoutData` and `TimeoutEnd` describe the authored timeout rule, while
        /// `StartTime` and `TimeoutTime` below are this instance's own fields.
        /// </summary>
        public OpportunitySharedData.TimeoutCondition Timeout
        {
            get
            {
                return this.mSharedData.mTimeout;
            }
        }
        public float TimeoutData
        {
            get
            {
                return this.mSharedData.mTimeoutData;
            }
        }
        public float TimeoutEnd
        {
            get
            {
                return this.mSharedData.mTimeoutEnd;
            }
        }
        public DateAndTime StartTime
        {
            get
            {
                return this.mStartTime;
            }
        }
        public DateAndTime TimeoutTime
        {
            get
            {
                return this.mTimeoutTime;
            }
        }
        public OpportunitySharedData.TimeoutCondition Loss
        {
            get
            {
                return this.mSharedData.mLoss;
            }
        }
        public float LossData
        {
            get
            {
                return this.mSharedData.mLossData;
            }
        }
        /// <summary>
        /// Every text property reads the key at `mLocalizationIndex`, so that index must be within
        /// each text array in the shared data.
        /// </summary>
        public virtual string Name
        {
            get
            {
                return LocalizeOpportunityString(this.mSharedData.mName[this.mLocalizationIndex]);
            }
        }
        public virtual string Description
        {
            get
            {
                return LocalizeOpportunityString(this.mSharedData.mDescription[this.mLocalizationIndex]);
            }
        }
        /// <summary>
        /// When the stored key equals `string.Empty`, `string.Empty` is returned without calling
        /// `LocalizeOpportunityString`; `Name` and `Description` skip this check. The completion,
        /// secondary completion and failure texts follow the same pattern.
        /// </summary>
        public virtual string Hint
        {
            get
            {
                if (this.mSharedData.mHint[this.mLocalizationIndex] != string.Empty)
                {
                    return LocalizeOpportunityString(this.mSharedData.mHint[this.mLocalizationIndex]);
                }
                return string.Empty;
            }
        }
        public virtual string CompletionText
        {
            get
            {
                if (this.mSharedData.mCompletionText[this.mLocalizationIndex] != string.Empty)
                {
                    return LocalizeOpportunityString(this.mSharedData.mCompletionText[this.mLocalizationIndex]);
                }
                return string.Empty;
            }
        }
        public virtual string SecondaryCompletionText
        {
            get
            {
                if (this.mSharedData.mSecondaryCompletionText[this.mLocalizationIndex] != string.Empty)
                {
                    return LocalizeOpportunityString(this.mSharedData.mSecondaryCompletionText[this.mLocalizationIndex]);
                }
                return string.Empty;
            }
        }
        public virtual string FailureText
        {
            get
            {
                if (this.mSharedData.mFailureText[this.mLocalizationIndex] != string.Empty)
                {
                    return LocalizeOpportunityString(this.mSharedData.mFailureText[this.mLocalizationIndex]);
                }
                return string.Empty;
            }
        }
        public OpportunityTargetTypes OriginalSourceType
        {
            get
            {
                return this.mSharedData.mOriginalSourceType;
            }
        }
        /// <summary>
        /// `GetTargetName` reads this to resolve `PreviousTarget` and `PreviousSource` into a
        /// concrete target kind.
        /// </summary>
        public OpportunityTargetTypes OriginalTargetType
        {
            get
            {
                return this.mSharedData.mOriginalTargetType;
            }
        }
        /// <summary>
        /// Membership test of `Guid` against a fixed set of 13 celebrity names. Adding a name means
        /// adding another clause here.
        /// </summary>
        public bool IsCelebritySystemOpportunity
        {
            get
            {
                return (this.Guid == OpportunityNames.EP3_Celebrity_DanceAtClub || this.Guid == OpportunityNames.EP3_Celebrity_OrderSpecificDrink || this.Guid == OpportunityNames.EP3_Celebrity_BefriendCelebrity || this.Guid == OpportunityNames.EP3_Celebrity_GainLevel || this.Guid == OpportunityNames.EP3_Celebrity_TheaterOpportunity || this.Guid == OpportunityNames.EP3_Celebrity_SchoolOpportunity || this.Guid == OpportunityNames.EP3_Celebrity_HospitalOpportunity || this.Guid == OpportunityNames.EP3_Celebrity_RestaurantPromotion1 || this.Guid == OpportunityNames.EP3_Celebrity_RestaurantPromotion2 || this.Guid == OpportunityNames.EP3_Celebrity_Workout || this.Guid == OpportunityNames.EP3_Celebrity_GoingCorporate || this.Guid == OpportunityNames.EP3_Celebrity_BookSigning || this.Guid == OpportunityNames.EP3_Celebrity_Cameo);
            }
        }
        /// <summary>
        /// Membership test of `Guid` against a fixed set of 32 names. Besides the EP4 activity,
        /// imaginary friend and scavenger hunt names, the set also holds EP6 genie and proprietor
        /// names and EP7 forsake and fairy names.
        /// </summary>
        public bool IsEP4LocationBasedOpportunity
        {
            get
            {
                return (this.Guid == OpportunityNames.EP4_Activity_ArtAudition || this.Guid == OpportunityNames.EP4_Activity_BalletAudition || this.Guid == OpportunityNames.EP4_Activity_BalletRecital || this.Guid == OpportunityNames.EP4_Activity_DebateAudition || this.Guid == OpportunityNames.EP4_Activity_DramaAudition || this.Guid == OpportunityNames.EP4_Activity_MusicAudition || this.Guid == OpportunityNames.EP4_Activity_NewspaperAudition || this.Guid == OpportunityNames.EP4_Activity_ScoutingAudition || this.Guid == OpportunityNames.EP4_Activity_ScoutingRecital || this.Guid == OpportunityNames.EP4_Activity_ShopAudition || this.Guid == OpportunityNames.EP4_Activity_SportsAudition || this.Guid == OpportunityNames.EP4_Activity_TeenRecital || this.Guid == OpportunityNames.EP4_Occult_CreateImaginaryFriendOffspring || this.Guid == OpportunityNames.EP4_Occult_ImaginaryFriendPotion1 || this.Guid == OpportunityNames.EP4_Occult_ImaginaryFriendPotion2 || this.Guid == OpportunityNames.EP4_ScavengerHunt_1 || this.Guid == OpportunityNames.EP4_ScavengerHunt_2 || this.Guid == OpportunityNames.EP4_ScavengerHunt_3 || this.Guid == OpportunityNames.EP4_ScavengerHunt_4 || this.Guid == OpportunityNames.EP6_ReleaseGenie_FreezeLamp || this.Guid == OpportunityNames.EP6_ReleaseGenie_HeatLamp || this.Guid == OpportunityNames.EP6_ReleaseGenie_TakeUnderground || this.Guid == OpportunityNames.EP6_ReleaseGenie_SummonGenie || this.Guid == OpportunityNames.EP6_BefriendProprietorAtVenue || this.Guid == OpportunityNames.EP7_ForsakeFairy || this.Guid == OpportunityNames.EP7_ForsakeVampire || this.Guid == OpportunityNames.EP7_ForsakeWerewolf || this.Guid == OpportunityNames.EP7_ForsakeWitch || this.Guid == OpportunityNames.EP7_Occult_BecomeFairy_1 || this.Guid == OpportunityNames.EP7_Occult_BecomeFairy_2 || this.Guid == OpportunityNames.EP7_Occult_BecomeFairy_3 || this.Guid == OpportunityNames.EP7_Occult_BecomeFairy_4);
            }
        }
        /// <summary>
        /// True only for the five hidden-island opportunity names.
        /// </summary>
        public bool IsEP10LocationBasedOpportunity
        {
            get
            {
                return (this.Guid == OpportunityNames.EP10_HiddenIsland_Op1 || this.Guid == OpportunityNames.EP10_HiddenIsland_Op2 || this.Guid == OpportunityNames.EP10_HiddenIsland_Op3 || this.Guid == OpportunityNames.EP10_HiddenIsland_Op4 || this.Guid == OpportunityNames.EP10_HiddenIsland_Op5);
            }
        }
        /// <summary>
        /// Progress text switches to turn-in text only when `IsValid` passes for the current actor
        /// and target and a completion listener exists. `TurnInText` reads
        /// `mCompletionListener.EventId`, so the listener check must stay with it.
        /// </summary>
        protected bool ShouldChangeProgressText()
        {
            return (IsValid(Actor, TargetObject, false, true) && this.mCompletionListener != null);
        }
        /// <summary>
        /// Chooses the turn-in instruction from the completion listener's event and the collectible
        /// flag. Work and school keys are checked first, then collectible wording, then the
        /// delivery and rabbit-hole keys, and finally the authored progress text.
        /// </summary>
        protected string TurnInText
        {
            get
            {
                string text;
                // The suffix is appended to fixed keys so that chained opportunities get their own
                // wording; for example, a chained work turn-in uses
                // "Gameplay/Opportunities:GoToWorkChain".
                if (!this.IsChainedOpportunity)
                {
                    text = "";
                }
                else
                {
                    text = "Chain";
                }
                if (this.mCompletionListener.EventId == EventTypeId.kWentToWork)
                {
                    if (this.mSharedData.mRequiredItems != null)
                    {
                        int count = this.mSharedData.mRequiredItems.Count;
                        // With collectible progress text, the message names only the first
                        // required item. The school key is used when the actor has a school,
                        // otherwise the work key.
                        if (this.mSharedData.HasFlags(OpportunitySharedData.FlagField.UseCollectibleProgressText))
                        {
                            if (this.Actor.School != null)
                            {
                                return LocalizeString("TurnInToSchool", new object[]
                                {
                                    this.mSharedData.mRequiredItems[0].mCollectibleName
                                });
                            }
                            return LocalizeString("TurnInToWork", new object[]
                            {
                                this.mSharedData.mRequiredItems[0].mCollectibleName
                            });
                        }
                    }
                    // Without a collectible name, the wording is the generic school or work key
                    // plus the chain suffix.
                    if (this.Actor.School != null)
                    {
                        return LocalizeOpportunityString("Gameplay/Opportunities:GoToSchool" + text);
                    }
                    return LocalizeOpportunityString("Gameplay/Opportunities:GoToWork" + text);
                }
                // Outside the work case, one required item is named alongside the target. With two
                // or more items, only the target is named.
                if (this.mSharedData.HasFlags(OpportunitySharedData.FlagField.UseCollectibleProgressText))
                {
                    if (this.mSharedData.mRequiredItems.Count == 1)
                    {
                        return LocalizeString("TurnInToTarget", new object[]
                        {
                            this.mSharedData.mRequiredItems[0].mCollectibleName,
                            this.GetTargetName()
                        });
                    }
                    return LocalizeString("TurnInMultipleToTarget", new object[]
                    {
                        this.GetTargetName()
                    });
                }
                else
                {
                    // Delivery and rabbit-hole completions use fixed keys. Other events fall back
                    // to the authored progress text, or to empty when that key is empty.
                    if (this.mCompletionListener.EventId == EventTypeId.kDeliveredToSim)
                    {
                        return LocalizeOpportunityString("Gameplay/Opportunities:DeliverToSim" + text);
                    }
                    if (this.mCompletionListener.EventId == EventTypeId.kVisitedRabbitHole)
                    {
                        return LocalizeOpportunityString("Gameplay/Opportunities:VisitRabbitHole" + text);
                    }
                    if (this.mSharedData.mProgressText[this.mLocalizationIndex] != string.Empty)
                    {
                        return LocalizeOpportunityString(this.mSharedData.mProgressText[this.mLocalizationIndex]);
                    }
                    return string.Empty;
                }
            }
        }
        /// <summary>
        /// Returns true when nothing is required. Otherwise it counts every item without stopping
        /// at the first shortfall, so each item's cached `mNumItemsCollected` is refreshed in the
        /// same pass.
        /// </summary>
        private bool HasRequiredTurnInItemsInInventory()
        {
            if ((this.SharedData.mRequiredItems == null) || (this.SharedData.mRequiredItems.Count == 0))
            {
                return true;
            }
            bool result = true;
            for (int i = 0; i < this.SharedData.mRequiredItems.Count; i++)
            {
                int num = NumValidTurnInItemsInInventory(i);
                if (num < this.SharedData.mRequiredItems[i].mTargetInteractionNumberItemsRequired)
                {
                    result = false;
                }
            }
            // The flag is cleared only after every item has been recounted. Clearing it earlier
            // would make the remaining `NumValidTurnInItemsInInventory` calls return stale cached
            // counts.
            this.mInventoryChanged = false;
            return result;
        }
        /// <summary>
        /// Returns 0 for an index past the end of the list. While `mInventoryChanged` is false it
        /// returns the cached count. Otherwise it recounts, stores the result in
        /// `mNumItemsCollected`, and returns it capped at the required amount.
        /// </summary>
        public int NumValidTurnInItemsInInventory(int itemIndex)
        {
            if (!this.ValidateRequiredItemIndex(itemIndex))
            {
                return 0;
            }
            if (!this.mInventoryChanged)
            {
                return this.mSharedData.mRequiredItems[itemIndex].mNumItemsCollected;
            }
            OpportunitySharedData.RequiredItem requiredItem = this.SharedData.mRequiredItems[itemIndex];
            int num = 0;
            int targetInteractionNumberItemsRequired = requiredItem.mTargetInteractionNumberItemsRequired;
            // Maps the item's required-type enum to the runtime type that the inventory search
            // matches against.
            System.Type itemTypeFromOpportunityTargetInteractionItemType = OpportunitySharedData.GetItemTypeFromOpportunityTargetInteractionItemType(requiredItem.mTargetInteractionItemRequiredType);
            // For camera destinations, items stored inside each camera are counted before the
            // destination inventory itself.
            if (this.DestinationInventoryType == OpportunitySharedData.DestinationInventoryType.CameraInventory)
            {
                // Gathers cameras from the destination inventory that pass `ObjectHasInventory`,
                // so each has its own inventory to search.
                List<Sims3.Gameplay.Skills.ICamera> list = this.DestinationInventory.FindAll<Sims3.Gameplay.Skills.ICamera>(false, new ItemTestFunction(Inventory.ObjectHasInventory));
                foreach (Sims3.Gameplay.Skills.ICamera current in list)
                {
                    // Each search receives the type, the item's test function, an opportunity/item
                    // pair as context, and the required count as its last argument.
                    num += current.Inventory.AmountIn(itemTypeFromOpportunityTargetInteractionItemType, requiredItem.mTargetInteractionItemTestFn, new Pair<Opportunity, OpportunitySharedData.RequiredItem>(this, requiredItem), requiredItem.mTargetInteractionNumberItemsRequired);
                    // Once the cameras alone meet the requirement, the required count is stored in
                    // `mNumItemsCollected` and returned early.
                    if (num >= targetInteractionNumberItemsRequired)
                    {
                        this.mSharedData.mRequiredItems[itemIndex].mNumItemsCollected = targetInteractionNumberItemsRequired;
                        return targetInteractionNumberItemsRequired;
                    }
                }
            }
            // Items held directly in the destination inventory are added on top of any camera
            // total.
            num += this.DestinationInventory.AmountIn(itemTypeFromOpportunityTargetInteractionItemType, requiredItem.mTargetInteractionItemTestFn, new Pair<Opportunity, OpportunitySharedData.RequiredItem>(this, requiredItem), requiredItem.mTargetInteractionNumberItemsRequired);
            // Capping keeps progress from showing more than is required. For example, with 3
            // required, 1 in cameras and 4 in the inventory, `num` is 5 and the stored count is 3;
            // with 2 in cameras and none in the inventory, 2 is stored.
            int num2 = System.Math.Min(num, targetInteractionNumberItemsRequired);
            this.mSharedData.mRequiredItems[itemIndex].mNumItemsCollected = num2;
            return num2;
        }
        /// <summary>
        /// Checks in three tiers: turn-in text once `ShouldChangeProgressText` holds, then per-item
        /// collectible counts when a destination inventory exists, then the authored progress text.
        /// </summary>
        public virtual string ProgressText
        {
            get
            {
                if (ShouldChangeProgressText())
                {
                    return TurnInText;
                }
                // Shows one line per required item from the cached `mNumItemsCollected`, without
                // recounting here. The numbers are therefore only as current as the last count
                // call.
                if ((this.mSharedData.HasFlags(OpportunitySharedData.FlagField.UseCollectibleProgressText)) && this.DestinationInventory != null)
                {
                    string text = "";
                    int count = this.mSharedData.mRequiredItems.Count;
                    for (int i = 0; i < count; i++)
                    {
                        // A newline goes before every item after the first, so two items give
                        // "line0\nline1" with no trailing newline.
                        if (i != 0)
                        {
                            text += "\n";
                        }
                        OpportunitySharedData.RequiredItem requiredItem = this.mSharedData.mRequiredItems[i];
                        text += LocalizeString("CollectableProgressText", new object[]
                        {
                            requiredItem.mNumItemsCollected,
                            requiredItem.mTargetInteractionNumberItemsRequired,
                            requiredItem.mCollectibleName
                        });
                    }
                    return text;
                }
                if (this.mSharedData.mProgressText[this.mLocalizationIndex] != string.Empty)
                {
                    return LocalizeOpportunityString(this.mSharedData.mProgressText[this.mLocalizationIndex]);
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Timed conditions show the absolute timeout time. `NextWorkShift` picks school or work
        /// wording from `Actor.School`. `Gig` shows both the start and timeout times. Any other
        /// condition gives an empty string.
        /// </summary>
        public virtual string DeadlineString
        {
            get
            {
                switch (Timeout)
                {
                    case OpportunitySharedData.TimeoutCondition.SimDays:
                    case OpportunitySharedData.TimeoutCondition.SimHours:
                    case OpportunitySharedData.TimeoutCondition.SimTime:
                    case OpportunitySharedData.TimeoutCondition.AfterschoolRecitalOrAudition:
                        {
                            return Localization.LocalizeString("Gameplay/Opportunities:Deadline", new object[]
                            {
                                this.mTimeoutTime.ToString()
                            });
                        }
                    case OpportunitySharedData.TimeoutCondition.NextWorkShift:
                        {
                            if (this.Actor.School != null)
                            {
                                return Localization.LocalizeString("Gameplay/Opportunities:NextSchoolDay", new object[0]);
                            }
                            return Localization.LocalizeString("Gameplay/Opportunities:NextWorkShift", new object[0]);
                        }
                    case OpportunitySharedData.TimeoutCondition.Gig:
                        {
                            return Localization.LocalizeString("Gameplay/Opportunities:Gig", new object[]
                            {
                                this.mStartTime,
                                this.mTimeoutTime
                            });
                        }
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Exposes the shared event list as a plain `IEnumerable`; `EventListCount` reads the same
        /// list's `Count`.
        /// </summary>
        public IEnumerable EventList
        {
            get
            {
                return this.mSharedData.mEventList;
            }
        }
        public OpportunitySharedData.EventInfo CompletionEvent
        {
            get
            {
                return this.mSharedData.mCompletionEvent;
            }
        }
        public int EventListCount
        {
            get
            {
                return this.mSharedData.mEventList.Count;
            }
        }
        /// <summary>
        /// A null key gives an empty string. Otherwise the key is localized with the actor's gender
        /// and this opportunity as its single parameter, so `Actor` must be set when a key exists.
        /// </summary>
        public string TargetInteractionName
        {
            get
            {
                if (this.mSharedData.mTargetInteractionName == null)
                {
                    return string.Empty;
                }
                return Localization.LocalizeString(this.Actor.IsFemale, this.mSharedData.mTargetInteractionName, new object[]
                {
                    this
                });
            }
        }
        public bool TargetInteractionIgnoreTarget
        {
            get
            {
                return this.mSharedData.HasFlags(OpportunitySharedData.FlagField.TargetInteractionIgnoreTarget);
            }
        }
        public float TargetInteractionLikingToAccept
        {
            get
            {
                return this.mSharedData.mTargetInteractionLikingToAccept;
            }
        }
        public Role.RoleType TargetRoleRequired
        {
            get
            {
                return this.mSharedData.mTargetRoleRequired;
            }
        }
        public WorldName TargetWorldRequired
        {
            get
            {
                return this.mSharedData.mTargetWorldRequired;
            }
        }
        public float TargetInteractionLength
        {
            get
            {
                return this.mSharedData.mTargetInteractionLength;
            }
        }
        public CommodityKind TargetCommodity
        {
            get
            {
                return this.mSharedData.mTargetCommodity;
            }
        }
        public float TargetCommodityDesiredValue
        {
            get
            {
                return this.mSharedData.mTargetCommodityDesiredValue;
            }
        }
        public string TargetInteractionDays
        {
            get
            {
                return this.mSharedData.mTargetInteractionDays;
            }
        }
        public float TargetInteractionStartTime
        {
            get
            {
                return this.mSharedData.mTargetInteractionStartTime;
            }
        }
        public float TargetInteractionEndTime
        {
            get
            {
                return this.mSharedData.mTargetInteractionEndTime;
            }
        }
        /// <summary>
        /// True when the required-item list exists and `itemIndex` is below its count. The
        /// per-index accessors below use it and return null, 0 or `Undefined` when it fails.
        /// </summary>
        private bool ValidateRequiredItemIndex(int itemIndex)
        {
            return this.mSharedData.mRequiredItems != null && this.mSharedData.mRequiredItems.Count > itemIndex;
        }
        public System.Type TargetInteractionItemRequired(int itemIndex)
        {
            if (this.ValidateRequiredItemIndex(itemIndex))
            {
                return this.mSharedData.TargetInteractionItemRequired(itemIndex);
            }
            return null;
        }
        /// <summary>
        /// Each list builder returns an empty list when there are no required items. Otherwise it
        /// keeps the order of `mRequiredItems`, so list positions match the `itemIndex` values used
        /// elsewhere.
        /// </summary>
        public List<OpportunityTargetInteractionItemTypes> TargetInteractionItemRequiredTypeList()
        {
            List<OpportunityTargetInteractionItemTypes> list = new List<OpportunityTargetInteractionItemTypes>();
            if (this.mSharedData.mRequiredItems != null)
            {
                foreach (OpportunitySharedData.RequiredItem current in this.mSharedData.mRequiredItems)
                {
                    list.Add(current.mTargetInteractionItemRequiredType);
                }
            }
            return list;
        }
        public OpportunityTargetInteractionItemTypes TargetInteractionItemRequiredType(int itemIndex)
        {
            if (this.ValidateRequiredItemIndex(itemIndex))
            {
                return this.mSharedData.mRequiredItems[itemIndex].mTargetInteractionItemRequiredType;
            }
            return OpportunityTargetInteractionItemTypes.Undefined;
        }
        public List<string> TargetInteractionItemDataList()
        {
            List<string> list = new List<string>();
            if (this.mSharedData.mRequiredItems != null)
            {
                foreach (OpportunitySharedData.RequiredItem current in this.mSharedData.mRequiredItems)
                {
                    list.Add(current.mTargetInteractionItemData);
                }
            }
            return list;
        }
        public string TargetInteractionItemData(int itemIndex)
        {
            if (this.ValidateRequiredItemIndex(itemIndex))
            {
                return this.mSharedData.mRequiredItems[itemIndex].mTargetInteractionItemData;
            }
            return null;
        }
        public List<int> TargetInteractionNumberItemsRequiredList()
        {
            List<int> list = new List<int>();
            if (this.mSharedData.mRequiredItems != null)
            {
                foreach (OpportunitySharedData.RequiredItem current in this.mSharedData.mRequiredItems)
                {
                    list.Add(current.mTargetInteractionNumberItemsRequired);
                }
            }
            return list;
        }
        public int TargetInteractionNumberItemsRequired(int itemIndex)
        {
            if (this.ValidateRequiredItemIndex(itemIndex))
            {
                return this.mSharedData.mRequiredItems[itemIndex].mTargetInteractionNumberItemsRequired;
            }
            return 0;
        }
        /// <summary>
        /// Overwrites required counts by position, and only when the list is non-empty and its
        /// length exactly matches the required items. For example, with two items, [3, 5] sets 3
        /// and 5, while [3] is ignored entirely. The new counts are written into the shared data's
        /// items.
        /// </summary>
        public void SetTargetInteractionNumberItemsRequired(List<int> targetInteractionNumberItemsRequiredList)
        {
            if (targetInteractionNumberItemsRequiredList.Count != 0)
            {
                if (this.mSharedData.mRequiredItems != null)
                {
                    if (this.mSharedData.mRequiredItems.Count == targetInteractionNumberItemsRequiredList.Count)
                    {
                        for (int i = 0; i < this.mSharedData.mRequiredItems.Count; i++)
                        {
                            this.mSharedData.mRequiredItems[i].mTargetInteractionNumberItemsRequired = targetInteractionNumberItemsRequiredList[i];
                        }
                    }
                }
            }
        }
        public bool TargetInteractionItemsDeleted
        {
            get
            {
                return this.mSharedData.HasFlags(OpportunitySharedData.FlagField.TargetInteractionItemsDeleted);
            }
        }
        /// <summary>
        /// Builds a new large thumbnail key from the stored icon key on every read.
        /// </summary>
        public ThumbnailKey IconImage
        {
            get
            {
                return new ThumbnailKey(this.mSharedData.mIconKey, ThumbnailSize.Large);
            }
        }
        public float ChanceToGetOnPhone
        {
            get
            {
                return this.mSharedData.mChanceToGetOnPhone;
            }
        }
        public OpportunityObjectTypes SetupObjectType
        {
            get
            {
                return this.mSharedData.mSetupObjectType;
            }
        }
        public string SetupObjectData
        {
            get
            {
                return this.mSharedData.mSetupObjectData;
            }
        }
        public string SetupObjectTreasureSpawner
        {
            get
            {
                return this.mSharedData.mSetupObjectTreasureSpawner;
            }
        }
        public OpportunityObjectState SetupObjectCompletionState
        {
            get
            {
                return this.mSharedData.mSetupObjectCompletionState;
            }
        }
        public string SetupObjectCompletionStateData
        {
            get
            {
                return this.mSharedData.mSetupObjectCompletionStateData;
            }
        }
        public bool SetupObjectRequiredOnCompletion
        {
            get
            {
                return this.mSharedData.HasFlags(OpportunitySharedData.FlagField.SetupObjectRequiredOnCompletion);
            }
        }
        public bool DeleteSetupObjectOnCompletion
        {
            get
            {
                return this.mSharedData.HasFlags(OpportunitySharedData.FlagField.DeleteSetupObjectOnCompletion);
            }
        }
        public OpportunityTargetProceduralTestDelegate TargetProceduralTestDelegate
        {
            get
            {
                return this.mSharedData.mTargetProceduralTestDelegate;
            }
        }
        public OpportunityTargetProceduralDeletionDelegate TargetProceduralDeletionDelegate
        {
            get
            {
                return this.mSharedData.mTargetProceduralDeletionDelegate;
            }
        }
        public OpportunitySharedData.DestinationInventoryType DestinationInventoryType
        {
            get
            {
                return this.mSharedData.mDestinationInventoryType;
            }
        }
        public List<string> SocialTextKeys
        {
            get
            {
                return this.mSharedData.mSocialTextKeys;
            }
        }
        public bool TriggerQuietly
        {
            get
            {
                return this.mSharedData.HasFlags(OpportunitySharedData.FlagField.TriggerQuietly);
            }
        }
        public OpportunityCompletionTNSType CompletionTNSType
        {
            get
            {
                return this.mSharedData.mCompletionTNSType;
            }
        }
        public DaysOfTheWeek EventDay
        {
            get
            {
                return this.mSharedData.mEventDay;
            }
        }
        public float EventStartTime
        {
            get
            {
                return this.mSharedData.mEventStartTime;
            }
        }
        public float EventEndTime
        {
            get
            {
                return this.mSharedData.mEventEndTime;
            }
        }
        public string EventSetup
        {
            get
            {
                return this.mSharedData.mEventSetup;
            }
        }
        /// <summary>
        /// Formats the event day and its start and end times with `SimClockUtils`, then inserts
        /// them into the localized pattern in the order day, start, end.
        /// </summary>
        public string EventDayAndTime
        {
            get
            {
                string dayAsText = SimClockUtils.GetDayAsText(this.mSharedData.mEventDay);
                string text = SimClockUtils.GetText(this.mSharedData.mEventStartTime);
                string text2 = SimClockUtils.GetText(this.mSharedData.mEventEndTime);
                return Localization.LocalizeString("Gameplay/Opportunities/OpportunityManager:EventDayAndTime", new object[]
                {
                    dayAsText,
                    text,
                    text2
                });
            }
        }
        /// <summary>
        /// Stays null until `SetDestinationInventory` resolves it, and also stays null for treasure
        /// destinations.
        /// </summary>
        public Inventory DestinationInventory
        {
            get
            {
                return this.mDestinationInventory;
            }
        }
        /// <summary>
        /// Acts only while no inventory is set, so a second call after success adds no second event
        /// subscription. Sim and camera destinations use the actor's inventory, and family
        /// destinations use the household's shared family inventory when it exists. If the result
        /// is still null, for example with no actor or a treasure destination, nothing is
        /// subscribed and a later call tries again.
        /// </summary>
        public void SetDestinationInventory()
        {
            if (this.mDestinationInventory == null)
            {
                if (this.Actor != null)
                {
                    if (this.DestinationInventoryType == OpportunitySharedData.DestinationInventoryType.SimInventory || this.DestinationInventoryType == OpportunitySharedData.DestinationInventoryType.CameraInventory)
                    {
                        this.mDestinationInventory = this.Actor.Inventory;
                    }
                    else if (this.DestinationInventoryType == OpportunitySharedData.DestinationInventoryType.FamilyInventory && this.Actor.Household != null && this.Actor.Household.SharedFamilyInventory != null)
                    {
                        this.mDestinationInventory = this.Actor.Household.SharedFamilyInventory.Inventory;
                    }
                    else if (this.DestinationInventoryType == OpportunitySharedData.DestinationInventoryType.TreasureInventory)
                    {
                        this.mDestinationInventory = null;
                    }
                }
                if (this.mDestinationInventory != null)
                {
                    // Subscribing routes this inventory's events to `InventoryEventCallback`.
                    this.mDestinationInventory.EventCallback += new InventoryEventCallback(this.InventoryEventCallback);
                    // Cameras present in the actor's inventory at this moment also get the
                    // callback, matching the camera contents that `NumValidTurnInItemsInInventory`
                    // counts.
                    if (this.DestinationInventoryType == OpportunitySharedData.DestinationInventoryType.CameraInventory)
                    {
                        List<Sims3.Gameplay.Skills.ICamera> list = this.DestinationInventory.FindAll<Sims3.Gameplay.Skills.ICamera>(false, new ItemTestFunction(Inventory.ObjectHasInventory));
                        foreach (Sims3.Gameplay.Skills.ICamera current in list)
                        {
                            current.Inventory.EventCallback += new InventoryEventCallback(this.InventoryEventCallback);
                        }
                    }
                }
            }
        }
    }
}
