// Stand-in for the engine UI's view of a time statue record.
namespace Sims3.UI.Dialogs
{
    public interface ITimeStatueUiData
    {
    }
}
