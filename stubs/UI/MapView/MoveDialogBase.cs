// Stand-in for the engine UI's household move dialog; only its answers are used by the gameplay.
namespace Sims3.UI.MapView
{
    public static class MoveDialogBase
    {
        public enum Result
        {
            CANCEL,
            STAY_PUT,
            SWITCH_HOME,
            SWITCH_LOT,
            ACQUIRE_LOT,
            APARTMENT,
            HOUSEBOAT
        }
    }
}
