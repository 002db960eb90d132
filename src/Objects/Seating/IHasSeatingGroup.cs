/*
 * A persistable game object exposes its SeatingGroup through a read-only property that each
 * implementer supplies.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Objects.Seating;

[Persistable]
public interface IHasSeatingGroup : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
{
	SeatingGroup SeatingGroup { get; }
}
