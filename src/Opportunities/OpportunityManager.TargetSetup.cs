/*
 * Picks and wires up the objects an opportunity points at, both before and after the player
 * accepts it. GetSetupObject turns a target type and its comma-separated data string into a
 * concrete game object, such as a Sim, a rabbit hole proxy or a lot. For recipes it returns the
 * value through setupCustomObject instead. SetupHelper stores that result as the opportunity's
 * source or target, records its id and world, and reports whether setup may go on. The Previous
 * types recurse through FindOriginalSourceOrTarget, which climbs the parent chain in the shared
 * dictionary, while the remaining methods fill in item counts, valid days, target interactions and
 * where the setup object ends up after acceptance.
 */
using System;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.SimIFace;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using System.Collections.Generic;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Pools;

namespace Sims3.Gameplay.Opportunities
{
    public partial class OpportunityManager : GenericManager<OpportunityNames, Opportunity, Opportunity>
    {
        /// <summary>
        /// Resolves one setup type to an object and returns null when nothing fits. Only the recipe
        /// case writes setupCustomObject; the Previous cases pass the same ref along so that a
        /// recursive call can fill it. The bartender gig case also overwrites toAdd.SourceObject
        /// and SourceType as a side effect.
        /// </summary>
        private GameObject GetSetupObject(Opportunity toAdd, Sim Actor, OpportunityTargetTypes setupType, string setupData, ref object setupCustomObject)
        {
            // Shared by both venue cases, and each case fills it only from its own parsed names.
            List<MetaAutonomyVenueType> venueTypes = new List<MetaAutonomyVenueType>();
            List<Lot> lots = null;
            List<Sim> bartenders = null;
            string[] simTypes;
            switch (setupType)
            {
                case OpportunityTargetTypes.Sim:
                {
                    // Sim data is a comma-separated list of sim type names, handed unchanged to
                    // the relationship search.
                    ParserFunctions.ParseCommaSeparatedString(setupData, out simTypes);
                    LongTermRelationshipTypes ltrType = LongTermRelationshipTypes.None;
                    // The first relationship-LTR-changed event in the opportunity's event list
                    // decides which long-term relationship the target must have with the actor; if
                    // there is no such event, None is passed.
                    foreach (Opportunity.OpportunitySharedData.EventInfo info in toAdd.EventList)
                    {
                        if (info.mEventId == EventTypeId.kRelationshipLTRChanged)
                        {
                            ltrType = Relationship.GetLtrEnumValue(info.mData);
                            break;
                        }
                    }
                    return GetSimOfRelationshipType(Actor, simTypes, ltrType, toAdd.SourceObject as Sim, toAdd);
                }
                case OpportunityTargetTypes.SavedStakeoutSim:
                {
                    // Only a PrivateEye occupation holds a stored sim, so any other occupation, or
                    // none, gives null.
                    PrivateEye occupation = Actor.CareerManager.Occupation as PrivateEye;
                    if (occupation != null)
                    {
                        return occupation.GetStoredSim();
                    }
                    return null;
                }
                case OpportunityTargetTypes.RabbitHole:
                case OpportunityTargetTypes.RabbitHoleForGig:
                case OpportunityTargetTypes.RabbitHoleWithUserChosenPet:
                {
                    // Location-bound opportunities have a lot id in sLocationBasedOpportunities;
                    // when one is present, the candidates are narrowed to that lot further down.
                    ulong key = 0L;
                    Lot lot = null;
                    if (sLocationBasedOpportunities.TryGetValue(toAdd.Guid, out key))
                    {
                        lot = LotManager.GetLot(key);
                    }
                    RabbitHoleType holeType = RabbitHoleType.None;
                    string[] setupParts = null;
                    ParserFunctions.ParseCommaSeparatedString(setupData, out setupParts);
                    // A first part of Workplace short-circuits the rest and returns the owner of
                    // the actor's career or school location, or null if the actor has neither.
                    if (setupParts[0] == "Workplace")
                    {
                        return ((Actor.OccupationOrSchool == null) ? null : Actor.OccupationOrSchool.CareerLoc.Owner);
                    }
                    // A name that does not parse leaves holeType at None.
                    ParserFunctions.TryParseEnum<RabbitHoleType>(setupParts[0], out holeType, RabbitHoleType.None);
                    List<RabbitHole> rabbitHolesOfType = RabbitHole.GetRabbitHolesOfType(holeType);
                    // The optional second part is a filter: NotWorkplace drops the actor's own
                    // workplace, University keeps only university rabbit holes, and for
                    // restaurants any other value must equal the runtime class name of the rabbit
                    // hole. For other hole types an unmatched second part is ignored.
                    if (setupParts.Length > 1)
                    {
                        if (setupParts[1] == "NotWorkplace")
                        {
                            if ((Actor.Occupation != null) && rabbitHolesOfType.Contains(Actor.Occupation.CareerLoc.Owner))
                            {
                                rabbitHolesOfType.Remove(Actor.Occupation.CareerLoc.Owner);
                            }
                        }
                        else if (setupParts[1] == "University")
                        {
                            // The loop runs backwards so that RemoveAt does not shift items that
                            // are still to be checked.
                            for (int i = rabbitHolesOfType.Count - 1; i >= 0; i--)
                            {
                                if (!(rabbitHolesOfType[i] is IUniversityRabbitHole))
                                {
                                    rabbitHolesOfType.RemoveAt(i);
                                }
                            }
                        }
                        else if (holeType == RabbitHoleType.Restaurant)
                        {
                            for (int i = rabbitHolesOfType.Count - 1; i >= 0; i--)
                            {
                                if (rabbitHolesOfType[i].GetType().Name != setupParts[1])
                                {
                                    rabbitHolesOfType.RemoveAt(i);
                                }
                            }
                        }
                    }
                    // The lot filter runs after the type filters, so a candidate must pass all of
                    // them. For example, two university holes with only one on the stored lot
                    // leave just that one.
                    if (lot != null)
                    {
                        for (int i = rabbitHolesOfType.Count - 1; i >= 0; i--)
                        {
                            if (rabbitHolesOfType[i].RabbitHoleProxy.LotCurrent != lot)
                            {
                                rabbitHolesOfType.RemoveAt(i);
                            }
                        }
                    }
                    if (rabbitHolesOfType.Count <= 0)
                    {
                        return null;
                    }
                    // The proxy, not the rabbit hole itself, is what gets returned as the game
                    // object.
                    return RandomUtil.GetRandomObjectFromList<RabbitHole>(rabbitHolesOfType).RabbitHoleProxy;
                }
                case OpportunityTargetTypes.RandomKnownRecipe:
                {
                    // A sim without the cooking skill, or whose skill element is not a Cooking
                    // instance, gets no recipe.
                    Skills.Skill skill = Actor.SimDescription.SkillManager.GetElement(SkillNames.Cooking);
                    Cooking item = skill as Cooking;
                    if (item == null)
                    {
                        return null;
                    }
                    Recipe recipe;
                    // A random known recipe name is looked up; if it has no entry, recipe stays
                    // null and that null is what reaches setupCustomObject. This case always
                    // returns null because its result travels through the ref parameter.
                    Recipe.NameToRecipeHash.TryGetValue(RandomUtil.GetRandomObjectFromList<string>(item.KnownRecipes), out recipe);
                    setupCustomObject = recipe;
                    return null;
                }
                case OpportunityTargetTypes.OpportunityLot:
                {
                    // Returns the lot registered for this opportunity's guid, or null if there is
                    // none.
                    ulong key = 0L;
                    if (sLocationBasedOpportunities.TryGetValue(toAdd.Guid, out key))
                    {
                        return LotManager.GetLot(key);
                    }
                    return null;
                }
                case OpportunityTargetTypes.PreviousTarget:
                case OpportunityTargetTypes.PreviousSource:
                {
                    OpportunityTargetTypes originalType;
                    string originalData;
                    // The ancestor's own type and data replace the Previous type, and the call
                    // recurses with that ancestor so its setup rules decide this opportunity's
                    // object. The result is null when the chain breaks.
                    Opportunity source = FindOriginalSourceOrTarget(toAdd, setupType, out originalType, out originalData);
                    if (source != null)
                    {
                        return this.GetSetupObject(source, Actor, originalType, originalData, ref setupCustomObject);
                    }
                    return null;
                }
                case OpportunityTargetTypes.Venue:
                {
                    // Venue data lists venue type names; names that fail to parse are skipped, so
                    // a list where none parse matches no lot.
                    lots = new List<Lot>();
                    string[] venueNames;
                    if (!ParserFunctions.ParseCommaSeparatedString(setupData, out venueNames))
                    {
                        return null;
                    }
                    foreach (string venueName in venueNames)
                    {
                        MetaAutonomyVenueType venueType;
                        if (ParserFunctions.TryParseEnum<MetaAutonomyVenueType>(venueName, out venueType, MetaAutonomyVenueType.None))
                        {
                            venueTypes.Add(venueType);
                        }
                    }
                    using (List<Lot>.Enumerator enumerator = LotManager.AllLots.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            Lot current = enumerator.Current;
                            if (venueTypes.Contains(current.GetMetaAutonomyVenueType()))
                            {
                                // When the opportunity carries the gig-with-proprietor
                                // requirement, a lot qualifies only if a show-controller role
                                // giver on it has a sim in its role who is currently on that same
                                // lot. Otherwise, matching the venue type is enough.
                                if (toAdd.GetRequirementOfType(RequirementType.WorldHasCommunityLotTypeForGigWithProprietor) != null)
                                {
                                    foreach (IRoleGiver giver in current.GetObjects<IRoleGiver>())
                                    {
                                        if (giver is IShowController)
                                        {
                                            Role currentRole = giver.CurrentRole;
                                            if ((currentRole != null) && (currentRole.SimInRole != null))
                                            {
                                                bool proprietorOnLot = current == currentRole.SimInRole.LotCurrent;
                                                if (proprietorOnLot)
                                                {
                                                    // A lot with several qualifying show controllers is
                                                    // added once per controller, which weights the
                                                    // random pick toward that lot.
                                                    lots.Add(current);
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    lots.Add(current);
                                }
                            }
                        }
                    }
                    if (lots.Count > 0)
                    {
                        return RandomUtil.GetRandomObjectFromList<Lot>(lots);
                    }
                    return null;
                }
                case OpportunityTargetTypes.VenueForGig:
                case OpportunityTargetTypes.VenueForGigWithBartender:
                {
                    string[] venueNames;
                    // Both gig cases also require at least four band instruments on the lot.
                    bool withBartender = setupType == OpportunityTargetTypes.VenueForGigWithBartender;
                    lots = new List<Lot>();
                    bartenders = new List<Sim>();
                    if (!ParserFunctions.ParseCommaSeparatedString(setupData, out venueNames))
                    {
                        return null;
                    }
                    foreach (string venueName in venueNames)
                    {
                        MetaAutonomyVenueType venueType;
                        if (ParserFunctions.TryParseEnum<MetaAutonomyVenueType>(venueName, out venueType, MetaAutonomyVenueType.None))
                        {
                            venueTypes.Add(venueType);
                        }
                    }
                    using (List<Lot>.Enumerator enumerator = LotManager.AllLots.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            Lot current = enumerator.Current;
                            if (venueTypes.Contains(current.GetMetaAutonomyVenueType()) && (current.CountObjects<IBandInstrument>() >= 4))
                            {
                                if (!withBartender)
                                {
                                    lots.Add(current);
                                }
                                else
                                {
                                    // In bartender mode, every advanced bar with a sim in its role
                                    // adds the lot and that sim together. This keeps lots and
                                    // bartenders as parallel lists whose indexes match.
                                    foreach (IRoleGiver giver in current.GetObjects<IRoleGiver>())
                                    {
                                        if (giver is IBarAdvanced)
                                        {
                                            Role currentRole = giver.CurrentRole;
                                            if (currentRole != null)
                                            {
                                                Sim simInRole = currentRole.SimInRole;
                                                if (simInRole != null)
                                                {
                                                    lots.Add(current);
                                                    bartenders.Add(simInRole);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (lots.Count == 0)
                    {
                        return null;
                    }
                    // A single index picks from both lists, so the chosen bartender belongs to the
                    // chosen lot.
                    int index = RandomUtil.GetInt(lots.Count - 1);
                    if (withBartender)
                    {
                        // The bartender becomes the opportunity's source Sim, replacing any source
                        // that was set earlier.
                        toAdd.SourceObject = bartenders[index];
                        toAdd.SourceType = OpportunityTargetTypes.Sim;
                    }
                    return lots[index];
                }
                case OpportunityTargetTypes.Undefined:
                default:
                    return null;
            }
        }

        /// <summary>
        /// Resolves one side of the opportunity, stores it as the source or the target depending on
        /// isSource, and returns whether setup counts as successful.
        /// </summary>
        private bool SetupHelper(Opportunity toAdd, OpportunityTargetTypes setupType, string setupData, bool isSource, ref object setupCustomObject)
        {
            GameObject setupObject = this.GetSetupObject(toAdd, toAdd.Actor, setupType, setupData, ref setupCustomObject);
            // The cast -1 marks that no world has been recorded; it changes only on a branch where
            // an object was stored.
            WorldName currentWorld = (WorldName)(-1);
            if (isSource)
            {
                toAdd.SourceObject = setupObject;
                if (toAdd.SourceObject != null)
                {
                    // The object id and current world are saved in OriginalSource so the object
                    // can be matched again later.
                    toAdd.OriginalSource.ObjectId = toAdd.SourceObject.ObjectId;
                    currentWorld = toAdd.OriginalSource.WorldId = GameUtils.GetCurrentWorld();
                }
            }
            else
            {
                toAdd.TargetObject = setupObject;
                if (toAdd.TargetObject != null)
                {
                    toAdd.OriginalTarget.ObjectId = toAdd.TargetObject.ObjectId;
                    // The same record as for the source, kept in OriginalTarget.
                    currentWorld = toAdd.OriginalTarget.WorldId = GameUtils.GetCurrentWorld();
                }
            }
            // Success means either an object was found or the type does not need one here. Those
            // types are ObjectOnHomeLot, Undefined, RandomKnownRecipe (whose result goes to
            // setupCustomObject) and SetupObject. The last clause accepts a null object only when
            // a world was recorded and it differs from the current world.
            return (((((setupObject != null) || (setupType == OpportunityTargetTypes.ObjectOnHomeLot)) || ((setupType == OpportunityTargetTypes.Undefined) || setupType == OpportunityTargetTypes.RandomKnownRecipe)) || ((setupType == OpportunityTargetTypes.SetupObject) || ((setupObject == null) && (currentWorld != ((WorldName)(-1))) && !(currentWorld == GameUtils.GetCurrentWorld())))));
        }

        /// <summary>
        /// Walks up the parent chain until it reaches an ancestor whose source or target type,
        /// chosen by the requested type, is not another Previous type, then returns that ancestor
        /// together with its type and data. A parent missing from the dictionary yields null. For
        /// example, a PreviousTarget child whose parent also uses PreviousTarget, and whose
        /// grandparent targets a RabbitHole, returns the grandparent with RabbitHole and its data.
        /// </summary>
        public static Opportunity FindOriginalSourceOrTarget(Opportunity toAdd, OpportunityTargetTypes type, out OpportunityTargetTypes originalType, out string originalData)
        {
            Opportunity opportunity = toAdd;
            originalType = type;
            originalData = string.Empty;
            OpportunityNames mParentOpportunity;
            do
            {
                mParentOpportunity = opportunity.SharedData.mParentOpportunity;
                if (!GenericManager<OpportunityNames, Opportunity, Opportunity>.sDictionary.TryGetValue((ulong)mParentOpportunity, out opportunity))
                {
                    return null;
                }
                // originalType starts as the requested Previous type and is then replaced by each
                // ancestor's type. If it becomes the other Previous type, the next step follows
                // that side instead.
                if (originalType == OpportunityTargetTypes.PreviousSource)
                {
                    originalType = opportunity.SharedData.mSourceType;
                    originalData = opportunity.SharedData.mSourceData;
                }
                else
                {
                    originalType = opportunity.SharedData.mTargetType;
                    originalData = opportunity.SharedData.mTargetData;
                }
            }
            while ((mParentOpportunity != OpportunityNames.Undefined) && ((originalType == OpportunityTargetTypes.PreviousTarget) || (originalType == OpportunityTargetTypes.PreviousSource)));
            return opportunity;
        }

        private void SetupTargetItemsRequired(Opportunity toAdd)
        {
            if (toAdd.SharedData.mRequiredItems != null)
            {
                foreach (Opportunity.OpportunitySharedData.RequiredItem item in toAdd.SharedData.mRequiredItems)
                {
                    // Each required item gets a fresh random count between its configured min and
                    // max, stored on the item in the shared data.
                    item.mTargetInteractionNumberItemsRequired = RandomUtil.GetInt(item.mTargetInteractionNumberItemsRequiredMin, item.mTargetInteractionNumberItemsRequiredMax);
                }
            }
        }

        /// <summary>
        /// Turns the TargetInteractionDays string into ValidDays flags; the value All leaves
        /// ValidDays as it is.
        /// </summary>
        private void SetupTargetDays(Opportunity toAdd)
        {
            if (toAdd.TargetInteractionDays == "All")
            {
                return;
            }
            OppportunityTargetDayTypes dayType = OppportunityTargetDayTypes.Undefined;
            // A single name with no comma that parses as a day-type keyword is handled as a
            // keyword. Anything else, including null, goes to the list branch.
            if ((toAdd.TargetInteractionDays != null) && !toAdd.TargetInteractionDays.Contains(",") && ParserFunctions.TryParseEnum<OppportunityTargetDayTypes>(toAdd.TargetInteractionDays, out dayType, OppportunityTargetDayTypes.Undefined))
            {
                switch (dayType)
                {
                    case OppportunityTargetDayTypes.WeekendDays:
                        // Weekend days replace ValidDays outright.
                        toAdd.ValidDays = DaysOfTheWeek.Sunday | DaysOfTheWeek.Saturday;
                        return;

                    case OppportunityTargetDayTypes.NonWorkDays:
                        if (toAdd.Actor.Occupation != null)
                        {
                            // Non-work days clear the occupation's working days from whatever
                            // ValidDays already held. With no occupation, or with any other
                            // keyword, ValidDays is left unchanged.
                            toAdd.ValidDays = toAdd.ValidDays & ~toAdd.Actor.Occupation.DaysOfWeekToWork;
                        }
                        break;
                }
            }
            else
            {
                string[] strArray;
                // The list branch starts from no days and ORs in each name that parses. For
                // example, Monday,Friday gives those two flags, and a list where nothing parses
                // leaves None.
                toAdd.ValidDays = DaysOfTheWeek.None;
                if (ParserFunctions.ParseCommaSeparatedString(toAdd.TargetInteractionDays, out strArray))
                {
                    foreach (string str in strArray)
                    {
                        DaysOfTheWeek day = DaysOfTheWeek.None;
                        if (ParserFunctions.TryParseEnum<DaysOfTheWeek>(str, out day, DaysOfTheWeek.None))
                        {
                            toAdd.ValidDays |= day;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For a single opportunity object, adds the target interaction for each opportunity in
        /// this manager that targets an object on the home lot and whose TargetData names a type
        /// this object is assignable to.
        /// </summary>
        public void AddOpportunityInteractionIfNecessary(IOpportunityObject obj)
        {
            foreach (Opportunity opportunity in this.List)
            {
                if (opportunity.TargetType == OpportunityTargetTypes.ObjectOnHomeLot)
                {
                    // TargetData holds a type name, and a name that Type.GetType cannot resolve is
                    // skipped.
                    Type type = Type.GetType(opportunity.TargetData);
                    if ((type != null) && Reflection.IsTypeAssignableFrom(type, obj.GetType()))
                    {
                        obj.AddOpportunityInteractionForSim(opportunity.Actor, opportunity, opportunity.TargetInteractionName, opportunity.TargetInteractionLength, opportunity.TargetInteractionStartTime, opportunity.TargetInteractionEndTime);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the target interaction to the objects that match the opportunity's target type.
        /// Types not handled below do nothing, and a null interaction name skips everything.
        /// </summary>
        public void SetupInteractions(Opportunity toAdd)
        {
            if (toAdd.TargetInteractionName != null)
            {
                switch (toAdd.TargetType)
                {
                    case OpportunityTargetTypes.RabbitHole:
                    case OpportunityTargetTypes.RabbitHoleForGig:
                        // An empty interaction name or a missing target object means no turn-in
                        // interaction is added.
                        if (!string.IsNullOrEmpty(toAdd.TargetInteractionName) && (toAdd.TargetObject != null))
                        {
                            (toAdd.TargetObject as RabbitHole).AddTurnInAtRabbitHoleInteractionForSim(toAdd.Actor, toAdd, toAdd.TargetInteractionName, toAdd.TargetInteractionLength, toAdd.TargetInteractionStartTime, toAdd.TargetInteractionEndTime);
                        }
                        return;

                    case OpportunityTargetTypes.RabbitHoleWithUserChosenPet:
                        if (!string.IsNullOrEmpty(toAdd.TargetInteractionName) && (toAdd.TargetObject != null))
                        {
                            // The HasPet requirement's guid is cast to the availability flags used
                            // for the visit. Without that requirement, no interaction is added.
                            Opportunity.OpportunitySharedData.RequirementInfo requirementOfType = toAdd.GetRequirementOfType(RequirementType.HasPet);
                            if (requirementOfType != null)
                            {
                                RabbitHole.VisitRabbitHoleWithPet.Definition interactionDefinition = new RabbitHole.VisitRabbitHoleWithPet.Definition((CASAGSAvailabilityFlags)requirementOfType.mGuid, toAdd.Actor, toAdd, toAdd.TargetInteractionLength);
                                toAdd.TargetObject.AddInteraction(interactionDefinition);
                            }
                        }
                        return;

                    case OpportunityTargetTypes.ObjectOnHomeLot:
                    {
                        // TargetData names the object type. Both the objects of that type on the
                        // home lot and the inventories of every actor in the household are
                        // searched, so items being carried get the interaction too.
                        Type type = Type.GetType(toAdd.TargetData);
                        if ((type != null) && (toAdd.Actor.LotHome != null))
                        {
                            Array objects = Sims3.SimIFace.Queries.GetObjects(type, toAdd.Actor.LotHome.LotId);
                            if (objects != null)
                            {
                                foreach (object lotObject in objects)
                                {
                                    IOpportunityObject opportunityObject = lotObject as IOpportunityObject;
                                    if (opportunityObject != null)
                                    {
                                        opportunityObject.AddOpportunityInteractionForSim(toAdd.Actor, toAdd, toAdd.TargetInteractionName, toAdd.TargetInteractionLength, toAdd.TargetInteractionStartTime, toAdd.TargetInteractionEndTime);
                                    }
                                }
                            }
                            foreach (Sim sim in toAdd.Actor.Household.AllActors)
                            {
                                List<IGameObject> inventoryObjects = sim.Inventory.FindAllOfType(type);
                                foreach (IGameObject inventoryObject in inventoryObjects)
                                {
                                    IOpportunityObject opportunityObject = inventoryObject as IOpportunityObject;
                                    if (opportunityObject != null)
                                    {
                                        opportunityObject.AddOpportunityInteractionForSim(toAdd.Actor, toAdd, toAdd.TargetInteractionName, toAdd.TargetInteractionLength, toAdd.TargetInteractionStartTime, toAdd.TargetInteractionEndTime);
                                    }
                                }
                            }
                        }
                        return;
                    }
                }
            }
        }

        private void SetupObjectsPostAcceptance(Opportunity toAdd)
        {
            // Sims, treasure objects and tomb objects are never put into an inventory.
            bool addToInventory = true;
            switch (toAdd.SetupObjectType)
            {
                case OpportunityObjectTypes.Sim:
                case OpportunityObjectTypes.TreasureObject:
                case OpportunityObjectTypes.TombObject:
                    addToInventory = false;
                    break;
            }
            if (toAdd.SetupObject != null)
            {
                Book book = toAdd.SetupObject as Book;
                if (book != null)
                {
                    // Removing the book's id from the read list means the actor no longer counts
                    // that book as read.
                    toAdd.Actor.ReadBookDataList.Remove(book.Data.ID);
                }
                // The setup object becomes the target only if no target was chosen earlier.
                if (toAdd.TargetObject == null)
                {
                    toAdd.TargetObject = toAdd.SetupObject;
                }
                // A treasure spawner key takes priority over the inventory: the object is handed
                // to the spawn point or treasure component found under that key, and it is not
                // added to the inventory even when addToInventory is true. An unknown key, or a
                // spawner object of some other kind, places nothing.
                if (!string.IsNullOrEmpty(toAdd.SetupObjectTreasureSpawner))
                {
                    ObjectGuid spawnerId;
                    if (AdventureComponent.AdventureKeys.TryGetValue(toAdd.SetupObjectTreasureSpawner, out spawnerId))
                    {
                        GameObject objectFromId = spawnerId.ObjectFromId<GameObject>();
                        TreasureSpawnPoint point = objectFromId as TreasureSpawnPoint;
                        if (point != null)
                        {
                            point.ReplaceSpawnedObjectWithAdventureItem(toAdd.SetupObject);
                        }
                        else if (objectFromId != null && objectFromId.TreasureComponent != null)
                        {
                            List<IGameObject> list = new List<IGameObject>();
                            // The object is removed from the world before being placed as
                            // adventure treasure.
                            toAdd.SetupObject.RemoveFromWorld();
                            list.Add(toAdd.SetupObject);
                            objectFromId.TreasureComponent.PlaceAdventureTreasure(list);
                        }
                    }
                }
                else if (addToInventory)
                {
                    // The result of TryToAdd is not checked, so a failed add leaves the object
                    // where it was.
                    toAdd.DestinationInventory.TryToAdd(toAdd.SetupObject);
                }
                // Every setup object, whether it was placed or not, gets a component carrying the
                // opportunity's guid.
                toAdd.SetupObject.AddComponent<OpportunitySetupObjectComponent>(new object[] { toAdd.Guid });
            }
        }
    }
}
