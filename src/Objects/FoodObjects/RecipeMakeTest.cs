/*
 * Decides whether a Sim can make ambrosia: the cook's cooking, gardening and fishing skill levels
 * must each reach the matching threshold on Recipe.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;


namespace Sims3.Gameplay.Objects.FoodObjects
{
	public class RecipeMakeTest
	{
		public static bool AmbrosiaMakeTest(Sim cook)
		{
			// Each comparison uses >=, so reaching a threshold exactly passes, and one skill below
			// its threshold fails the whole test.
			return cook.SkillManager.GetSkillLevel(SkillNames.Cooking) >= Recipe.CookingSkillForAmbrosia && cook.SkillManager.GetSkillLevel(SkillNames.Gardening) >= Recipe.GardeningSkillForAmbrosia && cook.SkillManager.GetSkillLevel(SkillNames.Fishing) >= Recipe.FishingSkillForAmbrosia;
		}
	}
}
