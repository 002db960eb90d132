// Stand-in for the engine UI's camera views the player can switch between.
namespace Sims3.UI
{
    public enum CameraView
    {
        None,
        GameEntryPlayFlowView,
        Orbit,
        Subject,
        MapView,
        LiveDefault,
        MapViewMode,
        System_AboveLotView,
        SimView,
        HouseView,
        GameEntryPlayFlowZoomView,
        SimViewMode,
        SimCam,
        NearSelectedSim,
        NHoodPlopMode,
        Map,
        LotViewMode,
        LotView,
        HouseViewMode,
        FreeView,
        Far,
        AboveFar
    }
}
