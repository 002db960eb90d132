/*
 * Holds the per-venue-type tuning that meta autonomy reads to decide how strongly a Sim is drawn
 * to a community venue and how many Sims a venue should hold at a given hour. Population curves
 * are built in two steps: AddPoint collects (x, y) points per VenuePopulationCurveType, then
 * ConstructVenuePopulationCurves turns each point list into a DesireCurve in Curve, and curve
 * lookups read Curve, so that second step must come first. DesiredNumSims chooses a count from the
 * venue's hot-spot status, active-household presence, lot popularity, downtown and full-moon
 * state, or a reflected custom function, and caps community venues by processor level.
 * GetIntensity scales a base intensity by day, trait, wealth, celebrity and pet multipliers, while
 * AllowSimToFollow filters Sims by age and pet species.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Autonomy
{
    /// <summary>
    /// Apart from Type, which only the constructor sets, every field is public or internal and
    /// writable, so the values come from whoever fills the instance; the defaults leave both hours
    /// at -1, RichMultiplier at 1 and CelebrityMax at -1.
    /// </summary>
    public class MetaAutonomyTuning
    {
        private const float kHourInvalid = -1f;
        private const float kMaximumNumberOfSimsDesiredAtVenue = 20f;

        /// <summary>
        /// Bit flags stored together in mMiscellaneousFlags; each value is a separate bit, so
        /// several can be set at once and each property below tests only its own bit with a mask.
        /// </summary>
        internal enum TuningAttribute
        {
            None = 0,
            BabiesCanVisit = 1,
            ToddlersCanVisit = 2,
            CanBeHotSpotOrDeadZone = 4,
            HasSpecialMotiveLockForNpcs = 8,
            ChildCanVisit = 0x10
        }

        public readonly MetaAutonomyVenueType Type;

        public List<Sims3.SimIFace.WorldType> WorldRestrictionWorldTypes = new List<Sims3.SimIFace.WorldType>();
        public WorldRestrictionType WorldRestrictionType;
        public List<Sims3.SimIFace.WorldName> WorldRestrictionWorldNames = new List<Sims3.SimIFace.WorldName>();
        public Sims3.SimIFace.ResourceKey IconKey;
        public Sims3.SimIFace.ResourceKey MaptagIconKey;
        public List<CommodityKind> OneShotMotives;
        public CommodityKind ContinuousMotive;
        public float Intensity;
        public float Intensity_Downtown;
        public float MinLength;
        public float MaxLength;
        /// <summary>
        /// A value of -1 here or in HourClose means the venue has no hours; HasHours needs both to
        /// differ from -1.
        /// </summary>
        public float HourOpen = -1f;
        public float HourClose = -1f;
        public PairedListDictionary<DaysOfTheWeek, float> EncouragedDays;
        public PairedListDictionary<ulong, float> EncouragedTraits;
        public List<ulong> ExcludingTraits;
        public List<ulong> EncouragedCareers;
        public List<ulong> EncouragedSkills;
        public List<float> CelebrityMultipliers;
        public uint ColdSpotPriority;
        public int HowLongSimsWaitOutsideBeforeEntering;
        internal TuningAttribute mMiscellaneousFlags;
        /// <summary>
        /// At exactly 1, GetIntensity skips the rich check entirely.
        /// </summary>
        public float RichMultiplier = 1f;
        /// <summary>
        /// Species a non-human Sim must overlap to be allowed; None bars every non-human in
        /// AllowSimToFollow and turns off the pet bonus in GetIntensity.
        /// </summary>
        public CASAGSAvailabilityFlags mAllowedPetSpecies;
        public int CelebrityMax = -1;
        public float mBookGigModifier;
        public float mPerformanceMeterMax;
        /// <summary>
        /// Both arrays have one slot per VenuePopulationCurveType value and are indexed by the enum
        /// cast to int; slots stay null until AddPoint or ConstructVenuePopulationCurves fills
        /// them.
        /// </summary>
        public List<Vector2>[] Points = new List<Vector2>[Enum.GetValues(typeof(VenuePopulationCurveType)).Length];
        public DesireCurve[] Curve = new DesireCurve[Enum.GetValues(typeof(VenuePopulationCurveType)).Length];
        /// <summary>
        /// Method invoked by reflection with (venue, hours24) and read as a bool; when set, it
        /// replaces the curve choice in UncappedDesiredSimsCount.
        /// </summary>
        public MethodInfo DesiredSimFunction;
        public float DesiredSimsCountWhenVenueIsDeadZone;
        public float DesiredSimsCountWhenActiveHouseholdIsNotHere;
        public float DesiredSimsCountWhenVenueIsPopularForActiveHousehold;
        public float DesiredSimsCountWhenActiveHouseholdIsHere;
        public float DowntownDesiredSimsCountWhenVenueIsDeadZone;
        public float DowntownDesiredSimsCountWhenActiveHouseholdIsNotHere;
        public float DowntownDesiredSimsCountWhenVenueIsPopularForActiveHousehold;
        public float DowntownDesiredSimsCountWhenActiveHouseholdIsHere;
        public float DesiredSimsCountWhenVenueIsDeadZoneDuringFullMoon;
        public float DesiredSimsCountWhenActiveHouseholdIsNotHereDuringFullMoon;
        public float DesiredSimsCountWhenVenueIsPopularForActiveHouseholdDuringFullMoon;
        public float DesiredSimsCountWhenActiveHouseholdIsHereDuringFullMoon;
        public float DowntownDesiredSimsCountWhenVenueIsDeadZoneDuringFullMoon;
        public float DowntownDesiredSimsCountWhenActiveHouseholdIsNotHereDuringFullMoon;
        public float DowntownDesiredSimsCountWhenVenueIsPopularForActiveHouseholdDuringFullMoon;
        public float DowntownDesiredSimsCountWhenActiveHouseholdIsHereDuringFullMoon;

        public MetaAutonomyTuning(MetaAutonomyVenueType type)
        {
            Type = type;
        }

        /// <summary>
        /// Each flag property is true when its bit is set in mMiscellaneousFlags; for example flags
        /// 0x11 make ChildCanVisit and BabiesCanVisit true and the other three false.
        /// </summary>
        public bool BabiesCanVisit
        {
            get { return ((mMiscellaneousFlags & TuningAttribute.BabiesCanVisit) != TuningAttribute.None); }
        }

        public bool ToddlersCanVisit
        {
            get { return ((mMiscellaneousFlags & TuningAttribute.ToddlersCanVisit) != TuningAttribute.None); }
        }

        public bool ChildCanVisit
        {
            get { return ((mMiscellaneousFlags & TuningAttribute.ChildCanVisit) != TuningAttribute.None); }
        }

        public bool CanBeHotSpotOrDeadZone
        {
            get { return ((mMiscellaneousFlags & TuningAttribute.CanBeHotSpotOrDeadZone) != TuningAttribute.None); }
        }

        public bool HasSpecialMotiveLockForNpcs
        {
            get { return ((mMiscellaneousFlags & TuningAttribute.HasSpecialMotiveLockForNpcs) != TuningAttribute.None); }
        }

        /// <summary>
        /// Appends one point to the list for populationType, creating the list on first use; an
        /// index past the end of the array is ignored. New points reach Curve only when
        /// ConstructVenuePopulationCurves runs.
        /// </summary>
        internal void AddPoint(float x, float y, VenuePopulationCurveType populationType)
        {
            int index = (int)populationType;
            if (index > Points.Length - 1)
            {
                return;
            }

            if (Points[index] == null)
            {
                Points[index] = new List<Vector2>();
            }
            Points[index].Add(new Vector2(x, y));
        }

        /// <summary>
        /// Rebuilds every curve slot from its points; run it after all AddPoint calls, since
        /// TryGetDesireCurve reads Curve and a slot never built stays null.
        /// </summary>
        public void ConstructVenuePopulationCurves()
        {
            foreach (VenuePopulationCurveType populationType in Enum.GetValues(typeof(VenuePopulationCurveType)))
            {
                ConstructVenuePopulationCurves((int)populationType);
            }
        }

        /// <summary>
        /// An empty or missing point list still yields a DesireCurve built from a zero-length
        /// array, so the slot is never left null here. The points are copied into a fresh array, so
        /// adding to the list later does not alter that array.
        /// </summary>
        private void ConstructVenuePopulationCurves(int n)
        {
            if (Points[n] == null)
            {
                Points[n] = new List<Vector2>();
            }

            Vector2[] array = new Vector2[Points[n].Count];
            for (int i = 0; i < Points[n].Count; i++)
            {
                array[i] = Points[n][i];
            }

            Curve[n] = new DesireCurve(array);
        }

        /// <summary>
        /// Human Sims pass unless they are a baby, toddler or child and the matching flag is clear,
        /// so any older human passes. Non-humans pass only when mAllowedPetSpecies shares at least
        /// one bit with their own availability flags, so None rejects them all.
        /// </summary>
        public bool AllowSimToFollow(Sim sim)
        {
            SimDescription simDescription = sim.SimDescription;
            if (sim.IsHuman)
            {
                if (!BabiesCanVisit && simDescription.Baby)
                {
                    return false;
                }

                if (!ToddlersCanVisit && simDescription.Toddler)
                {
                    return false;
                }

                if (!ChildCanVisit && simDescription.Child)
                {
                    return false;
                }

                return true;
            }

            if (mAllowedPetSpecies == CASAGSAvailabilityFlags.None)
            {
                return false;
            }

            if ((mAllowedPetSpecies & simDescription.GetCASAGSAvailabilityFlags()) == CASAGSAvailabilityFlags.None)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// If the active Sim is at or heading to metaObject the result is a fixed 2000 and no other
        /// rule runs; any excluding trait on sim gives 0. Otherwise the base is multiplied by each
        /// matching factor in turn, e.g. Intensity 1, an encouraged-day value of 1.5 and
        /// RichMultiplier 2 for a rich Sim give 1 × 1.5 × 2 = 3.
        /// </summary>
        public float GetIntensity(IMetaObject metaObject, Sim sim)
        {
            Sim activeActor = Sim.ActiveActor;
            if (metaObject != null && activeActor != null && metaObject.IsActorHereOrComingHere(activeActor))
            {
                return 2000f;
            }

            TraitManager traitManager = sim.TraitManager;
            if (traitManager != null)
            {
                if (ExcludingTraits != null)
                {
                    foreach (ulong item in ExcludingTraits)
                    {
                        if (traitManager.HasElement((TraitNames)item))
                        {
                            return 0f;
                        }
                    }
                }
            }

            float intensity;
            // Downtown worlds take Intensity_Downtown as the base instead of Intensity.
            if (GameUtils.IsDowntownWorld())
            {
                intensity = Intensity_Downtown;
            }
            else
            {
                intensity = Intensity;
            }

            // TryGetValue overwrites value even on a miss, so the multiply is guarded by the
            // call's result and not by the initial 1.
            float value = 1f;
            if (EncouragedDays != null && EncouragedDays.TryGetValue(SimClock.CurrentDayOfWeek, out value))
            {
                intensity *= value;
            }

            // Trait multipliers apply only when metaObject is already one of sim's preferred
            // venues; every encouraged trait the Sim has multiplies in, so two matches at 1.2 each
            // give 1.44.
            if (EncouragedTraits != null && metaObject != null && sim.Autonomy != null &&
                sim.Autonomy.PreferredVenues.ContainsKey(metaObject))
            {
                foreach (KeyValuePair<ulong, float> encouragedTrait in EncouragedTraits)
                {
                    if (traitManager != null && traitManager.HasElement((TraitNames)encouragedTrait.Key))
                    {
                        intensity *= encouragedTrait.Value;
                    }
                }
            }

            if (RichMultiplier != 1f && sim.IsRich)
            {
                intensity *= RichMultiplier;
            }

            if (CelebrityMultipliers != null && sim.SimDescription != null && sim.SimDescription.IsCelebrity)
            {
                // The celebrity level is shifted down by one to index the list, so level 1 uses
                // the first entry.
                intensity *= CelebrityMultipliers[(int)sim.SimDescription.CelebrityLevel - 1];
            }

            // The pet bonus is applied once if any household pet matches, not once per matching
            // pet, because the loop stops at the first match.
            if (mAllowedPetSpecies != CASAGSAvailabilityFlags.None)
            {
                bool flag = false;
                foreach (Sim pet in sim.Household.Pets)
                {
                    if (pet.SimDescription != null &&
                        (mAllowedPetSpecies & pet.SimDescription.GetCASAGSAvailabilityFlags()) !=
                        CASAGSAvailabilityFlags.None)
                    {
                        flag = true;
                        break;
                    }
                }

                if (flag)
                {
                    intensity *= MetaAutonomyManager.kMultiplierForPreferingACommunityLotThatAllowsSimsPets;
                }
            }

            return intensity;
        }

        /// <summary>
        /// True only when both HourOpen and HourClose differ from the -1 marker; one set hour alone
        /// counts as no hours.
        /// </summary>
        public bool HasHours()
        {
            float num = HourOpen;
            if (num != -1f)
            {
                num = HourClose;
                if (num != -1f)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// On false, the ref arguments keep whatever the caller passed in.
        /// </summary>
        public bool TryGetHoursOfOperation(ref float openHour, ref float closingHour)
        {
            if (HasHours())
            {
                openHour = HourOpen;
                closingHour = HourClose;
                return true;
            }

            return false;
        }

        /// <summary>
        /// A null venue or a home gets the uncapped count; other venues go through hot-spot status
        /// and are then capped by processor level, e.g. a hot-spot curve giving 15 at this hour on
        /// Level_2 hardware returns min(15, 9) = 9.
        /// </summary>
        public float DesiredNumSims(IMetaObject venue, float hours24, bool bConsiderPlayersCommunityLotPreference)
        {
            if (venue == null || venue is HomeMetaObject)
            {
                return UncappedDesiredSimsCount(venue, hours24, bConsiderPlayersCommunityLotPreference);
            }

            float num = UncappedDesiredSimsCountBasedOnHotSpots(venue, hours24, bConsiderPlayersCommunityLotPreference);
            float capForSimsBasedOnDeviceConfiguration = GetCapForSimsBasedOnDeviceConfiguration();
            return Math.Min(num, capForSimsBasedOnDeviceConfiguration);
        }

        /// <summary>
        /// Level_1, Level_2 and Level_3 map to 4, 9 and 13; any other level falls back to
        /// kMaximumNumberOfSimsDesiredAtVenue, which is 20.
        /// </summary>
        public static float GetCapForSimsBasedOnDeviceConfiguration()
        {
            switch (DeviceConfig.GetProcessorLevel())
            {
                case DeviceConfig.ProcessorLevel.Level_1:
                    return 4f;
                case DeviceConfig.ProcessorLevel.Level_2:
                    return 9f;
                case DeviceConfig.ProcessorLevel.Level_3:
                    return 13f;
                default:
                    return kMaximumNumberOfSimsDesiredAtVenue;
            }
        }

        /// <summary>
        /// A hot spot uses the member-around curve; a dead zone uses the not-around curve when an
        /// active-household Sim is present and the dead-zone curve otherwise; other statuses defer
        /// to UncappedDesiredSimsCount. When no curve is available the result stays 0.
        /// </summary>
        private float UncappedDesiredSimsCountBasedOnHotSpots(IMetaObject venue, float hours24,
                                                              bool bConsiderPlayerPreference)
        {
            float yFromX = 0f;
            switch (venue.GetHotSpotStatus())
            {
                case HotSpotStatus.HotSpot:
                    if (TryGetDesireCurve(VenuePopulationCurveType.ActiveHouseholdMemberAround, out DesireCurve curve))
                    {
                        yFromX = curve.GetYFromX(hours24);
                    }

                    break;
                case HotSpotStatus.DeadZone:
                {
                    VenuePopulationCurveType populationType = IsSomeActiveHouseholdSimAtTheVenue(venue)
                                                                  ? VenuePopulationCurveType.ActiveHouseholdNotAround
                                                                  : VenuePopulationCurveType.VenueIsDeadZone;
                    if (TryGetDesireCurve(populationType, out DesireCurve curve2))
                    {
                        yFromX = curve2.GetYFromX(hours24);
                    }
                }
                    break;
                default:
                    yFromX = UncappedDesiredSimsCount(venue, hours24, bConsiderPlayerPreference);
                    break;
            }

            return yFromX;
        }

        /// <summary>
        /// num starts at float.MaxValue, so it limits nothing unless a controllable resort supplies
        /// its current occupancy.
        /// </summary>
        private float UncappedDesiredSimsCount(IMetaObject venue, float hours24, bool bConsiderPlayerPreference)
        {
            bool bActiveHouseholdMemberAround = false;
            float num = float.MaxValue;
            if (venue != null)
            {
                bActiveHouseholdMemberAround = IsSomeActiveHouseholdSimAtTheVenue(venue);
                Lot lot = venue as Lot;
                // With an active-household Sim present, a lot offering any lifeguard job returns
                // the manager's fixed count at once, skipping both the custom function and the
                // curves.
                if (bActiveHouseholdMemberAround &&
                    Occupation.DoesLotHaveAnyJobsForOccupation(lot, OccupationNames.Lifeguard))
                {
                    return MetaAutonomyManager.kNumberOfSimsDesiredOnLotWithLifeguardJob;
                }

                // A controllable resort with no active-household Sim is treated as if one were
                // present, and its current occupancy becomes the ceiling num.
                if (!bActiveHouseholdMemberAround &&
                    venue.GetMetaAutonomyVenueType() == MetaAutonomyVenueType.Resort &&
                    lot != null &&
                    lot.IsControllable)
                {
                    bActiveHouseholdMemberAround = true;
                    ResortManager resortManager = lot.ResortManager;
                    if (resortManager != null)
                    {
                        num = resortManager.GetResortData().CurrentOccupancy;
                    }
                }
            }

            // A custom desire function overrides the curve choice below but is still bounded by
            // num.
            if (DesiredSimFunction != null)
            {
                return Math.Min(num, GetSimCountForVenueWithCustomDesireFunction(venue, hours24, bActiveHouseholdMemberAround));
            }

            Lot lot2 = venue as Lot;
            // When someone is present the member-around curve is used; otherwise, if player
            // preference counts and the venue is a Lot, popular lots take the popular curve and
            // unpopular lots the dead-zone curve, and anything else stays on not-around.
            VenuePopulationCurveType populationType = VenuePopulationCurveType.ActiveHouseholdNotAround;
            if (bActiveHouseholdMemberAround)
            {
                populationType = VenuePopulationCurveType.ActiveHouseholdMemberAround;
            }
            else if (bConsiderPlayerPreference && lot2 != null)
            {
                ulong lotId = lot2.LotId;
                if (MetaAutonomyManager.IsPopularLot(lotId))
                {
                    populationType = VenuePopulationCurveType.PopularVenueForActiveHousehold;
                }
                else if (MetaAutonomyManager.IsUnpopularLot(lotId))
                {
                    populationType = VenuePopulationCurveType.VenueIsDeadZone;
                }
            }

            if (TryGetDesireCurve(populationType, out DesireCurve curve))
            {
                float yFromX = curve.GetYFromX(hours24);
                return Math.Min(yFromX, num);
            }

            // Reached when TryGetDesireCurve refuses the type, for example an index past the
            // array.
            return 0f;
        }

        /// <summary>
        /// Returns 0 when the custom function answers false; otherwise picks one of eight fixed
        /// counts from three tests: downtown or not, an active Sim present or not, full moon or
        /// not. For example downtown, nobody present and a full moon give
        /// DowntownDesiredSimsCountWhenActiveHouseholdIsNotHereDuringFullMoon.
        /// </summary>
        private float GetSimCountForVenueWithCustomDesireFunction(IMetaObject venue, float hours24,
                                                                  bool bAtleastOneActiveSimAtVenue)
        {
            float result = 0f;
            // Invoked with a null target, which reflection allows only for a static method, and
            // the returned object is unboxed to bool, so the method must return a bool.
            bool flag = (bool)DesiredSimFunction.Invoke(null, new object[] { venue, hours24 });
            bool flag2 = GameUtils.IsDowntownWorld();
            bool flag3 = SimClock.IsFullMoon();
            if (flag)
            {
                if (flag2)
                {
                    if (bAtleastOneActiveSimAtVenue)
                    {
                        if (flag3)
                        {
                            result = DowntownDesiredSimsCountWhenActiveHouseholdIsHereDuringFullMoon;
                        }
                        else
                        {
                            result = DowntownDesiredSimsCountWhenActiveHouseholdIsHere;
                        }
                    }
                    else if (flag3)
                    {
                        result = DowntownDesiredSimsCountWhenActiveHouseholdIsNotHereDuringFullMoon;
                    }
                    else
                    {
                        result = DowntownDesiredSimsCountWhenActiveHouseholdIsNotHere;
                    }
                }
                else if (bAtleastOneActiveSimAtVenue)
                {
                    if (flag3)
                    {
                        result = DesiredSimsCountWhenActiveHouseholdIsHereDuringFullMoon;
                    }
                    else
                    {
                        result = DesiredSimsCountWhenActiveHouseholdIsHere;
                    }
                }
                else if (flag3)
                {
                    result = DesiredSimsCountWhenActiveHouseholdIsNotHereDuringFullMoon;
                }
                else
                {
                    result = DesiredSimsCountWhenActiveHouseholdIsNotHere;
                }
            }

            return result;
        }

        /// <summary>
        /// When MetaAutonomyManager.sVenueToPlayerSimAtVenueMap exists, each venue's answer is
        /// computed once and stored there for later calls; when it is null, every call walks the
        /// household again.
        /// </summary>
        private static bool IsSomeActiveHouseholdSimAtTheVenue(IMetaObject venue)
        {
            if (MetaAutonomyManager.sVenueToPlayerSimAtVenueMap == null)
            {
                return IsSomeActiveHouseholdSimAtTheVenueInternal(venue);
            }

            if (MetaAutonomyManager.sVenueToPlayerSimAtVenueMap.TryGetValue(venue, out bool value))
            {
                return value;
            }

            value = IsSomeActiveHouseholdSimAtTheVenueInternal(venue);
            MetaAutonomyManager.sVenueToPlayerSimAtVenueMap.Add(venue, value);
            return value;
        }

        /// <summary>
        /// Walks every actor of the active household and stops at the first one at or heading to
        /// the venue; with no active household the answer is false.
        /// </summary>
        private static bool IsSomeActiveHouseholdSimAtTheVenueInternal(IMetaObject venue)
        {
            Household activeHousehold = Household.ActiveHousehold;
            if (activeHousehold != null)
            {
                foreach (Sim allActor in activeHousehold.AllActors)
                {
                    if (venue.IsActorHereOrComingHere(allActor))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Maps a base type to the variant for the current world and moon. Types past the array end
        /// fail, and types 4 through 7 fail outside a downtown world. Downtown, a type below 4
        /// first moves to its _Downtown variant, then a full moon moves it to the matching
        /// _FullMoon variant, e.g. VenueIsDeadZone downtown at full moon ends at
        /// VenueIsDeadZone_Downtown_FullMoon.
        /// </summary>
        private bool TryGetDesireCurve(VenuePopulationCurveType populationType, out DesireCurve curve)
        {
            if ((int)populationType > Curve.Length - 1)
            {
                curve = null;
                return false;
            }

            bool flag = GameUtils.IsDowntownWorld();
            bool flag2 = SimClock.IsFullMoon();
            if ((int)populationType >= 4 && (int)populationType <= 7 && !flag)
            {
                curve = null;
                return false;
            }

            if (flag && (int)populationType < 4)
            {
                switch (populationType)
                {
                    case VenuePopulationCurveType.VenueIsDeadZone:
                        populationType = VenuePopulationCurveType.VenueIsDeadZone_Downtown;
                        break;
                    case VenuePopulationCurveType.ActiveHouseholdNotAround:
                        populationType = VenuePopulationCurveType.ActiveHouseholdNotAround_Downtown;
                        break;
                    case VenuePopulationCurveType.PopularVenueForActiveHousehold:
                        populationType = VenuePopulationCurveType.PopularVenueForActiveHousehold_Downtown;
                        break;
                    case VenuePopulationCurveType.ActiveHouseholdMemberAround:
                        populationType = VenuePopulationCurveType.ActiveHouseholdMemberAround_Downtown;
                        break;
                }
            }

            if (flag2)
            {
                switch (populationType)
                {
                    case VenuePopulationCurveType.VenueIsDeadZone:
                        populationType = VenuePopulationCurveType.VenueIsDeadZone_FullMoon;
                        break;
                    case VenuePopulationCurveType.VenueIsDeadZone_Downtown:
                        populationType = VenuePopulationCurveType.VenueIsDeadZone_Downtown_FullMoon;
                        break;
                    case VenuePopulationCurveType.ActiveHouseholdNotAround:
                        populationType = VenuePopulationCurveType.ActiveHouseholdNotAround_FullMoon;
                        break;
                    case VenuePopulationCurveType.ActiveHouseholdNotAround_Downtown:
                        populationType = VenuePopulationCurveType.ActiveHouseholdNotAround_Downtown_FullMoon;
                        break;
                    case VenuePopulationCurveType.PopularVenueForActiveHousehold:
                        populationType = VenuePopulationCurveType.PopularVenueForActiveHousehold_FullMoon;
                        break;
                    case VenuePopulationCurveType.PopularVenueForActiveHousehold_Downtown:
                        populationType = VenuePopulationCurveType.PopularVenueForActiveHousehold_Downtown_FullMoon;
                        break;
                    case VenuePopulationCurveType.ActiveHouseholdMemberAround:
                        populationType = VenuePopulationCurveType.ActiveHouseholdMemberAround_FullMoon;
                        break;
                    case VenuePopulationCurveType.ActiveHouseholdMemberAround_Downtown:
                        populationType = VenuePopulationCurveType.ActiveHouseholdMemberAround_Downtown_FullMoon;
                        break;
                }
            }

            // Returns true even for a slot never built, in which case curve is null, so callers
            // depend on ConstructVenuePopulationCurves having run.
            curve = Curve[(int)populationType];
            return true;
        }

        /// <summary>
        /// Counts the Sims in sims whose PreferredVenues already holds metaObject; no trait is
        /// looked at, and an empty sequence gives 0.
        /// </summary>
        public int NumSimsWithEncouragedTraits(IMetaObject metaObject, IEnumerable<Sim> sims)
        {
            int num = 0;
            foreach (Sim sim in sims)
            {
                if (sim.Autonomy.PreferredVenues.ContainsKey(metaObject))
                {
                    num++;
                }
            }

            return num;
        }
    }
}
