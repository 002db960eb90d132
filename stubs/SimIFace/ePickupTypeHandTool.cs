// Stand-in for the engine's ePickupTypeHandTool: how the hand tool picked an object up or put it down.
namespace Sims3.SimIFace
{
    public enum ePickupTypeHandTool
    {
        kPickupToShowBuyList = 0,
        kPickupIntoInventory = 1,
        kPutObjectInMT = 2,
        kPickupObjectInMT = 3,
        kPickup = 4,
        ePickupTypeHandTool_DirectMove = 5,
        Store = 6,
        PutDown = 7,
        PlaceCameraOnCameraLocator = 8,
        PickupSimInventoryObjectAndPlace = 9,
        PickupSimInventoryObject = 10,
        PickUpObject = 11,
        MoveObject = 12,
        Move = 13,
        InventoryInBuildBuy = 14,
        InitialPlacement = 15,
        InBuildBuy = 16,
        DoNotStore = 17,
        CopyBottomPlaceList = 18,
        Catalog = 19,
        CarryingFromCatalog = 20
    }
}
