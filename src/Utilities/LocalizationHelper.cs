/*
 * Turns integers, floats and a few fixed captions into localized text by passing fixed
 * string-table keys, with any value as an argument, to Localization.LocalizeString. The class
 * keeps no state, so every call or property read does a fresh lookup.
 */
using System.Collections.ObjectModel; // For ReadOnlyCollection.

using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;

using Sims3.UI;

using Sims3.SimIFace;

namespace Sims3.Gameplay.Utilities
{
    public static class LocalizationHelper
    {
        public static string Money(int value)
        {
            return Localization.LocalizeString("Ui/Global/Money:Money", value);
        }

        public static string Number(int value)
        {
            return Localization.LocalizeString("Ui/Global/Number:Number", value);
        }

        /// <summary>
        /// Uses the same key as the int overload, so both number types share one format entry.
        /// </summary>
        public static string Number(float value)
        {
            return Localization.LocalizeString("Ui/Global/Number:Number", value);
        }

        /// <summary>
        /// Computed on each read rather than stored once.
        /// </summary>
        public static string Yes
        {
            get
            {
                return Localization.LocalizeString("Ui/Caption/Global:Yes");
            }
        }

        public static string No
        {
            get
            {
                return Localization.LocalizeString("Ui/Caption/Global:No");
            }
        }

        public static string Ok
        {
            get
            {
                return Localization.LocalizeString("Ui/Caption/Global:Ok");
            }
        }

        /// <summary>
        /// Borrows the build/buy "CantAfford" error key for a general insufficient-funds message.
        /// </summary>
        public static string InsufficientFunds
        {
            get
            {
                return Localization.LocalizeString("Ui/Feedback/BuildBuy/Errors:CantAfford");
            }
        }
    }
}
