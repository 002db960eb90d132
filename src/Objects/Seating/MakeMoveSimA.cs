/*
 * Starts a seated cuddle between two Sims sitting in the same seating group. If their seats are
 * not adjacent, the Actor is queued to move to an empty seat beside Target and then to try again.
 * Otherwise the partner side MakeMoveSimB is queued on Target and the two Sims are synced; after
 * that the "Make Move" animation plays as an accept, a reject or a clumsier fail. On acceptance
 * the state machine already entered is handed to two new linked CuddleSeated instances, one queued
 * for each Sim, so the cuddle carries on without re-entering.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Objects.Seating
{
	public class MakeMoveSimA : SocialInteractionBase
	{
		[Tunable, TunableComment("Range: 0-100: Percent Chance of Failure result when MakeMove is Rejected")]
		private static int kChanceOfRejectedFailure = 50;
		[Tunable, TunableComment("Range: 0-100: Additional Percent Chance of Failure result when MakeMove is Rejected for a sim with the clumsy trait")]
		private static int kChanceOfRejectedFailureIfClumsy = 30;
		private const string sLocalizationKey = "Gameplay/Objects/Plumbing/HotTubBase/MakeMove:";
		public static readonly InteractionDefinition Singleton = new Definition();

		protected override bool Run()
		{
			Seat.EnsureLivingChairPosture(Actor);

			IHasSeatingGroup group = Actor.Posture.Container as IHasSeatingGroup;
			// The seating group is indexed by Sim to find the seat each one is in.
			Seat seatX = group.SeatingGroup[Actor];
			Seat seatY = group.SeatingGroup[Target];

			// Sync not possible, so the attempt ends and a hot tub Sim goes back to relaxing.
			if (!SafeToSync())
			{
				StartSeatedCuddleA.PushRelaxIfHottub(seatX, Autonomous, CancellableByPlayer);
				return false;
			}
			if (!seatX.IsAdjacentTo(seatY))
			{
				// Looks for an empty seat next to Target that the Actor can use.
				Seat adjacentButEmpty = seatY.GetEmptyAdjacentSeat(Actor);
				if (adjacentButEmpty != null)
				{
					InteractionInstance nextInteraction = seatX.CreateChangeSeatInteraction(adjacentButEmpty, GetPriority(), Autonomous, CancellableByPlayer);
					MakeMoveSimA ima = Singleton.CreateInstance(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer) as MakeMoveSimA;
					// The seat change is queued first and the retry after it, both as
					// continuations; returning true hands the rest of the work to them.
					Actor.InteractionQueue.PushAsContinuation(nextInteraction, true);
					Actor.InteractionQueue.PushAsContinuation(ima, true);
					return true;
				}
				
				// No free seat next to Target, so the attempt fails.
				StartSeatedCuddleA.PushRelaxIfHottub(seatX, Autonomous, CancellableByPlayer);
				return false;
			}

			StandardEntry(false);

			MakeMoveSimB data = MakeMoveSimB.Singleton.CreateInstance(Actor, Target, GetPriority(), Autonomous, CancellableByPlayer) as MakeMoveSimB;
			// Links the partner side and queues it for Target.
			LinkedInteractionInstance = data;
			Target.InteractionQueue.Add(data);

			// This side initiates; Target's level is reset so the wait below needs MakeMoveSimB to
			// set Started.
			Actor.SynchronizationRole = Sim.SyncRole.Initiator;
			Actor.SynchronizationLevel = Sim.SyncLevel.Started;
			Actor.SynchronizationTarget = Target;
			Target.SynchronizationLevel = Sim.SyncLevel.NotStarted;
			// Gives up if Target does not reach Started within 60, undoing StandardEntry first.
			if (!Actor.WaitForSynchronizationLevelWithSim(Target, Sim.SyncLevel.Started, 60f))
			{
				StartSeatedCuddleA.PushRelaxIfHottub(seatX, Autonomous, CancellableByPlayer);
				StandardExit(false, false);
				return false;
			}

			BeginCommodityUpdates();
			StartSocial("Make Move");
			// The partner ends the same way as this side.
			data.Rejected = Rejected;
			
			// Builds the animation with x as Actor, y as Target and the two seat hosts with their
			// IK suffixes.
			EnterStateMachine("SeatingCuddle", "EnterSitting", "x");
			
			SetActor("y", Target);
			EnterState("y", "EnterSitting");

			EnterState("SeatX", "EnterSitting");
			EnterState("SeatY", "EnterSitting");

			SetActor("SeatX", seatX.Host);
			SetParameter("SuffixX", seatX.IKSuffix);

			SetActor("SeatY", seatY.Host);
			SetParameter("SuffixY", seatY.IKSuffix);

			SetActor("surface", seatX.Host);

			// Mirrored when Target's seat is on the Actor's right; hot tub seats get their own
			// animation variant.
			bool mirrored = seatY == seatX.Right;
			SetParameter("IsMirrored", mirrored);
			bool isHottub = seatX is IHotTubSeat;
			SetParameter("IsHottub", isHottub);

			if (Rejected)
			{
				// With the tunables as set, a rejected move picks "Make Move Fail" 50 percent of
				// the time, or 80 percent (50 + 30) for a clumsy Sim, and "Make Move Reject"
				// otherwise.
				int chanceOfFailure = kChanceOfRejectedFailure;
				if (Actor.HasTrait(TraitNames.Clumsy))
				{
					chanceOfFailure += kChanceOfRejectedFailureIfClumsy; // add extra failure chance
				}
				string stateName = RandomUtil.RandomChance(chanceOfFailure) ? "Make Move Fail" : "Make Move Reject";

				EventTracker.SendEvent(EventTypeId.kFailedAtMakingAMove, Actor, Target);
				// The same state is requested for each of the four actors, with y last and the
				// only request passed true; a rejection then exits sitting.
				mCurrentStateMachine.RequestState(false, "x", stateName);
				mCurrentStateMachine.RequestState(false, "SeatX", stateName);
				mCurrentStateMachine.RequestState(false, "SeatY", stateName);
				mCurrentStateMachine.RequestState(true, "y", stateName);
				mCurrentStateMachine.RequestState(null, "ExitSitting");
			}
			else
			{
				string stateName = "Make Move Accept";
				mCurrentStateMachine.RequestState(false, "x", stateName);
				mCurrentStateMachine.RequestState(false, "SeatX", stateName);
				mCurrentStateMachine.RequestState(false, "SeatY", stateName);
				mCurrentStateMachine.RequestState(true, "y", stateName);
			}

			EndCommodityUpdates(!Rejected);

			// Completes the sync that MakeMoveSimB is waiting on.
			Actor.SynchronizationLevel = Sim.SyncLevel.Completed;
			if (Rejected)
			{
				StartSeatedCuddleA.PushRelaxIfHottub(seatX, Autonomous, CancellableByPlayer);
			}
			else
			{
				// On acceptance csa goes on the Actor's queue and csb on Target's; both get the
				// same seats, so the Actor, who sits in seatX, is the master, and both share the
				// state machine already running.
				InteractionPriority priority = new InteractionPriority(InteractionPriorityLevel.Zero);
				CuddleSeated csa = CuddleSeated.Singleton.CreateInstance(Target, Actor, priority, false, CancellableByPlayer) as CuddleSeated;
				// Only csa takes over this social's effect, and only csa is given the link to csb;
				// CuddleSeated fills in the other side through EnsureLinkedInteraction.
				csa.AdoptSocialEffect(this);
				csa.SeatX = seatX;
				csa.SeatY = seatY;
				csa.mCurrentStateMachine = this.mCurrentStateMachine;
				CuddleSeated csb = CuddleSeated.Singleton.CreateInstance(Actor, Target, priority, false, CancellableByPlayer) as CuddleSeated;
				csb.SeatX = seatX;
				csb.SeatY = seatY;
				csb.mCurrentStateMachine = mCurrentStateMachine;
				csa.LinkedInteractionInstance = csb;
				Actor.InteractionQueue.Add(csa);
				Target.InteractionQueue.Add(csb);

				// Each Sim gets a social event and a cuddled event, with the flag on the social
				// event set only for Target's side.
				EventTracker.SendEvent(new SocialEvent(EventTypeId.kSocialInteraction, Actor, Target, "Cuddle", false, !Rejected, false, CommodityTypes.Undefined));
				EventTracker.SendEvent(new SocialEvent(EventTypeId.kSocialInteraction, Target, Actor, "Cuddle", true, !Rejected, false, CommodityTypes.Undefined));
				EventTracker.SendEvent(EventTypeId.kCuddled, Actor, Target);
				EventTracker.SendEvent(EventTypeId.kCuddled, Target, Actor);
			}
			StandardExit(false, false);

			return !Rejected;
		}

		private sealed class Definition : InteractionDefinition<Sim, Sim, MakeMoveSimA>
		{
			protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// A Sim cannot make a move on itself, and Unflirty Sims never do.
				if (actor == target)
				{
					return false;
				}
				if (actor.HasTrait(TraitNames.Unflirty))
				{
					return false;
				}
				if (actor.CanHaveRomanceWith(target))
				{
					// A relationship must already exist and not yet be romantic; without one, or
					// if romance is not possible, the test fails.
					Relationship relationship = Relationship.Get(actor, target, false);
					if (relationship != null && !relationship.AreRomantic())
					{
						ActionData actionData = ActionData.Get("Make Move");
						// Liking must lie inside the "Make Move" action's LTR range, ends
						// included, before cuddling itself is checked.
						if (relationship.LTR.Liking < actionData.LTRMin)
						{
							return false;
						}
						if (relationship.LTR.Liking > actionData.LTRMax)
						{
							return false;
						}
						return StartSeatedCuddleA.Definition.CanCuddle(actor, target, ref greyedOutTooltipCallback, false);
					}
				}

				return false;
			}

			protected override string GetInteractionName(Sim actor, Sim target, Sims3.Gameplay.Autonomy.InteractionObjectPair iop)
			{
				// The first matching trait or buff picks the name, in this order: Charismatic or
				// CheeryCherry, then Daredevil or Blizzard, then Shy, then Brave.
				if (actor.HasTrait(TraitNames.Charismatic) || actor.BuffManager.HasElement(BuffNames.CheeryCherry))
				{
					return Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/Plumbing/HotTubBase/MakeMove:Charismatic");
				}
				else if (actor.HasTrait(TraitNames.Daredevil) || actor.BuffManager.HasElement(BuffNames.Blizzard))
				{
					return Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/Plumbing/HotTubBase/MakeMove:Daredevil");
				}
				else if (actor.HasTrait(TraitNames.Shy))
				{
					return Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/Plumbing/HotTubBase/MakeMove:Shy");
				}
				else if (actor.HasTrait(TraitNames.Brave))
				{
					return Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/Plumbing/HotTubBase/MakeMove:Brave");
				}
				return base.GetInteractionName(actor, target, iop);
			}
		}
	}
}
