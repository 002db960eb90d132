// Stand-in for the engine UI's passport request outcomes, sent back to the online passport service.
namespace Sims3.UI
{
    public enum PassportStatus : uint
    {
        Pending,
        Succeeded,
        Failed,
        Cancelled
    }
}
