using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Skills;
using System.Text;
using Sims3.Gameplay.Objects.FoodObjects;

namespace Sims3.Gameplay.Skills
{
	/// <summary>
	/// Event raised when a Sim learns a new <see cref="Recipe"/>.
	/// </summary>
	public class LearnRecipeEvent : Event
	{
		#region Event Methods

		protected LearnRecipeEvent() { }

		/// <summary>
		/// Event when a Sim learns a new <see cref="Recipe"/>.
		/// </summary>
		/// <param name="id">Event ID</param>
		/// <param name="a">The <see cref="IActor"/> that learned the recipe</param>
		/// <param name="r">New <see cref="Recipe"/></param>
		public LearnRecipeEvent(EventTypeId id, IActor a, Recipe r) : base(id, a, null)
		{
			// Only the recipe's key is stored, so the event holds a string rather than a reference
			// to the Recipe object.
			mRecipe = r.Key;
		}

		protected override void ToDetailedStringInternal(System.Text.StringBuilder builder)
		{
			// A null builder is skipped, so neither the base details nor the recipe line are
			// written.
			if (builder != null)
			{
				base.ToDetailedStringInternal(builder);
				builder.AppendLine(string.Format("Recipe: {0}", mRecipe));
			}
		}
		#endregion

		#region Event Properties

		public Recipe Recipe
		{
			get
			{
				// The key is looked up again on every read; this throws if the key is no longer in
				// NameToRecipeHash.
				return Recipe.NameToRecipeHash[mRecipe];
			}
		}
		#endregion
		/// <summary>
		/// Key of the learned Recipe.
		/// </summary>
		private string mRecipe;
	}
}
