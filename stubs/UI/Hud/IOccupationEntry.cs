// Stand-in for the engine UI's view of an occupation shown in the career panel.
namespace Sims3.UI.Hud
{
    public interface IOccupationEntry
    {
        ulong CareerGuid { get; }
        string CareerName { get; }
        bool IsActive { get; }
        ulong ActiveCareerLotID { get; }
    }
}
