using System.Collections.Generic;
using System.Xml;

namespace Sims3.Gameplay.Socializing
{
    // This class helps with the fact that XmlElement.GetElementsByTagName() is really a 
    //  depth-first search, instead of what we want which is a breadth-first search that 
    //  stays within the current node.
    // This class runs a depth-first search once, and remembers the answers
    public class XmlElementLookup
    {
        /// <summary>
        /// Indexes every element below root, but not root itself, starting from its first child.
        /// </summary>
        public XmlElementLookup( XmlNode root )
        {
            XmlNode node = root.FirstChild;
            if (node != null)
            {
                FindAllXmlElements(node);
            }
        }

        /// <summary>
        /// Walks siblings in a loop and recurses into children, so all descendants are indexed by
        /// tag name in document order. Elements sharing a name collect in one list.
        /// </summary>
        void FindAllXmlElements(XmlNode n)
        {
            for (; n != null; n = n.NextSibling)
            {
                if (n.NodeType == XmlNodeType.Element)
                {
                    string key = n.Name;
                    List<XmlElement> l;

                    if (mDatabase.TryGetValue(key, out l) == false)
                    {
                        l = new List<XmlElement>();
                        mDatabase[key] = l;
                    }

                    l.Add((XmlElement)n);

                    XmlNode ch = n.FirstChild;
                    if (ch != null)
                    {
                        FindAllXmlElements(ch);
                    }
                }
            }
        }

        /// <summary>
        /// An unknown name returns a shared empty list, never null; callers must not add to it.
        /// </summary>
        public List<XmlElement> this[string name]
        {
            get
            {
                List<XmlElement> l;
                if (mDatabase.TryGetValue(name, out l))
                {
                    return l;
                }

                return mEmptyList;
            }
        }

        Dictionary<string, List<XmlElement>> mDatabase = new Dictionary<string, List<XmlElement>>();

        List<XmlElement> mEmptyList = new List<XmlElement>();
    }
}
