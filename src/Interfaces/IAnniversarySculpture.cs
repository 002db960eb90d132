/*
 * Persistable sculpture contract with four settable fields: a Sim's first name, a year count, a
 * workplace name and a firefighter flag.
 */
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
 public interface IAnniversarySculpture : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		string SimFirstName
		{
			get;
			set;
		}

		int NumYears
		{
			get;
			set;
		}

		string WorkPlaceName
		{
			get;
			set;
		}

		bool IsFirefighter
		{
			get;
			set;
		}
	}
}
