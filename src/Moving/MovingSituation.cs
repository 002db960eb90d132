/*
 * Runs a household move as a situation. A static entry point builds a MovingSituation on the
 * target lot and sets one of four child states. The constructor takes over each moving sim: it
 * assigns the role, disables autonomy, hides socials and flags the sim as moving. Each state ends
 * by queuing a leader-with-followers route from CreateGoToLotWithFollowersInstance. That route's
 * callback finishes the move by moving a household in, fading sims out, or applying buffs and home
 * world through OnMovingRouteToLotComplete, and then exits. CleanUp reverses the per-sim changes
 * and clears the static in-progress flag that the constructor set.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;

namespace Sims3.Gameplay.Moving
{
	public class MovingSituation : RootSituation
	{
		[Tunable]
		[TunableComment("Min/Max of money received for 'gifts and tax benefits' when two sims get married. Actual number will be random in this range.")]
		public static int[] kMarriageGiftAndTaxBenefits = new int[] { 1000, 5000 };

		[Tunable]
		[TunableComment("Required relationship for being able to ask someone to move in.")]
		private static int kRelationshipForMoveIn = 50;

		[Tunable]
		[TunableComment("Relationship hit when the active sim rejects a move in request.")]
		private static int kRelationshipHitForRejectedMoveIn = -10;

		[Tunable]
		[TunableComment("How many days an NPC will wait before asking again if the player wants to move in after being rejected.")]
		private static int kNumDaysToWaitForMoveInRequest = 5;

		[Tunable]
		[TunableComment("Chance per day (when socializing) an NPC with sufficiently high relationship will ask the player sim to move in. Range: [0,1]")]
		private static float kChanceToAskPlayerSimToMoveIn = 0.1f;

		[Tunable]
		[TunableComment("Additional chance an NPC will have to ask the player to move in when he/she is in a romantic context with the player. Range: [0,1]")]
		private static float kMoveInChanceAddForRomanticContext = 0.1f;

		/// <summary>
		/// One flag is shared by every instance. The constructor sets it and CleanUp clears it, and
		/// PersistableStatic keeps its value across save and load.
		/// </summary>
		[PersistableStatic]
		private static bool sbMovingInProgress = false;

		public static int RelationshipForMoveIn
		{
			get
			{
				return kRelationshipForMoveIn;
			}
		}

		public static int RelationshipHitForRejectedMoveIn
		{
			get
			{
				return kRelationshipHitForRejectedMoveIn;
			}
		}

		public static int NumDaysToWaitForMoveInRequest
		{
			get
			{
				return kNumDaysToWaitForMoveInRequest;
			}
		}

		public static float ChanceToAskPlayerSimToMoveIn
		{
			get
			{
				return kChanceToAskPlayerSimToMoveIn;
			}
		}

		public static float MoveInChanceAddForRomanticContext
		{
			get
			{
				return kMoveInChanceAddForRomanticContext;
			}
		}

		public static bool MovingInProgress
		{
			get
			{
				return sbMovingInProgress;
			}
		}

		/// <summary>
		/// These are the sims that take the role and walk the route. OnParticipantDeleted can
		/// shrink this list while the move runs.
		/// </summary>
		public List<Sim> MovingSims;

		/// <summary>
		/// These sims receive the arrival buffs and home world in the states that pass this list to
		/// OnMovingRouteToLotComplete. MoveAllActiveSimsToActiveLot passes the moving list here as
		/// well.
		/// </summary>
		public List<Sim> NewSims;

		/// <summary>
		/// The actor turns toward the active sim and plays a standing wave. Test allows only
		/// child-or-older actors, and Run fails when there is no active sim.
		/// </summary>
		private sealed class TurnAndWave : Interaction<Sim, Sim>
		{
			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, Sim, MovingSituation.TurnAndWave>
			{
				protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
				{
					return "TurnAndWave";
				}

				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return a.SimDescription.ChildOrAbove;
				}
			}

			public static readonly InteractionDefinition Singleton;

			static TurnAndWave()
			{
				MovingSituation.TurnAndWave.Singleton = new MovingSituation.TurnAndWave.Definition();
			}

			protected override bool Run()
			{
				if (Sim.ActiveActor == null)
				{
					return false;
				}
				base.Actor.RouteTurnToFace(Sim.ActiveActor.Position);
				base.Actor.PlaySoloAnimation("a_react_waveA_standing_x", true);
				return true;
			}
		}

		/// <summary>
		/// Every moving sim waves first. When the last wave ends, the group routes to the parent's
		/// lot, or routes offscreen and fades out when Lot is null.
		/// </summary>
		private class ActiveSimsMovingToNPCLot : ChildSituation<MovingSituation>
		{
			private int mNumSimsWaved;

			public ActiveSimsMovingToNPCLot()
			{
			}

			public ActiveSimsMovingToNPCLot(MovingSituation parent)
				: base(parent)
			{
				// The count starts at the number of movers and WaveFinished counts it down. With 3
				// movers, the route starts on the third callback.
				mNumSimsWaved = parent.MovingSims.Count;
			}

			public override void Init(MovingSituation parent)
			{
				foreach (Sim movingSim in parent.MovingSims)
				{
					// WaveFinished is given as both the success and the failure callback, so a
					// wave that fails still counts down, and the route cannot stall on one sim.
					// Hidden keeps the wave out of the visible queue.
					InteractionInstance interactionInstance = ForceSituationSpecificInteraction(movingSim, movingSim, TurnAndWave.Singleton, null, WaveFinished, WaveFinished);
					interactionInstance.Hidden = true;
				}
			}

			private void WaveFinished(Sim s, float x)
			{
				int num = mNumSimsWaved - 1;
				mNumSimsWaved = num;
				// The check is <= rather than == 0, so extra callbacks after the route has started
				// are also caught by this branch.
				if (num <= 0)
				{
					if (base.Parent.Lot != null)
					{
						InteractionInstance interaction = base.Parent.CreateGoToLotWithFollowersInstance(ReachedLot, null);
						ForceSituationSpecificInteraction(interaction.InstanceActor, interaction);
					}
					else
					{
						InteractionInstance interaction2 = base.Parent.CreateGoToLotWithFollowersInstance(ReachedOffscreen, null);
						ForceSituationSpecificInteraction(interaction2.InstanceActor, interaction2);
					}
				}
			}

			private void ReachedLot(Sim s, float x)
			{
				// The household moves in only if it does not already own the lot. It then drops
				// the active household's home from its greeted lots.
				if (base.Parent.Lot.Household != s.Household)
				{
					base.Parent.Lot.MoveIn(s.Household);
					s.Household.RemoveGreetedLotForHousehold(Household.ActiveHousehold.LotHome, ObjectGuid.InvalidObjectGuid);
				}
				Exit();
			}

			/// <summary>
			/// This is used when there is no target lot. Every actor of the leader's household
			/// fades out in place of arriving anywhere.
			/// </summary>
			private void ReachedOffscreen(Sim s, float x)
			{
				foreach (Sim allActor in s.Household.AllActors)
				{
					allActor.FadeOut(false, true);
				}
				s.Household.RemoveGreetedLotForHousehold(Household.ActiveHousehold.LotHome, ObjectGuid.InvalidObjectGuid);
				Exit();
			}
		}

		/// <summary>
		/// The staying sims get a High-priority wave placed next in their own queues, rather than
		/// forced through the situation, while the movers route away.
		/// </summary>
		private class SomeActiveSimsMovingToActiveLot : ChildSituation<MovingSituation>
		{
			private List<Sim> mStayingSims;

			private SomeActiveSimsMovingToActiveLot()
			{
			}

			public SomeActiveSimsMovingToActiveLot(MovingSituation parent, List<Sim> stayingSims)
				: base(parent)
			{
				mStayingSims = stayingSims;
			}

			public override void Init(MovingSituation parent)
			{
				foreach (Sim mStayingSim in mStayingSims)
				{
					InteractionInstance interactionInstance = TurnAndWave.Singleton.CreateInstance(mStayingSim, mStayingSim, new InteractionPriority(InteractionPriorityLevel.High), false, true);
					mStayingSim.InteractionQueue.AddNext(interactionInstance);
				}
				InteractionInstance interactionInstance2 = Parent.CreateGoToLotWithFollowersInstance(ReachedLot, AtMeetupPoint);
				// The player cannot cancel the route, so the move cannot be left half done.
				interactionInstance2.CancellableByPlayer = false;
				ForceSituationSpecificInteraction(interactionInstance2.InstanceActor, interactionInstance2);
			}

			private void AtMeetupPoint(InteractionInstance instance)
			{
				Sim instanceActor = instance.InstanceActor;
				// Control switches only when the active sim is one of the movers. The leader is
				// selected, visible lots are updated against the staying sims' home (taken from
				// the first staying sim), and the camera follows the leader.
				if ((Sim.ActiveActor != null) && base.Parent.MovingSims.Contains(Sim.ActiveActor))
				{
					PlumbBob.ForceSelectActor(instanceActor);
					if (mStayingSims.Count > 0)
					{
						instanceActor.UpdateVisibleLotsForActiveHousehold(mStayingSims[0].LotHome);
					}
					Sims3.Gameplay.Core.Camera.FollowSim(instanceActor);
				}
			}

			private void ReachedLot(Sim s, float x)
			{
				OnMovingRouteToLotComplete(base.Parent.NewSims, base.Parent.Lot);
				Exit();
			}
		}

		/// <summary>
		/// The whole active household moves to a new home lot. The old lot is cleaned on arrival,
		/// and CleanUp makes sure that also happens if the state ends first.
		/// </summary>
		private class AllActiveSimsMovingToActiveLot : ChildSituation<MovingSituation>
		{
			private const string sLocalizationKey = "Gameplay/Moving/MovingSituation/AllActiveSimsMovingToActiveLot";

			private Lot mOldLot;

			private bool mbMovingFurniture;

			private bool mbCleanedUpOldLot;

			/// <summary>
			/// This maps original object ids to clone ids and is passed to CheckForDuplicateObjects
			/// on cleanup.
			/// </summary>
			private Dictionary<ObjectGuid, ObjectGuid> mOriginalsToClones;

			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString("Gameplay/Moving/MovingSituation/AllActiveSimsMovingToActiveLot:" + name, parameters);
			}

			private AllActiveSimsMovingToActiveLot()
			{
			}

			public AllActiveSimsMovingToActiveLot(MovingSituation parent, Lot oldLot, bool bMovingFurniture, Dictionary<ObjectGuid, ObjectGuid> originalsToClones)
				: base(parent)
			{
				mOldLot = oldLot;
				mbMovingFurniture = bMovingFurniture;
				mOriginalsToClones = originalsToClones;
			}

			public override void Init(MovingSituation parent)
			{
				InteractionInstance interactionInstance = Parent.CreateGoToLotWithFollowersInstance(ReachedLot, AtMeetupPoint);
				interactionInstance.CancellableByPlayer = false;
				ForceSituationSpecificInteraction(interactionInstance.InstanceActor, interactionInstance);
			}

			protected override void CleanUp()
			{
				// mbCleanedUpOldLot is set in ReachedLot, so the old lot and its bills are cleared
				// here only when the state ends before arrival. The duplicate check that follows
				// runs on both paths.
				if (!mbCleanedUpOldLot)
				{
					CleanUpLotForMoveOut(mOldLot);
					Bill.DestroyAllBillsForHousehold(Sim.ActiveActor, null);
				}
				CheckForDuplicateObjects(mOriginalsToClones, mOldLot);
				base.CleanUp();
			}

			private void AtMeetupPoint(InteractionInstance instance)
			{
				Sim instanceActor = instance.InstanceActor;
				PlumbBob.ForceSelectActor(instanceActor);
				// Visible lots are updated against the old lot as the household leaves it.
				instanceActor.UpdateVisibleLotsForActiveHousehold(mOldLot);
				Sims3.Gameplay.Core.Camera.FollowSim(instanceActor);
			}

			private void ReachedLot(Sim s, float x)
			{
				OnMovingRouteToLotComplete(s.Household.AllActors, Parent.Lot);
				// A base camp lot is not cleaned. The flag is still set afterwards, so CleanUp
				// will not clean it either.
				if (!mOldLot.IsBaseCampLotType)
				{
					CleanUpLotForMoveOut(mOldLot);
				}
				mbCleanedUpOldLot = true;
				Bill.DestroyAllBillsForHousehold(s, null);
				s.Household.RemoveGreetedLotForHousehold(mOldLot, ObjectGuid.InvalidObjectGuid);
				// Carpools are rescheduled for the new home, but only for the leader passed in as
				// s.
				if (s.Occupation != null)
				{
					s.Occupation.RescheduleCarpool();
				}
				if (s.School != null)
				{
					s.School.RescheduleCarpool();
				}
				// The notification appears only when the move carried furniture.
				if (mbMovingFurniture)
				{
					StyledNotification.Format notification = new StyledNotification.Format(LocalizeString("FurnitureMoved"), StyledNotification.NotificationStyle.kGameMessageNegative);
					StyledNotification.Show(notification);
				}
				Exit();
			}
		}

		private class NPCsMovingToActiveLot : ChildSituation<MovingSituation>
		{
			private NPCsMovingToActiveLot()
			{
			}

			public NPCsMovingToActiveLot(MovingSituation parent)
				: base(parent)
			{
			}

			public override void Init(MovingSituation parent)
			{
				InteractionInstance goToLotInstance = Parent.CreateGoToLotWithFollowersInstance(ReachedLot, null);
				ForceSituationSpecificInteraction(goToLotInstance.InstanceActor, goToLotInstance);
			}

			private void ReachedLot(Sim s, float x)
			{
				OnMovingRouteToLotComplete(Parent.NewSims, Parent.Lot);
				Exit();
			}
		}

		/// <summary>
		/// This returns true if any situation on the sim is a MovingSituation. A null or destroyed
		/// sim gives false.
		/// </summary>
		public static bool MovingInProgressForSim(Sim sim)
		{
			if ((sim == null) || sim.HasBeenDestroyed)
			{
				return false;
			}
			foreach (Situation situation in sim.Autonomy.SituationComponent.Situations)
			{
				if (situation is MovingSituation)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The score is 1000 when the actor both can and will ask the player to move in, and 0
		/// otherwise.
		/// </summary>
		[ScoringFunction]
		public static float ScoreAskToMoveIn(Sim actor, InteractionObjectPair iop)
		{
			if (actor.SocialComponent.CanAskPlayerToMoveIn() && actor.SocialComponent.WillAskPlayerToMoveIn())
			{
				return 1000f;
			}
			return 0f;
		}

		/// <summary>
		/// Services for the lot are cleared, then the lot's bills are destroyed, and then the lot's
		/// own moving cleanup runs.
		/// </summary>
		public static void CleanUpLotForMoveOut(Lot lot)
		{
			Sims3.Gameplay.Services.Services.ClearServicesForLot(lot);
			Bill.DestroyAllBillsForHousehold(null, lot);
			lot.CleanUpForMoving();
		}

		private MovingSituation()
		{
		}

		/// <summary>
		/// The constructor's changes are undone in CleanUp. The autonomy-disable call is counted,
		/// so it must stay paired with the decrement there.
		/// </summary>
		public MovingSituation(Lot targetLot, List<Sim> movingSims, List<Sim> newSims)
			: base(targetLot)
		{
			UserToolUtils.OnClose();
			MovingSims = movingSims;
			NewSims = newSims;
			foreach (Sim movingSim in MovingSims)
			{
				movingSim.AssignRole(this);
				movingSim.Autonomy.IncrementAutonomyDisabled();
				movingSim.SimDescription.ShowSocialsOnSim = false;
				movingSim.AddExitReason(ExitReason.CanceledByScript);
				movingSim.BuffManager.RemoveElement(BuffNames.ShortOut);
				movingSim.MovingToOtherLot = true;
			}
			sbMovingInProgress = true;
		}

		/// <summary>
		/// A deleted mover loses its role and leaves the list. The situation exits once no movers
		/// remain, whether or not the deleted sim was a mover.
		/// </summary>
		protected override void OnParticipantDeleted(Sim participant)
		{
			if (MovingSims.Contains(participant))
			{
				participant.RemoveRole(this);
				MovingSims.Remove(participant);
			}
			if (MovingSims.Count == 0)
			{
				Exit();
			}
		}

		/// <summary>
		/// This reverses the constructor's per-sim changes for the sims still in MovingSims, then
		/// clears the shared flag before the base cleanup.
		/// </summary>
		protected override void CleanUp()
		{
			foreach (Sim movingSim in MovingSims)
			{
				movingSim.RemoveRole(this);
				movingSim.Autonomy.DecrementAutonomyDisabled();
				movingSim.SimDescription.ShowSocialsOnSim = true;
				movingSim.MovingToOtherLot = false;
			}
			sbMovingInProgress = false;
			base.CleanUp();
		}

		/// <summary>
		/// With no target and not going to the bin, a random unowned residential lot that can hold
		/// movingSims.Count sims is chosen, with every lot's metrics marked dirty before the test.
		/// If no lot qualifies, targetLot stays null and the state takes the offscreen path, the
		/// same as bToBin.
		/// </summary>
		public static void MoveActiveSimsToNPCLot(Lot targetLot, List<Sim> movingSims, List<Sim> newSims, bool bToBin)
		{
			if ((targetLot == null) && !bToBin)
			{
				List<Lot> list = new List<Lot>();
				foreach (Lot allLot in LotManager.AllLots)
				{
					allLot.MakeLotMetricsDirty();
					if (allLot.LotType == LotType.Residential && allLot.Household == null && allLot.CanSupportPopulation(movingSims.Count))
					{
						list.Add(allLot);
					}
				}
				if (list.Count > 0)
				{
					targetLot = RandomUtil.GetRandomObjectFromList(list);
				}
			}
			if (bToBin)
			{
				targetLot = null;
			}
			MovingSituation movingSituation = new MovingSituation(targetLot, movingSims, newSims);
			movingSituation.SetState(new ActiveSimsMovingToNPCLot(movingSituation));
		}

		public static void MoveSomeActiveSimsToActiveLot(Lot targetLot, List<Sim> movingSims, List<Sim> stayingSims, List<Sim> newSims)
		{
			MovingSituation movingSituation = new MovingSituation(targetLot, movingSims, newSims);
			movingSituation.SetState(new SomeActiveSimsMovingToActiveLot(movingSituation, stayingSims));
		}

		public static void MoveAllActiveSimsToActiveLot(Lot oldLot, Lot targetLot, List<Sim> movingSims, bool bMovingFurniture, Dictionary<ObjectGuid, ObjectGuid> originalsToClones)
		{
			// The moving list is passed as both MovingSims and NewSims, so the same sims get the
			// arrival buffs.
			MovingSituation movingSituation = new MovingSituation(targetLot, movingSims, movingSims);
			movingSituation.SetState(new AllActiveSimsMovingToActiveLot(movingSituation, oldLot, bMovingFurniture, originalsToClones));
		}

		public static void MoveNPCsToActiveHousehold(Lot targetLot, List<Sim> movingSims, List<Sim> newSims)
		{
			MovingSituation movingSituation = new MovingSituation(targetLot, movingSims, newSims);
			movingSituation.SetState(new NPCsMovingToActiveLot(movingSituation));
		}

		/// <summary>
		/// The leader is the active sim if it is moving and young adult or older. Otherwise it is
		/// the first human teen or older among the movers, and failing that a random mover.
		/// GetProperLeader may replace that choice. For example, with movers A (active) and B, the
		/// followers start as [B]; if B is the proper leader, the followers become [A].
		/// </summary>
		public InteractionInstance CreateGoToLotWithFollowersInstance(Callback callbackOnCompletion, GoHereWithSituation.AtMeetupPointCallback meetupCallback)
		{
			Sim sim = null;
			if (MovingSims.Contains(Sim.ActiveActor) && Sim.ActiveActor.SimDescription.YoungAdultOrAbove)
			{
				sim = Sim.ActiveActor;
			}
			else
			{
				foreach (Sim movingSim in MovingSims)
				{
					if (movingSim.IsHuman && movingSim.SimDescription.TeenOrAbove)
					{
						sim = movingSim;
						break;
					}
				}
				if (sim == null)
				{
					sim = RandomUtil.GetRandomObjectFromList(MovingSims);
				}
			}
			List<Sim> list = new List<Sim>(MovingSims);
			list.Remove(sim);
			Sim properLeader = sim.SimRoutingComponent.GetProperLeader(sim, MovingSims);
			if (properLeader != sim)
			{
				list.Remove(properLeader);
				list.Add(sim);
			}
			Route route = properLeader.CreateRoute();
			Vector3 invalid = Vector3.Invalid;
			// With a lot, the route is planned into it. With no lot, the route goes to a point
			// from Service.GetPositionInRandomLot for the active home, and that point is kept as
			// the fallback teleport target.
			if (Lot != null)
			{
				Lot.PlanRouteIntoLot(route, true, properLeader);
			}
			else
			{
				invalid = Service.GetPositionInRandomLot(Household.ActiveHousehold.LotHome);
				Matrix44 plan = default(Matrix44);
				plan.pos = invalid.P4;
				route.PlanToMatrix(ref plan);
			}
			InteractionPriority priority = new InteractionPriority(InteractionPriorityLevel.High);
			// The same callback is used for completion and failure, so a state finishes whichever
			// way the route ends.
			LeaderGoHereWith leaderGoHereWith = CreateSituationSpecificInteraction(Sims3.Gameplay.Core.Terrain.Singleton, properLeader, LeaderGoHereWith.MovingSingleton, priority, null, callbackOnCompletion, callbackOnCompletion) as LeaderGoHereWith;
			leaderGoHereWith.SetOwner(properLeader);
			leaderGoHereWith.SetRouteToFollow(route);
			leaderGoHereWith.SetFollowers(list);
			leaderGoHereWith.SetMeetupPointCallback(meetupCallback);
			Vector3 teleportDestination = Vector3.Invalid;
			// If routing fails, the leader teleports to the lot's mailbox if there is one, else to
			// the lot's position, else to the offscreen point.
			Mailbox mailboxOnLot = Mailbox.GetMailboxOnLot(base.Lot);
			if (mailboxOnLot != null)
			{
				teleportDestination = mailboxOnLot.Position;
			}
			else if (base.Lot != null)
			{
				teleportDestination = base.Lot.Position;
			}
			else
			{
				teleportDestination = invalid;
			}
			leaderGoHereWith.OnFailBehavior = GoHereWithSituation.OnFailBehavior.Teleport;
			leaderGoHereWith.TeleportDestination = teleportDestination;
			return leaderGoHereWith;
		}

		/// <summary>
		/// For each item in the active household's sim inventories that has a clone mapping and is
		/// not marked IDoNotDuplicateOnClone, the clone is taken out of the shared family inventory
		/// and placed near the old lot. A clone that cannot be placed is destroyed. The method does
		/// nothing if any required object is null.
		/// </summary>
		public static void CheckForDuplicateObjects(Dictionary<ObjectGuid, ObjectGuid> originalsToClones, Lot oldLot)
		{
			if ((oldLot == null) || (originalsToClones == null) || (Household.ActiveHousehold == null) || (Household.ActiveHousehold.SharedFamilyInventory == null) || (Household.ActiveHousehold.SharedFamilyInventory.Inventory == null))
			{
				return;
			}
			Inventory inventory = Household.ActiveHousehold.SharedFamilyInventory.Inventory;
			foreach (Sim allActor in Household.ActiveHousehold.AllActors)
			{
				List<GameObject> list = allActor.Inventory.FindAll<GameObject>(false);
				foreach (GameObject item in list)
				{
					if (!(item is GameObject.IDoNotDuplicateOnClone))
					{
						if (originalsToClones.TryGetValue(item.ObjectId, out var value))
						{
							GameObject gameObject = GlobalFunctions.ConvertGuidToObject<GameObject>(value);
							if (gameObject != null)
							{
								inventory.RemoveByForce(gameObject);
								gameObject.AddToWorld();
								World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(oldLot.Position);
								if (!GlobalFunctions.PlaceAtGoodLocation(gameObject, fglParams, false))
								{
									gameObject.Destroy();
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Nothing happens unless the lot has a household. A lot whose furniture worth is 0 counts
		/// as empty for the buffs.
		/// </summary>
		public static void OnMovingRouteToLotComplete(List<Sim> movingSims, Lot chosenLot)
		{
			if (movingSims == null || chosenLot == null)
			{
				return;
			}
			Household household = chosenLot.Household;
			if (household == null)
			{
				return;
			}
			WorldName homeWorld = household.GetHomeWorld();
			bool emptyLot = chosenLot.CalculateFurnitureWorth() == 0;
			foreach (Sim movingSim in movingSims)
			{
				AddMovingBuffsToSim(movingSim, emptyLot);
				// The home world is copied to each mover unless it equals (WorldName)(-1).
				if (homeWorld != (WorldName)(-1))
				{
					movingSim.SimDescription.HomeWorld = homeWorld;
				}
			}
			// NPCs already on the lot are given visit situations.
			foreach (Sim sim in chosenLot.GetSims())
			{
				if (sim.IsNPC)
				{
					VisitSituation.Create(sim, chosenLot);
				}
			}
		}

		/// <summary>
		/// Nothing is added on vacation. At most one buff is added: an empty lot rolls for
		/// FreshStart and a furnished lot rolls for NewHouse. If that roll fails, TiredFromMoving
		/// is rolled. For example, an empty lot whose FreshStart roll fails still gets a
		/// TiredFromMoving roll.
		/// </summary>
		public static void AddMovingBuffsToSim(Sim s, bool emptyLot)
		{
			if (!GameStates.IsOnVacation)
			{
				ActiveTopic.AddToSim(s, "New House");
				if (emptyLot && RandomUtil.RandomChance01(BuffFreshStart.Chance))
				{
					s.BuffManager.AddElement(BuffNames.FreshStart, Origin.FromMoving);
				}
				else if (!emptyLot && RandomUtil.RandomChance01(BuffNewHouse.Chance))
				{
					s.BuffManager.AddElement(BuffNames.NewHouse, Origin.FromMoving);
				}
				else if (RandomUtil.RandomChance01(BuffTiredFromMoving.Chance))
				{
					s.BuffManager.AddElement(BuffNames.TiredFromMoving, Origin.FromMoving);
				}
			}
		}
	}
}
