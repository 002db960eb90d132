/*
 * Moves a world object into the acting Sim's inventory. Run waits its turn on the object's SimLine
 * if it has one. Carryable objects are picked up and stashed through CarrySystem. Other objects
 * are reached by routing, checked for other users, and given a swipe animation whose script event
 * fades them out; the actual add then happens in Cleanup, keyed on StandardEntry having run.
 * Cleanup also takes the actor out of the line. Definition.Test decides which Sims may take which
 * objects.
 */
#region Using Directives


using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

#endregion

namespace Sims3.Gameplay.ActorSystems
{
	public class PutInInventory : Interaction<Sim, IGameObject>
	{
		/// <summary>
		/// True once the actor holds a turn in the target's SimLine. Run clears it after the swipe
		/// path finishes, so Cleanup only dequeues the actor when Run left before that point.
		/// </summary>
		private bool mbInLine;

		public static readonly InteractionDefinition Singleton = new Definition();

		protected override bool Run()
		{
			if (Target.InInventory)
			{
				return false;
			}

			if (Target.SimLine != null)
			{
				ExitReason exitReasons = ExitReason.ObjectStateChanged | ExitReason.Default;
				// The wait is capped at 30, cutting ahead of lower-priority Sims. A timeout, or an
				// object state change recorded on the actor, ends the interaction with failure.
				if (!Target.SimLine.WaitForTurn(this, SimQueue.WaitBehavior.CutAheadOfLowerPrioritySims, exitReasons, 30f) || Actor.HasExitReason(exitReasons))
				{
					return false;
				}
				mbInLine = true;
			}

			// Swipe-style carryables never take the carry path. For other objects, if the actor
			// already holds the object or a pickup succeeds, the result is whatever
			// PutInSimInventory returns; if the pickup fails, control falls through to the
			// route-and-swipe path.
			if (!(Target is ICarryableUseGenericSwipe))
			{
				if ((Target.Parent == Actor) || ((Target is ICarryable) && CarrySystem.PickUp(Actor, Target as ICarryable)) || ((Target is ICustomCarryable) && CarrySystem.PickUp(Actor, Target as ICustomCarryable)))
				{
					return CarrySystem.PutInSimInventory(Actor);
				}
			}

			// Objects on a surface are reached through the surface helper; all others are reached
			// by a radial route around the object.
			ISurface surface = Target.Parent as ISurface;
			if (surface != null)
			{
				if (!SurfaceUtil.RouteToObjectOnSurface(surface, Actor, Target))
				{
					return false;
				}
			}
			else
			{
				Route route = Actor.CreateRoute();
				route.SetOption(Route.RouteOption.DoLineOfSightCheckUserOverride, true);
				float minDistance = 0.5f;
				float maxDistance = 2f;
				IHasRouteRadius routeRadius = Target as IHasRouteRadius;
				if (routeRadius != null)
				{
					// Example: a radius of 1 gives a range of 1 to 3. A radius of 2 gives 2 to 6,
					// which is then clamped to 2 to 4 because the spread may not exceed 2.
					float radiusMultiplier = 3f;
					minDistance = routeRadius.CarryRouteToObjectRadius;
					maxDistance = minDistance * radiusMultiplier;
					if ((maxDistance - minDistance) > 2f)
					{
						maxDistance = minDistance + 2f;
					}
				}
				route.PlanToPointRadialRange(Target.Position, minDistance, maxDistance, RouteDistancePreference.PreferNearestToRouteOrigin, RouteOrientationPreference.TowardsObject, Target.LotCurrent.LotId, new int[] { Target.RoomId });
				// The position is recorded before routing; if the object has moved by the time the
				// route ends, the interaction gives up.
				Vector3 startPosition = Target.Position;
				if (!Actor.DoRoute(route))
				{
					return false;
				}
				if (startPosition != Target.Position)
				{
					return false;
				}
			}

			// While anyone is using the object, the actor shows a dislike balloon with the first
			// user's thumbnail and fails.
			if (Target.UseCount > 0)
			{
				ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData((Target as GameObject).ActorsUsingMe[0].GetThumbnailKey());
				balloonData.mPriority = ThoughtBalloonPriority.Low;
				balloonData.mCoolDown = ThoughtBalloonCooldown.Medium;
				balloonData.LowAxis = ThoughtBalloonAxis.kDislike;
				Actor.ThoughtBalloonManager.ShowBalloon(balloonData);
				return false;
			}

			if (!Actor.Inventory.CanAdd(Target))
			{
				return false;
			}

			// From here StandardEntry has been called, so Cleanup will add the object to the
			// inventory even if the animation is cut short.
			Sims3.SimIFace.Objects.EnableDropShadow(Target.ObjectId, false);
			StandardEntry();
			EnterStateMachine("single_animation", "Enter", "x");
			SetParameter("AnimationClip", GetGenericSwipeAnim());
			// When script event 101 fires during the animation, EventHandlerSwipe fades the object
			// out; the inventory add itself waits for Cleanup.
			AddOneShotScriptEventHandler(101u, new SacsEventHandler(EventHandlerSwipe));
			AnimateSim("Animate");
			AnimateSim("Exit");
			StandardExit();
			mbInLine = false;
			return true;
		}

		/// <summary>
		/// Picks a clip by SwipeHeight for swipe-style carryables. Other objects, and heights not
		/// listed, use the default clip.
		/// </summary>
		private string GetGenericSwipeAnim()
		{
			string animName = "a2o_object_genericSwipe_x";
			ICarryableUseGenericSwipe swipeable = Target as ICarryableUseGenericSwipe;
			if (swipeable != null)
			{
				switch (swipeable.SwipeHeight)
				{
					case SurfaceHeight.Floor:
						animName = "a_genericSwipe_pickUp_floor_x";
						break;
					case SurfaceHeight.CoffeeTable:
						animName = "a_genericSwipe_pickUp_coffeeTable_x";
						break;
					case SurfaceHeight.Table:
						animName = "a_genericSwipe_pickUp_table_x";
						break;
					case SurfaceHeight.Counter:
					case SurfaceHeight.Bar:
						animName = "a_genericSwipe_pickUp_counter_x";
						break;
				}
			}
			return animName;
		}

		protected virtual void EventHandlerSwipe(StateMachineClient sender, IEvent evt)
		{
			(Target as GameObject).FadeOut(false, false);
		}

		/// <summary>
		/// Nothing to do when the target is already in an inventory.
		/// </summary>
		protected override bool RunFromInventory()
		{
			return false;
		}

		public override void Cleanup()
		{
			// Completes the swipe path: the faded object is force-added and its opacity restored
			// to 1.
			if (StandardEntryCalled)
			{
				Actor.Inventory.ForceAdd(Target);
				Target.SetOpacity(1f, 0f);
			}
			if (mbInLine && (Target != null) && (Target.SimLine != null))
			{
				Target.SimLine.RemoveFromQueue(Actor);
				mbInLine = false;
			}
			base.Cleanup();
		}

		public class Definition : InteractionDefinition<Sim, IGameObject, PutInInventory>
		{
			protected override bool Test(Sim Actor, IGameObject Target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// Objects parented to a show controller cannot be taken.
				if (Target.Parent is IShowController)
				{
					return false;
				}

				IGenericPerformanceObject performanceObject = Target as IGenericPerformanceObject;
				// Performance objects owned by another Sim are greyed out with a tooltip naming
				// the owner, except DJ turntables, which are checked separately below.
				if ((performanceObject != null) && (performanceObject.SimOwner != null) && (Actor.SimDescription != performanceObject.SimOwner) && !(performanceObject is IDjTurntable))
				{
					greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/ActorSystems/PutInInventory:OnlySimCanMove", new object[] { performanceObject.SimOwner.CreatedSim }));
					return false;
				}

				// Another Sim's turntable is allowed only when the turntable accepts the actor's
				// inventory.
				if ((performanceObject != null) && (performanceObject.SimOwner != null) && (Actor.SimDescription != performanceObject.SimOwner) && (performanceObject is IDjTurntable))
				{
					IDjTurntable turntable = performanceObject as IDjTurntable;
					if ((turntable != null) && !turntable.CanAddToInventory(Actor.Inventory))
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/ActorSystems/PutInInventory:OnlyTeenCanMove", new object[] { performanceObject.SimOwner.CreatedSim }));
						return false;
					}
				}

				if (!((GameObject)Target).SimIsInOwnerHousehold(Actor))
				{
					return false;
				}

				if ((Target is INonMovableToInventoryWhileInUse) && Target.InUse)
				{
					return false;
				}

				if (Target.ItemComp != null)
				{
					// The object must carry an ItemComp and be either outside any inventory or
					// already in the actor's. It then passes if it is placeable and allowed into
					// inventories, or otherwise if hand-tool pickup is allowed.
					if ((Target.ItemComp.InventoryParent == null) || (Target.ItemComp.InventoryParent.Owner == Actor))
					{
						IPlaceableObject placeable = Target as IPlaceableObject;
						if ((placeable != null) && placeable.CanBePutInInventory)
						{
							return true;
						}
						return (Target as GameObject).HandToolAllowUserPickup();
					}
				}
				return false;
			}
		}
	}
}
