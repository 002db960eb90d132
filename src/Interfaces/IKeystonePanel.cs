using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    /// <summary>
    /// The Interface for Keystone panels.
    /// </summary>
    [Persistable]
    public interface IKeystonePanel
    {
        /// <summary>
        /// Gets the name of the Keystone.
        /// </summary>
        string Name
        {
            // Name shown for the keystone.
            get;
        }
    }
}
