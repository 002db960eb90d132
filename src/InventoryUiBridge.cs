/*
 * Declares a comparable inventory slot whose CompareTo reports every two slots as equal.
 */
using System;

namespace Sims3.Gameplay
{
    public class InventoryUiBridge
    {
        public class InventorySlot : IComparable<InventorySlot>
        {
            public int CompareTo(InventorySlot other)
            {
                return 0;
            }
        }
    }
}
