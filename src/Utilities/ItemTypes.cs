/*
 * Keeps a static table that maps each item key to its parent key, forming a tree of types.
 * InsertItem adds a key or re-parents it, IsOfType walks up from a key looking for the type, and
 * GetNodeDepth counts the steps up to a root. Both walks stop after the table size plus one steps,
 * so a cycle made by re-parenting ends instead of looping.
 */
using System.Collections.Generic;

namespace Sims3.Gameplay.Utilities
{
    public static class ItemTypes
    {
        private static Dictionary<string, string> sParents = new Dictionary<string, string>();

        public static int InsertItem(string key, string parent)
        {
            if (string.IsNullOrEmpty(key))
            {
                return 0;
            }
            // An empty parent is stored as null, which makes the key a root, and inserting a key
            // again replaces its parent.
            sParents[key] = string.IsNullOrEmpty(parent) ? null : parent;
            return GetNodeDepth(key);
        }

        public static bool IsOfType(string key, string type)
        {
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(type))
            {
                return false;
            }
            int guard = sParents.Count + 1;
            for (string node = key; node != null && guard-- > 0; )
            {
                // A key counts as its own type, even when it is not in the table.
                if (node == type)
                {
                    return true;
                }
                if (!sParents.TryGetValue(node, out node))
                {
                    break;
                }
            }
            return false;
        }

        public static int GetNodeDepth(string key)
        {
            int depth = 0;
            int guard = sParents.Count + 1;
            string parent;
            // A parent that is not itself a key still counts as one step; for example,
            // InsertItem("x", "y") with no "y" entry gives a depth of 1, because the lookup of "y"
            // fails and stops the loop.
            for (string node = key; node != null && sParents.TryGetValue(node, out parent) && parent != null && guard-- > 0; node = parent)
            {
                depth++;
            }
            return depth;
        }

        public static void ClearTable()
        {
            sParents.Clear();
        }
    }
}
