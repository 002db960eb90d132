// Stand-in for the engine UI's one-shot tasks: simulator tasks that call one UI callback once and then remove themselves.
using Sims3.SimIFace;

namespace Sims3.UI
{
    public class OneShotFunctionWithParams : Task
    {
        private readonly FunctionWithParam mFunction;
        private readonly object mParam;

        public OneShotFunctionWithParams(FunctionWithParam function, object param)
        {
            mFunction = function;
            mParam = param;
        }

        public override void Simulate()
        {
            try
            {
                if (mFunction != null)
                {
                    mFunction(mParam);
                }
            }
            finally
            {
                Simulator.DestroyObject(ObjectId);
            }
        }
    }

    public class OneShotFunctionTask : Task
    {
        private readonly Function mFunction;

        public OneShotFunctionTask(Function function)
        {
            mFunction = function;
        }

        public override void Simulate()
        {
            try
            {
                if (mFunction != null)
                {
                    mFunction();
                }
            }
            finally
            {
                Simulator.DestroyObject(ObjectId);
            }
        }
    }
}
