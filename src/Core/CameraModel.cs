/*
 * Implements the UI's camera interface by forwarding calls to the static Camera and
 * CameraController APIs, first turning object guids into game objects or positions.
 * Vector3.Invalid serves as a sentinel: GetObjectWorldPosition returns it when no object matches,
 * and both FocusOnGivenPosition overloads skip the camera call when given it, so the two can be
 * chained safely. Each instance holds two pieces of state: the zoom-in suppression flag and the
 * map-view hit data, whose presence alone marks that mode as enabled.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Core
{
    /// <summary>
    /// A model that encapsulate camera operation from UI for the sake of lowering the coupling
    /// between UI and game simulator, which is much more desired when dealing with the scripting level.
    /// </summary>
    public class CameraModel : ICameraModel
    {
        #region Fields
        private bool mZoomInSupressed;
        private IGetHitFromMapViewData mGetHitFromMapViewData=null;
        #endregion

        #region Methods
        public Vector3 GetObjectWorldPosition(ObjectGuid objectGuid)
        {
            Vector3 invalidVec = Vector3.Invalid;
            GameObject obj = GameObject.GetObject(objectGuid);
            return (obj != null) ? obj.DisplayPosition : invalidVec;
        }

        public void FocusOnGivenPosition(Vector3 pos, float lerpTime)
        {
            if (pos != Vector3.Invalid)
            {
                Camera.FocusOnGivenPosition(pos, lerpTime);
            }
        }

        public void FocusOnGivenPosition(Vector3 pos, float zoom, float pitchDegrees, float lerpTime, bool allowZoomIn)
        {
            if (pos != Vector3.Invalid)
            {
                // Duration, zoom and pitch are bundled into one lerp request, and allowZoomIn is
                // passed through unchanged.
                Camera.LerpParams lerpParams = new Camera.LerpParams(lerpTime, zoom, pitchDegrees);
                Camera.FocusOnGivenPosition(pos, lerpParams, allowZoomIn);
            }
        }

        public void FocusOnRabbithole(ObjectGuid rabbitHoleObjectGuid)
        {
            // Whatever the typed lookup returns is handed to the camera without a null check.
            RabbitHole rabbitHole = GameObject.GetObject<RabbitHole>(rabbitHoleObjectGuid);
            Camera.FocusOnRabbitHole(rabbitHole);
        }

        public void ToggleMapView()
        {
            Camera.ToggleMapView();
        }

        public void SetCameraView(CameraView view, bool alsoFocusOnSelectedSim)
        {
            // The third argument is fixed to true, so callers cannot change it.
            Camera.SetView(view, alsoFocusOnSelectedSim, true);
        }

        public void SetMotion(MotionFlags flags, bool bSet)
        {
            Camera.SetMotion(flags, bSet);
        }

        public void SetCameraRotating(bool bSet)
        {
            Camera.SetRotating(bSet);
        }

        public float GetViewZoom(CameraView view)
        {
            // FreeView reads the live zoom from the controller and the other views read stored
            // Camera values, while MapView uses a fixed 350 and any unlisted view gives 0.
            switch (view)
            {
                case CameraView.FreeView:
                    return Sims3.SimIFace.CameraController.GetZoom();
                case CameraView.SimView:
                    return Camera.SimViewZoom;
                case CameraView.LotView:
                    return Camera.LotViewZoom;
                case CameraView.HouseView:
                    return Camera.HouseViewZoom;
                case CameraView.MapView:
                    return 350.0f;
                default:
                    return 0.0f;
            }
        }
        #endregion

        #region Properties
        public bool SuppressZoomIn
        {
            get { return mZoomInSupressed; }
            set { mZoomInSupressed = value; }
        }

        public bool IsGetHitFromMapViewModeEnabled
        {
            get { return (mGetHitFromMapViewData != null); }
        }

        public IGetHitFromMapViewData GetHitFromMapViewModeData
        {
            get { return mGetHitFromMapViewData; }
            // Assigning null turns off get-hit-from-map-view mode.
            set { mGetHitFromMapViewData = value; }
        }

        /// <summary>
        /// Returns true only when the lot for lotId exists, its ObjectId equals lotObjectGuid, it
        /// is a houseboat lot and its houseboat guid is valid. For example, a matching houseboat
        /// lot with an invalid houseboat guid falls through, sets the out value to
        /// InvalidObjectGuid and returns false.
        /// </summary>
        public bool IsMaptagObjectHouseboatLot(ObjectGuid lotObjectGuid, ulong lotId, out ObjectGuid houseboatObjectGuid)
        {
            Lot l = LotManager.GetLot(lotId);
            if (l != null && l.ObjectId == lotObjectGuid && l.IsHouseboatLot())
            {
                ObjectGuid hsbObjGuid = l.GetHouseboatObjectGuid();
                if (hsbObjGuid.IsValid)
                {
                    houseboatObjectGuid = hsbObjGuid;
                    return true;
                }
            }
            houseboatObjectGuid = ObjectGuid.InvalidObjectGuid;
            return false;
        }
        #endregion
    }
}
