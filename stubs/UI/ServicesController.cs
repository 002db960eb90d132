// Stand-in for the engine UI's services menu of the phone; with no player at the screen it opens and closes with nothing requested.
using Sims3.SimIFace;

namespace Sims3.UI
{
    public static class ServicesController
    {
        public static ObjectGuid LastSim { get; private set; } = ObjectGuid.InvalidObjectGuid;

        public static bool Show(ObjectGuid simGuid)
        {
            LastSim = simGuid;
            return ModalDialog.EnableModalDialogs;
        }
    }
}
