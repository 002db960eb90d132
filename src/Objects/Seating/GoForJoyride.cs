/*
 * Runs the joyride while a sim sits on a multi-seat object. Run checks that the sim still holds
 * its seat and is sitting, starts the loop animation, and lets DoLoop call GoForJoyrideLoop until
 * the interaction ends. At each update interval the loop raises liking with nearby sims in the
 * same room who are also running this interaction. If more than the tunable number of minutes went
 * by, the sim gets the WentForJoyRide buff and an imagination-object event is sent. The Definition
 * tests seat, outfit, singed and cooldown conditions. For joining, it offers this interaction when
 * the target sim is already seated on the object in costume, and otherwise offers the
 * route-and-costume interaction.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ChildAndTeenUpdates;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI.Controller;

using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Interfaces;
namespace Sims3.Gameplay.Objects.Seating
{
	/// <summary>
	/// Interaction Name: Go for Joyride
	/// This interaction associated with multi-seating-objects
	/// where this interaction lets the seated sim in the joyride outfit play the animation and get buff.
	/// It Will also looking for sim which doing same interaction around and increase their liking and play bonding reaction 
	/// </summary>

	public class GoForJoyride : PartInteraction<Sim, MultiSeatObject>
	{
		/// <summary>
		/// Shared definition instance, also returned by GetInteractionForJoin when the target is
		/// already dressed and seated.
		/// </summary>
		public static readonly InteractionDefinition Singleton = new Definition();

		const string sLocalizationKey = "Gameplay/Objects/Seating/SeatingGroup/GoForJoyride";
		/// <summary>
		/// Builds keys as the prefix, a colon and the name, for example the prefix followed by
		/// ":InteractionName".
		/// </summary>
		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}
		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
		}

		/// <summary>
		/// Run compares with a strict greater-than, so a ride of exactly 30 minutes earns no buff.
		/// </summary>
		[Tunable, TunableComment("Minutes:  Description: Minutes the child requires to stay in the GoForJoyride loop animation to get the buff")]
		static float kMinutesForGoingForJoyride = 30f;

		/// <summary>
		/// With 5, updates fire at loop lifetimes of 0, 5, 10 and so on, because the counter starts
		/// at zero.
		/// </summary>
		[Tunable, TunableComment("Frequency at which we expect the liking to increase during Go For Joyride. Positive float. Units: Sim Minutes. Initial GPE default: 5f.")]
		static float kFrequencyToUpdateLtrDuringJoyride = 5f;

		/// <summary>
		/// Only half of this is applied per update, so the default of 3 adds 1.5 liking.
		/// </summary>
		[Tunable, TunableComment("During go for joyride, we provide this increase in the liking for a given frequency. Positive float. Initial GPE default: 3f.")]
		static float kLtrIncreaseDuringJoyRide = 3f;

		/// <summary>
		/// Compared against squared distance, so the default of 4 becomes a 16 threshold.
		/// </summary>
		[Tunable, TunableComment("Radius for finding other sims doing Go For Joyride. Positive float. Initial GPE default: 4f.")]
		static float kMaxRadiusForLtr = 4f;

		/// <summary>
		/// Number of liking updates done so far; the next one is due once the lifetime reaches
		/// counter times frequency.
		/// </summary>
		int mRelationshipUpdateCounter;

		protected override bool Run()
		{
			// The indexer returns the seat reserved for Actor, or null if none is reserved.
			Seat seatSit = Target.SeatingGroup[Actor];
			if (seatSit == null)
			{
				return false;
			}
				//Checking Sim haven't done routing gone other way
				if (seatSit.ContainedSim != Actor)
				{
					// The reservation is cleared so the seat is not left held for a sim that is
					// not in it.
					seatSit.SetContainedSim(null, Target.Sittable);//reset contained Sim
					return false;
				}
				//if posture isn't sitting objecttoreset
				if (!Actor.Posture.Satisfies(CommodityKind.Sitting, seatSit.Container))
				{
					// Posture and seat disagree, so both the sim and the object are reset.
					Actor.SetObjectToReset();
					Target.SetObjectToReset();
					seatSit.SetContainedSim(null, Target.Sittable);//reset contained Sim
					return false;
				}
				ImaginationHelper.PlayImaginationSting(Actor);
				EnterStateMachine("SeatingGoForJoyride", "Enter", "x", "chair");
				BeginCommodityUpdates();
				AnimateSim("go_for_joyride_loop");
				DateAndTime valueBeforeInteraction = SimClock.CurrentTime();

				// The state machine is passed so the loop runs with the joyride animation active;
				// success reflects how the loop exited.
				bool success = DoLoop(ExitReason.Default, GoForJoyrideLoop, mCurrentStateMachine);
				// The buff depends only on elapsed time, not on success, so a ride cancelled after
				// 31 minutes still earns it.
				if (SimClock.ElapsedTime(TimeUnit.Minutes, valueBeforeInteraction) > kMinutesForGoingForJoyride )
				{
					Actor.BuffManager.AddElement(BuffNames.WentForJoyRide, ActorSystems.Origin.None);
					EventTracker.SendEvent(EventTypeId.kUseImaginationObject, Actor, Target);
				}
				EndCommodityUpdates(success);
				AnimateSim("ExitSeating");
				return success;
		}

		private void GoForJoyrideLoop(StateMachineClient smc, InteractionInstance.LoopData ld)
		{
			// At most one update happens per callback; if several intervals pass between calls,
			// the counter catches up on later calls.
			if (ld.mLifeTime >= (mRelationshipUpdateCounter * kFrequencyToUpdateLtrDuringJoyride))
			{
				// Advance the update counter.
				mRelationshipUpdateCounter++;

				// Find people in the room that are also doing the GoForJoyride interaction.
				List<Sim> objectsInRoom = Actor.LotCurrent.GetObjectsInRoom<Sim>(Actor.RoomId);
				bool didBond = false;
				foreach (Sim sim in objectsInRoom)
				{
					// A sim counts only if it is not the actor, is within the radius, and its
					// current interaction is also a joyride.
					if (sim != Actor && sim.GetDistanceToObjectSquared(Actor) <= kMaxRadiusForLtr * kMaxRadiusForLtr && sim.CurrentInteraction is GoForJoyride)
					{
						// Update Bonds
						Relationship relationship = Relationship.Get(Actor, sim, true);
						relationship.LTR.UpdateLiking(kLtrIncreaseDuringJoyRide / 2.0f);
						didBond = true;
					}
				}
				// Post a reaction that everyone enjoyed the joyride.
				if (didBond)
				{
					// Feedback is shown once per update, however many partners bonded.
					SocialComponent.SetSocialFeedback(CommodityTypes.Friendly, Actor, true, 0, default(LongTermRelationshipTypes), default(LongTermRelationshipTypes));
				}
			}
		}

		private sealed class Definition : InteractionDefinition<Sim, MultiSeatObject, GoForJoyride>, IOverridesVisualType, IHasTraitIcon, Sim.IAskToJoinCustomIOP
		{
			protected override string GetInteractionName(Sim actor, MultiSeatObject target, InteractionObjectPair iop)
			{
				return GoForJoyride.LocalizeString(actor.IsFemale, "InteractionName", new object[0]);
			}

			public InteractionObjectPair GetInteractionForJoin(IActor actor, Sim target, InteractionObjectPair interactionToJoin, bool isAskToJoin)
		    {
			    // If the joined interaction's target is not a multi-seat object this is null, and
			    // the method returns null.
			    MultiSeatObject multiSeatObject = interactionToJoin.Target as MultiSeatObject;
			    SittingPosture posture = target.Posture as SittingPosture;
			    if ((posture != null) && (posture.Container == multiSeatObject))
			    {
				    SimOutfit outfit =
					    ImaginationHelper.GetSimOutfitForActor(target.SimDescription,
					                                           ImaginationHelper.ImaginationUniformType.GoForJoyRide);
				    // Only the target already wearing its joyride outfit skips the costume-change
				    // route.
				    if ((outfit != null) && (outfit.Key == target.CurrentOutfit.Key))
				    {
					    return new InteractionObjectPair(GoForJoyride.Singleton, multiSeatObject);
				    }
			    }
				if (multiSeatObject != null)
			    {
				    return new InteractionObjectPair(RouteAndGetToCostumeForJoyride.Singleton, multiSeatObject);
			    }
			    return null;
		    }

			protected override bool Test(Sim a, MultiSeatObject target, bool isAutonomous,ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				if (!ImaginationHelper.ImaginaryItemsCommonTest(a))
				{
					return false;
				}
				Seat seat = target.SeatingGroup[a];
				if (seat == null)
				{
					return false;
				}
				SimOutfit outfit =
						ImaginationHelper.GetSimOutfitForActor(a.SimDescription,
																ImaginationHelper.ImaginationUniformType.GoForJoyRide);
				
				// If no joyride outfit exists for the sim, this check passes; it fails only when
				// one exists and is not being worn.
				if ((outfit != null) && (outfit.Key != a.CurrentOutfit.Key))
				{
					return false;
				}

				if (a.GetCurrentOutfitCategoryFromOutfitInGameObject() == OutfitCategories.Singed)
				{
					greyedOutTooltipCallback = CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Gameplay/Actors/Sim/ChangeClothes:SingedTooltip", new object[0]));
					return false;
				}

				BuffManager buffManager = a.BuffManager;
				if (buffManager != null)
				{
					// The WentForJoyRide buff acts as a cooldown, greying the interaction out
					// until the buff is gone.
					if (buffManager.HasElement(BuffNames.WentForJoyRide))
					{
						greyedOutTooltipCallback = CreateTooltipCallback(GoForJoyride.LocalizeString(a.IsFemale, "Cooldown", new[] { a }));
						return false;
					}
				}
				return true;
			}



            /// <summary>
            /// A Trait visual type goes together with the imagination icon returned below.
            /// </summary>
            public InteractionVisualTypes GetVisualType
			{
				get { return InteractionVisualTypes.Trait; }
			}

			public ResourceKey GetTraitIcon(Sim actor, GameObject target)
			{
				return ImaginationHelper.sImaginationIcon;
			}
		}
	}
}
