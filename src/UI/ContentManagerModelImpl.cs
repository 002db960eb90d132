/*
 * Exposes the engine's static ContentManager to the UI as a single lazily created object,
 * forwarding every content call unchanged and returning its results as is. Enter initializes the
 * manager, and Exit shuts it down before asking the game to quit. Package ids, filenames and
 * package enable data are each read through a First/Next method pair.
 */
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.UI
{
    public class ContentManagerModelImpl : IContentManagerModel, IContentManager
    {
        /// <summary>
        /// Private, so the Instance property is the only way to get an object.
        /// </summary>
        private ContentManagerModelImpl()
        {
        }

        /// <summary>
        /// Built on first access and then reused for every later call.
        /// </summary>
        public static ContentManagerModelImpl Instance
        {
            get
            {
                if (sInstance == null)
                {
                    sInstance = new ContentManagerModelImpl();
                }
                return sInstance;
            }
        }

        /// <summary>
        /// Always reports success; Init's outcome is not checked.
        /// </summary>
        public bool Enter()
        {
            this.Init();
            return true;
        }

        /// <summary>
        /// Shutdown runs before the quit transition is requested.
        /// </summary>
        public void Exit()
        {
            this.Shutdown();
            GameStates.TransitionToGameStateQuit();
        }

        public void Init()
        {
            ContentManager.Init();
        }

        public void Shutdown()
        {
            ContentManager.Shutdown();
        }

        public uint InstallContent(string filename)
        {
            return ContentManager.InstallContent(filename);
        }

        public uint UnInstallContent(PackageId packageId)
        {
            return ContentManager.UnInstallContent(packageId);
        }

        public bool GetFirstPackageId(ref PackageId packageId)
        {
            return ContentManager.GetFirstPackageId(ref packageId);
        }

        public bool GetNextPackageId(ref PackageId packageId)
        {
            return ContentManager.GetNextPackageId(ref packageId);
        }

        public string GetFirstFilename()
        {
            return ContentManager.GetFirstFilename();
        }

        public string GetNextFilename()
        {
            return ContentManager.GetNextFilename();
        }

        public bool GetFirstPackageEnableData(ref PackageEnableData data)
        {
            return ContentManager.GetFirstPackageEnableData(ref data);
        }

        public bool GetNextPackageEnableData(ref PackageEnableData data)
        {
            return ContentManager.GetNextPackageEnableData(ref data);
        }

        /// <summary>
        /// Holds the single instance; stays null until Instance is first read.
        /// </summary>
        private static ContentManagerModelImpl sInstance;
    }
}
