/*
 * Interaction usable on any game object by any actor: it always passes its availability test,
 * routes the actor to the target's TraySlotF slot, then runs a timed loop of 20.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Situations;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Autonomy;


namespace Sims3.Gameplay.Situations
{
	internal class UberClean : Interaction<IActor, IGameObject>
	{

		public static readonly InteractionDefinition Singleton = new Definition();

		private sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Interfaces.IActor, Sims3.Gameplay.Interfaces.IGameObject, UberClean>
		{
			protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
			{
				return "UberClean";
			}


			/// <summary>
			/// No conditions are checked, so the interaction is offered whether autonomous or not.
			/// </summary>
			protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return true;
			}
		}

		protected override bool Run()
		{
			// If routing fails the interaction ends unsuccessfully and no loop runs.
			if (!Actor.RouteToSlot(Target, Slot.TraySlotF))
			{
				return false;
			}

			DoTimedLoop(20);

			return true;
		}
	}
}
