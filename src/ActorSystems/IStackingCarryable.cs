/*
 * Persistable carryable that stacks with other stacking carryables and exposes the bottom and top
 * of the stack and the list of stacked objects.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.ActorSystems
{
	[Persistable]
	public interface IStackingCarryable : ICarryable, IBaseCarryable, IHasRouteRadius
	{
		/// <summary>
		/// Returns whether stacking with the other object succeeded.
		/// </summary>
		bool StackWith(IStackingCarryable otherObj);
		IStackingCarryable GetBottomOfStack();
		IStackingCarryable GetTopOfStack();
		List<IStackingCarryable> StackList
		{
			get;
		}
	}
}
