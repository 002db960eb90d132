/*
 * Runs a delivery: the Actor brings something to the Target and talks to them. Run fixes the
 * outcome from ShouldDeliverSucceed, then queues a WaitForSim on the target to hold them in place
 * and routes the actor to the delivery lot. It waits until the target can be reached, then plays a
 * talk animation ending friendly or awkward. Virtual hooks let subclasses pick the lot and outcome
 * and add work before the wait, after routing fails, after either animation and before exit.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.UI;

using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.CAS;


using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Opportunities
{
	public class DeliverInteraction : SocialInteraction
	{
	   	protected bool bSuccess;
		protected WaitForSim inst;

	   	protected override bool Run()
	   	{
			// The outcome is decided before any routing and returned at the end.
			bSuccess = ShouldDeliverSucceed();

			PrePushWait();
			WaitForSim.Definition def = new WaitForSim.Definition(GetWaitInteractionName, RouteToGoodLocationForWait, WaitBehavior);
			// The wait starts at critical NPC priority and is lowered to non-critical once the
			// actor arrives.
			inst = def.CreateInstance(this.Actor, this.Target, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior, -2) , true, true) as WaitForSim;

			// This is a little kludge we put in to make NPC delivery be a bit nicer.
	   		Target.InteractionQueue.Add(inst);

			Target.Autonomy.SetIsHighAutonomyLOD(true);

			Lot lotForDelivery = GetLotForDelivery();

			if (this.Actor.LotCurrent != lotForDelivery)
			{
				bool routeSuccess = false;
				// A world lot has no lot route, so the actor routes to within kGoToRouteRadius of
				// the target instead.
				if (lotForDelivery.IsWorldLot)
				{
					routeSuccess = this.Actor.RouteToDynamicObjectRadius(this.Target, OpportunityManager.kGoToRouteRadius);
				}
				else
				{
					routeSuccess = this.Actor.RouteToLot(lotForDelivery.LotId);
				}

				// On a failed route, the target's wait is withdrawn before the hook runs, so the
				// target is not left waiting.
				if (!routeSuccess)
				{
					Target.InteractionQueue.RemoveInteractionByRef(inst);
					this.PostRouteFail();
					return false;
				}
			}
		
			// Until the Sim arrives or the target is standing around idle
			while (Target.InteractionQueue.HasInteraction(inst))
			{
				// The actor keeps waiting on a residential lot while the target is indoors outside
				// a public room and the actor has not been greeted there.
				bool forceWaiting = (lotForDelivery.IsResidentialLot && !Target.IsOutside && !Target.IsInPublicResidentialRoom && !this.Actor.IsGreetedOnLot(lotForDelivery));

				// Stops waiting once the target is on the delivery lot, no forced wait applies and
				// the target is not swimming. The loop also ends when the wait leaves the target's
				// queue.
				if (Target.LotCurrent == lotForDelivery && !forceWaiting && !(Target.Posture is SwimmingInPool))
				{
					break;
				}

				// If the actor gets an exit reason, the target's wait is cancelled as UserCanceled
				// and the delivery fails.
				if (this.Actor.WaitForExitReason(1.0f, ExitReason.Default))
				{
					this.Target.AddExitReason(ExitReason.UserCanceled);
					return false;
				}
			}

	   		inst.SetPriority(InteractionPriorityLevel.NonCriticalNPCBehavior);
			// Let our target animate again.
	   		PostPushWait();

			// Starts the social, with the target's side labelled Listen.
			InteractionDefinition socialDef = new SocialInteractionB.Definition(null, Localization.LocalizeString(Actor.IsFemale, "Gameplay/Excel/Socializing/ActionNames:Listen"), false);
			if (this.BeginSocialInteraction(socialDef, false, true))
			{
				BeginCommodityUpdates();
				// Both sims enter and talk, then play friendly or awkward according to bSuccess,
				// which also picks the success or fail hook.
				mCurrentStateMachine = StateMachineClient.Acquire(Simulator.CurrentTask, "social_neutral_talk");

				this.mCurrentStateMachine.SetActor("x", Actor);
				this.mCurrentStateMachine.SetActor("y", Target);
				this.mCurrentStateMachine.EnterState(new string[] { "x", "enter" });
				this.mCurrentStateMachine.EnterState(new string[] { "y", "enter" });

				mCurrentStateMachine.RequestState(false, "y", new string[] { "talk" });
				mCurrentStateMachine.RequestState(true, "x", new string[]{ "talk" });
				if (bSuccess)
				{
					mCurrentStateMachine.RequestState(false, "y", new string[] { "friendly" } );
					mCurrentStateMachine.RequestState(true, "x", new string[]{ "friendly" });
					PostAnimateSuccess();
				}
				else
				{
					mCurrentStateMachine.RequestState(false, "y", new string[] { "awkward" } );
					mCurrentStateMachine.RequestState(true, "x", new string[]{ "awkward" });
					PostAnimateFail();
				}

				EndCommodityUpdates(true);
			}


			Actor.ClearSynchronizationData();

			PreExit();

	   		return bSuccess;
	   	}

		protected virtual string GetWaitInteractionName( Sim actor, Sim target )
		{
			return WaitForSim.DefaultGetInteractionName( actor, target );
		}

		/// <summary>
		/// Routing delegate handed to the WaitForSim. It is satisfied if the sim is already on the
		/// delivery lot and that lot is a world lot, non-residential, or one the other sim is
		/// greeted on; a swimming sim first routes to the pool edge. Otherwise it tries the lot's
		/// mailbox, then a lot route, but only when RoomId is not 0.
		/// </summary>
		protected virtual bool RouteToGoodLocationForWait( Sim actor, Sim target )
		{
			Lot targetLot = GetLotForDelivery();

			// Always wait in the same place we deliver to.
			bool okToWait = actor.LotCurrent == targetLot;

			if (okToWait)
			{
				// It is ok to wait if the destination is a world lot.
				if (targetLot.IsWorldLot)
				{
					return true;
				}

				if (!targetLot.IsResidentialLot || target.IsGreetedOnLot(targetLot))
				{
					SwimmingInPool pool = actor.Posture as SwimmingInPool;
					if (pool != null)
					{
						if (!pool.ContainerPool.RouteToEdge(actor))
						{
							return false;
						}
					}

					return true;
				}
			}

			// First try to deliver it over at the mailbox
			if (Mailbox.RouteToMailboxOnLot(actor, targetLot))
			{
				return true;
			}
			else if (actor.RoomId != 0 && actor.RouteToLot(targetLot.LotId))
			{
				return true;
			}

			return false;
		}

		protected virtual bool WaitBehavior( Sim actor, Sim target )
		{
			return WaitForSim.DefaultWaitBehavior( actor, target );
		}

		protected virtual bool ShouldDeliverSucceed()
		{
			return true;
		}

		protected virtual void PrePushWait()
		{
		}

		protected virtual void PostPushWait()
		{
		}

		/// <summary>
		/// The default delivers to whatever lot the target is on when this is called, which Run and
		/// the routing delegate each query separately.
		/// </summary>
		protected virtual Lot GetLotForDelivery()
		{
			return this.Target.LotCurrent;
		}

		protected virtual void PostRouteFail()
		{
		}

		protected virtual void PostAnimateSuccess()
		{
		}

		protected virtual void PostAnimateFail()
		{
		}

		protected virtual void PreExit()
		{
		}
	}
}
