/*
 * A window whose button with child ID 1 queues a SaveTask with the simulator when clicked. The
 * task's Simulate darkens the background, saves the world through LoadSaveManager, then restores
 * the background. It finally destroys its own simulator object. SaveTask keeps no state beyond the
 * ObjectId it uses to remove itself.
 */
using System;
using Sims3.UI;
using Sims3.SimIFace;

namespace Sims3.Gameplay.UI
{
    public class WorldBuilderSave : Window
    {
        private class SaveTask : ITask, IDisposable
        {
            private ObjectGuid mObjectId;

            public ObjectGuid ObjectId
            {
                get
                {
                    return mObjectId;
                }
                set
                {
                    mObjectId = value;
                }
            }

            public string ClassName
            {
                get
                {
                    Type type = GetType();
                    // For this nested class this yields "Sims3.Gameplay.UI.SaveTask", because Name
                    // leaves out the enclosing type.
                    return type.Namespace + "." + type.Name;
                }
            }

            public void Simulate()
            {
                try
                {
                    UIManager.DarkenBackground(true);
                    LoadSaveManager.SaveWorld();
                    UIManager.DarkenBackground(false);
                }
                finally
                {
                    // Placed in finally so the task object is destroyed even if saving throws.
                    Simulator.DestroyObject(ObjectId);
                }
            }

            public void Stop()
            {
            }

            public void Dispose()
            {
            }

            public ScriptExecuteType ExecuteType { get { return ScriptExecuteType.Universe; } }
        }

        private Button mSaveButton;

        public WorldBuilderSave(uint winHandle)
        : base(winHandle)
        {
        }

        public override void Init()
        {
            mSaveButton = GetChildByID(0x01, false) as Button;
            mSaveButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSaveButtonClick);
        }

        private void OnSaveButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Simulator.AddObject(new SaveTask());
            // Flags the click event as handled once the save task has been queued.
            eventArgs.Handled = true;
        }
    }
}
