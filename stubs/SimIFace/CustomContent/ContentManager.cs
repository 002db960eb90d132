// Stand-in for the engine's ContentManager and PackageId: the installed content packages, kept in memory (install, uninstall, walk the ids, file names and enable data).
using System.Collections.Generic;
using System.IO;

namespace Sims3.SimIFace.CustomContent
{
    public struct PackageId
    {
        public ulong mValue;

        public PackageId(ulong value)
        {
            mValue = value;
        }
    }

    public static class ContentManager
    {
        public const uint kSuccess = 0u;
        public const uint kFailed = 1u;

        private static List<PackageEnableData> sPackages;
        private static List<string> sFilenames;
        private static ulong sNextId = 1uL;
        private static int sIdCursor;
        private static int sFileCursor;
        private static int sDataCursor;

        public static void Init()
        {
            if (sPackages == null)
            {
                sPackages = new List<PackageEnableData>();
                sFilenames = new List<string>();
            }
        }

        public static void Shutdown()
        {
            sPackages = null;
            sFilenames = null;
        }

        public static uint InstallContent(string filename)
        {
            Init();
            if (string.IsNullOrEmpty(filename) || sFilenames.Contains(filename))
            {
                return kFailed;
            }
            PackageEnableData data = new PackageEnableData();
            data.packageId = sNextId++;
            data.packageName = Path.GetFileNameWithoutExtension(filename);
            data.enabled = true;
            sPackages.Add(data);
            sFilenames.Add(filename);
            return kSuccess;
        }

        public static uint UnInstallContent(PackageId packageId)
        {
            Init();
            for (int i = 0; i < sPackages.Count; i++)
            {
                if (sPackages[i].packageId == packageId.mValue)
                {
                    sPackages.RemoveAt(i);
                    sFilenames.RemoveAt(i);
                    return kSuccess;
                }
            }
            return kFailed;
        }

        public static bool GetFirstPackageId(ref PackageId packageId)
        {
            sIdCursor = 0;
            return GetNextPackageId(ref packageId);
        }

        public static bool GetNextPackageId(ref PackageId packageId)
        {
            Init();
            if (sIdCursor >= sPackages.Count)
            {
                return false;
            }
            packageId = new PackageId(sPackages[sIdCursor++].packageId);
            return true;
        }

        public static string GetFirstFilename()
        {
            sFileCursor = 0;
            return GetNextFilename();
        }

        // Null once every file name has been handed out.
        public static string GetNextFilename()
        {
            Init();
            return sFileCursor < sFilenames.Count ? sFilenames[sFileCursor++] : null;
        }

        public static bool GetFirstPackageEnableData(ref PackageEnableData data)
        {
            sDataCursor = 0;
            return GetNextPackageEnableData(ref data);
        }

        public static bool GetNextPackageEnableData(ref PackageEnableData data)
        {
            Init();
            if (sDataCursor >= sPackages.Count)
            {
                return false;
            }
            data = sPackages[sDataCursor++];
            return true;
        }
    }
}
