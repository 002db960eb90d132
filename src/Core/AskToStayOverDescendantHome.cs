/*
 * Lets a player-directed Sim in the future world visit a descendant household's lot by ringing its
 * callbox or doorbell, opening the way to asking to stay over. Definition.Test checks the world,
 * the time of day and whether at least one household member qualifies by relationship. Run then
 * routes the actor to the lot, may hand the visit to a host found outside, and tries the callbox
 * and then the front door. If neither was reached, it falls back to routing onto the lot itself.
 * Once the actor has reached a bell, a door or the lot, the guest's visit situation is marked as a
 * descendant visit and the arrival is recorded through SimArrivedAtLot.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.TimeTravel;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Situations;
using Queries = Sims3.Gameplay.Queries;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Utilities;
using Sims3.UI;

namespace Sims3.Gameplay.Core
{
	public class AskToStayOverDescendantHome : Interaction<Sim, Lot>
	{
		new public class Definition : InteractionDefinition<Sim, Lot, AskToStayOverDescendantHome>
		{
			/// <summary>
			/// When false, Run skips the doorbell animation and the pet scratching at a plain front
			/// door, but the actor still routes to the door slots.
			/// </summary>
			public bool bRingDoorbell = true;
			/// <summary>
			/// Passed to Lot.CommonVisitTest as its time-of-last-visit flag.
			/// </summary>
			public bool mShouldTestTimeOfLastVisit = true;

			protected override string GetInteractionName(Sim a, Lot target, InteractionObjectPair interaction)
			{
				return Localization.LocalizeString(a.IsFemale, "Gameplay/Core/AskToStayOverDescendantHome:Visit", new object[0]);
			}

			protected override bool Test(Sim actor, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// Checks run from cheapest to most costly: world and autonomy first, then the
				// household, the shared visit test, the time window, and last the scan of each
				// household member's relationship.
				if (!GameUtils.IsFutureWorld())
				{
					return false;
				}
				if (isAutonomous)
				{
					return false;
				}
				Household household = target.Household;
				if (household == null || household.Sims.Count == 0 || !target.IsFutureDescendantLot)
				{
					return false;
				}
				if (!target.CommonVisitTest(actor, target, isAutonomous, mShouldTestTimeOfLastVisit, 0ul, ref greyedOutTooltipCallback))
				{
					return false;
				}

				// Outside the descendant ask-to-stay-over hours the interaction is hidden rather
				// than greyed out, because it returns false without setting a tooltip.
				if (!SimClock.IsTimeBetweenTimes(SimClock.HoursPassedOfDay, VisitSituation.AskToStayOverTimeStart_Descendants, VisitSituation.AskToStayOverTimeEnd_Descendants))
				{
					return false;
				}

				bool atLeastOne = false;
				bool bTooRecent = false;
				// Members are scanned in order. bTooRecent is cumulative, so once any relationship
				// granted stay-over permission fewer than AskToStayOverDaysPermission_Descendants
				// days ago, no later member can qualify. A member counts only if liking reaches
				// MinLTRToAskToStayOver, they are teen or older, and FutureDescendantService
				// reports them as the actor's descendant.
				foreach (Sim d in household.Sims)
				{
					Relationship dir = Relationship.Get(actor, d, false);
					if (dir != null)
					{
						// A zero tick count means that side of the relationship has never granted
						// permission, so it is skipped rather than measured as elapsed days.
						bTooRecent |= ((dir.mWhenAllowedToStayOverSimA.Ticks != 0L &&
										SimClock.ElapsedTime(TimeUnit.Days, dir.mWhenAllowedToStayOverSimA) < VisitSituation.AskToStayOverDaysPermission_Descendants) ||
									   (dir.mWhenAllowedToStayOverSimB.Ticks != 0L &&
									    SimClock.ElapsedTime(TimeUnit.Days, dir.mWhenAllowedToStayOverSimB) < VisitSituation.AskToStayOverDaysPermission_Descendants));
						if (!bTooRecent && dir.LTR.Liking >= MinLTRToAskToStayOver)
						{
							if (d.SimDescription.TeenOrAbove && FutureDescendantService.IsDescendantOf(d.SimDescription, actor.SimDescription))
							{
								atLeastOne = true;
								break;
							}
						}
					}
				}
				// With no qualifying descendant, a recent permission hides the interaction
				// silently; otherwise the player sees the NoDescendantHome tooltip below.
				if (!atLeastOne)
				{
					if (bTooRecent)
					{
						return false;
					}
				}

				if (!atLeastOne)
				{
					greyedOutTooltipCallback =
						CreateTooltipCallback(Localization.LocalizeString("Gameplay/Core/AskToStayOverDescendantHome:NoDescendantHome", new object[0]));
					return false;
				}

				return true;
			}
		}

		private const string sLocalizationKey = "Gameplay/Core/AskToStayOverDescendantHome";

		// --Tunable settings--
		[Tunable,
		 TunableComment(
			 "Range -100 to 100: The min LTR for the social to be available.")]
		private static float kMinLTRToStayOver = 10;

		[Tunable,
		 TunableComment(
			 "Range -100 to 100: The min LTR for the lot interaction to be available.")]
		private static float kMinLTRToAskToStayOver = 10f;

		/// <summary>
		/// Both helpers prefix the name with this class's localization path and a colon, so "Visit"
		/// becomes "Gameplay/Core/AskToStayOverDescendantHome:Visit".
		/// </summary>
		protected static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString("Gameplay/Core/AskToStayOverDescendantHome" + ":" + name,
			                                   parameters);
		}

		protected static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, "Gameplay/Core/AskToStayOverDescendantHome" + ":" + name,
			                                   parameters);
		}

		public static readonly InteractionDefinition Singleton = new Definition();
		/// <summary>
		/// When true, Run asks the lot to move the actor away from the door after ringing, and that
		/// call's result decides whether the actor counts as arrived.
		/// </summary>
		protected bool mMoveAwayfromDoor = true;
		private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_ringbell");

		/// <summary>
		/// Sims travelling with the actor. The list is passed to the outdoor host hand-off, the
		/// fallback route and SimArrivedAtLot, and it starts empty.
		/// </summary>
		private List<Sim> mFollowers = new List<Sim>();

		public static float MinLTRToStayOver
		{
			get { return kMinLTRToStayOver; }
		}

		public static float MinLTRToAskToStayOver
		{
			get { return kMinLTRToAskToStayOver; }
		}

		/// <summary>
		/// Setting these skips the search for a host outside or the use of the callbox, leaving the
		/// door or the fallback route.
		/// </summary>
		public bool IgnoreOutdoorHosts = false;
		public bool IgnoreCallbox = false;

		protected override bool Run()
		{
			// broutedtobell records that the actor reached a callbox, bell or door, and it decides
			// both the fallback route and the arrival bookkeeping; bArrivedAtDoor is the value Run
			// returns.
			bool broutedtobell = false;
			Definition def = this.InteractionDefinition as Definition;

			if (def == null)
			{
				return false;
			}

			bool bArrivedAtDoor = false;

			// Door and callbox are looked up only on residential lots; elsewhere both stay null,
			// and Run goes straight to the fallback route.
			Door lotDoor = Target.IsResidentialLot ? Target.FindFrontDoor() : null;
			Callbox callbox = Target.IsResidentialLot ? Target.FindCallbox() : null;

			bool routedToMailbox = false;

			// multilevel residential lots have no front doors, so we must first
			// check to see if there's something to interact with
			if (NpcParty.TryGetNpcPartyOnLot(Target) == null)
			{
				// When an NPC party is on the lot, this whole block is skipped and broutedtobell
				// stays false, so the fallback route below takes the actor onto the lot.
				if (lotDoor != null || callbox != null)
				{
					Route routeHere = null;

					// From off the lot, the actor first tries the mailbox approach within
					// kMailboxRouteMin to kMailboxRouteMax. If that fails or ends off the lot, a
					// full route to the lot is planned, and a second failure ends Run with
					// FailedToStart.
					if (Actor.LotCurrent != Target)
					{
						routeHere = null;
						float mailboxMin = Lot.kMailboxRouteMin;
						float mailboxMax = Lot.kMailboxRouteMax;
						routedToMailbox = Target.RouteToMailbox(Actor, mailboxMin, mailboxMax,
						                                        ref routeHere);
						if (!routedToMailbox || Actor.LotCurrent != Target)
						{
							routeHere = Actor.CreateRoute();
							Target.PlanToLotEx(routeHere);
							Actor.RemoveExitReason(ExitReason.RouteFailed);
							routedToMailbox = Actor.DoRoute(routeHere);
							if (!routedToMailbox || Actor.LotCurrent != Target)
							{
								Actor.AddExitReason(ExitReason.FailedToStart);
								return false;
							}
						}
					}

					Sim host = null;

					if (!IgnoreOutdoorHosts)
					{
						host = Target.CheckForHostWhenVisiting(Actor as Sim, Target, null, null);
					}
     
					// When a host is found outside, the doorbell animation is suppressed for
					// this run only.
					bool ringDoorbell = def.bRingDoorbell;
					// Handing the visit to an outdoor host does not end Run; the actor still goes
					// on to the callbox or door below.
					if (host != null)
					{
						InteractWithHostOutside(host, mFollowers);

						//If we call the interaction OutdoorHost, we assume we want to watch it. We dont need to ring doorbell.
						ringDoorbell = false;
					}
					// Stamped before the callbox or door is tried, so the visit time is recorded
					// even when those steps fail and Run returns false.
					Target.TimeOfLastVisit = SimClock.CurrentTime();
					// The callbox is used only when its lot has a household and the actor reaches
					// its slot. If routing to the slot fails, the door branch is tried instead.
					if (IgnoreCallbox == false && callbox != null && callbox.LotCurrent.Household != null && Actor.RouteToSlot(callbox, (Slot)0x31229A4Cu))
					{
						broutedtobell = true;
						BeginCommodityUpdates();
						EnterStateMachine("callbox", "Enter", "x");
						AnimateSim("Exit");
						EndCommodityUpdates(true);


						// Takes the first household member who is at home, teen or older and
						// awake. If none is found, no call is placed, but the actor still routes
						// away.
						Sim resident = null;
						// search for someone at home to take the call
						foreach (Sim s in callbox.LotCurrent.Household.Sims)
						{
							if (s.IsAtHome && s.SimDescription.TeenOrAbove && !s.IsSleeping)
							{
								resident = s;
								break;
							}
						}

						if (resident != null)
						{
							//This is OK. It places a call on the current lot
							PhoneService.PlaceCall(new CallboxPhoneCall(resident, Actor.SimDescription, callbox),
							                       Callbox.kSimMinutesPhoneCallTimeout);
						}

						// route away
						Actor.RouteToPointRadialRange(callbox.PositionOnFloor, 3f, 5f);
					}
					else if (lotDoor != null)
					{
						// On lots with virtual residential slots, the actor routes through the
						// main front door instead of ringing. Reaching the door counts as
						// arriving.
						if (Target.HasVirtualResidentialSlots)
						{
							CommonDoor commonDoor = Target.GetFrontDoor(eFrontDoorType.Main);
							if (commonDoor != null)
							{
								Route rDoor = commonDoor.GetRouteThroughDoor(Actor);
								broutedtobell = Actor.DoRoute(rDoor);
								bArrivedAtDoor = broutedtobell;
							}

							// track multi-stage tutorial (92786: this is the only state where this is needed)
							if (broutedtobell && callbox == null)
							{
								Tutorialette.TriggerLesson(Lessons.Callbox, null);
							}
						}
						else
						{
							// standard NPC visitors (ask to stay over, virtual visitors, etc) will hit this system
							CommonDoor.tSide outdoorSide = lotDoor.GetOutdoorSide();
							// Routes to the door's routing slots on whichever side GetOutdoorSide
							// reports. Failing to reach any of them ends Run with FailedToStart.
							List<Slot> slots;
							if (outdoorSide == CommonDoor.tSide.Front)
							{
								slots = lotDoor.GetRoutingSlotsOnSide(Sims3.Gameplay.Abstracts.CommonDoor.tSide.Front);
							}
							else
							{
								slots = lotDoor.GetRoutingSlotsOnSide(Sims3.Gameplay.Abstracts.CommonDoor.tSide.Back);
							}

							Slot inUseSlot;
							if (!Actor.RouteToSlotListAndCheckInUse(lotDoor, slots.ToArray(), out inUseSlot))
							{
								Actor.AddExitReason(ExitReason.FailedToStart);
								return false;
							}
							else
							{
								// An electronic gate rings through its own interaction, queued as
								// a continuation of this one, and the actor is treated as arrived
								// without waiting for it.
								if (lotDoor is IElectronicGate)
								{
									IElectronicGate gate = lotDoor as IElectronicGate;
									InteractionDefinition ringBell = gate.GetRingSingleton();
									Actor.InteractionQueue.TryPushAsContinuation(this, ringBell, gate);
									bArrivedAtDoor = true;
									broutedtobell = true;
								}
								else
								{
									// ring doorbell
									broutedtobell = true;
									BeginCommodityUpdates();
									if (ringDoorbell)
									{
										if (Actor.IsHuman)
										{
											EnterStateMachine("ringDoorbell", "Enter", "x");
											// Script event 1001 in the doorbell clip calls
											// RingBell, so the bell sounds when the animation
											// reaches that event.
											AddOneShotScriptEventHandler(1001u, RingBell);
											AnimateSim("Exit");
										}
										else
										{
											// Non-human actors scratch instead. They route,
											// without passing through the door, to a scratch slot
											// chosen for the door in the actor's room, then react
											// and broadcast the doorbell effects. If that route
											// fails, commodity updates end unsuccessfully and Run
											// exits.
											Slot pickedScratchSlot = Sim.PetScratchAtDoor.
											                              GetScratchSlotForDoorInActorsRoom(
												                              Actor, lotDoor);
											if (!lotDoor.RouteSimToSlotWithoutPassingThroughDoor(Actor,
											                                                     pickedScratchSlot))
											{
												Actor.AddExitReason(ExitReason.FailedToStart);
												EndCommodityUpdates(false);
												return false;
											}
											Actor.PlayPetDoorReact(lotDoor);
											lotDoor.BroadcastDoorbellEffects();
										}
									}

									EndCommodityUpdates(true);

									// allow other sims in the way a chance to vacate the area
									if (mMoveAwayfromDoor)
									{
										bArrivedAtDoor = Target.MoveAwayFromDoor(Actor, Target);
									}
									else
									{
										bArrivedAtDoor = true;
									}
								}
							}
						}
					}
				}
			}

			// if we didnt just use the intermediate lot, this is our last-resort arrival
			if (!broutedtobell)
			{
				// Followers route with the actor and are validated afterwards. broutedtobell
				// becomes true only if the actor actually ends up on the target lot, whatever the
				// route result.
				Route route = Actor.CreateRoute();
				RoutePlanResult res = Target.PlanToLotEx(route);
				if (res.Succeeded())
				{
					BeginCommodityUpdates();
					bArrivedAtDoor = Actor.DoRouteWithFollowers(route, mFollowers);
					Lot.ValidateFollowers(mFollowers);
					EndCommodityUpdates(bArrivedAtDoor);
					broutedtobell = Actor.LotCurrent == Target;
				}
			}

			if (broutedtobell)
			{
				// Arrival bookkeeping runs only after a callbox, bell, door or the lot itself was
				// reached. Go-home interactions are removed once the visit is under way.
				var visitSit = VisitSituation.FindVisitSituationInvolvingGuest(Actor);
				//These are Descendants we have a very special interaction. Mark it.
				if (visitSit != null)
				{
					visitSit.IsVisitingDescendants = true;
				}

				SimArrivedAtLot(mFollowers);
				Sim.RemoveGoHomeInteractions(Actor, false);
			}


			// The result is bArrivedAtDoor, which is set by the door routes, the move-away step or
			// the fallback route.
			return bArrivedAtDoor;
		}

		protected virtual void SimArrivedAtLot(List<Sim> followers)
		{
			// Moves the visit situation to its rung-doorbell state, fires kVisitLot and stamps the
			// actor's last-visit time. Subclasses can override this to change what arrival does.
			VisitSituation.SetVisitToVisitorHasRungDoorbell(Actor, followers);
			EventTracker.SendEvent(EventTypeId.kVisitLot, Actor, Target);
			Actor.LastVisitedSomeone = SimClock.CurrentTime();
		}

		protected void InteractWithHostOutside(Sim host, List<Sim> followers)
		{
			// Sends the same event and last-visit stamp as SimArrivedAtLot, but hands the visit to
			// the host outside, passing this interaction's priority, autonomy and cancellability.
			VisitSituation.SetVisitToHostOutside(Actor, followers, host, mPriority, Autonomous,
			                                     CancellableByPlayer);
			EventTracker.SendEvent(EventTypeId.kVisitLot, Actor, Target);
			Actor.LastVisitedSomeone = SimClock.CurrentTime();
		}

		protected void RingBell(StateMachineClient sender, IEvent evt)
		{
			// Looks the front door up again when the event fires instead of reusing the door from
			// Run. It does nothing on non-residential lots or when there is no front door.
			Door lotDoor = Target.IsResidentialLot ? Target.FindFrontDoor() : null;

			if (lotDoor != null)
			{
				lotDoor.RingBell();
			}
		}

		public override ThumbnailKey GetIconKey()
		{
			// Builds the thumbnail from the precomputed hash of the ring-bell icon name, with a
			// fixed type and group zero.
			ResourceKey resKey = new ResourceKey(kIconNameHash, 0x2F7D0004u, 0u);

			return new ThumbnailKey(resKey, ThumbnailSize.Medium);
		}
	}
}
