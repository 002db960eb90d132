/*
 * A one-shot list of animation states to request for one actor on one state machine. The first
 * MakeRequest asks the machine for each state in the order given, then raises BridgeOriginUsed.
 * Later calls do nothing, and so do calls when there is no machine. MakeOrSkipRequest runs the
 * request only when the caller's machine is this one; otherwise it just spends the origin.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.SACS;

namespace Sims3.Gameplay.Actors
{
    public class BridgeOrigin
    {
        private StateMachineClient mStateMachineClient;
        private string mActorName;
        private bool mFullStateChain;
        private string[] mStates;
        private bool mUsed;

        public event VoidEventHandler BridgeOriginUsed;

        public BridgeOrigin(StateMachineClient smc, string actorName, params string[] states)
            : this(smc, actorName, false, states)
        {
        }

        public BridgeOrigin(StateMachineClient smc, string actorName, bool fullStateChain, params string[] states)
        {
            mStateMachineClient = smc;
            mActorName = actorName;
            mFullStateChain = fullStateChain;
            // Null states become an empty array, so a request then sends nothing but still marks
            // the origin used and raises the event.
            mStates = states ?? new string[0];
        }

        public StateMachineClient StateMachineClient
        {
            get { return mStateMachineClient; }
        }

        public bool IsOnStateMachine(StateMachineClient smc)
        {
            // A null machine never matches, even when this origin was built without one.
            return smc != null && smc == mStateMachineClient;
        }

        public void MakeRequest()
        {
            MakeRequest(true);
        }

        public void MakeRequest(bool yield)
        {
            // Without explicit flags, the constructor's fullStateChain picks FullStateChain over
            // DefaultBlocking.
            MakeRequest(yield, mFullStateChain ? DriverRequestFlags.FullStateChain : DriverRequestFlags.DefaultBlocking);
        }

        public void MakeRequest(bool yield, DriverRequestFlags flags)
        {
            if (mUsed || mStateMachineClient == null)
            {
                return;
            }
            // Marked before the requests, so any repeat call stops at the check above.
            mUsed = true;
            foreach (string state in mStates)
            {
                mStateMachineClient.RequestState(yield, mActorName, state, flags);
            }
            if (BridgeOriginUsed != null)
            {
                BridgeOriginUsed();
            }
        }

        public void MakeOrSkipRequest(bool yield, StateMachineClient smc)
        {
            if (IsOnStateMachine(smc))
            {
                MakeRequest(yield);
            }
            else
            {
                // Skipping still spends the origin, so a later MakeRequest returns without
                // requesting anything.
                mUsed = true;
            }
        }
    }
}
