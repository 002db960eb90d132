/*
 * Abstract game-object base marked INotHauntable, overriding the daily appreciate/depreciate and
 * initial depreciation hooks with empty bodies.
 */
namespace Sims3.Gameplay.Objects
{
	public abstract class EnvironmentObject : Abstracts.GameObject, Gameplay.Interfaces.INotHauntable
	{
		protected EnvironmentObject()
		{
		}

		public override void AppreciateDepreciateDailyUpdate()
		{
		}

		public override void InitialDepreciation()
		{
		}
	}
}
