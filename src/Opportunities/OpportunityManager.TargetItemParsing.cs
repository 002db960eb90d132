/*
 * Turns one split row of opportunity data, whose first field names a kind of target item, into a
 * RequiredItem appended to the opportunity's shared data. ParseTargetInteractionItemInfo parses
 * that kind, then a switch case per kind does up to three things. It binds a test delegate by
 * method name from the static sOpportunitiesTestClassType. It rejoins the remaining fields into a
 * comma-separated data string. It builds a localized display name, and for some kinds a required
 * quality or number. Checks inside sDoValidation blocks run only when that static flag is set. The
 * Photograph case rewrites an element of the caller's array, and each completed call adds one
 * entry to mRequiredItems.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.UI.CAS;
using Sims3.Gameplay.Objects.Insect;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Careers;

namespace Sims3.Gameplay.Opportunities
{
    public partial class OpportunityManager : GenericManager<OpportunityNames, Opportunity, Opportunity>
    {
        /// <summary>
        /// Expects strings[0] to hold the item kind, so an empty array throws at once. Most cases
        /// read strings[1] without checking the length, so those rows need at least two fields or
        /// an IndexOutOfRangeException is thrown. Every path that finishes returns true, so a bad
        /// row shows up only as an exception from indexing or int.Parse, never as a false result.
        /// </summary>
        private static bool ParseTargetInteractionItemInfo(string[] strings, ref Opportunity.OpportunitySharedData opportunityData)
        {
            // An unrecognized first field leaves the kind at Undefined, which matches no case
            // below. The stored item then carries only the default values set in these locals.
            OpportunityTargetInteractionItemTypes mTargetInteractionItemRequiredType = OpportunityTargetInteractionItemTypes.Undefined;
            ParserFunctions.TryParseEnum<OpportunityTargetInteractionItemTypes>(strings[0],
                out mTargetInteractionItemRequiredType, OpportunityTargetInteractionItemTypes.Undefined);
            // Stays null when sOpportunitiesTestClassType is null or lacks the named method. It
            // also stays null for kinds that bind nothing: Scrap, Spirit, and Fragment rows that
            // do not have exactly two fields.
            ItemTestFunction mTargetInteractionItemTestFn = null;
            string mTargetInteractionItemData = null;
            Quality mTargetInteractionItemRequiredQuality = Quality.Any;
            // -1 means no required number. Only the Painting, TrashRelic, CollectableRelic and
            // Sculpture cases assign it.
            int mTargetInteractionItemRequiredValue = -1;
            // Stays empty for kinds or field combinations that produce no display name, for
            // example a TraitChip row that names a specific chip.
            string mCollectibleName = string.Empty;

            // Each case reads its own field layout from strings[1] onward. No length check is made
            // before the switch.
            switch (mTargetInteractionItemRequiredType)
            {
                case OpportunityTargetInteractionItemTypes.FoodSingle:
                case OpportunityTargetInteractionItemTypes.FoodGroup:
                case OpportunityTargetInteractionItemTypes.FoodAny:
                    // Every case that binds a test starts this way: it looks up a public static
                    // method by name on sOpportunitiesTestClassType and wraps it as an
                    // ItemTestFunction. Delegate.CreateDelegate throws ArgumentException if that
                    // method's signature does not fit the delegate type, which aborts parsing of
                    // the whole row.
                    if (sOpportunitiesTestClassType != null)
                    {
                        MethodInfo method = sOpportunitiesTestClassType.GetMethod("IsContainerOfRecipeAndQuality", BindingFlags.Static | BindingFlags.Public);
                        if (method != null)
                        {
                            mTargetInteractionItemTestFn = (ItemTestFunction)Delegate.CreateDelegate(typeof(ItemTestFunction), method);
                        }
                    }
                    // Rejoins the fields after the kind with commas, so ["FoodAny", "R", "Q"]
                    // yields "R,Q". Any length other than three or four reaches the last branch,
                    // which reads strings[4]. Such rows therefore need at least five fields, and a
                    // two-field row throws there.
                    if (strings.Length == 3)
                    {
                        mTargetInteractionItemData = strings[1] + "," + strings[2];
                    }
                    else if (strings.Length == 4)
                    {
                        mTargetInteractionItemData = strings[1] + "," + strings[2] + "," + strings[3];
                    }
                    else
                    {
                        mTargetInteractionItemData = strings[1] + "," + strings[2] + "," + strings[3] + "," + strings[4];
                    }
                    Recipe recipe = null;
                    string recipeName;
                    // strings[1] is looked up as a recipe key. A key that is not in
                    // Recipe.NameToRecipeHash is shown with the AnyRecipe text inside the
                    // RecipeServings phrase.
                    if (Recipe.NameToRecipeHash.TryGetValue(strings[1], out recipe))
                    {
                        recipeName = recipe.GenericName;
                    }
                    else
                    {
                        recipeName = LocalizeString("AnyRecipe", new object[0]);
                    }
                    mCollectibleName = LocalizeString("RecipeServings", new object[] { recipeName });
                    // The required quality comes from strings[2], with Quality.Any supplied as the
                    // parse fallback.
                    ParserFunctions.TryParseEnum<Quality>(strings[2], 
                        out mTargetInteractionItemRequiredQuality, Quality.Any);
                    break;
                case OpportunityTargetInteractionItemTypes.Harvestable:
                    if (sOpportunitiesTestClassType != null)
                    {
                        MethodInfo method2 = sOpportunitiesTestClassType
                            .GetMethod("IsHarvestableOfTypeAndQuality", BindingFlags.Static | BindingFlags.Public);
                        if (method2 != null)
                        {
                            mTargetInteractionItemTestFn = (ItemTestFunction)Delegate
                                .CreateDelegate(typeof(ItemTestFunction), method2);
                        }
                    }
                    // A harvestable row needs at least three fields. Any length other than three
                    // reads strings[3], so a two-field row throws, and fields past the fourth are
                    // dropped.
                    if (strings.Length == 3)
                    {
                        mTargetInteractionItemData = strings[1] + "," + strings[2];
                    }
                    else
                    {
                        mTargetInteractionItemData = strings[1] + "," + strings[2] + "," + strings[3];
                    }
                    IngredientData ingredientData = null;
                    // The display name is tried first as an ingredient and then as a plantable
                    // non-ingredient. If neither map has the key and the field is not literally
                    // "Any", mCollectibleName stays empty.
                    if (IngredientData.NameToDataMap.TryGetValue(strings[1], 
                        out ingredientData))
                    {
                        mCollectibleName = ingredientData.Name;
                    }
                    else
                    {
                        PlantableNonIngredientData nonIngredientData;
                        if (PlantableNonIngredientData.NameToDataMap.TryGetValue(strings[1],
                            out nonIngredientData))
                        {
                            mCollectibleName = nonIngredientData.Name;
                        }
                        else if (strings[1] == "Any")
                        {
                            mCollectibleName = LocalizeString("AnyHarvestable", new object[0]);
                        }
                    }
                    ParserFunctions.TryParseEnum<Quality>(strings[2],
                        out mTargetInteractionItemRequiredQuality, Quality.Any);
                    break;
                case OpportunityTargetInteractionItemTypes.Fish:
                    if (sOpportunitiesTestClassType != null)
                    {
                        MethodInfo method3 = sOpportunitiesTestClassType
                            .GetMethod("IsFishOfTypeAndWeight", BindingFlags.Static | BindingFlags.Public);
                        if (method3 != null)
                        {
                            mTargetInteractionItemTestFn = (ItemTestFunction)Delegate
                                .CreateDelegate(typeof(ItemTestFunction), method3);
                        }
                    }
                    // A fish row needs at least three fields. strings[2] is kept in the data but
                    // is not parsed here. For example, ["Fish", "Any", "0"] gives the data "Any,0"
                    // and the AnyFish name.
                    mTargetInteractionItemData = strings[1] + "," + strings[2];
                    if (strings[1] != "Any")
                    {
                        // The raw field is used verbatim as the suffix of the fish table's
                        // localization key.
                        string fishName = Localization.LocalizeString("Gameplay/Excel/Fishing/Fish:" +
                            strings[1], new object[0]);
                        mCollectibleName = fishName;
                        if (OpportunityManager.sDoValidation)
                        {
                            bool flag = false;
                            FishType mFishType;
                            // Validation passes when the name parses as a FishType that has an
                            // entry in Fish.sFishData. The break on success leaves the switch and
                            // joins the common code below.
                            if (ParserFunctions.TryParseEnum<FishType>(strings[1],
                                out mFishType, FishType.None))
                            {
                                flag = Fish.sFishData.ContainsKey(mFishType);
                            }
                            if (flag)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        mCollectibleName = LocalizeString("AnyFish", new object[0]);
                    }
                    break;
                case OpportunityTargetInteractionItemTypes.PaintingSmall:
                case OpportunityTargetInteractionItemTypes.PaintingMedium:
                case OpportunityTargetInteractionItemTypes.PaintingLarge:
                case OpportunityTargetInteractionItemTypes.PaintingAny:
                    if (sOpportunitiesTestClassType != null)
                    {
                        MethodInfo method4 = sOpportunitiesTestClassType
                            .GetMethod("IsPaintingOfValue", BindingFlags.Static | BindingFlags.Public);
                        if (method4 != null)
                        {
                            mTargetInteractionItemTestFn = (ItemTestFunction)Delegate
                                .CreateDelegate(typeof(ItemTestFunction), method4);
                        }
                    }
                    // A painting row carries at most one field, a minimum value. Any length other
                    // than two falls back to "0". int.Parse throws FormatException when strings[1]
                    // is not an integer. For example, ["PaintingAny", "500"] gives the data "500"
                    // and a required value of 500.
                    if (strings.Length == 2)
                    {
                        mTargetInteractionItemData = strings[1];
                    }
                    else
                    {
                        mTargetInteractionItemData = "0";
                    }
                    mCollectibleName = LocalizeString("Paintings", new object[0]);
                    mTargetInteractionItemRequiredValue = int.Parse(mTargetInteractionItemData);
                    break;
                case OpportunityTargetInteractionItemTypes.BookWritten:
                    if (sOpportunitiesTestClassType != null)
                    {
                        MethodInfo method5 = sOpportunitiesTestClassType
                            .GetMethod("IsWrittenBookOfGenreAndQuality", BindingFlags.Static | BindingFlags.Public);
                        if (method5 != null)
                        {
                            mTargetInteractionItemTestFn = (ItemTestFunction)Delegate
                                .CreateDelegate(typeof(ItemTestFunction), method5);
                        }
                    }
                    // A missing second field is filled in as "Any", so ["BookWritten", "Any"]
                    // becomes "Any,Any" and the stored data has two parts. Fields past strings[2]
                    // are ignored.
                    if (strings.Length == 2)
                    {
                        mTargetInteractionItemData = strings[1] + ",Any";
                    }
                    else
                    {
                        mTargetInteractionItemData = strings[1] + "," + strings[2];
                    }
                    if (strings[1] != "Any")
                    {
                        // The literal "Books" is appended to the localized genre string before it
                        // is wrapped in the BooksOfGenre text.
                        string genreName = Localization.LocalizeString("Gameplay/Excel/Books/BookGeneral:" + strings[1], 
                            new object[0]) + "Books";
                        mCollectibleName = LocalizeString("BooksOfGenre", new object[1] { genreName });
                    }
                    else
                    {
                        mCollectibleName = LocalizeString("AnyBook", new object[0]);
                    }
                    break;
                case OpportunityTargetInteractionItemTypes.NectarBottle:
                    if (sOpportunitiesTestClassType != null)
                    {
                        MethodInfo method6 = sOpportunitiesTestClassType
                            .GetMethod("IsNectarOfQuality", BindingFlags.Static | BindingFlags.Public);
                        if (method6 != null)
                        {
                            mTargetInteractionItemTestFn = (ItemTestFunction)Delegate
                                .CreateDelegate(typeof(ItemTestFunction), method6);
                        }
                    }
                    // Rows of any other length leave the data null and the quality at Any, but
                    // they still get the NectarBottles name below.
                    if (strings.Length == 3 || strings.Length == 4)
                    {
                        if (strings.Length == 3)
                        {
                            mTargetInteractionItemData = strings[1] + "," + strings[2];
                        }
                        else
                        {
                            mTargetInteractionItemData = strings[1] + "," + strings[2] + "," + strings[3];
                        }
                        
                        // The quality sits in strings[2], after a source field in strings[1].
                        // Validation accepts only Any, Player or Found as that source. When a
                        // fourth field is present, it must parse as a QualityComparison name.
                        bool flag2 = ParserFunctions.TryParseEnum<Quality>(strings[2], 
                            out mTargetInteractionItemRequiredQuality, Quality.Any);
                        if (OpportunityManager.sDoValidation)
                        {
                            flag2 &= strings[1] == "Any" || strings[1] == "Player" || strings[1] == "Found";
                            if (strings.Length == 4)
                            {
                                QualityComparison mComparison;
                                flag2 &= ParserFunctions.TryParseEnum<QualityComparison>(strings[3],
                                    out mComparison, QualityComparison.EqualOrBetter);
                            }
                        }
                    }
                    mCollectibleName = LocalizeString("NectarBottles", new object[0]);
                    break;
                case OpportunityTargetInteractionItemTypes.Metal:
                    if (sOpportunitiesTestClassType != null)
                    {
                        MethodInfo method7 = sOpportunitiesTestClassType
                            .GetMethod("IsMetalOfTypeAndSmelted", BindingFlags.Static | BindingFlags.Public);
                        if (method7 != null)
                        {
                            mTargetInteractionItemTestFn = (ItemTestFunction)Delegate
                                .CreateDelegate(typeof(ItemTestFunction), method7);
                        }
                    }
                    // A two-field row stores only the metal name. A third field, which holds the
                    // smelted state, is appended, and fields past strings[2] are ignored.
                    if (strings.Length == 2)
                    {
                        mTargetInteractionItemData = strings[1];
                    }
                    else
                    {
                        mTargetInteractionItemData = strings[1] + "," + strings[2];
                    }
                    // For a specific metal, the name combines the metal's localized name with the
                    // Smelted or Unsmelted text. For example, ["Metal", "X", "Yes"] uses
                    // MetalsOfTypeAndSmelted with X's name and the Smelted string. A third field
                    // other than Yes, No or Any leaves mCollectibleName empty.
                    if (strings[1] != "Any")
                    {
                        string metalTypeName = Localization.LocalizeString("Gameplay/Excel/RockGemMetal/Metals:" + strings[1],
                            new object[0]);
                        if (strings.Length == 3 && strings[2] != "Any")
                        {
                            if (strings[2] == "Yes")
                            {
                                string metalStatus = Localization.LocalizeString("Gameplay/ObjectComponents/DonatableComponent/Definitions/Metal:Smelted",
                                    new object[0]);
                                mCollectibleName = LocalizeString("MetalsOfTypeAndSmelted", 
                                    new object[2] { metalTypeName, metalStatus});
                            }
                            else if (strings[2] == "No")
                            {
                                string metalStatus2 = Localization.LocalizeString("Gameplay/ObjectComponents/DonatableComponent/Definitions/Metal:Unsmelted",
                                    new object[0]);
                                mCollectibleName = LocalizeString("MetalsOfTypeAndSmelted", 
                                    new object[2] { metalTypeName, metalStatus2});
                            }
                        }
                        else if (strings.Length == 2 || strings.Length == 3 && strings[2] == "Any")
                        {
                            mCollectibleName = LocalizeString("MetalsOfType", 
                                new object[1] { metalTypeName });
                        }
                        if (OpportunityManager.sDoValidation)
                        {
                            bool flag3 = false;
                            RockGemMetal mMetal;
                            RockGemMetalData mMetalData;
                            // Validation requires the name to parse as a RockGemMetal that is
                            // present in RockGemMetalBase.sData with Type Metal. Alabaster is only
                            // the parse fallback value.
                            if (ParserFunctions.TryParseEnum<RockGemMetal>(strings[1],
                                out mMetal, RockGemMetal.Alabaster) && 
                                RockGemMetalBase.sData.TryGetValue(mMetal, out mMetalData))
                            {
                                flag3 = mMetalData.Type == CollectedRgmType.Metal;
                            }
                            if (flag3)
                            {
                                break;
                            }
                        }
                    }
                    else if (strings.Length == 3 && strings[2] != "Any")
                    {
                        // With Any as the metal, the same Yes/No rule picks the AnyMetalAndSmelted
                        // phrase, and a missing or Any third field gives AnyMetal.
                        if (strings[2] == "Yes")
                        {
                            string metalStatus = Localization.LocalizeString("Gameplay/ObjectComponents/DonatableComponent/Definitions/Metal:Smelted",
                                new object[0]);
                            mCollectibleName = LocalizeString("AnyMetalAndSmelted",
                                new object[1] { metalStatus });
                        }
                        else if (strings[2] == "No")
                        {
                            string metalStatus2 = Localization.LocalizeString("Gameplay/ObjectComponents/DonatableComponent/Definitions/Metal:Unsmelted",
                                new object[0]);
                            mCollectibleName = LocalizeString("AnyMetalAndSmelted",
                                new object[1] { metalStatus2 });
                        }
                    }
                    else if (strings.Length == 2 || strings.Length == 3 && strings[2] == "Any")
                    {
                        mCollectibleName = LocalizeString("AnyMetal", new object[0]);
                    }
                    break;
                case OpportunityTargetInteractionItemTypes.Rock:
                    if (sOpportunitiesTestClassType != null)
                    {
                        MethodInfo method8 = sOpportunitiesTestClassType
                            .GetMethod("IsRockOfSize", BindingFlags.Static | BindingFlags.Public);
                        if (method8 != null)
                        {
                            mTargetInteractionItemTestFn = (ItemTestFunction)Delegate
                                .CreateDelegate(typeof(ItemTestFunction), method8);
                        }
                    }
                    // A rock row is a single size field, and any fields after it are ignored.
                    mTargetInteractionItemData = strings[1];
                    // Each size uses a different localization key: Medium shows the SmallRock
                    // text, Large the MediumRock text and Huge the LargeRock text. Any shows the
                    // SpaceRock definition text, and other sizes leave the name empty.
                    if (strings[1] != "Any")
                    {
                        if (strings[1] == "Medium")
                        {
                            mCollectibleName = Localization.LocalizeString(
                                "Gameplay/Excel/RockGemMetal/Rock:SmallRock", new object[0]);
                        }
                        else if (strings[1] == "Large")
                        {
                            mCollectibleName = Localization.LocalizeString(
                                "Gameplay/Excel/RockGemMetal/Rock:MediumRock", new object[0]);
                        }
                        else if (strings[1] == "Huge")
                        {
                            mCollectibleName = Localization.LocalizeString(
                                "Gameplay/Excel/RockGemMetal/Rock:LargeRock", new object[0]);
                        }                       
                        if (OpportunityManager.sDoValidation)
                        {
                            bool flag4 = false;
                            if (strings[1] == "Any" || strings[1] == "Medium" || 
                                strings[1] == "Large" || strings[1] == "Huge")
                            {
                                flag4 = true;
                            }
                            if (flag4)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        mCollectibleName = Localization.LocalizeString(
                                "Gameplay/ObjectComponents/DonatableComponent/Definitions/Rock:SpaceRock",
                                new object[0]);
                    }
                    break;
                case OpportunityTargetInteractionItemTypes.Gem:
                    if (sOpportunitiesTestClassType != null)
                    {
                        MethodInfo method9 = sOpportunitiesTestClassType
                            .GetMethod("IsGemOfTypeAndCut", BindingFlags.Static | BindingFlags.Public);
                        if (method9 != null)
                        {
                            mTargetInteractionItemTestFn = (ItemTestFunction)Delegate
                                .CreateDelegate(typeof(ItemTestFunction), method9);
                        }
                    }
                    // As with metals, strings[2] holds an optional qualifier, here the cut. AnyCut
                    // and UnCut use fixed definition strings and Any means no cut filter. Any
                    // other value is looked up as a gem cut name.
                    if (strings.Length == 2)
                    {
                        mTargetInteractionItemData = strings[1];
                    }
                    else
                    {
                        mTargetInteractionItemData = strings[1] + "," + strings[2];
                    }
                    if (strings[1] != "Any")
                    {
                        string gemTypeName = Localization.LocalizeString("Gameplay/Excel/RockGemMetal/Gems:" + strings[1],
                            new object[0]);
                        // For example, ["Gem", "X", "UnCut"] builds GemsOfTypeAndCut from X's
                        // localized name and the Uncut text, while ["Gem", "X"] gives GemsOfType.
                        if (strings.Length == 3 && strings[2] != "Any")
                        {
                            string gemCut;
                            if (strings[2] == "AnyCut")
                            {
                                gemCut = Localization.LocalizeString(
                                    "Gameplay/ObjectComponents/DonatableComponent/Definitions/Gem:AnyCut",
                                    new object[0]);
                            }
                            else if (strings[2] == "UnCut")
                            {
                                gemCut = Localization.LocalizeString(
                                    "Gameplay/ObjectComponents/DonatableComponent/Definitions/Gem:Uncut",
                                    new object[0]);
                            }
                            else
                            {
                                gemCut = Localization.LocalizeString("Gameplay/Excel/RockGemMetal/GemCuts:" +
                                    strings[2], new object[0]);
                            }
                            mCollectibleName = LocalizeString("GemsOfTypeAndCut", new object[2] { gemTypeName, gemCut });
                        }
                        else if (strings.Length == 2 || strings.Length == 3 && strings[2] == "Any")
                        {
                            mCollectibleName = LocalizeString("GemsOfType", new object[1] { gemTypeName});
                        }
                        if (OpportunityManager.sDoValidation)
                        {
                            bool flag5 = false;
                            RockGemMetal mGem;
                            RockGemMetalData mGemData;
                            // Same check as for metals, except the entry in RockGemMetalBase.sData
                            // must have Type Gem.
                            if (ParserFunctions.TryParseEnum<RockGemMetal>(strings[1],
                                out mGem, RockGemMetal.Alabaster) && 
                                RockGemMetalBase.sData.TryGetValue(mGem, out mGemData))
                            {
                                flag5 = mGemData.Type == CollectedRgmType.Gem;
                            }
                            if (flag5)
                            {
                                break;
                            }
                        }
                    }
                    else if (strings.Length == 3 && strings[2] != "Any")
                    {
                        string gemCut;
                        // With Any as the gem, the same cut rules produce AnyGemOfCut. For
                        // example, ["Gem", "Any", "UnCut"] yields AnyGemOfCut with the Uncut text,
                        // and a missing or Any cut gives AnyGem.
                        if (strings[2] == "AnyCut")
                        {
                            gemCut = Localization.LocalizeString(
                                "Gameplay/ObjectComponents/DonatableComponent/Definitions/Gem:AnyCut",
                                new object[0]);
                        }
                        else if(strings[2] == "UnCut")
                        {
                            gemCut = Localization.LocalizeString(
                                "Gameplay/ObjectComponents/DonatableComponent/Definitions/Gem:Uncut",
                                new object[0]);
                        }
                        else
                        {
                            gemCut = Localization.LocalizeString("Gameplay/Excel/RockGemMetal/GemCuts:" +
                                strings[2], new object[0]);
                        }
                        mCollectibleName = LocalizeString("AnyGemOfCut", new object[1] { gemCut });
                    }
                    else if (strings.Length == 2 || strings.Length == 3 && strings[2] == "Any")
                    {
                        mCollectibleName = LocalizeString("AnyGem", new object[0]);
                    }
                    break;
                case OpportunityTargetInteractionItemTypes.Insect:
                    if (sOpportunitiesTestClassType != null)
                    {
                        MethodInfo method10 = sOpportunitiesTestClassType
                            .GetMethod("IsInsectofType", BindingFlags.Static | BindingFlags.Public);
                        if (method10 != null)
                        {
                            mTargetInteractionItemTestFn = (ItemTestFunction)Delegate
                                .CreateDelegate(typeof(ItemTestFunction), method10);
                        }
                    }
                    // Only a two-field row stores data. Longer rows keep the data null but still
                    // get a name.
                    if (strings.Length == 2)
                    {
                        mTargetInteractionItemData = strings[1];
                    }
                    if (strings[1] != "Any")
                    {
                        // The family prefix of the name selects the localization table and is
                        // removed to form the key, so "BeetleX" is looked up as Beetles:X. Replace
                        // removes every occurrence of the prefix text, not only the leading one.
                        // Any name that starts with neither Beetle nor Butterfly takes the glow
                        // bug path.
                        if (strings[1].StartsWith("Beetle"))
                        {
                            string insectTypeName = strings[1].Replace("Beetle", "");
                            mCollectibleName = Localization.LocalizeString("Gameplay/Excel/Insects/Beetles:" + insectTypeName,
                                new object[0]);
                        }
                        else if (strings[1].StartsWith("Butterfly"))
                        {
                            string insectTypeName = strings[1].Replace("Butterfly", "");
                            mCollectibleName = Localization.LocalizeString("Gameplay/Excel/Insects/Butterflies:" + insectTypeName,
                                new object[0]);
                        }
                        else // GlowBug
                        {
                            string insectTypeName = strings[1].Replace("GlowBug", "");
                            mCollectibleName = Localization.LocalizeString("Gameplay/Excel/Insects/GlowBugs:" + insectTypeName,
                                new object[0]);
                        }
                        
                        if (OpportunityManager.sDoValidation)
                        {
                            bool flag6 = false;
                            InsectType mInsectType;
                            // Validation requires an InsectType that has an entry in
                            // InsectData.sData. BeetleAssassin is only the parse fallback value.
                            if (ParserFunctions.TryParseEnum<InsectType>(strings[1],
                                out mInsectType, InsectType.BeetleAssassin))
                            {
                                flag6 = InsectData.sData.ContainsKey(mInsectType);
                            }
                            if (flag6)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        mCollectibleName = LocalizeString("AnyInsect", new object[0]);
                    }
                    break;
                case OpportunityTargetInteractionItemTypes.TrashRelic:
                    if(sOpportunitiesTestClassType != null)
                    {
                        MethodInfo method11 = sOpportunitiesTestClassType.GetMethod("IsTrashRelicOfType", BindingFlags.Static | BindingFlags.Public);
                        if(method11 != null)
                        {
                            mTargetInteractionItemTestFn = (ItemTestFunction)Delegate.CreateDelegate(typeof(ItemTestFunction), method11);
                        }
                    }
                    // Up to three fields after the kind are kept: an era, a number and a texture.
                    // A one-field row leaves the data null, and fields past the fourth are
                    // dropped.
                    if(strings.Length == 2)
                    {
                        mTargetInteractionItemData = strings[1];
                    }
                    else if(strings.Length == 3)
                    {
                        mTargetInteractionItemData = strings[1] + "," + strings[2];
                    }
                    else if(strings.Length >= 4)
                    {
                        mTargetInteractionItemData = strings[1] + "," + strings[2] + "," + strings[3];
                    }
                    // The number in strings[2] becomes the required value, and int.Parse throws on
                    // non-numeric text. For example, ["TrashRelic", "Old", "3", "Any"] gives the
                    // data "Old,3,Any" and a required value of 3.
                    if(strings.Length >= 3)
                    {
                        mTargetInteractionItemRequiredValue = int.Parse(strings[2]);
                    }
                    // Validation accepts the eras Any, Contemporary, Old, Antique and Ancient. It
                    // also requires an integer in strings[2] and a texture that is Any or a
                    // TrashRelicTextureType name.
                    if(OpportunityManager.sDoValidation)
                    {
                        bool flag7 = true;
                        if(strings.Length >= 2)
                        {
                            flag7 &= (strings[1] == "Any" || strings[1] == "Contemporary" || strings[1] == "Old" || strings[1] == "Antique" || strings[1] == "Ancient");
                        }
                        if(strings.Length >= 3)
                        {
                            int num;
                            flag7 &= int.TryParse(strings[2], out num);
                        }
                        if(strings.Length >= 4)
                        {
                            TrashRelicTextureType type;
                            flag7 &= (strings[3] == "Any" || ParserFunctions.TryParseEnum<TrashRelicTextureType>(strings[3], out type, TrashRelicTextureType.BrownPottery));
                        }
                    }
                    // A texture field is always localized as a texture name, even when it is Any.
                    // Rows without a texture field use AnyTrashRelic.
                    if(strings.Length >= 4)
                    {
                        string trashTextureTypeName = Localization.LocalizeString("Gameplay/Excel/Relics/TrashTextures:" + strings[3], new object[0]);
                        mCollectibleName = LocalizeString("TrashRelicOfType", new object[1] { trashTextureTypeName });
                    }
                    else
                    {
                        mCollectibleName = LocalizeString("AnyTrashRelic", new object[0]);
                    }
                    break;
                case OpportunityTargetInteractionItemTypes.CollectableRelic:
                    if(sOpportunitiesTestClassType != null)
                    {
                        MethodInfo method12 = sOpportunitiesTestClassType.GetMethod("IsCollectableRelicOfType", BindingFlags.Static | BindingFlags.Public);
                        if(method12 != null)
                        {
                            mTargetInteractionItemTestFn = (ItemTestFunction)Delegate.CreateDelegate(typeof(ItemTestFunction), method12);
                        }
                    }
                    // Joins up to four fields after the kind. A one-field row reaches the else
                    // branch and throws when it reads strings[1].
                    if(strings.Length == 2)
                    {
                        mTargetInteractionItemData = strings[1];
                    }
                    else if(strings.Length == 3)
                    {
                        mTargetInteractionItemData = strings[1] + "," + strings[2];
                    }
                    else if(strings.Length == 4)
                    {
                        mTargetInteractionItemData = strings[1] + "," + strings[2] + "," + strings[3];
                    }
                    else
                    {
                        mTargetInteractionItemData = strings[1] + "," + strings[2] + "," + strings[3] + "," + strings[4];
                    }
                    // strings[2] is parsed with int.Parse, so a non-integer there throws
                    // FormatException.
                    if(strings.Length >= 3)
                    {
                        mTargetInteractionItemRequiredValue = int.Parse(strings[2]);
                    }
                    // Rows with fewer than four fields accept any collectable relic. A fourth
                    // field on its own names a collection type through the Relic CollectionType
                    // key. When a fifth field is present, the name comes instead from the relic
                    // factory's journal data for that CollectableRelicGuid.
                    if(strings.Length < 4)
                    {
                        mCollectibleName = LocalizeString("AnyCollectableRelic", new object[0]);
                    }
                    else
                    {
                        string empty = string.Empty;
                        if(strings.Length == 4)
                        {
                            empty = Localization.LocalizeString("Gameplay/Objects/Spawners/Relic:CollectionType" + strings[3], new object[0]);
                        }
                        else
                        {
                            // If the factory is null or strings[4] is not a CollectableRelicGuid
                            // name, the phrase argument stays an empty string. The fourth field is
                            // not used for the name on this path.
                            IRelicFactory relicFactory = TreasureComponent.GetRelicFactory();
                            CollectableRelicGuid collectableRelicGuid;
                            if((relicFactory != null) && ParserFunctions.TryParseEnum<CollectableRelicGuid>(strings[4], out collectableRelicGuid, CollectableRelicGuid.AmmittheDestroyer))
                            {
                                string name;
                                string description;
                                ThumbnailKey key;
                                relicFactory.GetJournalDataForCollectableRelic(collectableRelicGuid, out name, out description, out key);
                                empty = name;
                            }
                        }
                        mCollectibleName = LocalizeString("CollectableRelicOfType", new object[1] { empty });
                    }
                    break;
                case OpportunityTargetInteractionItemTypes.Photograph:
                    if(sOpportunitiesTestClassType != null)
                    {
                        MethodInfo method13 = sOpportunitiesTestClassType.GetMethod("IsPhotographOfType", BindingFlags.Static | BindingFlags.Public);
                        if(method13 != null)
                        {
                            mTargetInteractionItemTestFn = (ItemTestFunction)Delegate.CreateDelegate(typeof(ItemTestFunction), method13);
                        }
                    }
                    // Only rows of three to five fields store data and run validation. strings[1]
                    // is read below either way, so a one-field row throws there.
                    if((strings.Length >= 3) && (strings.Length <= 5))
                    {
                        // strings is the caller's array, so this replacement is still visible
                        // after the method returns. For example, ["Photograph", "S", "Any"] stores
                        // "S,Undefined".
                        if(strings[2] == "Any")
                        {
                            strings[2] = "Undefined";
                        }
                        if(strings.Length == 3)
                        {
                            mTargetInteractionItemData = strings[1] + "," + strings[2];
                        }
                        else if(strings.Length == 4)
                        {
                            mTargetInteractionItemData = strings[1] + "," + strings[2] + "," + strings[3];
                        }
                        else if(strings.Length == 5)
                        {
                            mTargetInteractionItemData = strings[1] + "," + strings[2] + "," + strings[3] + "," + strings[4];
                        }
                        if(OpportunityManager.sDoValidation)
                        {
                            // Validation accepts Any or a subject known to PhotographySubjects,
                            // and strings[2] must parse as a WorldName. It also requires an
                            // integer fourth field and a fifth field of No, Target, Source or
                            // TargetSource.
                            SubjectDefinition definition = PhotographySubjects.GetDefinition(strings[1]);
                            bool flag8 = true;
                            flag8 &= (strings[1] == "Any") || (definition != null);
                            WorldName name;
                            flag8 &= ParserFunctions.TryParseEnum<WorldName>(strings[2], out name, (WorldName)(-1));
                            if(strings.Length >= 4)
                            {
                                int num2;
                                flag8 &= int.TryParse(strings[3], out num2);
                            }
                            if(strings.Length == 5)
                            {
                                flag8 &= (((strings[4] == "No") || (strings[4] == "Target")) || (strings[4] == "Source")) || (strings[4] == "TargetSource");
                            }
                            if(definition != null)
                            {
                                bool hidden = definition.Hidden;
                            }
                        }
                    }
                    if(strings[1] != "Any")
                    {
                        // The subject's display name is fetched from PhotographySubjects by the
                        // raw subject field.
                        string definitionName = PhotographySubjects.GetDefinitionName(strings[1]);
                        mCollectibleName = LocalizeString("PhotographOfType", new object[1] { definitionName });
                    }
                    else
                    {
                        mCollectibleName = LocalizeString("AnyPhotograph", new object[0]);
                    }
                    break;
                case OpportunityTargetInteractionItemTypes.AdventureReward:
                    if(sOpportunitiesTestClassType != null)
                    {
                        MethodInfo method14 = sOpportunitiesTestClassType.GetMethod("IsAdventureRewardOfType", BindingFlags.Static | BindingFlags.Public);
                        if(method14 != null)
                        {
                            mTargetInteractionItemTestFn = (ItemTestFunction)Delegate.CreateDelegate(typeof(ItemTestFunction), method14);
                        }
                    }
                    // The generic name is set first. It is replaced only when strings[1] parses as
                    // an AdventureRewardNames value that exists in
                    // AdventureRewards.sAdventureRewardList. Only two-field rows store data.
                    mCollectibleName = LocalizeString("AnyAdventureReward", new object[0]);
                    if(strings.Length == 2)
                    {
                        mTargetInteractionItemData = strings[1];
                        AdventureRewardNames names;
                        AdventureRewards.AdventureRewardInfo info;
                        if(ParserFunctions.TryParseEnum<AdventureRewardNames>(strings[1], out names, AdventureRewardNames.Unknown) && AdventureRewards.sAdventureRewardList.TryGetValue(names, out info))
                        {
                            mCollectibleName = LocalizeString("AdventureRewardsOfType", new object[1] { Localization.LocalizeString(info.Name, new object[0]) });
                        }
                    }
                    break;
                case OpportunityTargetInteractionItemTypes.Keystone:
                    if(sOpportunitiesTestClassType != null)
                    {
                        MethodInfo method15 = sOpportunitiesTestClassType.GetMethod("IsKeystoneOfType", BindingFlags.Static | BindingFlags.Public);
                        if(method15 != null)
                        {
                            mTargetInteractionItemTestFn = (ItemTestFunction)Delegate.CreateDelegate(typeof(ItemTestFunction), method15);
                        }
                    }
                    // AnyKeystone is kept unless the row has exactly two fields. In that case the
                    // keystone's localized name is used directly, with no lookup check.
                    mCollectibleName = LocalizeString("AnyKeystone", new object[0]);
                    if(strings.Length == 2)
                    {
                        mTargetInteractionItemData = strings[1];
                        string elementructure = Localization.LocalizeString("Gameplay/Objects/TombObjects/Keystone:" + strings[1], new object[0]);
                        mCollectibleName = LocalizeString("KeystoneOfType", new object[1] { elementructure });
                    }
                    break;
                case OpportunityTargetInteractionItemTypes.Invention:
                    if(sOpportunitiesTestClassType != null)
                    {
                        MethodInfo method16 = sOpportunitiesTestClassType.GetMethod("IsInventionOfType", BindingFlags.Static | BindingFlags.Public);
                        if(method16 != null)
                        {
                            mTargetInteractionItemTestFn = (ItemTestFunction)Delegate.CreateDelegate(typeof(ItemTestFunction), method16);
                        }
                    }
                    // Only three-field rows set anything besides the test delegate. When
                    // strings[2] is Any, the name comes from the Inventing skill strings for
                    // strings[1]; otherwise strings[2] is localized as a catalog object name.
                    if(strings.Length == 3)
                    {
                        mTargetInteractionItemData = strings[1] + "," + strings[2];
                        string name;
                        if(strings[2] == "Any")
                        {
                            name = Localization.LocalizeString("Gameplay/Skills/Inventing:" + strings[1], new object[0]);
                        }
                        else
                        {
                            name = Localization.LocalizeString("EP02/CatalogObjects/Name:" + strings[2], new object[0]);
                        }
                        mCollectibleName = LocalizeString("InventionOfType", new object[1] { name });
                    }
                    break;
                case OpportunityTargetInteractionItemTypes.Scrap:
                    // Scrap rows bind no test delegate and store no data; only a fixed catalog
                    // name is set.
                    mCollectibleName = Localization.LocalizeString("EP02/CatalogObjects/Name:scrapPile", new object[0]);
                    break;
                case OpportunityTargetInteractionItemTypes.Sculpture:
                    if(sOpportunitiesTestClassType != null)
                    {
                        MethodInfo method17 = sOpportunitiesTestClassType.GetMethod("IsSculptureOfType", BindingFlags.Static | BindingFlags.Public);
                        if(method17 != null)
                        {
                            mTargetInteractionItemTestFn = (ItemTestFunction)Delegate.CreateDelegate(typeof(ItemTestFunction), method17);
                        }
                    }
                    // Fields are appended one at a time: the material, then strings[2], then a
                    // number in strings[3] that also becomes the required value, then strings[4].
                    // For example, ["Sculpture", "Wood", "X", "4"] gives the data "Wood,X,4" and a
                    // value of 4.
                    if(strings.Length >= 2)
                    {
                        mTargetInteractionItemData = strings[1];
                        string str5 = (strings[1] == "Any") ? Localization.LocalizeString("Gameplay/Skills/Sculpting:AnyMaterial", new object[0]) : Localization.LocalizeString("Gameplay/Skills/Sculpting:" + strings[1], new object[0]);
                        if(strings.Length >= 3)
                        {
                            mTargetInteractionItemData = mTargetInteractionItemData + "," + strings[2];
                            if(strings.Length >= 4)
                            {
                                // int.TryParse sets the value to 0 when strings[3] is not an
                                // integer, which replaces the -1 default.
                                int.TryParse(strings[3], out mTargetInteractionItemRequiredValue);
                                mTargetInteractionItemData = mTargetInteractionItemData + "," + strings[3];
                                if(strings.Length >= 5)
                                {
                                    mTargetInteractionItemData = mTargetInteractionItemData + "," + strings[4];
                                }
                            }
                        }
                        mCollectibleName = LocalizeString("SculptureOfType", new object[1] { str5 });
                    }
                    break;
                case OpportunityTargetInteractionItemTypes.Spirit:
                    // Spirit rows also set only a fixed catalog name, with no test delegate and no
                    // data.
                    mCollectibleName = Localization.LocalizeString("EP02/CatalogObjects/Name:Spirit", new object[0]);
                    break;
                case OpportunityTargetInteractionItemTypes.Fragment:
                    // A Fragment row of any length other than two keeps every default, including a
                    // null test delegate.
                    if(strings.Length == 2)
                    {
                        if(sOpportunitiesTestClassType != null)
                        {
                            MethodInfo method18 = sOpportunitiesTestClassType.GetMethod("IsFragmentOfType", BindingFlags.Static | BindingFlags.Public);
                            if(method18 != null)
                            {
                                mTargetInteractionItemTestFn = (ItemTestFunction)Delegate.CreateDelegate(typeof(ItemTestFunction), method18);
                            }
                        }
                        mTargetInteractionItemData = strings[1];
                        // The fragment type is localized twice: first through a FragmentType key
                        // built from strings[1], then wrapped in the FragmentOfType phrase.
                        mCollectibleName = LocalizeString("FragmentOfType", new object[1] { LocalizeString("FragmentType" + strings[1], new object[0]) });
                    }
                    break;
                case OpportunityTargetInteractionItemTypes.Seashell:
                    if(sOpportunitiesTestClassType != null)
                    {
                        MethodInfo method19 = sOpportunitiesTestClassType.GetMethod("IsSeashellOfType", BindingFlags.Static | BindingFlags.Public);
                        if(method19 != null)
                        {
                            mTargetInteractionItemTestFn = (ItemTestFunction)Delegate.CreateDelegate(typeof(ItemTestFunction), method19);
                        }
                    }
                    // Here the stored data includes the kind name itself, so ["Seashell", "X"]
                    // stores "Seashell,X".
                    mTargetInteractionItemData = strings[0] + "," + strings[1];
                    if(strings[1] != "Any")
                    {
                        mCollectibleName = Localization.LocalizeString("Gameplay/Excel/Seashells/Shells:" + strings[1], new object[0]);
                        if(OpportunityManager.sDoValidation)
                        {
                            bool flag9 = false;
                            SeashellTypes mSeashellType;
                            // Validation requires a SeashellTypes value that has an entry in
                            // SeashellData.sData.
                            if(ParserFunctions.TryParseEnum<SeashellTypes>(strings[1], out mSeashellType, SeashellTypes.Undefined))
                            {
                                flag9 = SeashellData.sData.ContainsKey(mSeashellType);
                            }
                            if(flag9)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        mCollectibleName = LocalizeString("AnySeashell", new object[0]);
                    }
                    break;
                case OpportunityTargetInteractionItemTypes.TraitChip:
                    if(sOpportunitiesTestClassType != null)
                    {
                        MethodInfo method20 = sOpportunitiesTestClassType.GetMethod("IsTraitChipOfType", BindingFlags.Static | BindingFlags.Public);
                        if(method20 != null)
                        {
                            mTargetInteractionItemTestFn = (ItemTestFunction)Delegate.CreateDelegate(typeof(ItemTestFunction), method20);
                        }
                    }
                    // The data again starts with the kind name. Only Any gets a display name,
                    // AnyTraitChip; a specific chip leaves mCollectibleName empty.
                    mTargetInteractionItemData = strings[0] + "," + strings[1];
                    if(strings[1] == "Any")
                    {
                        mCollectibleName = LocalizeString("AnyTraitChip", new object[0]);
                    }
                    break;
                case OpportunityTargetInteractionItemTypes.SimulonVCollectable:
                    if(sOpportunitiesTestClassType != null)
                    {
                        MethodInfo method21 = sOpportunitiesTestClassType.GetMethod("IsSimulonCollectableOfType", BindingFlags.Static | BindingFlags.Public);
                        if(method21 != null)
                        {
                            mTargetInteractionItemTestFn = (ItemTestFunction)Delegate.CreateDelegate(typeof(ItemTestFunction), method21);
                        }
                    }
                    // Only the kind name is stored. The dark matter name is set only when the row
                    // has no fields after the kind.
                    mTargetInteractionItemData = strings[0];
                    if(strings.Length <= 1)
                    {
                        mCollectibleName = Localization.LocalizeString("EP11/CatalogObjects/Name:darkMatter", new object[0]);
                    }
                    break;
            }
            // Whichever case ran, the item is built from the locals, so kinds that set little
            // still add an entry that carries the defaults chosen at the top.
            Opportunity.OpportunitySharedData.RequiredItem requiredItem = 
                new Opportunity.OpportunitySharedData.RequiredItem();

            requiredItem.mTargetInteractionItemRequiredType = mTargetInteractionItemRequiredType;
            requiredItem.mTargetInteractionItemTestFn = mTargetInteractionItemTestFn;
            requiredItem.mTargetInteractionItemData = mTargetInteractionItemData;
            requiredItem.mTargetInteractionItemRequiredQuality = mTargetInteractionItemRequiredQuality;
            requiredItem.mTargetInteractionItemRequiredValue = mTargetInteractionItemRequiredValue;
            requiredItem.mCollectibleName = mCollectibleName;

            // Lazy.Allocate is given the list field by ref just before Add. Each call appends
            // exactly one entry, so a repeated row adds a duplicate rather than replacing the
            // earlier one.
            Lazy.Allocate<List<Opportunity.OpportunitySharedData.RequiredItem>>(
                ref opportunityData.mRequiredItems);
            opportunityData.mRequiredItems.Add(requiredItem);
            // There is no false return; a row that cannot be read throws an exception instead.
            return true;
        }
    }
}
