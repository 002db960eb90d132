namespace Sims3.Gameplay.Interfaces
{
    // Marks a career opportunity that asks the Sim to stay late at work.
    public interface IStayLateOpportunity
    {
    }
}
