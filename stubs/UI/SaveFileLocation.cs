// Stand-in for the engine UI's places save files are searched in.
namespace Sims3.UI
{
    public enum SaveFileLocation : uint
    {
        User = Sims3.SimIFace.WorldFileSearch.kSaveFiles
    }
}
