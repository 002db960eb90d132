/*
 * Defines an abstract performance object whose performer type is magician and whose carry-route
 * radius to the object is half a unit. It also builds a localization key prefix for its strings;
 * LocalizeString prepends it to each entry name.
 */
namespace Sims3.Gameplay.Objects.Misc
{
    using System;
    using Sims3.Gameplay;
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.Autonomy;
    using Sims3.Gameplay.Core;
    using Sims3.Gameplay.EventSystem;
    using Sims3.Gameplay.Interactions;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.Objects;
    using Sims3.Gameplay.Skills;
    using Sims3.Gameplay.Utilities;
    using Sims3.SimIFace;

    public abstract class BoxOfMagic : GenericPerformanceObject
    {
        /// <summary>
        /// Substring(6) drops the leading "Sims3.", and the dots become slashes, giving
        /// "Gameplay/Objects/PerformanceObjects/BoxOfMagic". LocalizeString then appends ":" and
        /// the entry name.
        /// </summary>
        private static readonly string sLocalizationKey = "Sims3.Gameplay.Objects.PerformanceObjects".Substring(6).Replace('.', '/') + "/BoxOfMagic";

        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }

        public BoxOfMagic()
        {
        }

        public override void OnStartup()
        {
            base.OnStartup();
        }

        /// <summary>
        /// Overrides the base radius used when routing to this object while carrying something.
        /// </summary>
        public override float CarryRouteToObjectRadius
        {
            get
            {
                return 0.5f;
            }
        }

        public override kPerformerType PerformerType
        {
            get
            {
                return kPerformerType.Magician;
            }
        }
    }
}
