/*
 * Loads robot part data from the RobotData spreadsheet into a static table keyed by the 64-bit
 * hash of each part's instance name, and answers queries about those parts. Init must run before
 * any query. ParseRobotPartsAll creates one entry per listed part with its hover and bipedal
 * flags, and the two later passes only fill in effect names on entries that pass already made.
 * Each entry keeps a bit mask in which bit n marks that RobotParts value n has been set, alongside
 * a table from part to effect name. The query methods hash a name the same way, look up the entry,
 * test a bit and, for GetVFXName, read the table.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class RobotDataManager
    {
        /// <summary>
        /// Shared by every method here. Only ParseRobotPartsAll adds entries and the queries read
        /// them, so it stays empty until Init has run on a spreadsheet that has the RobotPartsAll
        /// table.
        /// </summary>
        static PairedListDictionary<ulong, RobotDataManager.RobotPartData> sDicitonary = new PairedListDictionary<ulong, RobotPartData>();

        /// <summary>
        /// Per-part record of which RobotParts values are set and, for the effect values, the
        /// effect name for each.
        /// </summary>
        public class RobotPartData
        {
            /// <summary>
            /// Bit n is set when RobotParts value n is present. For example, 1U &lt;&lt;
            /// (int)RobotParts.CABFaceVFX is 1 &lt;&lt; 4 = 16, the mask HasFacialVFX tests.
            /// </summary>
            public uint mPartFlags;

            /// <summary>
            /// Holds names only for the effect parts given through SetupRobotData. HoverPart and
            /// BipedalPart exist only as flag bits and never get an entry here.
            /// </summary>
            public PairedListDictionary<RobotParts, string> mVFXTable;
        }

        private const string kSpreadsheetName = "RobotData";
        private const string kRobotPartsAll = "RobotPartsAll";
        /// <summary>
        /// The table this constant names is RobotHeadsWithVFX, the one ParseRobotHeadsWithVFX
        /// reads.
        /// </summary>
        private const string kRobotPartsWithVFX = "RobotHeadsWithVFX";
        private const string kRobotPartsWithHoverVFX = "RobotPartsWithHoverVFX";
        private const string kMedatorInstanceName = "MedatorInstanceName";
        private const string kIsHoverPart = "IsHoverPart";
        private const string kIsBipedalPart = "IsBipedalPart";
        private const string kCABIdleVFXName = "CABIdleVFXName";
        private const string kCABTalkingVFXName = "CABTalkingVFXName";
        private const string kInGameIdle = "InGameIdle";
        private const string kInGameResultNeutral = "InGameResultNeutral";
        private const string kInGameResultBoring = "InGameResultBoring";
        private const string kInGameResultCreepy = "InGameResultCreepy";
        private const string kInGameResultInsulting = "InGameResultInsulting";
        private const string kInGameResultFriendly = "InGameResultFriendly";
        private const string kInGameResultFunny = "InGameResultFunny";
        private const string kInGameResultAmorous = "InGameResultAmorous";
        private const string kInGameResultAwkward = "InGameResultAwkward";
        private const string kInGameResultSteamed = "InGameResultSteamed";
        private const string kInGameTalking = "InGameTalking";
        private const string kCABHoverVisualEffectName = "CABHoverVisualEffectName";
        private const string kInGameHoverVisualEffectName = "InGameHoverVisualEffectName";

        /// <summary>
        /// Each value's position is its bit index in mPartFlags, so inserting or reordering values
        /// changes which bits the parse passes set and the queries test.
        /// </summary>
        public enum RobotParts
        {
            HoverPart,
            BipedalPart,
            CABHoverVFX,
            InGameHoverVFX,
            CABFaceVFX,
            CABTalkingVFX,
            IdleVFX,
            NeutralFaceVFX,
            BoringFaceVFX,
            CreepyFaceVFX,
            InsultingFaceVFX,
            FriendlyFaceVFX,
            FunnyFaceVFX,
            AmorousFaceVFX,
            AwkwardFaceVFX,
            SteamedFaceVFX,
            TalkingFaceVFX,
        }

        /// <summary>
        /// Reads the spreadsheet and runs the three passes. It returns without changing anything if
        /// the data can't be read or has fewer than three tables.
        /// </summary>
        public static void Init()
        {
            XmlDbData spreadsheet = XmlDbData.ReadData(kSpreadsheetName);
            if (spreadsheet == null || spreadsheet.Tables == null)
            {
                return;
            }

            if (spreadsheet.Tables == null || spreadsheet.Tables.Count < 3)
            {
                return;
            }

            // ParseRobotPartsAll goes first because the other two passes skip any part it has not
            // already added.
            RobotDataManager.ParseRobotPartsAll(spreadsheet);
            RobotDataManager.ParseRobotHeadsWithVFX(spreadsheet);
            RobotDataManager.ParseRobotPartsWithHoverVFX(spreadsheet);
        }

        /// <summary>
        /// Creates an entry for each row with a non-empty instance name. Any non-empty text in
        /// IsHoverPart or IsBipedalPart counts as true.
        /// </summary>
        static void ParseRobotPartsAll(XmlDbData spreadsheet)
        {
            if (!spreadsheet.Tables.ContainsKey(kRobotPartsAll))
            {
                return;
            }

            XmlDbTable basicTable = spreadsheet.Tables[kRobotPartsAll];
            if (basicTable.Rows == null || basicTable.Rows.Count == 0)
            {
                return;
            }

            foreach (XmlDbRow row in basicTable.Rows)
            {
                string medatorInstanceName = row[RobotDataManager.kMedatorInstanceName];
                string isHover = row[RobotDataManager.kIsHoverPart];
                string isBipedal = row[RobotDataManager.kIsBipedalPart];
                if (!string.IsNullOrEmpty(medatorInstanceName))
                {
                    // Keyed by hash so the ulong query overloads can look parts up by resource
                    // instance, and the string overloads by hashing the same name.
                    ulong key = ResourceUtils.HashString64(medatorInstanceName);
                    RobotDataManager.RobotPartData data = new RobotPartData();
                    data.mVFXTable = new PairedListDictionary<RobotParts, string>();
                    data.mPartFlags = 0;

                    if (!string.IsNullOrEmpty(isHover))
                    {
                        // 0x1 is bit 0, HoverPart's position in RobotParts; 0x2 below is bit 1,
                        // BipedalPart's.
                        data.mPartFlags |= 0x1U;
                    }

                    if (!string.IsNullOrEmpty(isBipedal))
                    {
                        data.mPartFlags |= 0x2U;
                    }

                    sDicitonary.Add(key, data);
                }
            }
        }

        /// <summary>
        /// Adds face effect names to parts already registered. A row counts only if it has an
        /// instance name, a CAB idle effect and an in-game idle effect. Every other column is set
        /// only when non-empty, so a blank cell leaves that part's bit clear and GetVFXName returns
        /// empty for it.
        /// </summary>
        static void ParseRobotHeadsWithVFX(XmlDbData spreadsheet)
        {
            if (!spreadsheet.Tables.ContainsKey(kRobotPartsWithVFX))
            {
                return;
            }

            XmlDbTable basicTable = spreadsheet.Tables[kRobotPartsWithVFX];
            if (basicTable.Rows == null || basicTable.Rows.Count == 0)
            {
                return;
            }

            foreach (XmlDbRow row in basicTable.Rows)
            {
                string medatorInstanceName = row[RobotDataManager.kMedatorInstanceName];
                string CABIdleVFXName = row[RobotDataManager.kCABIdleVFXName];
                string CABTalkingVFXName = row[RobotDataManager.kCABTalkingVFXName];
                string InGameIdle = row[RobotDataManager.kInGameIdle];
                string InGameResultNeutral = row[RobotDataManager.kInGameResultNeutral];
                string InGameResultBoring = row[RobotDataManager.kInGameResultBoring];
                string InGameResultCreepy = row[RobotDataManager.kInGameResultCreepy];
                string InGameResultInsulting = row[RobotDataManager.kInGameResultInsulting];
                string InGameResultFriendly = row[RobotDataManager.kInGameResultFriendly];
                string InGameResultFunny = row[RobotDataManager.kInGameResultFunny];
                string InGameResultAmorous = row[RobotDataManager.kInGameResultAmorous];
                string InGameResultAwkward = row[RobotDataManager.kInGameResultAwkward];
                string InGameResultSteamed = row[RobotDataManager.kInGameResultSteamed];
                string InGameTalking = row[RobotDataManager.kInGameTalking];

                if (!string.IsNullOrEmpty(medatorInstanceName) && !string.IsNullOrEmpty(CABIdleVFXName) && !string.IsNullOrEmpty(InGameIdle))
                {
                    ulong key = ResourceUtils.HashString64(medatorInstanceName);
                    // A row naming a part that is missing from RobotPartsAll is skipped; it does
                    // not create an entry.
                    if (!sDicitonary.ContainsKey(key))
                    {
                        continue;
                    }

                    RobotDataManager.RobotPartData data = sDicitonary[key];
                    if (data == null)
                    {
                        continue;
                    }

                    // Entries from ParseRobotPartsAll already have a table. This covers any entry
                    // that doesn't, since SetupRobotData stores nothing when the table is null.
                    if (data.mVFXTable == null)
                    {
                        data.mVFXTable = new PairedListDictionary<RobotParts, string>();
                    }

                    SetupRobotData(data, RobotParts.CABFaceVFX, CABIdleVFXName);
                    SetupRobotData(data, RobotParts.IdleVFX, InGameIdle);
                    if (!string.IsNullOrEmpty(CABTalkingVFXName))
                    {
                        SetupRobotData(data, RobotParts.CABTalkingVFX, CABTalkingVFXName);
                    }

                    if (!string.IsNullOrEmpty(InGameResultNeutral))
                    {
                        SetupRobotData(data, RobotParts.NeutralFaceVFX, InGameResultNeutral);
                    }

                    if (!string.IsNullOrEmpty(InGameResultBoring))
                    {
                        SetupRobotData(data, RobotParts.BoringFaceVFX, InGameResultBoring);
                    }

                    if (!string.IsNullOrEmpty(InGameResultCreepy))
                    {
                        SetupRobotData(data, RobotParts.CreepyFaceVFX, InGameResultCreepy);
                    }

                    if (!string.IsNullOrEmpty(InGameResultInsulting))
                    {
                        SetupRobotData(data, RobotParts.InsultingFaceVFX, InGameResultInsulting);
                    }

                    if (!string.IsNullOrEmpty(InGameResultFriendly))
                    {
                        SetupRobotData(data, RobotParts.FriendlyFaceVFX, InGameResultFriendly);
                    }

                    if (!string.IsNullOrEmpty(InGameResultFunny))
                    {
                        SetupRobotData(data, RobotParts.FunnyFaceVFX, InGameResultFunny);
                    }

                    if (!string.IsNullOrEmpty(InGameResultAmorous))
                    {
                        SetupRobotData(data, RobotParts.AmorousFaceVFX, InGameResultAmorous);
                    }

                    if (!string.IsNullOrEmpty(InGameResultAwkward))
                    {
                        SetupRobotData(data, RobotParts.AwkwardFaceVFX, InGameResultAwkward);
                    }

                    if (!string.IsNullOrEmpty(InGameResultSteamed))
                    {
                        SetupRobotData(data, RobotParts.SteamedFaceVFX, InGameResultSteamed);
                    }

                    if (!string.IsNullOrEmpty(InGameTalking))
                    {
                        SetupRobotData(data, RobotParts.TalkingFaceVFX, InGameTalking);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the pair of hover effect names to registered parts. Both names must be present,
        /// otherwise neither is set.
        /// </summary>
        static void ParseRobotPartsWithHoverVFX(XmlDbData spreadsheet)
        {
            if (!spreadsheet.Tables.ContainsKey(kRobotPartsWithHoverVFX))
            {
                return;
            }

            XmlDbTable basicTable = spreadsheet.Tables[kRobotPartsWithHoverVFX];
            if (basicTable.Rows == null || basicTable.Rows.Count == 0)
            {
                return;
            }

            foreach (XmlDbRow row in basicTable.Rows)
            {
                string medatorInstanceName = row[RobotDataManager.kMedatorInstanceName];
                string CABHoverVisualEffectName = row[RobotDataManager.kCABHoverVisualEffectName];
                string InGameHoverVisualEffectName = row[RobotDataManager.kInGameHoverVisualEffectName];
                // The name is hashed even when blank. The row is used only if that hash matches a
                // registered part.
                ulong key = ResourceUtils.HashString64(medatorInstanceName);
                if (!sDicitonary.ContainsKey(key))
                {
                    continue;
                }

                RobotDataManager.RobotPartData data = sDicitonary[key];
                if (data == null)
                {
                    continue;
                }

                if (data.mVFXTable == null)
                {
                    data.mVFXTable = new PairedListDictionary<RobotParts, string>();
                }

                if (!string.IsNullOrEmpty(CABHoverVisualEffectName) && !string.IsNullOrEmpty(InGameHoverVisualEffectName))
                {
                    SetupRobotData(data, RobotParts.CABHoverVFX, CABHoverVisualEffectName);
                    SetupRobotData(data, RobotParts.InGameHoverVFX, InGameHoverVisualEffectName);
                }
            }
        }

        /// <summary>
        /// Hashes the name with the same function used at load time and defers to the ulong
        /// overload.
        /// </summary>
        public static bool IsRobotPart(string instanceName)
        {
            return RobotDataManager.IsRobotPart(ResourceUtils.HashString64(instanceName));
        }

        public static bool IsRobotPart(ulong instance)
        {
            if (RobotDataManager.sDicitonary.ContainsKey(instance))
            {
                return true;
            }

            return false;
        }

        public static bool HasHoverVFX(string instanceName)
        {
            return RobotDataManager.HasHoverVFX(ResourceUtils.HashString64(instanceName));
        }

        /// <summary>
        /// Tests bit 2 (mask 4), the CABHoverVFX position. ParseRobotPartsWithHoverVFX sets that
        /// bit only when both hover names are given, so this check ignores the HoverPart flag from
        /// RobotPartsAll.
        /// </summary>
        public static bool HasHoverVFX(ulong instance)
        {
            if (IsRobotPart(instance))
            {
                RobotDataManager.RobotPartData data = sDicitonary[instance];
                if ((data.mPartFlags & (1U << (int)RobotParts.CABHoverVFX)) != 0)
                {
                    return true;
                }
            }

            return false;
        }

        public static bool HasFacialVFX(string instanceName)
        {
            return RobotDataManager.HasFacialVFX(ResourceUtils.HashString64(instanceName));
        }

        /// <summary>
        /// Tests mask 16 (bit 4), the CABFaceVFX position. ParseRobotHeadsWithVFX sets it for every
        /// row it accepts, because the CAB idle name is required there.
        /// </summary>
        public static bool HasFacialVFX(ulong instance)
        {
            if (IsRobotPart(instance))
            {
                RobotDataManager.RobotPartData data = sDicitonary[instance];
                if ((data.mPartFlags & 16) != 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the part's effect name, or string.Empty in three cases: the instance isn't
        /// registered, the part's bit is clear, or the table has no name for it. The last case
        /// covers HoverPart and BipedalPart, whose bits come from RobotPartsAll without a name.
        /// </summary>
        public static string GetVFXName(ulong instance, RobotParts part)
        {
            string name = string.Empty;
            if (IsRobotPart(instance))
            {
                RobotDataManager.RobotPartData data = sDicitonary[instance];
                if ((data.mPartFlags & (1U << (int)part)) != 0)
                {
                    if (data.mVFXTable.ContainsKey(part))
                    {
                        name = data.mVFXTable[part];
                    }
                }
            }

            return name;
        }

        /// <summary>
        /// Stores name under type and marks its bit. The bit doubles as the "already in the table"
        /// marker: if it is set the name is overwritten, otherwise it is added, so a repeated row
        /// replaces the earlier name.
        /// </summary>
        private static void SetupRobotData(RobotPartData data, RobotParts type, string name)
        {
            PairedListDictionary<RobotParts, string> dictionary = data.mVFXTable;
            if (dictionary != null && !string.IsNullOrEmpty(name))
            {
                if ((data.mPartFlags & (1U << (int)type)) != 0)
                {
                    dictionary[type] = name;
                }
                else
                {
                    dictionary.Add(type, name);
                }
            }

            // The bit is set even when nothing was stored because the name was empty or the table
            // null.
            data.mPartFlags |= 1U << (int)type;
        }

        /// <summary>
        /// Walks every entry's table and, for each stored name, creates a VisualEffect and disposes
        /// it at once, keeping no effect alive.
        /// </summary>
        private static void ValidateData()
        {
            foreach (KeyValuePair<ulong, RobotPartData> dataPair in RobotDataManager.sDicitonary)
            {
                RobotDataManager.RobotPartData data = dataPair.Value;

                foreach (KeyValuePair<RobotParts, string> item in data.mVFXTable)
                {
                    VisualEffect effect = VisualEffect.Create(item.Value);
                    if (effect != null)
                    {
                        effect.Dispose();
                        effect = null;
                    }
                }
            }
        }
    }
}
