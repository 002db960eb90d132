/*
 * Keeps a name-to-value table for an enum type, seeded with the enum's own members and extendable
 * at run time with extra names. Parsing, listing and membership questions are answered from that
 * table rather than from the enum alone. Every method reads or writes the one dictionary, so names
 * added through AddNewEnumValue are parsed and listed exactly like built-in ones.
 */
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.Utilities
{
    public class SuperSetEnum<EnumType> where EnumType : struct, IConvertible
    {
        public SuperSetEnum()
        {
            foreach (EnumType enumType in Enum.GetValues(typeof(EnumType)))
            {
                // Indexer, not Add: an alias (SkillNames.InvalidSkill = None) repeats a value and its name.
                this.mEnumData[enumType.ToString()] = enumType;
            }
        }

        /// <summary>
        /// An existing name is left untouched, so built-in names cannot be remapped and the first
        /// registration of an added name wins.
        /// </summary>
        public void AddNewEnumValue(string name, EnumType value)
        {
            if (!this.mEnumData.ContainsKey(name))
            {
                this.mEnumData.Add(name, value);
            }
        }

        /// <summary>
        /// Names come out in dictionary enumeration order, which matches the order GetValues uses
        /// while no names are added in between.
        /// </summary>
        public string[] GetNames()
        {
            List<string> list = new List<string>();
            foreach (KeyValuePair<string, EnumType> keyValuePair in this.mEnumData)
            {
                list.Add(keyValuePair.Key);
            }
            return list.ToArray();
        }

        public Array GetValues()
        {
            List<EnumType> list = new List<EnumType>();
            foreach (KeyValuePair<string, EnumType> keyValuePair in this.mEnumData)
            {
                list.Add(keyValuePair.Value);
            }
            return list.ToArray();
        }

        /// <summary>
        /// An unknown name yields default(EnumType) with no sign of failure; TryParseValue reports
        /// failure instead. Lookups are case-sensitive.
        /// </summary>
        public EnumType ParseEnumValue(string value)
        {
            EnumType result;
            this.mEnumData.TryGetValue(value, out result);
            return result;
        }

        /// <summary>
        /// A null list counts as success and returns an empty list. Each comma-separated name is
        /// trimmed and looked up. A failed name still adds defaultParameter at its position and
        /// makes the result false. For example, "A, Bogus" gives [A, defaultParameter] and false.
        /// </summary>
        public bool TryParseSuperSetEnumCommaSeparatedList(string names, out List<EnumType> list, EnumType defaultParameter)
        {
            list = new List<EnumType>();
            if (names == null)
            {
                return true;
            }
            string[] array = names.Split(new char[]
            {
                ',' 
            });
            bool result = true;
            foreach (string parseMe in array)
            {
                EnumType item;
                if (!this.TryParseValue(parseMe.Trim(), out item, defaultParameter))
                {
                    result = false;
                }
                list.Add(item);
            }
            return result;
        }

        public bool TryParseValue(string parseMe, out EnumType value, EnumType defaultValue)
        {
            if (this.mEnumData.TryGetValue(parseMe, out value))
            {
                return true;
            }
            value = defaultValue;
            return false;
        }

        /// <summary>
        /// Checks values rather than names, including values added at run time, by scanning the
        /// dictionary linearly.
        /// </summary>
        public bool IsDefined(EnumType value)
        {
            return this.mEnumData.ContainsValue(value);
        }

        private Dictionary<string, EnumType> mEnumData = new Dictionary<string, EnumType>();
    }
}
