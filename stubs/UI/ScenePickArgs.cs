// Stand-in for the engine UI's scene pick: what the mouse hit in the 3D scene.
using Sims3.SimIFace;

namespace Sims3.UI
{
    public struct ScenePickArgs
    {
        public ScenePickObjectType mObjectType;
        public ulong mObjectId;
        public Vector3 mWorldPos;
        public Vector3 mDisplayPos;
        public float mX;
        public float mY;
        public UIMouseEventArgs mMouseEvent;

        public GameObjectHit AsGameObjectHit()
        {
            if (mObjectType == ScenePickObjectType.kNone)
            {
                return GameObjectHit.NoHit;
            }
            GameObjectHit hit = new GameObjectHit(mObjectType == ScenePickObjectType.kGameObject ? GameObjectHitType.Object : GameObjectHitType.Terrain);
            hit.mId = mObjectId;
            hit.mPoint = mWorldPos;
            return hit;
        }
    }
}
