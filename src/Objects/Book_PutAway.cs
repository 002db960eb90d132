/*
 * Puts a book back by first picking it up, either from the world or from the actor's inventory. A
 * book owned by the actor's home lot goes into the inventory when the actor is away from home.
 * Otherwise it goes on a bookshelf: the shelf it belongs to when that shelf is on the book's owner
 * lot, or else the closest one. When no shelf takes the book, it is dropped on the floor and the
 * run fails.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects
{
    internal sealed class Book_PutAway : Interaction<Sim, Book>
    {
        // Fields
        public static readonly InteractionDefinition Singleton = new Definition();

        // Methods
        protected override bool Run()
        {
            if (!CarrySystem.PickUp(Actor, Target))
            {
                return false;
            }
            return DoPutBookAway();
        }

        protected override bool RunFromInventory()
        {
            if (!CarrySystem.PickUpFromSimInventory(Actor, Target))
            {
                return false;
            }
            return DoPutBookAway();
        }

        private bool DoPutBookAway()
        {
            Lot ownerLot = Target.GetOwnerLot();
            BeginCommodityUpdates();
            // Away from home, a home-owned book is carried back in the inventory; if that fails,
            // the book is dropped and the run returns false.
            if ((ownerLot != null) && (ownerLot == Actor.LotHome) && (Actor.LotHome != Actor.LotCurrent))
            {
                if (!CarrySystem.PutInSimInventory(Actor))
                {
                    CarrySystem.PutDownOnFloor(Actor);
                    EndCommodityUpdates(false);
                    return false;
                }
                EndCommodityUpdates(true);
                return true;
            }
            Bookshelf ownerBookshelf = Target.MyShelf;
            // A remembered shelf on a different lot from the book's owner lot is forgotten; for
            // example, a null owner lot paired with a shelf on any lot also clears it.
            if ((ownerBookshelf != null) && (ownerLot != ownerBookshelf.LotCurrent))
            {
                Target.MyShelf = null;
                ownerBookshelf = null;
            }
            if (ownerBookshelf == null)
            {
                ownerBookshelf = Bookshelf.FindClosestBookshelf(Actor, Target, false);
            }
            // PutBookInBS decides the final placement; a false result falls through to the floor
            // drop.
            if ((ownerBookshelf != null) && ownerBookshelf.PutBookInBS(Actor, ownerBookshelf, Target, false, true))
            {
                EndCommodityUpdates(true);
                return true;
            }
            CarrySystem.PutDownOnFloor(Actor);
            EndCommodityUpdates(false);
            return false;
        }

        // Nested Types
        private sealed class Definition : InteractionDefinition<Sim, Book, Book_PutAway>
        {
            protected override bool Test(Sim a, Book target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // A book in the inventory is not offered while the actor is away from home.
                if (a.Inventory.Contains(target) && (a.LotCurrent != a.LotHome))
                {
                    return false;
                }
                if (!target.InUse)
                {
                    // The shelf search is told whether the book is in the inventory; a book in
                    // use, or one with no shelf found, is never offered.
                    Bookshelf closest = Bookshelf.FindClosestBookshelf(a, target, a.Inventory.Contains(target));
                    if (closest != null)
                    {
                        if (!target.IsServiceableBySim(a))
                        {
                            return false;
                        }
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
