// Stand-in for the engine's class tuning: as it loads the gameplay, the engine sets the static [Tunable] fields of each class
// from the XML resource named by the class's full name: <Tuning><kField>value</kField></Tuning>, an array as comma-separated values,
// an object's fields as child elements.
using System;
using System.Globalization;
using System.Reflection;
using System.Xml;

namespace Sims3.SimIFace
{
    public static class ClassTuning
    {
        public static void Apply(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes())
            {
                XmlDocument tuning = type.FullName != null && Simulator.CountResources(ResourceKey.CreateXMLKey(type.FullName, 0u)) > 0 ? Simulator.LoadXML(type.FullName) : null;
                if (tuning == null)
                {
                    continue;
                }
                foreach (XmlNode node in tuning.DocumentElement.ChildNodes)
                {
                    FieldInfo field = node is XmlElement ? type.GetField(node.Name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic) : null;
                    if (field != null && field.IsDefined(typeof(TunableAttribute), false))
                    {
                        field.SetValue(null, node.SelectNodes("*").Count > 0 ? ParseFields(field.GetValue(null) ?? Activator.CreateInstance(field.FieldType), node) : Parse(field.FieldType, node.InnerText.Trim()));
                    }
                }
            }
        }

        // A tunable of a class (a reaction broadcaster's params) is set field by field from its child elements.
        private static object ParseFields(object value, XmlNode node)
        {
            foreach (XmlNode child in node.SelectNodes("*"))
            {
                FieldInfo field = value.GetType().GetField(child.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                {
                    field.SetValue(value, Parse(field.FieldType, child.InnerText.Trim()));
                }
            }
            return value;
        }

        private static object Parse(Type type, string text)
        {
            if (type.IsArray)
            {
                string[] items = text.Length == 0 ? new string[0] : text.Split(',');
                Array array = Array.CreateInstance(type.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++)
                {
                    array.SetValue(Parse(type.GetElementType(), items[i].Trim()), i);
                }
                return array;
            }
            return type.IsEnum ? Enum.Parse(type, text) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
