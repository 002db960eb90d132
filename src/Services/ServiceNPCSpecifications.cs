using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Services
{
    /// <summary>
    /// Holds per-worker settings read from the ServiceNPCSpecifications spreadsheet, keyed by the
    /// worker name in the "NPC" column; every query returns false or zero until
    /// ParseServiceNpcSpecifications has run and after CollapseServices.
    /// </summary>
    public static class ServiceNPCSpecifications
    {
        private const string kColumnServiceType = "NPC";
        private const string kColumnDefaultOutfitMale = "DefaultOutfitMale";
        private const string kColumnDefaultOutfitFemale = "DefaultOutfitFemale";
        private const string kColumnProductVersion = "ProductVersion";
        private const string kColumnEgyptOutfitMale = "EgyptOutfitMale";
        private const string kColumnEgyptOutfitFemale = "EgyptOutfitFemale";
        private const string kColumnFranceOutfitMale = "FranceOutfitMale";
        private const string kColumnFranceOutfitFemale = "FranceOutfitFemale";
        private const string kColumnChinaOutfitMale = "ChinaOutfitMale";
        private const string kColumnChinaOutfitFemale = "ChinaOutfitFemale";
        private const string kColumnAges = "AppropriateAgeFlags";
        private const string kColumnInvalidWorlds = "InvalidWorlds";
        private const string kServiceNpcSpreadsheetTabName = "Specifications";
        private const string kServiceNpcSpreadsheetName = "ServiceNPCSpecifications";
        private const string kColumnUseServobot = "UseServobot";
        private const string kColumnUseHoverbot = "UseHoverbot";
        private const string kColumnFutureWorldOutfitMale = "FutureWorldOutfitMale";
        private const string kColumnFutureWorldOutfitFemale = "FutureWorldOutfitFemale";

        private static Dictionary<string, ServiceSpecifications> sServiceSpecifications;

        /// <summary>
        /// Parses the ServiceNPC data from the XML, and puts it in a somewhat performance friendlier structure.
        /// </summary>
        public static void ParseServiceNpcSpecifications()
        {
            // The table is rebuilt from scratch, so a second parse drops anything loaded before
            // rather than merging.
            sServiceSpecifications = new Dictionary<string, ServiceSpecifications>();

            XmlDbTable xmlDbTable = null;
            XmlDbData data = XmlDbData.ReadData(kServiceNpcSpreadsheetName);
            if (data != null)
            {
                data.Tables.TryGetValue(kServiceNpcSpreadsheetTabName, out xmlDbTable);
            }

            // The default row is required because rows with no ages fall back to it; without one
            // nothing is loaded at all.
            if ((xmlDbTable != null) && (xmlDbTable.Rows != null) && (xmlDbTable.DefaultRow != null))
            {
                foreach (XmlDbRow row in xmlDbTable.Rows)
                {
                    string serviceNPC = row.GetString(kColumnServiceType);
                    // On duplicate worker names only the first row counts; later rows with the
                    // same name are skipped.
                    if (!sServiceSpecifications.ContainsKey(serviceNPC))
                    {
                        // categorize the age/gender flags
                        CASAgeGenderFlags ages = (CASAgeGenderFlags)(uint)row.GetInt(kColumnAges);

                        // no ages?  use the default row
                        if ((uint)ages == 0)
                        {
                            // A row whose age flags are zero takes the default row's ages, so a
                            // worker never ends up with no age unless the default row is zero too.
                            ages = (CASAgeGenderFlags)(uint)xmlDbTable.DefaultRow.GetInt(kColumnAges);
                        }

                        // invalid worlds
                        string invalidWorldsString = row.GetString(kColumnInvalidWorlds);
                        // Worlds that fail to parse come through as WorldName.Undefined, which
                        // never matches a real world in ValidForWorld.
                        ParserFunctions.TryParseCommaSeparatedList<WorldName>(invalidWorldsString, out List<WorldName> invalidWorlds, WorldName.Undefined);
                        // expansion/version
                        string productVersionString = row.GetString(kColumnProductVersion);
                        // An empty or unknown product version falls back to BaseGame, so the row
                        // counts as always installed.
                        ParserFunctions.TryParseEnum(productVersionString, out ProductVersion productVersion, ProductVersion.BaseGame);
                        // parse locale specific outfits
                        Dictionary<int, string[]> uniforms = new Dictionary<int, string[]>();
                        // The default outfits are stored under (int)WorldName.Undefined;
                        // TryGetUniform reads them back with the key -1 when the current world has
                        // no entry.
                        SetLocaleSpecificOutfitMap(row, WorldName.Undefined, kColumnDefaultOutfitMale, kColumnDefaultOutfitFemale, uniforms);
                        SetLocaleSpecificOutfitMap(row, WorldName.Egypt, kColumnEgyptOutfitMale, kColumnEgyptOutfitFemale, uniforms);
                        SetLocaleSpecificOutfitMap(row, WorldName.France, kColumnFranceOutfitMale, kColumnFranceOutfitFemale, uniforms);
                        SetLocaleSpecificOutfitMap(row, WorldName.China, kColumnChinaOutfitMale, kColumnChinaOutfitFemale, uniforms);

                        // future only
                        bool useServobot = row.GetBool(kColumnUseServobot);
                        bool useHoverbot = row.GetBool(kColumnUseHoverbot);
                        // Unlike the regional worlds, future-world outfits are kept even when only
                        // one gender is filled in; GetRobotUniform falls back to a random robot
                        // outfit for the empty one.
                        SetLocaleSpecificOutfitMap(row, WorldName.FutureWorld, kColumnFutureWorldOutfitMale, kColumnFutureWorldOutfitFemale, uniforms);

                        ServiceSpecifications info = new ServiceSpecifications(ages, invalidWorlds, uniforms, productVersion, useServobot, useHoverbot);

                        sServiceSpecifications[serviceNPC] = info;
                    }
                }
            }
        }

        /// <summary>
        /// Read locale specific outfit information from CSV.
        /// </summary>
        private static void SetLocaleSpecificOutfitMap(XmlDbRow row, WorldName world, string maleOutfit, string femaleOutfit, Dictionary<int, string[]> uniforms)
        {
            if (row == null || maleOutfit == null || femaleOutfit == null) return;

            string maleOutfitName = row.GetString(maleOutfit);
            string femaleOutfitName = row.GetString(femaleOutfit);

            switch (world)
            {
                case WorldName.Egypt:
                case WorldName.France:
                case WorldName.China:
                    // females and males are required
                    if (string.IsNullOrEmpty(maleOutfitName) || string.IsNullOrEmpty(femaleOutfitName))
                    {
                        return;
                    }
                    break;
            }

            int key = (int)world;
            // The first entry for a world wins; later calls for the same key leave it unchanged.
            if (!uniforms.ContainsKey(key))
            {
                uniforms[key] = new string[2] { maleOutfitName, femaleOutfitName };
            }
        }

        public static void CollapseServices()
        {
            sServiceSpecifications = null;
        }

        /// <summary>
        /// Are the given service NPCs valid in this world (not disabled)?
        /// </summary>
        /// <returns>true if the service is valid; false if it should be ignored (due to being disabled)</returns>
        public static bool ValidForCurrentWorld(ServiceType service)
        {
            return ValidForWorld(service, GameUtils.GetCurrentWorld());
        }

        /// <summary>
        /// Are the given service NPCs valid in this world (not disabled)?
        /// </summary>
        /// <returns>true if the service is valid; false if it should be ignored (due to being disabled)</returns>
        public static bool ValidForWorld(ServiceType service, WorldName currentWorld)
        {
            // Undefined is refused here so callers can't ask about a world that wasn't resolved.
            if (sServiceSpecifications == null || currentWorld == WorldName.Undefined)
            {
                return false; // invalid service or world (or our data isn't initialized)
            }

            switch (service)
            {
                case ServiceType.None:
                    return false;
                // some service NPCs are controlled some other way
                case ServiceType.FakeMetaAutonomy:
                case ServiceType.GrimReaper:
                    return true;
            }

            // The lookup uses the enum name, so the spreadsheet's NPC column must match
            // ServiceType names exactly.
            if (sServiceSpecifications.TryGetValue(service.ToString(), out ServiceSpecifications info))
            {
                if (GameUtils.IsInstalled(info.Version))
                {
                    return !info.InvalidWorlds.Contains(currentWorld);
                }
            }

            return false;
        }

        /// <summary>
        /// Should a servobot be used for this NPC?
        /// </summary>
        public static bool ShouldUseServobot(string npc)
        {
            if (sServiceSpecifications == null || npc == null)
            {
                return false;
            }
            if (!sServiceSpecifications.TryGetValue(npc, out ServiceSpecifications info))
            {
                return false;
            }
            // A servobot is only used in the future world, whatever the row says.
            return GameUtils.GetCurrentWorld() == WorldName.FutureWorld && info.UseServobot;
        }

        /// <summary>
        /// Get the uniform assigned to this servobot.
        /// </summary>
        public static bool GetRobotUniform(string npc, CASAgeGenderFlags gender, CASAgeGenderFlags age, out ResourceKey uniform, out string uniformName)
        {
            uniformName = string.Empty;
            uniform = ResourceKey.kInvalidResourceKey;

            if (sServiceSpecifications == null || npc == null)
            {
                return false;
            }
            if (!sServiceSpecifications.TryGetValue(npc, out ServiceSpecifications info))
            {
                return false;
            }

            // With no future-world entry the outfit is a random one for the robot form, hoverbot
            // when the row asks for it and servobot otherwise.
            if (!info.Uniforms.TryGetValue((int)WorldName.FutureWorld, out string[] uniforms))
            {
                RobotForms form = RobotForms.Servobot;
                if (info.UseHoverbot)
                {
                    form = RobotForms.Hoverbot;
                }
                uniformName = OccultRobot.GetRobotRandomOutfitName(age, gender, form);
            }
            else
            {
                if ((gender & CASAgeGenderFlags.GenderMask) == CASAgeGenderFlags.Male)
                {
                    uniformName = uniforms[0];
                }
                else
                {
                    uniformName = uniforms[1];
                }

                if (string.IsNullOrEmpty(uniformName))
                {
                    RobotForms form = RobotForms.Servobot;
                    if (info.UseHoverbot)
                    {
                        form = RobotForms.Hoverbot;
                    }
                    uniformName = OccultRobot.GetRobotRandomOutfitName(age, gender, form);
                }
            }

            uniform = OccultRobot.GetRobotOutfitKey(uniformName);

            // Returns true for any known worker; the outfit is always random-filled when the row
            // gives none.
            return true;
        }

        /// <summary>
        /// Gets the Service NPC's uniform, if applicable.  Matches the Sim's gender, 
        /// but if no uniform is found for the requested gender, returns false.
        /// </summary>
        /// <param name="npc"></param>
        /// <param name="gender"></param>
        /// <param name="uniform"></param>
        /// <returns>true if uniform found this gender is valid for this service; false otherwise</returns>
        public static bool TryGetUniform(string npc, CASAgeGenderFlags gender, out ResourceKey uniform, out string uniformName)
        {
            uniformName = string.Empty;
            uniform = ResourceKey.kInvalidResourceKey;
            if (sServiceSpecifications == null || npc == null)
            {
                return false;
            }
            if (!sServiceSpecifications.TryGetValue(npc, out ServiceSpecifications info))
            {
                return false;
            }

            // Falls back to the default entry; this indexer throws if the row had no default pair
            // stored.
            WorldName world = GameUtils.GetCurrentWorld();
            if (!info.Uniforms.TryGetValue((int)world, out string[] uniforms))
            {
                // no entry for the current world; use the default outfits instead
                uniforms = info.Uniforms[-1];
            }

            // Anything that isn't exactly Male after masking, including no gender at all, gets the
            // female outfit.
            if ((gender & CASAgeGenderFlags.GenderMask) == CASAgeGenderFlags.Male)
            {
                uniformName = uniforms[0];
            }
            else
            {
                uniformName = uniforms[1];
            }

            if (string.IsNullOrEmpty(uniformName))
            {
                return false;
            }

            ProductVersion version = info.Version;
            if (npc == "Bartender" && GameUtils.GetWorldType(world) == WorldType.Vacation)
            {
                version = ProductVersion.EP1; // the bar in vacation worlds uses a different outfit than the regular Bartender outfit
            }
            // The future check runs after the vacation bartender check, so it wins if a world were
            // both.
            if (GameUtils.GetWorldType(world) == WorldType.Future)
            {
                version = ProductVersion.FutureExpansion;
            }
            // Without the needed pack, false is returned and the key stays invalid even though a
            // name was found.
            if (!GameUtils.IsInstalled(version))
            {
                return false;
            }
            uniform = ResourceKey.CreateOutfitKeyFromProductVersion(uniformName, version);

            return true;
        }

        /// <summary>
        /// Gets the age for the given servicenpc.
        /// </summary>
        public static CASAgeGenderFlags GetAge(string npc)
        {
            CASAgeGenderFlags ages = GetAppropriateAges(npc);
            ages = ChooseRandomAge(ages);
            // Zero means an unknown worker or no age bit among the seven basic ages.
            if (ages == 0)
            {
                ages = CASAgeGenderFlags.YoungAdult; // default to young adult
            }
            return ages;
        }

        /// <summary>
        /// Gets the appropriate ages for the given servicenpc.
        /// </summary>
        public static CASAgeGenderFlags GetAppropriateAges(string npc)
        {
            if (sServiceSpecifications == null || npc == null)
            {
                return 0;
            }

            if (!sServiceSpecifications.TryGetValue(npc, out ServiceSpecifications info))
            {
                return 0;
            }

            return info.Ages;
        }


        /// <summary>
        /// Choose a random Age from the set of ages given (with possibly no randomness if the ages are just one).
        /// </summary>
        public static CASAgeGenderFlags ChooseRandomAge(CASAgeGenderFlags age)
        {
            var ages = new List<CASAgeGenderFlags>();
            // Walks the seven lowest bits, 1 through 64; n becomes 128 after Elder and the mask
            // ends the loop. For ages with the Child and Teen bits set, one of the two is returned
            // at random.
            for (int n = 1; (n & 127) != 0; n <<= 1)    // only allow Baby, Toddler, Child, Teen, YoungAdult, Adult, Elder (not any special ones after them)
            {
                if ((n & (uint)age) != 0)
                {
                    ages.Add((CASAgeGenderFlags)n);
                }
            }
            if (ages.Count > 0)
            {
                return RandomUtil.GetRandomObjectFromList(ages);
            }
            return 0;
        }

        /// <summary>
        /// Choose a random Age from the CASAGS availablity flags (with possibly no randomness if the ages are just one).
        /// </summary>
        /// <param name="cagsaFlags"></param>
        /// <returns></returns>
        public static CASAgeGenderFlags ChooseRandomAge(CASAGSAvailabilityFlags cagsaFlags)
        {
            // Only the seven basic age bits are kept, so a flag set with just higher bits yields
            // zero.
            uint cagaFlags = (uint)((ulong)cagsaFlags & 127ul) / 1u;
            CASAgeGenderFlags age = (CASAgeGenderFlags)cagaFlags;
            return ChooseRandomAge(age);
        }

        #region Services
        /// <summary>
        /// A struct, so copies share the same InvalidWorlds list and Uniforms dictionary.
        /// </summary>
        internal struct ServiceSpecifications
        {
            internal CASAgeGenderFlags Ages;
            internal List<WorldName> InvalidWorlds;
            internal Dictionary<int /* world */, string[] /* outfits */> Uniforms;
            internal ProductVersion Version;
            internal bool UseServobot;
            internal bool UseHoverbot;

            internal ServiceSpecifications(CASAgeGenderFlags ages, List<WorldName> invalidWorlds, Dictionary<int, string[]> uniforms, ProductVersion version, bool useServobot, bool useHoverbot)
            {
                Ages = ages;
                Uniforms = uniforms;
                InvalidWorlds = invalidWorlds;
                Version = version;
                UseServobot = useServobot;
                UseHoverbot = useHoverbot;
            }
        }
        #endregion
    }
}
