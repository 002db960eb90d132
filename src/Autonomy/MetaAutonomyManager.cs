/*
 * Loads venue tuning rows from the "Venues" XML table into a list of MetaAutonomyTuning per venue
 * type, then builds each tuning's population curves once every row is read. GetTuning later
 * returns the first tuning in that list whose world restriction fits the current world, and most
 * of the other code goes through it. Each day one pass picks random hot spots and dead zones among
 * eligible public lots, and another turns the player's recent community lot visits into today's
 * popular and unpopular lots. It also sums every public venue's desired Sim count for each hour
 * into one curve, and keeps each Sim's preferred-venue map in step with its reasons to visit. All
 * state lives in static fields, and row parsing relies on sCurrentTuning and sParseRow carrying
 * over from one row to the next.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Autonomy
{
    /// <summary>
    /// All members are static. Parsed tuning, today's hot spots and dead zones, the player's lot
    /// history and the hourly total curve are kept in static fields that any caller in the process
    /// shares.
    /// </summary>
    public static class MetaAutonomyManager
    {
        #region Data loading
        /// <summary>
        /// Column names read from each XML row. "Venue" is also the name of the table that
        /// ParseData reads from the data set.
        /// </summary>
        private const string kColumnNameVenue = "Venue";
        private const string kColumnNameCodeVersion = "CodeVersion";
        private const string kColumnNameWorldRestrictionType = "WorldRestrictionType";
        private const string kColumnNameWorldRestrictionWorldTypes = "WorldRestrictionWorldTypes";
        private const string kColumnNameWorldRestrictionWorldNames = "WorldRestrictionWorldNames";
        private const string kColumnNameIcon = "Icon";
        private const string kColumnNameMapTagIcon = "MapTagIcon";
        private const string kColumnNameOneShotMotives = "OneShotMotives";
        private const string kColumnNameContinuousMotive = "ContinuousMotive";
        private const string kColumnNameIntensity = "Intensity";
        /// <summary>
        /// Same value as Intensity, read into a separate field for downtown use.
        /// </summary>
        private const string kColumnNameDowntownIntensity = "Intensity_Downtown";
        private const string kColumnNameHourOpen = "HourOpen";
        private const string kColumnNameHourClose = "HourClose";
        private const string kColumnNameEncouragedDays = "EncouragedDays";
        private const string kColumnNameMinLength = "MinLength";
        private const string kColumnNameMaxLength = "MaxLength";
        private const string kColumnNameRichMultiplier = "RichMultiplier";
        private const string kColumnNameCelebrityMultipliers = "CelebrityMultipliers";
        private const string kColumnNameCelebrityMax = "CelebrityMaxCount";

        private const string kColumnNameEncouragedTraits = "EncouragedTraits";
        private const string kColumnNameExcludingTraits = "ExcludingTraits";
        private const string kColumnNameEncouragedCareers = "EncouragedCareers";
        private const string kColumnNameEncouragedSkills = "EncouragedSkills";
        private const string kColumnNameColdSpotPriority = "ColdSpotPriority";

        private const string kColumnNameHowLongSimsWaitOutsideBeforeEntering = "HowLongSimsWaitOutsideBeforeEntering";
        private const string kColumnNameBabiesCanVisit = "BabiesCanVisit";
        private const string kColumnNameToddlersCanVisit = "ToddlersCanVisit";
        private const string kColumnNameChildCanVisit = "ChildCanVisit";

        private const string kColumnNameCanBeHotspot = "CanBeHotspot";
        private const string kColumnNameSpecialMotiveLock = "SpecialMotiveLock";
        private const string kColumnNamePetSpeciesAllowed = "PetSpeciesAllowed";
        private const string kColumnNameTime = "Time";

        /// <summary>
        /// Desired Sim counts, one column for each population curve type. A row reads them either
        /// as hourly curve points or as constants, depending on the Time column (see the end of
        /// ProcessRow).
        /// </summary>
        private const string kColumnNameDesiredSimsCountWhenVenueIsDeadZone = "DesiredSimCountWhenVenueIsDeadZone";
        private const string kColumnNameDesiredSimsCountWhenActiveHouseholdIsNotHere = "DesiredSimCountWhenPlayerControlledSimIsNotHere";
        private const string kColumnNameDesiredSimsCountWhenVenueIsPopular = "DesiredSimCountWhenVenueIsPopularForPlayer";
        private const string kColumnNameDesiredSimsCountWhenActiveHouseholdIsHere = "DesiredSimCountWhenPlayerControlledSimIsHere";
        /// <summary>
        /// Downtown variants of the four counts above. They feed the *_Downtown curve types.
        /// </summary>
        private const string kColumnNameDowntownDesiredSimsCountWhenVenueIsDeadZone = "DesiredSimCountWhenVenueIsDeadZone_Downtown";
        private const string kColumnNameDowntownDesiredSimsCountWhenActiveHouseholdIsNotHere = "DesiredSimCountWhenPlayerControlledSimIsNotHere_Downtown";
        private const string kColumnNameDowntownDesiredSimsCountWhenVenueIsPopular = "DesiredSimCountWhenVenueIsPopularForPlayer_Downtown";
        private const string kColumnNameDowntownDesiredSimsCountWhenActiveHouseholdIsHere = "DesiredSimCountWhenPlayerControlledSimIsHere_Downtown";

        /// <summary>
        /// Full-moon variants, again in plain and downtown forms, which makes sixteen desired-count
        /// columns in all.
        /// </summary>
        private const string kColumnNameDesiredSimsCountWhenVenueIsDeadZoneDuringFullMoon = "DesiredSimCountWhenVenueIsDeadZoneDuringFullMoon";
        private const string kColumnNameDesiredSimsCountWhenActiveHouseholdIsNotHereDuringFullMoon = "DesiredSimCountWhenPlayerControlledSimIsNotHereDuringFullMoon";
        private const string kColumnNameDesiredSimsCountWhenVenueIsPopularDuringFullMoon = "DesiredSimCountWhenVenueIsPopularForPlayerDuringFullMoon";
        private const string kColumnNameDesiredSimsCountWhenActiveHouseholdIsHereDuringFullMoon = "DesiredSimCountWhenPlayerControlledSimIsHereDuringFullMoon";
        private const string kColumnNameDowntownDesiredSimsCountWhenVenueIsDeadZoneDuringFullMoon = "DesiredSimCountWhenVenueIsDeadZone_DowntownDuringFullMoon";
        private const string kColumnNameDowntownDesiredSimsCountWhenActiveHouseholdIsNotHereDuringFullMoon = "DesiredSimCountWhenPlayerControlledSimIsNotHere_DowntownDuringFullMoon";
        private const string kColumnNameDowntownDesiredSimsCountWhenVenueIsPopularDuringFullMoon = "DesiredSimCountWhenVenueIsPopularForPlayer_DowntownDuringFullMoon";
        private const string kColumnNameDowntownDesiredSimsCountWhenActiveHouseholdIsHereDuringFullMoon = "DesiredSimCountWhenPlayerControlledSimIsHere_DowntownDuringFullMoon";

        private const string kColumnNameBookGigModifier = "BookGigModifier";
        private const string kColumnNamePerformanceMeterMax = "PerformanceMeterMax";
        #endregion

        #region Tuning
        /// <summary>
        /// A venue type maps to a list because the XML may hold several blocks for one type with
        /// different world restrictions. The list keeps XML row order, and GetTuning's first-match
        /// rule depends on that order.
        /// </summary>
        private static Dictionary<MetaAutonomyVenueType, List<MetaAutonomyTuning>> sTunings =
                                            new Dictionary<MetaAutonomyVenueType, List<MetaAutonomyTuning>>();

        /// <summary>
        /// Returns the 24 hourly points built by CalculateTotalDesiredNumSims, or null if that
        /// method has not run yet.
        /// </summary>
        internal static Vector2[] SimRequiredForWorld
        {
            get
            {
                if (sTotalSimsRequired != null)
                {
                    return sTotalSimsRequired.Points;
                }
                return null;
            }
        }

        /// <summary>
        /// Read in the Venue data from the autoamtion autonomy XML file.
        /// </summary>
        public static void LoadMetaAutonomy()
        {
            //Parse the data into a Table of rows.
            XmlDbData venuesData = XmlDbData.ReadData("Venues");

            //Parse the XML data.
            ParseData(venuesData);

            //compute venue population curves once we have all the data from XML
            foreach (List<MetaAutonomyTuning> tunings in sTunings.Values)
            {
                // Null entries are tolerated here, although ProcessRow only ever adds tunings it
                // has just created.
                foreach (MetaAutonomyTuning tuning in tunings)
                {
                    // adjusting for world
                    if (tuning != null)
                    {
                        // Curves are built only after all rows are parsed, because a single
                        // tuning's curve points come from many consecutive rows of its block.
                        tuning.ConstructVenuePopulationCurves();
                    }
                }
            }
        }

        /// <summary>
        /// The tuning created by the latest named row. Rows that follow without a venue name keep
        /// writing into it until another named row replaces it.
        /// </summary>
        private static MetaAutonomyTuning sCurrentTuning = null;
        /// <summary>
        /// Set by each named row to whether that row's product version is installed. Unnamed rows
        /// follow the value of the block they belong to.
        /// </summary>
        private static bool sParseRow = false;

        /// <summary>
        /// Feeds the rows of the Venue table to ProcessRow in order, because a row without a name
        /// relies on the rows before it.
        /// </summary>
        private static void ParseData(XmlDbData venuesData)
        {
            try
            {
                XmlDbTable venueTable = venuesData.Tables[kColumnNameVenue];
                foreach (XmlDbRow row in venueTable.Rows)
                {
                    ProcessRow(row);
                }
            }
            finally
            {
                // Cleared even when parsing throws, so a later parse never continues writing into
                // a tuning left over from an earlier one.
                sParseRow = false;
                sCurrentTuning = null;
            }
        }

        /// <summary>
        /// Handles one XML row. A named row opens a block and may create a new tuning. Every row of
        /// an installed block then writes its non-empty cells into sCurrentTuning and may add one
        /// point to each population curve.
        /// </summary>
        private static void ProcessRow(XmlDbRow row)
        {
            // This stays 0 on unnamed continuation rows. Icon keys built on those rows therefore
            // use the group id for version 0.
            ProductVersion codeVersion = 0;
            string venueName = row.GetString(kColumnNameVenue);

            // Only a row with a venue name re-evaluates which product it belongs to. Rows without
            // a name inherit sParseRow from the block above.
            if (!string.IsNullOrEmpty(venueName))
            {
                // If the CodeVersion cell cannot be read as a ProductVersion, the method returns
                // and this named row is ignored. sParseRow is left as it was.
                if (row.TryGetEnum(kColumnNameCodeVersion, out codeVersion, ProductVersion.BaseGame))
                {
                    // Blocks for products that are not installed are skipped in full, including
                    // their continuation rows.
                    sParseRow = GameUtils.IsInstalled(codeVersion);
                }
                else
                {
                    return;
                }
            }

            // Also returns when no named row has switched parsing on yet.
            if (!sParseRow)
            {
                return;
            }

            // Anything from the first "(" onward is dropped, and the rest is trimmed. For example,
            // "Bar (late)" becomes "Bar" and is then parsed as the enum name.
            int index = venueName.IndexOf("(");
            if (index >= 0)
            {
                venueName = venueName.Substring(0, index);
            }
            venueName = venueName.Trim();

            MetaAutonomyVenueType type;
            // A new tuning is created and appended only when the cleaned name parses to a venue
            // type. Two blocks with the same type therefore give two list entries, not one entry
            // that was overwritten.
            if (venueName != "" && ParserFunctions.TryParseEnum(venueName, out type, MetaAutonomyVenueType.Restaurant))
            {
                sCurrentTuning = new MetaAutonomyTuning(type);
                List<MetaAutonomyTuning> tunings;
                if (!sTunings.TryGetValue(type, out tunings))
                {
                    sTunings[type] = tunings = new List<MetaAutonomyTuning>();
                }
                tunings.Add(sCurrentTuning);
            }

            // The world type list and the world name list are read only when a restriction type is
            // present. Otherwise they keep whatever the MetaAutonomyTuning constructor gave them.
            string worldRestrictionType = row.GetString(kColumnNameWorldRestrictionType);
            if (!string.IsNullOrEmpty(worldRestrictionType))
            {
                ParserFunctions.TryParseEnum(worldRestrictionType, out sCurrentTuning.WorldRestrictionType, WorldRestrictionType.Disallow);
                ParserFunctions.TryParseCommaSeparatedList(row.GetString(kColumnNameWorldRestrictionWorldTypes),
                    out sCurrentTuning.WorldRestrictionWorldTypes, WorldType.Undefined);
                ParserFunctions.TryParseCommaSeparatedList(row.GetString(kColumnNameWorldRestrictionWorldNames),
                    out sCurrentTuning.WorldRestrictionWorldNames, WorldName.Undefined);
            }

            string imageName = row.GetString(kColumnNameIcon);
            if (!string.IsNullOrEmpty(imageName))
            {
                // First looks for the PNG in the resource group of the row's product version. If
                // no such resource exists in the world, it falls back to group 0.
                sCurrentTuning.IconKey = ResourceKey.CreatePNGKey(imageName, ResourceUtils.ProductVersionToGroupId(codeVersion));
                if (!World.ResourceExists(sCurrentTuning.IconKey))
                {
                    sCurrentTuning.IconKey = ResourceKey.CreatePNGKey(imageName, 0);
                }
            }
            imageName = row.GetString(kColumnNameMapTagIcon);
            if (!string.IsNullOrEmpty(imageName))
            {
                // Map tag icons always use group 0, with no lookup in the product's own group.
                sCurrentTuning.MaptagIconKey = ResourceKey.CreatePNGKey(imageName, 0);
            }

            // OneShotMotives is a comma-separated list of CommodityKind names, parsed straight
            // into the tuning's list.
            string oneShotMotives = row.GetString(kColumnNameOneShotMotives);
            if (!string.IsNullOrEmpty(oneShotMotives))
            {
                ParserFunctions.TryParseCommaSeparatedList(oneShotMotives, out sCurrentTuning.OneShotMotives, CommodityKind.None);
            }

            string continuousMotive = row.GetString(kColumnNameContinuousMotive);
            if (!string.IsNullOrEmpty(continuousMotive))
            {
                CommodityKind motiveKind = CommodityKind.None;
                // The continuous motive is assigned only if the name parses, so a bad value leaves
                // the earlier value in place.
                if (ParserFunctions.TryParseEnum(continuousMotive, out motiveKind, CommodityKind.None))
                {
                    sCurrentTuning.ContinuousMotive = motiveKind;
                }
            }

            // This pattern repeats for each scalar field: the value is overwritten only when the
            // cell is non-empty. A continuation row with blank cells therefore leaves the values
            // from earlier rows alone.
            if (!string.IsNullOrEmpty(row.GetString(kColumnNameIntensity)))
            {
                sCurrentTuning.Intensity = row.GetFloat(kColumnNameIntensity);
            }

			if (!string.IsNullOrEmpty(row.GetString(kColumnNameDowntownIntensity)))
			{
				sCurrentTuning.Intensity_Downtown = row.GetFloat(kColumnNameDowntownIntensity);
			}

            if (!string.IsNullOrEmpty(row.GetString(kColumnNameHourOpen)))
            {
                sCurrentTuning.HourOpen = row.GetFloat(kColumnNameHourOpen);
            }

            if (!string.IsNullOrEmpty(row.GetString(kColumnNameHourClose)))
            {
                sCurrentTuning.HourClose = row.GetFloat(kColumnNameHourClose);
            }

            if (!string.IsNullOrEmpty(row.GetString(kColumnNameMinLength)))
            {
                sCurrentTuning.MinLength = row.GetFloat(kColumnNameMinLength);
            }

            if (!string.IsNullOrEmpty(row.GetString(kColumnNameMaxLength)))
            {
                sCurrentTuning.MaxLength = row.GetFloat(kColumnNameMaxLength);
            }

            if (!string.IsNullOrEmpty(row.GetString(kColumnNameRichMultiplier)))
            {
                sCurrentTuning.RichMultiplier = row.GetFloat(kColumnNameRichMultiplier);
            }

            // CelebrityMax is read as an integer, unlike the float fields around it.
            if (!string.IsNullOrEmpty(row.GetString(kColumnNameCelebrityMax)))
            {
                sCurrentTuning.CelebrityMax = row.GetInt(kColumnNameCelebrityMax);
            }

            string pairs = row.GetString(kColumnNameCelebrityMultipliers);
            if (!string.IsNullOrEmpty(pairs))
            {
                // CelebrityMultipliers holds comma-separated floats, parsed into the tuning's
                // multiplier collection.
                ParserFunctions.ParseCommaSeperatedFloat(pairs, out sCurrentTuning.CelebrityMultipliers);
            }

            //Encouraged Days
            string encouragedStr = row.GetString(kColumnNameEncouragedDays);
            if (!string.IsNullOrEmpty(encouragedStr))
            {
                // The format is "Day,multiplier;Day,multiplier". For example,
                // "Friday,1.5;Saturday,2" adds (Friday, 1.5) and (Saturday, 2). A day that fails
                // to parse falls back to DaysOfTheWeek.None, and a multiplier that fails to parse
                // becomes 0.
                string[] encourageds = encouragedStr.Split(new char[] { ';' });
                foreach (string encourage in encourageds)
                {
                    string[] encouragedPair = encourage.Split(new char[] { ',' });
                    DaysOfTheWeek day;
                    ParserFunctions.TryParseEnum(encouragedPair[0].Trim(), out day, DaysOfTheWeek.None);
                    float multiplier = 0f;
                    float.TryParse(encouragedPair[1].Trim(), out multiplier);
                    // Collections on the tuning are created lazily, so null means the XML gave no
                    // entries for them.
                    if (sCurrentTuning.EncouragedDays == null)
                    {
                        sCurrentTuning.EncouragedDays = new PairedListDictionary<DaysOfTheWeek, float>();
                    }
                    sCurrentTuning.EncouragedDays.Add(day, multiplier);
                }
            }

            string str = row.GetString(kColumnNameEncouragedTraits);
            if (!string.IsNullOrEmpty(str))
            {
                // Same "Name,multiplier;..." format as encouraged days. Here, pairs that do not
                // split into exactly two parts, or whose trait or float fails to parse, are
                // skipped rather than defaulted.
                string[] pairArray = str.Split(new char[] { ';' });
                if (pairArray != null)
                {
                    foreach (string pair in pairArray)
                    {
                        string[] nameDoublePair = pair.Split(new char[] { ',' });
                        if (nameDoublePair != null && nameDoublePair.Length == 2)
                        {
                            Sims3.Gameplay.ActorSystems.TraitNames names;
                            float multiplier;
                            if (ParserFunctions.TryParseEnum(nameDoublePair[0].Trim(), out names, Sims3.Gameplay.ActorSystems.TraitNames.Unknown)
                                && float.TryParse(nameDoublePair[1].Trim(), out multiplier))
                            {
                                if (sCurrentTuning.EncouragedTraits == null)
                                {
                                    sCurrentTuning.EncouragedTraits = new PairedListDictionary<ulong, float>();
                                }
                                // Trait enum values are stored as ulong keys, matching the ulong
                                // lists used for careers and skills below.
                                sCurrentTuning.EncouragedTraits.Add((ulong)names, multiplier);
                            }
                        }
                    }
                }
            }

            string str1 = row.GetString(kColumnNameExcludingTraits);
            if (!string.IsNullOrEmpty(str1))
            {
                List<Sims3.Gameplay.ActorSystems.TraitNames> results;
                // ExcludingTraits is a plain comma-separated list with no multipliers. Nothing is
                // added if the whole list fails to parse.
                if (ParserFunctions.TryParseCommaSeparatedList(str1, out results, Sims3.Gameplay.ActorSystems.TraitNames.Unknown))
                {
                    foreach (Sims3.Gameplay.ActorSystems.TraitNames result in results)
                    {
                        if (sCurrentTuning.ExcludingTraits == null)
                        {
                            sCurrentTuning.ExcludingTraits = new List<ulong>();
                        }
                        sCurrentTuning.ExcludingTraits.Add((ulong)result);
                    }
                }
            }

            string eCareers = row.GetString(kColumnNameEncouragedCareers);
            if (!string.IsNullOrEmpty(eCareers))
            {
                List<OccupationNames> names;
                // Encouraged careers and encouraged skills follow the same pattern: parse the
                // whole list, then append each enum value cast to ulong.
                if (ParserFunctions.TryParseCommaSeparatedList(eCareers, out names, OccupationNames.Undefined))
                {
                    foreach (OccupationNames name in names)
                    {

                        if (sCurrentTuning.EncouragedCareers == null)
                        {
                            sCurrentTuning.EncouragedCareers = new List<ulong>();
                        }
                        sCurrentTuning.EncouragedCareers.Add((ulong)name);
                    }
                }
            }

            string eSkills = row.GetString(kColumnNameEncouragedSkills);
            if (!string.IsNullOrEmpty(eSkills))
            {
                List<SkillNames> names;
                if (ParserFunctions.TryParseCommaSeparatedList(eSkills, out names, SkillNames.None))
                {
                    foreach (SkillNames name in names)
                    {
                        if (sCurrentTuning.EncouragedSkills == null)
                        {
                            sCurrentTuning.EncouragedSkills = new List<ulong>();
                        }
                        sCurrentTuning.EncouragedSkills.Add((ulong)name);
                    }
                }
            }

            // Unlike the guarded fields above, this is assigned on every processed row of the
            // block. The value from the block's last row is the one that remains.
            sCurrentTuning.ColdSpotPriority = row.GetUInt(kColumnNameColdSpotPriority);

			// Wait time is read as an integer, and only when the cell is filled.
			if (!string.IsNullOrEmpty(row.GetString(kColumnNameHowLongSimsWaitOutsideBeforeEntering)))
			{
				sCurrentTuning.HowLongSimsWaitOutsideBeforeEntering = row.GetInt(kColumnNameHowLongSimsWaitOutsideBeforeEntering);
			}
			// Each visit permission is a bit OR'd into mMiscellaneousFlags. Bits are only ever
			// set, never cleared, so a true on any row of the block keeps the flag on.
			if (!string.IsNullOrEmpty(row.GetString(kColumnNameBabiesCanVisit)) && row.GetBool(kColumnNameBabiesCanVisit))
			{
                sCurrentTuning.mMiscellaneousFlags |= MetaAutonomyTuning.TuningAttribute.BabiesCanVisit;
			}
			if (!string.IsNullOrEmpty(row.GetString(kColumnNameToddlersCanVisit)) && row.GetBool(kColumnNameToddlersCanVisit))
			{
                sCurrentTuning.mMiscellaneousFlags |= MetaAutonomyTuning.TuningAttribute.ToddlersCanVisit;
			}
			if (!string.IsNullOrEmpty(row.GetString(kColumnNameChildCanVisit)) && row.GetBool(kColumnNameChildCanVisit))
			{
                sCurrentTuning.mMiscellaneousFlags |= MetaAutonomyTuning.TuningAttribute.ChildCanVisit;
			}

            // Only lots whose tuning has this bit become candidates in
            // GetCandidateMetaObjectsForHotSpotAndDeadZones.
            if (!string.IsNullOrEmpty(row.GetString(kColumnNameCanBeHotspot)) && row.GetBool(kColumnNameCanBeHotspot))
            {
                sCurrentTuning.mMiscellaneousFlags |= MetaAutonomyTuning.TuningAttribute.CanBeHotSpotOrDeadZone;
            }

            // This bit marks the venue for the NPC motive lock described by
            // kMotiveLockForNpcAtVenuesMotives and kMotiveLockForNpcAtVenuesValues.
            if (!string.IsNullOrEmpty(row.GetString(kColumnNameSpecialMotiveLock)) && row.GetBool(kColumnNameSpecialMotiveLock))
            {
                sCurrentTuning.mMiscellaneousFlags |= MetaAutonomyTuning.TuningAttribute.HasSpecialMotiveLockForNpcs;
            }

            if (!string.IsNullOrEmpty(row.GetString(kColumnNamePetSpeciesAllowed)))
            {
                // Allowed pet species are parsed by a shared helper that reads the column from the
                // row itself.
                sCurrentTuning.mAllowedPetSpecies = ParserFunctions.ParseAllowableAgeSpecies(row, kColumnNamePetSpeciesAllowed);
            }

            if (!string.IsNullOrEmpty(row.GetString(kColumnNameBookGigModifier)))
            {
                sCurrentTuning.mBookGigModifier = row.GetFloat(kColumnNameBookGigModifier);
            }
            if (!string.IsNullOrEmpty(row.GetString(kColumnNamePerformanceMeterMax)))
            {
                sCurrentTuning.mPerformanceMeterMax = row.GetFloat(kColumnNamePerformanceMeterMax);
            }
            // The Time column takes one of two forms. It can hold a method reference that computes
            // desired counts, or an hour that turns this row into one point on each population
            // curve.
            string venuePopulationCurveStr = row.GetString(kColumnNameTime);
            if (!string.IsNullOrEmpty(venuePopulationCurveStr))
            {
                // A value containing a comma is split at ':' into a type name and a method name,
                // and that method is stored as DesiredSimFunction. The sixteen desired-count
                // columns are then stored once as constant parameters rather than as curve points.
                if (venuePopulationCurveStr.Contains(","))
                {
                    string[] parts = venuePopulationCurveStr.Split(new char[] { ':' });
                    Type functionType = Type.GetType(parts[0]);
                    System.Reflection.MethodInfo mi = functionType.GetMethod(parts[1]);
                    sCurrentTuning.DesiredSimFunction = mi;
                    sCurrentTuning.DesiredSimsCountWhenVenueIsDeadZone = row.GetFloat(kColumnNameDesiredSimsCountWhenVenueIsDeadZone);
                    sCurrentTuning.DesiredSimsCountWhenActiveHouseholdIsNotHere = row.GetFloat(kColumnNameDesiredSimsCountWhenActiveHouseholdIsNotHere);
                    sCurrentTuning.DesiredSimsCountWhenVenueIsPopularForActiveHousehold = row.GetFloat(kColumnNameDesiredSimsCountWhenVenueIsPopular);
                    sCurrentTuning.DesiredSimsCountWhenActiveHouseholdIsHere = row.GetFloat(kColumnNameDesiredSimsCountWhenActiveHouseholdIsHere);
                    sCurrentTuning.DowntownDesiredSimsCountWhenVenueIsDeadZone = row.GetFloat(kColumnNameDowntownDesiredSimsCountWhenVenueIsDeadZone);
                    sCurrentTuning.DowntownDesiredSimsCountWhenActiveHouseholdIsNotHere = row.GetFloat(kColumnNameDowntownDesiredSimsCountWhenActiveHouseholdIsNotHere);
                    sCurrentTuning.DowntownDesiredSimsCountWhenVenueIsPopularForActiveHousehold = row.GetFloat(kColumnNameDowntownDesiredSimsCountWhenVenueIsPopular);
                    sCurrentTuning.DowntownDesiredSimsCountWhenActiveHouseholdIsHere = row.GetFloat(kColumnNameDowntownDesiredSimsCountWhenActiveHouseholdIsHere);
                    sCurrentTuning.DesiredSimsCountWhenVenueIsDeadZoneDuringFullMoon = row.GetFloat(kColumnNameDesiredSimsCountWhenVenueIsDeadZoneDuringFullMoon);
                    sCurrentTuning.DesiredSimsCountWhenActiveHouseholdIsNotHereDuringFullMoon = row.GetFloat(kColumnNameDesiredSimsCountWhenActiveHouseholdIsNotHereDuringFullMoon);
                    sCurrentTuning.DesiredSimsCountWhenVenueIsPopularForActiveHouseholdDuringFullMoon = row.GetFloat(kColumnNameDesiredSimsCountWhenVenueIsPopularDuringFullMoon);
                    sCurrentTuning.DesiredSimsCountWhenActiveHouseholdIsHereDuringFullMoon = row.GetFloat(kColumnNameDesiredSimsCountWhenActiveHouseholdIsHereDuringFullMoon);
                    sCurrentTuning.DowntownDesiredSimsCountWhenVenueIsDeadZoneDuringFullMoon = row.GetFloat(kColumnNameDowntownDesiredSimsCountWhenVenueIsDeadZoneDuringFullMoon);
                    sCurrentTuning.DowntownDesiredSimsCountWhenActiveHouseholdIsNotHereDuringFullMoon = row.GetFloat(kColumnNameDowntownDesiredSimsCountWhenActiveHouseholdIsNotHereDuringFullMoon);
                    sCurrentTuning.DowntownDesiredSimsCountWhenVenueIsPopularForActiveHouseholdDuringFullMoon = row.GetFloat(kColumnNameDowntownDesiredSimsCountWhenVenueIsPopularDuringFullMoon);
                    sCurrentTuning.DowntownDesiredSimsCountWhenActiveHouseholdIsHereDuringFullMoon = row.GetFloat(kColumnNameDowntownDesiredSimsCountWhenActiveHouseholdIsHereDuringFullMoon);
                }
                else
                {
                    // Otherwise the cell is read as an hour. A value of -1 is the only one that
                    // adds no points.
                    float hour = row.GetFloat(kColumnNameTime);
                    if (hour != -1f)
                    {
                        // Adds (hour, count) to each of the sixteen curves, one point per column.
                        // For example, a row with Time 18 and DesiredSimCountWhenVenueIsDeadZone 3
                        // adds (18, 3) to the VenueIsDeadZone curve.
                        sCurrentTuning.AddPoint(hour, row.GetFloat(kColumnNameDesiredSimsCountWhenVenueIsDeadZone), VenuePopulationCurveType.VenueIsDeadZone);
                        sCurrentTuning.AddPoint(hour, row.GetFloat(kColumnNameDesiredSimsCountWhenActiveHouseholdIsNotHere), VenuePopulationCurveType.ActiveHouseholdNotAround);
                        sCurrentTuning.AddPoint(hour, row.GetFloat(kColumnNameDesiredSimsCountWhenVenueIsPopular), VenuePopulationCurveType.PopularVenueForActiveHousehold);
                        sCurrentTuning.AddPoint(hour, row.GetFloat(kColumnNameDesiredSimsCountWhenActiveHouseholdIsHere), VenuePopulationCurveType.ActiveHouseholdMemberAround);
                        sCurrentTuning.AddPoint(hour, row.GetFloat(kColumnNameDowntownDesiredSimsCountWhenVenueIsDeadZone), VenuePopulationCurveType.VenueIsDeadZone_Downtown);
                        sCurrentTuning.AddPoint(hour, row.GetFloat(kColumnNameDowntownDesiredSimsCountWhenActiveHouseholdIsNotHere), VenuePopulationCurveType.ActiveHouseholdNotAround_Downtown);
                        sCurrentTuning.AddPoint(hour, row.GetFloat(kColumnNameDowntownDesiredSimsCountWhenVenueIsPopular), VenuePopulationCurveType.PopularVenueForActiveHousehold_Downtown);
                        sCurrentTuning.AddPoint(hour, row.GetFloat(kColumnNameDowntownDesiredSimsCountWhenActiveHouseholdIsHere), VenuePopulationCurveType.ActiveHouseholdMemberAround_Downtown);
                        sCurrentTuning.AddPoint(hour, row.GetFloat(kColumnNameDesiredSimsCountWhenVenueIsDeadZoneDuringFullMoon), VenuePopulationCurveType.VenueIsDeadZone_FullMoon);
                        sCurrentTuning.AddPoint(hour, row.GetFloat(kColumnNameDesiredSimsCountWhenActiveHouseholdIsNotHereDuringFullMoon), VenuePopulationCurveType.ActiveHouseholdNotAround_FullMoon);
                        sCurrentTuning.AddPoint(hour, row.GetFloat(kColumnNameDesiredSimsCountWhenVenueIsPopularDuringFullMoon), VenuePopulationCurveType.PopularVenueForActiveHousehold_FullMoon);
                        sCurrentTuning.AddPoint(hour, row.GetFloat(kColumnNameDesiredSimsCountWhenActiveHouseholdIsHereDuringFullMoon), VenuePopulationCurveType.ActiveHouseholdMemberAround_FullMoon);
                        sCurrentTuning.AddPoint(hour, row.GetFloat(kColumnNameDowntownDesiredSimsCountWhenVenueIsDeadZoneDuringFullMoon), VenuePopulationCurveType.VenueIsDeadZone_Downtown_FullMoon);
                        sCurrentTuning.AddPoint(hour, row.GetFloat(kColumnNameDowntownDesiredSimsCountWhenActiveHouseholdIsNotHereDuringFullMoon), VenuePopulationCurveType.ActiveHouseholdNotAround_Downtown_FullMoon);
                        sCurrentTuning.AddPoint(hour, row.GetFloat(kColumnNameDowntownDesiredSimsCountWhenVenueIsPopularDuringFullMoon), VenuePopulationCurveType.PopularVenueForActiveHousehold_Downtown_FullMoon);
                        sCurrentTuning.AddPoint(hour, row.GetFloat(kColumnNameDowntownDesiredSimsCountWhenActiveHouseholdIsHereDuringFullMoon), VenuePopulationCurveType.ActiveHouseholdMemberAround_Downtown_FullMoon);
                    }
                }
            }
        }
        #endregion

        #region Hot Spots and Dead Zones
        /// <summary>
        /// Today's hot spots. Each maps to the notifications already sent for it, and the map is
        /// null whenever there are none.
        /// </summary>
        [PersistableStatic(false)]
        public static PairedListDictionary<IMetaObject, HotSpotNotification> sHotSpots = null;
        
        /// <summary>
        /// Today's dead zones, in the same form. Selection removes each chosen lot from the shared
        /// candidate list, so a lot is never in both maps from the same day's selection.
        /// </summary>
        [PersistableStatic(false)]
        public static PairedListDictionary<IMetaObject, HotSpotNotification> sDeadZones = null;
        
        /// <summary>
        /// Element 0 is the lower bound and element 1 the upper bound passed to RandomUtil.GetInt
        /// for the day's desired count.
        /// </summary>
        [Tunable]
        [TunableComment("Everyday we decide x number of IMetaObjects (typically lots) to be a HotSpot. This is the bounds for selecting a random number of HotSpots on a given day. Initial GPE Default: [1, 4]. Units: Number of IMetaObjects. Positive integers.")]
        private static int[] kDailyPotentialHotSpotsMinMax = new int[] { 1, 4 };

        /// <summary>
        /// Both maps are cleared first. When the required pack is missing, there are no candidates,
        /// or the count rolled is not positive, the day has no hot spots and no dead zones.
        /// </summary>
        public static void DecideTodaysHotSpotsAndDeadZones()
        {
            //we reset the hot spot and dead zone lists
            sHotSpots = null;
            sDeadZones = null;

			// Make sure this feature pack is installed for system below
			if (!GameUtils.IsInstalled(ProductVersion.EP5))
			{
				return;
			}

            List<IMetaObject> candidates = GetCandidateMetaObjectsForHotSpotAndDeadZones();
            
            if (candidates == null)
            {
                return;
            }

            int numberOfCandidates = candidates.Count;

            if (numberOfCandidates == 0)
            {
                return;
            }

            // One random count serves both lists. Hot spots and dead zones each aim for the same
            // target.
            int desiredNumberOfHotSpotsAndDeadZones = RandomUtil.GetInt(kDailyPotentialHotSpotsMinMax[0], kDailyPotentialHotSpotsMinMax[1]);

            if (desiredNumberOfHotSpotsAndDeadZones <= 0)
            {
                return;
            }

            int totalCount = 0;

            // If there are at least twice as many candidates as the desired count, each list gets
            // the full count. Otherwise each gets half, rounded down. For example, desired 3 with
            // 6 candidates gives 3 each, and 5 candidates give 1 each. Desired 1 with 1 candidate
            // gives 0, so nothing is picked.
            if (numberOfCandidates >= (desiredNumberOfHotSpotsAndDeadZones * 2))
            {
                totalCount = desiredNumberOfHotSpotsAndDeadZones;
            }
            else
            {
                totalCount = (int)(desiredNumberOfHotSpotsAndDeadZones / 2);
            }

            // Hot spots are chosen first and removed from candidates, so dead zones are drawn only
            // from lots that are left over.
            SelectHotSpots(candidates, totalCount);

            SelectDeadZones(candidates, totalCount);
        }

        /// <summary>
        /// Draws random candidates without replacement until the target is reached or the list runs
        /// out. A target of 0 or less returns before the map is created, so it stays null.
        /// </summary>
        private static void SelectHotSpots(List<IMetaObject> candidates, int targetHotSpots)
        {
            while (candidates.Count != 0)
            {
                if (targetHotSpots <= 0 || (sHotSpots != null && sHotSpots.Count >= targetHotSpots))
                { 
                    return;
                }

                IMetaObject metaObject = RandomUtil.GetRandomObjectFromList<IMetaObject>(candidates);

                if (sHotSpots == null)
                {
                    sHotSpots = new PairedListDictionary<IMetaObject, HotSpotNotification>();
                }

                // Removing the pick from the caller's list keeps each pick unique. It also means
                // the caller's list is used up by this call.
                sHotSpots.Add(metaObject, HotSpotNotification.Default);
                candidates.Remove(metaObject);

                //Since we now have to send this event through the EventTracker, we can only meaningfull send this for shippable IMetaObjects.
                Lot lot = metaObject as Lot;
                // Only named Lots send the kHotSpotSelected event. Meta objects that are not lots
                // are still recorded as hot spots.
                if (lot != null && !string.IsNullOrEmpty(lot.Name))
                {
                    Event aEvent = new Event(EventTypeId.kHotSpotSelected, null, lot);
                    EventTracker.SendEvent(aEvent);
                }
            }
        }

        /// <summary>
        /// Same draw as SelectHotSpots but filling sDeadZones, and no event is sent.
        /// </summary>
        private static void SelectDeadZones(List<IMetaObject> candidates, int targetDeadZones)
        {
            while (candidates.Count != 0)
            {
                if (targetDeadZones <= 0 || (sDeadZones != null && sDeadZones.Count >= targetDeadZones))
                { 
                    return;
                }

                IMetaObject metaObject = RandomUtil.GetRandomObjectFromList<IMetaObject>(candidates);

                if (sDeadZones == null)
                {
                    sDeadZones = new PairedListDictionary<IMetaObject, HotSpotNotification>();
                }

                sDeadZones.Add(metaObject, HotSpotNotification.Default);
                candidates.Remove(metaObject);
            }
        }

        /// <summary>
        /// Collects the Lots among the public meta objects whose venue tuning, filtered for the
        /// current world by GetTuning, allows hot spots and dead zones. The Contains check keeps a
        /// lot that appears twice from being added twice. Returns null rather than an empty list
        /// when nothing qualifies.
        /// </summary>
        private static List<IMetaObject> GetCandidateMetaObjectsForHotSpotAndDeadZones()
        {
            List<IMetaObject> candidates = null;

            foreach (IMetaObject metaObject in Autonomy.PublicMetaObjects)
            {
                if (metaObject is Lot && (candidates == null || (candidates.Contains(metaObject) == false)))
                {
                    MetaAutonomyVenueType type = metaObject.GetMetaAutonomyVenueType();
                    MetaAutonomyTuning tuning = GetTuning(type);
                    if (tuning != null && tuning.CanBeHotSpotOrDeadZone == true)
                    {
                        if (candidates == null)
                        {
                            candidates = new List<IMetaObject>();
                        }
                        
                        candidates.Add(metaObject);
                    }
                }
            }

            return candidates;
        }

        /// <summary>
        /// Player's Hot Spot should get notifications when the player walks into (not over the phone).
        /// </summary>
        public static void ShowHotSpotPlayerNotificationIfNecessary(IMetaObject metaObject, Sim sim, string lotName)
        {
            // Only player-controlled Sims trigger this notification; NPCs, and calls with no
            // object or Sim, return at once.
            if (metaObject == null || (sim == null) || sim.IsNPC == true)
            {
                return;
            }

            TNSNames tnsNamesId = TNSNames.Invalid;

            // The PlayerSimWalkedIntoLot bit in the map value makes each hot spot or dead zone
            // notify at most once for as long as it stays in the map.
            switch (metaObject.GetHotSpotStatus())
            {
                case HotSpotStatus.HotSpot:
                {
                    HotSpotNotification notification;
                    if ((sHotSpots.TryGetValue(metaObject, out notification) == true) &&
                        ((notification & HotSpotNotification.PlayerSimWalkedIntoLot) != HotSpotNotification.PlayerSimWalkedIntoLot))
                    {
                        // The bit is recorded before the opening hours are checked. A visit while
                        // the lot is closed therefore still uses up that lot's notification.
                        AddNotificationForHotSpot(metaObject, HotSpotNotification.PlayerSimWalkedIntoLot);
                        tnsNamesId = TNSNames.ThisIsHotSpot;
                    }
                    break;
                }

                case HotSpotStatus.DeadZone:
                {
                    HotSpotNotification notification;
                    if ((sDeadZones.TryGetValue(metaObject, out notification) == true) && 
                        ((notification & HotSpotNotification.PlayerSimWalkedIntoLot) != HotSpotNotification.PlayerSimWalkedIntoLot))
                    {
                        AddNotificationForDeadZone(metaObject, HotSpotNotification.PlayerSimWalkedIntoLot);
                        tnsNamesId = TNSNames.ThisIsDeadZone;
                    }
                    break;
                }
            }

            if (tnsNamesId == TNSNames.Invalid)
            {
                return;
            }

            // Opening hours can only be looked up for a Lot, so other meta objects end here even
            // after their flag was recorded.
            Lot lot = metaObject as Lot;
            if (lot == null)
            {
                return;
            }

            float hourOpen = 0f;
            float hourClosed = 0f;

            // The notice appears only if the lot reports opening hours and the current hour falls
            // between them, as tested by SimClock.IsTimeBetweenTimes.
            if (Bartending.TryGetHoursOfOperation(lot, ref hourOpen, ref hourClosed) == true)
            {
                if (SimClock.IsTimeBetweenTimes(SimClock.HoursPassedOfDay, hourOpen, hourClosed) == true)
                {
                    // Builds a default format with a one-element mIsTextFemale array, whose entry
                    // defaults to false, and a non-female button.
                    NotificationSystem.Format format = default(NotificationSystem.Format);
                    format.mIsTextFemale = new bool[1];
                    format.mIsButtonFemale = false;

                    NotificationSystem.Show(format, tnsNamesId, lotName);
                }
            }
        }

		/// <summary>
		/// ORs the given bit into an existing hot spot entry. It never adds an object that is not
		/// already a hot spot, and it does nothing while the map is null.
		/// </summary>
		internal static void AddNotificationForHotSpot(IMetaObject metaObject, HotSpotNotification notificaiton)
		{
			if (sHotSpots == null || metaObject == null)
			{
				return;
			}

			HotSpotNotification notification;
			if (sHotSpots.TryGetValue(metaObject, out notification) == true)
			{
				sHotSpots[metaObject] = notification | notificaiton;
			}
		}

		/// <summary>
		/// Same as AddNotificationForHotSpot, applied to the dead zone map.
		/// </summary>
		internal static void AddNotificationForDeadZone(IMetaObject metaObject, HotSpotNotification notificaiton)
		{
			if (sDeadZones == null || metaObject == null)
			{
				return;
			}

			HotSpotNotification notification;
			if (sDeadZones.TryGetValue(metaObject, out notification) == true)
			{
				sDeadZones[metaObject] = notification | notificaiton;
			}
		}

        /// <summary>
        /// Drops the object from whichever map holds it. A map that becomes empty is set back to
        /// null, which keeps the rule that null means none; GetGossipTextAboutHotSpots and the
        /// visualization rely on that null check.
        /// </summary>
        public static void RemoveHotSpotsOrDeadZoneIfNecessary(IMetaObject metaObject)
        {
            if (metaObject == null)
            {
                return;
            }

            if (sHotSpots != null && sHotSpots.Remove(metaObject) && (sHotSpots.Count == 0))
            {
                sHotSpots = null;
            }

            if (sDeadZones != null && sDeadZones.Remove(metaObject) && (sDeadZones.Count == 0))
            {
                sDeadZones = null;
            }
        }

        /// <summary>
        /// If the conditions to refer to a hot spot on a lot are satisfied, we return a random hot spot name.
        /// </summary>
        public static string GetGossipTextAboutHotSpots(string localizedText, Sim speaker, out Lot randomHotSpot)
        {
            randomHotSpot = null;
            if (sHotSpots == null || speaker == null || localizedText == null)
            {
                return null;
            }

            List<Lot> lots = null;
            foreach (IMetaObject metaObject in sHotSpots.Keys)
            {
                Lot lot = metaObject as Lot;
                if (lot != null && string.IsNullOrEmpty(lot.Name) == false)
                {
                    if (lots == null)
                    {
                        lots = new List<Lot>();
                    }

                    lots.Add(lot);
                }
            }

            if (lots == null)
            {
                return null;
            }

            randomHotSpot = RandomUtil.GetRandomObjectFromList<Lot>(lots);
            // The speaker's IsFemale value is passed to LocalizeString along with the lot name as
            // the text argument.
            return Localization.LocalizeString(speaker.IsFemale, localizedText, randomHotSpot.Name);
        }
        #endregion

        #region Player's fickle lot preference.
        /// <summary>
        /// We use this variable to find out which lots the player prefers. A player may prefer one venue over another
        /// and switch back again on the same day, then favour a different one the next day. To account for this
        /// fickleness, we store user preferences over a sliding window.
        /// </summary>
        [PersistableStatic(false)]
        internal static Dictionary<ulong, LotVisitFrequency> sLotPopularityMapForPlayer = null;

        /// <summary>
        /// Lot ids chosen as unpopular for today; the bool values are always true. The set is
        /// rebuilt by DecidePlayersLotPreferences, and a lot leaves it as soon as the player first
        /// visits it.
        /// </summary>
        [PersistableStatic(false)]
        internal static Dictionary<ulong, bool> sUnpopularLotsForPlayer = null;

        /// <summary>
        /// Visit history for one lot. Timestamps are appended as visits happen, so the list runs
        /// oldest first, and RemoveTimeStamps depends on that order.
        /// </summary>
        [Persistable]
        internal class LotVisitFrequency
        {
            List<DateAndTime> mTimeStamps = null;
            bool mbPopularLotForTheDay = false;

            private LotVisitFrequency() { }
            /// <summary>
            /// The list passed in is kept as it is, not copied. UpdatePlayersLotPreference always
            /// passes a new list holding one timestamp.
            /// </summary>
            internal LotVisitFrequency(List<DateAndTime> timeStamps)
            {
                mTimeStamps = timeStamps;
                mbPopularLotForTheDay = false;
            }

            internal void AddTimeStamp(DateAndTime time)
            {
                if (mTimeStamps == null)
                {
                    mTimeStamps = new List<DateAndTime>();
                }

                mTimeStamps.Add(time);
            }

            /// <summary>
            /// Removes the oldest N timestamps from the front. Does nothing when the list is null
            /// or N is 0 or less.
            /// </summary>
            internal void RemoveTimeStamps(int countOfTimeStampsToRemove)
            {
                if (mTimeStamps != null && 0 < countOfTimeStampsToRemove)
                {
                    mTimeStamps.RemoveRange(0, countOfTimeStampsToRemove);
                }
            }

            /// <summary>
            /// Set only by SelectTodaysPopularLots, and cleared for every tracked lot at the start
            /// of each daily pass.
            /// </summary>
            internal void SetPopulatity()
            {
                mbPopularLotForTheDay = true;
            }

            internal void ResetPopularity()
            {
                mbPopularLotForTheDay = false;
            }

            internal bool IsPopularToday
            {
                get { return mbPopularLotForTheDay; }
            }

            /// <summary>
            /// Returns the internal list itself, which is null if no timestamp has ever been
            /// stored.
            /// </summary>
            internal IEnumerable<DateAndTime> TimeStamps
            {
                get { return mTimeStamps; }
            }

            /// <summary>
            /// Gives 0 rather than failing when the list has never been created.
            /// </summary>
            internal int TimeStampCount
            {
                get
                {
                    if (mTimeStamps != null)
                    {
                        return mTimeStamps.Count;
                    }

                    return 0;
                }
            }
        }

        /// <summary>
        /// Length of the sliding window, in Sim days. SelectTodaysUnpopularLots also uses it as the
        /// minimum number of elapsed calendar days before any lot may be called unpopular.
        /// </summary>
        [Tunable]
        [TunableComment("We store the player's lot preferences for this sliding window of time. Units: Sim days. Initial GPE default: 5f.")]
        public static float kGlobalTimeWindowToTrackPlayersPopularLotPreference = 5.0f;

        /// <summary>
        /// Both uses compare with a strict '&gt;'. With the default of 5, a lot needs at least 6
        /// visits inside the window before it counts as a candidate.
        /// </summary>
        [Tunable]
        [TunableComment("We want to ensure that we only select a lot that has been visited at least x number of times (within the time window) before its even considered to be a player preferred lot. Range: [0, infinity]. Initial GPE default: 5.")]
        public static int kMinimumLotUsageBeforeItIsACandidatePopularLot = 5;

        [Tunable]
        [TunableComment("To ensure that there are only a handful popular lots in the world, we enforce a global cap. Range: [0, infinity]. Initial GPE default: 7.")]
        public static int kGlobalCapOnPopularLotsForPlayer = 7;

        [Tunable]
        [TunableComment("To ensure that there are only a handful unpopular lots in the world, we enforce a global cap. Range: [0, infinity]. Initial GPE default: 7.")]
        public static int kGlobalCapOnUnpopularLotsForPlayer = 7;

        /// <summary>
        /// Read together with kMotiveLockForNpcAtVenuesValues by index. With the defaults, Energy
        /// pairs with 80 and Hygiene pairs with 70.
        /// </summary>
        [Tunable]
        [TunableComment("This is a vector of Motives that will be cheated and locked for NPCs entering venue lots flagged to use this tunable. Valid values: Motives.  Take care that the length of this ventor is the same as kMotiveLockForNpcAtVenuesValues.")]
        public static CommodityKind[] kMotiveLockForNpcAtVenuesMotives = new CommodityKind[] { CommodityKind.Energy, CommodityKind.Hygiene };

        [Tunable]
        [TunableComment("This is a vector of Motive values that will be cheated and locked for NPCs entering venue lots flagged to use this tunable. Valid values: float within the given motive's valid range of values. Take care that the length of this ventor is the same as kMotiveLockForNpcAtVenuesMotives.")]
        public static float[] kMotiveLockForNpcAtVenuesValues = new float[] { 80.0f, 70.0f };

        [Tunable]
        [TunableComment("To ensure that there are only a handful unpopular lots in the world, we enforce a global cap. Range: [0, infinity]. Initial GPE default: 7.")]
        public static float kMultiplierForPreferingACommunityLotThatAllowsSimsPets = 1.5f;

        /// <summary>
        /// True only for a lot that is still tracked and that SelectTodaysPopularLots flagged in
        /// the latest daily pass.
        /// </summary>
        internal static bool IsPopularLot(ulong lotId)
        {
            LotVisitFrequency lotVisitFrequency;
            return sLotPopularityMapForPlayer != null
                && sLotPopularityMapForPlayer.TryGetValue(lotId, out lotVisitFrequency)
                && lotVisitFrequency.IsPopularToday;
        }

        /// <summary>
        /// Set membership test; false while the unpopular set is null.
        /// </summary>
        internal static bool IsUnpopularLot(ulong lotId)
        {
            return sUnpopularLotsForPlayer != null && sUnpopularLotsForPlayer.ContainsKey(lotId);
        }

        /// <summary>
        /// We keep track of each lot the player steps onto (community lots only) in a ring of sliding window
        /// </summary>
        internal static void UpdatePlayersLotPreference(Lot lot, Sim sim)
        {
            // Only community or dormitory lots count, excluding the world lot, and only when a
            // non-NPC Sim is on them.
            if (lot == null || (lot.IsWorldLot == true) || (!lot.IsCommunityLot && !lot.IsDormitoryLot) || sim == null || sim.IsNPC)
            {
                return;
            }

            // This is so we don't skew popular lots, as we don't wish to count walking through lots on the
            // way to a RabbitHole as the player declaring that lot as "popular".
            InteractionInstance interaction = sim.CurrentInteraction;
            if (interaction != null && interaction.Target is RabbitHole)
            {
                return;
            }

            // The map is created on the first counted visit and set back to null by pruning once
            // it is empty.
            if (sLotPopularityMapForPlayer == null)
            {
                sLotPopularityMapForPlayer = new Dictionary<ulong, LotVisitFrequency>();
            }

            ulong lotId = lot.LotId;
            LotVisitFrequency lotVisitFrequency = null;
            DateAndTime now = SimClock.CurrentTime();
            
            // A first visit creates the lot's history with one timestamp. It also takes the lot
            // out of today's unpopular set, nulling that set if it becomes empty, so a lot stops
            // being unpopular the moment the player visits it.
            if (sLotPopularityMapForPlayer.TryGetValue(lotId, out lotVisitFrequency) == false)
            {
                lotVisitFrequency = new LotVisitFrequency(new List<DateAndTime>() { now });
                sLotPopularityMapForPlayer.Add(lotId, lotVisitFrequency);

                if ((sUnpopularLotsForPlayer != null) && (sUnpopularLotsForPlayer.Remove(lotId)) && (sUnpopularLotsForPlayer.Count == 0))
                {
                    sUnpopularLotsForPlayer = null;
                }
            }
            else
            {
                // Each later call appends one more timestamp, and the count of timestamps inside
                // the window is what later ranks the lot.
                lotVisitFrequency.AddTimeStamp(now);
            }
        }

        /// <summary>
        /// Player's preference of lots to visit changes everyday. This method purges outdated timestamps
        /// and cherry picks x number of lots that the player populates daily.
        /// </summary>
        internal static void DecidePlayersLotPreferences()
        {
            sUnpopularLotsForPlayer = null;

            // With no visit history at all, the method returns here and leaves no unpopular lots
            // for the day.
            if (sLotPopularityMapForPlayer == null)
            {
                return;
            }

            int highestLotVisitCount = -1;
            Dictionary<int, List<ulong>> lotPopularityMap = null;
            // Lot ids to remove are only collected at this step. They are removed afterward
            // because removing keys from a Dictionary while enumerating it throws.
            List<ulong> lotsToPrune = UpdateTimeStampsAndCollectLotsToPrune(out lotPopularityMap, out highestLotVisitCount);

            PruneLotsThatAreNotPlayerPreferred(lotsToPrune);

            SelectTodaysPopularLots(lotPopularityMap, highestLotVisitCount);

            // This step runs after pruning, so lots that were just pruned can become unpopular
            // candidates again. If pruning left the map null, this step finds no candidates.
            SelectTodaysUnpopularLots();
        }

        /// <summary>
        /// For each tracked lot, this method does the following. It marks the lot for pruning if
        /// the lot is gone or no longer a community or dormitory lot. It drops timestamps older
        /// than the window and clears the popular flag. It prunes the lot if no timestamps remain.
        /// If the remaining count is above the minimum, it files the lot under that count and
        /// raises the highest count when needed.
        /// </summary>
        private static List<ulong> UpdateTimeStampsAndCollectLotsToPrune(out Dictionary<int, List<ulong>> lotPopularityMap, out int highestLotVisitCount)
        {
            lotPopularityMap = null;
            highestLotVisitCount = -1;
            List<ulong> lotsToPrune = null;
            DateAndTime now = SimClock.CurrentTime();

            foreach (KeyValuePair<ulong, LotVisitFrequency> pair in sLotPopularityMapForPlayer)
            {
                ulong lotId = pair.Key;

                // A lot that can no longer be found, or whose type is no longer community or
                // dormitory, loses its history.
                Lot lot = LotManager.GetLot(lotId);
                // lot is no longer instantiated, or its lot type has changed somehow.
                if ((lot == null) || ((lot.IsCommunityLot == false) && (lot.IsDormitoryLot == false)))
                {
                    UpdateLotsToPrune(lotId, ref lotsToPrune);
                    continue;
                }

                int countForTimeStampsToRemove = 0;
                LotVisitFrequency visitFrequencies = pair.Value;
                // Timestamps are oldest first, so counting stops at the first one inside the
                // window. For example, with a window of 5 and timestamps 7, 6 and 2 days old, the
                // first two are counted and removed.
                foreach (DateAndTime timeStamp in visitFrequencies.TimeStamps)
                {
                    float elapsedTime = SimClock.ElapsedTime(TimeUnit.Days, timeStamp, now);
                    if (elapsedTime <= kGlobalTimeWindowToTrackPlayersPopularLotPreference)
                    {
                        break;
                    }
                    else
                    {
                        ++countForTimeStampsToRemove;
                    }
                }
                visitFrequencies.RemoveTimeStamps(countForTimeStampsToRemove);

                //explicitly set the popularity of this lot to be false for today, regardless of it having been labeled the same prior.
                visitFrequencies.ResetPopularity();

                int timeStampCount = visitFrequencies.TimeStampCount;

                // We no longer have any user visit activity stored for this lot
                if (timeStampCount == 0)
                {
                    UpdateLotsToPrune(lotId, ref lotsToPrune);
                    continue;
                }

                // Builds a map from visit count to lot ids, for example {8: [A], 6: [B, C]}, and
                // records the highest count, here 8. Lots at or below the minimum stay tracked but
                // are not ranked.
                if (timeStampCount > kMinimumLotUsageBeforeItIsACandidatePopularLot)
                {
                    if (lotPopularityMap == null)
                    {
                        lotPopularityMap = new Dictionary<int, List<ulong>>();
                    }

                    List<ulong> lotsWithSameVisitCount;

                    if (lotPopularityMap.TryGetValue(timeStampCount, out lotsWithSameVisitCount) == true)
                    {
                        lotsWithSameVisitCount.Add(lotId);
                    }
                    else
                    {
                        lotsWithSameVisitCount = new List<ulong>();
                        lotsWithSameVisitCount.Add(lotId);
                        lotPopularityMap.Add(timeStampCount, lotsWithSameVisitCount);
                    }

                    if (timeStampCount > highestLotVisitCount)
                    {
                        highestLotVisitCount = timeStampCount;
                    }
                }
            }

            return lotsToPrune;
        }

        /// <summary>
        /// Creates the list lazily, so callers get null when nothing needs pruning.
        /// </summary>
        private static void UpdateLotsToPrune(ulong lotId, ref List<ulong> lotsToPrune)
        {
            if (lotsToPrune == null)
            {
                lotsToPrune = new List<ulong>();
            }
            
            lotsToPrune.Add(lotId);
        }

        /// <summary>
        /// Removes the collected ids and sets the map to null if nothing is left tracked.
        /// </summary>
        private static void PruneLotsThatAreNotPlayerPreferred(List<ulong> lotsToPrune)
        {
            if (lotsToPrune == null)
            {
                return;
            }

            foreach (ulong lotId in lotsToPrune)
            {
                sLotPopularityMapForPlayer.Remove(lotId);
            }

            if (sLotPopularityMapForPlayer.Count == 0)
            { 
                sLotPopularityMapForPlayer = null;
            }
        }

        /// <summary>
        /// Walks the visit counts from the highest down to just above the minimum. Whole groups are
        /// added until adding the next group would reach or pass the cap; that group is then
        /// shuffled and only enough of it is taken to fill the cap. For example, with a cap of 7
        /// and groups 9: [A, B, C] and 7: [D…H], the group at 9 adds 3, and then 3 + 5 ≥ 7, so 4 of
        /// the five lots at count 7 are chosen at random.
        /// </summary>
        private static void SelectTodaysPopularLots(Dictionary<int, List<ulong>> lotPopularityMap, int highestLotVisitCount)
        {
            // When no lot passed the minimum, nothing is flagged. Every flag was already cleared
            // during the timestamp pass.
            if (lotPopularityMap == null || highestLotVisitCount == -1)
            {
                return;
            }

            List<ulong> lotsToSetAsPopularForTheDay = null;
            int noOfVisits;
            for (noOfVisits = highestLotVisitCount; noOfVisits > kMinimumLotUsageBeforeItIsACandidatePopularLot; noOfVisits--)
            {
                List<ulong> lotIds;
                if (lotPopularityMap.TryGetValue(noOfVisits, out lotIds))
                {
                    if (lotsToSetAsPopularForTheDay == null)
                    {
                        lotsToSetAsPopularForTheDay = new List<ulong>();
                    }

                    // Because the test is '>=', a group that fills the cap exactly still goes
                    // through the shuffle branch and is taken in full.
                    if ((lotsToSetAsPopularForTheDay.Count + lotIds.Count) >= kGlobalCapOnPopularLotsForPlayer)
                    {
                        RandomUtil.RandomizeListOfObjects<ulong>(lotIds);
                        List<ulong> randomSet = lotIds.GetRange(0, kGlobalCapOnPopularLotsForPlayer - lotsToSetAsPopularForTheDay.Count);
                        lotsToSetAsPopularForTheDay.AddRange(randomSet);
                        break;
                    }
                    else
                    {
                        lotsToSetAsPopularForTheDay.AddRange(lotIds);
                    }
                }
            }

            // Only ids that are still tracked get flagged. Ranking happened after pruning, so
            // every ranked id is expected to still be in the map.
            LotVisitFrequency lotVisitFrequency;
            foreach (ulong lotId in lotsToSetAsPopularForTheDay)
            {
                if (sLotPopularityMapForPlayer.TryGetValue(lotId, out lotVisitFrequency))
                { 
                    lotVisitFrequency.SetPopulatity();
                }
            }
        }

        /// <summary>
        /// Pairs a lot id with a weight so RandomUtil's weighted pick can choose among candidates.
        /// The weight is the venue's ColdSpotPriority.
        /// </summary>
        [Persistable]
        internal class UnpopularLotCandiate : IWeightable
        {
            ulong mLotId;
            float mWeight;

            private UnpopularLotCandiate() { }
            internal UnpopularLotCandiate(ulong lotId, float weight)
            {
                mLotId = lotId;
                mWeight = weight;
            }

            public ulong LotId
            {
                get { return mLotId; }
            }

            public float Weight
            {
                get { return mWeight; }
            }
        }

        /// <summary>
        /// We pick unpopular lots for the player similar to how we pick the popular ones but
        /// we base the weight on the cold spot priority.
        /// </summary>
        private static void SelectTodaysUnpopularLots()
        {
            // We do not want to flag lots as unpopular if the simulation has not been running for at least enough Sim days.
            if (SimClock.ElapsedCalendarDays() <= kGlobalTimeWindowToTrackPlayersPopularLotPreference)
            {
                return;
            }

            // We want to cherry pick lots that were never popular by the player
            List<Lot> unpopularLotsAvailableToday = null;
            // Candidates are community or dormitory lots that have no visit history inside the
            // window at all. Lots visited even once, but not often enough to be popular, are left
            // out.
            foreach (Lot lot in LotManager.AllLots)
            {
                if (lot.IsCommunityLot || lot.IsDormitoryLot)
                {
                    if ((sLotPopularityMapForPlayer != null) && (sLotPopularityMapForPlayer.ContainsKey(lot.LotId) == false))
                    {
                        if (unpopularLotsAvailableToday == null)
                        {
                            unpopularLotsAvailableToday = new List<Lot>();
                        }

                        unpopularLotsAvailableToday.Add(lot);
                    }
                }
            }

            if (unpopularLotsAvailableToday == null)
            {
                return;
            }

            List<UnpopularLotCandiate> candidates = null;
            foreach (Lot lot in unpopularLotsAvailableToday)
            {
                MetaAutonomyVenueType type = lot.GetMetaAutonomyVenueType();
                MetaAutonomyTuning tuning = GetTuning(type);
                // Lots whose venue type has no tuning fitting the current world are left out.
                if (tuning != null)
                {
                    if (candidates == null)
                    {
                        candidates = new List<UnpopularLotCandiate>();
                    }

                    // The unsigned ColdSpotPriority becomes the float weight, so venues with a
                    // higher priority are proportionally more likely to be drawn.
                    UnpopularLotCandiate candidate = new UnpopularLotCandiate(lot.LotId, tuning.ColdSpotPriority);
                    candidates.Add(candidate);
                }
            }

            //if we have candidates to deem as unpopular, let's use them
            if (sUnpopularLotsForPlayer == null)
            {
                // The set is created even if no candidate qualifies, so after this point it can be
                // empty rather than null.
                sUnpopularLotsForPlayer = new Dictionary<ulong, bool>();
            }

            // Draws by weight without replacement until the cap is reached or the candidates run
            // out.
            while (sUnpopularLotsForPlayer.Count < kGlobalCapOnUnpopularLotsForPlayer && candidates != null && candidates.Count > 0)
            {
                UnpopularLotCandiate candiate = RandomUtil.GetWeightedRandomObjectFromList<UnpopularLotCandiate>(candidates);
                candidates.Remove(candiate);
                sUnpopularLotsForPlayer.Add(candiate.LotId, true);
            }
        }
        #endregion

        #region Total Number of Sims desired (or VenueWeight)
        [Tunable]
        [TunableComment("This multipler is applied to the MetaInteractionScoredByVenue interaction's autonomy score override. When the sim is a celebrity and the venue is a dead zone, the base score is multipled by this fraction. Range: [0, 1]. 0 means that the celebrity never wants to goto a dead zone. Initial GPE Default: 0.3f.")]
        public static float kGlobalMultiplierForCelebritiesScoreToGoToDeadZone = 0.3f;

        [Tunable]
        [TunableComment("To ensure beach looks active")]
        public static float kNumberOfSimsDesiredOnLotWithLifeguardJob = 10.0f;

        /// <summary>
        /// Total desired Sims across all public venues, one point per hour from 0 to 23. It is
        /// rebuilt by CalculateTotalDesiredNumSims.
        /// </summary>
        private static DesireCurve sTotalSimsRequired = null;

        /// <summary>
        /// Fires kBecameDaytime during the hour after sunrise and kBecameNighttime during the hour
        /// after sunset. For example, with sunrise at 6.0, any call between 6.0 and just under 7.0
        /// sends the daytime event. The method then rebuilds the 24-hour total curve.
        /// </summary>
        public static void CalculateTotalDesiredNumSims()
        {
            float hours24 = SimClock.HoursPassedOfDay;
            float sunrise = World.GetSunriseTime();
            float sunset = World.GetSunsetTime();
            if ((hours24 >= sunrise) && (hours24 < (sunrise + 1)))
            {
                EventTracker.SendEvent(EventTypeId.kBecameDaytime);
            }
            else if ((hours24 >= sunset) && (hours24 < (sunset + 1)))
            {
                EventTracker.SendEvent(EventTypeId.kBecameNighttime);
            }

            try
            {
                // A fresh map is made for this computation and set to null in the finally block,
                // so its contents are never carried from one run to the next.
                sVenueToPlayerSimAtVenueMap = new Dictionary<IMetaObject, bool>();

                Vector2[] totalSimsRequired = new Vector2[24];
                // For each whole hour, this adds up DesiredNumSims, with its third argument set to
                // false, across every public meta object that has a tuning. For example, two
                // venues wanting 4 and 6 Sims at hour 20 give the point (20, 10).
                for (int h = 0; h < 24; h++)
                {
                    float total = 0;
                    float hour = (float)h;

                    foreach (IMetaObject metaObject in Autonomy.PublicMetaObjects)
                    {
                        MetaAutonomyVenueType venueType = metaObject.GetMetaAutonomyVenueType();
                        MetaAutonomyTuning tuning = GetTuning(venueType);
                        if (tuning != null)
                        {
                            float desiredNumSims = tuning.DesiredNumSims(metaObject, hour, false);
                            total += desiredNumSims;
                        }
                    }

                    totalSimsRequired[h] = new Vector2(hour, total);
                }

                // The curve is replaced only after all 24 hours are computed, so a failure part
                // way through leaves the previous curve in place.
                sTotalSimsRequired = new DesireCurve(totalSimsRequired);
            }
            finally
            {
                sVenueToPlayerSimAtVenueMap = null;
            }
        }

        /// <summary>
        /// Reads the total from the curve at the given hour of day. CalculateTotalDesiredNumSims
        /// must have run first, because the curve field starts out null.
        /// </summary>
        public static float GetTotalSimsRequired(float hours24)
        {
            float y = sTotalSimsRequired.GetYFromX(hours24);
            return y;
        }

        /// <summary>
        /// Exists only while CalculateTotalDesiredNumSims is running and is null at all other
        /// times.
        /// </summary>
        internal static Dictionary<IMetaObject, bool> sVenueToPlayerSimAtVenueMap = null;
        #endregion

        /// <summary>
        /// Calls to this method are compiled only when one of the two debug symbols is defined, and
        /// its body does nothing.
        /// </summary>
        [Conditional("EA_DEBUG")]
        [Conditional("EA_DEBUGRELEASE")]
        private static void DoComputationForDebugAutonomyWindow(IMetaObject metaObject, float hour, MetaAutonomyVenueType venueType, float desiredNumSims)
        {
        }

        #region Getters and setters for MetaAutonomyTunings
        /// <summary>
        /// Get the tuning for a MetaAutonomyVenueType. In case of a conflict (i.e. multiple Tunings in the XML) pick the
        /// one that is suitable based on tuning matching the current world restrictions
        /// </summary>
        public static MetaAutonomyTuning GetTuning(MetaAutonomyVenueType type)
        {
            List<MetaAutonomyTuning> results;
            if (sTunings.TryGetValue(type, out results))
            {
                WorldType worldType = GameUtils.GetCurrentWorldType();
                WorldName worldName = GameUtils.GetCurrentWorld();
                foreach (MetaAutonomyTuning tuning in results)
                {
                    // The order in which this logic is written is important, in the case of more than 1 tunings
                    // per venue put the less specific tunings (world types) before the more specific ones (world names)
                    if (tuning.WorldRestrictionType == WorldRestrictionType.Allow
                        && !tuning.WorldRestrictionWorldTypes.Contains(worldType)
                        && !tuning.WorldRestrictionWorldNames.Contains(worldName))
                    {
                        // doesn't fit the world restriction
                        continue;
                    }
                    else if (tuning.WorldRestrictionType == WorldRestrictionType.Disallow
                        && (tuning.WorldRestrictionWorldTypes.Contains(worldType) || tuning.WorldRestrictionWorldNames.Contains(worldName)))
                    {
                        // doesn't fit the world restriction
                        continue;
                    }

                    // world restriction fits
                    return tuning;
                }
            }
            // Null when the type has no rows or no tuning fits this world. Every caller in this
            // class checks for null.
            return null;
        }
        #endregion

        #region initializing and updating sims with preferred venues
        /// <summary>
        /// Initialize all Sims' preferred venue state.
        /// </summary>
        public static void Initialize()
        {
            foreach (IMetaObject metaObject in Autonomy.PublicMetaObjects)
            {
                MetaAutonomyTuning tuning = GetTuning(metaObject.GetMetaAutonomyVenueType());
                if (tuning != null)
                {
                    foreach (Sim actor in LotManager.Actors)
                    {
                        if (actor.HasBeenDestroyed) continue;
                        if (actor.HasReasonToGoToVenue(tuning))
                        {
                            AddSimToVenue(actor, metaObject);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Update a Sim's preferred venue state.
        /// </summary>
        public static void UpdatePreferredVenuesForSim(Sim sim)
        {
            if (sim != null)
            {
                foreach (IMetaObject metaObject in Autonomy.PublicMetaObjects)
                {
                    if (sim.HasReasonToGoToVenue(metaObject))
                    {
                        AddSimToVenue(sim, metaObject);
                    }
                    else
                    {
                        RemoveSimFromVenue(sim, metaObject);
                    }
                }
            }
        }

        /// <summary>
        /// Mark that a venue has changed so players who might want to go to are updated.
        /// For example, someone becomes/resigns as the venue's DJ.
        /// </summary>
        public static void UpdateForMetaObject(IMetaObject metaObject)
        {
            MetaAutonomyTuning tuning = GetTuning(metaObject.GetMetaAutonomyVenueType());
            if (tuning != null)
            {
                foreach (Sim sim in LotManager.Actors)
                {
                    if (sim.HasReasonToGoToVenue(tuning))
                    {
                        AddSimToVenue(sim, metaObject);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a Sim to the venue's preferred sim list.
        /// </summary>
        private static void AddSimToVenue(Sim sim, IMetaObject metaObject)
        {
            // Uses indexer assignment, so marking an already preferred venue again is harmless.
            // The stored value is always true, so the map works as a set.
            sim.Autonomy.PreferredVenues[metaObject] = true;
        }

        /// <summary>
        /// Removes a Sim from the venue's preferred sim list.
        /// </summary>
        private static void RemoveSimFromVenue(Sim sim, IMetaObject metaObject)
        {
            // Called from UpdatePreferredVenuesForSim for every venue the Sim has no reason to
            // visit, whether or not it was marked before.
            sim.Autonomy.PreferredVenues.Remove(metaObject);
        }
        #endregion

        #region ----- NOT SHIPPING -----

        #region Circle Around Lot For Visualization
		/// <summary>
		/// In debug builds, hot spots are outlined in yellow and dead zones in red. The null checks
		/// follow the rule that an empty map is stored as null.
		/// </summary>
		[Conditional("EA_DEBUGRELEASE")]
		[Conditional("EA_DEBUG")]
		public static void VisualizeHotSpotsAndDeadZones()
		{
			if (sHotSpots != null)
			{
                foreach (IMetaObject metaObject in sHotSpots.Keys)
                {
                    UpdateVisualizationForHotSpotsAndDeadZones(metaObject as IGameObject, Color.Preset.Yellow);
                }
			}

			if (sDeadZones != null)
			{
                foreach (IMetaObject metaObject in sDeadZones.Keys)
                {
                    UpdateVisualizationForHotSpotsAndDeadZones(metaObject as IGameObject, Color.Preset.Red);
                }
			}
		}

		[Conditional("EA_DEBUGRELEASE")]
		[Conditional("EA_DEBUG")]
		public static void StopVisualizingHotSpotsAndDeadZones()
		{
		}

		[Conditional("EA_DEBUG")]
		[Conditional("EA_DEBUGRELEASE")]
		private static void UpdateVisualizationForHotSpotsAndDeadZones(IGameObject metaObject, Color.Preset circleColor)
        { 
        }
        #endregion
        #endregion
    }
}
