/*
 * This service sends a pizza delivery NPC to lots that have asked for one. A single instance is
 * kept in a static field that the constructor sets. Create builds it when the current world
 * supports the service, runs PostLoadFixup on an instance that already exists, and destroys it
 * otherwise. NeedsAssignment asks for a sim only when the lot has requested pizza and nobody is
 * assigned yet, and the work itself goes to a PizzaDeliverySituation. The generated driver gets a
 * hidden trait plus several distinct random traits.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Services
{
  public class PizzaDelivery : Service
  {
    [Tunable]
    private static Service.ServiceTuning kServiceTuning = new Service.ServiceTuning();
    [Tunable]
    [TunableComment("Length of time (in hours) that pizza delivery guy waits before routing to lot")]
    private static float kDelayBeforeArriving = 1f;
    [TunableComment("Length of time (in hours) that pizza delivery waits at the door with the pizza before giving up and leaving")]
    [Tunable]
    private static float kServiceLength = 1f;
    [Tunable]
    [TunableComment("Length of time (in hours) that pizza delivery guy waits before leaving the lot, after the Receive Pizza interaction")]
    private static float kDelayBeforeLeaving = 0.5f;
    /// <summary>
    /// The one live instance; it is assigned in the constructor, so constructing a PizzaDelivery
    /// replaces whatever was stored before.
    /// </summary>
    private static PizzaDelivery sPizzaDelivery;

    public PizzaDelivery()
    {
      PizzaDelivery.sPizzaDelivery = this;
    }

    public static void Create()
    {
      if (ServiceNPCSpecifications.ValidForCurrentWorld(ServiceType.PizzaDelivery))
      {
        if (PizzaDelivery.sPizzaDelivery == null)
        {
          new PizzaDelivery();
        }
        else
          PizzaDelivery.sPizzaDelivery.PostLoadFixup();
      }
      else
        PizzaDelivery.DestroyPizzaDelivery();
    }

    public static void Destroy()
    {
      PizzaDelivery.DestroyPizzaDelivery();
    }

    private static void DestroyPizzaDelivery()
    {
      // Clearing the static after Service.Destroy makes Instance return null and lets a later
      // Create build a fresh service.
      Service.Destroy((Service) PizzaDelivery.sPizzaDelivery);
      PizzaDelivery.sPizzaDelivery = (PizzaDelivery) null;
    }

    public static PizzaDelivery Instance
    {
      get
      {
        return PizzaDelivery.sPizzaDelivery;
      }
    }

    public override ServiceType ServiceType
    {
      get
      {
        return ServiceType.PizzaDelivery;
      }
    }

    protected override bool NeedsAssignment(Lot lot)
    {
      // True only for a lot that requested pizza and has no sim assigned, so a second driver is
      // not requested for the same lot.
      if (this.IsServiceRequested(lot))
        return !this.IsAnySimAssignedToLot(lot);
      return false;
    }

    protected override ServiceSituation InternalCreateSituation(Lot assignedLot, Sim createdSim, int cost, ObjectGuid requestingSim)
    {
      // The requesting sim is not passed to the situation; it gets only the service, lot, created
      // sim and cost.
      return (ServiceSituation) new PizzaDeliverySituation((Service) this, assignedLot, createdSim, cost);
    }

    protected override void SetTraits(SimDescription simDescription)
    {
      simDescription.TraitManager.AddHiddenElement(TraitNames.PizzaAppreciator);
      List<TraitNames> objList = new List<TraitNames>(new TraitNames[6]
      {
        TraitNames.Neurotic,
        TraitNames.Insane,
        TraitNames.Unlucky,
        TraitNames.Clumsy,
        TraitNames.Childish,
        TraitNames.NaturalCook
      });
      // Math.Min caps the count at 5 although six traits are listed, so with this list the call is
      // GetInt(1, 5).
      int randomInt = RandomUtil.GetInt(1, Math.Min(5, objList.Count));
      for (int index = 0; index < randomInt; ++index)
      {
        TraitNames randomObjectFromList = RandomUtil.GetRandomObjectFromList<TraitNames>((IList<TraitNames>) objList);
        simDescription.TraitManager.AddElement(randomObjectFromList);
        // Removing each pick from the list keeps the chosen traits distinct.
        objList.Remove(randomObjectFromList);
      }
    }

    protected override void SetServiceNPCProperties(SimDescription simDescription)
    {
      // The driver's motives do not decay and it cannot be killed on the job, yet it can be
      // married.
      simDescription.MotivesDontDecay = true;
      simDescription.CanBeKilledOnJob = false;
      simDescription.Marryable = true;
    }

    public override string GetServiceTopic(Sim serviceSim)
    {
      return "Pizza Delivery Service";
    }

    protected override Vector3 GetNPCStartPosition(Lot lot)
    {
      // The NPC is not placed on the lot when it is created; it starts out of the world.
      return Vector3.OutOfWorld;
    }

    /// <summary>
    /// These three tunables are in hours: the wait before routing to the lot, the wait at the door,
    /// and the wait before leaving after Receive Pizza.
    /// </summary>
    public static float DelayBeforeArriving
    {
      get
      {
        return PizzaDelivery.kDelayBeforeArriving;
      }
    }

    public static float ServiceLength
    {
      get
      {
        return PizzaDelivery.kServiceLength;
      }
    }

    public static float DelayBeforeLeaving
    {
      get
      {
        return PizzaDelivery.kDelayBeforeLeaving;
      }
    }

    protected override Service.ServiceTuning Tuning
    {
      get
      {
        return PizzaDelivery.kServiceTuning;
      }
    }

    /// <summary>
    /// Returns false for every sim, so the driver is never greeted automatically.
    /// </summary>
    public override bool NPCIsAutomaticallyGreeted(Sim sim)
    {
      return false;
    }
  }
}
