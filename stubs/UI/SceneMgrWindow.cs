// Stand-in for the engine UI's scene window: the window that shows the 3D world, forwards mouse picks and holds the hand tool.
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI.Hud;

namespace Sims3.UI
{
    public class SceneMgrWindow : Window
    {
        public delegate bool ScenePickEventHandler(WindowBase sender, ref ScenePickArgs args);

        private readonly List<ObjectGuid> mDraggedObjects = new List<ObjectGuid>();
        private ScenePickArgs mPickArgs;
        private ScenePickArgs mPreviousMouseDown;
        private ScenePickArgs mPreviousMouseUp;
        private ScenePickArgs mPreviousMouseMove;

        public event ScenePickEventHandler GameMouseMove;

        public SceneMgrWindow(uint winHandle) : base(winHandle)
        {
        }

        public uint CursorID { get; set; }
        public bool ForwardingEventsToGame { get; private set; }
        public bool ForwardingEventsToUserTools { get; private set; }
        public bool IgnoreMouseFromCamera { get; set; }

        public int DraggedObjectsCount
        {
            get { return mDraggedObjects.Count; }
        }

        public ObjectGuid TopDraggedObject
        {
            get { return mDraggedObjects.Count > 0 ? mDraggedObjects[mDraggedObjects.Count - 1] : ObjectGuid.InvalidObjectGuid; }
        }

        public void StartForwardingEventsToGame()
        {
            ForwardingEventsToGame = true;
            ForwardingEventsToUserTools = false;
        }

        public void StartForwardingEventsToUserTools()
        {
            ForwardingEventsToUserTools = true;
            ForwardingEventsToGame = false;
        }

        public void StopForwardingAllEvents()
        {
            ForwardingEventsToGame = false;
            ForwardingEventsToUserTools = false;
        }

        public ScenePickArgs GetPickArgs()
        {
            return mPickArgs;
        }

        public ScenePickArgs GetPreviousMouseDownPickArgs()
        {
            return mPreviousMouseDown;
        }

        public ScenePickArgs GetPreviousMouseUpPickArgs()
        {
            return mPreviousMouseUp;
        }

        public ScenePickArgs GetPreviousMouseMovePickArgs()
        {
            return mPreviousMouseMove;
        }

        public bool Pick(ScenePickArgs args, bool down)
        {
            mPickArgs = args;
            if (args.mMouseEvent == null)
            {
                mPreviousMouseMove = args;
                return GameMouseMove != null && GameMouseMove(this, ref args);
            }
            if (down)
            {
                mPreviousMouseDown = args;
            }
            else
            {
                mPreviousMouseUp = args;
            }
            return false;
        }

        public bool TryAttachToHandTool(ObjectGuid objectId, bool fromInventory)
        {
            if (objectId == ObjectGuid.InvalidObjectGuid || mDraggedObjects.Contains(objectId))
            {
                return false;
            }
            mDraggedObjects.Add(objectId);
            return true;
        }

        public ObjectGuid ConsumeDraggedObjectsTopObject(bool removeFromWorld)
        {
            ObjectGuid top = TopDraggedObject;
            if (mDraggedObjects.Count > 0)
            {
                mDraggedObjects.RemoveAt(mDraggedObjects.Count - 1);
            }
            return top;
        }

        /// <summary>
        /// The held objects are only taken off the hand tool here, not put into the inventory as
        /// the game's hand tool does. The inventory is checked only for null.
        /// </summary>
        public bool TryAddHandToolObjectsToInventory(IInventory inventory)
        {
            if (inventory == null || mDraggedObjects.Count == 0)
            {
                return false;
            }
            mDraggedObjects.Clear();
            return true;
        }
    }
}
