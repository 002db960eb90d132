// Stand-in for the engine UI's edit-town panel: loaded while the town editor is open; it asks before leaving a filled clipboard.
namespace Sims3.UI.GameEntry
{
    public class EditTownController
    {
        private static EditTownController sInstance;

        public static bool EditTownEnabled = true;
        public static int ClipboardCount;

        public static EditTownController Instance
        {
            get { return sInstance; }
        }

        public uint LastTrigger { get; private set; }

        // The bin panel the screen shows, from the gameplay's bin model.
        public IBinModel Bin { get; private set; }

        public static void Load()
        {
            sInstance = new EditTownController();
            sInstance.Bin = Responder.Instance.BinModel;
            Responder.Instance.EditTownModel.Initialize();
        }

        public static void Unload()
        {
            if (sInstance != null)
            {
                Responder.Instance.EditTownModel.Shutdown();
            }
            sInstance = null;
        }

        // In the neighborhood ploppables mode only objects that the catalog offers may be picked up.
        public static bool CanPickupObjectInNeighborhoodPloppablesMode(Sims3.SimIFace.BuildBuy.BuildBuyProduct product)
        {
            return product != null && product.ShowInCatalog;
        }

        public static bool PromptForNonEmptyClipboard()
        {
            return ClipboardCount == 0 || AcceptCancelDialog.Show(string.Empty);
        }

        public bool OnTriggerDown(UITriggerEventArgs eventArgs)
        {
            LastTrigger = eventArgs.TriggerCode;
            return false;
        }
    }
}
