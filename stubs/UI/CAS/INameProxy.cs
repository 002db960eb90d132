// Stand-in for the engine UI's name proxy: anything the UI can name (a sim, a saved subject).
namespace Sims3.UI.CAS
{
    public interface INameProxy
    {
        string FirstName { get; }
        string LastName { get; }
        string FullName { get; }
        bool IsFemale { get; }
    }
}
