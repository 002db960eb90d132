using System;
using System.Collections.Generic;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Objects
{
    /// <summary>
    /// Keeps a bookshelf's look and a book's shelf link current as books move in and out of
    /// inventory.
    /// </summary>
    public class BookItemComponent : ItemComponent
    {
        protected override void OnAddToInventory(Inventory inventory)
        {
            // The base call runs first so the shelf already holds the book when it refreshes.
            base.OnAddToInventory(inventory);

			// Validate that we're being put on a bookshelf indeed.
            Bookshelf myShelf = inventory.Owner as Bookshelf;
            if (myShelf != null)
            {
				// Perform update to alert user.
                myShelf.UpdateVisualState();
                (mScriptObject as Book).MyShelf = myShelf;
            }
        }

        /// <summary>
        /// When the book is being disposed, the shelf refresh is skipped.
        /// </summary>
        public override void OnRemoveFromInventory(Inventory inventory, bool bFromDispose)
        {
			// Validate that we're being put on & off a bookshelf indeed.
            if (bFromDispose == false)
            {
                Bookshelf myShelf = inventory.Owner as Bookshelf;
                if (myShelf != null)
                {
					// Perform update to alert user.
                    myShelf.UpdateVisualState();
                }
            }

            // The inventory has taken the book out before this call, so the shelf's look updates
            // without it.
            base.OnRemoveFromInventory(inventory, bFromDispose);
        }

        public BookItemComponent()
        {
        }

        public BookItemComponent(GameObject o, List<Type> validInventories) : base(o, validInventories)
        {
        }
    }
}
