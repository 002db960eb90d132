// Stand-in for the engine's ExportBin: the exported packages (households, lots, sims), kept in memory by package name,
// with the hidden flags the bin UI sets.
using System.Collections.Generic;

namespace Sims3.SimIFace.CustomContent
{
    public static class ExportBin
    {
        private static readonly Dictionary<string, object> sPackages = new Dictionary<string, object>();
        private static readonly HashSet<string> sHidden = new HashSet<string>();

        internal static bool AddPackage(string name, object contents)
        {
            if (string.IsNullOrEmpty(name) || contents == null)
            {
                return false;
            }
            sPackages[name] = contents;
            return true;
        }

        public static object GetPackage(string name)
        {
            object contents;
            return name != null && sPackages.TryGetValue(name, out contents) ? contents : null;
        }

        // The bin's packages, each as its info.
        public static string[] GetPackageNames()
        {
            List<string> names = new List<string>();
            foreach (string name in sPackages.Keys)
            {
                if (!sHidden.Contains(name))
                {
                    names.Add(GetPackageInfo(name));
                }
            }
            return names.ToArray();
        }

        // A package's info, as the bin lists it: its file, type and date; its lot (none kept here); its household (its id, worth,
        // name, difficulty, bio and each sim's first and last name, age and robot flag), read from the contents' household.
        public static string GetPackageInfo(string name)
        {
            object contents;
            if (name == null || !sPackages.TryGetValue(name, out contents))
            {
                return null;
            }
            string household = "";
            object held = Member(contents, "Household");
            if (held != null)
            {
                List<string> fields = new List<string> { "0x" + System.Convert.ToUInt64(Member(held, "HouseholdId")).ToString("x"), System.Convert.ToInt64(Member(held, "FamilyFunds")).ToString("x"), (string)Member(held, "Name"), "0", "-1", "" };
                int count = 0;
                foreach (object sim in (System.Collections.IEnumerable)Member(held, "AllSimDescriptions"))
                {
                    fields.Add((string)Member(sim, "FirstName"));
                    fields.Add((string)Member(sim, "LastName"));
                    fields.Add(((uint)System.Convert.ToUInt32(Member(sim, "Age"))).ToString());
                    fields.Add("0");
                    count++;
                }
                fields[3] = count.ToString();
                household = string.Join("\u001d", fields);
            }
            // An in-game household's type (5), whose names are shown as they are.
            return name + "\u001d5\u001d0\u0019\u0019" + household;
        }

        private static object Member(object target, string name)
        {
            System.Reflection.PropertyInfo property = target.GetType().GetProperty(name);
            return property != null ? property.GetValue(target, null) : null;
        }

        public static bool DeleteExportBinPackage(string name)
        {
            sHidden.Remove(name);
            return sPackages.Remove(name);
        }

        public static bool HideExportBinPackage(string name)
        {
            return sPackages.ContainsKey(name) && sHidden.Add(name);
        }

        public static bool UnhideAllExportBinPackages()
        {
            bool any = sHidden.Count > 0;
            sHidden.Clear();
            return any;
        }

        public static bool IsAnyExportBinPackageHidden()
        {
            return sHidden.Count > 0;
        }

        public static void RefreshExportBin()
        {
            sHidden.RemoveWhere(delegate(string name) { return !sPackages.ContainsKey(name); });
        }
    }
}
