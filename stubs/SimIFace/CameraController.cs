// Stand-in for the engine's CameraController: the camera's state (position, target, zoom, pitch, yaw, mode, what it follows or is tethered to) as the gameplay asks for it, and the events the camera raises. Nothing is drawn; lerps and fly-throughs finish at once.
using System;
using System.Collections.Generic;

namespace Sims3.SimIFace
{
    public enum CameraControllerType
    {
        Normal,
        ObjectViewer,
        VideoRecorder
    }

    public static class CameraController
    {
        public class CameraFollowEnabledEventArgs : EventArgs
        {
            public ObjectGuid ObjectId;
            public bool Enabled;

            public CameraFollowEnabledEventArgs(ObjectGuid objectId, bool enabled)
            {
                ObjectId = objectId;
                Enabled = enabled;
            }
        }

        public const float kKeepCurrent = -100f;

        public static event Action<bool> OnCameraMapViewEnabledCallback;
        public static event Action<uint> OnCameraFlyThroughFinishedCallback;
        public static event EventHandler OnCameraFollowEnabledCallback;

        private static Vector3 sPosition = new Vector3(0f, 20f, -20f);
        private static Vector3 sTarget = Vector3.Zero;
        private static float sZoom = 20f;
        private static float sPitch = 45f;
        private static float sYaw;
        private static float sMinZoom = 2f;
        private static float sMaxZoom = 120f;
        private static bool sMapView;
        private static bool sMapViewAllowed = true;
        private static CameraControllerType sType = CameraControllerType.Normal;
        private static ulong sFollowedObject;
        private static ObjectGuid sLockedObject;
        private static ulong sTetheredLot;
        private static ObjectGuid sTetheredObject;
        private static ulong sFocusedLot;
        private static bool sTutorialMode;
        private static bool sGameEntryMode;
        private static bool sOnStairs;
        private static bool sRotating;
        private static bool sNHoodPlop;
        private static uint sMotionFlags;
        private static float sShakeIntensity;
        private static ObjectGuid sPhotographCapturer;
        private static uint sCustomFlyThrough = uint.MaxValue;
        private static readonly Dictionary<uint, float[]> sTuning = new Dictionary<uint, float[]>();

        public static bool IsMapViewModeEnabled()
        {
            return sMapView;
        }

        public static void EnableMapViewMode()
        {
            SetMapView(true);
        }

        public static void DisableMapViewMode()
        {
            SetMapView(false);
        }

        // Leaves map view and settles the camera at the given zoom and pitch, keeping its yaw.
        public static void DisableMapViewMode(float zoom, float pitch)
        {
            SetMapView(false);
            Apply(zoom, pitch, sYaw);
        }

        public static void EnableCameraMapView(bool enable)
        {
            sMapViewAllowed = enable;
            if (!enable)
            {
                SetMapView(false);
            }
        }

        public static Vector3 GetPosition()
        {
            return sPosition;
        }

        public static Vector3 GetTarget()
        {
            return sTarget;
        }

        public static Vector3 GetLODInterestPosition()
        {
            return sTarget;
        }

        public static float GetZoom()
        {
            return sZoom;
        }

        public static float GetPitchDegrees()
        {
            return sPitch;
        }

        public static float GetYawDegrees()
        {
            return sYaw;
        }

        public static void GetRegularZoomLimits(out float min, out float max)
        {
            min = sMinZoom;
            max = sMaxZoom;
        }

        public static void SetPositionAndTarget(Vector3 position, Vector3 target)
        {
            sPosition = position;
            sTarget = target;
            sZoom = (position - target).Length();
        }

        public static void RequestLerpToTarget(Vector3 target, float time, bool keepOffset)
        {
            Vector3 offset = sPosition - sTarget;
            sTarget = target;
            sPosition = keepOffset ? target + offset : target;
        }

        public static void RequestLerpToZoomAndRotation(float zoom, float pitch, float yaw, float time)
        {
            Apply(zoom, pitch, yaw);
        }

        public static void FocusOnLot(ulong lotId, float zoom, float pitch, float time)
        {
            sFocusedLot = lotId;
            Vector3 center = World.LotGetPtInside(lotId);
            if (center != Vector3.Invalid)
            {
                sTarget = center;
            }
            Apply(zoom, pitch, kKeepCurrent);
        }

        public static void FocusOnLotForBuildBuy(ulong lotId, float zoom, float pitch, float time, float boundaryTolerance)
        {
            FocusOnLot(lotId, zoom, pitch, time);
        }

        public static void Lock(ObjectGuid obj, Vector3 offset, float zoom, float pitch, float yaw, float time)
        {
            sLockedObject = obj;
            Vector3 position = Objects.GetPosition(obj);
            if (position != Vector3.Invalid)
            {
                sTarget = position + offset;
            }
            Apply(zoom, pitch, yaw);
        }

        public static void Unlock()
        {
            sLockedObject = ObjectGuid.InvalidObjectGuid;
        }

        public static void EnableObjectFollow(ulong objectId, Vector3 offset)
        {
            sFollowedObject = objectId;
            Vector3 position = Objects.GetPosition(new ObjectGuid(objectId));
            if (position != Vector3.Invalid)
            {
                RequestLerpToTarget(position + offset, 0f, true);
            }
            RaiseFollow(new ObjectGuid(objectId), true);
        }

        public static void DisableObjectFollow()
        {
            ulong followed = sFollowedObject;
            sFollowedObject = 0uL;
            if (followed != 0uL)
            {
                RaiseFollow(new ObjectGuid(followed), false);
            }
        }

        private static void RaiseFollow(ObjectGuid obj, bool enabled)
        {
            if (OnCameraFollowEnabledCallback != null)
            {
                OnCameraFollowEnabledCallback(null, new CameraFollowEnabledEventArgs(obj, enabled));
            }
        }

        public static void EnableHouseboatFollow(ulong lotId)
        {
            sTetheredLot = lotId;
        }

        public static void TetherToLot(ulong lotId)
        {
            TetherToLot(lotId, false);
        }

        // With focusPreference the lot also becomes the lot the camera is biased toward.
        public static void TetherToLot(ulong lotId, bool focusPreference)
        {
            sTetheredLot = lotId;
            sTetheredObject = ObjectGuid.InvalidObjectGuid;
            if (focusPreference)
            {
                sFocusedLot = lotId;
            }
        }

        public static void TetherToObject(ObjectGuid obj)
        {
            sTetheredObject = obj;
            sTetheredLot = 0uL;
        }

        public static void Untether()
        {
            sTetheredLot = 0uL;
            sTetheredObject = ObjectGuid.InvalidObjectGuid;
        }

        public static float GetDistanceFromTargetToObject(ObjectGuid obj)
        {
            Vector3 position = Objects.GetPosition(obj);
            return position == Vector3.Invalid ? float.MaxValue : (position - sTarget).Length();
        }

        // Answers whether the camera took the controller type: only a known type is taken.
        public static bool SetControllerType(CameraControllerType type)
        {
            if (!Enum.IsDefined(typeof(CameraControllerType), type))
            {
                return false;
            }
            sType = type;
            return true;
        }

        public static CameraControllerType GetControllerType()
        {
            return sType;
        }

        public static void ActivatePhotographMode(ObjectGuid capturer, bool activate)
        {
            ActivatePhotographMode(capturer, activate, sMinZoom, sMaxZoom, 0u);
        }

        public static void ActivatePhotographMode(ObjectGuid capturer, bool activate, float minZoom, float maxZoom, uint quality)
        {
            sPhotographCapturer = activate ? capturer : ObjectGuid.InvalidObjectGuid;
            if (activate)
            {
                sMinZoom = minZoom;
                sMaxZoom = maxZoom;
            }
        }

        public const float kDefaultShakeIntensity = 1f;
        public const float kDefaultShakeDuration = 1f;

        public static void Shake()
        {
            Shake(kDefaultShakeIntensity, kDefaultShakeDuration);
        }

        /// <summary>
        /// Here the duration is dropped and only the intensity is stored, so nothing shakes, while
        /// the game's camera shakes for the given time.
        /// </summary>
        public static void Shake(float intensity, float duration)
        {
            sShakeIntensity = intensity;
        }

        public static void SetTutorialMode(bool enable)
        {
            sTutorialMode = enable;
        }

        public static void SetGameEntryMode(bool enable)
        {
            sGameEntryMode = enable;
        }

        public static void SetOnStairs(bool onStairs)
        {
            sOnStairs = onStairs;
        }

        public static void SetRotating(bool rotating)
        {
            sRotating = rotating;
        }

        public static void EnableNHoodPlopMode()
        {
            sNHoodPlop = true;
        }

        public static void DisableNHoodPlopMode()
        {
            sNHoodPlop = false;
        }

        public static void SetMotion(uint flags, bool set)
        {
            sMotionFlags = set ? sMotionFlags | flags : sMotionFlags & ~flags;
        }

        public static void LoadTuning(uint type, float[] args, bool useConstantHeight)
        {
            sTuning[type] = args;
        }

        public static uint GetCustomFlyThroughIndex()
        {
            return sCustomFlyThrough;
        }

        // A fly-through has no frames to show here, so it is finished as soon as it starts.
        public static void StartFlyThrough(uint pathIndex, bool loop)
        {
            if (OnCameraFlyThroughFinishedCallback != null)
            {
                OnCameraFlyThroughFinishedCallback(pathIndex);
            }
        }

        public static void RegisterAllCallbacks()
        {
            sMapView = false;
            sType = CameraControllerType.Normal;
        }

        private static void SetMapView(bool enable)
        {
            if (enable && !sMapViewAllowed)
            {
                return;
            }
            if (sMapView != enable)
            {
                sMapView = enable;
                if (OnCameraMapViewEnabledCallback != null)
                {
                    OnCameraMapViewEnabledCallback(enable);
                }
            }
        }

        // Places the camera on the sphere round the target given by zoom (distance), pitch and yaw; kKeepCurrent keeps a value.
        private static void Apply(float zoom, float pitch, float yaw)
        {
            if (zoom != kKeepCurrent)
            {
                sZoom = MathUtils.Clamp(zoom, sMinZoom, sMaxZoom);
            }
            if (pitch != kKeepCurrent)
            {
                sPitch = pitch;
            }
            if (yaw != kKeepCurrent)
            {
                sYaw = yaw;
            }
            float p = MathUtils.Degree2Radian(sPitch);
            float y = MathUtils.Degree2Radian(sYaw);
            Vector3 offset = new Vector3((float)(Math.Cos(p) * Math.Sin(y)), (float)Math.Sin(p), (float)(-Math.Cos(p) * Math.Cos(y)));
            sPosition = sTarget + offset * sZoom;
        }
    }
}
