/*
 * A Persistable bar contract that routes a bartender Sim to the bar and away from it, and exposes
 * the slot for a snack bowl.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.Actors;
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface IBar : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		/// <summary>
		/// The out flag reports whether the bartender's position is mirrored.
		/// </summary>
		bool RouteToBarAsBartender(Sim actor, out bool mirrored);

		bool RouteAwayFromBarAsBartender(Sim actor, bool doBartenderChecks);

		Slot SlotSnackBowl
		{
			get;
		}
	}
}
