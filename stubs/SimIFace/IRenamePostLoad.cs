// Stand-in for the engine's IRenamePostLoad: an object whose fields were renamed ([Rename]) is told after loading, so it can carry the old values over.
namespace Sims3.SimIFace
{
    public interface IRenamePostLoad
    {
        void RenamePostLoad();
    }
}
