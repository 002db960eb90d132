/*
 * An empty subclass of ProgressMeter; CleanupProgressMeter skips meters of this type.
 */
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.Core
{
    public class CelebrityImpressProgressMeter : ProgressMeter
    {
        internal const string kClassNameSpace = "Sims3.Gameplay.Core.CelebrityImpressProgressMeter";

        public CelebrityImpressProgressMeter() : base()
        {
        }
    }
}
