// Stand-in for the engine UI's online dating body types.
namespace Sims3.UI.OnlineDating
{
    public enum DatingBodyTypes
    {
        Medium,
        Large,
        Athletic
    }
}
