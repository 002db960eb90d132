/*
 * Declares persisted flowers that carry a settable color and a settable giver, with the giver held
 * as a ulong.
 */
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IFlowers : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		Sim.GiveFlowers.FlowerColor FlowerColor
		{
			get;
			set;
		}

		ulong FlowerGiver
		{
			get;
			set;
		}
	}
}
