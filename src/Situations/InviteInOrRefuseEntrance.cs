/*
 * Runs a hidden interaction that decides whether the actor lets the target sim in or turns it
 * away, based on the actor's Liking toward the target. It picks one of four socials by that Liking
 * and by whether the target is human, then pushes the chosen social onto the actor's queue as a
 * continuation of this interaction.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Situations
{
	public class InviteInOrRefuseEntrance : Interaction<Sim, Sim>
	{
		public static readonly Definition Singleton = new Definition();

		[DoesntRequireTuning]
		public sealed class Definition : InteractionDefinition<Sim, Sim, InviteInOrRefuseEntrance>
		{
			/// <summary>
			/// Blocks only a selectable actor acting autonomously; every other combination passes.
			/// </summary>
			protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				if (a.IsSelectable)
				{
					if (isAutonomous)
					{
						return false;
					}
				}
				return true;
			}
		}

		public override void ConfigureInteraction()
		{
			Hidden = true;
			base.ConfigureInteraction();
		}

		public override string GetInteractionName()
		{
			return "Invite In or Refuse Entrance";
		}

		protected override bool Run()
		{
			Socializing.Relationship relationship = Socializing.Relationship.Get(Actor, Target, false);
			InteractionDefinition interactionDefinition;
			InteractionInstance value = null;
			// A missing relationship skips this branch and leads to an invite. Liking exactly
			// equal to the threshold also invites, because the comparison is strict.
			if (relationship != null && relationship.LTR.Liking < VisitSituation.kLTRThresholdForInviteIn)
			{
				if (Target.IsHuman)
				{
					interactionDefinition = new NotAutonomousForSelectableSims("Refuse Entrance", new string[0], null, false);
				}
				else
				{
					interactionDefinition = ShooNeighborPet.Singleton;
				}
			}
			else if (Target.IsHuman)
			{
				interactionDefinition = new NotAutonomousForSelectableSims("Invite In", new string[0], null, false);
			}
			else
			{
				interactionDefinition = new NotAutonomousForSelectableSims("Pet On Floor Auto Accept", new string[0], null, false);
				// Only the pet invite branch notifies the visit situation here.
				VisitSituation.OnInvitedIn(Target);
			}
			if (interactionDefinition != null)
			{
				value = interactionDefinition.CreateInstance(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer);
			}
			// Returns false if no instance was created or the queue rejects the continuation.
			return value != null && Actor.InteractionQueue.TryPushAsContinuation(this, value);
		}
	}
}
