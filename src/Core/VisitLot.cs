/*
 * Sends a sim, and any sims following it, to a lot as a visitor and starts the visit there.
 * Definition picks the menu label from the lot, its household and any NPC party, and gates the
 * action through the lot's common visit test. Run gathers followers and routes toward the mailbox
 * or onto the lot. It then hands the visit to a host found outside, uses a callbox, rings or
 * scratches at the front door, or simply walks onto the lot. Once a visit starts, the arrival
 * helpers set the visit situation, fire the visit event and stamp visit times, and TriggerSimFound
 * may credit the finder sim.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Entertainment;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Tutorial;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;

namespace Sims3.Gameplay.Core
{
public class VisitLot : Interaction<Sim, Lot>, ITakeSimToWorkLocation
{
	[DoesntRequireTuning]
	public class Definition : MetaInteractionScoredByVenue<Sim, Lot, VisitLot>
	{
		/// <summary>
		/// When false, the normal-door branch skips the doorbell or scratch step but still moves
		/// away from the door.
		/// </summary>
		public bool bRingDoorbell = true;

		/// <summary>
		/// Sim description ID credited through TriggerSimFound when a visit starts or a host is met
		/// outside; 0 means no credit.
		/// </summary>
		public ulong mSimFinderActorID;

		/// <summary>
		/// Passed straight to CommonVisitTest along with the finder ID.
		/// </summary>
		public bool mShouldTestTimeOfLastVisit = true;

		/// <summary>
		/// Label precedence: for humans, an NPC party visible to the player wins ("AttendNpcParty"
		/// if invited, else "CrashNpcParty"). Then come dorm, sorority and frat lots, pet
		/// scratching, a descendant household, the household name, the lot name, and finally the
		/// generic label. With neither callbox nor household, humans get "RingBell" and other
		/// species a species-specific scratch string.
		/// </summary>
		protected override string GetInteractionName(Sim actor, Lot target, InteractionObjectPair interaction)
		{
			Callbox callbox = null;
			// The callbox is only looked up on residential lots, so a non-residential lot enters
			// the branch below only through its household.
			if (target.IsResidentialLot)
			{
				callbox = target.FindCallbox();
			}
			if (callbox != null || target.Household != null)
			{
				Household household = target.Household;
				NpcParty npcParty = NpcParty.TryGetNpcPartyOnLot(target);
				if (actor.IsHuman && npcParty != null && npcParty.IsVisibleToPlayer())
				{
					string name = (!npcParty.IsSimConsideredInvited(actor)) ? "CrashNpcParty" : "AttendNpcParty";
					return LocalizeString(actor.IsFemale, name, npcParty.Host);
				}
				if (target.IsCoedDormitoryLot)
				{
					return LocalizeString("DormLot", new object[]
					{
					});
				}
				if (target.IsSororityLot)
				{
					return LocalizeString("SororityLot", new object[]
					{
					});
				}
				if (target.IsFraternityLot)
				{
					return LocalizeString("FratLot", new object[]
					{
					});
				}
				if (household != null)
				{
					if (actor.IsADogSpecies || actor.IsCat)
					{
						return LocalizeString("ScratchOnDoor", new object[]
						{
						});
					}
					if (household.IsFutureDescendantHousehold)
					{
						return LocalizeString("VisitDescendantHousehold", new object[]
						{
						household.Name
						});
					}
					return LocalizeString("VisitHousehold", new object[]
					{
					household.Name
					});
				}
				string lotName = target.Name;
				if (!string.IsNullOrEmpty(lotName))
				{
					return Localization.LocalizeString(actor.IsFemale, "Gameplay/Core/VisitCommunityLot:VisitNamedLot", new object[]
					{
					lotName
					});
				}
				return Localization.LocalizeString(actor.IsFemale, "Gameplay/Core/VisitLot:VisitLot", new object[]
				{
				});
			}
			if (actor.IsHuman)
			{
				return LocalizeString("RingBell", new object[]
				{
				});
			}
			return Localization.LocalizeSpeciesString(actor, actor.IsFemale, "Gameplay/Core/VisitLot:ScratchOnDoor", new object[]
			{
			});
		}

		protected override bool Test(Sim actor, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// A sim already greeted on the lot is never offered the visit.
			if (actor.IsGreetedOnLot(target))
			{
				return false;
			}
			return target.CommonVisitTest(actor, target, isAutonomous, mShouldTestTimeOfLastVisit, mSimFinderActorID, ref greyedOutTooltipCallback);
		}
	}

	private const string sLocalizationKey = "Gameplay/Core/VisitLot";

	public static readonly InteractionDefinition Singleton = new VisitLot.Definition();

	/// <summary>
	/// False lets the door branch report success without calling MoveAwayFromDoor.
	/// </summary>
	protected bool mMoveAwayfromDoor = true;

	/// <summary>
	/// Set only by SetTakingSimToWork and read only by IsTakingSimToWork.
	/// </summary>
	private bool mbTakingSimToWorkLocation;

	private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_ringbell");

	/// <summary>
	/// May be null when no followers were selected; shared by Run's routing calls and the arrival
	/// helpers.
	/// </summary>
	private List<Sim> mFollowers;

	/// <summary>
	/// Skips CheckForHostWhenVisiting, so a host standing outside never takes over the visit.
	/// </summary>
	public bool IgnoreOutdoorHosts;

	/// <summary>
	/// Forces the door path even when the lot has a usable callbox.
	/// </summary>
	public bool IgnoreCallbox;

	/// <summary>
	/// Prefixes the name with the VisitLot key; the overload below also selects the gendered
	/// variant.
	/// </summary>
	protected static string LocalizeString(string name, params object[] parameters)
	{
		return Localization.LocalizeString("Gameplay/Core/VisitLot:" + name, parameters);
	}

	protected static string LocalizeString(bool isFemale, string name, params object[] parameters)
	{
		return Localization.LocalizeString(isFemale, "Gameplay/Core/VisitLot:" + name, parameters);
	}

	public void SetTakingSimToWork()
	{
		mbTakingSimToWorkLocation = true;
	}

	public bool IsTakingSimToWork()
	{
		return mbTakingSimToWorkLocation;
	}

	protected override bool Run()
	{
		// If this is not a visit-with definition and the actor is in a grouping situation, the
		// player must confirm going alone. Declining aborts the interaction, and confirming
		// empties the list. An NPC left with no followers may add its horse mount.
		mFollowers = Terrain.GoHereWith.GetFollowersFromSelectedObjects(Actor, SelectedObjects);
		if (mFollowers != null)
		{
			VisitLotWith.VisitWithDefinition visitWithDefinition = InteractionDefinition as VisitLotWith.VisitWithDefinition;
			if (visitWithDefinition == null)
			{
				GroupingSituation groupingSituation = Actor.GetSituationOfType<GroupingSituation>();
				if (groupingSituation != null)
				{
					if (!groupingSituation.ConfirmLeaveGroup(Actor, "Gameplay/Situations/GroupingSituation:ContinueVisitAloneInteraction"))
					{
						return false;
					}
					mFollowers.Clear();
				}
			}
			if (mFollowers.Count == 0 && Actor.IsNPC)
			{
				Sim mount;
				if (HorseManager.NpcShouldRideHorse(Actor, out mount))
				{
					mFollowers.Add(mount);
				}
			}
		}
		if (Autonomous)
		{
			Actor.LastAutonomousVisitDate = SimClock.CurrentTime();
		}
		Definition definition = InteractionDefinition as Definition;
		bool visitStarted = false;
		bool success = false;
		// Cleared only on the callbox path, which skips the romance-visibility update at arrival.
		bool updateRomanceVisibility = true;
		Door door = Target.IsResidentialLot ? Target.FindFrontDoor() : null;
		Callbox callbox = Target.IsResidentialLot ? Target.FindCallbox() : null;
		bool routed = false;
		// While an NPC party is on the lot, all door and callbox handling is skipped and the plain
		// lot route below is used.
		if (NpcParty.TryGetNpcPartyOnLot(Target) == null)
		{
			if (door != null || callbox != null)
			{
				if (Actor.LotCurrent != Target)
				{
					Route route = null;
					float minDistance;
					float maxDistance;
					// A horse actor or any horse follower widens the mailbox route range to the
					// horse values.
					if (Actor.IsHorse)
					{
						minDistance = Lot.kMailboxHorseRouteMin;
						maxDistance = Lot.kMailboxHorseRouteMax;
					}
					else
					{
						minDistance = Lot.kMailboxRouteMin;
						maxDistance = Lot.kMailboxRouteMax;
						if (mFollowers != null)
						{
							foreach (Sim follower in mFollowers)
							{
								if (follower.IsHorse)
								{
									minDistance = Lot.kMailboxHorseRouteMin;
									maxDistance = Lot.kMailboxHorseRouteMax;
									break;
								}
							}
						}
					}
					Target.RouteToMailbox(Actor, minDistance, maxDistance, ref route, false);
					if (route != null)
					{
						route.DoRouteFail = false;
						routed = Actor.DoRouteWithFollowers(route, mFollowers);
						Lot.ValidateFollowers(mFollowers);
					}
					// Fallback: plan a route onto the lot. The RouteFailed exit reason from the
					// first attempt is removed first so it does not end this retry. If the sim
					// still is not on the target, the interaction fails to start.
					if (route == null || !routed || Actor.LotCurrent != Target)
					{
						route = Actor.CreateRoute();
						Target.PlanToLotEx(route);
						Actor.RemoveExitReason(ExitReason.RouteFailed);
						routed = Actor.DoRouteWithFollowers(route, mFollowers);
						Lot.ValidateFollowers(mFollowers);
						if (!routed || Actor.LotCurrent != Target)
						{
							Actor.AddExitReason(ExitReason.FailedToStart);
							return false;
						}
					}
				}
				else if (Actor.LotCurrent == Actor.VirtualLotHome)
				{
					Lot virtualLotHome = Actor.VirtualLotHome;
					Actor.GreetSimOnLot(virtualLotHome);
					Route route = Actor.CreateRoute();
					virtualLotHome.PlanRouteIntoLot(route, false, Actor);
					if (route.PlanResult.Succeeded() && Actor.DoRouteWithFollowers(route, mFollowers))
					{
						this.SimArrivedInApartment(mFollowers, virtualLotHome);
						return true;
					}
					return false;
				}
				// A non-selectable sim pushed at user-directed priority has its priority lowered;
				// if that leaves an exit reason, the visit stops.
				if (!Actor.IsSelectable && mPriority.Level == InteractionPriorityLevel.UserDirected)
				{
					LowerPriority();
					if (Actor.HasExitReason())
					{
						return false;
					}
				}
				Sim host = null;
				if (!IgnoreOutdoorHosts)
				{
					host = Target.CheckForHostWhenVisiting(Actor, Target, null, null);
				}
				// A host found outside takes over the visit and the method returns true without
				// touching the door or callbox.
				if (host != null)
				{
					InteractWithHostOutside(host, mFollowers);
					if (!GroupingSituation.DoesGroupingSituationExistForFamily(Actor))
					{
						GroupingSituation.StartGroupingSitatuationWithFollowers(Actor, mFollowers);
					}
					RomanceVisibilityState.UpdateRomanceVisibilityForInvitation(Actor, Target);
					if (definition != null && definition.mSimFinderActorID != 0UL)
					{
						TriggerSimFound(definition.mSimFinderActorID);
					}
					return true;
				}
				// Stamped only when no outside host took the visit.
				Target.TimeOfLastVisit = SimClock.CurrentTime();
				List<Slot> routingSlots;
				// Callbox path: it needs the callbox lot to have a household and the actor to
				// reach the callbox slot. The first household member who is at home, teen or older
				// and awake answers a timed call, while the visitor waits 3 to 5 metres from the
				// callbox.
				if (!IgnoreCallbox && callbox != null && callbox.LotCurrent.Household != null && Actor.RouteToSlot(callbox, (Slot)824351308u))
				{
					visitStarted = true;
					BeginCommodityUpdates();
					EnterStateMachine("callbox", "Enter", "x");
					AnimateSim("Exit");
					EndCommodityUpdates(true);
					Sim answerer = null;
					foreach (Sim member in callbox.LotCurrent.Household.Sims)
					{
						if (member.IsAtHome && member.SimDescription.TeenOrAbove && !member.IsSleeping)
						{
							answerer = member;
							break;
						}
					}
					if (answerer != null)
					{
						PhoneService.PlaceCall(new CallboxPhoneCall(answerer, Actor.SimDescription, callbox), Callbox.kSimMinutesPhoneCallTimeout);
					}
					Actor.RouteToPointRadialRange(callbox.PositionOnFloor, 3f, 5f);
					updateRomanceVisibility = false;
				}
				else if (door != null)
				{
					// On lots with virtual residential slots, the visitor walks through the main
					// front door; success is that route's result.
					if (Target.HasVirtualResidentialSlots)
					{
						CommonDoor frontDoor = Target.GetFrontDoor(eFrontDoorType.Main);
						if (frontDoor != null)
						{
							success = Actor.DoRoute(frontDoor.GetRouteThroughDoor(Actor));
							visitStarted = success;
						}
						if (visitStarted && callbox == null)
						{
							Tutorialette.TriggerLesson(Lessons.Callbox, null);
						}
					}
					else
					{
						// Routing slots are taken from whichever side of the door faces outdoors.
						if (door.GetOutdoorSide() == CommonDoor.tSide.Front)
						{
							routingSlots = door.GetRoutingSlotsOnSide(CommonDoor.tSide.Front);
						}
						else
						{
							routingSlots = door.GetRoutingSlotsOnSide(CommonDoor.tSide.Back);
						}
						Slot routingSlot;
						if (!Actor.RouteToSlotListAndCheckInUse(door, routingSlots.ToArray(), out routingSlot))
						{
							Actor.AddExitReason(ExitReason.FailedToStart);
							return false;
						}
						// An electronic gate queues its own ring interaction as a continuation,
						// and success is reported without waiting for it.
						if (door is IElectronicGate)
						{
							IElectronicGate electronicGate = door as IElectronicGate;
							InteractionDefinition ringSingleton = electronicGate.GetRingSingleton();
							Actor.InteractionQueue.TryPushAsContinuation(this, ringSingleton, electronicGate);
							success = true;
							visitStarted = true;
						}
						else
						{
							visitStarted = true;
							BeginCommodityUpdates();
							if (definition.bRingDoorbell)
							{
								// Humans play the doorbell animation, and script event 1001 calls
								// RingBell. Pets must reach a scratch slot on their own side
								// without passing through the door, or the interaction fails to
								// start.
								if (Actor.IsHuman)
								{
									EnterStateMachine("ringDoorbell", "Enter", "x");
									AddOneShotScriptEventHandler(1001u, RingBell);
									AnimateSim("Exit");
								}
								else
								{
									Slot scratchSlotForDoorInActorsRoom = Sim.PetScratchAtDoor.GetScratchSlotForDoorInActorsRoom(Actor, door);
									if (!door.RouteSimToSlotWithoutPassingThroughDoor(Actor, scratchSlotForDoorInActorsRoom))
									{
										Actor.AddExitReason(ExitReason.FailedToStart);
										EndCommodityUpdates(false);
										return false;
									}
									Actor.PlayPetDoorReact(door);
									door.BroadcastDoorbellEffects();
								}
							}
							EndCommodityUpdates(true);
							if (mMoveAwayfromDoor)
							{
								success = Target.MoveAwayFromDoor(Actor, Target);
							}
							else
							{
								success = true;
							}
						}
					}
				}
			}
		}
		// Reached for NPC parties, lots without door or callbox, and door routes that never
		// started; the visit counts only if the sim ends up on the target.
		if (!visitStarted)
		{
			Route lotRoute = Actor.CreateRoute();
			if (Target.PlanToLotEx(lotRoute).Succeeded())
			{
				BeginCommodityUpdates();
				success = Actor.DoRouteWithFollowers(lotRoute, mFollowers);
				Lot.ValidateFollowers(mFollowers);
				EndCommodityUpdates(success);
				visitStarted = (Actor.LotCurrent == Target);
			}
		}
		if (visitStarted)
		{
			// Arrival bookkeeping: visit situation, grouping with followers, and removal of queued
			// go-home interactions for everyone.
			SimArrivedAtLot(mFollowers);
			if (!GroupingSituation.DoesGroupingSituationExistForFamily(Actor))
			{
				GroupingSituation.StartGroupingSitatuationWithFollowers(Actor, mFollowers);
			}
			Sim.RemoveGoHomeInteractions(Actor, false);
			if (mFollowers != null)
			{
				foreach (Sim actor in mFollowers)
				{
					Sim.RemoveGoHomeInteractions(actor, false);
				}
			}
			if (updateRomanceVisibility)
			{
				RomanceVisibilityState.UpdateRomanceVisibilityForInvitation(Actor, Target);
			}
			if (definition != null && definition.mSimFinderActorID != 0UL)
			{
				TriggerSimFound(definition.mSimFinderActorID);
			}
		}
		// May be false even when the visit started, for example when MoveAwayFromDoor fails.
		return success;
	}

	/// <summary>
	/// Adds one sim met and skill points, only when the described sim is instantiated and has the
	/// social networking skill.
	/// </summary>
	private void TriggerSimFound(ulong simID)
	{
		SimDescription simDescription = SimDescription.Find(simID);
		if (simDescription != null && simDescription.CreatedSim != null)
		{
			SocialNetworkingSkill socialNetworkingSkill = simDescription.CreatedSim.SkillManager.GetElement(SkillNames.SocialNetworking) as SocialNetworkingSkill;
			if (socialNetworkingSkill != null)
			{
				socialNetworkingSkill.AddSimsMetViaSimFinderApp(1u);
				socialNetworkingSkill.AddPoints(SocialNetworkingSkill.SimFinderSocialNetworkingSkill);
			}
		}
	}

	/// <summary>
	/// Puts the visitors into the host-outside visit state, fires the visit event and stamps the
	/// actor's last visit time.
	/// </summary>
	protected void InteractWithHostOutside(Sim host, List<Sim> followers)
	{
		VisitSituation.SetVisitToHostOutside(Actor, followers, host, mPriority, Autonomous, CancellableByPlayer);
		EventTracker.SendEvent(EventTypeId.kVisitLot, Actor, Target);
		Actor.LastVisitedSomeone = SimClock.CurrentTime();
	}

	/// <summary>
	/// Virtual so subclasses can choose a different arrival state than having rung the doorbell.
	/// </summary>
	protected virtual void SimArrivedAtLot(List<Sim> followers)
	{
		VisitSituation.SetVisitToVisitorHasRungDoorbell(Actor, followers);
		EventTracker.SendEvent(EventTypeId.kVisitLot, Actor, Target);
		Actor.LastVisitedSomeone = SimClock.CurrentTime();
	}

	/// <summary>
	/// Nothing happens unless a visit situation is created for the actor; each follower then gets
	/// its own situation if one can be created.
	/// </summary>
	protected void SimArrivedInApartment(List<Sim> followers, Lot lot)
	{
		VisitSituation visitSituation = VisitSituation.Create(Actor, lot);
		if (visitSituation != null)
		{
			VisitSituation.SetVisitToSocializing(Actor);
			Sim.RemoveGoHomeInteractions(Actor, false);
			foreach (Sim sim in followers)
			{
				visitSituation = VisitSituation.Create(sim, lot);
				if (visitSituation != null)
				{
					VisitSituation.SetVisitToSocializing(sim);
					Sim.RemoveGoHomeInteractions(sim, false);
				}
			}
			EventTracker.SendEvent(EventTypeId.kVisitLot, Actor, Target);
			Actor.LastVisitedSomeone = SimClock.CurrentTime();
		}
	}

	/// <summary>
	/// Script-event handler; it looks up the front door again rather than reusing Run's local.
	/// </summary>
	protected void RingBell(StateMachineClient sender, IEvent evt)
	{
		Door door = Target.IsResidentialLot ? Target.FindFrontDoor() : null;
		if (door != null)
		{
			door.RingBell();
		}
	}

	public override ThumbnailKey GetIconKey()
	{
		return new ThumbnailKey(new ResourceKey(VisitLot.kIconNameHash, 796721156u, 0u), ThumbnailSize.Medium);
	}
}
}
