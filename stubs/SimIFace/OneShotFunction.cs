// Stand-in for the engine's OneShotFunction: a simulator task that calls one function once and then removes itself.
using System;
using Sims3.UI;

namespace Sims3.SimIFace
{
    public class OneShotFunction : Task
    {
        private Action mFunction;

        protected OneShotFunction()
        {
        }

        public OneShotFunction(Function function)
        {
            SetFunction(function);
        }

        // Any parameterless delegate, such as the gameplay's own Function delegate.
        public OneShotFunction(Delegate function)
        {
            SetFunction(function);
        }

        protected void SetFunction(Function function)
        {
            mFunction = function != null ? new Action(function) : null;
        }

        protected void SetFunction(Delegate function)
        {
            mFunction = function != null ? (Action)Delegate.CreateDelegate(typeof(Action), function.Target, function.Method) : null;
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
            catch (Exception e)
            {
                HandleException(e);
            }
            finally
            {
                Simulator.DestroyObject(ObjectId);
            }
        }

        protected virtual void HandleException(Exception e)
        {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e).Throw();
        }

        public void Destroy()
        {
            Simulator.DestroyObject(ObjectId);
        }
    }

    // A one-shot that first waits the given delay (rounded up to whole simulator ticks).
    public class OneShotFunctionThreaded : OneShotFunction
    {
        private float mDelay;

        public OneShotFunctionThreaded(Function function, float delay)
            : base(function)
        {
            mDelay = delay;
        }

        public OneShotFunctionThreaded(Delegate function, float delay)
            : base(function)
        {
            mDelay = delay;
        }

        public override void Simulate()
        {
            if (mDelay > 0f)
            {
                Simulator.Sleep((uint)Math.Ceiling(mDelay));
            }
            base.Simulate();
        }
    }
}
