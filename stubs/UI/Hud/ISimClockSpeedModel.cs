// Stand-in for the engine UI's clock speed model: the game speed buttons of the HUD.
using Sims3.SimIFace;

namespace Sims3.UI.Hud
{
    public interface ISimClockSpeedModel
    {
        Gameflow.GameSpeed CurrentGameSpeed { get; set; }
        bool GameSpeedLocked { get; }
        void LockGameSpeed(Gameflow.GameSpeed speed);
        void UnlockGameSpeed();
        void JustUnlockGameSpeed();
    }
}
