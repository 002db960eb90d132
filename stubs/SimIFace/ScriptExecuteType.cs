// Stand-in for the engine's ScriptExecuteType: how the simulator runs a script object (never, each tick, on its own task).
namespace Sims3.SimIFace
{
    public enum ScriptExecuteType
    {
        None = 0,
        NeverRun = None,
        Normal = 1,
        Threaded = 2,
        ScriptExecuteTypeSimulate = Threaded,
        Logic = 3,
        Priority = 4,
        Background = 5,
        Periodic = 6,
        DefaultSeperateThread = 7,
        Universe = 8,
        ParentSpaceThatRequiresSimulation = 9,
        kScriptExecute_IfLoaded = 10
    }
}
