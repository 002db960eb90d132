/*
 * Converts the compact text found in tuning files and XML data rows into game values, and some of
 * those values back into text: numbers with fallback defaults, delimited lists, day-of-week letter
 * codes, clock times, age and species letter codes, occult names, asset keys and enum names. The
 * numeric parsers try the decimal form with TryParse first, and some then fall back to a "0x" hex
 * form checked by GetHexChars. If neither works they return the caller's failure value. ParseTime,
 * ParseDayList and the asset-key parser call string and float methods that throw on null or
 * malformed input. Enum-name lookups go through EnumParser instances cached in two static
 * dictionaries, one per case mode, built on first use of each enum type and reused after that.
 * Several pairs undo each other: day letters through CharToDay and DayToChar, and species codes
 * through ParseAllowableAgeSpecies and AGSAvailabilityFlagToCommaSeparatedString.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Utilities
{
    /// <summary>
    /// Stateless apart from the two static EnumParser caches, so every member is static and callers
    /// never create an instance.
    /// </summary>
    public class ParserFunctions
    {
        /// <summary>
        /// Split set for asset keys. A single Split on both characters yields the pieces in order
        /// of position, so ParseModelGeoStateMaterialNames reads model, then state, then material
        /// by index.
        /// </summary>
        public static readonly char[] kDelimiterArray = new char[] { '#', ':' };
        /// <summary>
        /// Separates the material name in an asset key. ParseModelGeoStateMaterialNames tests for
        /// the same text written as a literal.
        /// </summary>
        private const string kMaterialDelimiter = ":";
        /// <summary>
        /// Separates the geometry state in an asset key, matching the '#' in kDelimiterArray.
        /// </summary>
        private const string kGeometryStateDelimiter = "#";
        /// <summary>
        /// Separates a trailing product-version suffix from an asset key. Only the first occurrence
        /// counts, because IndexOf is used.
        /// </summary>
        private const string kProductVersionDelimiter = ";";
        /// <summary>
        /// Cache of EnumParser instances keyed by enum type for exact-case lookups, filled lazily
        /// by EnumContainsValueType and TryParseEnumType.
        /// </summary>
        private static Dictionary<Type, EnumParser> sCaseSensitiveEnumParsers = new Dictionary<Type, EnumParser>();
        /// <summary>
        /// Same cache for case-insensitive lookups. It is kept apart because a parser is built for
        /// one case mode and cannot serve the other.
        /// </summary>
        private static Dictionary<Type, EnumParser> sCaseInsensitiveEnumParsers = new Dictionary<Type, EnumParser>();

        /// <summary>
        /// Reports whether the enum type holds the given value. It reuses or creates the cached
        /// EnumParser for the chosen case mode, so the first call per type and mode pays the
        /// construction cost.
        /// </summary>
        public static bool EnumContainsValueType(Type type, object value, bool ignoreCase)
        {
            // The case flag picks the dictionary, so one enum type can have two cached parsers,
            // one per mode.
            Dictionary<Type, EnumParser> dictionary = !ignoreCase ? sCaseSensitiveEnumParsers : sCaseInsensitiveEnumParsers;
            EnumParser parser;
            if (!dictionary.TryGetValue(type, out parser))
            {
                parser = new EnumParser(type, ignoreCase);
                dictionary.Add(type, parser);
            }
            return parser.ContainsValue(value);
        }

        /// <summary>
        /// Returns the parsed bool, or false when the text is not a bool. bool.TryParse sets its
        /// out value to false on failure, so "yes", "" and null all give false, while "True" and
        /// "false" in any case parse normally.
        /// </summary>
        public static bool ParseBool(string entry)
        {
            bool flag;
            if (!bool.TryParse(entry, out flag))
            {
                string.IsNullOrEmpty(entry);
            }
            return flag;
        }

        /// <summary>
        /// Comma split with whitespace stripping on. For example, "a, b" gives ["a","b"], and null
        /// or "" gives false with a null array.
        /// </summary>
        public static bool ParseCommaSeparatedString(string names, out string[] list)
        {
            return ParseCommaSeparatedString(names, out list, true);
        }

        /// <summary>
        /// Passes the work to ParseDelimitedString with ',' as the delimiter. See that method for
        /// how empty input and whitespace are handled.
        /// </summary>
        public static bool ParseCommaSeparatedString(string names, out string[] list, bool removeWhiteSpaces)
        {
            return ParseDelimitedString(names, ',', out list, removeWhiteSpaces);
        }

        /// <summary>
        /// Splits on commas after removing spaces (tabs and newlines stay), and parses each piece
        /// with ParseFloat using 0 as the failure value. For example, "1.5, x,2" gives [1.5, 0, 2].
        /// Unlike the string splitters, null or "" returns false with an empty list rather than a
        /// null list.
        /// </summary>
        public static bool ParseCommaSeperatedFloat(string csl, out List<float> list)
        {
            list = new List<float>();
            // The list is already allocated here, so callers always get a usable list even when
            // this returns false.
            if ((csl == null) || (csl.Length == 0))
            {
                return false;
            }
            csl = csl.Replace(" ", "");
            foreach (string str in csl.Split(new char[] { ',' }))
            {
                list.Add(ParseFloat(str, 0f));
            }
            return true;
        }

        /// <summary>
        /// Comma-delimited integers. Pieces that do not parse become 0, so "3,,5" gives [3, 0, 5].
        /// </summary>
        public static bool ParseCommaSeperatedInt(string csl, out List<int> list)
        {
            return ParseDelimitedInt(csl, ',', out list);
        }

        /// <summary>
        /// Shared integer splitter for the comma and semicolon variants. Spaces are removed before
        /// splitting, and each piece goes through ParseInt with 0 as the failure value.
        /// </summary>
        public static bool ParseDelimitedInt(string csl, char delimiter, out List<int> list)
        {
            list = new List<int>();
            if ((csl == null) || (csl.Length == 0))
            {
                return false;
            }
            csl = csl.Replace(" ", "");
            // No empty pieces are filtered out. A trailing delimiter adds one extra 0 to the list.
            foreach (string str in csl.Split(new char[] { delimiter }))
            {
                list.Add(ParseInt(str, 0));
            }
            return true;
        }

        /// <summary>
        /// Splits on one delimiter and returns true, or returns false with a null list for null or
        /// empty input. With removeWhiteSpaces on, spaces, newlines, tabs and carriage returns are
        /// removed first, including any inside names, so "Big Cat" becomes "BigCat".
        /// </summary>
        public static bool ParseDelimitedString(string names, char delimiter, out string[] list, bool removeWhiteSpaces)
        {
            if (!string.IsNullOrEmpty(names))
            {
                if (removeWhiteSpaces)
                {
                    names = names.Replace(" ", "");
                    names = names.Replace("\n", "");
                    names = names.Replace("\t", "");
                    names = names.Replace("\r", "");
                }
                // A trailing delimiter leaves an empty final element. For example, "a;b;" gives
                // ["a","b",""].
                list = names.Split(new char[] { delimiter });
                return true;
            }
            list = null;
            return false;
        }

        /// <summary>
        /// Turns a letter code such as "M,W,F" into [Monday, Wednesday, Friday], one entry per
        /// remaining character in input order. Characters CharToDay does not know add
        /// DaysOfTheWeek.None entries rather than being skipped. The input must not be null,
        /// because Replace is called on it directly.
        /// </summary>
        public static List<DaysOfTheWeek> ParseDayList(string csl)
        {
            // Spaces and commas are both removed, so "MWF", "M W F" and "M,W,F" read the same.
            string str = csl.Replace(" ", "");
            str = str.Replace(",", "");
            // CharToDay matches only uppercase letters, so lowercase codes are uppercased first.
            str = str.ToUpper();
            // The capacity is the cleaned length, because each character adds exactly one entry.
            List<DaysOfTheWeek> list = new List<DaysOfTheWeek>(str.Length);
            foreach (char ch in str.ToCharArray())
            {
                list.Add(CharToDay(ch));
            }
            return list;
        }

        /// <summary>
        /// Same letter scheme as ParseDayList, but the days are ORed into one flag value.
        /// Duplicates collapse, unknown letters add nothing, and "umU" gives Sunday|Monday.
        /// </summary>
        public static DaysOfTheWeek ParseDayListToEnum(string csl)
        {
            string str = csl.Replace(" ", "");
            str = str.Replace(",", "");
            str = str.ToUpper();
            DaysOfTheWeek none = DaysOfTheWeek.None;
            foreach (char ch in str.ToCharArray())
            {
                none |= CharToDay(ch);
            }
            return none;
        }

        /// <summary>
        /// Builds readable day text from a flag set. Every day, or the All value, gives the
        /// localized "any day" string. Exactly Saturday plus Sunday gives "Saturday/Sunday" in that
        /// order. Any other set lists its days Sunday through Saturday joined by "/", and None
        /// gives "".
        /// </summary>
        public static string ParseDayEnumToString(DaysOfTheWeek days)
        {
            if ((days == DaysOfTheWeek.All) || (days == (DaysOfTheWeek.Friday | DaysOfTheWeek.Saturday | DaysOfTheWeek.Sunday | DaysOfTheWeek.Monday | DaysOfTheWeek.Tuesday | DaysOfTheWeek.Wednesday | DaysOfTheWeek.Thursday)))
            {
                return Localization.LocalizeString("Gameplay/Utilities/SimClock:AnyDay", new object[0]);
            }
            StringBuilder builder = new StringBuilder();
            // True once a day has been written, so a "/" goes only between names, never before the
            // first one.
            bool flag = false;
            // This check needs exact equality. A set such as Friday|Saturday|Sunday falls through
            // to the general path and comes out as "Sunday/Friday/Saturday".
            if (days == (DaysOfTheWeek.Saturday | DaysOfTheWeek.Sunday))
            {
                builder.Append(SimClockUtils.GetDayAsText(DaysOfTheWeek.Saturday));
                builder.Append("/");
                builder.Append(SimClockUtils.GetDayAsText(DaysOfTheWeek.Sunday));
                return builder.ToString();
            }
            if ((days & DaysOfTheWeek.Sunday) != DaysOfTheWeek.None)
            {
                builder.Append(SimClockUtils.GetDayAsText(DaysOfTheWeek.Sunday));
                flag = true;
            }
            if ((days & DaysOfTheWeek.Monday) != DaysOfTheWeek.None)
            {
                if (flag)
                {
                    builder.Append("/");
                }
                flag = true;
                builder.Append(SimClockUtils.GetDayAsText(DaysOfTheWeek.Monday));
            }
            if ((days & DaysOfTheWeek.Tuesday) != DaysOfTheWeek.None)
            {
                if (flag)
                {
                    builder.Append("/");
                }
                flag = true;
                builder.Append(SimClockUtils.GetDayAsText(DaysOfTheWeek.Tuesday));
            }
            if ((days & DaysOfTheWeek.Wednesday) != DaysOfTheWeek.None)
            {
                if (flag)
                {
                    builder.Append("/");
                }
                flag = true;
                builder.Append(SimClockUtils.GetDayAsText(DaysOfTheWeek.Wednesday));
            }
            if ((days & DaysOfTheWeek.Thursday) != DaysOfTheWeek.None)
            {
                if (flag)
                {
                    builder.Append("/");
                }
                flag = true;
                builder.Append(SimClockUtils.GetDayAsText(DaysOfTheWeek.Thursday));
            }
            if ((days & DaysOfTheWeek.Friday) != DaysOfTheWeek.None)
            {
                if (flag)
                {
                    builder.Append("/");
                }
                flag = true;
                builder.Append(SimClockUtils.GetDayAsText(DaysOfTheWeek.Friday));
            }
            if ((days & DaysOfTheWeek.Saturday) != DaysOfTheWeek.None)
            {
                if (flag)
                {
                    builder.Append("/");
                }
                flag = true;
                builder.Append(SimClockUtils.GetDayAsText(DaysOfTheWeek.Saturday));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Splits a flag set into single-day values by testing the seven bits 1, 2, 4, up to 0x40
        /// in rising order. Any bits above 0x40 are ignored. For days = 0x05 the loop yields
        /// (DaysOfTheWeek)1 and (DaysOfTheWeek)4.
        /// </summary>
        public static List<DaysOfTheWeek> ParseDayFlagFieldToDayList(DaysOfTheWeek days)
        {
            List<DaysOfTheWeek> list = new List<DaysOfTheWeek>();
            for (uint i = 1; i <= 0x40; i = (uint)(i << 1))
            {
                // Masking keeps only the current bit, so each added item holds exactly one flag.
                DaysOfTheWeek item = (DaysOfTheWeek)(i & (uint)days);
                if (item != DaysOfTheWeek.None)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// Flag set to letter string via the single-day list. The letters follow bit order, not the
        /// weekday order ParseDayEnumToString uses.
        /// </summary>
        public static string ParseDaysFlagFieldToString(DaysOfTheWeek days)
        {
            return ParseListOfDaysToString(ParseDayFlagFieldToDayList(days));
        }

        /// <summary>
        /// Concatenates DayToChar for each entry. Entries that are not single days, such as None or
        /// combined flags, come out as '#', and an empty list gives "".
        /// </summary>
        public static string ParseListOfDaysToString(List<DaysOfTheWeek> list)
        {
            string str = "";
            foreach (DaysOfTheWeek week in list)
            {
                str = str + DayToChar(week);
            }
            return str;
        }

        /// <summary>
        /// ORs every entry together. An empty list gives None, and duplicates do not change the
        /// result.
        /// </summary>
        public static DaysOfTheWeek ParseListOfDaysToFlagEnum(List<DaysOfTheWeek> list)
        {
            DaysOfTheWeek none = DaysOfTheWeek.None;
            foreach (DaysOfTheWeek week2 in list)
            {
                none |= week2;
            }
            return none;
        }

        /// <summary>
        /// Reads only the "0x"-prefixed hex form. For example, "0x1F" gives 31, while plain decimal
        /// text such as "31" gives 0, because GetHexChars rejects it.
        /// </summary>
        public static ulong ParseHex(string entry)
        {
            ulong num = 0L;
            string result;
            if (GetHexChars(entry, out result))
            {
                num = ulong.Parse(result, NumberStyles.HexNumber);
            }
            else
            {
                string.IsNullOrEmpty(entry);
            }
            return num;
        }

        /// <summary>
        /// Returns true when value starts with the lowercase prefix "0x" and every remaining
        /// character is a hex digit, handing back the digits without the prefix. "0X1F" and null
        /// both fail, with result set to null.
        /// </summary>
        private static bool GetHexChars(string value, out string result)
        {
            // The flag means "invalid". It is set by a missing prefix or the first non-hex
            // character, and the method returns its negation.
            bool flag = false;
            if ((value != null) && value.StartsWith("0x"))
            {
                // The prefix is removed because NumberStyles.HexNumber does not accept a "0x"
                // prefix.
                result = value.Remove(0, 2);
                foreach (char ch in result.ToCharArray())
                {
                    if ("0123456789abcdefABCDEF".IndexOf(ch) == -1)
                    {
                        flag = true;
                        break;
                    }
                }
            }
            else
            {
                result = null;
                flag = true;
            }
            return !flag;
        }

        /// <summary>
        /// Parses decimal text only, with no hex fallback. Unparseable, null or out-of-range input
        /// returns failureValue.
        /// </summary>
        public static int ParseInt(string entry, int failureValue)
        {
            int result;
            if (!int.TryParse(entry, out result))
            {
                string.IsNullOrEmpty(entry);
                result = failureValue;
            }
            return result;
        }

        /// <summary>
        /// Decimal first, then "0x" hex. For example, "42" gives 42, "0x2A" gives 42, and "-1" or
        /// "abc" gives failureValue.
        /// </summary>
        public static uint ParseUInt(string entry, uint failureValue)
        {
            uint result;
            if (!uint.TryParse(entry, out result))
            {
                string str;
                // This runs only after the decimal parse has failed. A string made only of digits
                // never reaches the hex branch, so "0x10" is the only way to get 16 from hex
                // digits.
                if (GetHexChars(entry, out str))
                {
                    result = uint.Parse(str, NumberStyles.HexNumber);
                }
                else
                {
                    result = failureValue;
                    string.IsNullOrEmpty(entry);
                }
            }
            return result;
        }

        /// <summary>
        /// Same decimal-then-hex order as ParseUInt, but 64-bit, so hex keys up to 16 digits fit.
        /// </summary>
        public static ulong ParseUlong(string entry, ulong failureValue)
        {
            ulong result;
            if (!ulong.TryParse(entry, out result))
            {
                string str;
                if (GetHexChars(entry, out str))
                {
                    result = ulong.Parse(str, NumberStyles.HexNumber);
                }
                else
                {
                    string.IsNullOrEmpty(entry);
                    result = failureValue;
                }
            }
            return result;
        }

        /// <summary>
        /// Decimal only, like ParseInt. "0x" text returns failureValue.
        /// </summary>
        public static long ParseLong(string entry, long failureValue)
        {
            long result;
            if (!long.TryParse(entry, out result))
            {
                string.IsNullOrEmpty(entry);
                result = failureValue;
            }
            return result;
        }

        /// <summary>
        /// float.TryParse follows the current culture's number format. Text it rejects, including
        /// null, returns failureValue.
        /// </summary>
        public static float ParseFloat(string entry, float failureValue)
        {
            float result;
            if (!float.TryParse(entry, out result))
            {
                result = failureValue;
                string.IsNullOrEmpty(entry);
            }
            return result;
        }

        /// <summary>
        /// Decimal-then-hex like ParseUInt, limited to the ushort range 0 to 65535. Decimal text
        /// beyond that range fails the first parse and, lacking the prefix, returns failureValue.
        /// </summary>
        public static ushort ParseUShort(string entry, ushort failureValue)
        {
            ushort result;
            if (!ushort.TryParse(entry, out result))
            {
                string str;
                if (GetHexChars(entry, out str))
                {
                    result = ushort.Parse(str, NumberStyles.HexNumber);
                }
                else
                {
                    result = failureValue;
                    string.IsNullOrEmpty(entry);
                }
            }
            return result;
        }

        /// <summary>
        /// Convenience overload for keys without a version of interest. It calls the full parser
        /// and discards the product version.
        /// </summary>
        public static void ParseModelGeoStateMaterialNames(string assetResourceKey, out string modelName, out string geometryState, out string materialName)
        {
            ProductVersion version;
            ParseModelGeoStateMaterialNames(assetResourceKey, out modelName, out geometryState, out materialName, out version);
        }

        /// <summary>
        /// Breaks an asset key of the form "model#state:material;Version" into its parts. Any part
        /// may be absent, and absent parts come back null. For example, "chair#open:oak" gives
        /// model "chair", state "open", material "oak", and "chair" alone gives only the model. The
        /// key must not be null, because IndexOf is called on it.
        /// </summary>
        public static void ParseModelGeoStateMaterialNames(string assetResourceKeyWithProductVersion, out string modelName, out string geometryState, out string materialName, out ProductVersion productVersion)
        {
            string assetResourceKey = assetResourceKeyWithProductVersion;
            productVersion = default(ProductVersion);
            // Everything after the first ';' is treated as the version and removed before the '#'
            // and ':' checks, so a ';' never ends up inside a name.
            int length = assetResourceKeyWithProductVersion.IndexOf(";");
            if (length >= 0)
            {
                string versionStr = assetResourceKeyWithProductVersion.Substring(length + 1);
                assetResourceKey = assetResourceKeyWithProductVersion.Substring(0, length);
                // The version is matched case-sensitively. If it is not a valid name,
                // productVersion stays at its default value and the key is still parsed.
                TryParseEnum<ProductVersion>(versionStr, out productVersion, default(ProductVersion));
            }
            geometryState = null;
            materialName = null;
            modelName = null;
            // All three branches split on both delimiters at once and read pieces by position.
            // With both present, the '#' part must come before the ':' part, or the state and
            // material pieces swap.
            if (assetResourceKey.Contains("#") && assetResourceKey.Contains(":"))
            {
                string[] strArray = assetResourceKey.Split(kDelimiterArray);
                modelName = strArray[0];
                geometryState = strArray[1];
                materialName = strArray[2];
            }
            else if (assetResourceKey.Contains(":"))
            {
                string[] strArray2 = assetResourceKey.Split(kDelimiterArray);
                modelName = strArray2[0];
                materialName = strArray2[1];
            }
            else if (assetResourceKey.Contains("#"))
            {
                string[] strArray3 = assetResourceKey.Split(kDelimiterArray);
                modelName = strArray3[0];
                geometryState = strArray3[1];
            }
            else
            {
                // With no delimiter, the whole key (minus any version suffix) is the model name.
                modelName = assetResourceKey;
            }
        }

        /// <summary>
        /// Converts "H" or "H:MMxx" clock text into fractional hours in [0, 24). For example,
        /// "7:30PM" gives 7 + 30/60 = 7.5 and then 19.5, "12:15AM" gives 12.25 % 12 = 0.25, and
        /// "12:00PM" stays 12. The hour and the first two minute characters are read with
        /// float.Parse, which throws on non-numeric text, so minutes must be two digits.
        /// </summary>
        public static float ParseTime(string text)
        {
            string[] strArray = text.Split(new char[] { ':' });
            float num = float.Parse(strArray[0]);
            // With more than one ':' the length is not 2, so only the hour counts.
            if (strArray.Length == 2)
            {
                // Uppercasing lets "pm" and "am" match the suffix checks below.
                strArray[1] = strArray[1].ToUpper();
                num += float.Parse(strArray[1].Substring(0, 2)) / 60f;
                // The AM/PM suffix is considered only when the segment is exactly two minute
                // digits plus two letters. "30 PM" with a space is ignored.
                if (strArray[1].Length == 4)
                {
                    // The "< 12" test keeps "12:xxPM" at noon instead of moving it to 24.
                    if (strArray[1].Substring(2).Equals("PM") && (num < 12f))
                    {
                        num += 12f;
                    }
                    else if (strArray[1].Substring(2).Equals("AM"))
                    {
                        // The modulo maps "12:xxAM" to just after midnight and leaves 1 to 11 AM
                        // unchanged.
                        num %= 12f;
                    }
                }
            }
            // Out-of-range results, such as "25" or a negative hour, become midnight instead of
            // failing.
            if ((num < 0f) || (num >= 24f))
            {
                return 0f;
            }
            return num;
        }

        /// <summary>
        /// Semicolon-delimited integers via ParseDelimitedInt. Unparseable pieces become 0.
        /// </summary>
        public static bool ParseSemicolonSeparatedInt(string scsl, out List<int> list)
        {
            return ParseDelimitedInt(scsl, ';', out list);
        }

        /// <summary>
        /// Semicolon split with whitespace stripping on. Null or "" returns false with a null
        /// array.
        /// </summary>
        public static bool ParseSemicolonSeparatedString(string names, out string[] list)
        {
            return ParseSemicolonSeparatedString(names, out list, true);
        }

        /// <summary>
        /// Semicolon version of ParseCommaSeparatedString. See ParseDelimitedString for whitespace
        /// and empty-input rules.
        /// </summary>
        public static bool ParseSemicolonSeparatedString(string names, out string[] list, bool removeWhiteSpaces)
        {
            return ParseDelimitedString(names, ';', out list, removeWhiteSpaces);
        }

        /// <summary>
        /// Builds an age mask of the ages the column does NOT name. The column lists allowed ages,
        /// and the result marks the ones to exclude. For example, "YAE" gives
        /// Baby|Toddler|Child|Teen, and an empty column gives all seven ages.
        /// </summary>
        public static CASAgeGenderFlags ParseAgeRestrictions(XmlDbRow dr, string ageColumn)
        {
            CASAgeGenderFlags none = CASAgeGenderFlags.None;
            string input = dr.GetString(ageColumn);
            // Contains tests the whole text for the letter, so separators do not matter. "B,P" and
            // "BP" read the same, and letters are case-sensitive.
            if (!input.Contains("B"))
            {
                none |= CASAgeGenderFlags.Baby;
            }
            if (!input.Contains("P"))
            {
                none |= CASAgeGenderFlags.Toddler;
            }
            if (!input.Contains("C"))
            {
                none |= CASAgeGenderFlags.Child;
            }
            if (!input.Contains("T"))
            {
                none |= CASAgeGenderFlags.Teen;
            }
            if (!input.Contains("Y"))
            {
                none |= CASAgeGenderFlags.YoungAdult;
            }
            if (!input.Contains("A"))
            {
                none |= CASAgeGenderFlags.Adult;
            }
            if (!input.Contains("E"))
            {
                none |= CASAgeGenderFlags.Elder;
            }
            return none;
        }

        /// <summary>
        /// The positive form of ParseAgeRestrictions: each of the letters B, P, C, T, Y, A, E found
        /// anywhere in the column adds its age. For example, "C,T" gives Child|Teen.
        /// </summary>
        public static CASAgeGenderFlags ParseAllowableAges(XmlDbRow dr, string ageColumn)
        {
            string input = dr.GetString(ageColumn);
            CASAgeGenderFlags none = CASAgeGenderFlags.None;
            if (input.Contains("B"))
            {
                none |= CASAgeGenderFlags.Baby;
            }
            if (input.Contains("P"))
            {
                none |= CASAgeGenderFlags.Toddler;
            }
            if (input.Contains("C"))
            {
                none |= CASAgeGenderFlags.Child;
            }
            if (input.Contains("T"))
            {
                none |= CASAgeGenderFlags.Teen;
            }
            if (input.Contains("Y"))
            {
                none |= CASAgeGenderFlags.YoungAdult;
            }
            if (input.Contains("A"))
            {
                none |= CASAgeGenderFlags.Adult;
            }
            if (input.Contains("E"))
            {
                none |= CASAgeGenderFlags.Elder;
            }
            return none;
        }

        /// <summary>
        /// Like ParseAllowableAges, but each array element must be exactly one code letter. "B"
        /// counts, while "b" or "BP" is ignored.
        /// </summary>
        public static CASAgeGenderFlags ParseAgeFromStringArray(string[] agesAllowed)
        {
            CASAgeGenderFlags none = CASAgeGenderFlags.None;
            string[] strArray = agesAllowed;
            for (int i = 0; i < strArray.Length; i++)
            {
                switch (strArray[i])
                {
                    case "B":
                        none |= CASAgeGenderFlags.Baby;
                        break;

                    case "P":
                        none |= CASAgeGenderFlags.Toddler;
                        break;

                    case "C":
                        none |= CASAgeGenderFlags.Child;
                        break;

                    case "T":
                        none |= CASAgeGenderFlags.Teen;
                        break;

                    case "Y":
                        none |= CASAgeGenderFlags.YoungAdult;
                        break;

                    case "A":
                        none |= CASAgeGenderFlags.Adult;
                        break;

                    case "E":
                        none |= CASAgeGenderFlags.Elder;
                        break;
                }
            }
            return none;
        }

        /// <summary>
        /// Same letter scan as ParseAllowableAges, plus 'M' for Male and 'F' for Female. For
        /// example, "YAF" gives YoungAdult|Adult|Female. Because it scans for characters, any text
        /// holding those letters sets them.
        /// </summary>
        public static CASAgeGenderFlags ParseAgeGenderFlags(string ageGenderFlagString)
        {
            CASAgeGenderFlags none = CASAgeGenderFlags.None;
            if (ageGenderFlagString.Contains("B"))
            {
                none |= CASAgeGenderFlags.Baby;
            }
            if (ageGenderFlagString.Contains("P"))
            {
                none |= CASAgeGenderFlags.Toddler;
            }
            if (ageGenderFlagString.Contains("C"))
            {
                none |= CASAgeGenderFlags.Child;
            }
            if (ageGenderFlagString.Contains("T"))
            {
                none |= CASAgeGenderFlags.Teen;
            }
            if (ageGenderFlagString.Contains("Y"))
            {
                none |= CASAgeGenderFlags.YoungAdult;
            }
            if (ageGenderFlagString.Contains("A"))
            {
                none |= CASAgeGenderFlags.Adult;
            }
            if (ageGenderFlagString.Contains("E"))
            {
                none |= CASAgeGenderFlags.Elder;
            }
            if (ageGenderFlagString.Contains("M"))
            {
                none |= CASAgeGenderFlags.Male;
            }
            if (ageGenderFlagString.Contains("F"))
            {
                none |= CASAgeGenderFlags.Female;
            }
            return none;
        }

        /// <summary>
        /// Reads the column text from the row and passes it to the string overload.
        /// </summary>
        public static CASAGSAvailabilityFlags ParseAgeSpeciesRestrictions(XmlDbRow dr, string ageSpeciesColumn)
        {
            string ageSpeciesAllowedCSVs = dr.GetString(ageSpeciesColumn);
            return ParseAgeSpeciesRestrictions(ageSpeciesAllowedCSVs);
        }

        /// <summary>
        /// Builds the age/species combinations to exclude: every flag this method checks is added
        /// unless its token, or a group token covering it, appears in the comma list. For example,
        /// "Human,Cats" excludes all horse, dog, little-dog, raccoon and bunny/deer flags but no
        /// human or cat flags. Null or empty text returns None, which excludes nothing.
        /// </summary>
        public static CASAGSAvailabilityFlags ParseAgeSpeciesRestrictions(string ageSpeciesAllowedCSVs)
        {
            CASAGSAvailabilityFlags none = CASAGSAvailabilityFlags.None;
            string[] strArray;
            if (!ParseCommaSeparatedString(ageSpeciesAllowedCSVs, out strArray))
            {
                return none;
            }
            // Tokens must match exactly and are case-sensitive. Stripping whitespace first means "
            // Cats" still matches.
            List<string> list = new List<string>(strArray);
            // "Human" keeps every human age allowed at once. Otherwise each age letter is checked
            // on its own.
            if (!list.Contains("Human"))
            {
                if (!list.Contains("B"))
                {
                    none |= CASAGSAvailabilityFlags.HumanBaby;
                }
                if (!list.Contains("P"))
                {
                    none |= CASAGSAvailabilityFlags.HumanToddler;
                }
                if (!list.Contains("C"))
                {
                    none |= CASAGSAvailabilityFlags.HumanChild;
                }
                if (!list.Contains("T"))
                {
                    none |= CASAGSAvailabilityFlags.HumanTeen;
                }
                if (!list.Contains("Y"))
                {
                    none |= CASAGSAvailabilityFlags.HumanYoungAdult;
                }
                if (!list.Contains("A"))
                {
                    none |= CASAGSAvailabilityFlags.HumanAdult;
                }
                if (!list.Contains("E"))
                {
                    none |= CASAGSAvailabilityFlags.HumanElder;
                }
            }
            // "Animals" keeps every animal flag below allowed. Otherwise species groups and single
            // codes are checked one by one.
            if (!list.Contains("Animals"))
            {
                if (!list.Contains("Horses"))
                {
                    if (!list.Contains("CH"))
                    {
                        none |= CASAGSAvailabilityFlags.ChildHorse;
                    }
                    if (!list.Contains("AH"))
                    {
                        none |= CASAGSAvailabilityFlags.AdultHorse;
                    }
                    if (!list.Contains("EH"))
                    {
                        none |= CASAGSAvailabilityFlags.ElderHorse;
                    }
                }
                if (!list.Contains("Cats"))
                {
                    if (!list.Contains("CC"))
                    {
                        none |= CASAGSAvailabilityFlags.ChildCat;
                    }
                    if (!list.Contains("AC"))
                    {
                        none |= CASAGSAvailabilityFlags.AdultCat;
                    }
                    if (!list.Contains("EC"))
                    {
                        none |= CASAGSAvailabilityFlags.ElderCat;
                    }
                }
                // "AllDogs" covers both the dog and little-dog groups. "Dogs" and "LittleDogs"
                // cover only their own group.
                if (!list.Contains("AllDogs"))
                {
                    if (!list.Contains("Dogs"))
                    {
                        if (!list.Contains("CD"))
                        {
                            none |= CASAGSAvailabilityFlags.ChildDog;
                        }
                        if (!list.Contains("AD"))
                        {
                            none |= CASAGSAvailabilityFlags.AdultDog;
                        }
                        if (!list.Contains("ED"))
                        {
                            none |= CASAGSAvailabilityFlags.ElderDog;
                        }
                    }
                    if (!list.Contains("LittleDogs"))
                    {
                        if (!list.Contains("CL"))
                        {
                            none |= CASAGSAvailabilityFlags.ChildLittleDog;
                        }
                        if (!list.Contains("AL"))
                        {
                            none |= CASAGSAvailabilityFlags.AdultLittleDog;
                        }
                        if (!list.Contains("EL"))
                        {
                            none |= CASAGSAvailabilityFlags.ElderLittleDog;
                        }
                    }
                }
                // Raccoons and bunny/deer have only an adult code, so the group word or the single
                // code each prevent the flag.
                if (!list.Contains("Raccoons") && !list.Contains("AR"))
                {
                    none |= CASAGSAvailabilityFlags.AdultRaccoon;
                }
                if (!list.Contains("Deer") && !list.Contains("AB"))
                {
                    none |= CASAGSAvailabilityFlags.AdultBunnyOrDeer;
                }
            }
            return none;
        }

        /// <summary>
        /// Reads the column text from the row and passes it to the string overload.
        /// </summary>
        public static CASAGSAvailabilityFlags ParseAllowableAgeSpecies(XmlDbRow dr, string ageSpeciesColumn)
        {
            string ageSpeciesAllowedCSVs = dr.GetString(ageSpeciesColumn);
            return ParseAllowableAgeSpecies(ageSpeciesAllowedCSVs);
        }

        /// <summary>
        /// Splits on commas, with whitespace removed, and maps the tokens. Null or empty text
        /// returns None, which here means nothing is allowed.
        /// </summary>
        public static CASAGSAvailabilityFlags ParseAllowableAgeSpecies(string ageSpeciesAllowedCSVs)
        {
            string[] strArray;
            if (!ParseCommaSeparatedString(ageSpeciesAllowedCSVs, out strArray))
            {
                return CASAGSAvailabilityFlags.None;
            }
            return ParseAllowableAgeSpecies(strArray);
        }

        /// <summary>
        /// ORs together the flags named by each token, whether single codes such as "AC" or groups
        /// such as "Cats", "Pet" or "All". For example, ["Human","CD"] gives
        /// AllHumanFlags|ChildDog. Unknown or lowercase tokens are ignored, and an empty array
        /// gives None.
        /// </summary>
        public static CASAGSAvailabilityFlags ParseAllowableAgeSpecies(string[] ageSpeciesAllowedArray)
        {
            CASAGSAvailabilityFlags none = CASAGSAvailabilityFlags.None;
            List<string> list = new List<string>(ageSpeciesAllowedArray);
            foreach (string str in list)
            {
                switch (str)
                {
                    case "B":
                        none |= CASAGSAvailabilityFlags.HumanBaby;
                        break;

                    case "P":
                        none |= CASAGSAvailabilityFlags.HumanToddler;
                        break;

                    case "C":
                        none |= CASAGSAvailabilityFlags.HumanChild;
                        break;

                    case "T":
                        none |= CASAGSAvailabilityFlags.HumanTeen;
                        break;

                    case "Y":
                        none |= CASAGSAvailabilityFlags.HumanYoungAdult;
                        break;

                    case "A":
                        none |= CASAGSAvailabilityFlags.HumanAdult;
                        break;

                    case "E":
                        none |= CASAGSAvailabilityFlags.HumanElder;
                        break;

                    case "CH":
                        none |= CASAGSAvailabilityFlags.ChildHorse;
                        break;

                    case "AH":
                        none |= CASAGSAvailabilityFlags.AdultHorse;
                        break;

                    case "EH":
                        none |= CASAGSAvailabilityFlags.ElderHorse;
                        break;

                    case "CC":
                        none |= CASAGSAvailabilityFlags.ChildCat;
                        break;

                    case "AC":
                        none |= CASAGSAvailabilityFlags.AdultCat;
                        break;

                    case "EC":
                        none |= CASAGSAvailabilityFlags.ElderCat;
                        break;

                    case "CD":
                        none |= CASAGSAvailabilityFlags.ChildDog;
                        break;

                    case "AD":
                        none |= CASAGSAvailabilityFlags.AdultDog;
                        break;

                    case "ED":
                        none |= CASAGSAvailabilityFlags.ElderDog;
                        break;

                    case "CL":
                        none |= CASAGSAvailabilityFlags.ChildLittleDog;
                        break;

                    case "AL":
                        none |= CASAGSAvailabilityFlags.AdultLittleDog;
                        break;

                    case "EL":
                        none |= CASAGSAvailabilityFlags.ElderLittleDog;
                        break;

                    case "AB":
                        none |= CASAGSAvailabilityFlags.AdultBunnyOrDeer;
                        break;

                    case "AR":
                        none |= CASAGSAvailabilityFlags.AdultRaccoon;
                        break;

                    case "Horses":
                        none |= CASAGSAvailabilityFlags.AllHorseFlags;
                        break;

                    case "Cats":
                        none |= CASAGSAvailabilityFlags.AllCatFlags;
                        break;

                    case "Dogs":
                        none |= CASAGSAvailabilityFlags.AllDogFlags;
                        break;

                    case "LittleDogs":
                        none |= CASAGSAvailabilityFlags.AllLittleDogFlags;
                        break;

                    case "AllDogs":
                        none |= CASAGSAvailabilityFlags.AllDogFlagsCombined;
                        break;

                    case "Animals":
                        none |= CASAGSAvailabilityFlags.AllAnimalFlags;
                        break;

                    case "Human":
                        none |= CASAGSAvailabilityFlags.AllHumanFlags;
                        break;

                    case "Pet":
                        none |= CASAGSAvailabilityFlags.AllPetFlags;
                        break;

                    case "All":
                        none |= CASAGSAvailabilityFlags.All;
                        break;
                }
            }
            return none;
        }

        /// <summary>
        /// Returns the code of only the first flag set, checking in a fixed order: human ages
        /// youngest to oldest, then horse, cat, dog and little dog (child, adult, elder each), then
        /// bunny/deer and raccoon. For example, HumanTeen|AdultCat gives "T". When none of these
        /// flags is set, the result is "".
        /// </summary>
        public static string AGSAvailabilityFlagToString(CASAGSAvailabilityFlags cagsFlag)
        {
            if ((cagsFlag & CASAGSAvailabilityFlags.HumanBaby) != CASAGSAvailabilityFlags.None)
            {
                return "B";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.HumanToddler) != CASAGSAvailabilityFlags.None)
            {
                return "P";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.HumanChild) != CASAGSAvailabilityFlags.None)
            {
                return "C";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.HumanTeen) != CASAGSAvailabilityFlags.None)
            {
                return "T";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.HumanYoungAdult) != CASAGSAvailabilityFlags.None)
            {
                return "Y";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.HumanAdult) != CASAGSAvailabilityFlags.None)
            {
                return "A";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.HumanElder) != CASAGSAvailabilityFlags.None)
            {
                return "E";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.ChildHorse) != CASAGSAvailabilityFlags.None)
            {
                return "CH";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.AdultHorse) != CASAGSAvailabilityFlags.None)
            {
                return "AH";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.ElderHorse) != CASAGSAvailabilityFlags.None)
            {
                return "EH";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.ChildCat) != CASAGSAvailabilityFlags.None)
            {
                return "CC";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.AdultCat) != CASAGSAvailabilityFlags.None)
            {
                return "AC";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.ElderCat) != CASAGSAvailabilityFlags.None)
            {
                return "EC";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.ChildDog) != CASAGSAvailabilityFlags.None)
            {
                return "CD";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.AdultDog) != CASAGSAvailabilityFlags.None)
            {
                return "AD";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.ElderDog) != CASAGSAvailabilityFlags.None)
            {
                return "ED";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.ChildLittleDog) != CASAGSAvailabilityFlags.None)
            {
                return "CL";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.AdultLittleDog) != CASAGSAvailabilityFlags.None)
            {
                return "AL";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.ElderLittleDog) != CASAGSAvailabilityFlags.None)
            {
                return "EL";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.AdultBunnyOrDeer) != CASAGSAvailabilityFlags.None)
            {
                return "AB";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.AdultRaccoon) != CASAGSAvailabilityFlags.None)
            {
                return "AR";
            }
            return string.Empty;
        }

        /// <summary>
        /// Lists the code of every set flag in the same order as AGSAvailabilityFlagToString,
        /// joined by commas. For example, HumanChild|AdultDog gives "C,AD". Passing that text to
        /// ParseAllowableAgeSpecies gives back the same individual flags. Flags outside these codes
        /// are not written.
        /// </summary>
        public static string AGSAvailabilityFlagToCommaSeparatedString(CASAGSAvailabilityFlags cagsFlag)
        {
            string str = string.Empty;
            if ((cagsFlag & CASAGSAvailabilityFlags.HumanBaby) != CASAGSAvailabilityFlags.None)
            {
                str = str + "B,";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.HumanToddler) != CASAGSAvailabilityFlags.None)
            {
                str = str + "P,";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.HumanChild) != CASAGSAvailabilityFlags.None)
            {
                str = str + "C,";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.HumanTeen) != CASAGSAvailabilityFlags.None)
            {
                str = str + "T,";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.HumanYoungAdult) != CASAGSAvailabilityFlags.None)
            {
                str = str + "Y,";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.HumanAdult) != CASAGSAvailabilityFlags.None)
            {
                str = str + "A,";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.HumanElder) != CASAGSAvailabilityFlags.None)
            {
                str = str + "E,";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.ChildHorse) != CASAGSAvailabilityFlags.None)
            {
                str = str + "CH,";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.AdultHorse) != CASAGSAvailabilityFlags.None)
            {
                str = str + "AH,";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.ElderHorse) != CASAGSAvailabilityFlags.None)
            {
                str = str + "EH,";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.ChildCat) != CASAGSAvailabilityFlags.None)
            {
                str = str + "CC,";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.AdultCat) != CASAGSAvailabilityFlags.None)
            {
                str = str + "AC,";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.ElderCat) != CASAGSAvailabilityFlags.None)
            {
                str = str + "EC,";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.ChildDog) != CASAGSAvailabilityFlags.None)
            {
                str = str + "CD,";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.AdultDog) != CASAGSAvailabilityFlags.None)
            {
                str = str + "AD,";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.ElderDog) != CASAGSAvailabilityFlags.None)
            {
                str = str + "ED,";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.ChildLittleDog) != CASAGSAvailabilityFlags.None)
            {
                str = str + "CL,";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.AdultLittleDog) != CASAGSAvailabilityFlags.None)
            {
                str = str + "AL,";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.ElderLittleDog) != CASAGSAvailabilityFlags.None)
            {
                str = str + "EL,";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.AdultBunnyOrDeer) != CASAGSAvailabilityFlags.None)
            {
                str = str + "AB,";
            }
            if ((cagsFlag & CASAGSAvailabilityFlags.AdultRaccoon) != CASAGSAvailabilityFlags.None)
            {
                str = str + "AR,";
            }
            // Each code is appended with a trailing comma, so the final comma is removed. An empty
            // string is left as it is.
            if (str != string.Empty)
            {
                str = str.Remove(str.Length - 1);
            }
            return str;
        }

        /// <summary>
        /// Maps comma-separated occult names from the row to an OccultTypes mask. For example,
        /// "Vampire, Fairy" gives Vampire|Fairy. Names are case-sensitive, and unknown names are
        /// ignored. Empty or null text gives None.
        /// </summary>
        public static OccultTypes ParseOccultTypes(XmlDbRow dr, string occultAvaliablityColumn)
        {
            string availabilityCSLs = dr.GetString(occultAvaliablityColumn);
            OccultTypes none = OccultTypes.None;
            string[] strArray;
            if (!ParseCommaSeparatedString(availabilityCSLs, out strArray, true))
            {
                return none;
            }
            List<string> list = new List<string>(strArray);
            // "All" returns the full mask at once, ignoring any other names in the list.
            if (list.Contains("All"))
            {
                none = OccultTypes.All;
                return none;
            }
            if (list.Contains("Mummy"))
            {
                none |= OccultTypes.Mummy;
            }
            if (list.Contains("Frankenstein"))
            {
                none |= OccultTypes.Frankenstein;
            }
            if (list.Contains("Vampire"))
            {
                none |= OccultTypes.Vampire;
            }
            if (list.Contains("ImaginaryFriend"))
            {
                none |= OccultTypes.ImaginaryFriend;
            }
            if (list.Contains("Unicorn"))
            {
                none |= OccultTypes.Unicorn;
            }
            if (list.Contains("Genie"))
            {
                none |= OccultTypes.Genie;
            }
            // The data token is "Werewolf", while the enum member is spelled WereWolf, so the name
            // is mapped by hand here rather than through enum parsing.
            if (list.Contains("Werewolf"))
            {
                none |= OccultTypes.WereWolf;
            }
            if (list.Contains("Fairy"))
            {
                none |= OccultTypes.Fairy;
            }
            if (list.Contains("Witch"))
            {
                none |= OccultTypes.Witch;
            }
            if (list.Contains("Mermaid"))
            {
                none |= OccultTypes.Mermaid;
            }
            if (list.Contains("Robot"))
            {
                none |= OccultTypes.Robot;
            }
            return none;
        }

        /// <summary>
        /// Parses comma-separated enum names, ignoring case and spaces. It returns true only if
        /// every non-empty piece parsed. Failed pieces are still added as defaultParameter, so for
        /// "A,,Bad" the list holds the value for A plus the default, and the result is false. Null
        /// or "" returns true with an empty list.
        /// </summary>
        public static bool TryParseCommaSeparatedList<T>(string names, out List<T> list, T defaultParameter) where T: struct
        {
            bool flag = true;
            list = new List<T>();
            if (names == null)
            {
                return true;
            }
            names = names.Replace(" ", string.Empty);
            string[] strArray = names.Split(new char[] { ',' });
            foreach (string str in strArray)
            {
                // Empty pieces from doubled or trailing commas are skipped and do not count as
                // failures.
                if (!string.IsNullOrEmpty(str))
                {
                    T item;
                    if (!TryParseEnum<T>(str, out item, defaultParameter, true))
                    {
                        flag = false;
                    }
                    // On failure, TryParseEnum has already set item to defaultParameter, so the
                    // list keeps one entry per non-empty piece.
                    list.Add(item);
                }
            }
            return flag;
        }

        /// <summary>
        /// Like TryParseCommaSeparatedList, but a leading '~' marks a piece as negated. Each pair
        /// holds the parsed value first and a bool that is true for a plain name and false for a
        /// '~' name. For example, "X,~Y" gives (X,true),(Y,false). Failed pieces are added as the
        /// default and make the result false.
        /// </summary>
        public static bool TryParseCommaSeparatedListContainingNegations<T>(string names, out List<Pair<T, bool>> list, T defaultParameter) where T: struct
        {
            bool flag = true;
            list = new List<Pair<T, bool>>();
            if (names == null)
            {
                return true;
            }
            names = names.Replace(" ", "");
            string[] strArray = names.Split(new char[] { ',' });
            foreach (string str in strArray)
            {
                // Skipping empty pieces here also keeps the name[0] check below from indexing an
                // empty string.
                if (!(str == ""))
                {
                    bool first = true;
                    string name = str;
                    if (name[0] == '~')
                    {
                        first = false;
                        // Only one '~' is removed. "~~X" leaves "~X", which then fails to parse.
                        name = name.Substring(1);
                    }
                    T second;
                    if (!TryParseEnum<T>(name, out second, defaultParameter, true))
                    {
                        flag = false;
                    }
                    list.Add(new Pair<T, bool>(second, first));
                }
            }
            return flag;
        }

        /// <summary>
        /// Case-sensitive enum name lookup through the cached parser. On failure, value is set to
        /// defaultValue and the method returns false, so callers can use value either way.
        /// </summary>
        public static bool TryParseEnum<T>(string name, out T value, T defaultValue) where T: struct
        {
            object obj2;
            if (TryParseEnumType(typeof(T), name, out obj2, false))
            {
                value = (T)obj2;
                return true;
            }
            string.IsNullOrEmpty(name);
            value = defaultValue;
            return false;
        }

        /// <summary>
        /// Same as the three-argument overload, with the case mode chosen by the caller. It draws
        /// on the matching parser cache.
        /// </summary>
        public static bool TryParseEnum<T>(string name, out T value, T defaultValue, bool ignoreCase) where T: struct
        {
            object obj2;
            if (TryParseEnumType(typeof(T), name, out obj2, ignoreCase))
            {
                value = (T)obj2;
                return true;
            }
            string.IsNullOrEmpty(name);
            value = defaultValue;
            return false;
        }

        /// <summary>
        /// Gets or lazily creates the EnumParser for this type and case mode, stores it for later
        /// calls, and passes the lookup to it. The boxed result must be cast back to the enum type
        /// by the caller.
        /// </summary>
        public static bool TryParseEnumType(Type type, string name, out object value, bool ignoreCase)
        {
            Dictionary<Type, EnumParser> dictionary = !ignoreCase ? sCaseSensitiveEnumParsers : sCaseInsensitiveEnumParsers;
            EnumParser parser;
            if (!dictionary.TryGetValue(type, out parser))
            {
                parser = new EnumParser(type, ignoreCase);
                dictionary.Add(type, parser);
            }
            return parser.TryParse(name, out value);
        }

        /// <summary>
        /// Joins the string form of each item with commas. For example, [1,2,3] gives "1,2,3", and
        /// an empty sequence gives "". Null items contribute empty text, because string
        /// concatenation treats null as "".
        /// </summary>
        internal static string MakeCommaSeparatedList(IEnumerable list)
        {
            string str = "";
            bool flag = false;
            foreach (object obj2 in list)
            {
                str = str + obj2 + ",";
                flag = true;
            }
            // The flag records whether anything was appended, so the trailing comma is removed
            // only from non-empty output.
            if (flag)
            {
                str = str.Substring(0, str.Length - 1);
            }
            return str;
        }

        /// <summary>
        /// Lists the names of the ProductVersion values that share a bit with codeVersions, joined
        /// by commas. The MaxSize value and the all-bits value are skipped, so they are never
        /// written.
        /// </summary>
        public static string ProductVersionFlagToCommaSeparatedString(ProductVersion codeVersions)
        {
            string str = string.Empty;
            // The names come from GetNames and are indexed by a counter, while the values come
            // from GetValues. The counter advances only for values that pass the skip test.
            string[] names = Enum.GetNames(typeof(ProductVersion));
            int num = 0;
            foreach (ProductVersion version2 in Enum.GetValues(typeof(ProductVersion)))
            {
                if ((version2 != ProductVersion.MaxSize) && (version2 != (ProductVersion)uint.MaxValue))
                {
                    // A value overlapping only part of codeVersions still counts, because any
                    // shared bit is enough.
                    if ((version2 & codeVersions) != 0)
                    {
                        str = str + names[num] + ",";
                    }
                    num++;
                }
            }
            if (str != string.Empty)
            {
                str = str.Remove(str.Length - 1);
            }
            return str;
        }

        /// <summary>
        /// Maps one uppercase letter to a day. 'U' is Sunday and 'R' is Thursday, so that Sunday
        /// and Thursday letters do not clash with 'S' and 'T'. Any other character, including
        /// lowercase, gives None.
        /// </summary>
        private static DaysOfTheWeek CharToDay(char day)
        {
            switch (day)
            {
                case 'F':
                    return DaysOfTheWeek.Friday;

                case 'M':
                    return DaysOfTheWeek.Monday;

                case 'R':
                    return DaysOfTheWeek.Thursday;

                case 'S':
                    return DaysOfTheWeek.Saturday;

                case 'T':
                    return DaysOfTheWeek.Tuesday;

                case 'U':
                    return DaysOfTheWeek.Sunday;

                case 'W':
                    return DaysOfTheWeek.Wednesday;
            }
            return DaysOfTheWeek.None;
        }

        /// <summary>
        /// The reverse of CharToDay for single days. None and combined flags give '#', which
        /// CharToDay reads back as None.
        /// </summary>
        private static char DayToChar(DaysOfTheWeek day)
        {
            switch (day)
            {
                case DaysOfTheWeek.Sunday:
                    return 'U';

                case DaysOfTheWeek.Monday:
                    return 'M';

                case DaysOfTheWeek.Tuesday:
                    return 'T';

                case DaysOfTheWeek.Wednesday:
                    return 'W';

                case DaysOfTheWeek.Thursday:
                    return 'R';

                case DaysOfTheWeek.Friday:
                    return 'F';

                case DaysOfTheWeek.Saturday:
                    return 'S';
            }
            return '#';
        }
    }
}
