/*
 * Declares a statue that reports its TimeStatueType and the id of the Sim it represents, and is
 * built from a SimDescription.
 */
using Sims3.Gameplay.TimeTravel;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	public interface ITimeStatue : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		TimeStatueType GetTimeStatueType();

		ulong GetRepresentedSimId();

		bool BuildStatue(CAS.SimDescription newSim);
	}
}
