// Stand-in for the engine UI's preparation kinds of the HUD.
namespace Sims3.UI.Hud
{
    public enum PrepareType
    {
        kPrepUsingObject,
        kPrepSimProm,
        kPrepSimBuilder,
        kPrepServoBotArena,
        kPrepSelfPhoto,
        kPrepSculpture,
        kPrepPhotoBooth,
        kPrepLot,
        kPrepHousehold
    }
}
