/*
 * Declares what an object must offer to take part in renovation checks: a comparison with another
 * object, a canonical object to stand for it, and a per-Sim test for penalizing obstructed slots.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.UI;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
	public interface IInteriorDesignerAwareObject : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		bool EqualsForPurposesOfRenovation(IGameObject obj);

		GameObject GetCanonicalObjectForRenovation();

		bool ShouldPenalizeForObstructedSlots(Sim sim);
	}
}
