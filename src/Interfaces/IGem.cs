/*
 * Declares a persisted gem that can be cut randomly for a Sim, with a cut copied from another gem,
 * or by cut name. It also reports its cut, name, collection state and Guid.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IGem : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		void CutGemWithRandomCut(Sim actor);

		void CutGemWithSameCut(IGem gemWithCutToCopy);

		void CutGem(string cutName);

		bool IsCut();

		string CutName
		{
			get;
		}

		string GemName
		{
			get;
		}

		bool HasBeenCollected
		{
			get;
		}

		RockGemMetal Guid
		{
			get;
		}
	}
}
