/*
 * Puts holiday lights on other households' homes when the season turns to winter, removes them
 * when winter ends, and offers door interactions for setting lights on the player's own lots. On a
 * season-transition event, ApplyLightsToWorld queues a random share of eligible residential lots.
 * An hourly repeating alarm then runs TrickleOnHouseLights, which lights a fixed batch per pulse
 * and cancels itself once the queue is empty. Every lit lot id is recorded so TurnOffLightsInWorld
 * can switch it off later. Custom RGB choices are kept per lot id, and PostLoadInit prunes them
 * and clears all state when ProductVersion.EP8 isn't installed.
 */
using System;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.UI.Hud;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Seasons
{
    [Persistable]
    public class HolidayHouseLights
    {
        private static readonly string sLocalizationKey = "Gameplay/Seasons/HolidayHouseLights:";
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + name, parameters);
        }

        /// <summary>
        /// Hanging is passed to SetHolidayHouseLightsColor as type 0 and Strip as type 1.
        /// </summary>
        public enum LightType
        {
            Hanging,
            Strip,
        };

        /// <summary>
        /// In the preset interaction, None switches lights off and MultiColored sets the
        /// multicolored flag. Every other value is turned into an RGB triple in Run.
        /// </summary>
        public enum LightColor
        {
            None,
            Red,
            Green,
            Blue,
            Yellow,
            Purple,
            White,
            MultiColored,
        };

        #region Tuning variables

            // the percentage of lots that will get lights, based on system performance. 4 possable values here, one for each performance level; low, medium, high, uber. values should be 0.0 - 1.0
            [Tunable]
            [TunableComment("The percentage non-player lots that will get lights, based on system performance. Low, Medium, High, Uber. 0.0 - 1.0")]
            private static float[] kPercentageOfLotsToGetLights = new float[] { 0.3f, 0.5f, 0.7f, 0.9f };

            [Tunable]
            [TunableComment("The chance of a non-player lot getting multicolored lights. If this fails they will just get white lights. 0.0 - 1.0")]
            private static float kChanceOfGettingMulticoloredLights = 0.4f;

            [Tunable]
            [TunableComment("The chance of a non-player lot getting hanging lights. If this fails they will just get normal strip lights. 0.0 - 1.0")]
            private static float kChanceOfGettingHangingLights = 0.4f;

            [Tunable]
            [TunableComment("The amount of time, in sim hours, before all holiday house lights should be applied to the world. 0.0+")]
            private static float kHoursToApplyAllLights = 12f;

        #endregion

        /// <summary>
        /// Registered at most once by PostLoadInit and removed by PostLoadShutdown; null while no
        /// listener is registered.
        /// </summary>
        private static EventListener sSeasonChangedListener = null;

        /// <summary>
        /// kInvalidHandle means no trickle is running; TrickleOnHouseLights resets it when its
        /// queue empties.
        /// </summary>
        [PersistableStatic(false)]
        private static AlarmHandle sTurnOnLightsAlarm = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Lot ids still waiting for lights. Entries are always taken from the front, and the list
        /// is set to null once drained.
        /// </summary>
        [PersistableStatic(false)]
        private static List<ulong> sLotsThatNeedLights = null;

        /// <summary>
        /// Lot ids lit by the trickle. While non-null, it also stops ApplyLightsToWorld from
        /// queueing again, until TurnOffLightsInWorld sets it back to null.
        /// </summary>
        [PersistableStatic(false)]
        private static List<ulong> sLotsWithLights = null;

        /// <summary>
        /// Batch size for each alarm pulse; zero when no trickle is active.
        /// </summary>
        [PersistableStatic(false)]
        private static int sNumLightsToApplyPerPulse = 0;

        /// <summary>
        /// Kept null rather than empty: the clear and prune paths null it when its count drops to
        /// zero.
        /// </summary>
        [PersistableStatic(false)]
        private static Dictionary<ulong, List<int>> sCustomLightColors = null; //the int list should always contain three ints, RGB color values from 0-255


        /// <summary>
        /// This and the next two counts report 0 when their collection is null.
        /// </summary>
        public static int LotsWithLights
        {
            get
            {
                if (sLotsWithLights != null)
                {
                    return sLotsWithLights.Count;
                }

                return 0;
            }
        }

        public static int LotsThatNeedLights
        {
            get
            {
                if (sLotsThatNeedLights != null)
                {
                    return sLotsThatNeedLights.Count;
                }

                return 0;
            }
        }

        public static int CustomLightColorCount
        {
            get
            {
                if (sCustomLightColors != null)
                {
                    return sCustomLightColors.Count;
                }

                return 0;
            }
        }


        public static void PostLoadInit()
        {
            // Without ProductVersion.EP8, any pending trickle alarm is cancelled and all stored
            // lists are dropped, so no lights state carries on.
            if (!GameUtils.IsInstalled(ProductVersion.EP8))
            {
                if (sTurnOnLightsAlarm != AlarmHandle.kInvalidHandle)
                {
                    AlarmManager.Global.RemoveAlarm(sTurnOnLightsAlarm);
                }

                if (sLotsThatNeedLights != null)
                {
                    sLotsThatNeedLights = null;
                }

                if (sLotsWithLights != null)
                {
                    sLotsWithLights = null;
                }

                if (sCustomLightColors != null)
                {
                    sCustomLightColors = null;
                }

                return;
            }

            // On vacation, nothing is registered, so no season change applies or removes lights.
            if (GameUtils.IsOnVacation())
            {
                return;
            }

            // The null check keeps a repeated PostLoadInit from adding a second listener.
            if (sSeasonChangedListener == null)
            {
                sSeasonChangedListener = EventTracker.AddListener(EventTypeId.kSeasonTransition, SeasonChanged);
            }

            if ((sCustomLightColors != null) && (sCustomLightColors.Count > 0))
            {
                // Keys are gathered first and removed afterwards, because removing from a
                // Dictionary while enumerating it throws InvalidOperationException.
                List<ulong> lotsToRemove = new List<ulong>();

                foreach (KeyValuePair<ulong, List<int>> colorListMap in sCustomLightColors)
                {
                    ulong key = colorListMap.Key;

                    // Drops colors for any lot that is neither the active household's home nor a
                    // lot with venue property data.
                    if (!DoesSimOwnLot(key))
                    {
                        lotsToRemove.Add(key);
                    }
                }

                foreach (ulong key in lotsToRemove)
                {
                    sCustomLightColors.Remove(key);
                }

                // Restores the null-when-empty convention after pruning.
                if (sCustomLightColors.Count == 0)
                {
                    sCustomLightColors = null;
                }
            }
        }

        public static void PostLoadShutdown()
        {
            if (sSeasonChangedListener != null)
            {
                // Nulled so that the next PostLoadInit registers a fresh listener.
                EventTracker.RemoveListener(sSeasonChangedListener);
                sSeasonChangedListener = null;
            }
        }

        private static ListenerAction SeasonChanged(Event e)
        {
            SeasonTransitionEvent stEvent = e as SeasonTransitionEvent;
            Season preSeason = stEvent.PreviousSeason;
            Season curSeason = stEvent.CurrentSeason;

            // A transition to the same season changes nothing. Keep leaves the listener registered
            // for later transitions.
            if ((stEvent == null) || (preSeason == curSeason))
            {
                return ListenerAction.Keep;
            }

            // Leaving winter removes the lights and entering winter starts adding them; all other
            // transitions are ignored.
            if (preSeason == Season.Winter)
            {
                //force all Lights off
                TurnOffLightsInWorld();
            }
            else if (curSeason == Season.Winter)
            {
                //need to apply lights to the world over time, otherwise framerate gets awful
                ApplyLightsToWorld();
            }

            return ListenerAction.Keep;
        }

        private static List<Lot> GetValidLots()
        {
            // Stays null unless Lazy.Add adds a lot, so callers must handle a null result.
            List<Lot> lots = null;

            foreach (Lot lot in LotManager.AllLots)
            {
                // Qualifying lots are non-world, residential and occupied, and are not the active
                // household's home.
                if ((!lot.IsWorldLot) && (Household.ActiveHousehold.LotHome != lot) && (lot.IsResidentialLot) && (lot.Household != null))
                {
                    Lazy.Add(ref lots, lot);
                }
            }

            return lots;
        }

        private static void TrickleOnHouseLights()
        {
            // Having nothing queued counts as finished, so the alarm is torn down on this pulse.
            bool done = ((sLotsThatNeedLights == null) || (sLotsThatNeedLights.Count == 0));

            if (!done)
            {
                for (int i = 0; i < sNumLightsToApplyPerPulse; ++i)
                {
                    // Always takes the front entry. The entry is removed below even when GetLot
                    // returns null, so lots that no longer exist are skipped without being lit.
                    ulong lotID = sLotsThatNeedLights[0];
                    Lot lot = LotManager.GetLot(lotID);

                    if (lot != null)
                    {
                        bool multicolored = RandomUtil.RandomChance01(kChanceOfGettingMulticoloredLights);
                        // 0 selects hanging lights and 1 selects strip lights. With a chance of
                        // 0.4, about four lots in ten get hanging lights.
                        ushort type = (RandomUtil.RandomChance01(kChanceOfGettingHangingLights) ? (ushort)0 : (ushort)1);
                        // White (1,1,1) is passed as the color; multicolored lots set the flag
                        // alongside it.
                        lot.SetHolidayHouseLightsColor(true, multicolored, type, 1f, 1f, 1f);
                        Lazy.Add(ref sLotsWithLights, lotID);
                    }

                    sLotsThatNeedLights.RemoveAt(0);

                    // Stops mid-batch when the queue drains, so the next iteration doesn't index
                    // an empty list.
                    if (sLotsThatNeedLights.Count == 0)
                    {
                        done = true;
                        break;
                    }
                }
            }

            // Tears down only the trickle state. sLotsWithLights stays set so the lights can still
            // be switched off at winter's end.
            if (done)
            {
                AlarmManager.Global.RemoveAlarm(sTurnOnLightsAlarm);
                sTurnOnLightsAlarm = AlarmHandle.kInvalidHandle;
                sLotsThatNeedLights = null;
                sNumLightsToApplyPerPulse = 0;
            }
        }

        private static bool DoesSimOwnLot(ulong lotId)
        {
            // Ownership here means the lot is the active household's home or has venue property
            // data in the real-estate model.
            Lot lot = LotManager.GetLot(lotId);

            if (lot == Household.ActiveHousehold.LotHome)
            {
                return true;
            }

            IPropertyData data = RealEstateModel.Instance.GetVenuePropertyData(lotId);

            return (data != null);
        }

        /// <summary>
        /// Decides whether the light interactions appear on a door. Both the preset and custom
        /// interactions use this test.
        /// </summary>
        private static bool SharedInteractionTest(Door target)
        {
            if (!GameUtils.IsInstalled(ProductVersion.EP8))
            {
                return false;
            }

            Lot lot = target.LotCurrent;

            // A lot other than home qualifies only with venue property data, or when testing
            // cheats are enabled.
            if (lot != Household.ActiveHousehold.LotHome)
            {
                IPropertyData data = RealEstateModel.Instance.GetVenuePropertyData(lot.LotId);

                if ((data == null) && (!Cheats.sTestingCheatsEnabled))
                {
                    return false;
                }
            }

            // A lot with no roof can't get house lights, so its doors offer no options.
            if (!World.HasAnyRoof(lot.LotId))
            {
                return false;
            }

            // On community lots, a door qualifies only when its routing slots lie both outside and
            // inside, so it must be an exterior door.
            if (lot.IsCommunityLot)
            {
                bool hasOutsideDoor = false;
                bool hasInsideDoor = false;

                foreach (Slot slot in target.GetRoutingSlots())
                {
                    if (World.IsPositionOutside(target.GetSlotPosition(slot)))
                    {
                        hasOutsideDoor = true;
                    }
                    else
                    {
                        hasInsideDoor = true;
                    }
                }

                return (hasOutsideDoor && hasInsideDoor);
            }

            // On other lots, only the default front door offers the menu.
            return (lot.GetFrontDoor(eFrontDoorType.kDefaultFrontDoor) == target);
        }


        public static void ApplyLightsToWorld()
        {
            // Returns early once any lot has been recorded as lit, so a second call this winter
            // adds nothing.
            if (sLotsWithLights != null)
            {
                return;
            }

            float percentageOfLots = kPercentageOfLotsToGetLights[3]; //up the uber limit to avoid edge cases

            // Low, Med and High use entries 0–2; any other processor level keeps entry 3.
            switch (DeviceConfig.GetProcessorLevel())
            {
                case DeviceConfig.ProcessorLevel.Low:
                    {
                        percentageOfLots = kPercentageOfLotsToGetLights[0];
                        break;
                    }

                case DeviceConfig.ProcessorLevel.Med:
                    {
                        percentageOfLots = kPercentageOfLotsToGetLights[1];
                        break;
                    }

                case DeviceConfig.ProcessorLevel.High:
                    {
                        percentageOfLots = kPercentageOfLotsToGetLights[2];
                        break;
                    }
            }

            List<Lot> validLots = GetValidLots();

            if ((validLots == null) || (validLots.Count == 0))
            {
                return;
            }

            // Shuffled so that the cut below keeps a random subset rather than the first lots in
            // LotManager order.
            RandomUtil.RandomizeListOfObjects(validLots);

            // The cast truncates. For example, 25 valid lots at 0.5 gives 12, and RemoveRange then
            // drops the other 13.
            int numLotsToGetLights = (int)(validLots.Count * percentageOfLots);
            validLots.RemoveRange(numLotsToGetLights, (validLots.Count - numLotsToGetLights));

            foreach (Lot lot in validLots)
            {
                Lazy.Add(ref sLotsThatNeedLights, lot.LotId);
            }

            // Spreads the lots over kHoursToApplyAllLights pulses and rounds to the nearest whole
            // number. For example, 30 lots / 12 + 0.5 = 3.0 gives 3, and 12 lots gives 1.5, which
            // truncates to 1.
            sNumLightsToApplyPerPulse = (int)((float)numLotsToGetLights / kHoursToApplyAllLights + 0.5f);
            // Keeps at least one per pulse. For example, 3 lots give 0.75, which truncates to 0
            // and is raised to 1. When no lot survives the cut, the queue stays null and the first
            // pulse cancels the alarm.
            sNumLightsToApplyPerPulse = Math.Max(sNumLightsToApplyPerPulse, 1);
            // The first pulse fires one hour from now, then one fires every hour until
            // TrickleOnHouseLights removes the alarm.
            sTurnOnLightsAlarm = AlarmManager.Global.AddAlarmRepeating(1f, TimeUnit.Hours, TrickleOnHouseLights, 1f, TimeUnit.Hours, "Trick On Holiday House Lights", AlarmType.AlwaysPersisted, null);
        }

        public static void TurnOffLightsInWorld()
        {
            if (sLotsWithLights == null)
            {
                return;
            }

            // Only lots lit by the trickle are switched off. Lights the player set through the
            // door interactions aren't in this list.
            foreach (ulong lotId in sLotsWithLights)
            {
                Lot lot = LotManager.GetLot(lotId);

                if (lot != null)
                {
                    lot.SetHolidayHouseLightsColor(false, false, 0, 1f, 1f, 1f);
                }
            }

            sLotsWithLights.Clear();
            // Set back to null so ApplyLightsToWorld's guard allows lights again next winter.
            sLotsWithLights = null;
        }

        /// <summary>
        /// Returns the stored list itself, or null when the lot has no custom color; changes made
        /// by a caller affect the stored entry.
        /// </summary>
        public static List<int> GetCustomLightColorForLot(ulong lotId)
        {
            if ((sCustomLightColors == null) || (sCustomLightColors.Count == 0))
            {
                return null;
            }

            List<int> colors;

            if (!sCustomLightColors.TryGetValue(lotId, out colors))
            {
                return null;
            }

            return colors;
        }

        /// <summary>
        /// Adds a new entry or replaces an existing one, storing the list reference as given. The
        /// only caller clamps three values before storing them.
        /// </summary>
        public static void SetCustomLightColorForLot(ulong lotId, List<int> colors)
        {
            if (sCustomLightColors == null)
            {
                sCustomLightColors = new Dictionary<ulong, List<int>>();
            }

            if (sCustomLightColors.ContainsKey(lotId))
            {
                sCustomLightColors[lotId] = colors;
            }
            else
            {
                sCustomLightColors.Add(lotId, colors);
            }
        }

        /// <summary>
        /// Removes a lot's custom color and nulls the dictionary when that removal empties it.
        /// </summary>
        public static void ClearCustomLightColorsForLot(ulong lotID)
        {
            if (sCustomLightColors == null)
            {
                return;
            }

            if (sCustomLightColors.ContainsKey(lotID))
            {
                sCustomLightColors.Remove(lotID);
            }

            if (sCustomLightColors.Count == 0)
            {
                sCustomLightColors = null;
            }
        }

        /// <summary>
        /// Immediate door interaction that applies a preset color and light type to the door's lot.
        /// Each menu entry is its own Definition instance carrying the chosen values.
        /// </summary>
        public class SetHolidayHouseLights : ImmediateInteraction<Sim, Door>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected Lot mLot;


            public override void Init(ref InteractionInstanceParameters parameters)
            {
                base.Init(ref parameters);
                // The lot is taken from the door when the interaction is set up, and Run works on
                // that lot.
                mLot = base.Target.LotCurrent;
            }

            protected override bool Run()
            {
                if (mLot != null)
                {
                    Definition definition = InteractionDefinition as Definition;

                    if (definition == null)
                    {
                        return false;
                    }
                    LightColor light = definition.mHolidayHouseLightColors;
                    LightType type = definition.mLightType;
                    // Channels start at 0, so None and MultiColored pass black. Each named color
                    // sets only the channels it needs, and Blue is mixed with some green.
                    float red = 0f;
                    float green = 0f;
                    float blue = 0f;

                    switch (light)
                    {
                        case LightColor.White:
                            red = 1f;
                            green = 1f;
                            blue = 1f;
                            break;

                        case LightColor.Red:
                            red = 1f;
                            break;

                        case LightColor.Green:
                            green = 1f;
                            break;

                        case LightColor.Blue:
                            green = 0.35f; 
                            blue = 1f;
                            break;

                        case LightColor.Yellow:
                            red = 1f;
                            green = 1f;
                            break;

                        case LightColor.Purple:
                            red = 1f;
                            blue = 1f;
                            break;
                    }

                    ushort lighttype = 0;

                    switch (type)
                    {
                        case LightType.Strip:
                            lighttype = 1;
                            break;
                    }

                    // Choosing None switches the lot's lights off.
                    bool on = (light != LightColor.None);
                    mLot.SetHolidayHouseLightsColor(on, light == LightColor.MultiColored, lighttype, red, green, blue);

                    // The applied-lights event is sent only when lights are switched on.
                    if (on)
                    {
                        EventTracker.SendEvent(EventTypeId.kAppliedHolidayHouseLights);
                    }

                    return true;
                }

                return false;
            }

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, Door, SetHolidayHouseLights>
            {


                private const string kLightLocPrefix = "Gameplay/Abstracts/LightGameObject:";

                public LightColor mHolidayHouseLightColors;
                public LightType mLightType;

                /// <summary>
                /// Holds the localized label for one menu entry.
                /// </summary>
                public string mMenuText = string.Empty;

                public Definition()
                {
                }

                /// <summary>
                /// Leaves mLightType at its default, Hanging, the first enum value.
                /// </summary>
                public Definition(string menuText, LightColor holidayHouseLightColors)
                {
                    mMenuText = Localization.LocalizeString(kLightLocPrefix + menuText, new object[0]);
                    mHolidayHouseLightColors = holidayHouseLightColors;
                }

                public Definition(string menuText, LightColor holidayHouseLightColors, LightType type)
                {
                    mMenuText = Localization.LocalizeString(kLightLocPrefix + menuText, new object[0]);
                    mHolidayHouseLightColors = holidayHouseLightColors;
                    mLightType = type;
                }        

                protected override string GetInteractionName(Sim a, Door target, InteractionObjectPair iop)
                {
                    return mMenuText;
                }

                /// <summary>
                /// None sits directly under the house-lights menu. Every color sits in a Hanging or
                /// Strip submenu under it.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    if (mHolidayHouseLightColors == LightColor.None)
                    {
                        return new string[] { LocalizeString("HolidayHouseLights") + Localization.Ellipsis };
                    }
                    else
                    {
                        return new string[] { LocalizeString("HolidayHouseLights") + Localization.Ellipsis, LocalizeString(mLightType == LightType.Hanging ? "Hanging" : "Strip") + Localization.Ellipsis };
                    }
                }

                protected override bool Test(Sim a, Door target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return SharedInteractionTest(target);
                }

                /// <summary>
                /// Builds the menu from fresh Definitions, offering each of the seven colors once
                /// as hanging and once as strip, which makes 14 entries. None is added only when
                /// the lot's lights are already on.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Door target, List<InteractionObjectPair> results)
                {
                    
                    if (target.LotCurrent.AreHolidayHouseLightsEnabled)
                    {
                        results.Add(new InteractionObjectPair(new Definition("None", LightColor.None), target));
                    }

                    results.Add(new InteractionObjectPair(new Definition("White", LightColor.White), target));
                    results.Add(new InteractionObjectPair(new Definition("White", LightColor.White, LightType.Strip), target));

                    results.Add(new InteractionObjectPair(new Definition("Red", LightColor.Red), target));
                    results.Add(new InteractionObjectPair(new Definition("Red", LightColor.Red, LightType.Strip), target));

                    results.Add(new InteractionObjectPair(new Definition("Green", LightColor.Green), target));
                    results.Add(new InteractionObjectPair(new Definition("Green", LightColor.Green, LightType.Strip), target));

                    results.Add(new InteractionObjectPair(new Definition("Blue", LightColor.Blue), target));
                    results.Add(new InteractionObjectPair(new Definition("Blue", LightColor.Blue, LightType.Strip), target));

                    results.Add(new InteractionObjectPair(new Definition("Yellow", LightColor.Yellow), target));
                    results.Add(new InteractionObjectPair(new Definition("Yellow", LightColor.Yellow, LightType.Strip), target));

                    results.Add(new InteractionObjectPair(new Definition("Purple", LightColor.Purple), target));
                    results.Add(new InteractionObjectPair(new Definition("Purple", LightColor.Purple, LightType.Strip), target));

                    results.Add(new InteractionObjectPair(new Definition("MultiColored", LightColor.MultiColored), target));
                    results.Add(new InteractionObjectPair(new Definition("MultiColored", LightColor.MultiColored, LightType.Strip), target));
                }
            }
        }       
        
        /// <summary>
        /// Door interaction that asks for an RGB triple, applies it to the lot as hanging or strip
        /// lights, and stores it per lot. The stored value becomes the dialog's starting text next
        /// time.
        /// </summary>
        public class SetHolidayHouseLightsCustom : ImmediateInteraction<Sim, Door>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected Lot mLot;

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, Door, SetHolidayHouseLightsCustom>
            {
                public LightType mLightType;

                public Definition()
                {
                }

                public Definition(LightType type)
                {
                    mLightType = type;
                }

                protected override bool Test(Sim actor, Door target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return SharedInteractionTest(target); 
                }

                protected override string GetInteractionName(Sim actor, Door target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString("Gameplay/Objects/PerformanceObjects/LightObject:SettingCustomColor", new object[0]) + Localization.Ellipsis;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { LocalizeString("HolidayHouseLights") + Localization.Ellipsis, LocalizeString(mLightType == LightType.Hanging ? "Hanging" : "Strip") + Localization.Ellipsis };
                }

                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Door target, List<InteractionObjectPair> results)
                {
                    // Adds two menu entries, one for strip lights and one for hanging lights;
                    // GetPath places each in its submenu.
                    results.Add(new InteractionObjectPair(new Definition(LightType.Strip), target));
                    results.Add(new InteractionObjectPair(new Definition(LightType.Hanging), target)); 
                }
            }

            public override void Init(ref InteractionInstanceParameters parameters)
            {
                base.Init(ref parameters);
                mLot = base.Target.LotCurrent;
            }

            protected override bool Run()
            {
                if (mLot != null)
                {
                    List<int> currentColors = GetCustomLightColorForLot(mLot.LotId);

                    // A lot with no stored color starts the dialog at white, 255,255,255.
                    if (currentColors == null)
                    {
                        currentColors = new List<int>();
                        currentColors.Add(255);
                        currentColors.Add(255);
                        currentColors.Add(255);
                    }

                    // The dialog is prefilled with the current values joined by commas, for
                    // example "255,128,0". Parsing replaces currentColors, and a failed parse
                    // returns false without changing anything.
                    if (ParserFunctions.ParseCommaSeperatedInt(StringInputDialog.Show(Localization.LocalizeString("Gameplay/Abstracts/LightGameObject:SettingCustomColor", new object[0]), Localization.LocalizeString("Gameplay/Abstracts/LightGameObject:CustomColorDialog", new object[0]), currentColors[0] + "," + currentColors[1] + "," + currentColors[2]), out currentColors))
                    {
                        // Exactly three numbers are required; any other count changes nothing.
                        if (currentColors.Count != 3)
                        {
                            return false;
                        }

                        for (int i = 0; i < 3; ++i)
                        {
                            // Out-of-range input is clamped, for example 300 becomes 255 and -5
                            // becomes 0.
                            currentColors[i] = MathUtils.Clamp(currentColors[i], 0, 255);
                        }

                        LightType type = (InteractionDefinition as Definition).mLightType;

                        ushort lighttype = 0;

                        switch (type)
                        {
                            case LightType.Strip:
                                lighttype = 1;
                                break;
                        }

                        // Scales each channel to 0–1; for example, 128 becomes 128 / 255 ≈ 0.502.
                        mLot.SetHolidayHouseLightsColor(true, false, lighttype, (currentColors[0] / 255f), (currentColors[1] / 255f), (currentColors[2] / 255f));
                        // Saved after applying, so the dialog reopens with these values and
                        // PostLoadInit can prune them.
                        SetCustomLightColorForLot(mLot.LotId, currentColors);

                        EventTracker.SendEvent(EventTypeId.kAppliedHolidayHouseLights);

                        return true;
                    }
                }

                return false;
            }
        }
    }
}
