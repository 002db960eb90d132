using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Utilities
{
    // A captured picture (photo, painting, memory): the image resource, its size in pixels, the
    // frame size and painting style chosen, and what can be seen in it. GetObjectScreenCoverageData
    // works out what is seen from the camera: the frame looks at the camera target, its width in
    // world units grows with the camera zoom and the frame size, and each object inside it is
    // seen with a coverage that falls from 1 at the centre to 0 at the frame's edge.
    public class ScreenGrab
    {
        // World units the frame spans per unit of camera zoom at frame size 1; each larger frame
        // size widens the view by kFrameSizeWidening.
        public static float kViewWidthPerZoom = 1.0f;
        public static float kFrameSizeWidening = 0.25f;
        public static float kMinViewWidth = 2.0f;
        // Objects covering less than this share of the frame do not count as seen.
        public static float kMinCoverage = 0.01f;

        private ResourceKey mKey;
        private uint mWidth;
        private uint mHeight;
        private uint mFrame;
        private PaintingStyle mStyle;

        public List<ScreenGrabEntity> VisibleObjects = new List<ScreenGrabEntity>();
        public List<ScreenGrabEntity> VisibleEffects = new List<ScreenGrabEntity>();

        public ScreenGrab(ResourceKey key, uint width, uint height, uint frame, PaintingStyle style)
        {
            mKey = key;
            mWidth = width;
            mHeight = height;
            mFrame = frame;
            mStyle = style;
        }

        public ResourceKey Key
        {
            get { return mKey; }
        }

        public uint Width
        {
            get { return mWidth; }
        }

        public uint Height
        {
            get { return mHeight; }
        }

        public uint Frame
        {
            get { return mFrame; }
        }

        public PaintingStyle Style
        {
            get { return mStyle; }
        }

        // Fills VisibleObjects with the objects inside the frame, most covered first. Visual
        // effects are not tracked by the stand-in camera, so VisibleEffects is left empty.
        public void GetObjectScreenCoverageData()
        {
            VisibleObjects = new List<ScreenGrabEntity>();
            VisibleEffects = new List<ScreenGrabEntity>();

            Vector3 target = CameraController.GetTarget();
            float zoom = Math.Max(CameraController.GetZoom(), 0f);
            float viewWidth = Math.Max(kMinViewWidth, zoom * kViewWidthPerZoom * (1f + kFrameSizeWidening * Math.Max(0f, (float)mFrame - 1f)));
            float halfWidth = viewWidth * 0.5f;
            float aspect = (mWidth > 0u) ? ((float)mHeight / (float)mWidth) : 0.75f;
            float halfHeight = halfWidth * aspect;
            float pixelWidth = (mWidth > 0u) ? mWidth : 1024f;
            float pixelHeight = (mHeight > 0u) ? mHeight : 768f;

            GameObject[] candidates = Queries.GetObjects<GameObject>(target, halfWidth);
            foreach (GameObject obj in candidates)
            {
                if (obj == null || obj.HasBeenDestroyed || obj.InInventory)
                {
                    continue;
                }
                Vector3 offset = obj.Position - target;
                if (Math.Abs(offset.x) > halfWidth || Math.Abs(offset.z) > halfHeight)
                {
                    continue;
                }
                float distance = (float)Math.Sqrt(offset.x * offset.x + offset.z * offset.z);
                float coverage = 1f - Math.Min(1f, distance / halfWidth);
                if (coverage < kMinCoverage)
                {
                    continue;
                }
                Vector2 screen = new Vector2(pixelWidth * 0.5f + offset.x / halfWidth * pixelWidth * 0.5f,
                                             pixelHeight * 0.5f - offset.z / halfHeight * pixelHeight * 0.5f);
                VisibleObjects.Add(new ScreenGrabEntity(obj.ObjectId, coverage, screen, ScreenGrabEntityType.GameObject));
            }
            VisibleObjects.Sort(delegate(ScreenGrabEntity a, ScreenGrabEntity b) { return b.mCoverage.CompareTo(a.mCoverage); });
        }
    }
}
