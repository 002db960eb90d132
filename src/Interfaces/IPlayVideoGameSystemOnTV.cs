namespace Sims3.Gameplay.Interfaces
{
    // Marks the definition of an interaction that plays a video game system on a TV.
    public interface IPlayVideoGameSystemOnTV
    {
    }
}
