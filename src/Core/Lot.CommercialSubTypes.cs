/*
 * Loads lot-subtype definitions from the Venues XML data into two static lists and looks them up.
 * It also turns a lot's commercial subtype into the category stored in mMetaAutonomyType, and can
 * map that category back to a subtype. ParseLotSubTypes must run before
 * GetCommercialSubTypeDataForLotType can find anything, because it fills sCommnunityTypeData and
 * sResidentialTypeData through ParseLotTypes. UpdateCommercialMetaAutonomyType handles a lot in
 * one of two ways. If the lot has a subtype, it looks the subtype up in a fixed table. If it has
 * none, it infers a category by counting objects on the lot. In both cases it tells
 * RealEstateManager only when the category changed. GetMetaAutonomyType reads the cached result,
 * and GetCommercialLotSubTypeFromMetaAutonomyType turns a category back into a subtype, but the
 * two mappings are not exact inverses.
 */
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Core
{
public partial class Lot
{
    /// <summary>
    /// Searches the commercial list that ParseLotTypes fills, in order, and returns the first entry
    /// whose subtype matches. If the data holds two rows for one subtype, the row parsed earlier
    /// wins. Entries that were marked invisible because a required store item was missing are still
    /// returned. The result is null when no entry matches, which is also the case before
    /// ParseLotSubTypes has filled the list.
    /// </summary>
    public static CommercialSubTypeData GetCommercialSubTypeDataForLotType(CommercialLotSubType lotType)
    {
        // Only the commercial list is searched; residential records are never returned here.
        foreach (CommercialSubTypeData data in sCommnunityTypeData)
        {
            if (data.CommercialLotSubType == lotType)
            {
                return data;
            }
        }
        return null;
    }

    /// <summary>
    /// Reports whether the sim is on this lot now, or is busy with an interaction whose target
    /// belongs to the lot. A null sim gives false. The target test has two forms. The target may
    /// itself be a Lot equal to this lot's LotCurrent, or it may be any object whose own LotCurrent
    /// equals this lot's LotCurrent. A sim with no current interaction, or whose interaction has no
    /// target, counts only if it is already standing on the lot.
    /// </summary>
    public bool IsActorHereOrComingHere(Sim sim)
    {
        if (sim == null)
        {
            return false;
        }
        // Standing on the lot is enough on its own, whatever the sim is doing.
        if (sim.LotCurrent == this)
        {
            return true;
        }
        // Both the interaction and its target are checked before the target is read, so an idle
        // sim falls straight through to false.
        if ((sim.CurrentInteraction != null) && (sim.CurrentInteraction.Target != null))
        {
            IGameObject target = sim.CurrentInteraction.Target;
            if (target != null)
            {
                // The target is typed as IGameObject, so a lot target is found with a cast.
                // Targets that are not lots are matched through their own LotCurrent in the next
                // test.
                Lot targetLot = target as Lot;
                if ((targetLot != null) && (targetLot == LotCurrent))
                {
                    return true;
                }
                // This covers an object placed on the lot, for example a sim walking over to use
                // something there.
                if (target.LotCurrent == LotCurrent)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Reads the Venues XML resource and fills both static subtype lists. The community table is
    /// read before the residential one. A missing table is skipped without error, and the list it
    /// would have filled is left as it was. Rows are appended, and this method does not clear
    /// either list, so it is meant to run once before any lookup.
    /// </summary>
    public static void ParseLotSubTypes()
    {
        XmlDbData data = XmlDbData.ReadData("Venues");
        XmlDbTable table;
        // The table name is looked up exactly as spelled in the data; if no table has that name,
        // no commercial subtypes are loaded.
        if (data.Tables.TryGetValue("CommuntiyTypes", out table))
        {
            ParseLotTypes(table, false);
        }
        // The residential rows go through the same parser, with isResidential switching the record
        // type and the destination list.
        if (data.Tables.TryGetValue("ResidentialTypes", out table))
        {
            ParseLotTypes(table, true);
        }
    }

    /// <summary>
    /// Turns each row of one sheet into a subtype record. A row is kept only when its CodeVersion
    /// reads successfully and that product version is installed. A row whose required store items
    /// are not all present is still kept, but it is marked invisible. isResidential decides three
    /// things: which record type is built, which enum column is read, and which static list
    /// receives the record. A row whose subtype column fails to parse is dropped.
    /// </summary>
    public static void ParseLotTypes(XmlDbTable sheet, bool isResidential)
    {
        foreach (XmlDbRow row in sheet.Rows)
        {
            // flag starts true and becomes false only when a listed store item is missing. It
            // controls only IsVisible, never whether the row is stored.
            bool flag = true;
            ProductVersion codeVersion;
            // Rows whose CodeVersion cannot be read as a ProductVersion are skipped entirely,
            // before any other column is looked at.
            if (row.TryGetEnum("CodeVersion", out codeVersion, ProductVersion.BaseGame))
            {
                string[] strArray = null;
                // The RequiredStoreItems column is split on commas into product names. When no
                // array comes back, the row has no store requirement and flag stays true.
                ParserFunctions.ParseCommaSeparatedString(row["RequiredStoreItems"], out strArray);
                if (strArray != null)
                {
                    bool flag2 = true;
                    // The loop stops at the first name whose product key is not a resource in the
                    // world. For example, with items A,B,C and B missing, only A and B are
                    // checked, and the row is then hidden.
                    foreach (string str in strArray)
                    {
                        // Each name becomes a product resource key, and that key's existence is
                        // what decides visibility.
                        ResourceKey key = GlobalFunctions.CreateProductKey(str, ProductVersion.Undefined);
                        if (!World.ResourceExists(key))
                        {
                            flag2 = false;
                            break;
                        }
                    }
                    if (!flag2)
                    {
                        flag = false;
                    }
                }
                // The store-item check above runs before this install check, so it is done even
                // for rows that are then discarded because their product version is not installed.
                if (GameUtils.IsInstalled(codeVersion))
                {
                    if (isResidential)
                    {
                        // The record is built from the row first, and its subtype field is filled
                        // in by the parse on the next line.
                        ResidentialSubTypeData item = new ResidentialSubTypeData(row);
                        // The record is stored only if the ResidentialLotSubType column parses; if
                        // it fails, the record is dropped.
                        if (ParserFunctions.TryParseEnum<ResidentialLotSubType>(row["ResidentialLotSubType"], out item.ResidentialLotSubType, default(ResidentialLotSubType)))
                        {
                            if (!flag)
                            {
                                item.IsVisible = false;
                            }
                            // Records are appended in sheet order, which is the order the lookups
                            // later scan.
                            sResidentialTypeData.Add(item);
                        }
                    }
                    else
                    {
                        // Same pattern as the residential branch, reading the CommercialLotSubType
                        // column with kInvalid as the fallback value.
                        CommercialSubTypeData data2 = new CommercialSubTypeData(row);
                        if (ParserFunctions.TryParseEnum<CommercialLotSubType>(row["CommercialLotSubType"], out data2.CommercialLotSubType, CommercialLotSubType.kInvalid))
                        {
                            if (!flag)
                            {
                                data2.IsVisible = false;
                            }
                            // These two flags exist only on commercial records. They are set after
                            // the visibility decision, so hidden rows still carry them.
                            data2.AutoPlaceable = row.GetBool("AutoPlaceable");
                            data2.HouseboatValid = row.GetBool("HouseboatValid");
                            // This is the list that GetCommercialSubTypeDataForLotType searches.
                            sCommnunityTypeData.Add(data2);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Recomputes mMetaAutonomyType for this lot. With no subtype (kInvalid), the category is
    /// inferred from object counts. Otherwise it comes from the fixed switch table below.
    /// RealEstateManager is notified only when the result differs from the value held before the
    /// call.
    /// </summary>
    private void UpdateCommercialMetaAutonomyType()
    {
        // The previous value is saved here for the change check at the end. It has to be taken
        // before any branch writes the field.
        MetaAutonomyType metaAutonomyType = this.mMetaAutonomyType;
        if (mCommercialSubType == CommercialLotSubType.kInvalid)
        {
            // The park object count feeds both the fishing test and the park test, so it is
            // counted once up front.
            uint num = CountObjects<IParkObject>();
            // This is the starting value, and it is kept when none of the count tests below match.
            this.mMetaAutonomyType = MetaAutonomyType.MiscellaneousExpectingPeople;
            // The tests run in priority order and the first match wins. A lot that reaches both
            // the graveyard and gym thresholds becomes Graveyard. The graveyard test passes on
            // either enough graveyard objects or enough mausoleums; the two counts are not added
            // together.
            if ((CountObjects<IGraveyardObject>() >= kNumGraveyardObjectsToConstituteAGraveyard) || (CountObjects<IMausoleum>() >= kNumMausoleumsToConstituteAGraveyard))
            {
                this.mMetaAutonomyType = MetaAutonomyType.Graveyard;
            }
            else if (CountObjects<IGymObject>() >= kNumGymObjectsToConstituteAGym)
            {
                // A gym is recognised only when no graveyard test passed first.
                mMetaAutonomyType = MetaAutonomyType.Gym;
            }
            else if (CountObjects<Bookshelf>() >= kNumBookshelfsToConstituteALibrary)
            {
                mMetaAutonomyType = MetaAutonomyType.Library;
            }
            else if ((CountObjects<IPainting>() + CountObjects<ISculpture>()) >= kNumArtObjectsToConstituteAnArtGallery)
            {
                // Paintings and sculptures are added together, so a lot with half the threshold in
                // each still counts as an art gallery.
                mMetaAutonomyType = MetaAutonomyType.ArtGallery;
            }
            else if (GetSwimmingPoolCount() >= kNumPoolsToConstituteASwimmingPool)
            {
                // The pool test uses GetSwimmingPoolCount rather than an object count.
                mMetaAutonomyType = MetaAutonomyType.Pool;
            }
            else if (CountObjects<IBeachObject>() >= kNumBeachObjectsToConstituteABeach)
            {
                mMetaAutonomyType = MetaAutonomyType.BeachVenue;
            }
            else if ((num < kNumParkObjectsToConstituteAPark) && (CountObjects<FishingSpot>() >= kNumFishingSpotsToConstituteAFishingVenue))
            {
                // Fishing applies only below the park threshold. A lot with enough fishing spots
                // and also enough park objects skips this branch and is judged as a park instead.
                mMetaAutonomyType = MetaAutonomyType.FishingVenue;
            }
            else if ((num >= kNumParkObjectsToConstituteAPark) && (CountObjects<RabbitHole>() == 0))
            {
                // A park needs at least the park threshold and no RabbitHole at all. A park-sized
                // lot that has a RabbitHole falls through to the final test. The split between big
                // and small is checked only after the lower park threshold has been met, so
                // anything at or above kNumParkObjectsForBigPark is a BigPark.
                if (num >= kNumParkObjectsForBigPark)
                {
                    mMetaAutonomyType = MetaAutonomyType.BigPark;
                }
                else
                {
                    mMetaAutonomyType = MetaAutonomyType.SmallPark;
                }
            }
            else if (((((CountObjects<ISchoolRabbitHole>() > 0) || (CountObjects<IPoliceStation>() > 0)) || ((CountObjects<IBusinessRabbitHole>() > 0) || (CountObjects<ICriminalRabbitHole>() > 0))) || (CountObjects<IScienceLab>() > 0)) || (CountObjects<IMilitaryBase>() > 0))
            {
                // Any one of these building kinds is enough to mark the lot MiscellaneousEmpty.
                // With none of them, the starting value MiscellaneousExpectingPeople stays.
                this.mMetaAutonomyType = MetaAutonomyType.MiscellaneousEmpty;
            }
        }
        else
        {
            // Assigned subtypes map either one-to-one or several-to-one onto categories.
            switch (mCommercialSubType)
            {
                case CommercialLotSubType.kR_Salon:
                // Two subtypes share this case. The reverse mapping returns kR_Salon for Salon, so
                // a lot typed kRE_RestaurantBakery comes back with a different subtype.
                case CommercialLotSubType.kRE_RestaurantBakery:
                    this.mMetaAutonomyType = MetaAutonomyType.Salon;
                    break;

                case CommercialLotSubType.kR_ConsignmentStore:
                // Same sharing as above: ConsignmentStore maps back only to kR_ConsignmentStore.
                case CommercialLotSubType.kRE_RestaurantFranchiseC:
                    this.mMetaAutonomyType = MetaAutonomyType.ConsignmentStore;
                    break;

                case CommercialLotSubType.kR_Laundromat:
                    this.mMetaAutonomyType = MetaAutonomyType.Laundromat;
                    break;

                case CommercialLotSubType.kRM_Market_Showplace:
                    this.mMetaAutonomyType = MetaAutonomyType.Market;
                    break;

                case CommercialLotSubType.kRM_Leisure_Nectary:
                    this.mMetaAutonomyType = MetaAutonomyType.Nectary;
                    break;

                case CommercialLotSubType.kRM_Leisure_ChineseGarden:
                    this.mMetaAutonomyType = MetaAutonomyType.ChineseGarden;
                    break;

                case CommercialLotSubType.kRM_Leisure_Dojo:
                    this.mMetaAutonomyType = MetaAutonomyType.Dojo;
                    break;

                case CommercialLotSubType.kRM_Leisure_Park_Small:
                    this.mMetaAutonomyType = MetaAutonomyType.SmallPark;
                    break;

                case CommercialLotSubType.kRM_Leisure_Park_Large:
                    this.mMetaAutonomyType = MetaAutonomyType.BigPark;
                    break;

                case CommercialLotSubType.kRM_Leisure_Graveyard:
                    this.mMetaAutonomyType = MetaAutonomyType.Graveyard;
                    break;

                case CommercialLotSubType.kRM_Leisure_Pool:
                    this.mMetaAutonomyType = MetaAutonomyType.Pool;
                    break;

                case CommercialLotSubType.kRM_Studious_Library:
                    this.mMetaAutonomyType = MetaAutonomyType.Library;
                    break;

                case CommercialLotSubType.kRM_Studious_Gym:
                    this.mMetaAutonomyType = MetaAutonomyType.Gym;
                    break;

                case CommercialLotSubType.kRM_Studious_ArtGallery:
                    this.mMetaAutonomyType = MetaAutonomyType.ArtGallery;
                    break;

                case CommercialLotSubType.kRM_Studious_FishingVenue:
                    this.mMetaAutonomyType = MetaAutonomyType.FishingVenue;
                    break;

                case CommercialLotSubType.kRM_Studious_BeachVenue:
                    this.mMetaAutonomyType = MetaAutonomyType.BeachVenue;
                    break;

                // kRM_Unused_0, kRM_Unused_3, kRM_Unused_4 and the two pet subtypes further down
                // all become MiscellaneousEmpty, and the reverse mapping returns only kRM_Unused_0
                // for that category.
                case CommercialLotSubType.kRM_Unused_0:
                    this.mMetaAutonomyType = MetaAutonomyType.MiscellaneousEmpty;
                    break;

                case CommercialLotSubType.kRM_Unused_2:
                    // MarketSmall is reached only through this subtype, and it maps back to it, so
                    // this pair round-trips.
                    this.mMetaAutonomyType = MetaAutonomyType.MarketSmall;
                    break;

                case CommercialLotSubType.kRM_Unused_3:
                case CommercialLotSubType.kRM_Unused_4:
                    this.mMetaAutonomyType = MetaAutonomyType.MiscellaneousEmpty;
                    break;

                case CommercialLotSubType.kRM_Unique_1:
                    this.mMetaAutonomyType = MetaAutonomyType.BaseCamp;
                    break;

                case CommercialLotSubType.kS_Security_ReactionStation:
                // A restaurant subtype sharing a category again; FireStation maps back only to
                // kS_Security_ReactionStation.
                case CommercialLotSubType.kRE_RestaurantExpansion:
                    this.mMetaAutonomyType = MetaAutonomyType.FireStation;
                    break;

                case CommercialLotSubType.kS_Junkyard:
                // Junkyard maps back only to kS_Junkyard, not to the restaurant subtype grouped
                // with it here.
                case CommercialLotSubType.kRE_RestaurantFranchiseD:
                    this.mMetaAutonomyType = MetaAutonomyType.Junkyard;
                    break;

                case CommercialLotSubType.kS_JunkyardNoVisitors:
                    this.mMetaAutonomyType = MetaAutonomyType.JunkyardNoVisitors;
                    break;

                case CommercialLotSubType.kS_PopGoodHangoutGeneric:
                    this.mMetaAutonomyType = MetaAutonomyType.Hangout;
                    break;

                case CommercialLotSubType.kS_PopGoodDiveBarCriminal:
                // DiveBarCriminal maps back only to kS_PopGoodDiveBarCriminal.
                case CommercialLotSubType.kRE_RestaurantFranchiseB:
                    this.mMetaAutonomyType = MetaAutonomyType.DiveBarCriminal;
                    break;

                case CommercialLotSubType.kS_PopGoodDiveBarIrish:
                    this.mMetaAutonomyType = MetaAutonomyType.DiveBarIrish;
                    break;

                case CommercialLotSubType.kS_PopGoodDiveBarSports:
                    this.mMetaAutonomyType = MetaAutonomyType.DiveBarSports;
                    break;

                case CommercialLotSubType.kS_PopGoodBarCocktailLoungeAsian:
                    this.mMetaAutonomyType = MetaAutonomyType.CocktailLoungeAsian;
                    break;

                case CommercialLotSubType.kS_PopGoodBarCocktailLoungeCelebrity:
                    this.mMetaAutonomyType = MetaAutonomyType.CocktailLoungeCelebrity;
                    break;

                case CommercialLotSubType.kS_PopGoodBarCocktailLoungeVampire:
                    this.mMetaAutonomyType = MetaAutonomyType.CocktailLoungeVampire;
                    break;

                case CommercialLotSubType.kS_PopGoodNightclubRave:
                    this.mMetaAutonomyType = MetaAutonomyType.DanceClubRave;
                    break;

                case CommercialLotSubType.kS_PopGoodNightclubLiveMusic:
                    this.mMetaAutonomyType = MetaAutonomyType.DanceClubLiveMusic;
                    break;

                case CommercialLotSubType.kS_PopGoodNightclubPool:
                    this.mMetaAutonomyType = MetaAutonomyType.DanceClubPool;
                    break;

                case CommercialLotSubType.kS_PopGoodLeisureEquestrianCenter:
                    this.mMetaAutonomyType = MetaAutonomyType.HorseRanch;
                    break;

                case CommercialLotSubType.kS_PopGoodLeisureDogPark:
                    this.mMetaAutonomyType = MetaAutonomyType.DogPark;
                    break;

                case CommercialLotSubType.kS_PopGoodLeisureCatJungle:
                    this.mMetaAutonomyType = MetaAutonomyType.CatJungle;
                    break;

                case CommercialLotSubType.kS_PopGoodLeisurePetStore:
                    this.mMetaAutonomyType = MetaAutonomyType.PetStore;
                    break;

                case CommercialLotSubType.kS_PopGoodLeisurePetAgility:
                // Both pet subtypes become MiscellaneousEmpty. Meanwhile the reverse mapping sends
                // EquestrianCenter to kS_PopGoodLeisurePetAgility, so this pair does not mirror.
                case CommercialLotSubType.kS_PopGoodLeisurePetDaycare:
                    this.mMetaAutonomyType = MetaAutonomyType.MiscellaneousEmpty;
                    break;

                case CommercialLotSubType.kRE_RestaurantBistro:
                    this.mMetaAutonomyType = MetaAutonomyType.Bistro;
                    break;

                case CommercialLotSubType.kRE_RestaurantPerformanceClub:
                    this.mMetaAutonomyType = MetaAutonomyType.PerformanceClub;
                    break;

                case CommercialLotSubType.kRE_RestaurantPrivatedRoom:
                    this.mMetaAutonomyType = MetaAutonomyType.PrivateVenue;
                    break;

                case CommercialLotSubType.kRE_RestaurantWithStage:
                    this.mMetaAutonomyType = MetaAutonomyType.BigShow;
                    break;

                case CommercialLotSubType.kR_WitchConsignmentStore:
                    this.mMetaAutonomyType = MetaAutonomyType.PotionShopConsignmentStore;
                    break;

                case CommercialLotSubType.kR_WitchWerewolvesOnlyBar:
                    this.mMetaAutonomyType = MetaAutonomyType.WerewolfBar;
                    break;

                case CommercialLotSubType.kRM_Landscape_Deathcare:
                    this.mMetaAutonomyType = MetaAutonomyType.Mausoleum;
                    break;

                case CommercialLotSubType.kRM_Landscape_ScientificGardens:
                    this.mMetaAutonomyType = MetaAutonomyType.Arboretum;
                    break;

                case CommercialLotSubType.kRM_Landscape_Caravan:
                    this.mMetaAutonomyType = MetaAutonomyType.GypsyCaravan;
                    break;

                case CommercialLotSubType.kRM_Landscape_VaultOfAntiquity:
                    this.mMetaAutonomyType = MetaAutonomyType.VaultOfAntiquity;
                    break;

                case CommercialLotSubType.kRM_Landscape_Festival:
                    this.mMetaAutonomyType = MetaAutonomyType.FestivalLot;
                    break;

                case CommercialLotSubType.kSU_StudiousUnderoccupiedSpacesDormitory:
                    this.mMetaAutonomyType = MetaAutonomyType.Dormitory;
                    break;

                case CommercialLotSubType.kSU_StudiousUnderoccupiedSpacesFrat:
                    this.mMetaAutonomyType = MetaAutonomyType.Fraternity;
                    break;

                case CommercialLotSubType.kSU_StudiousUnderoccupiedSpacesSorority:
                    this.mMetaAutonomyType = MetaAutonomyType.Sorority;
                    break;

                case CommercialLotSubType.kSU_StudiousUnderoccupiedSpacesStudentUnion:
                    this.mMetaAutonomyType = MetaAutonomyType.StudentUnion;
                    break;

                case CommercialLotSubType.kSU_StudiousUnderoccupiedSpacesHangout:
                    this.mMetaAutonomyType = MetaAutonomyType.RebelHangout;
                    break;

                case CommercialLotSubType.kSU_StudiousUnderoccupiedSpacesBeanBags:
                    this.mMetaAutonomyType = MetaAutonomyType.UniversityHangout;
                    break;

                case CommercialLotSubType.kSU_StudiousUnderoccupiedSpacesNerdFridge:
                    this.mMetaAutonomyType = MetaAutonomyType.NerdShop;
                    break;

                case CommercialLotSubType.kSU_StudiousUnderoccupiedSpacesArcade:
                    this.mMetaAutonomyType = MetaAutonomyType.Arcade;
                    break;

                case CommercialLotSubType.kSU_StudiousUnderoccupiedSpacesCoffeeHouse:
                    this.mMetaAutonomyType = MetaAutonomyType.CoffeeShop;
                    break;

                case CommercialLotSubType.kSU_StudiousUnderoccupiedSpacesScience:
                    this.mMetaAutonomyType = MetaAutonomyType.GroupSciencePark;
                    break;

                case CommercialLotSubType.kS_PopGoodResort:
                    this.mMetaAutonomyType = MetaAutonomyType.Resort;
                    break;

                case CommercialLotSubType.kS_PopGoodDiving:
                    this.mMetaAutonomyType = MetaAutonomyType.Diving;
                    break;

                case CommercialLotSubType.kS_PopGoodPort:
                    this.mMetaAutonomyType = MetaAutonomyType.Port;
                    break;

                case CommercialLotSubType.kFT_BaseCamp_Mid:
                    this.mMetaAutonomyType = MetaAutonomyType.BaseCampFuture;
                    break;

                case CommercialLotSubType.kFT_Bot_Emporium:
                    this.mMetaAutonomyType = MetaAutonomyType.BotEmporium;
                    break;

                case CommercialLotSubType.kFT_Community:
                    this.mMetaAutonomyType = MetaAutonomyType.CommunityLivingCenter;
                    break;

                case CommercialLotSubType.kFT_Cafeteria:
                    this.mMetaAutonomyType = MetaAutonomyType.Cafeteria;
                    break;

                case CommercialLotSubType.kFT_GalleryShop:
                    this.mMetaAutonomyType = MetaAutonomyType.GalleryShop;
                    break;

                case CommercialLotSubType.kFT_Recreation:
                    this.mMetaAutonomyType = MetaAutonomyType.RecreationPark;
                    break;

                case CommercialLotSubType.kFT_Wasteland:
                    this.mMetaAutonomyType = MetaAutonomyType.Wasteland;
                    break;

                case CommercialLotSubType.kFT_Nightclub:
                    this.mMetaAutonomyType = MetaAutonomyType.FutureBar;
                    break;

                case CommercialLotSubType.kFT_ServoBotArena:
                    this.mMetaAutonomyType = MetaAutonomyType.ServoBotArena;
                    break;

                case CommercialLotSubType.kFT_StellarObservatory:
                    this.mMetaAutonomyType = MetaAutonomyType.StellarObservatory;
                    break;

                case CommercialLotSubType.kFT_DerelictBeach:
                    this.mMetaAutonomyType = MetaAutonomyType.DerelictFutureBeach;
                    break;

                // Any subtype without a case here gets the same category as a kInvalid lot whose
                // object counts matched nothing.
                default:
                    this.mMetaAutonomyType = MetaAutonomyType.MiscellaneousExpectingPeople;
                    break;
            }
        }
        // The notification fires only on an actual change, so repeated calls with nothing altered
        // never reach RealEstateManager.
        if (mMetaAutonomyType != metaAutonomyType)
        {
            RealEstateManager.OnLotUpdateType(this);
        }
    }

    /// <summary>
    /// Returns the stored category without recomputing it. In this file, only
    /// UpdateCommercialMetaAutonomyType writes that field.
    /// </summary>
    public MetaAutonomyType GetMetaAutonomyType
    {
        get
        {
            return mMetaAutonomyType;
        }
    }

    /// <summary>
    /// Instance shortcut that applies the static mapping to this lot's stored category.
    /// </summary>
    private CommercialLotSubType GetCommercialLotSubTypeFromMetaAutonomyType()
    {
        return GetCommercialLotSubTypeFromMetaAutonomyType(mMetaAutonomyType);
    }

    /// <summary>
    /// Reverses the switch in UpdateCommercialMetaAutonomyType for categories that have one
    /// canonical subtype. Where several subtypes share a category, the non-restaurant one is
    /// returned. Categories with no case here give kInvalid. For example, a kInvalid lot whose
    /// counts matched nothing holds MiscellaneousExpectingPeople, which maps back to kInvalid.
    /// </summary>
    public static CommercialLotSubType GetCommercialLotSubTypeFromMetaAutonomyType(MetaAutonomyType type)
    {
        switch (type)
        {
            // Categories that object counting can infer, such as BigPark and SmallPark, map to
            // kRM_ subtypes. This lets a lot classified by its objects be given an explicit
            // subtype.
            case MetaAutonomyType.BigPark:
                return CommercialLotSubType.kRM_Leisure_Park_Large;

            case MetaAutonomyType.SmallPark:
                return CommercialLotSubType.kRM_Leisure_Park_Small;

            case MetaAutonomyType.Pool:
                return CommercialLotSubType.kRM_Leisure_Pool;

            case MetaAutonomyType.Graveyard:
                return CommercialLotSubType.kRM_Leisure_Graveyard;

            case MetaAutonomyType.Library:
                return CommercialLotSubType.kRM_Studious_Library;

            case MetaAutonomyType.Gym:
                return CommercialLotSubType.kRM_Studious_Gym;

            case MetaAutonomyType.ArtGallery:
                return CommercialLotSubType.kRM_Studious_ArtGallery;

            case MetaAutonomyType.FishingVenue:
                return CommercialLotSubType.kRM_Studious_FishingVenue;

            case MetaAutonomyType.BeachVenue:
                return CommercialLotSubType.kRM_Studious_BeachVenue;

            case MetaAutonomyType.Dojo:
                return CommercialLotSubType.kRM_Leisure_Dojo;

            case MetaAutonomyType.Market:
                return CommercialLotSubType.kRM_Market_Showplace;

            case MetaAutonomyType.ChineseGarden:
                return CommercialLotSubType.kRM_Leisure_ChineseGarden;

            case MetaAutonomyType.Nectary:
                return CommercialLotSubType.kRM_Leisure_Nectary;

            case MetaAutonomyType.MarketSmall:
                return CommercialLotSubType.kRM_Unused_2;

            case MetaAutonomyType.BaseCamp:
                return CommercialLotSubType.kRM_Unique_1;

            case MetaAutonomyType.ConsignmentStore:
                return CommercialLotSubType.kR_ConsignmentStore;

            case MetaAutonomyType.Laundromat:
                return CommercialLotSubType.kR_Laundromat;

            case MetaAutonomyType.Salon:
                return CommercialLotSubType.kR_Salon;

            case MetaAutonomyType.FireStation:
                return CommercialLotSubType.kS_Security_ReactionStation;

            case MetaAutonomyType.Junkyard:
                return CommercialLotSubType.kS_Junkyard;

            case MetaAutonomyType.JunkyardNoVisitors:
                return CommercialLotSubType.kS_JunkyardNoVisitors;

            case MetaAutonomyType.Hangout:
                return CommercialLotSubType.kS_PopGoodHangoutGeneric;

            case MetaAutonomyType.DiveBarCriminal:
                return CommercialLotSubType.kS_PopGoodDiveBarCriminal;

            case MetaAutonomyType.DiveBarIrish:
                return CommercialLotSubType.kS_PopGoodDiveBarIrish;

            case MetaAutonomyType.DiveBarSports:
                return CommercialLotSubType.kS_PopGoodDiveBarSports;

            case MetaAutonomyType.CocktailLoungeAsian:
                return CommercialLotSubType.kS_PopGoodBarCocktailLoungeAsian;

            case MetaAutonomyType.CocktailLoungeCelebrity:
                return CommercialLotSubType.kS_PopGoodBarCocktailLoungeCelebrity;

            case MetaAutonomyType.CocktailLoungeVampire:
                return CommercialLotSubType.kS_PopGoodBarCocktailLoungeVampire;

            case MetaAutonomyType.DanceClubLiveMusic:
                return CommercialLotSubType.kS_PopGoodNightclubLiveMusic;

            case MetaAutonomyType.DanceClubPool:
                return CommercialLotSubType.kS_PopGoodNightclubPool;

            case MetaAutonomyType.DanceClubRave:
                return CommercialLotSubType.kS_PopGoodNightclubRave;

            case MetaAutonomyType.HorseRanch:
                return CommercialLotSubType.kS_PopGoodLeisureEquestrianCenter;

            case MetaAutonomyType.DogPark:
                return CommercialLotSubType.kS_PopGoodLeisureDogPark;

            case MetaAutonomyType.CatJungle:
                return CommercialLotSubType.kS_PopGoodLeisureCatJungle;

            case MetaAutonomyType.PetStore:
                return CommercialLotSubType.kS_PopGoodLeisurePetStore;

            // EquestrianCenter is not produced by the forward switch, which uses HorseRanch for
            // the equestrian subtype. So this pairing only ever runs for a category set somewhere
            // else.
            case MetaAutonomyType.EquestrianCenter:
                return CommercialLotSubType.kS_PopGoodLeisurePetAgility;

            case MetaAutonomyType.FestivalLot:
                return CommercialLotSubType.kRM_Landscape_Festival;

            case MetaAutonomyType.MiscellaneousEmpty:
                // MiscellaneousEmpty can come from several subtypes or from the rabbit-hole test,
                // yet it always maps to kRM_Unused_0. A lot inferred this way therefore gets back
                // a subtype it was never assigned.
                return CommercialLotSubType.kRM_Unused_0;

            case MetaAutonomyType.Bistro:
                return CommercialLotSubType.kRE_RestaurantBistro;

            case MetaAutonomyType.PerformanceClub:
                return CommercialLotSubType.kRE_RestaurantPerformanceClub;

            case MetaAutonomyType.PrivateVenue:
                return CommercialLotSubType.kRE_RestaurantPrivatedRoom;

            case MetaAutonomyType.BigShow:
                return CommercialLotSubType.kRE_RestaurantWithStage;

            case MetaAutonomyType.PotionShopConsignmentStore:
                return CommercialLotSubType.kR_WitchConsignmentStore;

            case MetaAutonomyType.WerewolfBar:
                return CommercialLotSubType.kR_WitchWerewolvesOnlyBar;

            case MetaAutonomyType.Mausoleum:
                return CommercialLotSubType.kRM_Landscape_Deathcare;

            case MetaAutonomyType.Arboretum:
                return CommercialLotSubType.kRM_Landscape_ScientificGardens;

            case MetaAutonomyType.GypsyCaravan:
                return CommercialLotSubType.kRM_Landscape_Caravan;

            case MetaAutonomyType.VaultOfAntiquity:
                return CommercialLotSubType.kRM_Landscape_VaultOfAntiquity;

            case MetaAutonomyType.Dormitory:
                return CommercialLotSubType.kSU_StudiousUnderoccupiedSpacesDormitory;

            case MetaAutonomyType.Fraternity:
                return CommercialLotSubType.kSU_StudiousUnderoccupiedSpacesFrat;

            case MetaAutonomyType.Sorority:
                return CommercialLotSubType.kSU_StudiousUnderoccupiedSpacesSorority;

            case MetaAutonomyType.StudentUnion:
                return CommercialLotSubType.kSU_StudiousUnderoccupiedSpacesStudentUnion;

            case MetaAutonomyType.RebelHangout:
                return CommercialLotSubType.kSU_StudiousUnderoccupiedSpacesHangout;

            case MetaAutonomyType.UniversityHangout:
                return CommercialLotSubType.kSU_StudiousUnderoccupiedSpacesBeanBags;

            case MetaAutonomyType.NerdShop:
                return CommercialLotSubType.kSU_StudiousUnderoccupiedSpacesNerdFridge;

            case MetaAutonomyType.Arcade:
                return CommercialLotSubType.kSU_StudiousUnderoccupiedSpacesArcade;

            case MetaAutonomyType.CoffeeShop:
                return CommercialLotSubType.kSU_StudiousUnderoccupiedSpacesCoffeeHouse;

            case MetaAutonomyType.GroupSciencePark:
                return CommercialLotSubType.kSU_StudiousUnderoccupiedSpacesScience;

            case MetaAutonomyType.Resort:
                return CommercialLotSubType.kS_PopGoodResort;

            case MetaAutonomyType.Diving:
                return CommercialLotSubType.kS_PopGoodDiving;

            case MetaAutonomyType.Port:
                return CommercialLotSubType.kS_PopGoodPort;

            case MetaAutonomyType.BaseCampFuture:
                return CommercialLotSubType.kFT_BaseCamp_Mid;

            case MetaAutonomyType.BotEmporium:
                return CommercialLotSubType.kFT_Bot_Emporium;

            case MetaAutonomyType.CommunityLivingCenter:
                return CommercialLotSubType.kFT_Community;

            case MetaAutonomyType.Cafeteria:
                return CommercialLotSubType.kFT_Cafeteria;

            case MetaAutonomyType.GalleryShop:
                return CommercialLotSubType.kFT_GalleryShop;

            case MetaAutonomyType.RecreationPark:
                return CommercialLotSubType.kFT_Recreation;

            case MetaAutonomyType.Wasteland:
                return CommercialLotSubType.kFT_Wasteland;

            case MetaAutonomyType.FutureBar:
                return CommercialLotSubType.kFT_Nightclub;

            case MetaAutonomyType.ServoBotArena:
                return CommercialLotSubType.kFT_ServoBotArena;

            case MetaAutonomyType.StellarObservatory:
                return CommercialLotSubType.kFT_StellarObservatory;

            case MetaAutonomyType.DerelictFutureBeach:
                return CommercialLotSubType.kFT_DerelictBeach;
        }
        // This is the fallback for every category without a case, so callers must be ready for
        // kInvalid.
        return CommercialLotSubType.kInvalid;
    }
}
}
