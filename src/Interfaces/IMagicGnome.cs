/*
 * Declares a magic-gnome contract, extending IAmGnome, with settable angry and destroy-on-grab
 * flags, pose changes by model name, and setters for a refund amount and a tns string.
 */
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IMagicGnome : IAmGnome, IGameObject, IScriptObject
    {
        bool IsAngry
        {
            get;
            set;
        }

        bool DestroyOnGrab
        {
            get;
            set;
        }

        void ChangePose(string poseModelName);

        void SetRefund(int refund);

        void SetTns(string tns);
    }
}
