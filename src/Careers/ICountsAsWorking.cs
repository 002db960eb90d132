/*
 * Declares an empty marker interface that types opt into by implementing it.
 */
namespace Sims3.Gameplay.Careers
{
    public interface ICountsAsWorking
    {
    }
}
