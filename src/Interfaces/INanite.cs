/*
 * Declares a contract whose single method returns a nanite's InsectRarity.
 */
using Sims3.Gameplay.Objects.Insect;

namespace Sims3.Gameplay.Interfaces
{
    public interface INanite
    {
        InsectRarity GetRarity();
    }
}
