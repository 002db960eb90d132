// Stand-in for the engine's StateMachineState: one state of a script state machine (the game states); the machine calls
// Startup when it enters the state and Shutdown when it leaves it.
namespace Sims3.SimIFace
{
    public class StateMachineState
    {
        private readonly int mEnterId;
        private readonly int mExitId;
        private readonly string mName;

        public StateMachineState(int stateId, string name)
            : this(stateId, stateId, name)
        {
        }

        public StateMachineState(int enterId, int exitId, string name)
        {
            mEnterId = enterId;
            mExitId = exitId;
            mName = name;
        }

        public int StateId
        {
            get { return mEnterId; }
        }

        public int ExitId
        {
            get { return mExitId; }
        }

        public string Name
        {
            get { return mName; }
        }

        public virtual void Startup()
        {
        }

        public virtual void Shutdown()
        {
        }

        public override string ToString()
        {
            return mName;
        }
    }
}
