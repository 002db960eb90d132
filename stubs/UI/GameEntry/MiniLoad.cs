// Stand-in for the engine UI's lot zoom load: masks the screen, loads the lot, unmasks, calling the gameplay's step callbacks in
// that order from a simulator task.
using Sims3.SimIFace;

namespace Sims3.UI.GameEntry
{
    public static class MiniLoad
    {
        private class LoadTask : Task
        {
            private readonly BoolFuncWithParam[] mSteps;
            private readonly object mParam;

            public LoadTask(BoolFuncWithParam[] steps, object param)
            {
                mSteps = steps;
                mParam = param;
            }

            public override void Simulate()
            {
                try
                {
                    foreach (BoolFuncWithParam step in mSteps)
                    {
                        if (step != null && !step(mParam))
                        {
                            break;
                        }
                    }
                }
                finally
                {
                    sLoading = false;
                    Simulator.DestroyObject(ObjectId);
                }
            }
        }

        private static bool sLoading;

        public static bool Loading
        {
            get { return sLoading; }
        }

        public static ulong LotId { get; private set; }
        public static bool FullLoad { get; private set; }

        public static void Show(bool fullLoad, ulong lotId, BoolFuncWithParam screenMasked, BoolFuncWithParam lotsLoaded, BoolFuncWithParam screenUnmasked, object param)
        {
            sLoading = true;
            LotId = lotId;
            FullLoad = fullLoad;
            Simulator.AddObject(new LoadTask(new BoolFuncWithParam[] { screenMasked, lotsLoaded, screenUnmasked }, param));
        }
    }
}
