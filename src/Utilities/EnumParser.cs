/*
 * Parses text into values of one enum type, chosen when the parser is built. The constructor reads
 * every name and value of that enum into a dictionary, lowercasing names when case is ignored, and
 * records the underlying integer type. TryParse looks up a single name directly. For
 * comma-separated text it looks up each piece, ORs the pieces together using the helper that
 * matches the recorded underlying type, and boxes the result back as the enum. ContainsValue only
 * checks the stored values.
 */
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.Utilities
{
    public class EnumParser
    {
        readonly Type mEnumType;
        readonly TypeCode mEnumTypeCode;
        readonly bool mIgnoreCase;
        /// <summary>
        /// Maps each name (lowercased when ignoring case) to its boxed enum value.
        /// </summary>
        Dictionary<string, object> mLookup = new Dictionary<string, object>();

        public EnumParser(Type enumType, bool ignoreCase)
        {
            mEnumType = enumType;
            mIgnoreCase = ignoreCase;

            var names = Enum.GetNames(enumType);
            // GetValues is indexed in step with GetNames, so index i pairs each name with its own
            // value.
            var values = Enum.GetValues(enumType);

            // Keys are lowercased up front so TryParse can lowercase its input and still match;
            // of two names differing only by case (WorldName's UnKnown and Unknown) the first is kept.
            if (ignoreCase)
            {
                for (int i = 0; i < names.Length; i++)
                    mLookup.TryAdd(names[i].ToLowerInvariant(), values.GetValue(i));
            }
            else
            {
                for (int i = 0; i < names.Length; i++)
                    mLookup.Add(names[i], values.GetValue(i));
            }

            // The type code is worked out once here, so TryParse can pick an OR helper with a
            // switch on every call.
            mEnumTypeCode = Type.GetTypeCode(Enum.GetUnderlyingType(mEnumType));
        }

        /// <summary>
        /// Checks whether the argument equals one of the boxed enum values stored at construction.
        /// </summary>
        public bool ContainsValue(object value)
        {
            return mLookup.ContainsValue(value);
        }

        public bool TryParse(string name, out object value)
        {
            // Null or empty input fails, with value set to null.
            if (name == null || name.Length == 0)
            {
                value = null;
                return false;
            }

            if (mIgnoreCase)
                name = name.ToLowerInvariant();

            // Not bitfield
            if (name.IndexOf(',') == -1)
                return mLookup.TryGetValue(name.Trim(), out value);

            // Convert bitfield
            var splitted = name.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // The split drops empty pieces, so "A,,B" or a trailing comma parse normally, but a
            // piece of spaces such as "A, ,B" trims to an empty name and fails its lookup.
            var values = new object[splitted.Length];

            for (int i = 0; i < splitted.Length; i++)
            {
                // One unknown piece fails the whole parse, even if the other pieces matched.
                if (!mLookup.TryGetValue(splitted[i].Trim(), out values[i]))
                {
                    value = null;
                    return false;
                }
            }

            object v;

            // For example, with A = 1 and B = 4 on an int-based enum, "A, B" looks up 1 and 4, and
            // the Int32 helper returns 1 | 4 = 5.
            switch (mEnumTypeCode)
            {
                case TypeCode.Byte:
                    v = ConvertBitfieldByte(values);
                    break;
                case TypeCode.SByte:
                    v = ConvertBitfieldSByte(values);
                    break;
                case TypeCode.Int16:
                    v = ConvertBitfieldInt16(values);
                    break;
                case TypeCode.UInt16:
                    v = ConvertBitfieldUInt16(values);
                    break;
                case TypeCode.Int32:
                    v = ConvertBitfieldInt32(values);
                    break;
                case TypeCode.UInt32:
                    v = ConvertBitfieldUInt32(values);
                    break;
                case TypeCode.Int64:
                    v = ConvertBitfieldInt64(values);
                    break;
                case TypeCode.UInt64:
                    v = ConvertBitfieldUInt64(values);
                    break;
                default:
                    // This is reached only when the underlying type code matches none of the eight
                    // integer cases above.
                    throw new System.InvalidCastException();
            }

            // The combined number is boxed as the enum even when it equals no single named value.
            value = Enum.ToObject(mEnumType, v);
            return true;
        }

        /// <summary>
        /// Each helper starts from zero and ORs in every looked-up value, unboxing the boxed enum
        /// straight to its underlying integer type, which the runtime allows.
        /// </summary>
        byte ConvertBitfieldByte(object[] values)
        {
            byte v = 0;
            foreach (var val in values) v |= (byte)val;
            return v;
        }

        sbyte ConvertBitfieldSByte(object[] values)
        {
            sbyte v = 0;
            foreach (var val in values) v |= (sbyte)val;
            return v;
        }

        short ConvertBitfieldInt16(object[] values)
        {
            short v = 0;
            foreach (var val in values) v |= (short)val;
            return v;
        }

        ushort ConvertBitfieldUInt16(object[] values)
        {
            ushort v = 0;
            foreach (var val in values) v |= (ushort)val;
            return v;
        }

        int ConvertBitfieldInt32(object[] values)
        {
            var v = 0;
            foreach (var val in values) v |= (int)val;
            return v;
        }

        uint ConvertBitfieldUInt32(object[] values)
        {
            uint v = 0;
            foreach (var val in values) v |= (uint)val;
            return v;
        }

        long ConvertBitfieldInt64(object[] values)
        {
            long v = 0;
            foreach (var val in values) v |= (long)val;
            return v;
        }

        /// <summary>
        /// With UInt64, values above long.MaxValue are kept intact because no signed type is used.
        /// </summary>
        ulong ConvertBitfieldUInt64(object[] values)
        {
            ulong v = 0;
            foreach (var val in values) v |= (ulong)val;
            return v;
        }
    }
}
