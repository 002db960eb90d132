// Stand-in for the engine UI's full-screen apps and pickers opened from the gameplay (phone apps, shops, CAS-like editors).
// Each keeps what it was opened with; with no player at the screen each ends at once, cancelled.
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI.CAS;

namespace Sims3.UI
{
    public class AppDialog : ModalDialog
    {
        public readonly ObjectGuid Actor;

        public AppDialog(string layoutName, ObjectGuid actor)
            : base(layoutName, 1, true, PauseMode.PauseSimulator, null)
        {
            Actor = actor;
            OkayID = 1;
            CancelID = 2;
        }

        public bool Accepted { get; private set; }

        protected override bool OnEnd(uint endID)
        {
            Accepted = endID == OkayID;
            return true;
        }

        public static bool Run(AppDialog dialog)
        {
            if (!EnableModalDialogs)
            {
                return false;
            }
            dialog.StartModal();
            return dialog.Accepted;
        }
    }

    public class SimFinderAppDialog : AppDialog
    {
        public SimFinderAppDialog(ObjectGuid actor) : base("SimFinderApp", actor) { }

        public static void Show(ObjectGuid actor) { Run(new SimFinderAppDialog(actor)); }
    }

    public class TransmorgrifierAppDialog : AppDialog
    {
        public TransmorgrifierAppDialog(ObjectGuid actor) : base("TransmorgrifierApp", actor) { }

        public static bool Show(ObjectGuid actor) { return Run(new TransmorgrifierAppDialog(actor)); }
    }

    public class BlogAppDialog : AppDialog
    {
        public BlogAppDialog(ObjectGuid actor) : base("BlogApp", actor) { }

        public static void Show(ObjectGuid actor) { Run(new BlogAppDialog(actor)); }
    }

    public class CustomizeBabyDNAUI : AppDialog
    {
        public readonly ulong SimDescriptionId;
        public readonly bool IsCustomizing;

        public CustomizeBabyDNAUI(ulong simDescriptionId, bool isCustomizing)
            : base("CustomizeBabyDNA", ObjectGuid.InvalidObjectGuid)
        {
            SimDescriptionId = simDescriptionId;
            IsCustomizing = isCustomizing;
        }

        public static bool Show(ulong simDescriptionId, bool isCustomizing) { return Run(new CustomizeBabyDNAUI(simDescriptionId, isCustomizing)); }
    }

    public class ChangeHouseboatDialog : AppDialog
    {
        public HouseboatSize Size { get; set; }

        public ChangeHouseboatDialog(HouseboatSize size) : base("ChangeHouseboat", ObjectGuid.InvalidObjectGuid)
        {
            Size = size;
        }

        public static bool Show(bool isUpgrade, ref HouseboatSize size, bool showCost)
        {
            ChangeHouseboatDialog dialog = new ChangeHouseboatDialog(size);
            if (!Run(dialog))
            {
                return false;
            }
            size = dialog.Size;
            return true;
        }
    }

    public class AdventureRewardsShopDialog : AppDialog
    {
        public AdventureRewardsShopDialog() : base("AdventureRewardsShop", ObjectGuid.InvalidObjectGuid) { }

        public static void Show() { Run(new AdventureRewardsShopDialog()); }
    }

    public static class ShoppingController
    {
        public static Dictionary<string, List<IShoppingUIItem>> Items { get; private set; }
        public static List<IShoppingUIRecipe> Recipes { get; private set; }
        public static List<IShopItem> Cart { get; private set; }
        public static IShopItem Coupon { get; private set; }
        public static string CustomerName { get; private set; }
        public static ObjectGuid Customer { get; private set; }
        public static bool SortedByDefault { get; private set; }
        public static bool Loaded { get; private set; }
        public static bool Visible { get; private set; }

        public static void Load(Dictionary<string, List<IShoppingUIItem>> items, List<IShoppingUIRecipe> recipes, List<IShopItem> cart, IShopItem coupon, string customerName, ObjectGuid customer, bool sortedByDefault)
        {
            Items = items;
            Recipes = recipes;
            Cart = cart ?? new List<IShopItem>();
            Coupon = coupon;
            CustomerName = customerName;
            Customer = customer;
            SortedByDefault = sortedByDefault;
            Loaded = true;
        }

        public static void Show() { Visible = Loaded; }

        public static void Hide() { Visible = false; }

        public static void Unload()
        {
            Visible = false;
            Loaded = false;
            Items = null;
            Recipes = null;
            Cart = null;
            Coupon = null;
        }
    }

    public static class TooltipManager
    {
        public const float TOOLTIP_DEFAULT_START_TIME = 0.5f;
        public const float TOOLTIP_DEFAULT_TIMEOUT_TIME = 10f;
        public const float TOOLTIP_DEFAULT_TRANSITION_TIME = 0.2f;
    }

    public static class MapTagWin
    {
        public static bool LayoutLoaded { get; private set; }

        public static void LoadMapTagLayout() { LayoutLoaded = true; }
    }

    public static class RealEstateDialog
    {
        public static bool InCAS { get; private set; }

        public static void SwitchToCAS() { InCAS = true; }

        public static void SwitchFromCAS() { InCAS = false; }
    }

    // The "connected" (online) notices: each keeps the ids it was raised for.
    public static class ConnectedNewPost
    {
        public static readonly List<long> Raised = new List<long>();

        public static void Create(long id) { Raised.Add(id); }
    }

    public static class ConnectedNewComment
    {
        public static readonly List<long> Raised = new List<long>();

        public static void Create(long id) { Raised.Add(id); }
    }

    public static class ConnectedPassportMsg
    {
        public static readonly List<long> Raised = new List<long>();

        public static void Create(long id) { Raised.Add(id); }
    }
}

namespace Sims3.UI
{
    public class SocialGroupsUI : AppDialog
    {
        public static int kDaysToWaitToUpdateSims = 1;

        public IMiniSimDescription Selection { get; set; }

        public SocialGroupsUI(ObjectGuid actor) : base("SocialGroups", actor) { }

        public static void Show(ObjectGuid actor, ref IMiniSimDescription desc)
        {
            SocialGroupsUI dialog = new SocialGroupsUI(actor);
            dialog.Selection = desc;
            if (Run(dialog))
            {
                desc = dialog.Selection;
            }
        }
    }
}
