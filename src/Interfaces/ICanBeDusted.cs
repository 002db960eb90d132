/*
 * An object that can be dusted. It routes for a given interaction instance and supplies the
 * DustingLoopState animation state and the SurfaceHeight at which dusting happens.
 */
namespace Sims3.Gameplay.Interfaces
{
	using static Sims3.Gameplay.ActiveCareer.ActiveCareers.PrivateEyeInteractions;
	using Sims3.Gameplay.Interactions;
	using Sims3.SimIFace;
	using Sims3.SimIFace.Enums;
	using System.Runtime.CompilerServices;

	public interface ICanBeDusted : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		bool RouteToObjectForDusting(InteractionInstance ii);

		DustingLoopState AnimationStateName
		{
			get;
		}

		SurfaceHeight HeightForDusting
		{
			get;
		}
	}
}
