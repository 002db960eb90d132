/*
 * Game-object contract exposing only the RecipeKey string; unlike most interfaces here it has no
 * Persistable attribute.
 */
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	 public interface IAlchemyObject : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		string RecipeKey
		{
			get;
		}
	}
}
