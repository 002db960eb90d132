/*
 * Declares the queries an object answers about understanding glow: whether to glow now, whether
 * the glow is positive, whether to consume sands, and which callback to run.
 */
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.ObjectComponents
{
	[Persistable]
	public interface ISandsOfUnderstandingable : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		bool CanTurnOnUnderstandingGlowNow();

		bool ShouldUnderstandingGlowBePositive();

		bool ShouldConsumeSandsOfUnderstanding();

		SandsOfUnderstandingComponent.OnGlowCallback GetOnGlowCallback();
	}
}
