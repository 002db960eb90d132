/*
 * Persistable contract for degree-linked objects: it checks whether the object suits a degree and
 * returns a randomly chosen lab InteractionDefinition for that degree.
 */
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
	 public interface IAcademicLabObject : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
    {
		bool IsObjectValidForAssociatedDegree(AcademicDegreeNames degree);

		InteractionDefinition GetRandomLabInteractionForAssociatedDegree(AcademicDegreeNames degree);
    }
}
