// Stand-in for the engine's IScriptProxy: the engine-side handle that binds a script object to its ObjectGuid.
namespace Sims3.SimIFace
{
    public interface IScriptProxy
    {
        ObjectGuid ObjectId { get; set; }

        IScriptLogic Target { get; }

        void OnReset();

        ResourceKey GetResourceKey();
    }
}
