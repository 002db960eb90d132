// Stand-in for the engine UI's view of a recipe (shown in CAS as a favourite food).
namespace Sims3.UI.CAS
{
    public interface IRecipe
    {
        bool IsVegetarian { get; }
        bool HasVegetarianAlternative { get; }
    }
}
