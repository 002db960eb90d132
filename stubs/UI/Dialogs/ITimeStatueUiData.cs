// Stand-in for the engine UI's view of a time statue record.
using Sims3.UI.CAS;

namespace Sims3.UI.Dialogs
{
    public interface ITimeStatueUiData
    {
        IMiniSimDescription GetCurrentRecordHolder();
    }
}
