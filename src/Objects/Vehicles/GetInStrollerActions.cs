/*
 * Two route actions that start and end stroller pushing along a Sim's route.
 * GetInStrollerRouteAction finds the stroller for the Sim on the route's starting lot, sets it
 * just ahead of the Sim, starts the push overlay with the carried child and flags the routing
 * component as using a stroller; its replanning helpers briefly force route options and then
 * restore them. GetOutOfStrollerRouteAction stops that overlay and clears the flag, and both clear
 * DisallowBeingPushed however they exit.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Routing;
using Sims3.SimIFace;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.PetObjects;
using Sims3.UI;
using Sims3.Gameplay;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Insect;
using Sims3.Gameplay.Objects.Entertainment;
using Sims3.Gameplay.Objects.Island;
using Sims3.SimIFace.Enums;
using Sims3.UI.GameEntry;
using Sims3.UI;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.SimIFace.BuildBuy;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Interactions;

namespace Sims3.Gameplay.Objects.Vehicles
{
	internal class GetInStrollerRouteAction : FollowRouteAction
	{
    private GetInStrollerRouteAction()
    {
    }

    /// <summary>
    /// The Sim in question 
    /// </summary>
    private readonly Sim mParent;

    private readonly Sim mChild;

    private new readonly Route mOriginalRoute;

    public GetInStrollerRouteAction(Sim routingSim, Route r)
    {
      mParent = routingSim;
      // The Sim must already be in a carrying-child posture when this is built, since the child is
      // read from it here.
      mChild = routingSim.CarryingChildPosture.Child;
      mOriginalRoute = r;
    }

    public override GameObject RoutingObject
    {
      get
      {
        return mParent;
      }
    }

    public override RouteAction.ActionResult PerformAction()
    {
      ActionResult result;
      try
      {
        // An interrupt the route treats as cancelling ends the action before any stroller is
        // placed.
        if (mParent.HasExitReason((ExitReason)mOriginalRoute.ExitReasonsInterrupt))
        {
          AddFailureExplanation(FailureExplanation.CancelledByScript);
          result = ActionResult.Terminate;
          return result;
        }

        // Find the lot and the Stroller
        Lot targetLot;
        // The stroller is looked up on the lot at the route's current start point, falling back to
        // the Sim's current lot when there is no route.
        if (mOriginalRoute != null)
        {
          targetLot = LotManager.GetLotAtPoint(mOriginalRoute.GetCurrentStartPoint());
        }
        else
        {
          targetLot = mParent.LotCurrent;
        }
        Stroller theStroller = Stroller.GetStroller(mParent, targetLot);
        if (theStroller == null || theStroller.HasBeenDestroyed)
        {
          AddFailureExplanation(FailureExplanation.VehicleSequenceFailure);
          result = ActionResult.Terminate;
          return result;
        }

        Vector3 faceDirection = mParent.ForwardVector;

        // Place the Stroller in front of the parent Sim
        Vector3 vector = faceDirection * 0.763f;
        Vector3 where = mParent.Position + vector;
        theStroller.PlaceAt(where, faceDirection, mOriginalRoute, mParent);
        theStroller.StartOverlay(mParent, mChild);

        mParent.SimRoutingComponent.ClearPush();
        mParent.SimRoutingComponent.UsingStroller = true;
        result = ActionResult.ContinueAndFollowPath;
      }
      finally
      {
        // Runs on every exit, including both Terminate cases, so the Sim can be pushed again.
        mParent.SimRoutingComponent.DisallowBeingPushed = false;
      }
      return result;
    }

    /// <summary>
    /// Does nothing when load is true or there is no route; otherwise the three options are saved,
    /// forced on for one replan from the Sim's position, then put back so the route's own settings
    /// are unchanged afterwards.
    /// </summary>
    public override void ForceReplan(bool load)
    {
      if (!load)
      {
        if (mOriginalRoute != null)
        {
          // Save route flags 
          bool bRouteOption4096Flags = mOriginalRoute.GetOption(Route.RouteOption.ManageVehicleInLot);
          bool bRouteOption512Flags = mOriginalRoute.GetOption(Route.RouteOption.TurnInPlace);
          bool bRouteOption1024Flags = mOriginalRoute.GetOption(Route.RouteOption.ForceDestinationInWorld);

          mOriginalRoute.SetOption((Route.RouteOption)Route.RouteOption.ManageVehicleInLot, true);
          mOriginalRoute.SetOption((Route.RouteOption)Route.RouteOption.TurnInPlace, true);
          mOriginalRoute.SetOption((Route.RouteOption)Route.RouteOption.ForceDestinationInWorld, true);

          mOriginalRoute.ReplanFromPoint(RoutingObject.Position);

          // Restore original route flags.
          mOriginalRoute.SetOption((Route.RouteOption)Route.RouteOption.ManageVehicleInLot, bRouteOption4096Flags);
          mOriginalRoute.SetOption((Route.RouteOption)Route.RouteOption.TurnInPlace, bRouteOption512Flags);
          mOriginalRoute.SetOption((Route.RouteOption)Route.RouteOption.ForceDestinationInWorld, bRouteOption1024Flags);
        }
      }
    }

    public override void OnLoad()
    {
      // Replans from the Sim's position with TurnInPlace forced on for that one call, restoring
      // its earlier value afterwards.
      bool routeOption512Flag = mOriginalRoute.GetOption(Route.RouteOption.TurnInPlace);

      mOriginalRoute.SetOption((Route.RouteOption)Route.RouteOption.TurnInPlace, true);
      mOriginalRoute.ReplanFromPoint(mParent.Position);
      mOriginalRoute.SetOption((Route.RouteOption)Route.RouteOption.TurnInPlace, routeOption512Flag);
    }

    /// <summary>
    /// The clone is built from the route the base class holds and reads the child again from the
    /// Sim's current posture.
    /// </summary>
    public override FollowRouteAction Clone()
    {
      return new GetInStrollerRouteAction(mParent, mRoute);
    }
	}

	/// <summary>
	/// Ends stroller pushing; the route passed to the constructor is not kept.
	/// </summary>
	internal class GetOutOfStrollerRouteAction : RouteAction
	{
    private GetOutOfStrollerRouteAction()
    {
    }

    /// <summary>
    /// The Sim in question 
    /// </summary>
    private readonly Sim mParent;

    public GetOutOfStrollerRouteAction(Sim routingSim, Route r)
    {
      mParent = routingSim;
    }

    public override GameObject RoutingObject
    {
      get
      {
        return mParent;
      }
    }

    public override ActionResult PerformAction()
    {
      try
      {
        Stroller theStroller = null;
        // Without a carrying-child posture holding a stroller there is nothing to stop, but the
        // flags below are still cleared.
        if (mParent.CarryingChildPosture != null && mParent.CarryingChildPosture.Stroller != null)
        {
          theStroller = mParent.CarryingChildPosture.Stroller;

          // Stop the pushing.
          if (Simulator.CheckYieldingContext(false))
          {
            if (Simulator.CurrentTask == mParent.ObjectId)
            {
              mParent.LoopIdle();
            }

            theStroller.StopOverlay();
          }
          else
          {
            theStroller.StartOneShotFunctionTask(new Function(theStroller.StopOverlay), GameObject.OneShotFunctionDisposeFlag.OnReset);
          }
        }

        return ActionResult.ContinueAndFollowPath;
      }
      finally
      {
        // Cleared on every path so the Sim no longer counts as pushing a stroller and can be
        // pushed.
        mParent.SimRoutingComponent.DisallowBeingPushed = false;
        mParent.SimRoutingComponent.UsingStroller = false;
      }
    }
	}
}
