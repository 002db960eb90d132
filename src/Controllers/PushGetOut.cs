/*
 * A solo interaction that takes the actor out of a given boat and queues PanicOnWater as the next
 * interaction. GetDefinition builds a definition that carries the boat, and both of its tests
 * always pass. Without a boat, Run does nothing and still returns true.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Controllers
{
	public class PushGetOut : Interaction<Sim, Sim>
	{
		private sealed class Definition : SoloSimInteractionDefinition<PushGetOut>
		{
			public Boat mBoat;

			public Definition()
			{
			}

			public Definition(Boat boat)
			{
				mBoat = boat;
			}

			protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return true;
			}


			public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return InteractionTestResult.Pass;
			}
		}

		public static InteractionDefinition GetDefinition(Boat boat)
		{
			return new Definition(boat);
		}

		protected override bool Run()
		{
			if (InteractionDefinition is Definition definition && definition.mBoat != null)
			{
				Sim[] sims = new Sim[1] { Actor };
				if (Actor.IsActiveSim)
				{
					// The plumb bob stays hidden until PanicOnWater's fade-in event or its Cleanup
					// shows it again.
					PlumbBob.HidePlumbBob();
				}
				definition.mBoat.GetOut(sims, false, true, false);
				PanicOnWater value = PanicOnWater.Singleton.CreateInstance(Actor, Actor, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, false) as PanicOnWater;
				// If PanicOnWater cannot be queued, its fade-in never runs. The sim is faded in
				// and the plumb bob shown here instead, so the sim is not left invisible.
				if (!Actor.InteractionQueue.AddNext(value))
				{
					Actor.FadeIn();
					PlumbBob.ShowPlumbBob();
				}
			}
			return true;
		}
	}
}
