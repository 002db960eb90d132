// Stand-in for the engine's HiddenFlags: what of an object the engine hides (model, footprint, ...).
using System;

namespace Sims3.SimIFace
{
    [Flags]
    public enum HiddenFlags : uint
    {
        Nothing = 0u,
        None = 0u,
        All = 0xFFFFFFFFu,
        Everything = 0xFFFFFFFFu,
        Model = 1u << 0,
        Footprint = 1u << 1,
        Walls = 1u << 2,
        WorldFootprint = 1u << 3,
        Unknown1 = 1u << 4,
        System = 1u << 5,
        Maptags = 1u << 6,
        HiddenForDarkLot = 1u << 7,
        Hidden = 1u << 8,
        Hand = 1u << 9,
        ExplorableEntryPhotoBuilderObject = 1u << 10,
        DarkLot = 1u << 11,
        Client = 1u << 12,
        BuyMode = 1u << 13,
        Touch = 1u << 14,
        TestingTemporarilyVisible = 1u << 15,
        SimInventory = 1u << 16,
        SimInGameEntry = 1u << 17,
        SelectableAndHovered = 1u << 18,
        NonSaveable = 1u << 19,
        Net = 1u << 20,
        Lot = 1u << 21,
        Instantiated = 1u << 22,
        IconOnly = 1u << 23,
        HideAfterExit = 1u << 24,
        DisableRendering = 1u << 25,
        CutoutRemovalCulling = 1u << 26,
        ClonedObject = 1u << 27,
        Body = 1u << 28
    }
}
