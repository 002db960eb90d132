/*
 * Persistable alchemy ingredient: type name, recipe ingredient type, cost, and a check for a
 * matching named cut.
 */
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
 public interface IAlchemyIngredient
	{
		string IngredientTypeName
		{
			get;
		}

		bool IsMatchingCut(string cutName);

		AlchemyRecipe.AlchemyIngredientType AlchemyIngredientType
		{
			get;
		}

		int Cost
		{
			get;
		}
	}
}
