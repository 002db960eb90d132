using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Routing
{
    // Keeps a sim standing in place for Duration sim minutes, one cycle at a time; OnCycle, when
    // given, is asked each cycle whether to keep waiting.
    public class StandAndWaitController
    {
        public delegate bool CycleHandler(StandAndWaitController controller, object userData);

        [Tunable, TunableComment("Length (sim minutes) of one stand-and-wait cycle")]
        public static float kCycleLength = 1f;

        public float Duration;
        public bool AllowZeroCycle;
        public CycleHandler OnCycle;
        public object UserData;
        private int mCurrentCycleIndex;

        public int CurrentCycleIndex
        {
            get { return mCurrentCycleIndex; }
        }

        // Returns true when the whole duration was waited out.
        public bool Run(Sim sim)
        {
            float elapsed = 0f;
            mCurrentCycleIndex = 0;
            if (AllowZeroCycle && OnCycle != null && !OnCycle(this, UserData))
            {
                return false;
            }
            while (elapsed < Duration)
            {
                if (sim == null || sim.HasBeenDestroyed)
                {
                    return false;
                }
                Simulator.Sleep((uint)SimClock.ConvertToTicks(kCycleLength, TimeUnit.Minutes));
                elapsed += kCycleLength;
                mCurrentCycleIndex++;
                if (OnCycle != null && !OnCycle(this, UserData))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
