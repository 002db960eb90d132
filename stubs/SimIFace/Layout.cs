// Stand-in for the engine's Layout: a loaded UI layout resource and the windows it made, by their export ids.
using System;
using System.Collections.Generic;
using Sims3.UI;

namespace Sims3.SimIFace
{
    public class Layout : IDisposable
    {
        private readonly ResourceKey mKey;
        private readonly Dictionary<uint, WindowBase> mWindows = new Dictionary<uint, WindowBase>();
        private bool mShutDown;

        public Layout(ResourceKey key)
        {
            mKey = key;
        }

        public ResourceKey Key
        {
            get { return mKey; }
        }

        public Dictionary<uint, WindowBase> Windows
        {
            get { return mWindows; }
        }

        public bool IsShutDown
        {
            get { return mShutDown; }
        }

        public WindowBase GetWindowByExportID(uint exportId)
        {
            WindowBase window;
            return mWindows.TryGetValue(exportId, out window) ? window : null;
        }

        public WindowBase GetWindowByExportID(int exportId)
        {
            return exportId < 0 ? null : GetWindowByExportID((uint)exportId);
        }

        public void Shutdown()
        {
            mShutDown = true;
        }

        public void Dispose()
        {
            mWindows.Clear();
            mShutDown = true;
        }
    }
}
