/*
 * Provides an inventory item component for urnstones. While the urnstone's ghost object is valid,
 * only that ghost's inventory may take the item. Adding the item to an inventory switches the
 * urnstone to its default material and its "urn" geometry state.
 */
namespace Sims3.Gameplay.Objects
{
    using System;
    using System.Collections.Generic;
    using Sims3.Gameplay;
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.CAS;
    using Sims3.Gameplay.Core;
    using Sims3.Gameplay.EventSystem;
    using Sims3.Gameplay.ObjectComponents;
    using Sims3.SimIFace;

    public class UrnstoneItemComponent : ItemComponent
    {
        public UrnstoneItemComponent()
        {
        }

        public UrnstoneItemComponent(GameObject o, List<Type> validInventories) : base(o, validInventories)
        {
        }

        /// <summary>
        /// The ghost restriction applies only when the owner is an Urnstone with a non-null, valid
        /// ghost. In every other case the base rules decide.
        /// </summary>
        public override bool CanAddToInventory(Inventory inventory)
        {
            Urnstone owner = Owner as Urnstone;
            if (owner != null)
            {
                if (owner.MyGhost != null)
                {
                    if (Sims3.SimIFace.Objects.IsValid(owner.MyGhost.ObjectId))
                    {
                        if (inventory.Owner != owner.MyGhost)
                        {
                            return false;
                        }
                    }
                }
            }

            return base.CanAddToInventory(inventory);
        }

        protected override void OnAddToInventory(Inventory inventory)
        {
            // Switches the model to the urn geometry with the default material when the item
            // enters any inventory.
            Urnstone mScriptObject = this.mScriptObject as Urnstone;
            mScriptObject.SetMaterial("default");
            mScriptObject.SetGeometryState("urn");
        }
    }
}
