// Stand-in for the engine UI's connected-features dialog model (online friends).
namespace Sims3.UI
{
    public interface IConnectedDialogModel
    {
    }
}
