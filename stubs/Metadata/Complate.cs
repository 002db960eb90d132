// Stand-in for the engine's complate: a named design template (pattern or material) made of typed variables and texture
// steps, read from and written to preset XML, whose variable values are filled into its steps when it is processed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Sims3.SimIFace;

namespace Sims3.Metadata
{
    public class Complate
    {
        public const string kTypeAttribute = "type";
        public const string kEnabledAttribute = "enabled";
        public const string kLinkedAttribute = "linked";

        public class Attributes
        {
            private readonly Dictionary<string, string> mAttributes = new Dictionary<string, string>();

            public string this[string name]
            {
                get
                {
                    string value;
                    return mAttributes.TryGetValue(name, out value) ? value : string.Empty;
                }
                set { mAttributes[name] = value; }
            }

            public IEnumerable<KeyValuePair<string, string>> All
            {
                get { return mAttributes; }
            }

            protected void CopyTo(Attributes other)
            {
                foreach (KeyValuePair<string, string> pair in mAttributes)
                {
                    other.mAttributes[pair.Key] = pair.Value;
                }
            }

            protected void Read(XmlElement element)
            {
                foreach (XmlAttribute attribute in element.Attributes)
                {
                    mAttributes[attribute.Name] = attribute.Value;
                }
            }

            protected void Write(XmlElement element)
            {
                foreach (KeyValuePair<string, string> pair in mAttributes)
                {
                    element.SetAttribute(pair.Key, pair.Value);
                }
            }

            internal static T ReadFrom<T>(XmlElement element) where T : Attributes, new()
            {
                T result = new T();
                result.Read(element);
                return result;
            }

            internal XmlElement WriteTo(XmlDocument doc, string elementName)
            {
                XmlElement element = doc.CreateElement(elementName);
                Write(element);
                return element;
            }

            internal T CloneAs<T>() where T : Attributes, new()
            {
                T result = new T();
                CopyTo(result);
                return result;
            }
        }

        public class Variable : Attributes
        {
            public enum Types
            {
                String,
                Float,
                Color,
                Bool,
                Pattern
            }

            public string Name
            {
                get { return this["name"]; }
                set { this["name"] = value; }
            }

            public Types Type
            {
                get
                {
                    Types type;
                    return Enum.TryParse(this[kTypeAttribute], true, out type) ? type : Types.String;
                }
                set { this[kTypeAttribute] = value.ToString(); }
            }

            public string Value
            {
                get { return this["value"] != string.Empty ? this["value"] : this["default"]; }
                set { this["value"] = value; }
            }
        }

        public class TextureStep : Attributes
        {
        }

        public class TextureDestination
        {
            public List<TextureStep> Steps = new List<TextureStep>();
        }

        public class TexturePart
        {
            public List<TextureDestination> Destinations = new List<TextureDestination>();
        }

        private string mName = string.Empty;
        private ResourceKey mKey;
        private readonly Attributes mAttributes = new Attributes();
        private List<Variable> mVariables = new List<Variable>();
        private List<TexturePart> mParts = new List<TexturePart>();
        private List<TexturePart> mProcessedParts = new List<TexturePart>();

        public string Name
        {
            get { return mName; }
        }

        public ResourceKey Key
        {
            get { return mKey; }
        }

        public uint SoundMaterial { get; set; }

        public List<Variable> Variables
        {
            get { return mVariables; }
        }

        public List<TexturePart> Parts
        {
            get { return mProcessedParts.Count > 0 ? mProcessedParts : mParts; }
        }

        public string this[string name]
        {
            get
            {
                Variable variable = FindVariable(name);
                return variable != null ? variable.Value : mAttributes[name];
            }
            set
            {
                Variable variable = FindVariable(name);
                if (variable != null)
                {
                    variable.Value = value;
                }
                else
                {
                    mAttributes[name] = value;
                }
            }
        }

        public void SetFilename(string name)
        {
            mName = name;
            mKey = ResourceKey.CreateXMLKey(name, 0u);
        }

        public Variable FindVariable(string name)
        {
            foreach (Variable variable in mVariables)
            {
                if (string.Equals(variable.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return variable;
                }
            }
            return null;
        }

        public object Clone()
        {
            Complate clone = new Complate();
            clone.mName = mName;
            clone.mKey = mKey;
            clone.SoundMaterial = SoundMaterial;
            foreach (KeyValuePair<string, string> pair in mAttributes.All)
            {
                clone.mAttributes[pair.Key] = pair.Value;
            }
            foreach (Variable variable in mVariables)
            {
                clone.mVariables.Add(variable.CloneAs<Variable>());
            }
            clone.mParts = CloneParts(mParts, null);
            return clone;
        }

        public void Parse(XmlDocument doc)
        {
            if (doc != null && doc.DocumentElement != null)
            {
                Parse(doc.DocumentElement);
            }
        }

        private void Parse(XmlElement root)
        {
            SetFilename(root.GetAttribute("name"));
            uint soundMaterial;
            if (uint.TryParse(root.GetAttribute("soundMaterial"), out soundMaterial))
            {
                SoundMaterial = soundMaterial;
            }
            mVariables.Clear();
            mParts.Clear();
            foreach (XmlNode node in root.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element == null)
                {
                    continue;
                }
                if (element.Name == "variable")
                {
                    mVariables.Add(Attributes.ReadFrom<Variable>(element));
                }
                else if (element.Name == "part")
                {
                    TexturePart part = new TexturePart();
                    foreach (XmlNode destinationNode in element.ChildNodes)
                    {
                        XmlElement destinationElement = destinationNode as XmlElement;
                        if (destinationElement == null)
                        {
                            continue;
                        }
                        TextureDestination destination = new TextureDestination();
                        foreach (XmlNode stepNode in destinationElement.ChildNodes)
                        {
                            if (stepNode is XmlElement)
                            {
                                destination.Steps.Add(Attributes.ReadFrom<TextureStep>((XmlElement)stepNode));
                            }
                        }
                        part.Destinations.Add(destination);
                    }
                    mParts.Add(part);
                }
            }
        }

        public void Process()
        {
            mProcessedParts = CloneParts(mParts, this);
        }

        private static List<TexturePart> CloneParts(List<TexturePart> parts, Complate substitute)
        {
            List<TexturePart> result = new List<TexturePart>();
            foreach (TexturePart part in parts)
            {
                TexturePart newPart = new TexturePart();
                foreach (TextureDestination destination in part.Destinations)
                {
                    TextureDestination newDestination = new TextureDestination();
                    foreach (TextureStep step in destination.Steps)
                    {
                        TextureStep newStep = step.CloneAs<TextureStep>();
                        if (substitute != null)
                        {
                            foreach (KeyValuePair<string, string> pair in new List<KeyValuePair<string, string>>(step.All))
                            {
                                newStep[pair.Key] = substitute.Substitute(pair.Value);
                            }
                        }
                        newDestination.Steps.Add(newStep);
                    }
                    newPart.Destinations.Add(newDestination);
                }
                result.Add(newPart);
            }
            return result;
        }

        private string Substitute(string text)
        {
            foreach (Variable variable in mVariables)
            {
                text = text.Replace("($" + variable.Name + ")", variable.Value);
            }
            return text;
        }

        public TextureCompositor CreateTextureCompositor(string destinationName, string partName, uint flags)
        {
            TextureCompositor compositor = new TextureCompositor(mName, flags);
            foreach (TexturePart part in Parts)
            {
                foreach (TextureDestination destination in part.Destinations)
                {
                    compositor.AddSteps(destination.Steps);
                }
            }
            return compositor;
        }

        public Hashtable CreateTextureCompositors(uint flags)
        {
            Hashtable result = new Hashtable();
            List<TexturePart> parts = Parts;
            for (int i = 0; i < parts.Count; i++)
            {
                for (int j = 0; j < parts[i].Destinations.Count; j++)
                {
                    TextureDestination destination = parts[i].Destinations[j];
                    string name = destination.Steps.Count > 0 && destination.Steps[0]["destination"] != string.Empty
                        ? destination.Steps[0]["destination"] : mName + "_" + i + "_" + j;
                    TextureCompositor compositor = new TextureCompositor(name, flags);
                    compositor.AddSteps(destination.Steps);
                    result[name] = compositor;
                }
            }
            return result;
        }

        public void AddToPreset(XmlDocument preset, Dictionary<string, Complate> lookup)
        {
            XmlElement root = preset.DocumentElement;
            root.AppendChild(ToPresetElement(preset, mName));
            if (lookup == null)
            {
                return;
            }
            foreach (Variable variable in mVariables)
            {
                Complate pattern;
                if (variable.Type == Variable.Types.Pattern && lookup.TryGetValue(variable.Name, out pattern) && pattern != null && pattern != this)
                {
                    root.AppendChild(pattern.ToPresetElement(preset, variable.Name));
                }
            }
        }

        private XmlElement ToPresetElement(XmlDocument doc, string lookupName)
        {
            XmlElement element = doc.CreateElement("complate");
            element.SetAttribute("lookup", lookupName);
            element.SetAttribute("name", mName);
            element.SetAttribute("soundMaterial", SoundMaterial.ToString());
            foreach (Variable variable in mVariables)
            {
                element.AppendChild(variable.WriteTo(doc, "variable"));
            }
            foreach (TexturePart part in mParts)
            {
                XmlElement partElement = doc.CreateElement("part");
                foreach (TextureDestination destination in part.Destinations)
                {
                    XmlElement destinationElement = doc.CreateElement("destination");
                    foreach (TextureStep step in destination.Steps)
                    {
                        destinationElement.AppendChild(step.WriteTo(doc, "step"));
                    }
                    partElement.AppendChild(destinationElement);
                }
                element.AppendChild(partElement);
            }
            return element;
        }

        public static string ProcessPreset(string preset, Dictionary<string, Complate> lookup)
        {
            if (string.IsNullOrEmpty(preset))
            {
                return string.Empty;
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(preset);
            return ProcessPreset(doc, lookup);
        }

        public static string ProcessPreset(XmlDocument preset, Dictionary<string, Complate> lookup)
        {
            string topName = string.Empty;
            if (preset == null || preset.DocumentElement == null)
            {
                return topName;
            }
            foreach (XmlNode node in preset.DocumentElement.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element == null || element.Name != "complate")
                {
                    continue;
                }
                Complate complate = new Complate();
                complate.Parse(element);
                string lookupName = element.GetAttribute("lookup");
                if (lookupName == string.Empty)
                {
                    lookupName = complate.Name;
                }
                lookup[lookupName] = complate;
                if (topName == string.Empty)
                {
                    topName = lookupName;
                }
            }
            return topName;
        }

        public static void ConvertPresetToResourceKeys(XmlDocument preset, Dictionary<string, ResourceKey> keys)
        {
            if (preset == null || preset.DocumentElement == null)
            {
                return;
            }
            foreach (XmlNode node in preset.DocumentElement.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element != null && element.Name == "complate")
                {
                    ResourceKey key = ResourceKey.CreateXMLKey(element.GetAttribute("name"), 0u);
                    element.SetAttribute("key", key.ToString());
                    if (keys != null)
                    {
                        keys[element.GetAttribute("lookup")] = key;
                    }
                }
            }
        }

        public static SortedList<string, Complate> ExtractPatterns(ObjectGuid objectId, SortedList<string, bool> overrides)
        {
            return DesignModeSwap.GetPatterns(objectId, overrides);
        }

        public static DesignModeSwap SetupDesignSwap(ObjectGuid targetId, SortedList<string, Complate> patterns, bool apply, SortedList<string, bool> overrides)
        {
            if (patterns == null)
            {
                return null;
            }
            DesignModeSwap swap = new DesignModeSwap();
            swap.SetTargetObject(targetId);
            SetupDesignSwap(swap, patterns, null, false, overrides);
            if (apply)
            {
                swap.ApplyToObject();
            }
            return swap;
        }

        public static bool SetupDesignSwap(DesignModeSwap swap, SortedList<string, Complate> patterns, string preset, bool useVisualInfo, SortedList<string, bool> overrides)
        {
            if (swap == null || patterns == null)
            {
                return false;
            }
            swap.SetPatterns(patterns, overrides, preset);
            return true;
        }
    }
}
