/*
 * Runs the ongoing seated cuddle for one Sim of a pair; each Sim has its own instance, and the
 * instance whose Actor sits in SeatX is master and owns the shared "SeatingCuddle" state machine.
 * Run syncs both Sims, has the master either enter the state machine fresh or continue one it
 * already holds, then loops until an exit reason arrives. When a nested social such as a kiss
 * interrupts, the animation and social context are kept for it to use; otherwise the master plays
 * ExitSitting. CuddleSwap exchanges the seats in both instances and moves the state machine across
 * so it stays with whichever instance is master.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects.Environment;

namespace Sims3.Gameplay.Objects.Seating
{
	public class CuddleSeated : SwappableSocialInteraction<CuddleSeated>
	{
		public static readonly InteractionDefinition Singleton = new Definition();
		public Seat SeatX;
		public Seat SeatY;

		protected override bool Run()
		{
			SetPriority(new InteractionPriority(InteractionPriorityLevel.Zero));
			Cancelled = false;
			// If the partner cannot be synced, the cuddle ends and a hot tub Sim is sent back to
			// relaxing.
			if (!StartSync(ShouldBeMaster(), true))
			{
				PushRelaxIfHottub();
				return false;
			}

			if (ShouldBeMaster())
			{
				StartSocialContext();
				InitiateSocialUI(Actor, Target);

				if (mCurrentStateMachine == null)
				{
					EnterStateMachine("SeatingCuddle", "EnterSitting", "x", "y");
					SetActorsAndParameters();
					AnimateJoinSims("CuddleIdle");
					FinishSocial("Cuddle", true);
				}
				else
				{
					// An existing state machine is continued instead of re-entered: "Cuddle" if an
					// exit reason is already pending, otherwise "CuddleIdle".
					string state = Actor.HasExitReason() ? "Cuddle" : "CuddleIdle";
					mCurrentStateMachine.RequestState(null, state);
				}
			}

			StandardEntry(false);
			EnsureLinkedInteraction();

			BeginCommodityUpdates();

			Actor.BuffManager.RemoveElement(BuffNames.Lonely);
			bool completed = DoLoop();
			// Stays true unless OnHigherPriorityNext handed the Sims over to a nested social.
			bool exited = true;
			if (Actor.HasExitReason(ExitReason.HigherPriorityNext))
			{
				CopyExitReasonToLinkedInteraction();

				exited = OnHigherPriorityNext();
			}
			if (exited)
			{
				// Makes the partner's OnHigherPriorityNext also report an exit instead of starting
				// a nested social.
				ForceExitNested = true; // Early exit is wanted
			}

			if (ShouldBeMaster())
			{
				// When nesting, ExitSitting is skipped so the nested social can request states on
				// this still-running state machine.
				if (exited)
				{
					mCurrentStateMachine.RequestState(null, "ExitSitting");
					FinishSocialContext();
				}
			}

			FinishLinkedInteraction(ShouldBeMaster());

			EndCommodityUpdates(completed);

			if (exited)
			{
				PushRelaxIfHottub();
			}

			StandardExit(false, false);
			WaitForSyncComplete();

			return completed;
		}

		public bool ShouldBeMaster()
		{
			// Master is decided by seat, not by who started the cuddle, so it changes after
			// CuddleSwap.
			return SeatX.ContainedSim == Actor;
		}

		void SetActorsAndParameters()
		{
			// Mirrored when SeatY is the seat on SeatX's right.
			bool mirrored = SeatY == SeatX.Right;

			SetActor("x", SeatX.ContainedSim);
			SetActor("y", SeatY.ContainedSim);

			SetActor("surface", SeatX.Host);

			SetActor("SeatX", SeatX.Host);
			SetParameter("SuffixX", SeatX.IKSuffix);

			SetActor("SeatY", SeatY.Host);
			SetParameter("SuffixY", SeatY.IKSuffix);

			SetParameter("IsMirrored", mirrored);
		}

		public override bool DoLoop(ExitReason loopExitReasons, InsideLoopFunction loopMe, SimIFace.StateMachineClient smc)
		{
			UpdateSocial("Cuddle");
			return base.DoLoop(loopExitReasons, loopMe, smc);
		}

		internal void CuddleSwap()
		{
			// Only the master holds the state machine, so a non-master call is forwarded to the
			// partner.
			if (!ShouldBeMaster())
			{
				OtherBaseInteraction.CuddleSwap();
				return;
			}
			
			AnimateSim("CuddleSwap");
			Seat swap = SeatY;
			Seat swap2 = SeatX;
			// Both instances get the swapped seats; the Sims stay put, so the partner's Actor is
			// now in SeatX and the partner becomes master.
			OtherBaseInteraction.SeatX = SeatX = swap;
			OtherBaseInteraction.SeatY = SeatY = swap2;

			// Rebinds x and y to the Sims now in the swapped seats.
			SetActorsAndParameters();
			AnimateSim("Cuddle");

			// Flip over our interaction and clear out ours
			OtherBaseInteraction.mCurrentStateMachine = mCurrentStateMachine;
			mCurrentStateMachine = null;
		}

		public void EnsureMaster()
		{
			if (!ShouldBeMaster())
			{
				CuddleSwap();
			}
		}

		private void PushRelaxIfHottub()
		{
			// Only hot tub seats get a relax push, using the seat that holds this Actor.
			if (SeatX is IHotTubSeat)
			{
				Seat seat = null;
				if (SeatX.ContainedSim == Actor)
				{
					seat = SeatX;
				}
				else
				{
					seat = SeatY;
				}
				StartSeatedCuddleA.PushRelaxIfHottub(seat, Autonomous, CancellableByPlayer);
			}
		}

		private sealed class Definition : InteractionDefinition<Sim, Sim, CuddleSeated>
		{
			protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return true;
			}
		}
	}
}
