// Stand-in for the engine UI's map-view pick receiver: told what the player clicked in map view.
using Sims3.SimIFace;

namespace Sims3.UI.Hud
{
    public interface IGetHitFromMapViewData
    {
        void OnHitFromMapView(GameObjectHit hit);
    }
}
