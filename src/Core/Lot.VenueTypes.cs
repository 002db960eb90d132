/*
 * Classifies a lot by its meta-autonomy type and exposes per-lot data that autonomy, socializing
 * and the UI read. The mMetaAutonomyType field drives three parallel switches: a debug label, the
 * conversation topics rebuilt into mActiveTopics, and the MetaAutonomyVenueType that also keys the
 * localized venue name. The counting members combine the lot's ReferenceList, which holds sims
 * heading here, with mSims to estimate crowd size and celebrity presence. The rest are accessors
 * over lot geometry, ownership, virtual residential slots and display-level info; the last two
 * refresh that level info on every read.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.ObjectComponents;
using Sims3.UI;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Objects.Miscellaneous;

namespace Sims3.Gameplay.Core
{
    public partial class Lot : GameObject, IMetaObject, ICanHaveInvalidObjectId, ISupportMapTags, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
    {
        /// <summary>
        /// Builds a readable label by putting a fixed venue word in front of ToString(), so a Pool
        /// lot gives "Pool " followed by the lot's own string. The dive bar, cocktail lounge and
        /// dance club variants each collapse to one shared label. Residential has its own case
        /// here, though GetMetaAutonomyVenueType has none for it. Any type not listed, including
        /// values added to the enum later, falls through to "Undefined".
        /// </summary>
        public string MetaObjectString()
        {
            switch (mMetaAutonomyType)
            {
                case MetaAutonomyType.Residential:
                    return "Residential " + ToString();
                case MetaAutonomyType.Graveyard:
                    return "Graveyard " + ToString();
                case MetaAutonomyType.MiscellaneousExpectingPeople:
                    return "Misc With People " + ToString();
                case MetaAutonomyType.MiscellaneousEmpty:
                    return "Misc Empty " + ToString();
                case MetaAutonomyType.BigPark:
                    return "Big Park " + ToString();
                case MetaAutonomyType.SmallPark:
                    return "Small Park " + ToString();
                case MetaAutonomyType.ArtGallery:
                    return "Art Gallery " + ToString();
                case MetaAutonomyType.Pool:
                    return "Pool " + ToString();
                case MetaAutonomyType.Library:
                    return "Library " + ToString();
                case MetaAutonomyType.Gym:
                    return "Gym " + ToString();
                case MetaAutonomyType.BeachVenue:
                    return "Beach " + ToString();
                case MetaAutonomyType.FishingVenue:
                    return "Fishing Venue " + ToString();
                case MetaAutonomyType.Dojo:
                    return "Dojo Venue " + ToString();
                case MetaAutonomyType.Market:
                    return "Market Venue " + ToString();
                case MetaAutonomyType.ChineseGarden:
                    return "Chinese Garden Venue " + ToString();
                case MetaAutonomyType.Nectary:
                    return "Nectary Venue " + ToString();
                case MetaAutonomyType.MarketSmall:
                    return "Market Small " + ToString();
                case MetaAutonomyType.BaseCamp:
                    return "Base Camp " + ToString();
                case MetaAutonomyType.ConsignmentStore:
                    return "Consignment Store " + ToString();
                case MetaAutonomyType.Laundromat:
                    return "Laundromat " + ToString();
                case MetaAutonomyType.Salon:
                    return "Salon " + ToString();
                case MetaAutonomyType.FireStation:
                    return "FireStation " + ToString();
                case MetaAutonomyType.Junkyard:
                    return "Junkyard " + ToString();
                case MetaAutonomyType.JunkyardNoVisitors:
                    return "Junkyard (no visitors) " + ToString();
                case MetaAutonomyType.Hangout:
                    return "Hangout " + ToString();
                case MetaAutonomyType.DiveBarSports:
                case MetaAutonomyType.DiveBarIrish:
                case MetaAutonomyType.DiveBarCriminal:
                    return "Dive Bar " + ToString();
                case MetaAutonomyType.CocktailLoungeAsian:
                case MetaAutonomyType.CocktailLoungeVampire:
                case MetaAutonomyType.CocktailLoungeCelebrity:
                    return "Cocktail Lounge " + ToString();
                case MetaAutonomyType.DanceClubRave:
                case MetaAutonomyType.DanceClubPool:
                case MetaAutonomyType.DanceClubLiveMusic:
                    return "Dance Club " + ToString();
                case MetaAutonomyType.HorseRanch:
                    return "Horse Ranch " + ToString();
                case MetaAutonomyType.DogPark:
                    return "Dog Park " + ToString();
                case MetaAutonomyType.CatJungle:
                    return "Cat Jungle " + ToString();
                case MetaAutonomyType.PetStore:
                    return "Pet Store " + ToString();
                case MetaAutonomyType.EquestrianCenter:
                    return "Equestrian Center " + ToString();
                case MetaAutonomyType.Bistro:
                    return "Bistro" + ToString();
                case MetaAutonomyType.PerformanceClub:
                    return "Performance Club" + ToString();
                case MetaAutonomyType.PrivateVenue:
                    return "Private Club" + ToString();
                case MetaAutonomyType.BigShow:
                    return "BigShow" + ToString();
                case MetaAutonomyType.PotionShopConsignmentStore:
                    return "Potion Shop Consignment Store " + ToString();
                case MetaAutonomyType.WerewolfBar:
                    return "Werewolf Bar " + ToString();
                case MetaAutonomyType.Mausoleum:
                    return "Mausoleum " + ToString();
                case MetaAutonomyType.Arboretum:
                    return "Arboretum " + ToString();
                case MetaAutonomyType.GypsyCaravan:
                    return "Gypsy Caravan " + ToString();
                case MetaAutonomyType.VaultOfAntiquity:
                    return "Vault Of Antiquity " + ToString();
                case MetaAutonomyType.FestivalLot:
                    return "Festival Lot " + ToString();
                case MetaAutonomyType.Dormitory:
                    return "Dormitory " + ToString();
                case MetaAutonomyType.Fraternity:
                    return "Fraternity " + ToString();
                case MetaAutonomyType.Sorority:
                    return "Sorority " + ToString();
                case MetaAutonomyType.StudentUnion:
                    return "Student Union " + ToString();
                case MetaAutonomyType.RebelHangout:
                    return "Rebel Hangout " + ToString();
                case MetaAutonomyType.UniversityHangout:
                    return "University Hangout " + ToString();
                case MetaAutonomyType.NerdShop:
                    return "Nerd Shop " + ToString();
                case MetaAutonomyType.Arcade:
                    return "Arcade " + ToString();
                case MetaAutonomyType.CoffeeShop:
                    return "Coffee Shop " + ToString();
                case MetaAutonomyType.GroupSciencePark:
                    return "Group Science Park " + ToString();
                case MetaAutonomyType.Resort:
                    return "Resort " + ToString();
                case MetaAutonomyType.Diving:
                    return "Diving " + ToString();
                case MetaAutonomyType.Port:
                    return "Port " + ToString();
                case MetaAutonomyType.BaseCampFuture:
                    return "Base Camp Future " + ToString();
                case MetaAutonomyType.BotEmporium:
                    return "Bot Emporium " + ToString();
                case MetaAutonomyType.CommunityLivingCenter:
                    return "Community Living Center " + ToString();
                case MetaAutonomyType.Cafeteria:
                    return "Cafeteria " + ToString();
                case MetaAutonomyType.GalleryShop:
                    return "GalleryShop " + ToString();
                case MetaAutonomyType.RecreationPark:
                    return "RecreationPark " + ToString();
                case MetaAutonomyType.Wasteland:
                    return "Wasteland " + ToString();
                case MetaAutonomyType.FutureBar:
                    return "FutureBar " + ToString();
                case MetaAutonomyType.ServoBotArena:
                    return "Servo Bot Arena " + ToString();
                case MetaAutonomyType.DerelictFutureBeach:
                    return "Derelict Beach " + ToString();
                default:
                    return "Undefined " + ToString();
            }
        }

        /// <summary>
        /// Returns the mActiveTopics field itself rather than a copy. Its contents are whatever
        /// UpdateActiveTopics last built, and they are empty until that method has run.
        /// </summary>
        public IEnumerable<ActiveTopic> GetActiveTopics()
        {
            return mActiveTopics;
        }

        /// <summary>
        /// Rebuilds the topic list from scratch in two stages. First it adds at most one venue
        /// topic, chosen by whether the lot is a park or else by mMetaAutonomyType. Then it adds
        /// one topic from each rabbit hole on the lot that supplies one. A venue type with no case
        /// in the switch gets no venue topic, so its list holds only rabbit-hole topics and may be
        /// empty.
        /// </summary>
        private void UpdateActiveTopics()
        {
            // Clearing first keeps repeated calls from piling up duplicate topics from earlier
            // runs.
            mActiveTopics.Clear();
            // The park check comes before the type switch, so a park lot gets only "Visiting Park"
            // from this stage, whatever its meta-autonomy type.
            if (IsPark)
            {
                mActiveTopics.Add(new ActiveTopic("Visiting Park"));
            }
            else
            {
                // Sub-variants share one topic: all three dive bar types add "Visiting Dive Bar",
                // and the dance club and cocktail lounge variants are grouped the same way.
                switch (mMetaAutonomyType)
                {
                    case MetaAutonomyType.Graveyard:
                        mActiveTopics.Add(new ActiveTopic("Visiting Graveyard"));
                        break;
                    case MetaAutonomyType.ArtGallery:
                        mActiveTopics.Add(new ActiveTopic("Artistic Trait"));
                        break;
                    case MetaAutonomyType.Pool:
                        mActiveTopics.Add(new ActiveTopic("Visiting Pool"));
                        break;
                    case MetaAutonomyType.Library:
                        mActiveTopics.Add(new ActiveTopic("Visiting Library"));
                        break;
                    case MetaAutonomyType.Market:
                        mActiveTopics.Add(new ActiveTopic("Visiting Market"));
                        break;
                    case MetaAutonomyType.FishingVenue:
                        mActiveTopics.Add(new ActiveTopic("Acquired Fishing Skill"));
                        break;
                    case MetaAutonomyType.BeachVenue:
                        mActiveTopics.Add(new ActiveTopic("Outdoors"));
                        break;
                    case MetaAutonomyType.Laundromat:
                        mActiveTopics.Add(new ActiveTopic("Visiting Laundromat"));
                        break;
                    case MetaAutonomyType.DiveBarSports:
                    case MetaAutonomyType.DiveBarIrish:
                    case MetaAutonomyType.DiveBarCriminal:
                        mActiveTopics.Add(new ActiveTopic("Visiting Dive Bar"));
                        break;
                    case MetaAutonomyType.DanceClubRave:
                    case MetaAutonomyType.DanceClubPool:
                    case MetaAutonomyType.DanceClubLiveMusic:
                        mActiveTopics.Add(new ActiveTopic("Visiting Dance Club"));
                        break;
                    case MetaAutonomyType.CocktailLoungeAsian:
                    case MetaAutonomyType.CocktailLoungeVampire:
                    case MetaAutonomyType.CocktailLoungeCelebrity:
                        mActiveTopics.Add(new ActiveTopic("Visiting Cocktail Lounge"));
                        break;
                    case MetaAutonomyType.HorseRanch:
                        mActiveTopics.Add(new ActiveTopic("Visiting Horse Ranch"));
                        break;
                }
            }
            // Rabbit-hole topics are appended after the venue topic, in the order GetObjects
            // returns them. A rabbit hole whose GetActiveTopic returns null adds nothing.
            RabbitHole[] objects = GetObjects<RabbitHole>();
            foreach (RabbitHole abstractLotObject in objects)
            {
                ActiveTopic activeTopic = abstractLotObject.GetActiveTopic();
                if (activeTopic != null)
                {
                    mActiveTopics.Add(activeTopic);
                }
            }
        }

        /// <summary>
        /// Stores a fresh RandomUtil.GetFloat(1f) draw in mRandomChanceThatChangesOnceADay. The
        /// stored value stays the same between calls, so any code reading it sees one stable roll
        /// until this runs again.
        /// </summary>
        public void SetRandomChanceThatChangesOnceADay()
        {
            mRandomChanceThatChangesOnceADay = RandomUtil.GetFloat(1f);
        }

        /// <summary>
        /// Maps the lot's meta-autonomy type to the venue type that autonomy uses. Nearly every
        /// case is a one-to-one rename. FestivalLot is the exception: it is refined by season.
        /// Residential and any unlisted type return None.
        /// </summary>
        public MetaAutonomyVenueType GetMetaAutonomyVenueType()
        {
            // A lot whose LotType is Unknown reports VisitOther before mMetaAutonomyType is looked
            // at, even when that field holds a real venue type.
            if (mLotType == LotType.Unknown)
            {
                return MetaAutonomyVenueType.VisitOther;
            }
            switch (mMetaAutonomyType)
            {
                case MetaAutonomyType.Graveyard:
                    return MetaAutonomyVenueType.Graveyard;
                case MetaAutonomyType.BigPark:
                    return MetaAutonomyVenueType.BigPark;
                case MetaAutonomyType.SmallPark:
                    return MetaAutonomyVenueType.SmallPark;
                case MetaAutonomyType.Pool:
                    return MetaAutonomyVenueType.Pool;
                case MetaAutonomyType.Library:
                    return MetaAutonomyVenueType.Library;
                case MetaAutonomyType.Gym:
                    return MetaAutonomyVenueType.Gym;
                case MetaAutonomyType.ArtGallery:
                    return MetaAutonomyVenueType.ArtGallery;
                case MetaAutonomyType.FishingVenue:
                    return MetaAutonomyVenueType.FishingVenue;
                case MetaAutonomyType.BeachVenue:
                    return MetaAutonomyVenueType.BeachVenue;
                case MetaAutonomyType.MiscellaneousExpectingPeople:
                    return MetaAutonomyVenueType.MiscellaneousExpectingPeople;
                case MetaAutonomyType.MiscellaneousEmpty:
                    return MetaAutonomyVenueType.MiscellaneousEmpty;
                case MetaAutonomyType.Dojo:
                    return MetaAutonomyVenueType.Dojo;
                case MetaAutonomyType.Market:
                    return MetaAutonomyVenueType.Market;
                case MetaAutonomyType.ChineseGarden:
                    return MetaAutonomyVenueType.ChineseGarden;
                case MetaAutonomyType.Nectary:
                    return MetaAutonomyVenueType.Nectary;
                case MetaAutonomyType.MarketSmall:
                    return MetaAutonomyVenueType.MarketSmall;
                case MetaAutonomyType.BaseCamp:
                    return MetaAutonomyVenueType.BaseCamp;
                case MetaAutonomyType.ConsignmentStore:
                    return MetaAutonomyVenueType.ConsignmentStore;
                case MetaAutonomyType.Laundromat:
                    return MetaAutonomyVenueType.Laundromat;
                case MetaAutonomyType.Salon:
                    return MetaAutonomyVenueType.Salon;
                case MetaAutonomyType.FireStation:
                    return MetaAutonomyVenueType.FireStation;
                case MetaAutonomyType.Junkyard:
                    return MetaAutonomyVenueType.Junkyard;
                case MetaAutonomyType.JunkyardNoVisitors:
                    return MetaAutonomyVenueType.JunkyardNoVisitors;
                case MetaAutonomyType.Hangout:
                    return MetaAutonomyVenueType.Hangout;
                case MetaAutonomyType.DiveBarCriminal:
                    return MetaAutonomyVenueType.DiveBarCriminal;
                case MetaAutonomyType.DiveBarIrish:
                    return MetaAutonomyVenueType.DiveBarIrish;
                case MetaAutonomyType.DiveBarSports:
                    return MetaAutonomyVenueType.DiveBarSports;
                case MetaAutonomyType.CocktailLoungeAsian:
                    return MetaAutonomyVenueType.CocktailLoungeAsian;
                case MetaAutonomyType.CocktailLoungeCelebrity:
                    return MetaAutonomyVenueType.CocktailLoungeCelebrity;
                case MetaAutonomyType.CocktailLoungeVampire:
                    return MetaAutonomyVenueType.CocktailLoungeVampire;
                case MetaAutonomyType.DanceClubLiveMusic:
                    return MetaAutonomyVenueType.DanceClubLiveMusic;
                case MetaAutonomyType.DanceClubPool:
                    return MetaAutonomyVenueType.DanceClubPool;
                case MetaAutonomyType.DanceClubRave:
                    return MetaAutonomyVenueType.DanceClubRave;
                case MetaAutonomyType.HorseRanch:
                    return MetaAutonomyVenueType.HorseRanch;
                case MetaAutonomyType.DogPark:
                    return MetaAutonomyVenueType.DogPark;
                case MetaAutonomyType.CatJungle:
                    return MetaAutonomyVenueType.CatJungle;
                case MetaAutonomyType.PetStore:
                    return MetaAutonomyVenueType.PetStore;
                case MetaAutonomyType.EquestrianCenter:
                    return MetaAutonomyVenueType.EquestrianCenter;
                case MetaAutonomyType.Bistro:
                    return MetaAutonomyVenueType.Bistro;
                case MetaAutonomyType.PerformanceClub:
                    return MetaAutonomyVenueType.PerformanceClub;
                case MetaAutonomyType.PrivateVenue:
                    return MetaAutonomyVenueType.PrivateVenue;
                case MetaAutonomyType.BigShow:
                    return MetaAutonomyVenueType.BigShow;
                case MetaAutonomyType.PotionShopConsignmentStore:
                    return MetaAutonomyVenueType.PotionShopConsignmentStore;
                case MetaAutonomyType.WerewolfBar:
                    return MetaAutonomyVenueType.WerewolfBar;
                case MetaAutonomyType.Mausoleum:
                    return MetaAutonomyVenueType.Mausoleum;
                case MetaAutonomyType.Arboretum:
                    return MetaAutonomyVenueType.Arboretum;
                case MetaAutonomyType.GypsyCaravan:
                    return MetaAutonomyVenueType.GypsyCaravan;
                case MetaAutonomyType.VaultOfAntiquity:
                    return MetaAutonomyVenueType.VaultOfAntiquity;
                case MetaAutonomyType.FestivalLot:
                    // The season refinement happens only when SeasonsManager.Enabled is true and
                    // the lot holds at least one SeasonalLotMarker. For example, with seasons on
                    // and a first marker set to Winter, the result is WinterFestival.
                    if (SeasonsManager.Enabled)
                    {
                        SeasonalLotMarker[] objects = GetObjects<SeasonalLotMarker>();
                        if (objects.Length > 0)
                        {
                            // Only the first marker returned decides the season; any further
                            // markers on the lot are ignored.
                            SeasonalLotMarker seasonalLotMarker = objects[0];
                            switch (seasonalLotMarker.MarkerSeason)
                            {
                                case SeasonalLotMarker.LotSeason.Spring:
                                    return MetaAutonomyVenueType.SpringFestival;
                                case SeasonalLotMarker.LotSeason.Summer:
                                    return MetaAutonomyVenueType.SummerFestival;
                                case SeasonalLotMarker.LotSeason.Fall:
                                    return MetaAutonomyVenueType.FallFestival;
                                case SeasonalLotMarker.LotSeason.Winter:
                                    return MetaAutonomyVenueType.WinterFestival;
                            }
                        }
                    }
                    // This is reached when seasons are disabled, when the lot has no marker, or
                    // when the marker's season is not one of the four handled above. In all of
                    // those cases the festival lot reports ConstructionFestival.
                    return MetaAutonomyVenueType.ConstructionFestival;
                case MetaAutonomyType.Dormitory:
                    return MetaAutonomyVenueType.Dormitory;
                case MetaAutonomyType.Fraternity:
                    return MetaAutonomyVenueType.Fraternity;
                case MetaAutonomyType.Sorority:
                    return MetaAutonomyVenueType.Sorority;
                case MetaAutonomyType.StudentUnion:
                    return MetaAutonomyVenueType.StudentUnion;
                case MetaAutonomyType.RebelHangout:
                    return MetaAutonomyVenueType.RebelHangout;
                case MetaAutonomyType.UniversityHangout:
                    return MetaAutonomyVenueType.UniversityHangout;
                case MetaAutonomyType.NerdShop:
                    return MetaAutonomyVenueType.NerdShop;
                case MetaAutonomyType.Arcade:
                    return MetaAutonomyVenueType.Arcade;
                case MetaAutonomyType.CoffeeShop:
                    return MetaAutonomyVenueType.CoffeeShop;
                case MetaAutonomyType.GroupSciencePark:
                    return MetaAutonomyVenueType.GroupSciencePark;
                case MetaAutonomyType.Resort:
                    return MetaAutonomyVenueType.Resort;
                case MetaAutonomyType.Diving:
                    return MetaAutonomyVenueType.Diving;
                case MetaAutonomyType.Port:
                    return MetaAutonomyVenueType.Port;
                case MetaAutonomyType.BaseCampFuture:
                    return MetaAutonomyVenueType.BaseCampFuture;
                case MetaAutonomyType.BotEmporium:
                    return MetaAutonomyVenueType.BotEmporium;
                case MetaAutonomyType.CommunityLivingCenter:
                    return MetaAutonomyVenueType.CommunityLivingCenter;
                case MetaAutonomyType.Cafeteria:
                    return MetaAutonomyVenueType.Cafeteria;
                case MetaAutonomyType.GalleryShop:
                    return MetaAutonomyVenueType.GalleryShop;
                case MetaAutonomyType.RecreationPark:
                    return MetaAutonomyVenueType.RecreationPark;
                case MetaAutonomyType.Wasteland:
                    return MetaAutonomyVenueType.Wasteland;
                case MetaAutonomyType.FutureBar:
                    return MetaAutonomyVenueType.FutureBar;
                case MetaAutonomyType.ServoBotArena:
                    return MetaAutonomyVenueType.ServoBotArena;
                case MetaAutonomyType.DerelictFutureBeach:
                    return MetaAutonomyVenueType.DerelictFutureBeach;
                default:
                    // Residential ends up here too, because it has no case of its own in this
                    // switch.
                    return MetaAutonomyVenueType.None;
            }
        }

        /// <summary>
        /// Builds the localization key by appending the enum's name to a fixed prefix.
        /// Concatenating a C# enum to a string uses its name, so a BigPark lot looks up
        /// "Gameplay/Core/Lot/CommunityLotName:BigPark". An Unknown lot type looks up the
        /// VisitOther entry, and Residential looks up the None entry.
        /// </summary>
        public string GetMetaAutonomyVenueName()
        {
            return Localization.LocalizeString("Gameplay/Core/Lot/CommunityLotName:" + GetMetaAutonomyVenueType());
        }

        /// <summary>
        /// Estimates how many sims are headed to or already on this lot. Each referencing sim that
        /// is not yet here counts as one, plus the followers of its VisitCommunityLot interaction
        /// if it has one. mSims.Count is then added for the sims on the lot. For example, two
        /// referencing sims elsewhere, one of them leading a VisitCommunityLot with 3 followers,
        /// plus 4 sims in mSims gives 2 + 3 + 4 = 9.
        /// </summary>
        private int NumSimsGoingToOrAtThisLot
        {
            get
            {
                int num = 0;
                VisitCommunityLot visitCommunityLot;
                foreach (Sim reference in base.ReferenceList)
                {
                    // A referencing sim whose LotCurrent is already this lot is skipped in the
                    // loop, so that sims on the lot are counted only through mSims.Count.
                    if (reference.LotCurrent != this)
                    {
                        num++;
                        // The as-cast gives null for any other kind of current interaction, so
                        // followers are added only for a sim whose current interaction is a
                        // VisitCommunityLot.
                        visitCommunityLot = (reference.CurrentInteraction as VisitCommunityLot);
                        if (visitCommunityLot != null)
                        {
                            num += visitCommunityLot.NumFollowers;
                        }
                    }
                }
                return num + mSims.Count;
            }
        }

        /// <summary>
        /// Counts celebrities using the same split as NumSimsGoingToOrAtThisLot. It takes
        /// referencing sims not yet on the lot, then the members of mSims. Unlike that property, it
        /// does not count VisitCommunityLot followers, so a celebrity following a group visit is
        /// counted only once it is in mSims.
        /// </summary>
        private int GetNumberOfCelebritiesAtThisLot()
        {
            int num = 0;
            foreach (Sim reference in base.ReferenceList)
            {
                if (reference.LotCurrent != this && reference.SimDescription.IsCelebrity)
                {
                    num++;
                }
            }
            foreach (Sim mSim in mSims)
            {
                if (mSim.SimDescription.IsCelebrity)
                {
                    num++;
                }
            }
            return num;
        }

        public bool SatisfiesCommodity(CommodityKind c)
        {
            // Delegates to the same CommodityInteractionMap that the Map property exposes, so
            // changes made through Map change what this method answers.
            return mCommodityInteractionMap.SatisfiesCommodity(c);
        }

        /// <summary>
        /// Stops at the first commodity the lot satisfies. An empty sequence returns false. A null
        /// sequence throws when foreach tries to enumerate it.
        /// </summary>
        public bool SatisfiesAnyCommodity(IEnumerable<CommodityKind> commodities)
        {
            foreach (CommodityKind commodity in commodities)
            {
                if (SatisfiesCommodity(commodity))
                {
                    return true;
                }
            }
            return false;
        }

        public CommodityInteractionMap Map
        {
            get
            {
                return mCommodityInteractionMap;
            }
        }

        public void UpdateVenueCount()
        {
        }

        public int NumRecentVenueCounts
        {
            get
            {
                return 0;
            }
        }

        public Autonomy.Autonomy.VenueCount GetVenueCount(int i)
        {
            return null;
        }

        /// <summary>
        /// Unique id of this lot, read straight from mLotId.
        /// </summary>
        public ulong LotId
        {
            get
            {
                return mLotId;
            }
        }

        /// <summary>
        /// Returns false on the base Lot; because the property is virtual, a derived lot type can
        /// override it to report true.
        /// </summary>
        public virtual bool IsWorldLot
        {
            get
            {
                return false;
            }
        }

        public bool IsEditable
        {
            get
            {
                return mIsEditable;
            }
            set
            {
                mIsEditable = value;
            }
        }

        /// <summary>
        /// True for either junkyard subtype, kLot_Junkyard or kLot_JunkyardNoVisitors. It reads
        /// CommercialLotSubType, not mMetaAutonomyType, so its answer does not depend on the venue
        /// switches above.
        /// </summary>
        public bool IsJunkyardLot
        {
            get
            {
                if (CommercialLotSubType != CommercialLotSubType.kLot_Junkyard)
                {
                    return CommercialLotSubType == CommercialLotSubType.kLot_JunkyardNoVisitors;
                }
                return true;
            }
        }

        public Corners Corners
        {
            get
            {
                return mCorners;
            }
        }

        public Vector3[] LotEntryPnts
        {
            get
            {
                return mLotEntryPnts;
            }
        }

        public float LotEntryRadius
        {
            get
            {
                return mLotEntryRadius;
            }
        }

        public Matrix44 WorldToLotTransform
        {
            get
            {
                return mWorldToLotTransform;
            }
        }

        /// <summary>
        /// The household stored on the lot itself. EffectiveHousehold can report a different
        /// household when the active household owns the lot as property.
        /// </summary>
        public Household Household
        {
            get
            {
                return mHousehold;
            }
        }

        /// <summary>
        /// Returns the active household when that household's RealEstateManager lists this lot as a
        /// property. Otherwise it returns mHousehold. For example, a community lot that the active
        /// household bought as an investment reports the active household even if mHousehold is
        /// null.
        /// </summary>
        public Household EffectiveHousehold
        {
            get
            {
                // The ActiveHousehold null check must come first in the && so that
                // RealEstateManager is never read when there is no active household; in that case
                // the lot falls back to mHousehold.
                bool ownsAsProperty = Household.ActiveHousehold != null && Household.ActiveHousehold.RealEstateManager.FindProperty(this) != null;
                if (!ownsAsProperty)
                {
                    return mHousehold;
                }
                return Household.ActiveHousehold;
            }
        }

        /// <summary>
        /// Whole households placed in virtual residential slots. Callers should allow for null, as
        /// VirtualSlotsFilled does.
        /// </summary>
        public List<Household> VirtualSlotHouseholds
        {
            get
            {
                return mVirtualSlotHouseholds;
            }
        }

        /// <summary>
        /// Individual sims placed in virtual residential slots. They are kept separately from
        /// VirtualSlotHouseholds and may also be null.
        /// </summary>
        public List<SimDescription> VirtualSlotSims
        {
            get
            {
                return mVirtualSlotSims;
            }
        }

        /// <summary>
        /// Requires both the saved mHasVirtualResidentialSlots flag and IsResidentialLot, so a lot
        /// with the flag that is no longer residential reports false.
        /// </summary>
        public bool HasVirtualResidentialSlots
        {
            get
            {
                return mSavedData.mHasVirtualResidentialSlots && IsResidentialLot;
            }
        }

        /// <summary>
        /// Adds the household count to the individual-sim count, with a null list counting as zero.
        /// Each household takes one slot however many members it has. For example, 2 households and
        /// 3 single sims give 5, and a null household list with 1 sim gives 1.
        /// </summary>
        public int VirtualSlotsFilled
        {
            get
            {
                return (mVirtualSlotHouseholds == null ? 0 : mVirtualSlotHouseholds.Count) + ((mVirtualSlotSims == null) ? 0 : mVirtualSlotSims.Count);
            }
        }

        /// <summary>
        /// Calls UpdateDisplayLevelInfo before reading, so the highest display level is refreshed
        /// on every access rather than taken from a cached value.
        /// </summary>
        public int RoofLevel
        {
            get
            {
                UpdateDisplayLevelInfo();
                return mDisplayLevelInfo.mMax;
            }
        }

        /// <summary>
        /// Also refreshes the display level info first. A basement exists when the lowest level is
        /// below zero; for example, a minimum of -1 gives true and a minimum of 0 gives false.
        /// </summary>
        public bool HasBasement
        {
            get
            {
                UpdateDisplayLevelInfo();
                return mDisplayLevelInfo.mMin < 0;
            }
        }
    }
}
