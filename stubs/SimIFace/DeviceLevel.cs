// Stand-in for the engine's DeviceLevel: the quality levels of the device options (e.g. DeviceConfig option "SimQuality").
namespace Sims3.SimIFace
{
    public enum DeviceLevel : uint
    {
        Low = 0u,
        Medium = 1u,
        High = 2u,
        Ultra = 3u
    }
}
