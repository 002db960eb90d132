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

        public static string[] GetPackageNames()
        {
            List<string> names = new List<string>();
            foreach (string name in sPackages.Keys)
            {
                if (!sHidden.Contains(name))
                {
                    names.Add(name);
                }
            }
            return names.ToArray();
        }

        public static string GetPackageInfo(string name)
        {
            return sPackages.ContainsKey(name) ? name : null;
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
