// Stand-in for the engine UI's one-shot tasks: simulator tasks that call one UI callback once and then remove themselves.
using System;
using Sims3.SimIFace;

namespace Sims3.UI
{
    public class OneShotFunctionWithParams : Task
    {
        private readonly FunctionWithParam mFunction;
        private readonly object mParam;
        private readonly uint mDelayTicks;

        public OneShotFunctionWithParams(FunctionWithParam function, object param)
        {
            mFunction = function;
            mParam = param;
        }

        // Waits the given span (in the stop watch's units) before the call.
        public OneShotFunctionWithParams(FunctionWithParam function, object param, StopWatch.TickStyles style, float delay)
            : this(function, param)
        {
            float ticksPerUnit = style == StopWatch.TickStyles.Milliseconds ? StopWatch.kTicksPerSecond / 1000f
                : style == StopWatch.TickStyles.Seconds || style == StopWatch.TickStyles.ClockTime || style == StopWatch.TickStyles.WorldTime ? StopWatch.kTicksPerSecond : 1f;
            mDelayTicks = delay > 0f ? (uint)Math.Ceiling(delay * ticksPerUnit) : 0u;
        }

        public override void Simulate()
        {
            try
            {
                if (mDelayTicks > 0u)
                {
                    Simulator.Sleep(mDelayTicks);
                }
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
