/*
 * Static hook that lets separately installed code supply performance-trick icon names, trick names
 * and interaction instances through three callbacks. Each wrapper calls its callback only when
 * IsInstalled is true and the callback is set. Otherwise it returns a fixed fallback: an icon
 * name, null, or an empty string.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Entertainment;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Objects.Misc
{
    public class NSOHypnotizerProxy
    {
        public delegate string GetIconNameDelegate(PerformanceTricks trick);

        public delegate InteractionInstance CreateInteractionInstanceDelegate(PerformanceTricks trick, Sim actor, GenericPerformanceObject thePerformanceObject);

        public delegate string GetTrickNameDelegate(PerformanceTricks trick);

        /// <summary>
        /// Must be set together with the callbacks; a callback alone is ignored while this is
        /// false.
        /// </summary>
        public static bool IsInstalled;

        public static GetIconNameDelegate GetIconNameCB;

        public static CreateInteractionInstanceDelegate CreateInteractionInstanceCB;

        public static GetTrickNameDelegate GetTrickNameCB;

        public static string GetIconName(PerformanceTricks trick)
        {
            // Fallback icon used when no handler is installed.
            string result = "t_balloon_routefail";
            if (IsInstalled && GetIconNameCB != null)
            {
                result = GetIconNameCB(trick);
            }
            return result;
        }

        public static InteractionInstance CreateInteractionInstance(PerformanceTricks trick, Sim actor, GenericPerformanceObject thePerformanceObject)
        {
            // Null is returned when no handler is installed, so callers must check for it.
            InteractionInstance result = null;
            if (IsInstalled && CreateInteractionInstanceCB != null)
            {
                result = CreateInteractionInstanceCB(trick, actor, thePerformanceObject);
            }
            return result;
        }

        public static string GetTrickName(PerformanceTricks trick)
        {
            // An empty name is returned when no handler is installed.
            string result = string.Empty;
            if (IsInstalled && GetTrickNameCB != null)
            {
                result = GetTrickNameCB(trick);
            }
            return result;
        }
    }
}
