// The stores' shopping screen (`shop`), which a sim's Shop at a store opens: the player buys items of the store's tabs,
// sells what the store takes from the shopper's inventory and leaves, each through the gameplay's shopping model
// (ShoppingModel) as the screen asks it.
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Controller;

namespace Host
{
    public static partial class Start
    {
        // `shop`: the screen's items and the shopper's funds; `shop buy ITEM [COUNT]`: the cart holds COUNT of the item
        // (by its name) and the player presses buy, which the screen refuses when the cart costs more than the funds;
        // `shop sell ITEM`: the item of the sell tab (what the store takes from the shopper's inventory) is sold;
        // `shop leave`: the screen closes and the sim's shopping ends.
        private static void Shop(string[] words)
        {
            ShoppingModel model = Sims3.Gameplay.UI.Responder.Instance.ShoppingModel as ShoppingModel;
            if (!ShoppingController.Visible || model == null)
            {
                Say("  not in the shopping screen");
                return;
            }
            string action = words.Length > 1 ? words[1].ToLowerInvariant() : "";
            if (action == "buy" && words.Length > 2)
            {
                IShoppingUIItem item = FindShopItem(words[2]);
                int count = words.Length > 3 ? int.Parse(words[3]) : 1;
                if (item == null)
                {
                    Say("  the store sells no " + words[2]);
                    return;
                }
                int cost = ((IShopItem)item).ActualPrice * count;
                if (cost > model.TotalFunds)
                {
                    Say("  refused: costs " + cost + ", funds " + model.TotalFunds);
                    return;
                }
                model.BuyMultipleItems(new Dictionary<IShopItem, int> { { item, count } });
                Step("the buy", delegate { return model.BuyItemResult != BuyResult.eTransferring; });
                Sims3.Gameplay.Actors.Sim shopper = GameObject.GetObject<Sims3.Gameplay.Actors.Sim>(ShoppingController.Customer);
                Say("  bought " + count + " " + ((ShoppingUIItem)item).DisplayName + " at " + ((IShopItem)item).ActualPrice + ", funds " + model.TotalFunds
                    + "; " + shopper.FirstName + "'s inventory holds " + shopper.Inventory.FindAll<GameObject>().FindAll(delegate(GameObject obj) { return obj.CatalogName == ((ShoppingUIItem)item).DisplayName || obj.GetType().Name == ((ShoppingUIItem)item).DisplayName; }).Count);
            }
            else if (action == "sell" && words.Length > 2)
            {
                foreach (ISellableUIItem sellable in model.CreateSellableObjectsList() ?? new List<ISellableUIItem>())
                {
                    GameObject obj = GameObject.GetObject(((SellableUIItem)sellable).ItemRef);
                    if (obj != null && string.Equals(obj.GetType().Name, words[2], StringComparison.OrdinalIgnoreCase))
                    {
                        int price = sellable.ActualPrice;
                        model.SellItems(new List<ISellableUIItem> { sellable });
                        Simulator.RunTicks(2);
                        Say("  sold " + obj.GetType().Name + " for " + price + ", funds " + model.TotalFunds);
                        return;
                    }
                }
                Say("  the store takes no " + words[2] + " of the shopper's");
            }
            else if (action == "leave")
            {
                model.ExitShoppingMode();
                Simulator.RunTicks(2);
                Say("  left the shopping screen, state: " + GameStates.GetInWorldSubState().GetType().Name);
            }
            else
            {
                foreach (KeyValuePair<string, List<IShoppingUIItem>> tab in ShoppingController.Items)
                {
                    foreach (IShoppingUIItem item in tab.Value)
                    {
                        Say("  " + tab.Key + ": " + ((ShoppingUIItem)item).DisplayName + " at " + ((IShopItem)item).ActualPrice);
                    }
                }
                Say("  funds " + model.TotalFunds);
            }
        }

        private static IShoppingUIItem FindShopItem(string name)
        {
            foreach (List<IShoppingUIItem> tab in ShoppingController.Items.Values)
            {
                foreach (IShoppingUIItem item in tab)
                {
                    if (string.Equals(((ShoppingUIItem)item).DisplayName, name, StringComparison.OrdinalIgnoreCase))
                    {
                        return item;
                    }
                }
            }
            return null;
        }
    }
}
