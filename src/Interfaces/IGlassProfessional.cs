/*
 * Extends IGlass with an instance name, the contained Drink type brought in by the static using of
 * Bartending, and an OnPoured hook.
 */
using Sims3.Gameplay.ActorSystems;
using static Sims3.Gameplay.Skills.Bartending;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IGlassProfessional : IGlass, ICarryable, IBaseCarryable, IHasRouteRadius, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		string ObjectInstanceName
		{
			get;
		}

		Drink ContainedDrink
		{
			get;
		}

		void OnPoured();
	}
}
