/*
 * Represents an island map fragment held in Sim inventories; hand-tool placement is always
 * refused. GrantSimFragment creates one and adds it to a Sim. The inventory interaction needs at
 * least kNumFragmentsForMap fragments in the actor's inventory. It consumes that many, adds a
 * randomly chosen island map painting, sends a map-reconstructed event and tries to discover an
 * uncharted island by treasure hunt. A notification then reports either the reconstructed map or
 * that every island is already discovered.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;

#endregion

namespace Sims3.Gameplay.Objects.Island
{

    public class IslandMapFragment : GameObject
    {
        private static readonly string sLocalizationKey = "Gameplay/Objects/Island/IslandMapFragment:";
        [Tunable, TunableComment("Int. Number of fragments needed to reconstruct a map.")]
        private static int kNumFragmentsForMap = 3;

        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + name, parameters);
        }

        /// <summary>
        /// Creates a fragment out of the world and puts it in s's inventory, destroying it if the
        /// add fails.
        /// </summary>
        public static IGameObject GrantSimFragment(Sim s)
        {
            IGameObject item = GlobalFunctions.CreateObjectOutOfWorld("islandMapFragment", ProductVersion.EP10);
            if (((item != null) && !s.TryAddObjectToInventory(item)))
            {
                item.Destroy();
            }
            return item;
        }

        public override void OnStartup()
        {
            AddComponent<ItemComponent>(new object[] { ItemComponent.SimInventoryItem });
            AddInventoryInteraction(ReconstructMap.Singleton);
        }

        public override bool HandToolAllowPlacement(ref string errorStr)
        {
            return false;
        }

        public override ThumbnailKey GetThumbnailKey()
        {
            return new ThumbnailKey(ResourceKey.CreatePNGKey("hud_inv_obj_mapfragment", 0), ThumbnailSize.Large);
        }

        private class ReconstructMap : Interaction<Sim, IslandMapFragment>
        {
            private sealed class Definition : InteractionDefinition<Sim, IslandMapFragment, ReconstructMap>
            {
                protected override bool Test(Sim actor, IslandMapFragment target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Counts every fragment in the actor's inventory; below the threshold (3 by
                    // default) the action is greyed out with a tooltip naming the required number.
                    List<IGameObject> collection = actor.Inventory.FindAllOfType(typeof(IslandMapFragment));
                    if (collection.Count < kNumFragmentsForMap)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString("ReconstructTooltip", new object[] { kNumFragmentsForMap }));
                        return false;
                    }
                    return true;
                }
            }
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool RunFromInventory()
            {
                List<IGameObject> maps = Actor.Inventory.FindAllOfType(typeof(IslandMapFragment));
                // Walks the first kNumFragmentsForMap entries found, destroying each fragment that
                // is removed from the inventory.
                for (int i = 0; i < kNumFragmentsForMap; i++)
                {
                    if (Actor.Inventory.TryToRemove(maps[i]))
                    {
                        maps[i].Destroy();
                    }
                }
                // The painting's name is "PaintingIslandMap" plus the value of
                // RandomUtil.GetInt(1, 3).
                IGameObject obj2 = GlobalFunctions.CreateObjectOutOfWorld("PaintingIslandMap" + RandomUtil.GetInt(1, 3), ProductVersion.EP10);
                if (obj2 != null)
                {
                    // The event and island discovery only happen when the painting is added. A
                    // painting that cannot be added is destroyed, and the interaction still
                    // reports success.
                    if (Actor.Inventory.TryToAdd(obj2))
                    {
                        EventTracker.SendEvent(EventTypeId.kReconstructedAMap, Actor);
                        // The notification text depends on whether a new island was discovered.
                        if (UnchartedIslandMarker.DiscoverByType(Actor, UnchartedIslandMarker.DiscoveryType.TreasureHunt))
                        {
                            Actor.ShowTNSIfSelectable(Localization.LocalizeString(Actor.IsFemale, "Gameplay/Objects/Miscellaneous/MessageInABottle:MapReconstructed", new object[] { Actor }), StyledNotification.NotificationStyle.kGameMessageNegative, ObjectGuid.InvalidObjectGuid, obj2.ObjectId);
                        }
                        else
                        {
                            Actor.ShowTNSIfSelectable(Localization.LocalizeString(Actor.IsFemale, "Gameplay/Objects/Miscellaneous/MessageInABottle:AllIslandsDiscovered", new object[] { Actor }), StyledNotification.NotificationStyle.kGameMessageNegative, ObjectGuid.InvalidObjectGuid);
                        }
                    }
                    else
                    {
                        obj2.Destroy();
                    }
                }
                return true;
            }
        }
    }


}
