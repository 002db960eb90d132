// Stand-in for the engine UI's view of a future descendant household.
namespace Sims3.UI.Dialogs
{
    public interface IDescendantHouseholdUiData
    {
    }
}
