/*
 * Creates and later destroys the upper-level proxy object that each barn door class keeps in its
 * own field. The field is passed by reference so the helper can set it or reset it to null.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Abstracts
{
    #region BarnDoorHelper

    public class BarnDoorHelper
    {
        public static void SharedOnHandToolPlacement(GameObject barnDoor, ref GameObject proxyObjectCreated)
        {
            ResourceKey key1 = barnDoor.Product.ProxyCatalogObjectKey;
            if (key1 != ResourceKey.kInvalidResourceKey)
            {
                // The proxy takes the door's x and z but the floor height of the next level up,
                // and it faces the same way as the door.
                float yHeight = World.GetLevelHeight(barnDoor.Position.x, barnDoor.Position.z, barnDoor.Level + 1);
                proxyObjectCreated = GlobalFunctions.CreateObject(key1, new Vector3(barnDoor.Position.x, yHeight, barnDoor.Position.z), barnDoor.Level + 1, barnDoor.ForwardVector) as GameObject;
                return;
            }
            proxyObjectCreated = null;
        }

        public static void SharedOnHandToolPickup(GameObject barnDoor, ref GameObject proxyObjectCreated)
        {
            DestroyProxyObject(ref proxyObjectCreated);
        }

        public static void DestroyProxyObject(ref GameObject proxyObjectCreated)
        {
            // Skipping an object that is already destroyed lets both pickup and Dispose call this.
            // The field is nulled in every case.
            if ((proxyObjectCreated != null) && !proxyObjectCreated.HasBeenDestroyed)
            {
                proxyObjectCreated.Destroy();
            }
            proxyObjectCreated = null;
        }
    }
    #endregion
}
