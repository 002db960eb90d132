/*
 * Shows each trait's one-time tip notification to the active sim, either on the first qualifying
 * event or after a tuned number of events. AddTraitTip registers a localization key per trait ID
 * in an in-memory map. ShowTraitTip looks that key up, records the trait ID in a persisted
 * displayed list, and posts a system notification with the trait's icon when it has one. The
 * counted overload bumps a persisted counter array shared by all sims, and calls the plain
 * overload once the counter reaches its threshold. Callers can read thresholds from the tunables
 * directly or, for nine counters, through GetTunableCountForTrait. Tips must be registered before
 * they can be shown.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.UI;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    /// <summary>
    /// Holds only static state and methods: the persisted statics carry tip progress across saves,
    /// while the registration map is rebuilt through AddTraitTip.
    /// </summary>
    [Persistable]
    public class TraitTipsManager
    {
        /// <summary>
        /// Maps a trait ID to the localization key of its tip. It is excluded from persistence, so
        /// it starts null and is created by the first AddTraitTip call. ShowTraitTip reads it, so
        /// registration has to come first.
        /// </summary>
        [Persistable(false)]
        static Dictionary<ulong, string> sTraitTipDisplay;

        /// <summary>
        /// Persisted version stamp; OnVersionChangedFixup reads it and compares it against zero.
        /// </summary>
        [PersistableStatic]
        static ulong sVersion = 0;

        /// <summary>
        /// Trait IDs whose tip has already been posted. Because the list is persisted and not kept
        /// per sim, a tip appears at most once per saved game, no matter which sim triggered it.
        /// </summary>
        [PersistableStatic(true)]
        static List<ulong> sDisplayedTraitTips = new List<ulong>();

        /// <summary>
        /// Holds one event counter per TraitTipCounterIndex value and is indexed by the enum's
        /// integer value. Slot 0 belongs to Invalid and is never incremented. The counters are
        /// global, not per sim, so events from different active sims add to the same slot.
        /// </summary>
        [PersistableStatic]
        public static int[] sTraitTipTriggerCount = new int[Enum.GetValues(typeof(TraitTipCounterIndex)).Length];

        /// <summary>
        /// Each threshold tunable is the count passed to the counted ShowTraitTip overload, and the
        /// tip shows on the event that brings the counter up to it. For example, with 3 the third
        /// qualifying event shows the tip. A value of zero or less makes the counted overload do
        /// nothing.
        /// </summary>
        [Tunable]
        [TunableComment("Ambitious trait tip. Total number of work days. Positive Int. Initial Design default: 3")]
        public static int kAmbitiousTraitCountOfDaysWorked = 3;

        [Tunable]
        [TunableComment("Angler trait tip. Total number of fish caught. Positive Int. Initial Design default: 4")]
        public static int kFishCountToShowAnglerTraitTip = 4;

        [Tunable]
        [TunableComment("Artistic trait tip. Total number of paintings necessary. Positive Int. Initial Design default: 3")]
        public static int kPaintingCountToShowArtisticTraitTip = 3;

        [Tunable]
        [TunableComment("Bookworm trait tip. Total number of books read. Positive Int. Initial Design default: 1")]
        public static int kBooksReadCountToShowBookwormTraitTip = 1;

        [Tunable]
        [TunableComment("CantStandArt trait tip. Total number of View interactions done. Positive Int. Initial Design default: 2")]
        public static int kCantStantArtViewInteractionCount = 2;

        [Tunable]
        [TunableComment("Childish trait tip. On this instance of the addition of Stressed Buff, tip would be displayed. Positive Int. Initial Design default: 1")]
        public static int kChildishCountOfStressedBuffsAdded = 1;

        /// <summary>
        /// With 1, the first call raises the counter from 0 to 1 and shows the tip on that same
        /// call.
        /// </summary>
        [Tunable]
        [TunableComment("CommitmentIssues trait tip. On this number attempt to flirt with another sim with high LTR, tip is displayed. Positive Int. Initial Design default: 1")]
        public static int kCommitmentIssuesCountOfFlirts = 1;

        [Tunable]
        [TunableComment("ComputerWhiz trait tip. Total number computer interactions. Positive Int. Initial Design default: 3")]
        public static int kComputerWhizCountOfComputerInteractions = 3;

        [Tunable]
        [TunableComment("CouchPotato trait tip. Total number Watch TV interactions. Positive Int. Initial Design default: 4")]
        public static int kCouchPotatoCountOfWatchTvInteractions = 4;

        [Tunable]
        [TunableComment("Coward trait tip. On this instance of the addition of AfraidOfTheDark Buff, tip would be displayed. Positive Int. Initial Design default: 2")]
        public static int kCowardCountOfAfraidOfTheDarkBuffsAdded = 2;

        [Tunable]
        [TunableComment("Daredevil trait tip. Total number of showers to get this tip. Positive Int. Initial Design default: 1")]
        public static int kDaredevilCountOfShowersTaken = 1;

        [Tunable]
        [TunableComment("Evil trait tip. Total number of evil slumbers to get this tip. Positive Int. Initial Design default: 1")]
        public static int kEvilCountOfEvilSlumbers = 1;

        [Tunable]
        [TunableComment("Excitable trait tip. Total number of route lead-ins played. Positive Int. Initial Design default: 4")]
        public static int kExcitableCountOfRouteLeadIns = 4;

        [Tunable]
        [TunableComment("FamilyOriented trait tip. Total number chat interactions with a family member. Positive Int. Initial Design default: 3")]
        public static int kFamilyOrientedCountOfChatInteractions = 3;

        [Tunable]
        [TunableComment("Flirty trait tip. Total number flirt socials done. Positive Int. Initial Design default: 5")]
        public static int kFlirtyCountOfFlirtSocials = 5;

        [Tunable]
        [TunableComment("Friendly trait tip. Total number friendly socials. Positive Int. Initial Design default: 6")]
        public static int kFriendlyCountFriendlySocials = 6;

        [Tunable]
        [TunableComment("Genius trait tip. Total number of practice/play interactions with chess table. Positive Int. Initial Design default: 3")]
        public static int kGeniusCountOfChessPlayInteraction = 3;

        [Tunable]
        [TunableComment("GoodSenseOfHumor trait tip. Total number funny/joking socials. Positive Int. Initial Design default: 5")]
        public static int kGoodSenseOfHumorCountFunnySocials = 5;

        [Tunable]
        [TunableComment("GreenThumb trait tip. Total number plants planted. Positive Int. Initial Design default: 3")]
        public static int kGreenThumbCountOfPlantsPlanted = 5;

        [Tunable]
        [TunableComment("Handy trait tip. Total number objects broken and repaired. Positive Int. Initial Design default: 1")]
        public static int kHandyCountOfBrokenAndRepairedItems = 1;

        [Tunable]
        [TunableComment("HatesOutdoors trait tip. On this instance of the addition of PlaguedByNature Buff, tip would be displayed. Positive Int. Initial Design default: 3")]
        public static int kHatesOutdoorsCountOfPlaguedByNatureBuffsAdded = 3;

        [Tunable]
        [TunableComment("HeavySleeper trait tip. Total number of slumbers to get this tip. Positive Int. Initial Design default: 3")]
        public static int kHeavySleeperCountOfSlumbers = 3;

        [Tunable]
        [TunableComment("HopelessRomantic trait tip. Total number flirt socials done. Positive Int. Initial Design default: 5")]
        public static int kHopelessRomanticCountOfRomanticSocials = 3;

        [Tunable]
        [TunableComment("Hydrophobic trait tip. Total number sims in a pool. Positive Int. Initial Design default: 1")]
        public static int kHydrophobicCountOfSwimsInPool = 1;

        [Tunable]
        [TunableComment("Inappropriate trait tip. Total number inappropriate socials. Positive Int. Initial Design default: 3")]
        public static int kInappropriateCountOfInappropriateSocials = 3;

        [Tunable]
        [TunableComment("Kleptomaniac trait tip. Total number objects stolen. Positive Int. Initial Design default: 1")]
        public static int kKleptomaniacCountOfStolenObjects = 1;

        [Tunable]
        [TunableComment("Loner trait tip. On this instance of the addition of EnjoyingTheSoltitude Buff, tip would be displayed. Positive Int. Initial Design default: 3")]
        public static int kLonerCountOfEnjoyingTheSoltitudeBuff = 3;

        [Tunable]
        [TunableComment("LovesTheOutdoors trait tip. On this instance of the addition of OneWithNature Buff, tip would be displayed. Positive Int. Initial Design default: 3")]
        public static int kLovesTheOutdoorsCountOfOneWithNatureBuff = 3;

        [Tunable]
        [TunableComment("Lucky trait tip. On this instance of the addition of FeelingLucky Buff, tip would be displayed. Positive Int. Initial Design default: 2")]
        public static int kLuckyCountOfFeelingLuckyBuffsAdded = 2;

        [Tunable]
        [TunableComment("Mean trait tip. Total number of mean socials. Positive Int. Initial Design default: 2")]
        public static int kMeanCountOfMeanSocials = 2;

        [Tunable]
        [TunableComment("Mooch trait tip. Total number of Mooch socials. Positive Int. Initial Design default: 3")]
        public static int kMoochCountOfMoochSocials = 3;

        [Tunable]
        [TunableComment("NaturalCook trait tip. Total number of meals cooked by this sim. Positive Int. Initial Design default: 2")]
        public static int kNaturalCookCountOfMealsCooked = 2;

        [Tunable]
        [TunableComment("PartyAnimal trait tip. Total number of parties initiated or attended. Positive Int. Initial Design default: 1")]
        public static int kPartyAnimalCountOfParties = 1;

        [Tunable]
        [TunableComment("Schmoozer trait tip. Total number of work days. Positive Int. Initial Design default: 5")]
        public static int kSchmoozerTraitCountOfDaysWorked = 5;

        [Tunable]
        [TunableComment("Slob trait tip. Total number of puddles after a bath or shower. Positive Int. Initial Design default: 2")]
        public static int kSlobTraitCountOfPuddles = 2;

        [Tunable]
        [TunableComment("Technophobe trait tip. Total number of watch TV interactions. Positive Int. Initial Design default: 1")]
        public static int kTechnophobeTraitCountOfWatchTvInteractions = 1;

        [Tunable]
        [TunableComment("Unlucky trait tip. On this instance of the addition of FeelingUnlucky Buff, tip would be displayed. Positive Int. Initial Design default: 2")]
        public static int kUnluckyCountOfFeelingUnluckyBuffsAdded = 2;

        [Tunable]
        [TunableComment("Vegetarian trait tip. Total number of meals cooked by this sim. Positive Int. Initial Design default: 2")]
        public static int kVegetarianCountOfMealsCooked = 2;

        [Tunable]
        [TunableComment("Virtuoso trait tip. Total number of times the sim played guitar. Positive Int. Initial Design default: 3")]
        public static int kVirtuosoCountOfGuitarPlayed = 3;

        [Tunable]
        [TunableComment("Workaholic trait tip. Total number of work days. Positive Int. Initial Design default: 6")]
        public static int kWorkaholicTraitCountOfDaysWorked = 6;

        [Tunable]
        [TunableComment("HotHeaded trait tip. Total number transitions into Angry mood flavor. Positive Int. Initial Design default: 1")]
        public static int kHotHeadedCountOfAngryMoodflavorTransition = 1;

        public static void OnVersionChangedFixup()
        {
            var oldVersion = sVersion;

            if (oldVersion != 0)
            {
            }
        }

        /// <summary>
        /// Registers the localization key for a trait. The first stored registration wins, and
        /// later calls for the same traitKey are ignored even when they pass a different string. A
        /// null or empty localizationKey stores nothing, so that trait stays unregistered and a
        /// later call can still register it.
        /// </summary>
        public static void AddTraitTip(ulong traitKey, string localizationKey)
        {
            if (sTraitTipDisplay == null)
            {
                // Created on first registration because the field is not persisted.
                sTraitTipDisplay = new Dictionary<ulong, string>();
            }
            if (sTraitTipDisplay.ContainsKey(traitKey))
            {
                return;
            }
            if (!string.IsNullOrEmpty(localizationKey))
            {
                sTraitTipDisplay[traitKey] = localizationKey;
            }
        }

        /// <summary>
        /// Posts the tip at most once. It needs a non-null active sim, an ID not yet in the
        /// displayed list, and a registered localization key. If any check fails, it returns
        /// silently without recording anything.
        /// </summary>
        public static void ShowTraitTip(ulong traitID, Sim actor)
        {
            string @string;
            if (actor != null && actor.IsActiveSim && !sDisplayedTraitTips.Contains(traitID)
                && sTraitTipDisplay.TryGetValue(traitID, out @string))
            {
                // The ID is recorded before the notification is built, so it counts as displayed
                // even if a later step throws.
                sDisplayedTraitTips.Add(traitID);
                // The string is localized for the actor's gender with the actor as its only format
                // argument. The notification is tied to the actor's object ID and has no second
                // object.
                StyledNotification.Format notification = new StyledNotification.Format(Localization.LocalizeString(actor.IsFemale, @string, new object[]
                {
                    actor
                }), ObjectGuid.InvalidObjectGuid, actor.ObjectId, StyledNotification.NotificationStyle.kSystemMessage);
                // traitID is cast straight to TraitNames, so the ID used at registration must be
                // the trait's TraitNames value for the icon lookup to find the matching trait.
                Trait traitFromDictionary = TraitManager.GetTraitFromDictionary((TraitNames)traitID);
                // With no thumbnail, the default styled notification is shown. Otherwise the
                // trait's icon is attached along with its ProductVersion, and BaseGame is passed
                // as the last argument.
                if (string.IsNullOrEmpty(traitFromDictionary.ThumbnailIcon))
                {
                    StyledNotification.Show(notification);
                }
                else
                {
                    StyledNotification.Show(notification, traitFromDictionary.ThumbnailIcon, null, traitFromDictionary.ProductVersion, ProductVersion.BaseGame);
                }
            }
        }

        /// <summary>
        /// Advances a shared counter and shows the tip once the counter reaches count. Nothing is
        /// counted while the actor is null or not active, or once the tip has been displayed.
        /// Invalid or too-large indices and counts of zero or less are ignored, so passing
        /// GetTunableCountForTrait's -1 leaves all state untouched.
        /// </summary>
        public static void ShowTraitTip(ulong traitID, Sim actor, TraitTipCounterIndex counterIndex, int count)
        {
            if (actor != null)
            {
                if (actor.IsActiveSim && !sDisplayedTraitTips.Contains(traitID))
                {
                    if (counterIndex != TraitTipCounterIndex.Invalid && (int)counterIndex < Enum.GetValues(typeof(TraitTipCounterIndex)).Length
                        && count > 0)
                    {
                        // The increment saturates at count, so the stored value never exceeds the
                        // threshold it was called with. For example, count 3 moves the counter 0,
                        // 1, 2, 3 and then holds it at 3.
                        if (sTraitTipTriggerCount[(int)counterIndex] < count)
                        {
                            sTraitTipTriggerCount[(int)counterIndex]++;
                        }
                        // The test comes after the increment, so the call that reaches count shows
                        // the tip at once. If the tip is unregistered, ShowTraitTip records
                        // nothing, and each later call tries again with the counter held at count.
                        if (actor.IsActiveSim && sTraitTipTriggerCount[(int)counterIndex] >= count)
                        {
                            ShowTraitTip(traitID, actor);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads only the persisted record of shown tips, regardless of counters or registration.
        /// </summary>
        public static bool HasTraitTipBeenDisplayed(ulong traitID)
        {
            return sDisplayedTraitTips.Contains(traitID);
        }

        /// <summary>
        /// Maps nine counters to their tunable thresholds. Every other index, Invalid included,
        /// yields -1, which the counted ShowTraitTip rejects through its count &gt; 0 check.
        /// </summary>
        public static int GetTunableCountForTrait(TraitTipCounterIndex traitIndex)
        {
            switch (traitIndex)
            {
                case TraitTipCounterIndex.CommitmentIssues:
                    return kCommitmentIssuesCountOfFlirts;
                case TraitTipCounterIndex.FamilyOriented:
                    return kFamilyOrientedCountOfChatInteractions;
                case TraitTipCounterIndex.Flirty:
                    return kFlirtyCountOfFlirtSocials;
                case TraitTipCounterIndex.Friendly:
                    return kFriendlyCountFriendlySocials;
                case TraitTipCounterIndex.GoodSenseOfHumor:
                    return kGoodSenseOfHumorCountFunnySocials;
                case TraitTipCounterIndex.HopelessRomantic:
                    return kHopelessRomanticCountOfRomanticSocials;
                case TraitTipCounterIndex.Inappropriate:
                    return kInappropriateCountOfInappropriateSocials;
                case TraitTipCounterIndex.Mean:
                    return kMeanCountOfMeanSocials;
                case TraitTipCounterIndex.Mooch:
                    return kMoochCountOfMoochSocials;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Integer values of this enum index sTraitTipTriggerCount, and its member count sizes that
        /// array. Adding members grows the array, while inserting or reordering members shifts
        /// which persisted count each slot holds. Invalid, at 0, is the reserved no-counter value.
        /// </summary>
        public enum TraitTipCounterIndex
        {
            Invalid,
            Ambitious,
            CantStantArt,
            Childish,
            CommitmentIssues,
            ComputerWhiz,
            CouchPotato,
            Coward,
            Daredevil,
            Evil,
            Excitable,
            FamilyOriented,
            Flirty,
            Friendly,
            Genius,
            GoodSenseOfHumor,
            GreenThumb,
            Handy,
            HatesOutdoors,
            HeavySleeper,
            HopelessRomantic,
            HotHeaded,
            Hydrophobic,
            Inappropriate,
            Insane,
            Kleptomaniac,
            Loner,
            LovesTheOutdoors,
            Lucky,
            Mean,
            Mooch,
            NaturalCook,
            PartyAnimal,
            Schmoozer,
            Slob,
            Technophobe,
            Unlucky,
            Vegetarian,
            Virtuoso,
            Workaholic
        }
    }
}
