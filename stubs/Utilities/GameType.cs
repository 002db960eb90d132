// Stand-in for the engine's file kinds a world file search lists; GameType is the saved games.
namespace Sims3.Utilities
{
    public enum GameType : uint
    {
        GameType = Sims3.SimIFace.WorldFileSearch.kSaveFiles
    }
}
