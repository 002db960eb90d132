// Stand-in for the engine's IScriptLogic: the script object the engine drives (init, simulate, stop, dispose).
namespace Sims3.SimIFace
{
    public interface IScriptLogic : IHasScriptProxy
    {
        new IScriptProxy Proxy { get; set; }

        ScriptExecuteType Init(bool postLoad);

        void Simulate();

        void Stop();

        void Dispose();

        void OnReset();
    }
}
