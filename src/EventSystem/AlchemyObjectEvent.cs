/*
 * Carries the details of an alchemy recipe action as an event between an actor Sim and a target
 * Sim. It holds the recipe key, a quantity, whether it was a mixed drink, whether at least one
 * consumption effect was given, and a 32-bit set of previous occult types. All values are set in a
 * constructor and read back through get-only properties. The detailed string adds only the recipe
 * key and quantity to the base event's text.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using System.Text;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.EventSystem
{
    public class AlchemyObjectEvent : Event
    {
        private string mAlchemyRecipeKey;
        private int mQuantity;
        private bool mIsMixedDrink;
        private bool mGaveAtLeastOneConsumptionEffect;
        private UInt32 mPreviousOccultTypes;

        /// <summary>
        /// Protected and empty, so only derived types can create an instance that holds no recipe
        /// data.
        /// </summary>
        protected AlchemyObjectEvent()
        {
        }

        /// <summary>
        /// Short form for when only a recipe key is known: quantity defaults to 1, both flags to
        /// false and the occult bits to 0.
        /// </summary>
        public AlchemyObjectEvent(EventTypeId id, Sim actor, Sim target, string alchemyRecipeKey)
            : base(id, actor, target)
        {
            mAlchemyRecipeKey = alchemyRecipeKey;
            mQuantity = 1;
            mIsMixedDrink = false;
            mGaveAtLeastOneConsumptionEffect = false;
            mPreviousOccultTypes = 0;
        }

        /// <summary>
        /// The last three parameters are optional, so a caller that passes only a quantity gets the
        /// same flag and occult defaults as the short constructor.
        /// </summary>
        public AlchemyObjectEvent(EventTypeId id, Sim actor, Sim target, string alchemyRecipeKey, 
            int quantity, bool isMixedDrink = false, bool gaveAtLeastOneConsumptionEffect = false, 
            uint previousOccultTypes = 0u)
            : base(id, actor, target)
        {
            mAlchemyRecipeKey = alchemyRecipeKey;
            mQuantity = quantity;
            mIsMixedDrink = isMixedDrink;
            mGaveAtLeastOneConsumptionEffect = gaveAtLeastOneConsumptionEffect;
            mPreviousOccultTypes = previousOccultTypes;
        }

        protected override void ToDetailedStringInternal(StringBuilder builder)
        {
            // With a null builder nothing is appended, and the base text is skipped as well.
            if (builder != null)
            {
                base.ToDetailedStringInternal(builder);

                // A recipe key of "Key" with quantity 3 appends the line "AlchemyObject: Key, 3";
                // the flags and occult bits are not printed.
                builder.AppendLine(string.Format("AlchemyObject: {0}, {1}", mAlchemyRecipeKey, mQuantity));
            }
        }

        public string AlchemyRecipeKey
        {
            get
            {
                return mAlchemyRecipeKey;
            }
        }

        public int Quantity
        {
            get
            {
                return mQuantity;
            }
        }

        public bool IsMixedDrink
        {
            get
            {
                return mIsMixedDrink;
            }
        }

        public bool GaveAtLeastOneConsumptionEffect
        {
            get
            {
                return mGaveAtLeastOneConsumptionEffect;
            }
        }
        /// <summary>
        /// Returned as the raw uint given to the constructor, with no interpretation of its bits.
        /// </summary>
        public uint PreviousOccultTypes
        {
            get
            {
                return mPreviousOccultTypes;
            }
        }

    }
}
