/*
 * Answers localized-text lookups from a static key-to-text dictionary, and a key with no entry
 * comes back as its own text. Lookups by ulong key first turn the number into a "0x"-prefixed hex
 * name and then use the string path. LocalizeString skips the table and goes straight to
 * Localization.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Core
{
    // Lookup of localized text by key. No string tables are loaded here, so a lookup
    // finds nothing and answers with the key itself.
    public class StringTable
    {
        private static Dictionary<string, string> sStrings = new Dictionary<string, string>();

        public static string GetLocale()
        {
            return "en-us";
        }

        public static bool HasLocalizedString(string key)
        {
            return key != null && sStrings.ContainsKey(key);
        }

        public static bool HasLocalizedString(ulong key)
        {
            return HasLocalizedString(KeyName(key));
        }

        public static bool GetLocalizedString(string key, out string text)
        {
            if (key != null && sStrings.TryGetValue(key, out text))
            {
                return true;
            }
            // On a miss the key itself is handed back as the text (null for a null key), with
            // false. So the string overloads never return an empty result for a non-null key.
            text = key;
            return false;
        }

        public static string GetLocalizedString(string key)
        {
            string text;
            GetLocalizedString(key, out text);
            return text;
        }

        public static string GetLocalizedString(ulong key)
        {
            return GetLocalizedString(KeyName(key));
        }

        public static string LocalizeString(bool isFemale, string entryKey, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, entryKey, parameters);
        }

        private static string KeyName(ulong key)
        {
            // Formats as exactly 16 upper-case hex digits, zero-padded; for example, key 255
            // becomes "0x00000000000000FF".
            return "0x" + key.ToString("X16");
        }
    }
}
