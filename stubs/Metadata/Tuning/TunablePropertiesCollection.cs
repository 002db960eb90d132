// Stand-in for the engine's per-object tuning: packs the [Tunable] fields of an object into data and back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using Sims3.SimIFace;

namespace Sims3.Metadata.Tuning
{
    public class TunablePropertiesCollection
    {
        private const BindingFlags kFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

        private readonly Type mType;

        public TunablePropertiesCollection()
        {
        }

        public TunablePropertiesCollection(Type type)
        {
            mType = type;
        }

        private static List<FieldInfo> TunableFields(Type type)
        {
            List<FieldInfo> fields = new List<FieldInfo>();
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(kFields | BindingFlags.DeclaredOnly))
                {
                    if (field.IsDefined(typeof(TunableAttribute), false) && !field.IsInitOnly && !field.IsLiteral)
                    {
                        fields.Add(field);
                    }
                }
            }
            return fields;
        }

        public static bool HasTunableProperties(Type type)
        {
            return TunableFields(type).Count > 0;
        }

        public byte[] PackObject(object o)
        {
            StringBuilder data = new StringBuilder();
            foreach (FieldInfo field in TunableFields(mType ?? o.GetType()))
            {
                object value = field.GetValue(o);
                if (value is IConvertible)
                {
                    data.Append(field.Name).Append('=').Append(Convert.ToString(value, CultureInfo.InvariantCulture)).Append('\n');
                }
            }
            return Encoding.UTF8.GetBytes(data.ToString());
        }

        public void UnpackObject(object o, byte[] data)
        {
            Dictionary<string, FieldInfo> fields = new Dictionary<string, FieldInfo>();
            foreach (FieldInfo field in TunableFields(o.GetType()))
            {
                fields[field.Name] = field;
            }
            foreach (string line in Encoding.UTF8.GetString(data).Split('\n'))
            {
                int split = line.IndexOf('=');
                FieldInfo field;
                if (split <= 0 || !fields.TryGetValue(line.Substring(0, split), out field))
                {
                    continue;
                }
                string text = line.Substring(split + 1);
                object value = field.FieldType.IsEnum ? Enum.Parse(field.FieldType, text)
                    : Convert.ChangeType(text, field.FieldType, CultureInfo.InvariantCulture);
                field.SetValue(o, value);
            }
        }
    }
}
