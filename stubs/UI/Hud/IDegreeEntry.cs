// Stand-in for the engine UI's view of a university degree shown in the degree panel.
namespace Sims3.UI.Hud
{
    public interface IDegreeEntry
    {
        uint DegreeGuid { get; }
        string DegreeName { get; }
        string DegreeIcon { get; }
        bool IsDegreeCompleted { get; }
    }
}
