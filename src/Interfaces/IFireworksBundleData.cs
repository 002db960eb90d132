namespace Sims3.Gameplay.Interfaces
{
    // Marks the custom data of a store item that is a fireworks bundle; the store offers them only in summer when seasons are on.
    public interface IFireworksBundleData
    {
    }
}
