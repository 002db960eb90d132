/*
 * Item component whose override reports that children should not be added, whatever unparenting
 * style is passed; both constructors simply defer to ItemComponent.
 */
namespace Sims3.Gameplay.ObjectComponents
{
    using System;
    using System.Collections.Generic;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.Abstracts;
    using Sims3.SimIFace;
    using Sims3.Gameplay.Core;

    public class ItemComponentKeepChildrenParented : ItemComponent
    {
        // Methods
        public ItemComponentKeepChildrenParented()
        {
        }

        public ItemComponentKeepChildrenParented(GameObject o, List<Type> validInventories)
            : base(o, validInventories)
        {
        }

        /// <summary>
        /// Ignores unparentingStyle entirely and always returns false.
        /// </summary>
        public override bool ShouldAddChildren(UserToolUtils.UnparentingStyle unparentingStyle)
        {
            return false;
        }
    }
}
