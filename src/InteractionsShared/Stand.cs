/*
 * Stands a seated sim up from the target: it stops overlays, moves a right-hand object that uses
 * carry sit transitions into the carry state, and runs the sittable's stand-and-exit on the
 * current sitting state machine. It then checks that the posture actually changed before releasing
 * the seat reservation, removing Comfy and telling the posture that the seat is free. Success
 * means no exit reason was recorded.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;

namespace Sims3.Gameplay.InteractionsShared
{
	public sealed class Stand : Interaction<Sim, GameObject>
	{
		public static readonly InteractionDefinition Singleton = new Definition();
		protected override bool Run()
		{
			SittingPosture sittingPosture = Actor.Posture as SittingPosture;
			Actor.OverlayComponent.StopAllOverlays();
			ISittable sittable = SittingHelpers.CastToSittable(Target);
			bool flag = Actor.CarryStateMachine != null && Actor.GetObjectInRightHand() is IUseCarrySitTransitions;
			if (flag)
			{
				Actor.CarryStateMachine.RequestState(false, "x", "Carry");
			}
			if (sittable != null && sittingPosture != null)
			{
				// The target is bound as "surface" only when the state machine declares that
				// actor.
				if (sittingPosture.CurrentStateMachine.HasActorDefinition("surface"))
				{
					sittingPosture.CurrentStateMachine.SetActor("surface", Target);
				}
				sittable.StateMachineStandAndExit(Actor, sittingPosture.CurrentStateMachine);
			}
			else
			{
				// If the sim is sitting but the target is not sittable, the posture stays the same
				// and the check below returns false.
				Actor.AddExitReason(ExitReason.FailedToStart);
			}
			// A sim that is not sitting, or is still in the same posture, means the stand did not
			// happen.
			if (sittingPosture == null || Actor.Posture == sittingPosture)
			{
				return false;
			}
			// The reservation belongs to the posture's container, which is looked up again here
			// instead of reusing the target.
			sittable = SittingHelpers.CastToSittable(sittingPosture.Container as GameObject);
			SittingHelpers.UnreserveSittable(this, sittable, sittingPosture.Part.Target);
			// Comfy is removed only when the vacated seat has a positive comfort score.
			if (sittable.ComfyScore > 0)
			{
				Actor.BuffManager.RemoveElement(BuffNames.Comfy);
			}
			if (sittingPosture != null)
			{
				sittingPosture.OnSeatVacated();
			}
			return !Actor.HasExitReason();
		}

		private sealed class Definition : InteractionDefinition<Sim, GameObject, Stand>
		{
			protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// Offered whenever the current posture counts as sitting on this target.
				return a.Posture != null && a.Posture.Satisfies(CommodityKind.Sitting, target);
			}
		}
	}
}
