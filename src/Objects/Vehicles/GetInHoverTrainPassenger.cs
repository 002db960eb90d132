/*
 * Lets a Sim board a hover train as a passenger: the nested definition always passes its test and
 * takes its menu text and path straight from two public fields, and Run first checks out a Sim
 * still registered with the hover train station it is inside, sending the matching exit events,
 * before routing it to the train.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Vehicles
{
  public class GetInHoverTrainPassenger : Interaction<Sim, Objects.Vehicles.HoverTrain>
  {
    [DoesntRequireTuning]
    public sealed class Definition : InteractionDefinition<Sim, Objects.Vehicles.HoverTrain, GetInHoverTrainPassenger>
    {
      /// <summary>
      /// Returned unchanged by GetPath and GetInteractionName; nothing here assigns them.
      /// </summary>
      public string[] mMenuPath;
      public string mMenuText;

      protected override string GetInteractionName(Sim a, HoverTrain target, InteractionObjectPair interaction)
      {
        return mMenuText;
      }

      public override string[] GetPath(bool isFemale)
      {
        return mMenuPath;
      }

      protected override bool Test(Sim a, HoverTrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
      {
        return true;
      }
    }

    public static readonly InteractionDefinition Singleton = new GetInHoverTrainPassenger.Definition();

    protected override bool Run()
    {
      IHoverTrainStation hoverTrainStation = Actor.RabbitHoleCurrent as IHoverTrainStation;
      if (hoverTrainStation != null                  &&
          hoverTrainStation.IsActorUsingMe(Actor)    )
      {
        hoverTrainStation.RemoveFromUseList(Actor);
        EventTracker.SendEvent(EventTypeId.kChangedInsideOutsideStatus, Actor);
        EventTracker.SendEvent(EventTypeId.kExitedRabbithole, Actor, hoverTrainStation);
      }

      // The result of routing and getting in is the interaction's result; the station checkout
      // above happens even if this fails.
      return Target.RouteToAndGetIn(Actor, false);
    }

    protected override bool RunFromInventory()
    {
      return false;
    }
  }
}
