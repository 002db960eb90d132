// Stand-in for the engine's PackageEnableData: one installed content package and whether it is enabled.
namespace Sims3.SimIFace.CustomContent
{
    public struct PackageEnableData
    {
        public ulong packageId;
        public string packageName;
        public bool enabled;
    }
}
