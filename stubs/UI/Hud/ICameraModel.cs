// Stand-in for the engine UI's camera model: camera views and the map-view pick mode.
namespace Sims3.UI.Hud
{
    public interface ICameraModel
    {
        bool IsGetHitFromMapViewModeEnabled { get; }
        IGetHitFromMapViewData GetHitFromMapViewModeData { get; set; }
        void SetCameraView(CameraView view, bool alsoFocusOnSelectedSim);
    }
}
