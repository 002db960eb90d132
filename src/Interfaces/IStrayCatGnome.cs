/*
 * Empty interface deriving from IStrayGnome, adding no members of its own.
 */
namespace Sims3.Gameplay.Interfaces
{
    public interface IStrayCatGnome : IStrayGnome
    {
    }
}
