/*
 * Builds the objects opportunities need before acceptance, picks weighted random opportunities for
 * a Sim's phone, and cancels, fails or queries the opportunities a Sim has running. Active
 * opportunities live in mValues and are removed through RemoveElement, both keyed by the
 * opportunity category cast to ulong, so one entry stands for each category. Static definitions
 * are found by name in sDictionary and by category in the per-category dictionaries. Cancel and
 * fail paths update OpportunityHistory, remove the element, notify the opportunity, then call
 * OpportunityTrackerModel.FireOpportunitiesChanged. Static spawner hooks fan out to every manager
 * in the active household.
 */
namespace Sims3.Gameplay.Opportunities
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.ActiveCareer.ActiveCareers;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.Autonomy;
    using Sims3.Gameplay.CAS;
    using Sims3.Gameplay.Core;
    using Sims3.Gameplay.EventSystem;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.Interactions;
    using Sims3.Gameplay.MapTags;
    using Sims3.Gameplay.Objects;
    using Sims3.Gameplay.Objects.Alchemy;
    using Sims3.Gameplay.Objects.FoodObjects;
    using Sims3.Gameplay.Objects.Gardening;
    using Sims3.Gameplay.ObjectComponents;
    using Sims3.Gameplay.Skills;
    using Sims3.Gameplay.Socializing;
    using Sims3.Gameplay.Utilities;
    using Sims3.SimIFace;
    using Sims3.UI;
    using Sims3.UI.Controller;

    public partial class OpportunityManager : GenericManager<OpportunityNames, Opportunity, Opportunity>
    {
        /// <summary>
        /// Creates, finds or grants whatever an opportunity's SetupObjectType asks for, reading its
        /// settings from the SetupObjectData text, which most cases split on commas. Most cases
        /// store the result in SetupObject. Harvestable, AlchemyObject and UnlockGenre only add
        /// items to an inventory or spawner, or unlock a genre, and never set it. When a lookup or
        /// parse does not match, the case breaks and SetupObject keeps its value.
        /// </summary>
        void SetupObjectsPreAcceptance(Opportunity toAdd)
        {
            // An opportunity that already has a setup object is left alone, so a repeat call does
            // not build a second one.
            if (toAdd.SetupObject != null) return;
            switch (toAdd.SetupObjectType)
            {
                case Sims3.Gameplay.Opportunities.OpportunityObjectTypes.BookGeneral:
                {
                    Sims3.Gameplay.Objects.BookGeneralData gd = null;
                    // An unknown book key makes TryGetValue return false, so no book is created
                    // and SetupObject stays null.
                    if (Sims3.Gameplay.Objects.BookData.BookGeneralDataList.TryGetValue(toAdd.SetupObjectData, out gd))
                    {
                        Sims3.Gameplay.Objects.BookGeneral obj = Sims3.Gameplay.Objects.BookGeneral.CreateOutOfWorld(gd);
                        if (obj != null)
                            toAdd.SetupObject = obj;
                    }
                    break;
                }
                case Sims3.Gameplay.Opportunities.OpportunityObjectTypes.OpportunityObject:
                {
                    // Every OpportunityObject is built from the "BookOpportunity" resource; the
                    // as-cast gives null if the created object is of another type, and then
                    // nothing is set.
                    Sims3.Gameplay.Opportunities.OpportunityObject obj = GlobalFunctions.CreateObjectOutOfWorld("BookOpportunity") as Sims3.Gameplay.Opportunities.OpportunityObject;
                    if (obj != null)
                    {
                        string[] strings;
                        // The expected text is "tooltip,icon" or
                        // "tooltip,ObjectThumbnail,name[,geometry[,material]]". For example
                        // "Tip,MyIcon" splits into two fields, giving IconName "MyIcon" and
                        // TooltipName "Tip".
                        Sims3.Gameplay.Utilities.ParserFunctions.ParseCommaSeparatedString(toAdd.SetupObjectData, out strings);

                        if (strings.Length == 2)
                            obj.IconName = strings[1];
                        else if (strings.Length > 2 && strings[1] == "ObjectThumbnail")
                        {
                            // Geometry and material default to empty strings when the fourth or
                            // fifth field is absent, so "Tip,ObjectThumbnail,Name" passes only the
                            // name.
                            string name, instanceGeom = "", instanceMaterial = "";
                            name = strings[2];
                            if (strings.Length > 3)
                                instanceGeom = strings[3];
                            if (strings.Length > 4)
                                instanceMaterial = strings[4];

                            obj.CreateThumbnailObject(name, instanceGeom, instanceMaterial);
                        }
                        else
                            break;
                        // Reached only when one of the two formats matched. One field, or three or
                        // more fields without the ObjectThumbnail marker, breaks out before here,
                        // and the created object is never attached to the opportunity.
                        obj.TooltipName = strings[0];

                        toAdd.SetupObject = obj;
                    }
                    break;
                }
                case Sims3.Gameplay.Opportunities.OpportunityObjectTypes.BookRecipe:
                {
                    // The recipe book is not named by SetupObjectData. It is the next book the
                    // actor's Cooking skill reports, and when GetNextRecipeBook returns null no
                    // book is made.
                    Sims3.Gameplay.Skills.Cooking cooking = mActor.SkillManager.GetElement(Sims3.Gameplay.Skills.SkillNames.Cooking) as Sims3.Gameplay.Skills.Cooking;
                    Sims3.Gameplay.Objects.BookRecipeData bookData = cooking.GetNextRecipeBook();
                    if (bookData != null)
                    {
                        Sims3.Gameplay.Objects.BookRecipe obj = Sims3.Gameplay.Objects.BookRecipe.CreateOutOfWorld(bookData);
                        toAdd.SetupObject = obj;
                    }
                    break;
                }
                case Sims3.Gameplay.Opportunities.OpportunityObjectTypes.BookSkill:
                {
                    // Skill books are looked up by indexing BookSkillDataList with SetupObjectData
                    // and are created only when the entry is non-null.
                    Sims3.Gameplay.Objects.BookSkillData gd = Sims3.Gameplay.Objects.BookData.BookSkillDataList[toAdd.SetupObjectData];
                    if (gd != null)
                    {
                        Sims3.Gameplay.Objects.BookSkill obj = Sims3.Gameplay.Objects.BookSkill.CreateOutOfWorld(gd);
                        if (obj != null)
                            toAdd.SetupObject = obj;
                    }
                    break;
                }
                case Sims3.Gameplay.Opportunities.OpportunityObjectTypes.SheetMusic:
                {
                    Sims3.Gameplay.Objects.SheetMusicData value = null;
                    if (Sims3.Gameplay.Objects.BookData.SheetMusicDataList.TryGetValue(toAdd.SetupObjectData, out value))
                    {
                        // The created sheet music is assigned directly, with no null check on the
                        // result of CreateOutOfWorld.
                        toAdd.SetupObject = Sims3.Gameplay.Objects.SheetMusic.CreateOutOfWorld(value);
                    }
                    break;
                }
                case Sims3.Gameplay.Opportunities.OpportunityObjectTypes.Harvestable:
                {
                    string[] strs = null;
                    // The format must be exactly three fields, "amount,type,quality". An amount
                    // that is not an int leaves 0, and an unknown quality falls back to Neutral.
                    // For example "2,SomeType,Neutral" yields two ingredients of that type.
                    if ((Sims3.Gameplay.Utilities.ParserFunctions.ParseCommaSeparatedString(toAdd.SetupObjectData, out strs, false)) && (strs.Length == 3))
                    {
                        int amount = 0;
                        int.TryParse(strs[0], out amount);
                        string type = strs[1];
                        Quality quality = Quality.Neutral;
                        ParserFunctions.TryParseEnum(strs[2], out quality, Quality.Neutral);

                        // A named treasure spawner receives the ingredients only when its key is
                        // in AdventureKeys and the object resolves with a TreasureComponent;
                        // otherwise nothing is added. Without a spawner name, the ingredients go
                        // into the actor's inventory.
                        if (!string.IsNullOrEmpty(toAdd.SetupObjectTreasureSpawner))
                        {
                            ObjectGuid spawnerGuid;
                            if (AdventureComponent.AdventureKeys.TryGetValue(toAdd.SetupObjectTreasureSpawner, out spawnerGuid))
                            {
                                GameObject spawner = spawnerGuid.ObjectFromId<GameObject>();
                                if (spawner != null && spawner.TreasureComponent != null)
                                {
                                    Ingredient.AddIngredientsToTreasureSpawner(mActor, amount, type, quality, false, PlayerDisclosure.Exposed, spawner);
                                }
                            }
                        }
                        else
                        {
                            Ingredient.AddIngredientsToSimInventory(mActor, amount, type, quality, false, PlayerDisclosure.Exposed);
                        }
                    }
                    break;
                }
                case Sims3.Gameplay.Opportunities.OpportunityObjectTypes.AlchemyObject:
                {
                    string[] strs = null;
                    // The format is "count,recipe". Each pass of the loop makes one potion from
                    // the named recipe and offers it to the actor's inventory through TryToAdd. A
                    // count of 0, or one that does not parse, adds nothing.
                    if ((Sims3.Gameplay.Utilities.ParserFunctions.ParseCommaSeparatedString(toAdd.SetupObjectData, out strs, false)) && (strs.Length == 2))
                    {
                        int numObjects = 0;
                        int.TryParse(strs[0], out numObjects);
                        AlchemyRecipe recipe = AlchemyRecipe.GetAlchemyRecipe(strs[1]);
                        for (int i = 0; i < numObjects; i++)
                        {
                            mActor.Inventory.TryToAdd(AlchemyPotion.CreatePotion(recipe, false, 0));
                        }
                    }
                    break;
                }
                case Sims3.Gameplay.Opportunities.OpportunityObjectTypes.Object:
                {
                    string[] strs = null;
                    // The first field names the object to create. With exactly two fields the
                    // second is read as an OpportunityObjectState. With three or more the third is
                    // parsed as a ProductVersion, defaulting to BaseGame, and the second is not
                    // read as a state.
                    if ((Sims3.Gameplay.Utilities.ParserFunctions.ParseCommaSeparatedString(toAdd.SetupObjectData, out strs)))
                    {

                        ProductVersion productVersion = ProductVersion.BaseGame;
                        if (strs.Length > 2)
                        {
                            ParserFunctions.TryParseEnum(strs[2], out productVersion, ProductVersion.BaseGame);
                        }

                        GameObject obj = GlobalFunctions.CreateObjectOutOfWorld(strs[0], productVersion) as GameObject;

                        // Creation that produced a FailureObject ends the case without assigning
                        // anything.
                        if (obj is FailureObject) break;

                        OpportunityObjectState state = OpportunityObjectState.Undefined;
                        // Broken is the only state acted on, and only objects with a Repairable
                        // component get broken; any other parsed state leaves the object as
                        // created.
                        if ((strs.Length == 2) && ParserFunctions.TryParseEnum(strs[1], out state, default(OpportunityObjectState)))
                        {
                            switch (state)
                            {
                                case OpportunityObjectState.Broken:
                                    if (obj.Repairable != null)
                                    {
                                        obj.Repairable.BreakObject();
                                    }
                                    break;
                            }
                        }
                        toAdd.SetupObject = obj;
                    }
                    break;
                }
                case Sims3.Gameplay.Opportunities.OpportunityObjectTypes.Sim:
                {
                    string[] strs = null;
                    // All parsed fields go to GetSimOfRelationshipType as relationship criteria.
                    // The source object is passed as a Sim, which is null when it is not one.
                    Sims3.Gameplay.Utilities.ParserFunctions.ParseCommaSeparatedString(toAdd.SetupObjectData, out strs);
                    toAdd.SetupObject = GetSimOfRelationshipType(toAdd.Actor, strs, default(LongTermRelationshipTypes), toAdd.SourceObject as Sims3.Gameplay.Actors.Sim, toAdd);
                    break;
                }
                case Sims3.Gameplay.Opportunities.OpportunityObjectTypes.UnlockGenre:
                {
                    BookData.BookGenres bookGenre = BookData.BookGenres.None;
                    // The genre text parses to a BookGenres value, defaulting to None. It is
                    // unlocked on the actor's Writing skill with the opportunity's target object,
                    // and nothing happens if the actor has no Writing skill.
                    ParserFunctions.TryParseEnum(toAdd.SetupObjectData, out bookGenre, BookData.BookGenres.None);
                    Sims3.Gameplay.Skills.Writing writingSkill = toAdd.Actor.SkillManager.GetElement(Sims3.Gameplay.Skills.SkillNames.Writing) as Sims3.Gameplay.Skills.Writing;
                    if (writingSkill != null) writingSkill.UnlockGenre(bookGenre, toAdd.TargetObject);
                    break;
                }
                case OpportunityObjectTypes.TreasureObject:
                {
                    string[] strs = null;
                    // The format is "key,row": an adventure key, or the literal "Random", followed
                    // by a treasure row to place.
                    Sims3.Gameplay.Utilities.ParserFunctions.ParseCommaSeparatedString(toAdd.SetupObjectData, out strs);
                    if (strs.Length != 2) break;
                    GameObject trash = null;
                    if (strs[0] == "Random")
                    {
                        // For "Random" the first container found while enumerating AdventureKeys
                        // wins, if it resolves, has a TreasureComponent and holds no adventure
                        // treasure yet.
                        foreach (ObjectGuid currTar in AdventureComponent.AdventureKeys.Values)
                        {
                            trash = currTar.ObjectFromId<GameObject>();
                            if (trash != null && trash.TreasureComponent != null && !trash.TreasureComponent.HasAdventureTreasure()) break;

                            // Cleared on every non-matching pass, so a loop that finds nothing
                            // leaves trash null and the case exits below.
                            trash = null;
                        }
                    }
                    else
                    {
                        ObjectGuid trashKey = ObjectGuid.InvalidObjectGuid;
                        AdventureComponent.AdventureKeys.TryGetValue(strs[0], out trashKey);
                        trash = trashKey.ObjectFromId<GameObject>();
                    }
                    // Each check breaks and leaves SetupObject unset. The container becomes the
                    // setup object only after the row is valid and PlaceAdventureTreasure
                    // succeeds.
                    if (trash == null) break;
                    if (trash.TreasureComponent == null) break;
                    if (!TreasureComponent.IsValidTreasureRow(strs[1])) break;
                    if (!trash.TreasureComponent.PlaceAdventureTreasure(strs[1])) break;
                    toAdd.SetupObject = trash;
                    break;
                }
                case OpportunityObjectTypes.TreasureComponentRow:
                {
                    string[] strs = null;
                    Sims3.Gameplay.Utilities.ParserFunctions.ParseCommaSeparatedString(toAdd.SetupObjectData, out strs);
                    if (strs.Length != 1) break;
                    string gameObjectName;
                    // One treasure row is requested with a count of 1. A null list, or more than
                    // one treasure, ends the case. Exactly one becomes the setup object, and an
                    // empty list sets SetupObject to null.
                    List<IGameObject> treasures = TreasureComponent.GetTreasureForAdventures(toAdd.Actor, strs[0], 1, out gameObjectName, false);
                    if (treasures == null) break;
                    if (treasures.Count > 1) break;
                    if (treasures.Count == 1)
                    {
                        toAdd.SetupObject = treasures[0] as GameObject;
                    }
                    else
                    {
                        toAdd.SetupObject = null;
                    }
                    break;
                }
                case OpportunityObjectTypes.Keystone:
                {
                    // The keystone name or type is validated before KeystoneMaker builds it, and
                    // an invalid string leaves SetupObject untouched.
                    if (KeystoneMaker.IsValidKeystoneNameOrType(toAdd.SetupObjectData))
                    {
                        toAdd.SetupObject = KeystoneMaker.Make(toAdd.SetupObjectData) as GameObject;
                    }
                    break;
                }
                case OpportunityObjectTypes.TrashRelic:
                {
                    string[] strs = null;
                    Sims3.Gameplay.Utilities.ParserFunctions.ParseCommaSeparatedString(toAdd.SetupObjectData, out strs);
                    // Five or six fields are expected: tag, texture type, culture, annual output,
                    // complexity, and an optional lab coat. Unparsed enums fall back to Copper and
                    // InvalidWorld. The fourth and fifth fields go through int.Parse, so they must
                    // be integers or it throws.
                    if (strs.Length != 5 && strs.Length != 6) break;
                    string uniqueTag = strs[0];
                    TrashRelicTextureType textureType;
                    RelicCultureType relicCultureName;
                    int annualOutput;
                    int complexity;
                    ParserFunctions.TryParseEnum(strs[1], out textureType, TrashRelicTextureType.Copper);
                    ParserFunctions.TryParseEnum(strs[2], out relicCultureName, RelicCultureType.InvalidWorld);
                    annualOutput = int.Parse(strs[3]);
                    complexity = int.Parse(strs[4]);
                    string labCoat = null;
                    if (strs.Length == 6)
                    {
                        labCoat = strs[5];
                    }
                    // CreateTrashRelic takes complexity before annual output, the reverse of the
                    // order the two are read from the string.
                    GameObject rune = TreasureComponent.GetRelicFactory().CreateTrashRelic(relicCultureName, uniqueTag, textureType, complexity, annualOutput, labCoat) as GameObject;
                    if (rune != null)
                    {
                        toAdd.SetupObject = rune;
                    }
                    break;
                }
                case OpportunityObjectTypes.Ingredient:
                {
                    string[] strs = null;
                    ParserFunctions.ParseCommaSeparatedString(toAdd.SetupObjectData, out strs);
                    // A single ingredient name is looked up in IngredientData.NameToDataMap; any
                    // other field count, or an unknown name, ends the case with nothing set.
                    if (strs.Length != 1) break;
                    IngredientData ingredientData;
                    if (!IngredientData.NameToDataMap.TryGetValue(strs[0], out ingredientData)) break;
                    toAdd.SetupObject = Ingredient.Create(ingredientData);
                    break;
                }
                case OpportunityObjectTypes.TombObject:
                {
                    string[] strs = null;
                    Sims3.Gameplay.Utilities.ParserFunctions.ParseCommaSeparatedString(toAdd.SetupObjectData, out strs);
                    if (strs.Length != 1) break;
                    ObjectGuid treasureKey = ObjectGuid.InvalidObjectGuid;
                    // The single field must be a key in AdventureKeys. The tomb object is then
                    // resolved from its guid and assigned only when found.
                    if (!AdventureComponent.AdventureKeys.TryGetValue(strs[0], out treasureKey)) break;
                    GameObject tomb = GlobalFunctions.ConvertGuidToObject<GameObject>(treasureKey);
                    if (tomb == null) break;
                    toAdd.SetupObject = tomb;
                    break;
                }
            }
        }

        /// <summary>
        /// Return the static opportunity based on the name
        /// </summary>
        /// <param name="guid">The name to search for</param>
        /// <returns></returns>
        public static Sims3.Gameplay.Opportunities.Opportunity GetStaticOpportunity(Sims3.Gameplay.Opportunities.OpportunityNames guid)
        {
            // sDictionary is keyed by the name's ulong value; op stays null on a miss, so callers
            // get null for unknown names.
            Sims3.Gameplay.Opportunities.Opportunity op;
            sDictionary.TryGetValue((ulong)guid, out op);
            return op;
        }

        /// <summary>
        /// The phone will use this to find out what opro to call with
        /// </summary>
        /// <param name="sim"></param>
        /// <param name="availability"></param>
        /// <returns></returns>
        public static Sims3.Gameplay.Opportunities.Opportunity GetRandomOpportunityForSim(Sims3.Gameplay.Actors.Sim sim, OpportunityAvailability availability)
        {
            // No names are excluded and no category is forced, so the choice follows the current
            // world.
            return GetRandomOpportunityForSim(sim, availability, new List<OpportunityNames>(), OpportunityCategory.None);
        }

        public static Sims3.Gameplay.Opportunities.Opportunity GetRandomOpportunityForSim(Sims3.Gameplay.Actors.Sim sim, OpportunityAvailability availability, List<Sims3.Gameplay.Opportunities.OpportunityNames> disallowedOpps)
        {
            return GetRandomOpportunityForSim(sim, availability, disallowedOpps, OpportunityCategory.None);
        }

        public static Sims3.Gameplay.Opportunities.Opportunity GetRandomOpportunityForSim(Sims3.Gameplay.Actors.Sim sim, OpportunityAvailability availability, List<Sims3.Gameplay.Opportunities.OpportunityNames> disallowedOpps, Sims3.Gameplay.Opportunities.OpportunityCategory forceCategory)
        {
            // possibleOps and opchances grow together, so the weight at index i always belongs to
            // the opportunity at index i; the weighted index below relies on this.
            ArrayList possibleOps = new ArrayList();
            List<float> opchances = new List<float>();
            WorldName currentWorld = GameUtils.GetCurrentWorld();
            Dictionary<OpportunityNames, Opportunity> checkedList = null;
            // With no forced category the pool comes from the current world: the China, Egypt and
            // France adventure lists, and the skill list everywhere else.
            if (forceCategory == OpportunityCategory.None)
            {
                switch (currentWorld)
                {
                    case WorldName.China:
                        checkedList = sAdventureChinaOpportunityList;
                        break;
                    case WorldName.Egypt:
                        checkedList = sAdventureEgyptOpportunityList;
                        break;
                    case WorldName.France:
                        checkedList = sAdventureFranceOpportunityList;
                        break;
                    default:
                        checkedList = sSkillOpportunityList;
                        break;
                }
            }
            else
            {
                switch (forceCategory)
                {
                    case OpportunityCategory.AdventureChina:
                        checkedList = sAdventureChinaOpportunityList;
                        break;
                    case OpportunityCategory.AdventureEgypt:
                        checkedList = sAdventureEgyptOpportunityList;
                        break;
                    case OpportunityCategory.AdventureFrance:
                        checkedList = sAdventureFranceOpportunityList;
                        break;
                    case OpportunityCategory.Career:
                        checkedList = sCareerPhoneCallOpportunityList;
                        break;
                    case OpportunityCategory.Skill:
                        checkedList = sSkillOpportunityList;
                        break;
                    case OpportunityCategory.Special:
                        // Special opportunities exist only for celebrities. For anyone else
                        // checkedList stays null and the method returns null below.
                        if (sim.SimDescription.IsCelebrity)
                        {
                            checkedList = sCelebritySystemOpportunityList;
                        }
                        break;
                    case OpportunityCategory.Dare:
                        checkedList = sDareOpportunityList;
                        break;
                    case OpportunityCategory.DayJob:
                        checkedList = sDayJobOpportunityList;
                        break;
                    case OpportunityCategory.SocialGroup:
                        checkedList = sSocialGroupOpportunityList;
                        break;
                    default:
                        checkedList = sSkillOpportunityList;
                        break;
                }
            }

            if (checkedList == null)
            {
                return null;
            }

            // The values are copied into a new list, so adding career entries for ghost hunters
            // does not change the static dictionary.
            List<Opportunity> opList = new List<Opportunity>(checkedList.Values);

            // Ghost hunters also draw from the career phone-call list, whatever pool was chosen
            // above.
            if (sim.Occupation is GhostHunter)
            {
                opList.AddRange(sCareerPhoneCallOpportunityList.Values);
            }

            foreach (Opportunity op in opList)
            {
                if (op.IsAvailable(sim))
                {
                    // Availability is compared as bit flags, so any shared bit qualifies. For
                    // example shared flags 0b011 against a request of 0b010 give 0b010, which is
                    // non-zero, while 0b001 against 0b010 gives 0 and is skipped.
                    if (((op.SharedData.mOpportunityAvailability & availability) != 0) && (!disallowedOpps.Contains(op.Guid)))
                    {
                        float weightMultiplier = 1f;
                        // Opportunities the Sim has rejected before keep their place in the draw
                        // but have their phone chance scaled by
                        // kUserRejectedOpportunityWeightMultiplier.
                        if (sim.SimDescription.OpportunityHistory.HasRejectedOpportunity(op.Guid)) weightMultiplier = OpportunityHistory.kUserRejectedOpportunityWeightMultiplier;

                        float OpChance = op.ChanceToGetOnPhone * weightMultiplier;

                        // A weight of zero or less never enters the draw, so a zero chance or a
                        // zero multiplier keeps that opportunity from being picked.
                        if (OpChance > 0)
                        {
                            opchances.Add(OpChance);
                            possibleOps.Add(op);
                        }
                    }
                }
            }
            if (possibleOps.Count == 0)
            {
                return null;
            }
            int index = RandomUtil.GetWeightedIndex(opchances.ToArray());
            // An index outside possibleOps gives null instead of an exception.
            if (index >= possibleOps.Count)
            {
                return null;
            }
            return possibleOps[index] as Opportunity;
        }

        /// <summary>
        /// Pre-test to see if an opportunity is active/alive
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public bool IsOpportunityAvailable(Sims3.Gameplay.Opportunities.OpportunityNames guid)
        {
            // Unknown names give false; known ones defer to the opportunity's own IsAvailable
            // check for this manager's actor.
            Sims3.Gameplay.Opportunities.Opportunity op;
            sDictionary.TryGetValue((ulong)guid, out op);
            if (op == null)
            {
                return false;
            }
            return op.IsAvailable(mActor);
        }

        /// <summary>
        /// Test to see if an opportunity is of a specific category
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public bool IsOpportunityCategory(Sims3.Gameplay.Opportunities.OpportunityNames guid, Sims3.Gameplay.Opportunities.OpportunityCategory OppCat)
        {
            // Maps categories to dictionaries the same way as the forced branch of
            // GetRandomOpportunityForSim. Special counts only when the actor is a celebrity, and
            // unlisted categories are checked against the skill list.
            Dictionary<OpportunityNames, Opportunity> checkedList = null;
            switch (OppCat)
            {
                case OpportunityCategory.AdventureChina:
                    checkedList = sAdventureChinaOpportunityList;
                    break;
                case OpportunityCategory.AdventureEgypt:
                    checkedList = sAdventureEgyptOpportunityList;
                    break;
                case OpportunityCategory.AdventureFrance:
                    checkedList = sAdventureFranceOpportunityList;
                    break;
                case OpportunityCategory.Career:
                    checkedList = sCareerPhoneCallOpportunityList;
                    break;
                case OpportunityCategory.Skill:
                    checkedList = sSkillOpportunityList;
                    break;
                case OpportunityCategory.Special:
                    if (mActor.SimDescription.IsCelebrity)
                    {
                        checkedList = sCelebritySystemOpportunityList;
                    }
                    break;
                case OpportunityCategory.Dare:
                    checkedList = sDareOpportunityList;
                    break;
                case OpportunityCategory.DayJob:
                    checkedList = sDayJobOpportunityList;
                    break;
                case OpportunityCategory.SocialGroup:
                    checkedList = sSocialGroupOpportunityList;
                    break;
                default:
                    checkedList = sSkillOpportunityList;
                    break;
            }

            return checkedList != null && checkedList.ContainsKey(guid);
        }

        /// <summary>
        /// Cancel all the active/alive opportunities
        /// </summary>
        public void CancelAllOpportunities()
        {
            // Early-departure Sims cancel with persistent false. That flag goes to every
            // OnCanceled call and also decides whether protections are released below.
            bool persistent = !GameStates.IsEarlyDepartureSim(Actor.SimDescription.SimDescriptionId);
            foreach (Opportunity curr in List)
            {
                curr.OnCanceled(persistent, false);
                // Sims waiting for an opportunity import keep their history entries, so the
                // imported state is not erased.
                if (!Actor.SimDescription.NeedsOpportunityImport)
                {
                    OpportunityHistory.RemoveCurrentOpportunity(curr.OpportunityCategory);
                }
            }
            // For a persistent cancel, each source and target Sim recorded in the current history
            // entries loses its FullFromOpportunities protection. A Sim with no MiniSimDescription
            // is found by full SimDescription and reached through GetMiniSimForProtection.
            if (persistent)
            {
                foreach (OpportunityHistory.OpportunityExportInfo info in OpportunityHistory.GetCurrentOpportunities())
                {
                    if (info != null)
                    {
                        MiniSimDescription sourceMini = MiniSimDescription.Find(info.SourceSimDescriptionId);
                        MiniSimDescription targetMini = MiniSimDescription.Find(info.TargetSimDescriptionId);
                        if (sourceMini != null)
                        {
                            sourceMini.RemoveProtection(MiniSimDescription.ProtectionFlag.FullFromOpportunities);
                        }
                        else
                        {
                            SimDescription sourceSim = SimDescription.Find(info.SourceSimDescriptionId);
                            if (sourceSim != null)
                            {
                                sourceSim.GetMiniSimForProtection().RemoveProtection(MiniSimDescription.ProtectionFlag.FullFromOpportunities);
                            }
                        }
                        if (targetMini != null)
                        {
                            targetMini.RemoveProtection(MiniSimDescription.ProtectionFlag.FullFromOpportunities);
                        }
                        else
                        {
                            SimDescription targetSim = SimDescription.Find(info.TargetSimDescriptionId);
                            if (targetSim != null)
                            {
                                targetSim.GetMiniSimForProtection().RemoveProtection(MiniSimDescription.ProtectionFlag.FullFromOpportunities);
                            }
                        }
                    }
                }
            }
            // mValues is cleared only after every opportunity has been notified and its history
            // handled, and the tracker is then told once.
            mValues.Clear();

            OpportunityTrackerModel.FireOpportunitiesChanged();
        }

        /// <summary>
        /// Cancels one instance of an opro based on category
        /// Useful for oppos that can only have 1 instance of a specific
        /// category running at any time.
        /// </summary>
        /// <param name="cat"></param>
        /// <returns>Returns true if an opportunity of that category was canceled.</returns>
        public bool CancelOpportunityByCategory(Sims3.Gameplay.Opportunities.OpportunityCategory cat)
        {
            Sims3.Gameplay.Opportunities.Opportunity opToCancel = null;

            // mValues is keyed by category, so at most one active opportunity matches. The history
            // entry is removed first, then the element, then the opportunity is told it was
            // canceled with persistent true.
            if (mValues.TryGetValue((ulong)cat, out opToCancel))
            {
                OpportunityHistory.RemoveCurrentOpportunity(cat);
                RemoveElement((ulong)opToCancel.OpportunityCategory);
                opToCancel.OnCanceled(true, false);

                OpportunityTrackerModel.FireOpportunitiesChanged();
                return true;
            }
            // With no active element, a history-only record for the category is still cleared, and
            // that also counts as a cancel and returns true.
            if (OpportunityHistory.HasCurrentOpportunity(cat))
            {
                OpportunityHistory.RemoveCurrentOpportunity(cat);
                OpportunityTrackerModel.FireOpportunitiesChanged();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Cancel the opportunity
        /// </summary>
        /// <param name="guid">The name of the opportunity to cancel</param>
        /// <returns>Returns true if the opportunity was canceled.</returns>
        public bool CancelOpportunity(Sims3.Gameplay.Opportunities.OpportunityNames guid)
        {
            return CancelOpportunity(guid, false);
        }
        public bool CancelOpportunity(Sims3.Gameplay.Opportunities.OpportunityNames guid, bool canceledByPlayer)
        {
            // A linear search by Guid. The first match is removed from history and from mValues
            // under its category, then notified with the player flag, before the tracker fires.
            foreach (Sims3.Gameplay.Opportunities.Opportunity curr in List)
            {
                if (curr.Guid == guid)
                {
                    OpportunityHistory.RemoveCurrentOpportunity(curr.OpportunityCategory);
                    RemoveElement((ulong)curr.OpportunityCategory);
                    curr.OnCanceled(true, canceledByPlayer);

                    OpportunityTrackerModel.FireOpportunitiesChanged();
                    return true;
                }
            }
            // Falls back to history when the name is not active; RemoveCurrentOpportunity(guid)
            // reports whether something was removed.
            if (OpportunityHistory.RemoveCurrentOpportunity(guid))
            {
                OpportunityTrackerModel.FireOpportunitiesChanged();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Cancel the opportunity
        /// </summary>
        /// <param name="op">The opportunity to cancel</param>
        /// <returns>Returns true if the opportunity was canceled.</returns>
        bool CancelOpportunity(Sims3.Gameplay.Opportunities.Opportunity op)
        {
            // Null gives false; otherwise this forwards by Guid, which uses the canceled-by-player
            // value false.
            if (op == null) return false;
            return CancelOpportunity(op.Guid);
        }
        /// <summary>
        /// Fail the opportunity
        /// </summary>
        /// <param name="guid">The name of the opportunity to fail</param>
        /// <returns>Returns true if the opportunity was failed.</returns>
        public bool FailOpportunity(Sims3.Gameplay.Opportunities.OpportunityNames guid)
        {
            Sims3.Gameplay.Opportunities.Opportunity opToFail = null;

            // Finds the first active opportunity with this name, then follows the same removal
            // order as a cancel, but calls OnFailed. Unlike a cancel there is no history-only
            // fallback, so an inactive name returns false.
            foreach (Sims3.Gameplay.Opportunities.Opportunity item in List)
            {
                if (item.Guid == guid)
                {
                    opToFail = item;
                    break;
                }
            }

            if (opToFail != null)
            {
                OpportunityHistory.RemoveCurrentOpportunity(opToFail.OpportunityCategory);
                RemoveElement((ulong)opToFail.OpportunityCategory);
                opToFail.OnFailed();

                OpportunityTrackerModel.FireOpportunitiesChanged();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Test to see if an opro has been completed in the past
        /// </summary>
        /// <param name="guid">The name of the opro</param>
        /// <returns></returns>
        public bool HasCompletedOpportunity(Sims3.Gameplay.Opportunities.OpportunityNames guid)
        {
            // Completion history is kept by OpportunityHistory and checked there for this
            // manager's actor.
            return OpportunityHistory.HasCompletedOpportunity(mActor, guid);
        }

        /// <summary>
        /// Test to see if an opro has spoken to a specific sim (used for multi-sim opros)
        /// </summary>
        /// <param name="sim">The sim to test</param>
        /// <param name="op">The opro to test</param>
        /// <returns></returns>
        public bool HasAlreadySpokenToSim(Sims3.Gameplay.Actors.Sim sim, Sims3.Gameplay.Opportunities.Opportunity op)
        {
            // Multi-Sim opportunities record each Sim spoken to in CountListenerDistinct
            // listeners, so any such listener that has seen the Sim's ObjectId makes this true.
            // Other listener types are ignored.
            foreach (EventListener eventListener in op.GetEventAndCompletionListeners())
            {
                CountListenerDistinct countListener = eventListener as CountListenerDistinct;
                if (countListener != null && countListener.HasSeenGuid(sim.ObjectId)) return true;
            }
            return false;
        }

        public void DEBUG_ForceCompleteOpportunity(Sims3.Gameplay.Opportunities.OpportunityNames guid)
        {
            // Forwards to OpportunityHistory so the name is marked as completed.
            OpportunityHistory.DEBUG_ForceCompleteOpportunity(guid);
        }

        /// <summary>
        /// Use for Debug Only.
        /// Used by testing tools to clear completion history.
        /// </summary>
        /// <param name="guid"></param>
        public void DEBUG_ForceNotCompleteOpportunity(Sims3.Gameplay.Opportunities.OpportunityNames guid)
        {
            OpportunityHistory.DEBUG_ForceNotCompleteOpportunity(guid);
        }

        /// <summary>
        /// A candidate is excluded if it is the same instance as one already chosen, or shares its
        /// EventDay. Location opportunities picked together therefore fall on different days.
        /// </summary>
        static bool IsExcluded(List<Opportunity> alreadyChosen, Opportunity toCheck)
        {
            foreach (Opportunity op in alreadyChosen)
            {
                if ((toCheck == op) || (toCheck.EventDay == op.EventDay))
                { return true; }
            }

            return false;
        }

        /// <summary>
        /// Returns a random location opportunity
        /// Will return null if the list has been exhausted
        /// </summary>
        public static Opportunity GetRandomLocationOpportunity(List<Opportunity> locationOps, List<Opportunity> alreadyChosen)
        {
            // availableOps and weights are filled in step, so each weight lines up with its
            // opportunity for GetWeightedRandomObjectFromList.
            List<Opportunity> availableOps = new List<Opportunity>();
            List<float> weights = new List<float>();

            foreach (Opportunity op in locationOps)
            {
                if ((alreadyChosen != null) && (IsExcluded(alreadyChosen, op))) continue;
                // Only opportunities with a target location qualify. Their weight is 1 unless they
                // implement IHasLocationBasedOpportunityWeight, and a weight of zero or less drops
                // them.
                if (op.CheckHasTargetLocation())
                {
                    float weight = 1f;
                    IHasLocationBasedOpportunityWeight weightOp = op as IHasLocationBasedOpportunityWeight;
                    if (weightOp != null)
                    {
                        weight = weightOp.GetLocationBasedOpportunityWeight();
                    }
                    if (weight > 0f)
                    {
                        availableOps.Add(op);
                        weights.Add(weight);
                    }
                }
            }

            // Once every candidate is excluded, lacks a location or has no weight, null is
            // returned, so a caller drawing repeatedly with a growing alreadyChosen list ends on
            // null.
            if (availableOps.Count > 0)
            {
                return RandomUtil.GetWeightedRandomObjectFromList(weights, availableOps);
            }
            return null;
        }

        /// <summary>
        /// Each active opportunity that delivers into a camera inventory subscribes its
        /// InventoryEventCallback to the new camera's inventory events.
        /// </summary>
        public void CameraAddedToInventory(ICamera camera)
        {
            foreach (Sims3.Gameplay.Opportunities.Opportunity op in List)
            {
                if (op.DestinationInventoryType == Opportunity.OpportunitySharedData.DestinationInventoryType.CameraInventory)
                {
                    ((IGameObject)camera).Inventory.EventCallback += op.InventoryEventCallback;
                }
            }
        }

        /// <summary>
        /// Unsubscribes the same callbacks, so it should be given the camera that
        /// CameraAddedToInventory was given.
        /// </summary>
        public void CameraRemovedFromInventory(ICamera camera)
        {
            foreach (Sims3.Gameplay.Opportunities.Opportunity op in List)
            {
                if (op.DestinationInventoryType == Opportunity.OpportunitySharedData.DestinationInventoryType.CameraInventory)
                {
                    ((IGameObject)camera).Inventory.EventCallback -= op.InventoryEventCallback;
                }
            }
        }

        /// <summary>
        /// Each active opportunity is stored in history, and the Sim is flagged
        /// NeedsOpportunityImport. CancelAllOpportunities checks that flag and then leaves the
        /// history entries in place.
        /// </summary>
        public void StoreOpportunitiesForTravel()
        {
            foreach (Opportunity op in List)
            {
                OpportunityHistory.StoreOpportunityForTravel(op);
            }
            mActor.SimDescription.NeedsOpportunityImport = true;
        }

        /// <summary>
        /// Collects managers only for actors in the active actor's household; with no active actor
        /// the list is empty and the callers do nothing.
        /// </summary>
        private static List<OpportunityManager> AllManagers()
        {
            List<OpportunityManager> managers = new List<OpportunityManager>();

            if (Sim.ActiveActor != null)
            {
                foreach (Sim actor in Sim.ActiveActor.Household.AllActors)
                {
                    if (actor.OpportunityManager != null) managers.Add(actor.OpportunityManager);
                }
            }

            return managers;
        }

        /// <summary>
        /// Tells every household manager that an object appeared in a spawner, so a map tag can be
        /// added for it.
        /// </summary>
        public static void ObjAddedToSpawner(GameObject obj)
        {
            List<OpportunityManager> managers = AllManagers();
            foreach (OpportunityManager m in managers)
            {
                m.UpdateMaptagForAdventureTurnIn(obj, true);
            }
        }

        /// <summary>
        /// The removal counterpart of ObjAddedToSpawner, clearing the map tag in each household
        /// manager.
        /// </summary>
        public static void ObjRemovedFromSpawner(GameObject obj)
        {
            List<OpportunityManager> managers = AllManagers();
            foreach (OpportunityManager m in managers)
            {
                m.UpdateMaptagForAdventureTurnIn(obj, false);
            }
        }

        /// <summary>
        /// Does nothing without a MapTagManager. The first opportunity that accepts the object as
        /// an adventure collectible decides the action, and the loop stops there, so one object
        /// gets one add or remove per manager.
        /// </summary>
        private void UpdateMaptagForAdventureTurnIn(GameObject obj, bool addition)
        {
            if (Actor.MapTagManager != null)
            {
                foreach (Opportunity op in List)
                {
                    if (op.IsObjectValidForAnAdventureCollectibleMaptag(obj))
                    {
                        if (addition)
                        {
                            Actor.MapTagManager.AddTag(new AdventureCollectibleMapTag(obj, Actor));
                            break;
                        }
                        else
                        {
                            Actor.MapTagManager.RemoveTag(obj);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every active opportunity appends its interactions to the caller's list, which is
        /// returned as the same instance.
        /// </summary>
        public List<InteractionObjectPair> GetAllInteractionsForTargetAndActor(Sim actor, IGameObject target, List<InteractionObjectPair> results)
        {
            foreach (Opportunity op in List)
            {
                op.GetAllInteractionsForTargetAndActor(actor, target, results);
            }
            return results;
        }

        /// <summary>
        /// True as soon as any active opportunity reports the interaction still valid; the loop
        /// stops at the first true, and an empty list gives false.
        /// </summary>
        public bool TestStillValid(Sim actor, IGameObject target, InteractionDefinition intDef)
        {
            bool result = false;
            foreach (Opportunity op in List)
            {
                result = result | op.TestStillValid(actor, target, intDef);
                if (result == true) break;
            }

            return result;
        }

        /// <summary>
        /// Checks only the active opportunity of the given category. The target must be its target
        /// or setup object, and the event must be its completion event or one of its listed events.
        /// </summary>
        public bool TestOppOfTargetAndEvent(GameObject target, EventTypeId eventType, OpportunityCategory category)
        {
            Opportunity op = GetActiveOpportunity(category);
            if (op != null)
            {
                if ((op.TargetObject == target) || (op.SetupObject == target))
                {
                    if ((op.CompletionEvent != null) && (op.CompletionEvent.mEventId == eventType))
                    {
                        return true;
                    }
                    foreach (Opportunity.OpportunitySharedData.EventInfo eventInfo in op.EventList)
                    {
                        if (eventInfo.mEventId == eventType)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Find an Active Opportunity target for control for dust for prints.
        /// </summary>
        /// <returns></returns>
        internal void FindNewObjectForDustForPrints(ICanBeDusted target)
        {
            // Asks each active opportunity for a new dusting target and stops asking once one
            // returns an ICanBeDusted.
            foreach (Opportunity op in List)
            {
                ICanBeDusted newTarget = op.FindNewTargetForDustForPrints(target) as ICanBeDusted;
                if (newTarget != null)
                {
                    break;
                }
            }
        }
    }
}
