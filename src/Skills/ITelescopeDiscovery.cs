/*
 * Persistable discovery description: five read-only strings, plus Export and Import against
 * property streams, each returning a bool.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Skills
{
    [Persistable]
    public interface ITelescopeDiscovery
    {
        string DiscoveryName { get; }
        string DiscoveryTypeName { get; }
        string Image { get; }
        string CustomText { get; }
        string TalkAboutObjectString { get; }
        bool Export(IPropertyStreamWriter writer);
        bool Import(IPropertyStreamReader reader);
    }
}
