using System.Collections;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;

namespace Sims3.Gameplay.Objects
{
    /// <summary>
    /// Creates keystone token objects, each identified either by a Shape name or by a registered
    /// string kept in sData.
    /// </summary>
    public static class KeystoneMaker
    {
        public enum Shape : uint
        {
            Crescent,
            Heart,
            Star,
            Named
        }

        /// <summary>
        /// Carries the keystone identifier through object creation. The parameterless constructor
        /// is private, so every instance has an identifier.
        /// </summary>
        public class KeystoneInitParams : Simulator.ObjectInitParameters
        {
            string mKeystoneNameOrType = null;
            public string KeystoneNameOrType
            {
                get { return mKeystoneNameOrType; }
            }

            private KeystoneInitParams()
            {
            }

            public KeystoneInitParams(string keystoneNameOrType)
            {
                mKeystoneNameOrType = keystoneNameOrType;
            }
        }

        /// <summary>
        /// Checks if the given string identifies a valid keystone object type.
        /// </summary>
        /// <param name="keystoneNameOrType">One of the Shape enum values, or the guid of a keystone token as a string.</param>
        /// <returns>True if the given string identifies a valid keystone object type.</returns>
        public static bool IsValidKeystoneNameOrType(string keystoneNameOrType)
        {
            // Enum.IsDefined matches names case-sensitively, and a numeric string is not a match.
            // Any other accepted string has to be added to sData beforehand.
            return System.Enum.IsDefined(typeof(Shape), keystoneNameOrType) || sData.Contains(keystoneNameOrType);
        }

        public static IGameObject Make(string keystoneNameOrType)
        {
            // The identifier is not validated here. Call IsValidKeystoneNameOrType first if it
            // matters.
            return GlobalFunctions.CreateObjectOutOfWorld("keystone", null,
                                                          new KeystoneInitParams(keystoneNameOrType));
        }

        public static ICollection<string> sData = new List<string>();
    }
}
