/*
 * Contract exposing the quality of ingredients a grocery provides.
 */
using Sims3.Gameplay.Objects;

namespace Sims3.Gameplay.Abstracts
{
    public interface IGrocery
    {
        Quality QualityOfIngredients { get; }
    }
}
