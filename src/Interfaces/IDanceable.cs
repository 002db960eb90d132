/*
 * A music source that Sims can dance to. It reports whether a Sim is dancing solo, pushes a solo
 * dance at a given IDanceable, and supplies the you-should-dance definition and a dance motive
 * multiplier. Flags say whether it provides danceable music and allows dance, club dance, slow
 * dance and pet sing-along. DanceRadius gives a float radius.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.Actors;
	using Sims3.Gameplay.Interactions;
	using Sims3.Gameplay.Objects;
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface IDanceable : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		bool IsSimDancingSolo(Sim actor);

		void PushDanceSoloInteraction(Sim actor, IDanceable stereo, InteractionPriority priority);

		InteractionDefinition GetYouShouldDanceDefinition();

		float GetDanceMotiveMultiplier();

		bool ProvidesDanceableMusic
		{
			get;
		}

		bool AllowsDance
		{
			get;
		}

		bool AllowsClubDance
		{
			get;
		}

		bool AllowsSlowDance
		{
			get;
		}

		float DanceRadius
		{
			get;
		}

		bool AllowsPetSingAlong
		{
			get;
		}
	}
}
