/*
 * Models a household-owned car that is kept in a parking space or in a Sim's inventory, and offers
 * the trips a Sim can start from it: go home, go shopping, visit a residential or community lot
 * alone or with followers, and go to work or school. Each interaction's Test checks where the car
 * and the actor are and whether the car is usable. Run asks the player to pick a destination
 * through the shared map-tag picker (ChooseLot/ChooseStore → ChooseMapTag), then either queues a
 * follow-on interaction or routes the actor with followers, and reserves the car for the actor.
 * When a drive ends, OnRouteFinished unloads the occupants and remembers the passengers unless the
 * car stopped at the driver's home. It then calls Park, which tries a parking space first and
 * otherwise puts the car into an inventory. The object keeps state between calls: LotHome,
 * purchase time, pending use, previous passengers and chirp sounds; Dispose clears any reservation
 * and releases the sound.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using TabInfo = Sims3.UI.ObjectPicker.TabInfo;
using HeaderInfo = Sims3.UI.ObjectPicker.HeaderInfo;

namespace Sims3.Gameplay.Objects.Vehicles
{
	/// <summary>
	/// Abstract base: derived cars supply the chirp sound names and whether entering adds the
	/// new-car-smell buff. Whether a Sim may use the car comes from its owner lot matching the
	/// Sim's home lot (see CanBeUsedBy).
	/// </summary>
	public abstract class CarOwnable : Car, IOwnableVehicle, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent, GameObject.IDoNotDuplicateOnClone
	{
		/// <summary>
		/// Makes the target the actor's preferred vehicle; Run has no checks of its own beyond the
		/// definition's Test.
		/// </summary>
		public sealed class SetOwner : ImmediateInteraction<Sim,IOwnableVehicle>
		{
			private sealed class Definition : ImmediateInteractionDefinition<Sim,IOwnableVehicle,SetOwner>
			{
				/// <summary>
				/// Hidden when the car is already preferred. It is otherwise offered only if the
				/// car belongs to the actor's home lot and sits either in a ParkingSpace or in some
				/// inventory, and then only if IsOwnershipMeaningful agrees. A car owned by another
				/// lot, or one standing loose in the world, never passes.
				/// </summary>
				protected override bool Test(Sim a, IOwnableVehicle target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target == a.GetPreferredVehicle())
					{
						return false;
					}
					if (((IGameObject)target).GetOwnerLot() == a.LotHome && (((IGameObject)target).Parent is ParkingSpace || ((IGameObject)target).ItemComp.InventoryParent != null))
					{
						return target.IsOwnershipMeaningful(a);
					}
					return false;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				Actor.SetPreferredVehicle(base.Target);
				return true;
			}

			/// <summary>
			/// A car held in an inventory gets the same effect as one in the world.
			/// </summary>
			protected override bool RunFromInventory()
			{
				return Run();
			}
		}

		/// <summary>
		/// Shared base for the travel interactions; each one runs the same Run whether started on
		/// the world car or on its inventory copy.
		/// </summary>
		public abstract class OwnableVehicleInteraction : Interaction<Sim,IOwnableVehicle>
		{
			/// <summary>
			/// A null inventory (the car leaving any inventory) is accepted, and so is the actor's
			/// own inventory; moving into any other inventory returns false.
			/// </summary>
			protected override bool TargetInventoryChangeIsValid(Inventory newInventory)
			{
				if (newInventory == null)
				{
					return true;
				}
				return newInventory == base.Actor.Inventory;
			}

			protected override bool RunFromInventory()
			{
				return Run();
			}
		}

		public class GoHome : OwnableVehicleInteraction
		{
			private sealed class Definition : InteractionDefinition<Sim,IOwnableVehicle,GoHome>
			{
				/// <summary>
				/// Any IOwnableVehicle that is not a CarOwnable gets the Bicycle wording;
				/// CarOwnable targets get the car wording.
				/// </summary>
				protected override string GetInteractionName(Sim actor, IOwnableVehicle target, InteractionObjectPair iop)
				{
					if (!(target is CarOwnable))
					{
						return Localization.LocalizeString("Gameplay/Objects/Vehicles/Bicycle/GoHome:InteractionName", new object[0]);
					}
					return Localization.LocalizeString("Gameplay/Objects/Vehicles/CarOwnable/GoHome:InteractionName", new object[0]);
				}

				/// <summary>
				/// Both the location test and CanUseVehicleRightNow must pass; the latter may fill
				/// the greyed-out tooltip callback.
				/// </summary>
				protected override bool Test(Sim a, IOwnableVehicle target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (!TestGoHome(a, target))
					{
						return false;
					}
					if (!a.CanUseVehicleRightNow(target, ref greyedOutTooltipCallback))
					{
						return false;
					}
					return true;
				}

				/// <summary>
				/// A car carried in the actor's inventory is treated as being wherever the actor
				/// is, so the actor's lot is compared; otherwise the car's own lot is. Example: the
				/// car is parked at home and the actor is elsewhere, so car lot == home and the
				/// test fails.
				/// </summary>
				private static bool TestGoHome(Sim a, IOwnableVehicle target)
				{
					if (a.Inventory.Contains(target))
					{
						return a.LotCurrent != a.LotHome;
					}
					return ((IGameObject)target).LotCurrent != a.LotHome;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// A CarOwnable uses the car-or-boat go-home routine; other vehicles queue the core
			/// GoHome on the actor's home lot. In both cases the target is then reserved for the
			/// actor.
			/// </summary>
			protected override bool Run()
			{
				CarOwnable carOwnable = base.Target as CarOwnable;
				if (carOwnable != null)
				{
					Sim.MakeSimGoHomeInCarOrBoat(base.Actor, carOwnable, fail: true, GetPriority());
				}
				else
				{
					// Queued as a continuation that reuses this interaction's priority, autonomy
					// and cancellable flag, so it runs after this one ends.
					Sims3.Gameplay.Core.GoHome goHome = Sims3.Gameplay.Core.GoHome.Singleton.CreateInstance(base.Actor.LotHome, base.Actor, GetPriority(), Autonomous, CancellableByPlayer) as Sims3.Gameplay.Core.GoHome;
					base.Actor.InteractionQueue.PushAsContinuation(goHome, false);
				}
				base.Actor.SetReservedVehicle(base.Target as Vehicle);
				return true;
			}
		}

		public sealed class GoShopping : OwnableVehicleInteraction
		{
			private sealed class Definition : InteractionDefinition<Sim,IOwnableVehicle,GoShopping>
			{
				/// <summary>
				/// When the actor is on another lot than the car, the car has to be in the actor's
				/// inventory. When they share a lot the car may stand in the world. Both paths end
				/// in CanUseVehicleRightNow.
				/// </summary>
				protected override bool Test(Sim a, IOwnableVehicle target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (a.LotCurrent != ((IGameObject)target).LotCurrent)
					{
						if (!a.Inventory.Contains(target))
						{
							return false;
						}
						if (!a.CanUseVehicleRightNow(target, ref greyedOutTooltipCallback))
						{
							return false;
						}
					}
					else if (!a.CanUseVehicleRightNow(target, ref greyedOutTooltipCallback))
					{
						return false;
					}
					return true;
				}

				protected override string GetInteractionName(Sim actor, IOwnableVehicle target, InteractionObjectPair iop)
				{
					return Localization.LocalizeString("Gameplay/Objects/Vehicles/CarOwnable/GoShopping:InteractionName", new object[0]);
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// Every shopping rabbit hole in the world is offered in the picker. A null choice
			/// (cancelled, or the picker refused to open) returns false with nothing queued and no
			/// reservation made.
			/// </summary>
			protected override bool Run()
			{
				Sims3.Gameplay.Abstracts.ShoppingRabbitHole[] objects = Queries.GetObjects<Sims3.Gameplay.Abstracts.ShoppingRabbitHole>();
				Sims3.Gameplay.Abstracts.ShoppingRabbitHole shoppingRabbitHole = ChooseStore(objects);
				if (shoppingRabbitHole == null)
				{
					return false;
				}
				base.Actor.DisableHoverboardForNextRoute();
				// The store supplies its own shopping interaction, which is queued to run after
				// this one.
				base.Actor.InteractionQueue.PushAsContinuation(shoppingRabbitHole.GetShoppingInteraction().CreateInstance(shoppingRabbitHole, base.Actor, GetPriority(), Autonomous, CancellableByPlayer), false);
				base.Actor.SetReservedVehicle(base.Target as Vehicle);
				return true;
			}
		}

		public sealed class VisitLot : OwnableVehicleInteraction
		{
			private sealed class Definition : InteractionDefinition<Sim,IOwnableVehicle,VisitLot>
			{
				/// <summary>
				/// Same shape as GoShopping, with the extra rule that at least one residential lot
				/// must pass GetValidResidentialLots. That method scans every lot in the world each
				/// time the menu is tested.
				/// </summary>
				protected override bool Test(Sim a, IOwnableVehicle target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (a.LotCurrent != ((IGameObject)target).LotCurrent)
					{
						if (!a.Inventory.Contains(target))
						{
							return false;
						}
						if (GetValidResidentialLots(a).Count == 0)
						{
							return false;
						}
						if (!a.CanUseVehicleRightNow(target, ref greyedOutTooltipCallback))
						{
							return false;
						}
					}
					else
					{
						if (GetValidResidentialLots(a).Count == 0)
						{
							return false;
						}
						if (!a.CanUseVehicleRightNow(target, ref greyedOutTooltipCallback))
						{
							return false;
						}
					}
					return true;
				}

				protected override string GetInteractionName(Sim actor, IOwnableVehicle target, InteractionObjectPair iop)
				{
					return Localization.LocalizeString("Gameplay/Objects/Vehicles/CarOwnable/VisitLot:InteractionName", new object[0]);
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// The player picks from the same residential lot list that Test required to be
			/// non-empty. Hoverboard suppression, the queued VisitLot and the reservation happen
			/// only when a lot was chosen.
			/// </summary>
			protected override bool Run()
			{
				Lot lot = ChooseLot(GetValidResidentialLots(base.Actor));
				if (lot != null)
				{
					base.Actor.DisableHoverboardForNextRoute();
					base.Actor.InteractionQueue.PushAsContinuation(Sims3.Gameplay.Core.VisitLot.Singleton.CreateInstance(lot, base.Actor, GetPriority(), Autonomous, CancellableByPlayer), false);
					base.Actor.SetReservedVehicle(base.Target as Vehicle);
					return true;
				}
				return false;
			}
		}

		public sealed class VisitCommunityLot : OwnableVehicleInteraction
		{
			private sealed class Definition : InteractionDefinition<Sim,IOwnableVehicle,VisitCommunityLot>
			{
				/// <summary>
				/// Mirrors VisitLot.Test but requires at least one lot from GetValidCommunityLots.
				/// </summary>
				protected override bool Test(Sim a, IOwnableVehicle target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (a.LotCurrent != ((IGameObject)target).LotCurrent)
					{
						if (!a.Inventory.Contains(target))
						{
							return false;
						}
						if (GetValidCommunityLots(a).Count == 0)
						{
							return false;
						}
						if (!a.CanUseVehicleRightNow(target, ref greyedOutTooltipCallback))
						{
							return false;
						}
					}
					else
					{
						if (GetValidCommunityLots(a).Count == 0)
						{
							return false;
						}
						if (!a.CanUseVehicleRightNow(target, ref greyedOutTooltipCallback))
						{
							return false;
						}
					}
					return true;
				}

				protected override string GetInteractionName(Sim actor, IOwnableVehicle target, InteractionObjectPair iop)
				{
					return Localization.LocalizeString("Gameplay/Objects/Vehicles/CarOwnable/VisitCommunityLot:InteractionName", new object[0]);
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				Lot lot = ChooseLot(GetValidCommunityLots(base.Actor));
				if (lot != null)
				{
					// A base-camp or dormitory lot that is also the actor's home gets GoHome
					// instead of VisitCommunityLot. Example: a Sim living in a dorm who picks that
					// dorm is sent home; any other pick, including a home that is neither type,
					// uses VisitCommunityLot.
					InteractionDefinition interactionDefinition = ((!lot.IsBaseCampLotType && !lot.IsDormitoryLot) || !(lot == base.Actor.LotHome)) ? Sims3.Gameplay.Core.VisitCommunityLot.Singleton : Sims3.Gameplay.Core.GoHome.Singleton;
					base.Actor.DisableHoverboardForNextRoute();
					base.Actor.InteractionQueue.PushAsContinuation(interactionDefinition.CreateInstance(lot, base.Actor, GetPriority(), Autonomous, CancellableByPlayer), false);
					base.Actor.SetReservedVehicle(base.Target as Vehicle);
					return true;
				}
				return false;
			}
		}

		public sealed class VisitLotWith : OwnableVehicleInteraction, ISyncViaGroupId
		{
			private sealed class Definition : InteractionDefinition<Sim,IOwnableVehicle,VisitLotWith>
			{
				/// <summary>
				/// Needs two or more household Sims unless the actor is in a grouping situation. A
				/// stroller is refused in a grouping situation and needs at least one valid
				/// follower. Any other vehicle needs two household Sims (the actor included) on the
				/// vehicle's lot: with three in the household but only the actor there, the count
				/// is 1 and Test fails. The usual location, lot and usability checks follow.
				/// </summary>
				protected override bool Test(Sim a, IOwnableVehicle target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (a.Household.Sims.Count < 2 && !a.IsInGroupingSituation())
					{
						return false;
					}
					if (target is Stroller)
					{
						if (a.IsInGroupingSituation())
						{
							return false;
						}
						int numSelectableSims;
						if (target.GetValidFollowers(a, out numSelectableSims).Count == 0)
						{
							return false;
						}
					}
					else
					{
						uint num = 0u;
						foreach (Sim sim in a.Household.Sims)
						{
							if (sim.LotCurrent == ((IGameObject)target).LotCurrent)
							{
								num++;
							}
						}
						if (num < 2 && !a.IsInGroupingSituation())
						{
							return false;
						}
					}
					if (a.LotCurrent != ((IGameObject)target).LotCurrent)
					{
						if (!a.Inventory.Contains(target))
						{
							return false;
						}
						if (GetValidResidentialLots(a).Count == 0)
						{
							return false;
						}
						if (!a.CanUseVehicleRightNow(target, ref greyedOutTooltipCallback))
						{
							return false;
						}
					}
					else
					{
						if (GetValidResidentialLots(a).Count == 0)
						{
							return false;
						}
						if (!a.CanUseVehicleRightNow(target, ref greyedOutTooltipCallback))
						{
							return false;
						}
					}
					return true;
				}

				protected override string GetInteractionName(Sim actor, IOwnableVehicle target, InteractionObjectPair iop)
				{
					if (actor.IsInGroupingSituation())
					{
						return GroupingSituation.LocalizeString(actor.IsFemale, "VisitLotWith", new object[0]);
					}
					return Localization.LocalizeString("Gameplay/Objects/Vehicles/CarOwnable/VisitLotWith:InteractionName", new object[0]);
				}

				/// <summary>
				/// In a grouping situation no picker is built (null lists, zero rows). Otherwise
				/// the vehicle's GetValidFollowers fills the Sim picker, and its out value becomes
				/// the selectable row count.
				/// </summary>
				public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
				{
					Sim sim = parameters.Actor as Sim;
					if (sim.IsInGroupingSituation())
					{
						listObjs = null;
						headers = null;
						NumSelectableRows = 0;
					}
					else
					{
						IOwnableVehicle ownableVehicle = parameters.Target as IOwnableVehicle;
						PopulateSimPicker(ref parameters, out listObjs, out headers, ownableVehicle.GetValidFollowers(parameters.Actor, out NumSelectableRows), false);
					}
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// 64-bit hash of an icon resource name; used only by GetIconKey's last fallback.
			/// </summary>
			private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_goheregroup");

			/// <summary>
			/// Stays null until Run picks a lot; until then GetTargetLot and GetTargetPosition fall
			/// back to the vehicle's current lot.
			/// </summary>
			private Lot mLotToVisit;

			public override Lot GetTargetLot()
			{
				return mLotToVisit ?? ((IGameObject)base.Target).LotCurrent;
			}

			public override Vector3 GetTargetPosition()
			{
				return GetTargetLot().Position;
			}

			/// <summary>
			/// The target is cast to Vehicle and Stroller into locals, then the interaction
			/// detaches from it. Followers are the Sims among SelectedObjects; non-Sim entries are
			/// skipped, and a null selection gives no followers.
			/// </summary>
			protected override bool Run()
			{
				mLotToVisit = ChooseLot(GetValidResidentialLots(base.Actor));
				if (mLotToVisit != null)
				{
					Vehicle value = base.Target as Vehicle;
					Stroller stroller = base.Target as Stroller;
					DetachFromTarget();
					List<Sim> list = new List<Sim>();
					if (SelectedObjects != null)
					{
						foreach (IGameObject selectedObject in SelectedObjects)
						{
							Sim item = selectedObject as Sim;
							if (item != null)
							{
								list.Add(item);
							}
						}
					}
					base.Actor.SetReservedVehicle(value);
					base.Actor.DisableHoverboardForNextRoute();
					// The route is built here instead of queuing a visit interaction. A stroller
					// with exactly one follower gets route options that allow stroller use
					// anywhere and do not fail in no-stroller areas. If the actor is carrying a
					// child, that stroller is also set as the posture's preferred stroller.
					Route route = base.Actor.CreateRoute();
					if (stroller != null && list.Count == 1)
					{
						route.SetOption(Route.RouteOption.AllowDoNotRouteUsingStrollerAnywhere, true);
						route.SetOption(Route.RouteOption.FailOnDoNotRouteUsingStroller, false);
						if (base.Actor.CarryingChildPosture != null)
						{
							base.Actor.CarryingChildPosture.PreferredStroller = stroller;
						}
					}
					// A failed plan shows a route-failure balloon with the lot's thumbnail and
					// returns false. A successful plan hands the route and followers to
					// DoRouteWithFollowers, and its result becomes Run's result.
					mLotToVisit.PlanToLotEx(route);
					if (!route.PlanResult.Succeeded())
					{
						base.Actor.PlayRouteFailure(mLotToVisit.GetThoughtBalloonThumbnailKey());
						return false;
					}
					return base.Actor.DoRouteWithFollowers(route, list);
				}
				return false;
			}

			/// <summary>
			/// The icon comes from the first of these that exists: the target's thumbnail, then the
			/// chosen lot's, then a medium thumbnail built from kIconNameHash.
			/// </summary>
			public override ThumbnailKey GetIconKey()
			{
				if (base.Target != null)
				{
					return ((IGameObject)base.Target).GetThumbnailKey();
				}
				if (mLotToVisit != null)
				{
					return mLotToVisit.GetThumbnailKey();
				}
				return new ThumbnailKey(new ResourceKey(kIconNameHash, 796721156u, 0u), ThumbnailSize.Medium);
			}
		}

		public sealed class VisitCommunityLotWith : OwnableVehicleInteraction, ISyncViaGroupId
		{
			private sealed class Definition : InteractionDefinition<Sim,IOwnableVehicle,VisitCommunityLotWith>
			{
				/// <summary>
				/// Unlike VisitLotWith, the head count uses the lot where the vehicle effectively
				/// is. For a vehicle in an inventory that is the inventory owner's current lot;
				/// otherwise it is the vehicle's own lot. A null result, such as an inventory with
				/// no owner, fails Test at once.
				/// </summary>
				protected override bool Test(Sim a, IOwnableVehicle target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (a.Household.Sims.Count < 2 && !a.IsInGroupingSituation())
					{
						return false;
					}
					Lot lot = null;
					if (((IGameObject)target).InInventory)
					{
						Inventory inventory = Inventory.ParentInventory(target);
						if (inventory != null && inventory.Owner != null)
						{
							lot = inventory.Owner.LotCurrent;
						}
					}
					else
					{
						lot = ((IGameObject)target).LotCurrent;
					}
					if (lot == null)
					{
						return false;
					}
					if (target is Stroller)
					{
						if (a.IsInGroupingSituation())
						{
							return false;
						}
						int numSelectableSims;
						if (target.GetValidFollowers(a, out numSelectableSims).Count == 0)
						{
							return false;
						}
					}
					else
					{
						uint num = 0u;
						foreach (Sim sim in a.Household.Sims)
						{
							if (sim.LotCurrent == lot)
							{
								num++;
							}
						}
						if (num < 2 && !a.IsInGroupingSituation())
						{
							return false;
						}
					}
					if (a.LotCurrent != ((IGameObject)target).LotCurrent)
					{
						if (!a.Inventory.Contains(target))
						{
							return false;
						}
						if (GetValidCommunityLots(a).Count == 0)
						{
							return false;
						}
						if (!a.CanUseVehicleRightNow(target, ref greyedOutTooltipCallback))
						{
							return false;
						}
					}
					else
					{
						if (GetValidCommunityLots(a).Count == 0)
						{
							return false;
						}
						if (!a.CanUseVehicleRightNow(target, ref greyedOutTooltipCallback))
						{
							return false;
						}
					}
					return true;
				}

				protected override string GetInteractionName(Sim actor, IOwnableVehicle target, InteractionObjectPair iop)
				{
					// In a group or date situation the group wording is used, with a separate
					// string for dates.
					if (actor.IsInGroupOrDateSituation(out var dateSituation))
					{
						return GroupingSituation.LocalizeString(actor.IsFemale, dateSituation ? "VisitCommunityLotWithVehicleDate" : "VisitCommunityLotWithVehicle", new object[0]);
					}
					return Localization.LocalizeString("Gameplay/Objects/Vehicles/CarOwnable/VisitCommunityLotWith:InteractionName", new object[0]);
				}

				public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
				{
					Sim sim = parameters.Actor as Sim;
					if (sim.IsInGroupingSituation())
					{
						listObjs = null;
						headers = null;
						NumSelectableRows = 0;
					}
					else
					{
						IOwnableVehicle ownableVehicle = parameters.Target as IOwnableVehicle;
						PopulateSimPicker(ref parameters, out listObjs, out headers, ownableVehicle.GetValidFollowers(parameters.Actor, out NumSelectableRows), false);
					}
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			private Lot mLotToVisit;

			public override Lot GetTargetLot()
			{
				return mLotToVisit ?? ((IGameObject)base.Target).LotCurrent;
			}

			public override Vector3 GetTargetPosition()
			{
				return GetTargetLot().Position;
			}

			/// <summary>
			/// Same flow as VisitLotWith.Run, except that community lots are offered and followers
			/// come from GoHereWith.GetFollowersFromSelectedObjects.
			/// </summary>
			protected override bool Run()
			{
				mLotToVisit = ChooseLot(GetValidCommunityLots(base.Actor));
				if (mLotToVisit != null)
				{
					Vehicle value = base.Target as Vehicle;
					Stroller stroller = base.Target as Stroller;
					DetachFromTarget();
					List<Sim> followersFromSelectedObjects = Sims3.Gameplay.Core.Terrain.GoHereWith.GetFollowersFromSelectedObjects(base.Actor, SelectedObjects);
					base.Actor.SetReservedVehicle(value);
					base.Actor.DisableHoverboardForNextRoute();
					Route route = base.Actor.CreateRoute();
					if (stroller != null && followersFromSelectedObjects.Count == 1)
					{
						route.SetOption(Route.RouteOption.AllowDoNotRouteUsingStrollerAnywhere, true);
						route.SetOption(Route.RouteOption.FailOnDoNotRouteUsingStroller, false);
						if (base.Actor.CarryingChildPosture != null)
						{
							base.Actor.CarryingChildPosture.PreferredStroller = stroller;
						}
					}
					mLotToVisit.PlanToLotEx(route);
					if (!route.PlanResult.Succeeded())
					{
						base.Actor.PlayRouteFailure(mLotToVisit.GetThoughtBalloonThumbnailKey());
						return false;
					}
					return base.Actor.DoRouteWithFollowers(route, followersFromSelectedObjects);
				}
				return false;
			}

			/// <summary>
			/// Shows the chosen lot once Run has set it, otherwise the base icon.
			/// </summary>
			public override ThumbnailKey GetIconKey()
			{
				if (mLotToVisit != null)
				{
					return mLotToVisit.GetThumbnailKey();
				}
				return base.GetIconKey();
			}
		}

		/// <summary>
		/// Its definition contributes interactions aimed at the school, the workplace or a job lot,
		/// passing this vehicle into those definitions that accept one.
		/// </summary>
		public sealed class GoToWorkOrSchoolProxy : Interaction<Sim,IOwnableVehicle>
		{
			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim,IOwnableVehicle,GoToWorkOrSchoolProxy>
			{
				/// <summary>
				/// Offered only when the actor's and the vehicle's LotCurrent are equal, and the
				/// vehicle is usable right now.
				/// </summary>
				protected override bool Test(Sim a, IOwnableVehicle target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (a.LotCurrent != ((IGameObject)target).LotCurrent)
					{
						return false;
					}
					if (!a.CanUseVehicleRightNow(target, ref greyedOutTooltipCallback))
					{
						return false;
					}
					return true;
				}

				/// <summary>
				/// Adds nothing if the actor may not use the car with driving ability checked. A
				/// school adds a go-to-school entry. An occupation with a career location adds
				/// work, plus a play-game entry for ProSports, so a Sim can get both school and
				/// work entries. Without a career location, only an ActiveCareer continues. It adds
				/// the current or a random job's lot if jobs are visible, or else the career's
				/// office lot when the level requires being in office and work is allowed.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, IOwnableVehicle target, List<InteractionObjectPair> results)
				{
					if (!target.CanBeUsedBy(actor, bIgnoreCanDrive: false))
					{
						return;
					}
					if (actor.School != null)
					{
						GoToSchoolInRabbitHole.Definition interactionDefinition = new GoToSchoolInRabbitHole.Definition(target as Vehicle);
						results.Add(new InteractionObjectPair(interactionDefinition, actor.School.CareerLoc.Owner));
					}
					if (actor.Occupation != null && actor.Occupation.CareerLoc != null)
					{
						WorkInRabbitHole.Definition interactionDefinition2 = new WorkInRabbitHole.Definition(target as Vehicle);
						results.Add(new InteractionObjectPair(interactionDefinition2, actor.Occupation.CareerLoc.Owner));
						if (actor.Occupation is ProSports)
						{
							ProSports.PlayGame.Definition interactionDefinition3 = new ProSports.PlayGame.Definition(target as Vehicle);
							results.Add(new InteractionObjectPair(interactionDefinition3, actor.Occupation.CareerLoc.Owner));
						}
					}
					else
					{
						if (!(actor.Occupation is ActiveCareer.ActiveCareer))
						{
							return;
						}
						ActiveCareer.ActiveCareer activeCareer = actor.Occupation as ActiveCareer.ActiveCareer;
						if (activeCareer.PlayerVisibleJobCount > 0)
						{
							Job currentOrRandomActiveJob = activeCareer.GetCurrentOrRandomActiveJob();
							if (currentOrRandomActiveJob != null)
							{
								results.Add(new InteractionObjectPair(GoToOccupationJobLocation.Singleton, currentOrRandomActiveJob.Lot));
							}
						}
						else
						{
							ActiveCareer.ActiveCareerLevelStaticData currentLevelStaticDataForActiveCareer = activeCareer.GetCurrentLevelStaticDataForActiveCareer();
							if (currentLevelStaticDataForActiveCareer != null && currentLevelStaticDataForActiveCareer.RequiredInOffice && activeCareer.IsAllowedToWork())
							{
								Lot lot = LotManager.GetLot(activeCareer.ActiveCareerLotID);
								if (lot != null)
								{
									results.Add(new InteractionObjectPair(Sims3.Gameplay.Core.VisitCommunityLot.Singleton, lot));
								}
							}
						}
					}
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();
		}

		[Tunable]
		[TunableComment("minimum price for an expensive car.  used in snob enthusing about car checks")]
		public static float kExpensiveCarTestThreshold = 100000f;

		/// <summary>
		/// Gate for the no-parking-spaces notice. DoParkingSpaceCheck clears it after its first
		/// check, so the notice shows at most once per time the flag is set.
		/// </summary>
		public static bool sCanShowCarTns;

		/// <summary>
		/// The lot the car stood on when PlaceAt last ran; exposed through PreviousLot().
		/// </summary>
		public Lot mPreviousLot;

		/// <summary>
		/// Lot used by DoReset to park the car. Filled at startup from a residential, non-world
		/// owner lot and overwritten on hand-tool placement. SetOwnerLot changes it only when it
		/// already has a value.
		/// </summary>
		public Lot LotHome;

		/// <summary>
		/// Stamped in OnCreation; IsNewCar measures days from here.
		/// </summary>
		public DateAndTime TimeOfPurchase;

		/// <summary>
		/// When true, Park skips parking spaces on non-community lots unless a non-NPC Sim is
		/// driving.
		/// </summary>
		public bool GeneratedOwnableForNpc;

		/// <summary>
		/// While true, HandToolAllowUserPickup refuses to pick up a parked or inventoried car; Park
		/// always clears it.
		/// </summary>
		public bool mPendingUse;

		/// <summary>
		/// Passengers captured when the last drive ended; cleared if the car parked at the driver's
		/// home, and read by GetSimsThatGoHomeWithActor.
		/// </summary>
		private Sim[] mPreviousPassengers;

		/// <summary>
		/// Sims that those passengers held in their right hand, allocated lazily only when at least
		/// one exists.
		/// </summary>
		private List<Sim> mPreviousCarriedPassengers;

		/// <summary>
		/// Position stored by PlaceAt so the animation event can play the get-in chirp there later.
		/// </summary>
		private Vector3 mGetInChirpSoundPosition;

		/// <summary>
		/// Created once the object id is valid, started by Release, and stopped and disposed in
		/// Dispose.
		/// </summary>
		private ObjectSound mGetOutChirpSound;

		private static string kPickDestinationTitleLocKey = "Gameplay/Objects/Vehicles/CarOwnable:PickADestination";

		private static string kPickDestinationConfirmLocKey = "Gameplay/Objects/Vehicles/CarOwnable:ConfirmDestination";

		protected abstract string GetInChirpSoundName
		{
			get;
		}

		protected abstract string GetOutChirpSoundName
		{
			get;
		}

		protected abstract bool ShouldAddNewCarSmell
		{
			get;
		}

		/// <summary>
		/// True while the whole days elapsed since purchase are at most the new-car-smell duration.
		/// With a 3-day duration, a car bought on day 10 counts as new through day 13.
		/// </summary>
		public bool IsNewCar => SimClock.ElapsedTime(TimeUnit.Days, TimeOfPurchase) <= BuffNewCarSmell.DaysOfNewCarSmell;

		public bool PendingUse
		{
			get
			{
				return mPendingUse;
			}
			set
			{
				mPendingUse = value;
			}
		}

		public Lot PreviousLot()
		{
			return mPreviousLot;
		}

		/// <summary>
		/// The parking-space notice is considered only when this object is the one the hand tool
		/// currently holds. Purchase time is stamped after base creation.
		/// </summary>
		public override void OnCreation()
		{
			base.OnCreation();
			if (World.HandToolGetObjectHeld() == ObjectId)
			{
				DoParkingSpaceCheck();
			}
			TimeOfPurchase = SimClock.CurrentTime();
		}

		/// <summary>
		/// The item component, no-stack flag, name component and inventory gate are set before
		/// base.OnStartup. Every travel interaction is registered both on the world object and for
		/// inventory use; SetOwner is registered for the world object only.
		/// </summary>
		public override void OnStartup()
		{
			AddComponent<ItemComponent>(ItemComponent.SimInventoryItem);
			AddFlags(FlagField.DoesNotStack);
			AddComponent<NameComponent>();
			ItemComp.CanAddToInventoryDelegate = CanAddToInventory;
			base.OnStartup();
			CreateSound();
			AddInteraction(SetOwner.Singleton);
			AddInteraction(GoHome.Singleton);
			AddInventoryInteraction(GoHome.Singleton);
			AddInteraction(GoShopping.Singleton);
			AddInventoryInteraction(GoShopping.Singleton);
			AddInteraction(VisitLot.Singleton);
			AddInventoryInteraction(VisitLot.Singleton);
			AddInteraction(VisitLotWith.Singleton);
			AddInventoryInteraction(VisitLotWith.Singleton);
			AddInteraction(VisitCommunityLot.Singleton);
			AddInventoryInteraction(VisitCommunityLot.Singleton);
			AddInteraction(VisitCommunityLotWith.Singleton);
			AddInventoryInteraction(VisitCommunityLotWith.Singleton);
			AddInteraction(GoToWorkOrSchoolProxy.Singleton);
			AddInventoryInteraction(GoToWorkOrSchoolProxy.Singleton);
			// LotHome defaults to the owner lot only when none is set and that lot is residential
			// and not the world lot.
			if (LotHome == null && mOwnerLot != null && mOwnerLot.IsResidentialLot && !mOwnerLot.IsWorldLot)
			{
				LotHome = mOwnerLot;
			}
		}

		/// <summary>
		/// CreateSound is guarded by a null check, so calling it after import adds a sound only if
		/// none exists yet.
		/// </summary>
		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			bool result = base.ImportContent(resKeyTable, objIdTable, reader);
			CreateSound();
			return result;
		}

		/// <summary>
		/// Needs a valid object id; with an invalid id nothing is created and a later call can try
		/// again.
		/// </summary>
		private void CreateSound()
		{
			if (mGetOutChirpSound == null && Sims3.SimIFace.Objects.IsValid(ObjectId))
			{
				mGetOutChirpSound = new ObjectSound(ObjectId, GetOutChirpSoundName);
			}
		}

		/// <summary>
		/// Clears the reservation of the first actor in the owning lot's household who has reserved
		/// this car, stopping at that match. The get-out sound is stopped and released after
		/// base.Dispose.
		/// </summary>
		public override void Dispose()
		{
			Lot ownerLot = GetOwnerLot();
			if (ownerLot != null)
			{
				Household household = ownerLot.Household;
				if (household != null)
				{
					foreach (Sim allActor in household.AllActors)
					{
						if (allActor.GetReservedVehicle() == this)
						{
							allActor.SetReservedVehicle(null);
							break;
						}
					}
				}
			}
			base.Dispose();
			if (mGetOutChirpSound != null)
			{
				mGetOutChirpSound.Stop();
				mGetOutChirpSound.Dispose();
				mGetOutChirpSound = null;
			}
		}

		/// <summary>
		/// A car in neither a ParkingSpace nor an inventory is parked toward LotHome with its
		/// current driver before the base reset runs. A null ItemComp skips this step.
		/// </summary>
		protected override void DoReset(GameObject.ResetInformation resetInformation)
		{
			if (!(Parent is ParkingSpace) && ItemComp != null && ItemComp.InventoryParent == null)
			{
				Park(LotHome, Driver);
			}
			base.DoReset(resetInformation);
		}

		public override string ToTooltipString()
		{
			Sim selectedActor = PlumbBob.SelectedActor;
			string text = string.Empty;
			// The selected Sim's preferred car uses the car-and-owner wording; any other car uses
			// the base tooltip.
			text = ((selectedActor == null || selectedActor.GetPreferredVehicle() != this) ? base.ToTooltipString() : Localization.LocalizeString("Gameplay/Objects/Vehicles/CarOwnable:TooltipTextCarAndOwner", this, selectedActor));
			string name = NameComponent.Name;
			// A custom name is appended in parentheses, e.g. "Sedan (Speedy)"; an empty name adds
			// nothing.
			if (!string.IsNullOrEmpty(name))
			{
				return text + " (" + name + ")";
			}
			return text;
		}

		public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
		{
			return new SimpleTextTooltip(ToTooltipString(), arrow: false);
		}

		/// <summary>
		/// LotHome becomes the lot the car is placed on, null included. On a lot with a household,
		/// a new car gives each household Sim the "New Car" topic.
		/// </summary>
		public override void OnHandToolPlacement()
		{
			base.OnHandToolPlacement();
			UpdateHeadlights();
			LotHome = LotCurrent;
			if (LotCurrent != null && LotCurrent.Household != null && IsNewCar)
			{
				foreach (Sim sim in LotCurrent.Household.Sims)
				{
					ActiveTopic.AddToSim(sim, "New Car");
				}
			}
		}

		/// <summary>
		/// The notice shows only if the active lot has zero ParkingSpace objects. The flag is
		/// cleared whenever an active lot exists and the flag was set, whether or not the notice
		/// appeared.
		/// </summary>
		private void DoParkingSpaceCheck()
		{
			if (LotManager.ActiveLot != null && sCanShowCarTns)
			{
				if (Queries.CountObjects<ParkingSpace>(LotManager.ActiveLot) == 0)
				{
					string text = Localization.LocalizeString("Gameplay/Objects/Vehicles/CarOwnable:NoParkingSpacesTns");
					StyledNotification.Format format = new StyledNotification.Format(text, ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
					StyledNotification.Show(format);
				}
				sCanShowCarTns = false;
			}
		}

		/// <summary>
		/// Hook for derived cars: returning false stops the driver from reserving the car on entry.
		/// </summary>
		protected virtual bool SetReservedVehicle()
		{
			return true;
		}

		/// <summary>
		/// Only the driver reserves the car. Every Sim entering a new car gets the paused
		/// new-car-smell buff when the derived type allows it.
		/// </summary>
		protected override void OnCarEntered(Sim s)
		{
			if (s == Driver && SetReservedVehicle())
			{
				s.SetReservedVehicle(this);
			}
			if (ShouldAddNewCarSmell && IsNewCar)
			{
				s.BuffManager.AddElementPaused(BuffNames.NewCarSmell, Origin.FromNewCar);
			}
			base.OnCarEntered(s);
		}

		/// <summary>
		/// True only with no driver and an empty passenger list.
		/// </summary>
		protected override bool ShouldRelease()
		{
			if (Driver == null)
			{
				return mPassengers.Count == 0;
			}
			return false;
		}

		/// <summary>
		/// A parked or inventoried car can be picked up only while no use is pending. A loose car
		/// can be picked up only in build/buy mode and only off the world lot.
		/// </summary>
		public override bool HandToolAllowUserPickup()
		{
			if (Parent is ParkingSpace || ItemComp.InventoryParent != null)
			{
				if (!mPendingUse)
				{
					return base.HandToolAllowUserPickup();
				}
			}
			else if (LotManager.sIsBuildBuyModeOn && !LotCurrent.IsWorldLot)
			{
				return base.HandToolAllowUserPickup();
			}
			return false;
		}

		public override bool PackForMovingOverride()
		{
			return true;
		}

		/// <summary>
		/// LotHome follows the new owner lot only if it already had a value, so a null LotHome
		/// stays null.
		/// </summary>
		public override void SetOwnerLot(Lot lot)
		{
			if (LotHome != null)
			{
				LotHome = lot;
			}
			base.SetOwnerLot(lot);
		}

		/// <summary>
		/// Only Sims of teen age or older may hold the car; an inventory whose owner is not a Sim
		/// refuses it.
		/// </summary>
		public bool CanAddToInventory(Inventory inventory)
		{
			Sim sim = inventory.Owner as Sim;
			if (sim != null)
			{
				return sim.SimDescription.TeenOrAbove;
			}
			return false;
		}

		/// <summary>
		/// Age and drag checks come first, then the car must belong to the Sim's home lot.
		/// </summary>
		public virtual bool CanBeUsedBy(Sim s, bool bIgnoreCanDrive = false)
		{
			if (OwnableCarCanBeUsedBy(s, bIgnoreCanDrive))
			{
				return GetOwnerLot() == s.LotHome;
			}
			return false;
		}

		/// <summary>
		/// Refused while the car is the top object in a live drag; otherwise the age check decides.
		/// </summary>
		public bool OwnableCarCanBeUsedBy(Sim s, bool bIgnoreCanDrive)
		{
			if (LiveDragHelperModel.Singleton.TopDraggedObject == this)
			{
				return false;
			}
			return ValidAgeToUse(s.SimDescription, bIgnoreCanDrive);
		}

		/// <summary>
		/// For an unselectable Sim without a home, the car is removed: faded out when running in a
		/// yielding context, destroyed at once otherwise. Any other Sim's home lot gets a parking
		/// attempt. If that fails the car is sold, with a notification only for a selectable Sim.
		/// </summary>
		public override void OnReservingSimDisposed(Sim sim)
		{
			if (!sim.IsSelectable && sim.LotHome == null)
			{
				if (Sims3.SimIFace.Simulator.CheckYieldingContext(throwException: false))
				{
					FadeOut(false, true);
				}
				else
				{
					Destroy();
				}
			}
			else if (!TryParkCarInSpace(sim.LotHome, this))
			{
				if (sim.IsSelectable)
				{
					string text = Localization.LocalizeString("Gameplay/Objects/Vehicles/CarKeys:CarSoldDueToSimDeath", this, sim, Value);
					StyledNotification.Format format = new StyledNotification.Format(text, ObjectId, sim.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
					StyledNotification.Show(format);
				}
				SellBase();
			}
		}

		/// <summary>
		/// Tries three places in order: a parking space on the target lot, then the driver's
		/// inventory, then the first created household member of the target lot whose inventory
		/// accepts it. Headlights and idle audio are switched off first.
		/// </summary>
		public void Park(Lot targetlot, Sim driver)
		{
			mPendingUse = false;
			TurnHeadlightsOff();
			IdleAudio(false);
			// A space is tried only when a lot is given and either a non-NPC is driving, or the
			// car is not NPC-generated, or the lot is a community lot. Example: an NPC drives a
			// generated car to a residential lot, so the space is skipped and the car goes into
			// the NPC's inventory.
			if (targetlot != null && ((driver != null && !driver.IsNPC) || (!GeneratedOwnableForNpc || targetlot.IsCommunityLot)) && TryParkCarInSpace(targetlot, this))
			{
				return;
			}
			if (driver != null)
			{
				if (!driver.Inventory.Contains(this))
				{
					driver.Inventory.TryToAdd(this);
				}
			}
			else
			{
				// With no driver, a null lot or a lot without a household leaves the car where it
				// is.
				if (targetlot == null || targetlot.Household == null)
				{
					return;
				}
				foreach (SimDescription simDescription in targetlot.Household.SimDescriptions)
				{
					Sim createdSim = simDescription.CreatedSim;
					if (createdSim != null && !createdSim.Inventory.Contains(this) && createdSim.Inventory.TryToAdd(this))
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Returns the passengers and carried Sims from the last drive who are now on the same lot
		/// as the given Sim; both lists may be null, which gives an empty result.
		/// </summary>
		public List<Sim> GetSimsThatGoHomeWithActor(Sim sim)
		{
			Lot lotCurrent = sim.LotCurrent;
			List<Sim> list = new List<Sim>();
			if (mPreviousPassengers != null)
			{
				Sim[] array = mPreviousPassengers;
				foreach (Sim sim2 in array)
				{
					if (sim2.LotCurrent == lotCurrent)
					{
						list.Add(sim2);
					}
				}
			}
			if (mPreviousCarriedPassengers != null)
			{
				foreach (Sim mPreviousCarriedPassenger in mPreviousCarriedPassengers)
				{
					if (mPreviousCarriedPassenger.LotCurrent == lotCurrent)
					{
						list.Add(mPreviousCarriedPassenger);
					}
				}
			}
			return list;
		}

		public override void OnHandToolPickup(ePickupTypeHandTool pickupType)
		{
			// Only pickups from a Sim's inventory trigger the parking-space notice check.
			if (pickupType == ePickupTypeHandTool.PickupSimInventoryObject || pickupType == ePickupTypeHandTool.PickupSimInventoryObjectAndPlace)
			{
				DoParkingSpaceCheck();
			}
		}

		/// <summary>
		/// Placement is allowed only while the car has a parent object.
		/// </summary>
		public override bool HandToolAllowPlacement(ref string errorStr)
		{
			return Parent != null;
		}

		/// <summary>
		/// mPreviousLot is recorded before base.PlaceAt moves the car. The chirp animation's event
		/// 1001 plays the get-in sound at the saved position.
		/// </summary>
		public override void PlaceAt(Vector3 carPos, Vector3 carFwd, Sim sim)
		{
			mPreviousLot = LotCurrent;
			mGetInChirpSoundPosition = carPos;
			StateMachineClient stateMachineClient = StateMachineClient.Acquire(sim, "carChirp");
			stateMachineClient.SetActor("x", sim);
			stateMachineClient.EnterState("x", "Enter");
			stateMachineClient.AddOneShotScriptEventHandler(1001u, PlayChirp);
			stateMachineClient.RequestState("x", "Exit");
			base.PlaceAt(carPos, carFwd, sim);
		}

		private void PlayChirp(StateMachineClient smc, IEvent evt)
		{
			Sims3.SimIFace.Audio.StartSound(GetInChirpSoundName, mGetInChirpSoundPosition);
		}

		protected override void Release(bool fadeOut)
		{
			if (mGetOutChirpSound != null)
			{
				mGetOutChirpSound.Start();
			}
		}

		/// <summary>
		/// With no driver nothing extra happens beyond the base handler. Otherwise passengers are
		/// snapshotted before GetOut empties the car, and the park lot is chosen from the route
		/// result.
		/// </summary>
		public override void OnRouteFinished(Route r, bool routeSuccess, bool atDestination)
		{
			base.OnRouteFinished(r, routeSuccess, atDestination);
			Sim driver = Driver;
			if (driver != null)
			{
				mPreviousPassengers = Passengers;
				mPreviousCarriedPassengers = null;
				GetOut(Occupants);
				Lot lot2 = GetLotToParkAt(driver, r, routeSuccess);
				// Parking at the driver's home ends the trip: remembered passengers and the
				// reservation are cleared. Anywhere else, each passenger's right-hand Sim is
				// recorded so carried Sims can be found again later.
				if (lot2 == driver.LotHome)
				{
					mPreviousPassengers = null;
					driver.SetReservedVehicle(null);
				}
				else
				{
					Sim[] array = mPreviousPassengers;
					foreach (Sim sim in array)
					{
						if (sim.GetObjectInRightHand() is Sim value)
						{
							Lazy.Add(ref mPreviousCarriedPassengers, value);
						}
					}
				}
				Park(lot2, driver);
				NotifySelectVehicleInteractionOnRouteFinished(r, routeSuccess, atDestination, driver);
			}
		}

		/// <summary>
		/// Uses the default destination title and confirm keys.
		/// </summary>
		public static Lot ChooseLot(ICollection<Lot> lots)
		{
			return ChooseLot(lots, kPickDestinationTitleLocKey, kPickDestinationConfirmLocKey);
		}

		/// <summary>
		/// Player home lots are tagged as home, other residential lots as non-autonomous, and
		/// everything else as commercial. The picked entry is resolved back to a Lot by id, and
		/// null means no pick.
		/// </summary>
		public static Lot ChooseLot(ICollection<Lot> lots, string titleTextKey, string confirmTextKey)
		{
			List<IMapTagPickerInfo> list = new List<IMapTagPickerInfo>();
			foreach (Lot lot in lots)
			{
				MapTagPickerLotInfo item;
				if (lot.IsPlayerHomeLot)
				{
					item = new MapTagPickerLotInfo(lot, MapTagType.PlayerHomelot);
				}
				else
				{
					MapTagType tagType = (lot.IsResidentialLot ? MapTagType.NonAutonomousLot : MapTagType.CommercialLot);
					item = new MapTagPickerLotInfo(lot, tagType);
				}
				list.Add(item);
			}
			IMapTagPickerInfo mapTagPickerInfo = ChooseMapTag(list, titleTextKey, confirmTextKey);
			if (mapTagPickerInfo == null)
			{
				return null;
			}
			return LotManager.GetLot(mapTagPickerInfo.LotId);
		}

		/// <summary>
		/// The picked tag is resolved first through its object guid and then through its non-proxy
		/// guid, so either id can yield the store; null means no pick or neither id resolved.
		/// </summary>
		public static ShoppingRabbitHole ChooseStore(ShoppingRabbitHole[] stores)
		{
			List<IMapTagPickerInfo> list = new List<IMapTagPickerInfo>();
			foreach (ShoppingRabbitHole shoppingRabbitHole in stores)
			{
				MapTagPickerStoreInfo item = new MapTagPickerStoreInfo(shoppingRabbitHole);
				list.Add(item);
			}
			IMapTagPickerInfo mapTagPickerInfo = ChooseMapTag(list);
			ShoppingRabbitHole shoppingRabbitHole2 = null;
			if (mapTagPickerInfo != null)
			{
				shoppingRabbitHole2 = mapTagPickerInfo.ObjectGuid.ObjectFromId<ShoppingRabbitHole>();
				if (shoppingRabbitHole2 == null)
				{
					shoppingRabbitHole2 = mapTagPickerInfo.NonProxyObjectGuid.ObjectFromId<ShoppingRabbitHole>();
				}
			}
			return shoppingRabbitHole2;
		}

		private static IMapTagPickerInfo ChooseMapTag(List<IMapTagPickerInfo> candidates)
		{
			return ChooseMapTag(candidates, kPickDestinationTitleLocKey, kPickDestinationConfirmLocKey);
		}

		/// <summary>
		/// Returns null without showing anything during the intro tutorial (unless it is exiting)
		/// or when a modal dialog may not start now.
		/// </summary>
		private static IMapTagPickerInfo ChooseMapTag(List<IMapTagPickerInfo> candidates, string titleTextKey, string confirmTextKey)
		{
			string title = Localization.LocalizeString(titleTextKey);
			string confirmBtnText = Localization.LocalizeString(confirmTextKey);
			if (IntroTutorial.IsRunning && !IntroTutorial.AreYouExitingTutorial())
			{
				return null;
			}
			if (!UIUtils.IsOkayToStartModalDialog())
			{
				return null;
			}
			return MapTagPickerDialog.Show(candidates, title, confirmBtnText);
		}

		/// <summary>
		/// Routes the actor to the lot's front door within the visiting distance limits and returns
		/// null if that fails. Otherwise it builds a leader-go-here interaction on the terrain with
		/// that route and the group as followers.
		/// </summary>
		private static InteractionInstance CreateGoHereWithInteraction(Sim actor, List<object> group, Lot lot, InteractionPriority priority, bool autonomous, bool cancellableByPlayer)
		{
			Door door = null;
			Route route = null;
			List<Sim> list = new List<Sim>();
			if (!lot.RouteToFrontDoor(actor, Sim.MinDistanceFromDoorWhenVisiting, Sim.MaxDistanceFromDoorWhenVisiting, ref door, true, ref route, false))
			{
				return null;
			}
			foreach (object item in group)
			{
				list.Add(item as Sim);
			}
			LeaderGoHereWith obj = LeaderGoHereWith.Singleton.CreateInstance(Sims3.Gameplay.Core.Terrain.Singleton, actor, priority, autonomous, cancellableByPlayer) as LeaderGoHereWith;
			obj.SetOwner(actor);
			obj.SetRouteToFollow(route);
			obj.SetFollowers(list);
			return obj;
		}

		/// <summary>
		/// A lot qualifies if it is residential, has a household, and is neither the actor's home
		/// nor current lot. At least one member must be a friend of the actor and at least one must
		/// be at home; these may be different Sims. Example: a friend who is out plus a stranger at
		/// home still qualifies.
		/// </summary>
		private static ICollection<Lot> GetValidResidentialLots(Sim actor)
		{
			ICollection<Lot> collection = new List<Lot>();
			foreach (Lot allLot in LotManager.AllLots)
			{
				if (!allLot.IsResidentialLot || allLot.Household == null || actor.LotHome == allLot || actor.LotCurrent == allLot)
				{
					continue;
				}
				bool flag = false;
				bool flag2 = false;
				foreach (Sim sim in allLot.Household.Sims)
				{
					Relationship relationship = sim.GetRelationship(actor, false);
					if (relationship != null && relationship.AreFriends())
					{
						flag = true;
					}
					if (sim.IsAtHome)
					{
						flag2 = true;
					}
				}
				if (flag && flag2)
				{
					collection.Add(allLot);
				}
			}
			return collection;
		}

		/// <summary>
		/// Community lots other than the actor's current one qualify when they have a meta-autonomy
		/// venue type and are not the dirt-pile subtype.
		/// </summary>
		public static ICollection<Lot> GetValidCommunityLots(Sim actor)
		{
			ICollection<Lot> collection = new List<Lot>();
			foreach (Lot allLot in LotManager.AllLots)
			{
				if (allLot.IsCommunityLot && actor.LotCurrent != allLot && allLot.GetMetaAutonomyVenueType() != MetaAutonomyVenueType.None && allLot.CommercialLotSubType != CommercialLotSubType.kEP11_DirtPile)
				{
					collection.Add(allLot);
				}
			}
			return collection;
		}

		/// <summary>
		/// Always reports -1 selectable Sims and takes the follower list from GoHereWith.
		/// </summary>
		public List<Sim> GetValidFollowers(IActor actor, out int numSelectableSims)
		{
			numSelectableSims = -1;
			return Sims3.Gameplay.Core.Terrain.GoHereWith.GetValidFollowers(actor);
		}
	}
}
