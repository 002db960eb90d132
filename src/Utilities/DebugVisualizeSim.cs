/*
 * Declares debug hooks for visualizing sims by category. Every method body is empty, so calls do
 * nothing even in builds that define the conditional symbols, and other builds remove the calls
 * entirely.
 */
namespace Sims3.Gameplay.Utilities
{
    public static class DebugVisualizeSim
    {
        /// <summary>
        /// Conditional methods are dropped at call sites unless the caller is compiled with
        /// EVVAZO or EVVAZORELEASE, so arguments passed to them are not evaluated either.
        /// </summary>
        [System.Diagnostics.Conditional("EVVAZO")]
        [System.Diagnostics.Conditional("EVVAZORELEASE")]
        public static void ClearStatics() { }

        [System.Diagnostics.Conditional("EVVAZORELEASE")]
        [System.Diagnostics.Conditional("EVVAZO")]
        private static void ClearSimVisualizations() { }

        [System.Diagnostics.Conditional("EVVAZO")]
        [System.Diagnostics.Conditional("EVVAZORELEASE")]
        public static void BeginVisualizingSims(DebugVisualizeSim.Category visualizationCategory) { }

        [System.Diagnostics.Conditional("EVVAZO")]
        [System.Diagnostics.Conditional("EVVAZORELEASE")]
        public static void AddSimToVisualization(DebugVisualizeSim.Category visualizationCategory, Sims3.Gameplay.Actors.Sim sim) { }

        [System.Diagnostics.Conditional("EVVAZORELEASE")]
        [System.Diagnostics.Conditional("EVVAZO")]
        public static void RemoveSimFromVisualization(DebugVisualizeSim.Category visualizationCategory, Sims3.Gameplay.Actors.Sim sim) { }

        /// <summary>
        /// Because this is a flags enum, values combine bitwise: SimWalkDog | SimTrickOrTreating is
        /// 3. All sets every bit, so it covers both named flags and any others, while None is zero.
        /// </summary>
        [System.Flags]
        public enum Category : uint
        {
            None = 0u,
            SimWalkDog = 1u,
            SimTrickOrTreating = 2u,
            All = 0xFFFFFFFFu,
        }
    }
}
