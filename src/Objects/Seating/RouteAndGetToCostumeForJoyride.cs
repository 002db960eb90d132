using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ChildAndTeenUpdates;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Objects.Seating
{
	/// <summary>
	/// Interaction Name: Go for Joyride
	/// This interaction associated with multi-seating-objects
	/// where this interaction will route the sim to seat and switch sim to the joyride outfit and push another interaction on queue.
	/// </summary>
	public class RouteAndGetToCostumeForJoyride : PartInteraction<Sim, MultiSeatObject>
	{
		public static readonly InteractionDefinition Singleton = new Definition();

		const string sLocalizationKey = "Gameplay/Objects/Seating/SeatingGroup/GoForJoyride";
		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}
		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
		}


		/// <summary>
		/// Find good seat in the interacting on object.
		/// 1. If a seat next to a sim already going for a joyride is free then sit on that seat.
		/// 2. If preferred routing slot is free then sit on that seat.
		/// 3. Otherwise sit on any free seat.
		/// </summary>
		private Seat FindGoodSeatForJoyRide(Sim actor, MultiSeatObject target, Slot preferredRoutingSlot)
		{
			// Reads the Target and Actor properties, not the target/actor parameters, to get the
			// group and for the scan at the end.
			SeatingGroup seatingGroup = Target.SeatingGroup;
			// A Sim already in a seat skips the search for seats beside other joyriders.
			Seat seat = seatingGroup[actor];
			if (seat == null)
			{
				foreach (Seat item in Target.SeatingGroup)
				{
					Sim containedSim = item.ContainedSim;
					// Seats beside a Sim already joyriding are preferred, so riders end up close
					// enough to bond inside GoForJoyride's radius.
					if ((containedSim != null) && (containedSim.InteractionQueue.RunningInteraction is GoForJoyride))
					{
						Seat left = item.Left;
						if ((left != null) && PartData.CanBeUsedBy(left, actor))
						{
							return left;
						}
						Seat right = item.Right;
						if ((right != null) && PartData.CanBeUsedBy(right, actor))
						{
							return right;
						}
					}
				}
			}
			// This is also reached when the Sim already has a seat, since the null check only
			// guards the neighbour search.
			seat = seatingGroup.GetSeat(preferredRoutingSlot, target);
			if (PartData.CanBeUsedBy(seat, actor))
			{
				return seat;
			}
			using (IEnumerator<Seat> enumerator = seatingGroup.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Seat current = enumerator.Current;
					if (PartData.CanBeUsedBy(current, Actor))
					{
						return current;
					}
				}
			}
			return null;
		}

		protected override bool Run()
		{
			// Only a Sim not yet seated on this object is routed here. An already seated Sim falls
			// through to return false.
			Seat seatSit = Target.SeatingGroup[Actor];
			if (seatSit == null)
			{
				//get the good seat in the object
				seatSit = FindGoodSeatForJoyRide(Actor, Target, PreferredRoutingSlot);
				if (seatSit == null)
				{
					return false;
				}
				if (seatSit.ContainedSim != null)
				{
					return false;
				}
				//set m_containedsim to actor
				seatSit.SetContainedSim(Actor, Target.Sittable);
				// Get route for actor to take to target object
				int num;
				// If the host is already in use by other riders, routing skips the in-use check,
				// which would otherwise fail. This lets several children share one object.
				if (seatSit.Host.InUse)
				{
					//ok if target in use then just route to seat
					if (!Actor.RouteToSlotList(seatSit.Host, seatSit.RoutingSlot, out num))
					{
						Actor.AddExitReason(ExitReason.RouteFailed);
						seatSit.SetContainedSim(null, Target.Sittable);
						return false;
					}
				}
				else if (!Actor.RouteToSlotListAndCheckInUse(seatSit.Host, seatSit.RoutingSlot, out num))
				{
					//if target not in use
					//so route and check if that object in use
					Actor.AddExitReason(ExitReason.RouteFailed);
					seatSit.SetContainedSim(null, Target.Sittable);
					return false;
				}

				//Switch to the joyride outfit on the way to the object
				SimDescription simDesc = Actor.SimDescription;
				// The outfit may be missing, in which case the Sim rides in its current clothes.
				SimOutfit outfit = ImaginationHelper.GetSimOutfitForActor(simDesc, ImaginationHelper.ImaginationUniformType.GoForJoyRide);
				if (outfit != null)
				{
					Actor.SwitchToOutfitWithSpin(outfit.Key);
				}

				#region Taking Actor to Target
				if (!seatSit.SitDown(Actor, seatSit.RoutingSlot[num], null, Autonomous))
				{
					seatSit.SetContainedSim(null, Target.Sittable);
					return false;
				}
				#endregion

				//then push Go-for-joyride
				return Actor.InteractionQueue.TryPushAsContinuation(this, GoForJoyride.Singleton);
			}
			return false;
		}

		private sealed class Definition : InteractionDefinition<Sim, MultiSeatObject, RouteAndGetToCostumeForJoyride>, IOverridesVisualType, IHasTraitIcon
		{

			protected override string GetInteractionName(Sim actor, MultiSeatObject target, InteractionObjectPair iop)
			{
				return RouteAndGetToCostumeForJoyride.LocalizeString(actor.IsFemale, "InteractionName", new object[0]);
			}

			protected override bool Test(Sim a, MultiSeatObject target, bool isAutonomous,
			                             ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// Unlike the route step, this test refuses a host that is already in use.
				if (target.InUse)
				{
					return false;
				}


				if (!ImaginationHelper.ImaginaryItemsCommonTest(a))
				{
					return false;
				}
				Seat seat = target.SeatingGroup[a];
				if (seat != null)
				{
					SimOutfit outfit =
						ImaginationHelper.GetSimOutfitForActor(a.SimDescription,
						                                       ImaginationHelper.ImaginationUniformType.GoForJoyRide);
					// A seated Sim already in the joyride outfit is offered GoForJoyride directly
					// rather than this routing step.
					if ((outfit != null) && (outfit.Key == a.CurrentOutfit.Key))
					{
						return false;
					}
				}

				if(a.GetCurrentOutfitCategoryFromOutfitInGameObject() == OutfitCategories.Singed)
				{
					greyedOutTooltipCallback = CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Gameplay/Objects/HobbiesSkills/ChemistryLab:DisallowedSingedTooltip", new object[0]));
					return false;
				}

				BuffManager buffManager = a.BuffManager;
				if (buffManager != null)
				{
					// WentForJoyRide works as a cooldown: while the buff lasts, a new ride is
					// greyed out.
					if (buffManager.HasElement(BuffNames.WentForJoyRide))
					{
						greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(a.IsFemale, "Cooldown", new[] {a}));
						return false;
					}
				}
				return true;
			}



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
