/*
 * Runs a paid face-painting booth. The booth keeps its own list of offered patterns, which
 * UpdateParts rebuilds at creation and again on every season-transition event. The GetPainted
 * picker and the autonomous chooser both read that list. Run then waits in the booth's line and
 * charges the sim. It may swap in a failure pattern, applies the paint to the sim's outfits, and
 * arms a timed alarm that removes the paint later. Alarm handles live in one static dictionary
 * keyed by SimDescriptionId, shared by every booth and by RemoveTimer, so each sim has at most one
 * pending removal alarm.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.CAS;
using Sims3.UI;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Seasons;
using Sims3.UI.Controller;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;
using Sims3.UI.Store;
using ObjectPicker = Sims3.UI.ObjectPicker;
using Responder = Sims3.Gameplay.UI.Responder;

namespace Sims3.Gameplay.Objects.Miscellaneous
{
    /// <summary>
    /// Interactions that implement ICountsAsIndoorInteraction, which GetPainted does, are treated
    /// as indoors while they run on this booth.
    /// </summary>
    public class FacePaintingBooth : GameObject, ICanCountAsBeingIndoors
    {
        /// <summary>
        /// Handle of the season-transition listener, kept so OnStartup, Destroy and Dispose can
        /// unregister it; null means no listener is currently registered.
        /// </summary>
        EventListener mOnSeasonTransitionEvent;

        private static readonly string sLocalizationKey = "Gameplay/Objects/Miscellaneous/FacePaintingBooth";

        /// <summary>
        /// Builds the full key as "&lt;sLocalizationKey&gt;:&lt;name&gt;" and forwards any format
        /// parameters, such as the cost shown in the interaction name.
        /// </summary>
        static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Adds the interaction and (re)registers the season listener; any earlier listener is
        /// removed first so a repeated startup never leaves two listeners both rebuilding the
        /// pattern list.
        /// </summary>
        public override void OnStartup()
        {
            base.OnStartup();
            AddInteraction(GetPainted.Singleton);

            if (mOnSeasonTransitionEvent != null)
            {
                EventTracker.RemoveListener(mOnSeasonTransitionEvent);
                mOnSeasonTransitionEvent = null;
            }

            mOnSeasonTransitionEvent = EventTracker.AddListener(EventTypeId.kSeasonTransition, new ProcessEventDelegate(OnSeasonTransitioned));
        }

        /// <summary>
        /// The pattern list is first filled here; with seasons disabled the booth always offers the
        /// Summer set.
        /// </summary>
        public override void OnCreation()
        {
            base.OnCreation();
            UpdateParts((!SeasonsManager.Enabled) ? Season.Summer : SeasonsManager.CurrentSeason);
        }

        /// <summary>
        /// Destroy and Dispose both unregister the listener; clearing the field makes the second
        /// call a no-op.
        /// </summary>
        public override void Destroy()
        {
            if (mOnSeasonTransitionEvent != null)
            {
                EventTracker.RemoveListener(mOnSeasonTransitionEvent);
                mOnSeasonTransitionEvent = null;
            }
            base.Destroy();
        }

        public override void Dispose()
        {
            if (mOnSeasonTransitionEvent != null)
            {
                EventTracker.RemoveListener(mOnSeasonTransitionEvent);
                mOnSeasonTransitionEvent = null;
            }
            base.Dispose();
        }

        /// <summary>
        /// Events of any other concrete type are ignored; returning Keep leaves the listener
        /// registered so every later transition rebuilds the list too.
        /// </summary>
        ListenerAction OnSeasonTransitioned(Event e)
        {
            SeasonTransitionEvent seasonEvent = e as SeasonTransitionEvent;
            if (seasonEvent != null)
            {
                UpdateParts(seasonEvent.CurrentSeason);
            }
            return ListenerAction.Keep;
        }

        /// <summary>
        /// Used as the duration of the single TimedStage that Run waits on with DoLoop.
        /// </summary>
        [Tunable, TunableComment("time it takes to paint in minutes")]
        static float kPaintingTime = 50.0f;

        /// <summary>
        /// Base price before the FestivalFrequenter discount applied in GetCost.
        /// </summary>
        [Tunable, TunableComment("cost to paint")]
        static int kPaintingCost = 50;

        /// <summary>
        /// Each name is prefixed with an age/gender code from GetPrefixStrings and hashed into a
        /// CAS part key; entry i pairs with kAlwaysAvailablePatternVersion[i], so the two arrays
        /// must have the same length or UpdateParts indexes past the end of the version array.
        /// </summary>
        [Tunable, TunableComment("Patterns always available (excluding agegender prefix)")]
        static string[] kAlwaysAvailablePatternNames = { "CostumeMakeUpHappyClown",
                                                         "CostumeMakeUpFeline",
                                                         "CostumeMakeupUnicorn",
                                                         "CostumeMakeUpWhimsical",
                                                         "CostumeMakeUpMoonStars" };
        [Tunable, TunableComment("Patterns always available (product versions)")]
        static ProductVersion[] kAlwaysAvailablePatternVersion = { ProductVersion.BaseGame,
                                                                   ProductVersion.BaseGame,
                                                                   ProductVersion.BaseGame,
                                                                   ProductVersion.BaseGame,
                                                                   ProductVersion.BaseGame };

        /// <summary>
        /// UpdateParts adds a single random entry from this list per rebuild; an empty list adds
        /// nothing. It is a parallel array with the version list below.
        /// </summary>
        [Tunable, TunableComment("Randomly Available Patterns : 2 per season  (excluding agegender prefix)")]
        static string[] kRandomlyAvailablePatternNames = { };
        [Tunable, TunableComment("Randomly Available Patterns (product versions)")]
        static ProductVersion[] kRandomlyAvailablePatternVersion = { };

        /// <summary>
        /// For the current season, UpdateParts adds up to two distinct entries from the matching
        /// list; each season's name array must line up index by index with its version array.
        /// </summary>
        [Tunable, TunableComment("Summer Available Patterns : 1 per season  (excluding agegender prefix)")]
        static string[] kSummerAvailablePatternNames = { };
        [Tunable, TunableComment("Summer Available Patterns (product versions)")]
        static ProductVersion[] kSummerAvailablePatternVersion = { };

        [Tunable, TunableComment("Fall Available Patterns : 1 per season  (excluding agegender prefix)")]
        static string[] kFallAvailablePatternNames = { };
        [Tunable, TunableComment("Fall Available Patterns (product versions)")]
        static ProductVersion[] kFallAvailablePatternVersion = { };

        [Tunable, TunableComment("Wintery Available Patterns : 1 per season  (excluding agegender prefix)")]
        static string[] kWinterAvailablePatternNames = { };
        [Tunable, TunableComment("Winter Available Patterns (product versions)")]
        static ProductVersion[] kWinterAvailablePatternVersion = { };

        [Tunable, TunableComment("Spring Available Patterns : 1 per season  (excluding agegender prefix)")]
        static string[] kSpringAvailablePatternNames = { };
        [Tunable, TunableComment("Spring Available Patterns (product versions)")]
        static ProductVersion[] kSpringAvailablePatternVersion = { };

        /// <summary>
        /// Read only when the failure roll succeeds; if no entry resolves to a part for the sim,
        /// including when the list is empty, the painting counts as a success.
        /// </summary>
        [Tunable, TunableComment("Fail Patterns (excluding agegender prefix)")]
        static string[] kFailPatternNames = { };
        [Tunable, TunableComment("Fail Patterns (product versions)")]
        static ProductVersion[] kFailPatternVersion = { };
        /// <summary>
        /// Base probability that the painting fails: 0.05 means a 5% chance before trait modifiers.
        /// </summary>
        [Tunable, TunableComment("Odds of failure (0-1)")]
        static float kFailureOdds = 0.05f;
        /// <summary>
        /// Added to the failure odds, not the success odds: an Unlucky sim fails with 0.05 + 0.15 =
        /// 0.20. Unlucky is checked first, so it wins over Lucky.
        /// </summary>
        [Tunable, TunableComment("Modifier for unlucky (added to success odds) (0-1)")]
        static float kUnluckyOddMod = 0.15f;
        /// <summary>
        /// Negative, so it lowers the failure odds: a Lucky sim fails with 0.05 - 0.04 = 0.01. The
        /// result is clamped to 0..1 in Run.
        /// </summary>
        [Tunable, TunableComment("Modifier for lucky (added to success odds) (0-1)")]
        static float kLuckyOddMod = -0.04f;

        /// <summary>
        /// One reaction is picked at random from this list after a successful painting.
        /// </summary>
        [Tunable, TunableComment("Success Reactions")]
        static ReactionTypes[] kSuccessReactions = { ReactionTypes.Cheer, ReactionTypes.Excited, ReactionTypes.PumpFist };
        /// <summary>
        /// One reaction is picked at random from this list after a failed painting.
        /// </summary>
        [Tunable, TunableComment("Fail Reactions")]
        static ReactionTypes[] kFailReactions = { ReactionTypes.WhyMe, ReactionTypes.Angry, ReactionTypes.Embarrassed };

        /// <summary>
        /// Delay, in sim hours, of the persisted alarm that calls RemoveFacePaint; painting again
        /// restarts this timer.
        /// </summary>
        [Tunable, TunableComment("time (in hours) until facepaint wears off.")]
        static float kTimeTillWearsOff = 24.0f;

        /// <summary>
        /// Granted through the reflected GrantFestivalTickets method, and only to selectable sims
        /// on festival lots.
        /// </summary>
        [Tunable, TunableComment("Range: 1 - Inf"
            + "  Description: "
            + "Number of festival tickets a selectable sim gets for having their face painted.")]
        protected static int kNumFestivalTicketsForGettingPainted = 3;

        /// <summary>
        /// Queue capacity passed to the booth's SimQueueBehindSlot.
        /// </summary>
        [Tunable, TunableComment("Range: Positive integers."
            + "  Description: "
            + " Maximum number of Sims that can wait in line to use Snowboard Half Pipe.")]
        private static int kMaximumNumberOfSimsInLine = 6;

        /// <summary>
        /// Timeout passed to WaitForTurn; if the wait fails, Run returns before any money is taken.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats."
            + "  Description: "
            + "Amount of Sim minutes a Sim will wait in line before timing out and exiting.")]
        private static float kTimeToWaitInLine = 60f;

        /// <summary>
        /// This tunable and the six that follow describe the line's geometry, in distances, cone
        /// widths and spacing, measured from routing slot 0; they are read only when mLineForBooth
        /// is built.
        /// </summary>
        [Tunable]
        [TunableComment("Distance from the Booth's entry routing slot to the beginning of the head of the line.")]
        static float kLineSlotMinDistance = 1.0f;
        [Tunable]
        [TunableComment("Distance from the Booths's entry routing slot to the end of the head of the line.")]
        static float kLineSlotMaxDistance = 4.0f;
        [Tunable]
        [TunableComment("Total length of the line, measured from the end of the head of the line.")]
        static float kLineLength = 5.0f;
        [Tunable]
        [TunableComment("The angle (width in radians) of the cone shape that represents the head of the line. "
            + "Initial GPE value: 2.356194 (Pi *3 / 4).")]
        static float kLineStartAngle = 2.3561945f;
        [Tunable]
        [TunableComment("The angle (width in radians) of the cone shape that represents the line. "
            + "Initial GPE value: 0.785375f (Pi / 4).")]
        static float kLineAngle = 0.7853981633975f;
        [Tunable]
        [TunableComment("Spacing factor of routing options for line head. Positive float.")]
        static float kLineStartSpacingFactor = 1.0f;
        [Tunable, TunableComment("Spacing factor of routing options for line. Positive float. Init GPE default: 1.0f")]
        static float kLineSpacingFactor = 1.0f;

        /// <summary>
        /// Played with Play3dStingIfSelectable, so only selectable sims hear them.
        /// </summary>
        static string kSuccessSting = "sting_face_paint_success";
        static string kFailureSting = "sting_face_paint_fail";

        /// <summary>
        /// Built by a field initializer when each booth is constructed, so tunable values changed
        /// afterwards do not reshape existing lines.
        /// </summary>
        private readonly SimQueueBehindSlot mLineForBooth = new SimQueueBehindSlot(SimQueue.WaitLocation.HangAroundNearObject,
            kMaximumNumberOfSimsInLine,
            Slot.RoutingSlot_0,
            kLineSlotMinDistance,
            kLineSlotMaxDistance,
            kLineLength,
            kLineStartAngle,
            kLineAngle,
            kLineStartSpacingFactor,
            kLineSpacingFactor);

        /// <summary>
        /// Run waits in, and leaves, this queue through SimLine, so every path that has joined the
        /// line removes the actor from it.
        /// </summary>
        public override SimQueue SimLine
        {
            get
            {
                return mLineForBooth;
            }
        }

        /// <summary>
        /// Pairs a pattern name, without its age/gender prefix, with the product version that
        /// selects the resource group of the CAS part key.
        /// </summary>
        struct CasPartInfo
        {
            public string Name;
            public ProductVersion ProductVersion;

            public CasPartInfo(string name, ProductVersion productVersion)
            {
                Name = name;
                ProductVersion = productVersion;
            }
        }

        /// <summary>
        /// Patterns currently offered by this booth; rebuilt by UpdateParts and read by the picker
        /// and by autonomous selection in Run.
        /// </summary>
        List<CasPartInfo> mCasPartInfos = new List<CasPartInfo>();

        /// <summary>
        /// The list is rebuilt in order: every always-available pattern, then one random pattern,
        /// then up to two distinct seasonal ones. Example: five fixed names, an empty random list
        /// and a season list of three give 5 + 0 + 2 = 7 entries.
        /// </summary>
        void UpdateParts(Season season)
        {
            mCasPartInfos.Clear();

            for (int i = 0; i < kAlwaysAvailablePatternNames.Length; i++)
            {
                mCasPartInfos.Add(new CasPartInfo(kAlwaysAvailablePatternNames[i], kAlwaysAvailablePatternVersion[i]));
            }

            int randomPatternsCount = kRandomlyAvailablePatternNames.Length;
            if (randomPatternsCount > 0)
            {
                // Takes one index into the random list, drawn with GetInt(count - 1).
                int index = RandomUtil.GetInt(randomPatternsCount - 1);
                mCasPartInfos.Add(new CasPartInfo(kRandomlyAvailablePatternNames[index], kRandomlyAvailablePatternVersion[index]));
            }

            List<string> currentSeasonParts = null;
            List<ProductVersion> currentSeasonPartsVersion = null;

            // Any season value not matched above falls through to the Spring lists.
            switch (season)
            {
                case Season.Summer:
                    // Season arrays are copied into lists so the RemoveAt calls below never touch
                    // the static tunable arrays.
                    currentSeasonParts = new List<string>(kSummerAvailablePatternNames);
                    currentSeasonPartsVersion = new List<ProductVersion>(kSummerAvailablePatternVersion);
                    break;
                case Season.Fall:
                    currentSeasonParts = new List<string>(kFallAvailablePatternNames);
                    currentSeasonPartsVersion = new List<ProductVersion>(kFallAvailablePatternVersion);
                    break;
                case Season.Winter:
                    currentSeasonParts = new List<string>(kWinterAvailablePatternNames);
                    currentSeasonPartsVersion = new List<ProductVersion>(kWinterAvailablePatternVersion);
                    break;
                case Season.Spring:
                default:
                    currentSeasonParts = new List<string>(kSpringAvailablePatternNames);
                    currentSeasonPartsVersion = new List<ProductVersion>(kSpringAvailablePatternVersion);
                    break;
            }

            if (currentSeasonParts != null)
            {
                // Two draws, and the chosen entry is removed after each, so both picks differ; a
                // list with one entry yields one pick and an empty list yields none.
                for (int i = 0; i < 2; ++i)
                {
                    int partCount = currentSeasonParts.Count;
                    if (partCount > 0)
                    {
                        int index = RandomUtil.GetInt(partCount - 1);
                        mCasPartInfos.Add(new CasPartInfo(currentSeasonParts[index], currentSeasonPartsVersion[index]));
                        currentSeasonParts.RemoveAt(index);
                        currentSeasonPartsVersion.RemoveAt(index);
                    }
                }
            }
        }

        /// <summary>
        /// Shared by all booths and keyed by SimDescriptionId; Run replaces a sim's entry each time
        /// that sim is painted.
        /// </summary>
        [PersistableStatic]
        static Dictionary<ulong, AlarmHandle> sAlarmDictionary = new Dictionary<ulong, AlarmHandle>();

        /// <summary>
        /// Only forgets the handles; the alarms themselves are not removed from any alarm manager
        /// here.
        /// </summary>
        public static void ClearAlarmStatic()
        {
            sAlarmDictionary.Clear();
        }

        /// <summary>
        /// Cancels the pending paint-removal alarm through the global alarm manager and drops its
        /// entry; returns false when the sim has no entry.
        /// </summary>
        public static bool RemoveTimer(SimDescription simDesc)
        {
            ulong id = simDesc.SimDescriptionId;

            AlarmHandle handle;
            if(sAlarmDictionary.TryGetValue(id, out handle))
            {
                AlarmManager.Global.RemoveAlarm(handle);
                sAlarmDictionary.Remove(id);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The discount factor is applied and the result truncated by the int cast: with a factor
        /// of 0.85, 50 * 0.85 = 42.5 becomes 42.
        /// </summary>
        int GetCost(Sim s)
        {
            int cost = kPaintingCost;

            if (s.HasTrait(TraitNames.FestivalFrequenter))
            {
                cost = (int) (cost * TraitTuning.FestivalFrequenterInteractionDiscount);
            }

            return cost;
        }

        /// <summary>
        /// Implements ICountsAsIndoorInteraction, which makes the booth's
        /// IsInteractionConsideredIndoors return true while it runs.
        /// </summary>
        public class GetPainted : Interaction<Sim, FacePaintingBooth>, ICountsAsIndoorInteraction
        {
            /// <summary>
            /// A single timed stage lasting kPaintingTime minutes; Run starts it with StartStages
            /// and blocks on DoLoop until it completes.
            /// </summary>
            public override void ConfigureInteraction()
            {
                TimedStage hand = new TimedStage(GetInteractionName(), kPaintingTime, false, true, true);
                Stages = new List<Sims3.Gameplay.Interactions.Stage>(new Sims3.Gameplay.Interactions.Stage[] { hand });
            }

            /// <summary>
            /// The one definition instance, added to every booth in OnStartup.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();
            sealed class Definition : InteractionDefinition<Sim, FacePaintingBooth, GetPainted>
            {

                /// <summary>
                /// Ghosts are rejected without a tooltip; a sim whose family funds are below the
                /// possibly discounted cost gets a greyed-out entry explaining the shortfall.
                /// </summary>
                protected override bool Test(Sim a, FacePaintingBooth target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a.IsGhostOrHasGhostBuff)
                    {
                        return false;
                    }

                    int cost = target.GetCost(a);
                    if (a.FamilyFunds < cost)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString("InsufficientFunds"));
                        return false;
                    }
                    return true;
                }


                /// <summary>
                /// The price is formatted into the menu name, so a FestivalFrequenter sees the
                /// discounted amount.
                /// </summary>
                protected override string GetInteractionName(Sim actor, FacePaintingBooth target, InteractionObjectPair iop)
                {
                    int cost = target.GetCost(actor);
                    return LocalizeString("GetPaintedName", cost);
                }

                /// <summary>
                /// Builds one tab with at most one row per offered pattern, and the player may pick
                /// a single row. The prefixes are tried from most to least specific, and the first
                /// one that resolves to a part covering the sim's age supplies the row.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
                {
                    SimDescription sim = parameters.Actor.SimDescription;

                    NumSelectableRows = 1;
                    headers = new List<ObjectPicker.HeaderInfo>();
                    listObjs = new List<ObjectPicker.TabInfo>();

                    headers.Add(new ObjectPicker.HeaderInfo(sLocalizationKey + ":HeadingTitle", sLocalizationKey + ":HeadingTooltip", 210));

                    List<ObjectPicker.RowInfo> list = new List<ObjectPicker.RowInfo>();

                    string[] prefixStrings = GetPainted.GetPrefixStrings(parameters.Actor as Sim);

                    FacePaintingBooth facePaintingBooth = parameters.Target as FacePaintingBooth;

                    foreach (CasPartInfo casPartInfo in facePaintingBooth.mCasPartInfos)
                    {
                        foreach(string prefix in prefixStrings)
                        {
                            CASPart casPart = new CASPart(new ResourceKey(ResourceUtils.HashString64(prefix + casPartInfo.Name), CASPart.TYPE, ResourceUtils.ProductVersionToGroupId(casPartInfo.ProductVersion)));
                            // The part's age flags must include every bit of the sim's age flag,
                            // meaning the part covers that age; parts whose key did not resolve
                            // are skipped.
                            if(casPart.Key != ResourceKey.kInvalidResourceKey && (((uint)casPart.Age & (uint)sim.Age) == (uint)sim.Age))
                            {
                                List<ObjectPicker.ColumnInfo> columns = new List<ObjectPicker.ColumnInfo>();
                                ObjectPicker.RowInfo info = new ObjectPicker.RowInfo(casPart, columns);
                                ThumbnailKey key = new ThumbnailKey(casPart.Key, (uint)casPart.BodyType, (uint)casPart.AgeGenderSpecies, ThumbnailSize.Medium);
                                columns.Add(new ObjectPicker.ThumbAndTextColumn(key, LocalizeString(casPartInfo.Name)));
                                list.Add(info);
                                // Stops after the first matching prefix so a pattern never appears
                                // twice in the picker.
                                break;
                            }
                        }
                    }

                    Sims3.UI.ObjectPicker.TabInfo tab = new Sims3.UI.ObjectPicker.TabInfo("Coupon", LocalizeString("paintTab"), list);
                    listObjs.Add(tab);
                }
            }

            /// <summary>
            /// Created in Run after the paint is applied and disposed in Cleanup.
            /// </summary>
            Sim.SwitchOutfitHelper mSwitchOutfitHelper;

            /// <summary>
            /// Returns four prefixes from most to least specific: age+gender, age+unisex,
            /// unisex+gender and unisex+unisex, for example "af", "au", "uf", "uu" for an adult
            /// female. Ages without a case leave the first two entries null, and concatenating onto
            /// null yields just the suffix, so a toddler female gets "f", "u", "uf", "uu".
            /// </summary>
            static string[] GetPrefixStrings(Sim actor)
            {
                SimDescription myDesc = actor.SimDescription;
                string[] prefixStrings = new string[4];

                switch(myDesc.Age)
                {
                    case CASAgeGenderFlags.YoungAdult:
                    case CASAgeGenderFlags.Adult:
                        prefixStrings[0] = "a";
                        prefixStrings[1] = "a";
                        break;
                    case CASAgeGenderFlags.Elder:
                        prefixStrings[0] = "e";
                        prefixStrings[1] = "e";
                        break;
                    case CASAgeGenderFlags.Teen:
                        prefixStrings[0] = "t";
                        prefixStrings[1] = "t";
                        break;
                    case CASAgeGenderFlags.Child:
                        prefixStrings[0] = "c";
                        prefixStrings[1] = "c";
                        break;
                }
                prefixStrings[2] = "u";
                prefixStrings[3] = "u";

                if(myDesc.IsFemale)
                {
                    prefixStrings[0] += "f";
                    prefixStrings[2] += "f";
                }
                else
                {
                    prefixStrings[0] += "m";
                    prefixStrings[2] += "m";
                }

                prefixStrings[1] += "u";
                prefixStrings[3] += "u";

                return prefixStrings;
            }

            /// <summary>
            /// Run resolves a pattern, waits in line, re-checks funds and charges. It then rolls
            /// for failure, applies the paint, arms the removal alarm, plays the outcome and grants
            /// tickets. It returns false on failure even though the sim has already paid and been
            /// painted.
            /// </summary>
            protected override bool Run()
            {
                SimDescription myDesc = Actor.SimDescription;
                string[] prefixStrings = GetPrefixStrings(Actor);

                // The picker row carries the CASPart itself; when nothing was picked, only an
                // autonomous run may choose one here.
                object outfit = GetSelectedObject();
                if (outfit == null || !(outfit is CASPart))
                {
                    if(Autonomous == true)
                    {
                        // The booth's list is copied so that removing tried entries does not
                        // change what the booth offers.
                        List<FacePaintingBooth.CasPartInfo> casPartInfos = new List<FacePaintingBooth.CasPartInfo>(Target.mCasPartInfos);

                        outfit = null;

                        // Random entries are tried without repeats until one resolves for the
                        // sim's age and gender or the list runs out.
                        while (casPartInfos.Count > 0 && outfit == null)
                        {
                            FacePaintingBooth.CasPartInfo casPartInfo = RandomUtil.GetRandomObjectFromList(casPartInfos);
                            casPartInfos.Remove(casPartInfo);

                            foreach (string prefix in prefixStrings)
                            {
                                CASPart casPart = new CASPart(new ResourceKey(ResourceUtils.HashString64(prefix + casPartInfo.Name), CASPart.TYPE, ResourceUtils.ProductVersionToGroupId(casPartInfo.ProductVersion)));
                                if (casPart.Key != ResourceKey.kInvalidResourceKey && (((uint)casPart.Age & (uint)myDesc.Age) == (uint)myDesc.Age))
                                {
                                    outfit = casPart;
                                    break;
                                }
                            }
                        }
                    }

                    // With no usable part, the interaction ends before routing or charging.
                    if(outfit == null || !(outfit is CASPart))
                    {
                        return false;
                    }
                }

                // If the wait times out or the route fails, Run returns before the sim is charged.
                if (!RouteToBoothAndWaitInLine())
                {
                    return false;
                }

                // Funds are checked again because time passes while waiting in line; a sim that
                // can no longer pay leaves the queue so the next sim can advance.
                int cost = Target.GetCost(Actor);
                if (Actor.FamilyFunds < cost)
                {
                    Target.SimLine.RemoveFromQueue(Actor);
                    return false;
                }
                // The swap to Everyday happens before oldOutfitCategory is captured below, so the
                // outfit switch after painting targets Everyday.
                if (Actor.CurrentOutfitCategory == OutfitCategories.BeachWear)
                {
                    Actor.SwitchToOutfitWithSpin(OutfitCategories.Everyday, 0);
                }

                CASPart outfitPart = (CASPart)outfit;

                // Money is taken before the failure roll, so a failed painting is still paid for.
                Actor.ModifyFunds(-cost);

                StandardEntry();
                BeginCommodityUpdates();
                EnterStateMachine("FacePaintingBooth", "Enter", "x");
                SetActor("Booth", Target);
                AnimateSim("GoInside");

                // The sim stays hidden inside the booth until FadeIn after the stage finishes.
                Actor.FadeOut(true, false);

                float failOdds = kFailureOdds;

                // Unlucky is tested before Lucky, so only one modifier ever applies.
                if (Actor.HasTrait(TraitNames.Unlucky))
                {
                    failOdds += kUnluckyOddMod;
                }
                else if (Actor.HasTrait(TraitNames.Lucky))
                {
                    failOdds += kLuckyOddMod;
                }

                // Clamping keeps the value a valid probability for RandomChance01 whatever the
                // tuning.
                if (failOdds > 1.0f)
                {
                    failOdds = 1.0f;
                }

                if (failOdds < 0.0f)
                {
                    failOdds = 0.0f;
                }

                bool failed = false;

                // On a hit, random failure patterns are tried; an index whose prefixes all fail to
                // resolve is removed so it is not drawn again.
                if (RandomUtil.RandomChance01(failOdds))
                {
                    List<string> failParts = new List<string>(kFailPatternNames);
                    List<ProductVersion> failPartVersion = new List<ProductVersion>(kFailPatternVersion);

                    while (failParts.Count > 0 && failed == false)
                    {
                        int randIndex = RandomUtil.GetInt(failParts.Count - 1);

                        foreach (string prefix in prefixStrings)
                        {
                            CASPart casPart = new CASPart(new ResourceKey(ResourceUtils.HashString64(prefix + failParts[randIndex]), CASPart.TYPE, ResourceUtils.ProductVersionToGroupId(failPartVersion[randIndex])));
                            if (casPart.Key != ResourceKey.kInvalidResourceKey && (((uint)casPart.Age & (uint)myDesc.Age) == (uint)myDesc.Age))
                            {
                                // The chosen failure part replaces the selected pattern, and
                                // failed is set only once a part actually resolves.
                                outfitPart = casPart;
                                failed = true;
                                break;
                            }
                        }

                        if (failed == false)
                        {
                            failParts.RemoveAt(randIndex);
                            failPartVersion.RemoveAt(randIndex);
                        }
                    }
                }

                // The timed stage starts here, so the painting time runs while the paint and alarm
                // are set up, before DoLoop waits.
                StartStages();

                OutfitCategories oldOutfitCategory = Actor.CurrentOutfitCategory;

                // Stores the paint on the sim's outfits; the switch helper then re-dresses the sim
                // in its current category so the paint becomes visible.
                myDesc.ApplyFacePaintToOutfits(outfitPart);

                mSwitchOutfitHelper = new Sim.SwitchOutfitHelper(Actor, oldOutfitCategory, 0);
                if(mSwitchOutfitHelper != null)
                {
                    mSwitchOutfitHelper.Start();
                    mSwitchOutfitHelper.ChangeOutfit();
                }
                ulong myId = myDesc.SimDescriptionId;

                AlarmHandle handle;
                // An existing alarm for this sim is removed first, so repainting restarts the
                // wear-off timer and the Add below never meets a duplicate key.
                if(sAlarmDictionary.TryGetValue(myId, out handle))
                {
                    Actor.RemoveAlarm(handle);
                    sAlarmDictionary.Remove(myId);
                }

                // An AlwaysPersisted alarm that calls RemoveFacePaint after kTimeTillWearsOff
                // hours; its handle is stored for RemoveTimer.
                handle = Actor.AddAlarm(kTimeTillWearsOff, TimeUnit.Hours, myDesc.RemoveFacePaint, "Remove Facepaint Alarm", AlarmType.AlwaysPersisted);
                sAlarmDictionary.Add(myId, handle);

                // Blocks until the timed stage reports completion.
                DoLoop(ExitReason.StageComplete);

                Actor.FadeIn(true);

                // Tells the HUD model that this sim's appearance changed after the outfit update.
                HudModel hudModel = (HudModel)Responder.Instance.HudModel;
                if (hudModel != null)
                {
                    hudModel.OnSimAppearanceChanged(Actor.ObjectId);
                }
                hudModel = null;

                AnimateSim("Exit");

                // Only a successful painting raises kHaveFacePainted; both outcomes play a sting
                // and a random reaction from their own list.
                if (failed == true)
                {
                    Actor.Play3dStingIfSelectable(kFailureSting);
                    Actor.PlayReaction(RandomUtil.GetRandomObjectFromList(kFailReactions), ReactionSpeed.ImmediateWithoutOverlay);
                }
                else
                {
                    Actor.Play3dStingIfSelectable(kSuccessSting);

                    EventTracker.SendEvent(EventTypeId.kHaveFacePainted, Actor);

                    Actor.PlayReaction(RandomUtil.GetRandomObjectFromList(kSuccessReactions), ReactionSpeed.ImmediateWithoutOverlay);
                }

                // The success flag decides how commodity updates end.
                EndCommodityUpdates(!failed);

                // The queue slot is released before StandardExit; tickets are granted after both
                // outcomes.
                Target.SimLine.RemoveFromQueue(Actor);
                StandardExit();
                GiveTickets();

                return !failed;
            }

            /// <summary>
            /// Disposing the helper here releases it on every exit path, including runs that never
            /// reached the outfit switch, when it stays null.
            /// </summary>
            public override void Cleanup()
            {
                if (mSwitchOutfitHelper != null)
                {
                    mSwitchOutfitHelper.Dispose();
                    mSwitchOutfitHelper = null;
                }
                base.Cleanup();
            }

            /// <summary>
            /// Waits for the actor's turn, rerouting when its place in line changes. It then pushes
            /// other sims out of the footprint at routing slot 0 and returns whether routing to
            /// that slot succeeded.
            /// </summary>
            bool RouteToBoothAndWaitInLine()
            {
                if (!Target.SimLine.WaitForTurn(Actor.CurrentInteraction, SimQueue.WaitBehavior.RerouteWhenPlaceChanges, ExitReason.Default, kTimeToWaitInLine))
                {
                    return false;
                }
                Target.PushSimsFromFootprint((uint)Slot.RoutingSlot_0, Actor, null, true);
                return Actor.RouteToSlot(Target, Slot.RoutingSlot_0);
            }

            /// <summary>
            /// Only selectable sims on a festival lot qualify. The ticket method is found by
            /// reflection with ignoreCase and throwOnBindFailure both false, so a missing or
            /// mismatched method yields null and no tickets are given.
            /// </summary>
            void GiveTickets()
            {
                if (Actor.IsSelectable && Actor.LotCurrent.GetMetaAutonomyType == Lot.MetaAutonomyType.FestivalLot)
                {
                    Type type = Type.GetType("Sims3.Gameplay.Objects.Miscellaneous.FestivalTicket,Sims3GameplayObjects");
                    string name = "GrantFestivalTickets";
                    GetPainted.FestivalTicketDelegate festivalTicketDelegate = Delegate.CreateDelegate(typeof(GetPainted.FestivalTicketDelegate), type, name, false, false) as GetPainted.FestivalTicketDelegate;
                    if (festivalTicketDelegate != null)
                    {
                        festivalTicketDelegate(Actor, kNumFestivalTicketsForGettingPainted);
                    }
                }
            }

            /// <summary>
            /// Must match the signature of the static GrantFestivalTickets method that GiveTickets
            /// binds by reflection.
            /// </summary>
            public delegate bool FestivalTicketDelegate(Sim sim, int numTickets);
        }

        /// <summary>
        /// Called with a running interaction; any interaction implementing the marker interface,
        /// such as GetPainted, counts as indoors, and all others do not.
        /// </summary>
        public bool IsInteractionConsideredIndoors(InteractionInstance instance)
        {
            if (instance is Sims3.Gameplay.Interfaces.ICountsAsIndoorInteraction)
            {
                return true;
            }
            return false;
        }
    }
}
