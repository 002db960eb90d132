/*
 * Keeps one sim's set of map tags and pushes changes to the map UI. Reset clears every collection
 * and rebuilds it by querying the actor's inventory, opportunities, relationships, household,
 * lots, rabbit holes and other world objects. After that, callers add, remove and refresh tags
 * through the dedicated methods, and Update advances each tag by elapsed game hours and drops
 * general tags whose Update returns false. Most tags live in one dictionary keyed by ObjectGuid,
 * while the opportunity, work, career, celebrity, private-eye, location and single-slot tags are
 * held apart and merged by GetCurrentMapTags. UI events fire only when this instance belongs to
 * the active sim.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using static Sims3.Gameplay.Abstracts.RabbitHole;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.PetSystems;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.TimeTravel;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Opportunities;

namespace Sims3.Gameplay.MapTags
{
    /// <summary>
    /// Owned by one Sim and reached through that sim's MapTagManager property. Many methods compare
    /// this instance with ActiveMapTagManager, so the same call updates the on-screen map only for
    /// the active sim and only updates data for anyone else.
    /// </summary>
    public class MapTagManager
    {
        /// <summary>
        /// The sim whose map this is. Reset reads it on almost every step, so it must be non-null
        /// before Reset runs.
        /// </summary>
        Sim mActor;
        [Persistable(false)]
        Dictionary<ObjectGuid, MapTag> mMapTagList = new Dictionary<ObjectGuid, MapTag>();

        [Persistable(false)]
        MapTag[] mOpportunityTags = new MapTag[9];

        [Persistable(false)]
        Dictionary<Lot, LocationOpportunityMapTag> mLocationOpportunityTags = new Dictionary<Lot, LocationOpportunityMapTag>();

        [Persistable(false)]
        MapTag mWorkTag;
        [Persistable(false)]
        Dictionary<ObjectGuid, ActiveCareerMapTag> mActiveCareerJobMapTags;

        [Persistable(false)]
        Dictionary<ObjectGuid, PrivateEyeCaseMaptag> mPrivateEyeCaseMaptags = new Dictionary<ObjectGuid, PrivateEyeCaseMaptag>();

        [Persistable(false)]
        Dictionary<ObjectGuid, CelebrityMapTag> mCelebrityMapTags;

        [Persistable(false)]
        OccupationRewardMapTag mOccupationRewardMapTag;

        [Persistable(false)]
        PetAdoptionMapTag mPetAdoptionMapTag;

        [Persistable(false)]
        FutureFireworksMapTag mFutureFireworksMapTag;

        [TunableComment("How often the maptags should update in sim minutes, if this is set to 0 or less then it won't update the UI")]
        [Tunable]
        static float kSimMinutesBetweenUiUpdates = 30;

        /// <summary>
        /// Game minutes added up by Update since the last full UI refresh. It grows even while this
        /// manager is not the active one.
        /// </summary>
        float mNumMinutesSinceLastUiUpdate;

        /// <summary>
        /// Reads the MapTags XML resource and builds one display-data record per MapTagType, then
        /// hands the whole map to MapTagController. Map.Add throws if two rows name the same type,
        /// so each type may appear only once in the table.
        /// </summary>
        public static void ParseMapTagSpreadSheet()
        {
            MapTagWin.LoadMapTagLayout();
            Dictionary<MapTagType, MapTagController.MapTagData> map = new Dictionary<MapTagType, MapTagController.MapTagData>();
            XmlDbData xmlDbData = XmlDbData.ReadData("MapTags");
            // This one struct is reused for every row. Each field is assigned again per row,
            // including Icon being reset to null, so no value carries over from the previous row.
            MapTagController.MapTagData data = default(MapTagController.MapTagData);
            foreach (XmlDbRow allSchoolsRow in xmlDbData.Tables["TagTuning"].Rows)
            {
                // A row whose type text does not parse gets the fallback value passed here. Two
                // such rows would then collide in map.Add.
                allSchoolsRow.TryGetEnum<MapTagType>("MapTagType", out data.TagType, (MapTagType)85);
                data.AllowedBoundsOutside = allSchoolsRow.GetFloat("AllowedBoundsOutsideScreen");
                data.OverrideAllowedBounds = allSchoolsRow.GetBool("OverrideAllowedBounds");
                data.MinCamDistance = allSchoolsRow.GetFloat("MinCamDistance");
                data.MaxCamDistance = allSchoolsRow.GetFloat("MaxCamDistance");
                data.CamZoomValue = allSchoolsRow.GetFloat("CamZoomValue");
                data.CamPitchValue = allSchoolsRow.GetFloat("CamPitchValue");
                // The colour is stored as hexadecimal text without a prefix. For example
                // "FF8000FF" parses to 0xFF8000FF. Text that is not hex makes uint.Parse throw and
                // stops the whole load.
                data.ShadeColor = uint.Parse(allSchoolsRow.GetString("ShadeColor"), System.Globalization.NumberStyles.HexNumber);
                data.Icon = null;
                string path = allSchoolsRow.GetString("Icon");
                // An empty Icon cell leaves the icon null instead of loading an image.
                if (!string.IsNullOrEmpty(path))
                {
                    ResourceKey imageKey = ResourceKey.CreatePNGKey(path, 0u);
                    data.Icon = UIManager.LoadUIImage(imageKey);
                }
                // The filter flags start at the default value and gain one flag per
                // comma-separated entry. For example "A,B" yields A | B. An entry that fails to
                // parse contributes the default value, which leaves the mask as it was.
                data.FilterType = default(MapTagFilterType);
                List<string> filters = allSchoolsRow.GetStringList("FilterType", ',');
                foreach (string filter in filters)
                {
                    MapTagFilterType result2;
                    ParserFunctions.TryParseEnum(filter, out result2, default(MapTagFilterType));
                    data.FilterType |= result2;
                }
                data.ShowStarBurstBackground = allSchoolsRow.GetBool("ShowStarBurstBackground");
                map.Add(data.TagType, data);
            }
            MapTagController.SetMapTagData(map);
        }

        /// <summary>
        /// Null when there is no active actor, so every "this == ActiveMapTagManager" test is then
        /// false and no UI event fires.
        /// </summary>
        public static MapTagManager ActiveMapTagManager
        {
            get
            {
                if (Sim.ActiveActor != null)
                {
                    return Sim.ActiveActor.MapTagManager;
                }
                return null;
            }
        }

        /// <summary>
        /// Reset runs at once, so the manager is fully populated as soon as it is constructed.
        /// </summary>
        public MapTagManager(Sim actor)
        {
            mActor = actor;
            mNumMinutesSinceLastUiUpdate = 0;
            Reset();
        }
        /// <summary>
        /// Leaves every field at its initializer. mActor, mWorkTag and the opportunity slots stay
        /// null until something assigns them.
        /// </summary>
        private MapTagManager()
        { }

        public Sim Actor
        {
            get
            {
                return mActor;
            }
        }

        public MapTag WorkMapTag
        {
            get
            {
                return mWorkTag;
            }
        }

        /// <summary>
        /// Rebuilds every tag from the current game state. ClearMaptags runs first, and the many
        /// AddTag calls below depend on that, because AddTag returns an existing tag instead of
        /// replacing it. Only the general-tag additions fire per-tag UI events. The full UI refresh
        /// near the end covers the rest.
        /// </summary>
        public void Reset()
        {
            ClearMaptags();

            Inventory inventory = mActor.Inventory;
            if (inventory != null)
            {
                // Inventory helpers are refreshed before any tag is built, so their data is
                // current when tags are created from it.
                List<ICollectionHelper> helpers = inventory.FindAll<ICollectionHelper>(true);
                foreach (ICollectionHelper helper in helpers)
                {
                    helper.Refresh();
                }

                List<IMapToTheStars> queryableMapToTheStars = inventory.FindAll<IMapToTheStars>(true);
                foreach (IMapToTheStars starMap in queryableMapToTheStars)
                {
                    starMap.Refresh(mActor);
                    // Only the first map-to-the-stars item found in the inventory is refreshed.
                    break;
                }
            }
            this.AddTag(Actor);

            // Every category slot gets a fresh tag even when the sim has no opportunity in that
            // category.
            for (int index = 0; index < 9; index++)
            {
                mOpportunityTags[index] = new OpportunityMapTag(Actor, (OpportunityCategory)index);
            }

            if (Actor.OpportunityManager != null)
            {
                foreach (Opportunity opp in Actor.OpportunityManager.List)
                {
                    // Collectible tags come only from opportunities with a defined Guid, but
                    // private-eye targets are added for every opportunity in the list.
                    if (opp.Guid != OpportunityNames.Undefined)
                    {
                        List<GameObject> colelctiblesForOpp = opp.CollectiblesForOpp();
                        foreach (GameObject obj in colelctiblesForOpp)
                        {
                            AddTag(new AdventureCollectibleMapTag(obj, Actor));
                        }
                    }
                    foreach (PrivateEyeCaseMaptag tag in opp.MapTagTargetsList)
                    {
                        AddPrivateEyeCaseTag(tag);
                    }
                }
            }

            List<RabbitHole> cHall = RabbitHole.GetRabbitHolesOfType(RabbitHoleType.CityHall);
            if (cHall != null && cHall.Count > 0)
            {
                foreach (RabbitHole rabbitHole in cHall)
                {
                    ICityHall cityHall = rabbitHole as ICityHall;
                    // A city hall with a show in progress supplies the fireworks tag.
                    // AddFutureFireworksMapTag keeps only the first one offered.
                    if (cityHall != null && cityHall.ShowInProgress)
                    {
                        AddFutureFireworksMapTag(new FutureFireworksMapTag(rabbitHole.RabbitHoleProxy, Actor));
                    }
                    if ((cityHall != null) && cityHall.RewardAvailable(Actor))
                    {
                        AddOccupationRewardMapTag(new OccupationRewardMapTag(rabbitHole.RabbitHoleProxy, Actor));
                        // Stops at the first city hall that has a reward for the actor. Any later
                        // city halls are then not checked for fireworks either.
                        break;
                    }
                }
            }

            foreach (KeyValuePair<OpportunityNames, ulong> kvp in OpportunityManager.sLocationBasedOpportunities)
            {
                Lot lot = LotManager.GetLot(kvp.Value);
                if (lot != null && lot.HasActiveLocationOpportunity && !mLocationOpportunityTags.ContainsKey(lot))
                {
                    // Only the first location opportunity found for a lot gets a tag.
                    // The dictionary is empty here because ClearMaptags ran first.
                    mLocationOpportunityTags.Add(lot, new LocationOpportunityMapTag(Actor, kvp.Key, lot));
                }
            }

            // The work tag is created even when the sim has no job. GetCurrentMapTags and Update
            // always include it.
            mWorkTag = new WorkMapTag(Actor);

            Occupation occupation = Actor.Occupation;
            if (occupation != null)
            {
                // Takes the occupation's own dictionary, so ClearMaptags clearing
                // mActiveCareerJobMapTags on the next Reset empties that same dictionary.
                mActiveCareerJobMapTags = occupation.GetMapTags();
            }
            if (mActor.LotHome != null)
            {
                AddTag(mActor.LotHome);
            }
            if (Actor.SocialComponent != null)
            {
                foreach (Relationship relation in Actor.SocialComponent.Relationships)
                {
                    Sim otherSim = relation.GetOtherSim(Actor);
                    // Only sims the actor has met, and who are not currently performing a service,
                    // get a tag for themselves and their home lot.
                    if (otherSim != null && !otherSim.IsPerformingAService && ((relation.LTR.LTRInteractionBits & LongTermRelationship.InteractionBits.HasMet) != 0))
                    {
                        AddTag(otherSim);
                        if ((otherSim.LotHome != null) && !mMapTagList.ContainsKey(otherSim.LotHome.ObjectId))
                        {
                            AddTag(otherSim.LotHome);
                        }
                    }
                }
            }

            Household householdCur = Actor.Household;
            // On vacation or in the future world the household's vacation homes in the current
            // world are tagged, skipping the actor's own home, which was tagged above. Otherwise
            // the private lots the household can move to are tagged.
            if (GameUtils.IsOnVacation() || GameUtils.IsFutureWorld())
            {
                List<PropertyData> vacationProperties = householdCur.RealEstateManager.GetAllVacationHomesInWorld(GameUtils.GetCurrentWorld());
                foreach (PropertyData property in vacationProperties)
                {
                    Lot lot = LotManager.GetLot(property.LotId);
                    if (lot != null)
                    {
                        if (lot != Actor.LotHome)
                        {
                            AddTag(lot);
                        }
                    }
                }
            }
            else
            {

                List<Lot> moveToTo = householdCur.RealEstateManager.GetPrivateLotMoveToLots();
                foreach (Lot lot in moveToTo)
                {
                    AddTag(lot);
                }
            }

            List<Role> maybeMerchants = RoleManager.GetRolesOfType(Role.RoleType.SpecialMerchant);
            if (maybeMerchants.Count > 0)
            {
                foreach (Role merchantRole in maybeMerchants)
                {
                    if (merchantRole.SimInRole != null)
                    {
                        AddTag(merchantRole.SimInRole);
                    }
                }
            }

            // Proprietor tags are built only when the actor is human.
            if (Actor.IsHuman)
            {
                List<Role> maybeProprietors = RoleManager.GetRolesOfType(Role.RoleType.Proprietor);
                foreach (Role proprietorRole in maybeProprietors)
                {
                    Proprietor proprietor = proprietorRole as Proprietor;
                    if (proprietor != null && proprietor.SimInRole != null)
                    {
                        ProprietorMapTag tag = new ProprietorMapTag(proprietor.SimInRole, Actor);
                        AddTag(tag);
                    }
                }
            }

            // Read from the household here and used later to decide whether untagged celebrity
            // lots get an unknown-celebrity tag.
            bool hasMTSEntitlement = false;
            if (householdCur != null)
            {
                foreach (Sim occupant in householdCur.AllActors)
                {
                    if (!HasTag(occupant))
                    {
                        AddTag(occupant);
                    }
                }
                hasMTSEntitlement = householdCur.OwnedMapToTheStars;
            }

            // Starts as a copy of every lot. Rabbit holes and shells below take their lots out of
            // it, so that the generic lot pass at the end does not give those lots a second, plain
            // tag.
            List<Lot> allLotsList = new List<Lot>();
            foreach (Lot lot in LotManager.AllLots)
            {
                allLotsList.Add(lot);
            }

            RabbitHole[] rabbitholes = Queries.GetObjects<RabbitHole>();
            foreach (RabbitHole rabbitHole in rabbitholes)
            {
                RabbitHoleTuningClass tuning = rabbitHole.RabbitHoleTuning;
                if(tuning.kHasMaptag)
                {
                    AddTag(rabbitHole);

                    // Only a rabbit hole whose tuning asks to replace the lot tag removes its lot.
                    // Otherwise the lot can still be tagged by the later pass.
                    if (tuning.kReplaceLotMaptag)
                    {
                        allLotsList.Remove(rabbitHole.LotCurrent);
                    }
                }
            }

            Shell[] shells = Queries.GetObjects<Shell>();
            foreach (Shell shell in shells)
            {
                Lot lot = shell.LotCurrent;
                // Shells on community lots, and any shell that is not a BuildableShell, take over
                // their lot's tag.
                if (lot.IsCommunityLot || !(shell is BuildableShell))
                {
                    AddTag(shell);
                    allLotsList.Remove(shell.LotCurrent);
                }
            }

            // The branch order decides which rule applies. For example, a community lot that is
            // also a celebrity lot takes the first branch and gets a plain lot tag, never the
            // unknown-celebrity tag. Community lots of the NPC-office subtype fall through to the
            // later tests.
            foreach (Lot lot in allLotsList)
            {
                if (HasTag(lot))
                {
                    continue;
                }
                if (lot.IsCommunityLot && lot.CommercialLotSubType != CommercialLotSubType.kEP10_NPC_Office)
                {
                    AddTag(lot);
                }
                else if (lot.IsDormitoryLot)
                {
                    AddTag(lot);
                }
                else if (lot.IsApartmentLot)
                {
                    AddTag(lot);
                }
                else if (lot.IsFutureDescendantLot)
                {
                    // A future-descendant lot is tagged only when its owning household still
                    // exists and the actor is an ancestor of that household.
                    Household ownerHousehold = Household.Find(lot.Household.HouseholdId);
                    if ((ownerHousehold != null) && FutureDescendantService.IsAncestorOfHousehold(mActor.SimDescription, ownerHousehold))
                    {
                        AddTag(lot);
                    }
                }
                else if (NpcParty.LotHasNpcParty(lot))
                {
                    // A lot hosting an NPC party is tagged only for a selectable actor who passes
                    // the party's guest test.
                    if (Actor.IsSelectable && NpcParty.SelectableGuestTest(Actor.SimDescription))
                    {
                        AddTag(lot);
                    }
                }
                else if (hasMTSEntitlement && lot.IsCelebrityLot)
                {
                    AddUnknownCelebrityLotTag(lot);
                }
            }

            IFallenRock[] rocks = Queries.GetObjects<IFallenRock>();
            foreach (IFallenRock rock in rocks)
            {
                // Only rocks found by the actor's own household and not yet collected are tagged.
                // Each such rock is cast to RockGemMetalBase, which throws for any other
                // implementation.
                if (rock.DiscoveringHousehold == Actor.Household)
                {
                    RockGemMetalBase grm = (RockGemMetalBase)rock;
                    if (!grm.Collected)
                    {
                        AddTag(rock);
                    }
                }
            }

            IceCreamTruck[] trucks = Queries.GetObjects<IceCreamTruck>();
            foreach (IceCreamTruck truck in trucks)
            {
                AddTag(truck);
            }

            if (NPCShowManager.isNPCShowScheduled)
            {
                AddTag(NPCShowManager.TargetLot);
            }

            IShowController[] instanceActors = Queries.GetObjects<IShowController>();
            foreach (IShowController showController in instanceActors)
            {
                if (showController.InSimFest)
                {
                    GameObject godWhyArentSiimmysAGameObject = showController as GameObject;
                    if (godWhyArentSiimmysAGameObject != null)
                    {
                        AddTag(new SimFestMapTag(godWhyArentSiimmysAGameObject, mActor));
                    }
                }
            }

            OccultManager occultManager = Actor.OccultManager;
            if (occultManager != null)
            {
                if (Actor.SimDescription.IsVampire)
                {
                    OccultVampire occultVampire = occultManager.GetOccultType(OccultTypes.Vampire) as OccultVampire;
                    if (occultVampire != null && occultVampire.PreyMapTag != null)
                    {
                        AddTag(occultVampire.PreyMapTag);
                    }
                }
            }

            // One full refresh makes the UI reread everything rebuilt above. Tags added after this
            // point announce themselves through their own add events.
            if (this == ActiveMapTagManager)
            {
                MapTagsModel.Singleton.FireMapTagRefreshAll();
            }
            PetAdoption.AddMapTag(mActor, this);
            // Weather stones are tagged only when that expansion is installed and seasons are
            // enabled.
            if (GameUtils.IsInstalled(ProductVersion.EP8) && SeasonsManager.Enabled)
            {
                IWeatherStone[] weatherStones = Queries.GetObjects<IWeatherStone>();
                foreach (IWeatherStone stone in weatherStones)
                {
                    stone.AddMapTagToSim(mActor, this);
                }
            }

            ITimePortal[] timePortals = Queries.GetObjects<ITimePortal>();
            foreach (ITimePortal timePortal in timePortals)
            {
                AddTag(timePortal);
            }
        }

        /// <summary>
        /// Tells each tag in the general, private-eye and single-slot stores that it was removed,
        /// then empties those stores. Location, career and celebrity tags are emptied without that
        /// notice. No UI event fires here. The opportunity slots and the work tag are kept until
        /// Reset replaces them.
        /// </summary>
        public void ClearMaptags()
        {
            foreach (KeyValuePair<ObjectGuid, MapTag> kvp in mMapTagList)
            {
                kvp.Value.OnRemovedFromManager();
            }
            mMapTagList.Clear();

            foreach (KeyValuePair<ObjectGuid, PrivateEyeCaseMaptag> kvp in mPrivateEyeCaseMaptags)
            {
                kvp.Value.OnRemovedFromManager();
            }
            mPrivateEyeCaseMaptags.Clear();

            if (mOccupationRewardMapTag != null)
            {
                mOccupationRewardMapTag.OnRemovedFromManager();
            }
            mOccupationRewardMapTag = null;

            if (mFutureFireworksMapTag != null)
            {
                mFutureFireworksMapTag.OnRemovedFromManager();
            }
            mFutureFireworksMapTag = null;

            if (mPetAdoptionMapTag != null)
            {
                mPetAdoptionMapTag.OnRemovedFromManager();
            }
            mPetAdoptionMapTag = null;

            mLocationOpportunityTags.Clear();

            if (mActiveCareerJobMapTags != null)
            {
                mActiveCareerJobMapTags.Clear();
            }

            if (mCelebrityMapTags != null)
            {
                mCelebrityMapTags.Clear();
            }
        }

        /// <summary>
        /// Replaces all adventure collectible tags with a fresh set built from the current
        /// opportunities. Matches are collected first and removed afterwards, because removing from
        /// mMapTagList while enumerating it would throw.
        /// </summary>
        public void UpdateAdventureCollectibleTags()
        {
            List<MapTag> listToRemove = new List<MapTag>();
            foreach (MapTag tag in mMapTagList.Values)
            {
                if (tag is AdventureCollectibleMapTag)
                {
                    listToRemove.Add(tag);
                }
            }

            foreach (MapTag tag in listToRemove)
            {
                RemoveTag(tag);
            }

            if (Actor.OpportunityManager != null)
            {
                foreach (Opportunity opp in Actor.OpportunityManager.List)
                {
                    if (opp.Guid != OpportunityNames.Undefined)
                    {
                        List<GameObject> collectiblesForOpp = opp.CollectiblesForOpp();
                        foreach (GameObject obj in collectiblesForOpp)
                        {
                            AddTag(new AdventureCollectibleMapTag(obj, Actor));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dictionary.Add throws on a guid that is already present, so callers must check with
        /// GetTag first, as AddTag(MapTag) does.
        /// </summary>
        void AddTagInternal(MapTag tag)
        {
            mMapTagList.Add(tag.ObjectGuid, tag);
            tag.OnAddedToManager();
        }

        public MapTag GetTag(GameObject obj)
        {
            return GetTag(obj.ObjectId);
        }

        /// <summary>
        /// Returns null when the guid has no entry. Only mMapTagList is searched.
        /// </summary>
        public MapTag GetTag(ObjectGuid guid)
        {
            MapTag mapTag;
            mMapTagList.TryGetValue(guid, out mapTag);
            return mapTag;
        }

        /// <summary>
        /// Returns null when the guid is absent. The career dictionary itself is read without a
        /// null check.
        /// </summary>
        public MapTag GetActiveCareerJobTag(ObjectGuid guid)
        {
            ActiveCareerMapTag mapTag;
            mActiveCareerJobMapTags.TryGetValue(guid, out mapTag);
            return mapTag;
        }

        /// <summary>
        /// Builds a fresh list: general tags first, then opportunity slots, work, career,
        /// celebrity, private-eye, reward, fireworks and pet adoption tags, and finally location
        /// tags. Changing that list does not touch the manager's own collections.
        /// </summary>
        public List<IMapTag> GetCurrentMapTags()
        {
            List<MapTag> list = new List<MapTag>(mMapTagList.Values);
            for (int index = 0; index < 9; index++)
            {
                if (mOpportunityTags[index] != null)
                {
                    list.Add(mOpportunityTags[index]);
                }
            }
            if (mWorkTag != null)
            {
                list.Add(mWorkTag);
            }
            if (mActiveCareerJobMapTags != null)
            {
                foreach (MapTag tag in mActiveCareerJobMapTags.Values)
                {
                    list.Add(tag);
                }
            }
            if (mCelebrityMapTags != null)
            {
                foreach (MapTag tag in mCelebrityMapTags.Values)
                {
                    list.Add(tag);
                }
            }
            if (mPrivateEyeCaseMaptags != null)
            {
                foreach (MapTag tag in mPrivateEyeCaseMaptags.Values)
                {
                    list.Add(tag);
                }
            }
            if (mOccupationRewardMapTag != null)
            {
                list.Add(mOccupationRewardMapTag);
            }
            if (mFutureFireworksMapTag != null)
            {
                list.Add(mFutureFireworksMapTag);
            }
            if (mPetAdoptionMapTag != null)
            {
                list.Add(mPetAdoptionMapTag);
            }
            foreach (MapTag tag in mLocationOpportunityTags.Values)
            {
                list.Add(tag);
            }

            List<IMapTag> pList = new List<IMapTag>();
            for (int index = 0; index < list.Count; index++)
            {
                pList.Add(list[index]);
            }
            return pList;
        }

        public bool HasTag(GameObject obj)
        {
            return HasTag(obj.ObjectId);
        }

        /// <summary>
        /// True only for entries in mMapTagList. A sim known only as a celebrity or private-eye
        /// target reports false.
        /// </summary>
        public bool HasTag(ObjectGuid guid)
        {
            if (GetTag(guid) != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null when the object is null or creates no tag for this actor. Otherwise the
        /// result is whatever AddTag(MapTag) returns, which may be an older tag for the same
        /// object.
        /// </summary>
        public MapTag AddTag(ISupportMapTags obj)
        {
            if (obj == null)
            {
                return null;
            }

            MapTag tag = obj.CreateMapTag(Actor);
            if (tag != null)
            {
                return AddTag(tag);
            }
            return null;
        }

        /// <summary>
        /// A tag whose ObjectGuid is already registered is not added. The existing tag is returned,
        /// and the new tag never gets OnAddedToManager.
        /// </summary>
        public MapTag AddTag(MapTag tag)
        {
            MapTag existingMapTag = GetTag(tag.ObjectGuid);
            if (existingMapTag != null)
            {
                return existingMapTag;
            }

            AddTagInternal(tag);

            if (this == MapTagManager.ActiveMapTagManager)
            {
                MapTagsModel.Singleton.FireMapTagAdded(tag);
            }
            return tag;
        }

        MapTag AddUnknownCelebrityLotTag(Lot lot)
        {
            MapTag tag = new UnknownCelebrityLotMapTag(lot, Actor);

            return AddTag(tag);
        }

        /// <summary>
        /// Same first-wins rule as AddTag, but kept in the separate private-eye store keyed by the
        /// tag's ObjectGuid.
        /// </summary>
        public PrivateEyeCaseMaptag AddPrivateEyeCaseTag(PrivateEyeCaseMaptag tag)
        {
            PrivateEyeCaseMaptag existingMapTag;
            if (mPrivateEyeCaseMaptags.TryGetValue(tag.ObjectGuid, out existingMapTag))
            {
                return existingMapTag;
            }

            mPrivateEyeCaseMaptags.Add(tag.ObjectGuid, tag);
            tag.OnAddedToManager();

            if (this == MapTagManager.ActiveMapTagManager)
            {
                MapTagsModel.Singleton.FireMapTagAdded(tag);
            }

            return tag;
        }

        public void AddOccupationRewardMapTag(OccupationRewardMapTag tag)
        {
            if (mOccupationRewardMapTag != null)
            {
                return;
            }
            mOccupationRewardMapTag = tag;
            tag.OnAddedToManager();

            if (this == MapTagManager.ActiveMapTagManager)
            {
                MapTagsModel.Singleton.FireMapTagAdded(tag);
            }
        }

        public void AddFutureFireworksMapTag(FutureFireworksMapTag tag)
        {
            if (mFutureFireworksMapTag != null)
            {
                return;
            }
            mFutureFireworksMapTag = tag;
            tag.OnAddedToManager();

            if (this == MapTagManager.ActiveMapTagManager)
            {
                MapTagsModel.Singleton.FireMapTagAdded(tag);
            }
        }

        public void AddPetAdoptionMapTag(PetAdoptionMapTag tag)
        {
            if (mPetAdoptionMapTag != null)
            {
                return;
            }
            mPetAdoptionMapTag = tag;
            tag.OnAddedToManager();

            if (this == MapTagManager.ActiveMapTagManager)
            {
                MapTagsModel.Singleton.FireMapTagAdded(tag);
            }
        }

        public void ClearCelebrityMapTags()
        {
            if (mCelebrityMapTags != null)
            {
                foreach (CelebrityMapTag tag in mCelebrityMapTags.Values)
                {
                    tag.OnRemovedFromManager();
                    if (this == MapTagManager.ActiveMapTagManager)
                    {
                        MapTagsModel.Singleton.FireMapTagRemoved(tag);
                    }
                }
                mCelebrityMapTags.Clear();
                mCelebrityMapTags = null;
            }
        }

        /// <summary>
        /// Returns null for a null sim. A repeated sim returns its existing tag and ignores the new
        /// one. For the active manager the added event is followed at once by an update event.
        /// </summary>
        public CelebrityMapTag AddCelebrityMapTag(Sim sim, CelebrityMapTag tag)
        {
            if (sim == null)
            {
                return null;
            }
            CelebrityMapTag existingMapTag;
            ObjectGuid objectID = sim.ObjectId;
            if (mCelebrityMapTags == null)
            {
                mCelebrityMapTags = new Dictionary<ObjectGuid, CelebrityMapTag>();
            }
            if (mCelebrityMapTags.TryGetValue(objectID, out existingMapTag))
            {
                return existingMapTag;
            }

            mCelebrityMapTags.Add(objectID, tag);
            tag.OnAddedToManager();

            if (this == MapTagManager.ActiveMapTagManager)
            {
                MapTagsModel.Singleton.FireMapTagAdded(tag);
                MapTagsModel.Singleton.FireMapTagUpdate(tag);
            }

            return tag;
        }

        /// <summary>
        /// Drops matching entries from mMapTagList only. It neither calls OnRemovedFromManager nor
        /// fires a UI event, unlike RemoveTag. Keys are gathered first because the dictionary
        /// cannot change while it is enumerated.
        /// </summary>
        public void RemoveMapTagsOfType(MapTagType mapTagType)
        {
            List<ObjectGuid> removeKeys = new List<ObjectGuid>();
            foreach (KeyValuePair<ObjectGuid, MapTag> kvp in mMapTagList)
            {
                if (kvp.Value.TagType == mapTagType)
                {
                    removeKeys.Add(kvp.Key);
                }
            }

            foreach (ObjectGuid guid in removeKeys)
            {
                mMapTagList.Remove(guid);
            }
        }

        /// <summary>
        /// Removing first forces the lot's tag to be created again, since AddTag alone would return
        /// the existing lot tag.
        /// </summary>
        public void AddNpcPartyMapTag(Lot npcPartyLot)
        {
            RemoveTag(npcPartyLot);
            AddTag(npcPartyLot);
        }

        public bool RemoveTag(GameObject obj)
        {
            return RemoveTag(obj.ObjectId);
        }

        /// <summary>
        /// False when the guid has no general tag, in which case nothing is notified.
        /// </summary>
        public bool RemoveTag(ObjectGuid guid)
        {
            MapTag mapTag;
            if (mMapTagList.TryGetValue(guid, out mapTag))
            {
                RemoveTag(mapTag);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Notifies the tag before removing it. The tag is not checked against the dictionary, so
        /// Dictionary.Remove simply does nothing for a tag that is not registered.
        /// </summary>
        public void RemoveTag(MapTag tag)
        {
            tag.OnRemovedFromManager();
            mMapTagList.Remove(tag.ObjectGuid);
            if (this == MapTagManager.ActiveMapTagManager)
            {
                MapTagsModel.Singleton.FireMapTagRemoved(tag);
            }
        }

        /// <summary>
        /// Matches by runtime type, so subclasses of T are removed too. Matches are collected
        /// before any removal so the dictionary is not changed during enumeration.
        /// </summary>
        public void RemoveTag<T>() where T : MapTag
        {
            List<MapTag> listToRemove = new List<MapTag>();
            foreach (KeyValuePair<ObjectGuid, MapTag> kvp in mMapTagList)
            {
                if (kvp.Value is T)
                {
                    listToRemove.Add(kvp.Value);
                }
            }

            foreach (MapTag tag in listToRemove)
            {
                RemoveTag(tag);
            }
        }

        public void RemovePrivateEyeCaseMaptag(PrivateEyeCaseMaptag tag)
        {
            tag.OnRemovedFromManager();
            mPrivateEyeCaseMaptags.Remove(tag.ObjectGuid);
            if (this == MapTagManager.ActiveMapTagManager)
            {
                MapTagsModel.Singleton.FireMapTagRemoved(tag);
            }
        }

        /// <summary>
        /// No-op when the sim is null or no celebrity store exists. For the active manager it fires
        /// an update event for the removed tag, not a removal event.
        /// </summary>
        public void RemoveCelebrityMaptag(Sim sim)
        {
            if (sim == null)
            {
                return;
            }
            if (mCelebrityMapTags == null)
            {
                return;
            }
            ObjectGuid guid = sim.ObjectId;
            CelebrityMapTag existingMapTag;
            if (mCelebrityMapTags.TryGetValue(guid, out existingMapTag))
            {
                existingMapTag.OnRemovedFromManager();
                mCelebrityMapTags.Remove(guid);

                if (this == MapTagManager.ActiveMapTagManager)
                {
                    MapTagsModel.Singleton.FireMapTagUpdate(existingMapTag);
                }
            }
            return;
        }

        public void RemoveOccupationRewardMaptag()
        {
            if (mOccupationRewardMapTag != null)
            {
                mOccupationRewardMapTag.OnRemovedFromManager();

                if (this == MapTagManager.ActiveMapTagManager)
                {
                    MapTagsModel.Singleton.FireMapTagRemoved(mOccupationRewardMapTag);
                }
                mOccupationRewardMapTag = null;
            }
        }

        public void RemoveFutureFireworksMapTag()
        {
            if (mFutureFireworksMapTag != null)
            {
                mFutureFireworksMapTag.OnRemovedFromManager();

                if (this == MapTagManager.ActiveMapTagManager)
                {
                    MapTagsModel.Singleton.FireMapTagRemoved(mFutureFireworksMapTag);
                }
                mFutureFireworksMapTag = null;
            }
        }

        public void RemovePetAdoptionMaptag()
        {
            if (mPetAdoptionMapTag != null)
            {
                mPetAdoptionMapTag.OnRemovedFromManager();

                if (this == MapTagManager.ActiveMapTagManager)
                {
                    MapTagsModel.Singleton.FireMapTagRemoved(mPetAdoptionMapTag);
                }
                mPetAdoptionMapTag = null;
            }
        }

        public bool RefreshTag(GameObject obj)
        {
            return RefreshTag(obj.ObjectId);
        }

        /// <summary>
        /// False when no general tag exists for the guid. True means an update event was fired, or
        /// skipped because this manager is not active.
        /// </summary>
        public bool RefreshTag(ObjectGuid guid)
        {
            MapTag mapTag = GetTag(guid);
            if (mapTag != null)
            {
                RefreshTag(mapTag);
                return true;
            }
            return false;
        }

        public void RefreshTag(MapTag tag)
        {
            if (this == MapTagManager.ActiveMapTagManager)
            {
                MapTagsModel.Singleton.FireMapTagUpdate(tag);
            }
        }

        /// <summary>
        /// Advances tags by game hours. For example, 30 minutes passed gives a deltaTime of 0.5.
        /// Only general tags can remove themselves here, because every other group's Update result
        /// is ignored.
        /// </summary>
        public void Update(float simMinutesPassed)
        {
            mNumMinutesSinceLastUiUpdate += simMinutesPassed;

            float deltaTime = simMinutesPassed / 60f;

            List<MapTag> removeTag = new List<MapTag>();
            foreach (MapTag tag in mMapTagList.Values)
            {
                bool keepTag = tag.Update(deltaTime);
                if (!keepTag)
                {
                    // Removal waits until after the loop, because changing mMapTagList while
                    // iterating its values would throw.
                    removeTag.Add(tag);
                }
            }

            mWorkTag.Update(deltaTime);

            if (mActiveCareerJobMapTags != null)
            {
                foreach (ActiveCareerMapTag tag in mActiveCareerJobMapTags.Values)
                {
                    tag.Update(deltaTime);
                }
            }

            if (mCelebrityMapTags != null)
            {
                foreach (CelebrityMapTag tag in mCelebrityMapTags.Values)
                {
                    tag.Update(deltaTime);
                }
            }

            for (int index = 0; index < 9; index++)
            {
                mOpportunityTags[index].Update(deltaTime);
            }
            foreach (LocationOpportunityMapTag tag in mLocationOpportunityTags.Values)
            {
                tag.Update(deltaTime);
            }

            foreach (MapTag tag in removeTag)
            {
                RemoveTag(tag);
            }

            // The counter must exceed the interval strictly. For example, with an interval of 30
            // and ticks of 10 minutes, the refresh fires on the fourth tick, at 40, and the
            // counter drops to 0, which discards the extra 10.
            if ((kSimMinutesBetweenUiUpdates > 0) && (this == MapTagManager.ActiveMapTagManager))
            {
                if (mNumMinutesSinceLastUiUpdate > kSimMinutesBetweenUiUpdates)
                {
                    mNumMinutesSinceLastUiUpdate = 0;
                    MapTagsModel.Singleton.FireMapTagRefreshAll();
                }
            }
        }

        public void OpportunityAdded(Opportunity toAdd)
        {
            OpportunityCategory category = toAdd.OpportunityCategory;
            // Only the active manager re-announces the category slot. An out-of-range category is
            // ignored. Collectible tags below are added for any manager.
            if (this == MapTagManager.ActiveMapTagManager)
            {
                int index = (int)category;
                if (index >= 0 && index < mOpportunityTags.Length)
                {
                    MapTagsModel.Singleton.FireMapTagAdded(mOpportunityTags[index]);
                    // Sets the slot's AlwaysShowTime to the shared timeout, so the tag stays shown
                    // for that time.
                    mOpportunityTags[index].AlwaysShowTime = MapTag.MapTagsAlwaysShowTimeout;
                }
            }

            List<GameObject> collectiblesForOpp = toAdd.CollectiblesForOpp();
            foreach (GameObject obj in collectiblesForOpp)
            {
                AddTag(new AdventureCollectibleMapTag(obj, Actor));
            }
        }

        public void OpportunityRemoved(Opportunity toRemove)
        {
            OpportunityCategory category = toRemove.OpportunityCategory;
            if (this == MapTagManager.ActiveMapTagManager)
            {
                int index = (int)category;
                if (index >= 0 && index < mOpportunityTags.Length)
                {
                    MapTagsModel.Singleton.FireMapTagRemoved(mOpportunityTags[index]);
                }
            }

            // Each collectible object's general tag is removed by object id. Objects with no tag
            // are skipped because RemoveTag returns false for them.
            List<GameObject> collectiblesForOpp = toRemove.CollectiblesForOpp();
            foreach (GameObject obj in collectiblesForOpp)
            {
                RemoveTag(obj);
            }
        }

        public void LocationOpportunityAdded(Lot lot, OpportunityNames op)
        {
            // A lot that already holds a location tag keeps it, and the new opportunity is
            // ignored.
            if (!mLocationOpportunityTags.ContainsKey(lot))
            {
                LocationOpportunityMapTag tag = new LocationOpportunityMapTag(mActor, op, lot);
                mLocationOpportunityTags.Add(lot, tag);
                tag.AlwaysShowTime = MapTag.MapTagsAlwaysShowTimeout;

                if (this == MapTagManager.ActiveMapTagManager)
                {
                    MapTagsModel.Singleton.FireMapTagAdded(tag);
                }
            }
        }

        public void LocationOpportunityRemoved(Lot lot)
        {
            LocationOpportunityMapTag tag = null;
            if (mLocationOpportunityTags.TryGetValue(lot, out tag))
            {
                mLocationOpportunityTags.Remove(lot);

                if (this == MapTagManager.ActiveMapTagManager)
                {
                    MapTagsModel.Singleton.FireMapTagRemoved(tag);
                }
            }
        }

        /// <summary>
        /// Re-announces the existing work tag. The work tag object is not replaced.
        /// </summary>
        public void SimAcquiredRabbitHoleBasedCareer()
        {
            if (this == MapTagManager.ActiveMapTagManager)
            {
                MapTagsModel.Singleton.FireMapTagAdded(mWorkTag);
                mWorkTag.AlwaysShowTime = MapTag.MapTagsAlwaysShowTimeout;
            }
        }

        /// <summary>
        /// Adds unknown-celebrity tags only to celebrity lots that carry no general tag yet.
        /// Nothing is added when the household lacks the entitlement.
        /// </summary>
        public void RefreshUnknownCelebrityLotMapTags()
        {
            bool hasMTSEntitlement = Actor.Household.OwnedMapToTheStars;

            foreach (Lot lot in LotManager.AllLots)
            {
                if (hasMTSEntitlement && !HasTag(lot) && lot.IsCelebrityLot)
                {
                    AddUnknownCelebrityLotTag(lot);
                }
            }
        }

        public void RefreshActiveCareerMapTags()
        {
            if (mActiveCareerJobMapTags != null && this == MapTagManager.ActiveMapTagManager)
            {
                MapTagsModel model = MapTagsModel.Singleton;
                foreach (ActiveCareerMapTag tag in mActiveCareerJobMapTags.Values)
                {
                    // Only active career tags get an update event and a reset of their always-show
                    // time.
                    if (tag.IsActive)
                    {
                        model.FireMapTagUpdate(tag);
                        tag.AlwaysShowTime = MapTag.MapTagsAlwaysShowTimeout;
                    }
                }
            }
        }

        /// <summary>
        /// Adds a career tag for each lot not already present, creating the dictionary on first
        /// need. The tag class depends on the job's runtime type. Lots already present keep their
        /// tag even if the job changed.
        /// </summary>
        public void UpdateActiveCareerMapTags(Dictionary<Lot, Job> jobs)
        {
            if (jobs == null)
            {
                return;
            }
            foreach (KeyValuePair<Lot, Job> kvp in jobs)
            {
                if (mActiveCareerJobMapTags == null || !mActiveCareerJobMapTags.ContainsKey(kvp.Key.ObjectId))
                {
                    if (mActiveCareerJobMapTags == null)
                    {
                        mActiveCareerJobMapTags = new Dictionary<ObjectGuid, ActiveCareerMapTag>();
                    }

                    if (kvp.Value is SingagramJob)
                    {
                        mActiveCareerJobMapTags.Add(kvp.Key.ObjectId, new ActiveSingagramMapTag(Actor, kvp.Value));
                    }
                    else if (kvp.Value is AcademicCourse)
                    {
                        mActiveCareerJobMapTags.Add(kvp.Key.ObjectId, new AcademicCourse.AcademicCourseMapTag(Actor, kvp.Value));
                    }
                    else
                    {
                        mActiveCareerJobMapTags.Add(kvp.Key.ObjectId, new ActiveCareerMapTag(Actor, kvp.Value));
                    }
                }
            }
        }

        public void UpdatePetAdoptionMaptag()
        {
            if (mPetAdoptionMapTag != null && this == MapTagManager.ActiveMapTagManager)
            {
                MapTagsModel.Singleton.FireMapTagUpdate(mPetAdoptionMapTag);
            }
        }

        /// <summary>
        /// Only swaps what the UI shows. mWorkTag itself is left unchanged.
        /// </summary>
        public void RabbitHoleBasedCareerRemoved(MapTag replacementTag)
        {
            if (this == MapTagManager.ActiveMapTagManager)
            {
                MapTagsModel.Singleton.FireMapTagRemoved(mWorkTag);
                MapTagsModel.Singleton.FireMapTagAdded(replacementTag);
            }
        }

        public void DisableMapTagsForActiveCareer()
        {
            if (this == MapTagManager.ActiveMapTagManager)
            {
                if (mActiveCareerJobMapTags != null)
                {
                    MapTagsModel model = MapTagsModel.Singleton;

                    // Inactive career tags are removed from the UI only. They stay in the
                    // dictionary, so Update and GetCurrentMapTags still include them.
                    foreach (ActiveCareerMapTag tag in mActiveCareerJobMapTags.Values)
                    {
                        if (!tag.IsActive)
                        {
                            model.FireMapTagRemoved(tag);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes by the job's lot id without calling OnRemovedFromManager or firing a UI event.
        /// Returns false for a null job, a job with no lot, a missing store or an unknown lot.
        /// </summary>
        public bool RemoveActiveCareerJobMapTag(Job job)
        {
            if (job != null)
            {
                Lot lot = job.Specification.mLot;
                if (lot != null)
                {
                    if (mActiveCareerJobMapTags != null)
                    {
                        return mActiveCareerJobMapTags.Remove(lot.ObjectId);
                    }
                }
            }
            return false;
        }
    }
}
