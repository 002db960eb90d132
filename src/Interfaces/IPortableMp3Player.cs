using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    /// <summary>
    /// Interface used for FinalMixxSystem.PortableMp3Track
    /// </summary>
    public interface IPortableMp3Player
    {
        /// <summary>
        /// Controls for a portable music track.
        /// </summary>
        void MutePlayer();

        void SetVolume();

        void StopMusic();
    }
}
