namespace Sims3.Gameplay.Interfaces
{
    // A party situation, as code outside the situations sees it. Party implements it.
    public interface IParty
    {
    }
}
