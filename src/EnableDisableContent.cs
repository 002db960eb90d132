/*
 * Walks every package-enable record the content manager reports, from the first until the
 * next-record query returns false, and applies each record's enabled flag to its package.
 */
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay
{
    public class EnableDisableContent
    {
        public void StartOperation()
        {
            PackageEnableData data = new PackageEnableData();
            if (ContentManager.GetFirstPackageEnableData(ref data))
            {
                do
                {
                    ModifyContent(data);
                    // A new record is passed by ref to each next-record query, so every query
                    // fills an empty value.
                    data = new PackageEnableData();
                }
                while (ContentManager.GetNextPackageEnableData(ref data));
            }
        }

        private void ModifyContent(PackageEnableData data)
        {
            DownloadContent.SetPackageEnabled(data.packageId, data.enabled);
        }
    }
}
