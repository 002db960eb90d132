namespace Sims3.Gameplay.Interfaces
{
    // Marks an interaction that plays a musical instrument.
    public interface IPlayInstrumentInteraction
    {
    }
}
