// Stand-in for the engine's CAS utilities handle that the gameplay finds in its app domain: gives colour info data by key.
using Sims3.SimIFace;

namespace Sims3.Metadata
{
    public interface ICASUtils
    {
        byte[] GetColorInfoBytes(ResourceKey key);
    }
}
