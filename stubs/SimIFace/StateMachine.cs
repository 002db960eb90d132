// Stand-in for the engine's StateMachine: a script state machine (the game's states, the in-world sub-states). A state
// change asked with SetNextState is carried out by StateMachineManager.Update, which the simulator runs every tick.
using System.Collections.Generic;

namespace Sims3.SimIFace
{
    public class StateMachine
    {
        private readonly int mId;
        private readonly string mName;
        private readonly Dictionary<int, StateMachineState> mStates = new Dictionary<int, StateMachineState>();
        private StateMachineState mCurState;
        private int mPendingStateId = -1;

        private StateMachine(int id, string name)
        {
            mId = id;
            mName = name;
        }

        public static StateMachine Create(int id, string name)
        {
            return new StateMachine(id, name);
        }

        public int Id
        {
            get { return mId; }
        }

        public string Name
        {
            get { return mName; }
        }

        public StateMachineState CurState
        {
            get { return mCurState; }
        }

        public int CurStateId
        {
            get { return mCurState != null ? mCurState.StateId : -1; }
        }

        public int PendingStateId
        {
            get { return mPendingStateId; }
        }

        public void AddState(StateMachineState state)
        {
            mStates[state.StateId] = state;
        }

        public void SetNextState(int stateId)
        {
            mPendingStateId = stateId;
        }

        // Leaves the current state and enters the pending one; a state's Startup may ask for the next state again.
        public bool Update()
        {
            bool changed = false;
            for (int guard = 0; mPendingStateId != -1 && guard < 16; guard++)
            {
                StateMachineState next;
                int id = mPendingStateId;
                mPendingStateId = -1;
                if (!mStates.TryGetValue(id, out next))
                {
                    break;
                }
                if (mCurState != null)
                {
                    mCurState.Shutdown();
                }
                mCurState = next;
                next.Startup();
                changed = true;
            }
            return changed;
        }

        public void Shutdown()
        {
            if (mCurState != null)
            {
                StateMachineState state = mCurState;
                mCurState = null;
                state.Shutdown();
            }
            mPendingStateId = -1;
        }
    }
}
