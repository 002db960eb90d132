/*
 * Contract for viewable game objects that carry a world of origin and a creation date, and that
 * let a given Sim check, name and perform reminiscing about them.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.InteractionsShared
{
	public interface IReminiscable : IViewable, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent, IViewableBase
	{
		WorldName WorldOfOrigin
		{
			get;
		}

		DateAndTime CreationDate
		{
			get;
		}

		string GetReminisceInteractionName(Sim a);

		bool IsReminiscable(Sim a);

		void OnReminisce(Sim a);
	}
}
