// Stand-in for the engine's IHasScriptProxy: anything the engine can reach through a script proxy.
namespace Sims3.SimIFace
{
    public interface IHasScriptProxy
    {
        IScriptProxy Proxy { get; }
    }
}
