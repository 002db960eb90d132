namespace Sims3.Gameplay.Interfaces
{
    // Marks the interaction that puts a led horse into a box stall.
    public interface IPutLedHorseInBoxStallInteraction
    {
    }
}
