/*
 * Adds a path string, fixed at construction, to an interaction-object pair; the pair builds its
 * tuning the same way as the base class.
 */
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
namespace Sims3.Gameplay.Autonomy
{
	public class IopWithPrependedPath : InteractionObjectPair
	{
		private string mPrependPath;
		public string PrependPath
		{
			get
			{
				return mPrependPath;
			}
		}
		public IopWithPrependedPath()
		{
		}
		public IopWithPrependedPath(InteractionDefinition interaction, IGameObject targetObject, string prependPath)
			: base(interaction, targetObject)
		{
			mPrependPath = prependPath;
		}
	}
}
