// Stand-in for the engine's AudioProperties: the properties of a playing sound that Audio.SetSoundProperty sets.
namespace Sims3.SimIFace
{
    public enum AudioProperties : uint
    {
        Volume = 0u
    }
}
