// Stand-in for the engine UI's views of the kinds of items the shopping screen lists (books, limited stock, consigned).
using Sims3.SimIFace;

namespace Sims3.UI
{
    public interface IBookUIItem : IShoppingUIItem
    {
        string Author { get; }
        string Title { get; }
        int PageCount { get; }
    }

    public interface IBookGeneralUIItem : IBookUIItem
    {
        string Genre { get; }
    }

    public interface IBookSkillUIItem : IBookUIItem
    {
        int SkillLevel { get; }
        int SkillLevelCap { get; }
        ulong SkillGuid { get; }
        ResourceKey IconKey { get; }
    }

    public interface IBookFishingUIItem : IBookSkillUIItem
    {
    }

    public interface IBookToddlerUIItem : IBookUIItem
    {
    }

    public interface IBookSheetMusicUIItem : IBookSkillUIItem
    {
    }

    public interface IBookRecipeUIItem : IBookSkillUIItem
    {
    }

    public interface IBookAlchemyRecipeUIItem : IBookSkillUIItem
    {
    }

    public interface IBookComicUIItem : IBookUIItem
    {
        string Genre { get; }
    }

    public interface ILimitedQuantityShopUIItem : IShoppingUIItem
    {
        int Quantity { get; }
        bool HideQuantity { get; }
    }

    public interface ITooltipShopUIItem : ILimitedQuantityShopUIItem
    {
        WindowBase.CreateTooltipCallback CreateTooltipCallbackFunction { get; }
    }

    public interface ICancelSellableUIItem : ISellableUIItem
    {
        int DaysRemaining { get; }
    }
}
