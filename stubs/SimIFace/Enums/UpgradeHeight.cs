// Stand-in for the engine's UpgradeHeight: the build-height parameter that animation state machines take.
namespace Sims3.SimIFace.Enums
{
    public enum UpgradeHeight
    {
        Normal = 0,
        Low = 1
    }
}
