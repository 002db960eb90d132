// Stand-in for the engine UI's online dating inbox; only its view of a message is used by the gameplay.
namespace Sims3.UI.OnlineDating
{
    public static class CheckMessagesDialog
    {
        public interface IOnlineDatingMessage
        {
            ulong OwnerId { get; }
        }
    }
}
