/*
 * Runs a police officer's visit to a lot as a state machine. The parent situation holds the shared
 * state (burglar, rounded-up teens, car, outcome flags), and each nested child situation handles
 * one phase, then moves on by calling SetState on the parent. A burglary call drives to the lot
 * and then fights, searches for or arrests the burglar, depending on the state of the burglar's
 * own BurglarSituation. It then surveys the house, talks to or lectures an adult, lingers, and
 * drives off with any arrested burglar. A curfew call rounds up teens, brings them home by car or
 * teleport and lectures them. Several states start with CheckForBurglar, which can replace the
 * state during Init, so they return at once when it succeeds.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using AbstractState = Sims3.Gameplay.Autonomy.Situation;

namespace Sims3.Gameplay.Services
{
public class PoliceSituation : ServiceSituation
{
  /// <summary>
  /// Comes from the constructor and is later forced to true by CheckForBurglar when a burglar turns
  /// up. RouteToLot reads it to choose driving onto the lot and, when no burglar is present on
  /// arrival, to search rather than lecture about the phone.
  /// </summary>
  public bool WasBurglarOnLotWhenCalled;
  public readonly bool IsCurfewSituation;
  /// <summary>
  /// Resolved from a guid, so it can be null; RouteToLot and RoundUpTeens fall back or exit on that
  /// case.
  /// </summary>
  public readonly Sim RequestingSim;
  /// <summary>
  /// Each sim added through AddTeen is also given this situation's role; CleanUp removes those
  /// roles again.
  /// </summary>
  public List<Sim> Teens = new List<Sim> ();
  /// <summary>
  /// Set through SimWonFight; TalkToSim pays Police.RewardAmount to the lot's household only when
  /// this is true.
  /// </summary>
  public bool SimDefeatedBurglar;
  /// <summary>
  /// Counts failed "Fight!" socials across all FightBurglar instances, because it lives on the
  /// parent and each retry creates a new child.
  /// </summary>
  public int NumFightsAttempted;
  /// <summary>
  /// Once true, CheckForBurglar always returns false, so no later state restarts burglar handling.
  /// </summary>
  public bool StopTrying;
  public CarService PoliceCar;
  /// <summary>
  /// Set through SimSetBurglarFree; SurveyHouse then lectures instead of talking to an adult.
  /// </summary>
  public bool SimReleasedBurglar;
  /// <summary>
  /// The burglar this officer is handling. NotifyBurglarArrived keeps only the first one.
  /// ExpressDisappointment and DontSetTheBurglarFree clear it so that leaving takes no burglar
  /// along.
  /// </summary>
  private Sim mBurglar;
  /// <summary>
  /// True when RoundUpTeens ran outside the curfew window and picked up only the requesting sim; it
  /// selects prank texts and punishments and skips the curfew buff and event.
  /// </summary>
  private bool mPickingUpPrankster;

  public PoliceSituation ()
  {
  }

  /// <summary>
  /// The worker gets this role and has maxed motives with all decay frozen (the exception list is
  /// empty), and meta autonomy is turned off. Any active hoverboard is switched off both on lots
  /// and everywhere. The first state is RouteToLot, and the change to the service outfit is
  /// scheduled.
  /// </summary>
  public PoliceSituation (Service service, Lot lot, Sim worker, int cost, bool bIsBurglarOnLot, bool bCurfewSituation, CarService car, ObjectGuid simRequesting)
    : base (service, lot, worker, cost)
  {
    worker.AssignRole ((ServiceSituation) this);
    this.Worker.Autonomy.Motives.MaxEverything ();
    this.Worker.Autonomy.Motives.FreezeDecayEverythingExcept (new CommodityKind[0]);
    this.Worker.Autonomy.AllowedToRunMetaAutonomy = false;
    Objects.Hoverboard activeHoverboard = this.Worker.GetActiveHoverboard ();
    if (activeHoverboard != null) {
      activeHoverboard.UsingHoverboardOnLot = false;
      activeHoverboard.UsingHoverboardAlways = false;
    }
    this.WasBurglarOnLotWhenCalled = bIsBurglarOnLot;
    this.IsCurfewSituation = bCurfewSituation;
    this.PoliceCar = car;
    this.RequestingSim = GlobalFunctions.ConvertGuidToObject<Sim> (simRequesting);
    this.SetState ((AbstractState) new PoliceSituation.RouteToLot (this));
    this.ScheduleSwitchWorkerToServiceOutfit ();
  }

  /// <summary>
  /// Roles are removed from every rounded-up teen. The car is destroyed only if it is still held;
  /// BringTeensHome's teleport path has already destroyed it and set the field to null.
  /// </summary>
  protected override void CleanUp ()
  {
    foreach (Sim teen in this.Teens)
      teen.RemoveRole ((ServiceSituation) this);
    if (this.PoliceCar != null)
      this.PoliceCar.Destroy ();
    base.CleanUp ();
  }

  /// <summary>
  /// Passes the current burglar so that a burglar already in custody is still driven away.
  /// </summary>
  public override void SetToLeave ()
  {
    this.SetState ((AbstractState) new PoliceSituation.Leave (this, this.mBurglar));
  }

  /// <summary>
  /// Returns true when the sim is in any PoliceSituation, whatever the sim's age or role in it.
  /// </summary>
  public static bool IsTeenBeingCaught (Sim sim)
  {
    foreach (Situation situation in (List<Situation>) sim.Autonomy.SituationComponent.Situations) {
      if (situation is PoliceSituation)
        return true;
    }
    return false;
  }

  public override string NotEnoughFundsMessage ()
  {
    return "Gameplay/Services/Police:NotEnoughFunds";
  }

  /// <summary>
  /// Entry point keyed by a sim. It finds the PoliceSituation the actor is part of, does nothing if
  /// there is none, and otherwise switches it to ArrestBurglar with the given burglar stored on the
  /// parent.
  /// </summary>
  public static void SetToArrestingBurglarState (Sim actor, Sim burglar)
  {
    PoliceSituation serviceSituationInvolving = ServiceSituation.FindServiceSituationInvolving (actor) as PoliceSituation;
    if (serviceSituationInvolving == null)
      return;
    serviceSituationInvolving.SetState ((AbstractState) new PoliceSituation.ArrestBurglar (serviceSituationInvolving, burglar));
  }

  public static void SetToDontSetBurglarFreeState (Sim actor)
  {
    PoliceSituation serviceSituationInvolving = ServiceSituation.FindServiceSituationInvolving (actor) as PoliceSituation;
    if (serviceSituationInvolving == null)
      return;
    serviceSituationInvolving.SetState ((AbstractState) new PoliceSituation.DontSetTheBurglarFree (serviceSituationInvolving));
  }

  public static void SetToExpressDisappointmentState (Sim actor)
  {
    PoliceSituation serviceSituationInvolving = ServiceSituation.FindServiceSituationInvolving (actor) as PoliceSituation;
    if (serviceSituationInvolving == null)
      return;
    serviceSituationInvolving.SetState ((AbstractState) new PoliceSituation.ExpressDisappointment (serviceSituationInvolving));
  }

  /// <summary>
  /// True only while the officer's situation is in HangAroundBeforeLeaving, the state whose
  /// OnSocializedWith extends the stay.
  /// </summary>
  public static bool IsPoliceSocializing (Sim actor)
  {
    PoliceSituation serviceSituationInvolving = ServiceSituation.FindServiceSituationInvolving (actor) as PoliceSituation;
    if (serviceSituationInvolving != null)
      return serviceSituationInvolving.Child is PoliceSituation.HangAroundBeforeLeaving;
    return false;
  }

  public static void SimWonFight (Sim actor)
  {
    PoliceSituation serviceSituationInvolving = ServiceSituation.FindServiceSituationInvolving (actor) as PoliceSituation;
    if (serviceSituationInvolving == null)
      return;
    serviceSituationInvolving.SimDefeatedBurglar = true;
  }

  public static void SimSetBurglarFree (Sim actor)
  {
    PoliceSituation serviceSituationInvolving = ServiceSituation.FindServiceSituationInvolving (actor) as PoliceSituation;
    if (serviceSituationInvolving == null)
      return;
    serviceSituationInvolving.SimReleasedBurglar = true;
  }

  /// <summary>
  /// Only the first burglar reported is kept; later calls are ignored while one is held.
  /// </summary>
  public void NotifyBurglarArrived (Sim burglar)
  {
    if (this.mBurglar != null)
      return;
    this.mBurglar = burglar;
    this.AssessBurglarSituation (this.mBurglar);
  }

  /// <summary>
  /// Adds to Teens and assigns the role. There is no duplicate check, so adding the same sim twice
  /// lists it twice.
  /// </summary>
  public void AddTeen (Sim sim)
  {
    this.Teens.Add (sim);
    sim.AssignRole ((ServiceSituation) this);
  }

  /// <summary>
  /// Motives are restored and the worker's Service link is cleared. The base class's
  /// destroy-on-exit flag is turned off before Exit, so this path ends the situation without that
  /// flag set.
  /// </summary>
  public override void EndService ()
  {
    this.RestoreMotives ();
    this.Worker.Service = (Service) null;
    this.mDestroyWorkerOnExit = false;
    this.Exit ();
  }

  /// <summary>
  /// Predicate for GetNearestHouseholdAdultSim. It accepts young adults or older in the active
  /// actor's household who do not have a pass-out interaction queued, and returns false when there
  /// is no active actor.
  /// </summary>
  public static bool IsHouseholdAdultSim (GameObject obj)
  {
    if (Sim.ActiveActor == null)
      return false;
    Sim sim = obj as Sim;
    if (sim == null)
      return false;
    if (sim.Household == Sim.ActiveActor.Household && sim.SimDescription.YoungAdultOrAbove)
      return !sim.InteractionQueue.HasInteractionOfType (ActorSystems.BuffExhausted.PassOut.Singleton);
    return false;
  }

  /// <summary>
  /// Searches the active actor's home lot, not this situation's lot, and returns the candidate
  /// closest to the officer. It returns null when there is no active actor or no sim qualifies.
  /// </summary>
  public Sim GetNearestHouseholdAdultSim ()
  {
    if (Sim.ActiveActor == null)
      return (Sim) null;
    return GlobalFunctions.GetClosestObject<Sim> ((IEnumerable<Sim>) Sim.ActiveActor.LotHome.GetObjects<Sim> (new Predicate<Sim> (PoliceSituation.IsHouseholdAdultSim)), (IGameObject) this.Worker);
  }

  /// <summary>
  /// Looks for a new burglar only when none is held. A true result means AssessBurglarSituation has
  /// already replaced the caller's state, so callers must stop their own work at once.
  /// </summary>
  public bool CheckForBurglar ()
  {
    if (this.StopTrying)
      return false;
    if (this.mBurglar == null) {
      this.mBurglar = this.Lot.GetBurglarOnLot ();
      if (this.mBurglar != null) {
        this.WasBurglarOnLotWhenCalled = true;
        this.AssessBurglarSituation (this.mBurglar);
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// If the burglar has no BurglarSituation, the whole police situation exits. Otherwise any
  /// running interaction of the officer is cancelled first, so the next state's forced interaction
  /// can start. A leaving burglar who is off the lot is searched for; a leaving burglar still on
  /// the lot is stopped and made to wait to be fought. A burglar waiting to be apprehended is
  /// arrested. Any other burglar state leads to a fight.
  /// </summary>
  public void AssessBurglarSituation (Sim burglar)
  {
    BurglarSituation serviceSituationInvolving = ServiceSituation.FindServiceSituationInvolving (burglar) as BurglarSituation;
    if (serviceSituationInvolving != null) {
      if (this.Worker.InteractionQueue.IsInteractionRunning ())
        this.Worker.AddExitReason (ExitReason.Canceled);
      if (serviceSituationInvolving.Child is BurglarSituation.Leave) {
        if (burglar.LotCurrent != this.Lot) {
          this.SetState ((AbstractState) new PoliceSituation.LookForBurglar (this));
        }
        else {
          burglar.AddExitReason (ExitReason.Canceled);
          serviceSituationInvolving.SetState ((AbstractState) new BurglarSituation.WaitToBeFought (serviceSituationInvolving));
          this.SetState ((AbstractState) new PoliceSituation.FightBurglar (this));
        }
      }
      else if (serviceSituationInvolving.Child is BurglarSituation.WaitToBeApprehended)
        this.SetState ((AbstractState) new PoliceSituation.ArrestBurglar (this));
      else
        this.SetState ((AbstractState) new PoliceSituation.FightBurglar (this));
    }
    else
      this.Exit ();
  }

  /// <summary>
  /// First state. It drives the officer in the service car, either to the lot or to a point in
  /// front of the requesting sim, and then decides the next phase.
  /// </summary>
  public class RouteToLot : ChildSituation<PoliceSituation>
  {
    private RouteToLot ()
    {
    }

    public RouteToLot (PoliceSituation parent)
      : base (parent)
    {
    }

    /// <summary>
    /// Exits when there is no active household. It drives to the lot itself when a burglar was
    /// reported or the lot is a property of the active household; otherwise it drives to a spot on
    /// a world lot near the requester, or exits if there is no requester. Officers run except on
    /// curfew calls.
    /// </summary>
    public override void Init (PoliceSituation parent)
    {
      Sim worker = parent.Worker;
      parent.OnServiceStarting ();
      if (!this.Parent.IsCurfewSituation)
        this.RequestWalkStyle (parent.Worker, Sim.WalkStyle.Run);
      if (Household.ActiveHousehold != null) {
        if (this.Parent.WasBurglarOnLotWhenCalled || Household.ActiveHousehold.RealEstateManager.FindProperty (this.Lot) != null) {
          // An officer with no virtual home lot is passed to the drive as coming from a home-world
          // venue.
          bool isHomeWorldVenue = worker.SimDescription.VirtualLotHome == null;
          this.ForceSituationSpecificInteraction ((IGameObject) this.Lot, worker, (InteractionDefinition) new DriveToLotInServiceCar.Definition (this.Parent.PoliceCar, isHomeWorldVenue, false, (List<Sim>) null, Police.kPoliceDriveTime), (Callback) null, new Callback (this.OnRoute), new Callback (this.OnRouteFailed));
        }
        else if (this.Parent.RequestingSim != null) {
          // The point is three units along the requester's forward vector, so the car stops in
          // front of that sim.
          Vector3 position = this.Parent.RequestingSim.Position + this.Parent.RequestingSim.ForwardVector * 3f;
          this.ForceSituationSpecificInteraction ((IGameObject) this.Lot, worker, (InteractionDefinition) new DriveToWorldLotPositionInServiceCar.Definition (this.Parent.PoliceCar, position), (Callback) null, new Callback (this.OnRoute), new Callback (this.OnRouteFailed));
        }
        else
          this.Exit ();
      }
      else
        this.Exit ();
    }

    private void OnRoute (Sim actor, float x)
    {
      this.RouteDone ();
    }

    /// <summary>
    /// A failed drive still counts as arrival on a burglary call if the officer is already on the
    /// lot. Curfew calls exit on any failure.
    /// </summary>
    private void OnRouteFailed (Sim actor, float x)
    {
      if (!this.Parent.IsCurfewSituation && actor.LotCurrent == this.Parent.Lot)
        this.RouteDone ();
      else
        this.Exit ();
    }

    /// <summary>
    /// Checks the lot for a burglar again, because one may have arrived or left during the drive.
    /// Curfew calls always go to RoundUpTeens. Burglary calls go to assessment if a burglar is
    /// present, to a search if one was reported, and otherwise to a lecture about misusing the
    /// phone.
    /// </summary>
    private void RouteDone ()
    {
      if (!this.Parent.IsCurfewSituation) {
        this.Parent.mBurglar = this.Parent.Lot.GetBurglarOnLot ();
        if (this.Parent.mBurglar != null)
          this.Parent.AssessBurglarSituation (this.Parent.mBurglar);
        else if (this.Parent.WasBurglarOnLotWhenCalled)
          this.Parent.SetState ((AbstractState) new PoliceSituation.LookForBurglar (this.Parent));
        else
          this.Parent.SetState ((AbstractState) new PoliceSituation.DontPlayWithThePhone (this.Parent));
      }
      else
        this.Parent.SetState ((AbstractState) new PoliceSituation.RoundUpTeens (this.Parent));
    }
  }

  /// <summary>
  /// Starts a "Fight!" social between the officer and the burglar. It has no success callback: the
  /// outcome arrives from outside through SimWonFight and the static state setters, while failures
  /// retry until Police.kMaxNumFightFailures is passed.
  /// </summary>
  public class FightBurglar : ChildSituation<PoliceSituation>
  {
    private AlarmHandle mDelayAlarm = AlarmHandle.kInvalidHandle;

    public FightBurglar ()
    {
    }

    public FightBurglar (PoliceSituation parent)
      : base (parent)
    {
    }

    public override void Init (PoliceSituation parent)
    {
      // With no burglar held, Init forces no interaction and the state stays idle.
      if (this.Parent.mBurglar == null)
        return;
      // The burglar's current interaction is cancelled, and its situation is moved to
      // WaitToBeFought unless it is already there, so the burglar stands still for the fight.
      this.Parent.mBurglar.AddExitReason (ExitReason.Canceled);
      BurglarSituation serviceSituationInvolving = ServiceSituation.FindServiceSituationInvolving (parent.mBurglar) as BurglarSituation;
      if (serviceSituationInvolving != null && !(serviceSituationInvolving.Child is BurglarSituation.WaitToBeFought))
        serviceSituationInvolving.SetState ((AbstractState) new BurglarSituation.WaitToBeFought (serviceSituationInvolving));
      this.RequestWalkStyle (this.Parent.Worker, Sim.WalkStyle.Run);
      // Other sims within 8 units of the burglar are pushed away so the fight has room. The
      // officer and the burglar are taken off the list first.
      List<Sim> simsAtPos = this.Parent.mBurglar.RoutingComponent.GetPushableSimsAtPos (this.Parent.mBurglar.Position, 8f);
      simsAtPos.Remove (this.Parent.mBurglar);
      simsAtPos.Remove (this.Parent.Worker);
      // Drops sims on another floor from the burglar. The index is decremented after RemoveAt so
      // the element that moved into that slot is still checked. Example: the burglar is on level 0
      // and the list is [A level 0, B level 1, C level 1]. B is removed at index 1, the index
      // drops back to 0 and then rises to 1 again, so C is checked and removed.
      for (int index = 0; index < simsAtPos.Count; ++index) {
        if (this.Parent.mBurglar.Level != simsAtPos[index].Level) {
          simsAtPos.RemoveAt (index);
          --index;
        }
      }
      if (simsAtPos.Count > 0)
        RoutingComponent.PushSimsStatic (this.Parent.mBurglar, simsAtPos, 5f, 8f, true, false, new InteractionPriority (InteractionPriorityLevel.High, 1f), false);
      SituationSocial.Definition interactionDefinition = new SituationSocial.Definition ("Fight!", new string[0], (ActiveTopic) null, false);
      this.ForceSituationSpecificInteraction ((IGameObject) this.Parent.mBurglar, parent.Worker, (InteractionDefinition) interactionDefinition, (Callback) null, (Callback) null, new Callback (this.OnFightFailed));
    }

    /// <summary>
    /// The burglar is reread from the lot, since a failed fight may mean the burglar has gone.
    /// Example: with a limit of 2, the first and second failures each set a one-minute alarm that
    /// runs the assessment again. The third failure, or any failure once no burglar remains, sets
    /// StopTrying, sends any burglar away and moves to ExpressDisappointment.
    /// </summary>
    private void OnFightFailed (Sim sim, float x)
    {
      this.Parent.mBurglar = this.Parent.Lot.GetBurglarOnLot ();
      PoliceSituation parent = this.Parent;
      int numFightsAttempted = parent.NumFightsAttempted + 1;
      parent.NumFightsAttempted = numFightsAttempted;
      if (numFightsAttempted <= Police.kMaxNumFightFailures && this.Parent.mBurglar != null) {
        this.mDelayAlarm = this.Parent.Worker.AddAlarm (1f, TimeUnit.Minutes, new AlarmTimerCallback (this.DoAssessment), "Police delay alrm", AlarmType.DeleteOnReset);
      }
      else {
        this.Parent.StopTrying = true;
        if (this.Parent.mBurglar != null) {
          BurglarSituation serviceSituationInvolving = ServiceSituation.FindServiceSituationInvolving (this.Parent.mBurglar) as BurglarSituation;
          if (serviceSituationInvolving != null)
            serviceSituationInvolving.SetToLeave ();
        }
        this.Parent.SetState ((AbstractState) new PoliceSituation.ExpressDisappointment (this.Parent));
      }
    }

    public void DoAssessment ()
    {
      this.Parent.AssessBurglarSituation (this.Parent.mBurglar);
    }
  }

  /// <summary>
  /// Used when a burglar was reported but is not on the lot, or has left it. The officer runs
  /// through a few rooms and gives up with ExpressDisappointment if nothing turns up.
  /// </summary>
  public class LookForBurglar : ChildSituation<PoliceSituation>
  {
    public LookForBurglar ()
    {
    }

    public LookForBurglar (PoliceSituation parent)
      : base (parent)
    {
    }

    public override void Init (PoliceSituation parent)
    {
      if (this.Parent.CheckForBurglar ())
        return;
      this.RequestWalkStyle (this.Parent.Worker, Sim.WalkStyle.Run);
      PoliceSituation.SearchHouse interaction = this.ForceSituationSpecificInteraction ((IGameObject) this.Parent.Worker, this.Parent.Worker, PoliceSituation.SearchHouse.Singleton, (Callback) null, new Callback (this.OnSearched), new Callback (this.OnSearched)) as PoliceSituation.SearchHouse;
      // Searches at most three rooms, or fewer if Police.MaxNumRooms is smaller.
      interaction.NumRoomsToSearch = Math.Min (Police.MaxNumRooms, 3);
    }

    /// <summary>
    /// Runs whether the search succeeds or fails, so a burglar found during the search is still
    /// caught.
    /// </summary>
    private void OnSearched (Sim actor, float x)
    {
      if (this.Parent.CheckForBurglar ())
        return;
      this.Parent.SetState ((AbstractState) new PoliceSituation.ExpressDisappointment (this.Parent));
    }
  }

  /// <summary>
  /// Runs the arrest social on the held burglar. Success leads to GoToCar; a failure sets a retry
  /// alarm or, past the try limit, is handled as if the arrest had succeeded.
  /// </summary>
  public class ArrestBurglar : ChildSituation<PoliceSituation>
  {
    private const int kMaxTries = 3;
    /// <summary>
    /// Counts failures on this instance only; each retry builds a new ArrestBurglar.
    /// </summary>
    private int mNumTries;
    private AlarmHandle mAlarmHandle = AlarmHandle.kInvalidHandle;

    public ArrestBurglar ()
    {
    }

    public ArrestBurglar (PoliceSituation parent)
      : base (parent)
    {
    }

    /// <summary>
    /// Used by SetToArrestingBurglarState to store the burglar on the parent before Init runs.
    /// </summary>
    public ArrestBurglar (PoliceSituation parent, Sim burglar)
      : this (parent)
    {
      this.Parent.mBurglar = burglar;
    }

    public override void Init (PoliceSituation parent)
    {
      ActiveTopic.AddToSim (parent.Worker, "Policeman Arrest Burglar", (SimDescription) null);
      if (this.Parent.mBurglar == null)
        return;
      SituationSocial.Definition interactionDefinition = new SituationSocial.Definition ("Policeman Arrest Burglar", new string[0], (ActiveTopic) null, false);
      this.ForceSituationSpecificInteraction ((IGameObject) this.Parent.mBurglar, parent.Worker, (InteractionDefinition) interactionDefinition, (Callback) null, new Callback (this.OnArrested), new Callback (this.OnArrestFailed));
    }

    /// <summary>
    /// Removes any pending retry alarm so it cannot fire after the state has been replaced.
    /// </summary>
    protected override void CleanUp ()
    {
      base.CleanUp ();
      this.Parent.Worker.RemoveAlarm (this.mAlarmHandle);
      this.mAlarmHandle = AlarmHandle.kInvalidHandle;
    }

    /// <summary>
    /// All burglar alarms on the lot are disarmed, the burglar is sent to wait by the car, and the
    /// officer walks there too.
    /// </summary>
    private void OnArrested (Sim sim, float x)
    {
      if (this.Parent.mBurglar == null)
        return;
      this.Parent.Lot.DisarmAllBurglarAlarms ();
      BurglarSituation.SetToWaitByCarState (this.Parent.mBurglar);
      this.Parent.SetState ((AbstractState) new PoliceSituation.GoToCar (this.Parent));
    }

    /// <summary>
    /// While the pre-increment count is at most 3, any earlier retry alarm is removed and a new
    /// one-minute alarm is set. The fourth failure on the same instance calls OnArrested directly.
    /// </summary>
    private void OnArrestFailed (Sim sim, float x)
    {
      if (++this.mNumTries <= 3) {
        this.Parent.Worker.RemoveAlarm (this.mAlarmHandle);
        this.mAlarmHandle = this.Parent.Worker.AddAlarm (1f, TimeUnit.Minutes, new AlarmTimerCallback (this.DoArrest), "Arrest retry alarm", AlarmType.DeleteOnReset);
      }
      else
        this.OnArrested (sim, x);
    }

    private void DoArrest ()
    {
      this.Parent.SetState ((AbstractState) new PoliceSituation.ArrestBurglar (this.Parent));
    }
  }

  /// <summary>
  /// Routes the actor to the police car. The police officer and the other sim (the burglar) are
  /// given two different road spots beside the car, so they do not stand on the same point.
  /// </summary>
  public class GoToPoliceCar : Interaction<Sim, Lot>
  {
    public static readonly InteractionDefinition Singleton = (InteractionDefinition) new PoliceSituation.GoToPoliceCar.Definition ();

    protected override bool Run ()
    {
      // Finds the officer through the target lot; without a PoliceSituation on that officer the
      // interaction fails.
      Sim police = this.Target.GetPoliceOnLot ();
      PoliceSituation parent = ServiceSituation.FindServiceSituationInvolving (police) as PoliceSituation;
      if (parent == null)
        return false;
      Vector3[] position;
      Quaternion[] orientation;
      // Asks for two spots at the car's position. The officer takes the first and any other actor
      // the second. If no spots are found, the actor routes to 3 to 7 units from the car.
      if (World.FindPlacesOnRoad (this.Actor.Proxy, (ObjectGuid[]) null, parent.PoliceCar.Position, FindPlaceOnRoadOption.AtPosition, 2U, 1f, out position, out orientation)) {
        if (this.Actor == police)
          return this.Actor.RouteToPoint (position[0]);
        return this.Actor.RouteToPoint (position[1]);
      }
      return this.Actor.RouteToPointRadialRange (parent.PoliceCar.Position, 3f, 7f);
    }

    private sealed class Definition : InteractionDefinition<Sim, Lot, PoliceSituation.GoToPoliceCar>
    {
      protected override bool Test (Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
      {
        return true;
      }
    }
  }

  /// <summary>
  /// Walks the officer and the arrested burglar out to the car, then back to the lot, and then goes
  /// on to SurveyHouse.
  /// </summary>
  public class GoToCar : ChildSituation<PoliceSituation>
  {
    private const string sLocalizationKey = "Gameplay/Services/PoliceSituation/GoToCar";

    private static string LocalizeString (string name, params object[] parameters)
    {
      return Localization.LocalizeString ("Gameplay/Services/PoliceSituation/GoToCar:" + name, parameters);
    }

    public GoToCar ()
    {
    }

    public GoToCar (PoliceSituation parent)
      : base (parent)
    {
    }

    public override void Init (PoliceSituation parent)
    {
      this.RequestWalkStyle (parent.Worker, Sim.WalkStyle.Walk);
      // The walk starts only after Police.FollowDelay minutes. The alarm is persisted and its
      // handle is not kept, so this state never removes it.
      parent.Worker.AddAlarm (Police.FollowDelay, TimeUnit.Minutes, new AlarmTimerCallback (this.StartFollow), "Police follow alarm", AlarmType.AlwaysPersisted);
    }

    private void StartFollow ()
    {
      this.ForceSituationSpecificInteraction ((IGameObject) this.Parent.Lot, this.Parent.Worker, PoliceSituation.GoToPoliceCar.Singleton, (Callback) null, new Callback (this.OnRoute), new Callback (this.OnRoute));
    }

    /// <summary>
    /// Runs on success or failure of the walk to the car. It shows a notice naming the officer and
    /// the burglar, and turns off socials on the officer until AtHouse turns them back on after the
    /// return to the lot.
    /// </summary>
    private void OnRoute (Sim sim, float x)
    {
      StyledNotification.Format format = new StyledNotification.Format (GoToCar.LocalizeString ("BurglarStayPut"), this.Parent.Worker.ObjectId, this.Parent.mBurglar.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
      StyledNotification.Show (format);
      sim.DisableSocialsOnSim ();
      this.ForceSituationSpecificInteraction ((IGameObject) this.Parent.Lot, this.Parent.Worker, GoToLot.Singleton, (Callback) null, new Callback (this.AtHouse), new Callback (this.AtHouse));
    }

    private void AtHouse (Sim sim, float x)
    {
      sim.EnableSocialsOnSim ();
      this.Parent.SetState ((AbstractState) new PoliceSituation.SurveyHouse (this.Parent));
    }
  }

  /// <summary>
  /// The officer walks through up to three rooms after the arrest. The player's earlier choice then
  /// decides between a normal talk and a lecture about releasing the burglar.
  /// </summary>
  public class SurveyHouse : ChildSituation<PoliceSituation>
  {
    public SurveyHouse ()
    {
    }

    public SurveyHouse (PoliceSituation parent)
      : base (parent)
    {
    }

    public override void Init (PoliceSituation parent)
    {
      this.RequestWalkStyle (parent.Worker, Sim.WalkStyle.Walk);
      PoliceSituation.SearchHouse interaction = this.ForceSituationSpecificInteraction ((IGameObject) parent.Worker, parent.Worker, PoliceSituation.SearchHouse.Singleton, (Callback) null, new Callback (this.OnSearched), new Callback (this.OnSearched)) as PoliceSituation.SearchHouse;
      interaction.NumRoomsToSearch = Math.Min (Police.MaxNumRooms, 3);
    }

    private void OnSearched (Sim sim, float x)
    {
      if (!this.Parent.SimReleasedBurglar)
        this.Parent.SetState ((AbstractState) new PoliceSituation.TalkToSim (this.Parent));
      else
        this.Parent.SetState ((AbstractState) new PoliceSituation.DontSetTheBurglarFree (this.Parent));
    }
  }

  /// <summary>
  /// Walks the actor through up to NumRoomsToSearch rooms, going through a door each time and
  /// avoiding stepping straight back into the room just left.
  /// </summary>
  private sealed class SearchHouse : Interaction<Sim, Sim>
  {
    public static readonly InteractionDefinition Singleton = (InteractionDefinition) new PoliceSituation.SearchHouse.Definition ();
    public int NumRoomsToSearch;
    /// <summary>
    /// Room the actor came from; GetDoor rejects doors that lead back into it, and -1 disables that
    /// rule.
    /// </summary>
    private int mLastRoom = -1;

    /// <summary>
    /// Picks random doors around the actor and drops each one that leads back to mLastRoom. It
    /// returns the first acceptable door, setting roomID to the room beyond it, or null once every
    /// door has been rejected.
    /// </summary>
    private Door GetDoor (ref int roomID)
    {
      Door door = (Door) null;
      List<Door> doorsEnclosingObject = Door.GetDoorsEnclosingObject (this.Actor);
      while (doorsEnclosingObject.Count != 0) {
        Door randomObjectFromList = RandomUtil.GetRandomObjectFromList<Door> (doorsEnclosingObject);
        int adjoiningRoom = randomObjectFromList.GetAdjoiningRoom (this.Actor.RoomId);
        if (adjoiningRoom != this.mLastRoom) {
          roomID = adjoiningRoom;
          door = randomObjectFromList;
          break;
        }
        doorsEnclosingObject.Remove (randomObjectFromList);
      }
      return door;
    }

    /// <summary>
    /// Example: starting in room 4, mLastRoom is 4 and a door to room 7 is chosen. On the next
    /// pass, in room 7 with doors to 4 and 9, the door to 4 is rejected and 9 is taken. If room 7
    /// had only the door back to 4, the first GetDoor returns null, mLastRoom is reset to -1 and
    /// the retry allows going back to 4.
    /// </summary>
    protected override bool Run ()
    {
      this.mLastRoom = this.Actor.RoomId;
      for (int index = 0; index < this.NumRoomsToSearch; ++index) {
        int roomID = -1;
        Door door = this.GetDoor (ref roomID);
        if (door == null) {
          this.mLastRoom = -1;
          door = this.GetDoor (ref roomID);
        }
        // No door at all (or no valid room) ends the search early with failure. Callers treat
        // failure the same as success.
        if (roomID == -1 || door == null)
          return false;
        // Recorded before routing, so on the next pass the room being left counts as the one not
        // to return to.
        this.mLastRoom = this.Actor.RoomId;
        Route route = this.Actor.CreateRoute ();
        route.DoRouteFail = false;
        // Routes to 1 to 5 units from the door, restricted to the target room on the door's lot.
        // DoRouteFail is off so a failed route does not play a failure reaction.
        route.PlanToPointRadialRange (door.Position, 1f, 5f, RouteDistancePreference.NoPreference, RouteOrientationPreference.NoPreference, door.LotCurrent.LotId, new int[1] {
          roomID
        });
        this.Actor.DoRoute (route);
      }
      return true;
    }

    private sealed class Definition : InteractionDefinition<Sim, Sim, PoliceSituation.SearchHouse>
    {
      protected override bool Test (Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
      {
        return true;
      }
    }
  }

  /// <summary>
  /// Final step of a successful arrest. The officer speaks to the nearest household adult, if there
  /// is one, and then announces success, returns stolen goods and possibly pays a reward.
  /// </summary>
  public class TalkToSim : ChildSituation<PoliceSituation>
  {
    private const string sLocalizationKey = "Gameplay/Services/PoliceSituation/TalkToSim";

    private static string LocalizeString (string name, params object[] parameters)
    {
      return Localization.LocalizeString ("Gameplay/Services/PoliceSituation/TalkToSim:" + name, parameters);
    }

    public TalkToSim ()
    {
    }

    public TalkToSim (PoliceSituation parent)
      : base (parent)
    {
    }

    public override void Init (PoliceSituation parent)
    {
      Sim adultSim = parent.GetNearestHouseholdAdultSim ();
      if (adultSim != null) {
        ActiveTopic.AddToSim (parent.Worker, "Policeman Talk to Sim", (SimDescription) null);
        SituationSocial.Definition interactionDefinition = new SituationSocial.Definition ("Policeman Talk to Sim", new string[0], (ActiveTopic) null, false);
        this.ForceSituationSpecificInteraction ((IGameObject) adultSim, parent.Worker, (InteractionDefinition) interactionDefinition, (Callback) null, new Callback (this.OnTalked), new Callback (this.OnTalked));
      }
      else
        this.ShowTalkTNSAndLeave ();
    }

    /// <summary>
    /// Runs after the talk ends, whatever its outcome, or at once when there is no adult. The
    /// reward notice and payment happen only if the player's sim won the fight, and money is added
    /// only when the lot has an effective household.
    /// </summary>
    private void ShowTalkTNSAndLeave ()
    {
      StyledNotification.Format format = new StyledNotification.Format (TalkToSim.LocalizeString ("PoliceBurglarCaughtSuccessfully"), this.Parent.Worker.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
      StyledNotification.Show (format);
      BurglarSituation.ReturnAllStolenGoods (this.Parent.mBurglar);
      if (this.Parent.SimDefeatedBurglar) {
        format = new StyledNotification.Format (TalkToSim.LocalizeString ("PoliceReward", (object) Police.RewardAmount), this.Parent.Worker.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
        StyledNotification.Show (format);
        if (this.Parent.Lot.EffectiveHousehold != null)
          this.Parent.Lot.EffectiveHousehold.ModifyFamilyFunds (Police.RewardAmount);
      }
      this.Parent.SetState ((AbstractState) new PoliceSituation.HangAroundBeforeLeaving (this.Parent));
    }

    private void OnTalked (Sim sim, float x)
    {
      this.ShowTalkTNSAndLeave ();
    }
  }

  /// <summary>
  /// Ends a burglary call without an arrest: the officer talks to the nearest household adult, if
  /// any, then shows a failure notice and lingers.
  /// </summary>
  public class ExpressDisappointment : ChildSituation<PoliceSituation>
  {
    private const string sLocalizationKey = "Gameplay/Services/PoliceSituation/ExpressDisappointment";

    private static string LocalizeString (string name, params object[] parameters)
    {
      return Localization.LocalizeString ("Gameplay/Services/PoliceSituation/ExpressDisappointment:" + name, parameters);
    }

    public ExpressDisappointment ()
    {
    }

    public ExpressDisappointment (PoliceSituation parent)
      : base (parent)
    {
    }

    public override void Init (PoliceSituation parent)
    {
      // Cleared first so that HangAroundBeforeLeaving and Leave later carry no burglar.
      // CheckForBurglar can still pick one up unless StopTrying is set.
      parent.mBurglar = (Sim) null;
      this.RequestWalkStyle (parent.Worker, Sim.WalkStyle.Walk);
      Sim adultSim = parent.GetNearestHouseholdAdultSim ();
      if (adultSim != null) {
        ActiveTopic.AddToSim (parent.Worker, "Policeman Express Disappointment", (SimDescription) null);
        SituationSocial.Definition interactionDefinition = new SituationSocial.Definition ("Policeman Express Disappointment", new string[0], (ActiveTopic) null, false);
        this.ForceSituationSpecificInteraction ((IGameObject) adultSim, parent.Worker, (InteractionDefinition) interactionDefinition, (Callback) null, new Callback (this.OnTalked), new Callback (this.OnTalked));
      }
      else
        this.ShowTalkTNSAndLeave ();
    }

    private void ShowTalkTNSAndLeave ()
    {
      StyledNotification.Format format = new StyledNotification.Format (ExpressDisappointment.LocalizeString ("DidntCatchBurglar"), this.Parent.Worker.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
      StyledNotification.Show (format);
      this.Parent.SetState ((AbstractState) new PoliceSituation.HangAroundBeforeLeaving (this.Parent));
    }

    private void OnTalked (Sim sim, float x)
    {
      this.ShowTalkTNSAndLeave ();
    }
  }

  /// <summary>
  /// Base for states in which the officer lectures one sim and then leaves. Subclasses supply the
  /// notification and may replace what happens after the lecture.
  /// </summary>
  public abstract class LectureSim : ChildSituation<PoliceSituation>
  {
    private const string sLocalizationKey = "Gameplay/Services/PoliceSituation/LectureSim";
    private Sim mSimToLecture;

    protected static string LocalizeString (string name, params object[] parameters)
    {
      return Localization.LocalizeString ("Gameplay/Services/PoliceSituation/LectureSim:" + name, parameters);
    }

    public LectureSim ()
    {
    }

    /// <summary>
    /// A null target, or one not on the situation's lot, is replaced by the nearest household
    /// adult, which may itself be null.
    /// </summary>
    public LectureSim (PoliceSituation parent, Sim simToLecture)
      : base (parent)
    {
      if (simToLecture == null || simToLecture != null && simToLecture.LotCurrent != parent.Lot)
        this.mSimToLecture = parent.GetNearestHouseholdAdultSim ();
      else
        this.mSimToLecture = simToLecture;
    }

    public override void Init (PoliceSituation parent)
    {
      ActiveTopic.AddToSim (parent.Worker, "Policeman Lecture Sim", (SimDescription) null);
      this.RequestWalkStyle (parent.Worker, Sim.WalkStyle.Walk);
      if (this.mSimToLecture != null) {
        InteractionPriority interactionPriority = new InteractionPriority (InteractionPriorityLevel.High);
        Vector3 position = this.mSimToLecture.Position;
        Vector3 vector3 = position - parent.Worker.Position;
        float maxDistanceToRouteFromServiceCarToLot = Service.kMaxDistanceToRouteFromServiceCarToLotWithoutTeleporting;
        // When the officer is too far away, a GoToLot with a capped route distance is queued
        // first, ahead of the lecture social. The test compares squared distance with half of the
        // squared limit, which means distance above the limit divided by √2. Example: with a limit
        // of 40, the threshold is 800 squared units, about 28.3 units.
        if (vector3.LengthSqr () > (double) maxDistanceToRouteFromServiceCarToLot * (double) maxDistanceToRouteFromServiceCarToLot / 2.0) {
          GoToLot goToLot = this.CreateSituationSpecificInteraction ((IGameObject) this.Lot, parent.Worker, GoToLot.Singleton, interactionPriority, (Callback) null, (Callback) null, (Callback) null) as GoToLot;
          goToLot.MaxDistanceToRoute = maxDistanceToRouteFromServiceCarToLot;
          this.ForceSituationSpecificInteraction (parent.Worker, (InteractionInstance) goToLot);
        }
        SituationSocial.Definition interactionDefinition = new SituationSocial.Definition ("Policeman Lecture Sim", new string[0], (ActiveTopic) null, false);
        this.ForceSituationSpecificInteraction ((IGameObject) this.mSimToLecture, parent.Worker, (InteractionDefinition) interactionDefinition, (Callback) null, new Callback (this.OnLectured), new Callback (this.OnLectured), interactionPriority);
      }
      else
        this.OnLectured ((Sim) null, 0.0f);
    }

    protected abstract void ShowLectureTNS ();

    protected virtual void OnLectured (Sim actor, float x)
    {
      this.ShowLectureTNS ();
      this.Parent.SetState ((AbstractState) new PoliceSituation.Leave (this.Parent, (Sim) null));
    }
  }

  /// <summary>
  /// Lectures the requester for calling the police with no burglar present and charges the fine.
  /// </summary>
  public class DontPlayWithThePhone : PoliceSituation.LectureSim
  {
    public DontPlayWithThePhone ()
    {
    }

    public DontPlayWithThePhone (PoliceSituation parent)
      : base (parent, parent.RequestingSim)
    {
    }

    /// <summary>
    /// A burglar may have arrived during the lecture; if so, the burglar takes priority and no fine
    /// is charged. Otherwise the fine notice is shown and the charge completes before lingering,
    /// instead of leaving at once.
    /// </summary>
    protected override void OnLectured (Sim actor, float x)
    {
      if (this.Parent.CheckForBurglar ())
        return;
      this.ShowLectureTNS ();
      this.Parent.ChargeForService (new Callback (this.OnServiceDone));
    }

    protected override void ShowLectureTNS ()
    {
      StyledNotification.Format format = new StyledNotification.Format (DontPlayWithThePhone.LocalizeString ("PoliceLecture", (object) Police.PoliceFine), this.Parent.Worker.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
      StyledNotification.Show (format);
    }

    private void OnServiceDone (Sim s, float x)
    {
      this.Parent.SetState ((AbstractState) new PoliceSituation.HangAroundBeforeLeaving (this.Parent));
    }
  }

  /// <summary>
  /// Lectures the nearest household adult after the player released the arrested burglar, then
  /// leaves without taking anyone.
  /// </summary>
  public class DontSetTheBurglarFree : PoliceSituation.LectureSim
  {
    public DontSetTheBurglarFree ()
    {
    }

    public DontSetTheBurglarFree (PoliceSituation parent)
      : base (parent, (Sim) null)
    {
      parent.mBurglar = (Sim) null;
    }

    protected override void ShowLectureTNS ()
    {
      StyledNotification.Format format = new StyledNotification.Format (DontSetTheBurglarFree.LocalizeString ("PoliceSetBurglarFreeLecture"), this.Parent.Worker.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
      StyledNotification.Show (format);
    }
  }

  /// <summary>
  /// The officer lingers on the lot for Police.DelayBeforeLeaving hours, stays longer when
  /// socialized with, and then leaves with whatever burglar is held.
  /// </summary>
  public class HangAroundBeforeLeaving : ChildSituation<PoliceSituation>
  {
    private AlarmHandle mAlarmHandle;

    private HangAroundBeforeLeaving ()
    {
    }

    public HangAroundBeforeLeaving (PoliceSituation parent)
      : base (parent)
    {
    }

    public override void Init (PoliceSituation parent)
    {
      if (this.Parent.CheckForBurglar ())
        return;
      this.mAlarmHandle = AlarmManager.AddAlarm (Police.DelayBeforeLeaving, TimeUnit.Hours, new AlarmTimerCallback (this.TimeToRoute), "Policeman waiting to leave", AlarmType.DeleteOnReset, parent.Worker);
    }

    private void TimeToRoute ()
    {
      this.Parent.SetState ((AbstractState) new PoliceSituation.Leave (this.Parent, this.Parent.mBurglar));
    }

    /// <summary>
    /// Removes the alarm so it cannot fire after another state has taken over.
    /// </summary>
    protected override void CleanUp ()
    {
      AlarmManager.RemoveAlarm (this.mAlarmHandle);
      this.mAlarmHandle = AlarmHandle.kInvalidHandle;
      base.CleanUp ();
    }

    /// <summary>
    /// Only extends when less than Police.ExtraWaitTimeAfterSocializing hours remain. The
    /// difference is passed as the new alarm time. Example: with 2 extra hours and 0.5 left, the
    /// alarm is updated to 1.5 hours; with 3 hours left, nothing changes.
    /// </summary>
    public override void OnSocializedWith (Sim sim)
    {
      float timeLeft = AlarmManager.GetTimeLeft (this.mAlarmHandle, TimeUnit.Hours);
      if ((double) timeLeft >= (double) Police.ExtraWaitTimeAfterSocializing)
        return;
      float newTime = Police.ExtraWaitTimeAfterSocializing - timeLeft;
      AlarmManager.UpdateAlarmTime (this.mAlarmHandle, newTime, TimeUnit.Hours);
    }
  }

  /// <summary>
  /// Drives the officer away. If a burglar was taken into custody, the burglar is walked to the car
  /// and seated as a passenger first; the burglar's situation then exits along with this one.
  /// </summary>
  public class Leave : ChildSituation<PoliceSituation>
  {
    private Sim mBurglar;

    public Leave ()
    {
    }

    public Leave (PoliceSituation parent)
      : this (parent, (Sim) null)
    {
    }

    public Leave (PoliceSituation parent, Sim burglar)
      : base (parent)
    {
      this.mBurglar = burglar;
    }

    /// <summary>
    /// A burglar found here interrupts leaving. With a burglar held, that sim's socials are hidden
    /// while being escorted to the car.
    /// </summary>
    public override void Init (PoliceSituation parent)
    {
      if (this.Parent.CheckForBurglar ())
        return;
      this.RequestWalkStyle (this.Parent.Worker, Sim.WalkStyle.Walk);
      if (this.mBurglar != null) {
        this.mBurglar.SimDescription.ShowSocialsOnSim = false;
        this.ForceSituationSpecificInteraction ((IGameObject) this.Lot, parent.Worker, PoliceSituation.GoToPoliceCar.Singleton, (Callback) null, new Callback (this.OnGotToCar), new Callback (this.OnGotToCar));
      }
      else {
        // On curfew calls (not prank pickups), each rounded-up teen who lacks the curfew buff gets
        // it here. The check avoids adding it a second time after LectureTeen has already added
        // it.
        if (!this.Parent.mPickingUpPrankster) {
          foreach (Sim teen in this.Parent.Teens) {
            if (!teen.BuffManager.HasElement (BuffNames.CaughtAfterCurfew))
              teen.BuffManager.AddElement (BuffNames.CaughtAfterCurfew, ActorSystems.Origin.FromBeingLectured);
          }
        }
        this.ForceSituationSpecificInteraction ((IGameObject) this.Lot, this.Parent.Worker, (InteractionDefinition) new DriveAwayInServiceCar.Definition (this.Parent.PoliceCar), (Callback) null, new Callback (this.OnRoute), new Callback (this.OnRoute));
      }
    }

    private void OnGotToCar (Sim actor, float x)
    {
      this.ForceSituationSpecificInteraction ((IGameObject) this.Parent.PoliceCar, this.mBurglar, GetInCarPassenger.Singleton, (Callback) null, new Callback (this.OnBurglarEnteredCar), new Callback (this.OnBurglarEnteredCar));
    }

    private void OnBurglarEnteredCar (Sim actor, float x)
    {
      this.ForceSituationSpecificInteraction ((IGameObject) this.Lot, this.Parent.Worker, (InteractionDefinition) new DriveAwayInServiceCar.Definition (this.Parent.PoliceCar), (Callback) null, new Callback (this.OnRoute), new Callback (this.OnRoute));
    }

    /// <summary>
    /// Reached on success or failure of the drive. The burglar's situation is exited before this
    /// one.
    /// </summary>
    private void OnRoute (Sim actor, float x)
    {
      if (this.mBurglar != null) {
        ServiceSituation serviceSituationInvolving = ServiceSituation.FindServiceSituationInvolving (this.mBurglar);
        serviceSituationInvolving.Exit ();
      }
      this.Exit ();
    }
  }

  /// <summary>
  /// Run by each teen with the officer as target. The teen faces the officer, reacts angrily and
  /// runs to within 1 to 2 units in the officer's room. The teen's synchronization level moves from
  /// Started to cleared, which the officer waits on in OnCalledOver.
  /// </summary>
  private sealed class GetRoundedUp : Interaction<Sim, Sim>
  {
    public static readonly InteractionDefinition Singleton = (InteractionDefinition) new PoliceSituation.GetRoundedUp.Definition ();
    public bool PickingUpPranksters;

    protected override bool Run ()
    {
      this.Actor.RouteTurnToFace (this.Target.Position);
      this.Actor.PlayReaction (ReactionTypes.Angry, ReactionSpeed.Immediate);
      this.Actor.SynchronizationLevel = Sim.SyncLevel.Started;
      this.RequestWalkStyle (Sim.WalkStyle.Run);
      Route route = this.Actor.CreateRoute ();
      route.SetOption (Route.RouteOption.SourceExempt, false);
      route.SetOption (Route.RouteOption.DestExempt, true);
      route.PlanToPointRadialRange ((IHasScriptProxy) this.Target, this.Target.Position, 1f, 2f, Vector3.UnitZ, 360f, RouteDistancePreference.ShortestPossible, RouteOrientationPreference.AcceptAnyOrientation, this.Target.LotCurrent.LotId, new int[1] {
        this.Target.RoomId
      });
      this.Actor.DoRoute (route);
      this.Actor.ClearSynchronizationData ();
      // The rounded-up event is sent only for curfew pickups, not for prank pickups.
      if (!this.PickingUpPranksters)
        EventSystem.EventTracker.SendEvent (EventTypeId.kGotRoundedUp, this.Actor);
      return true;
    }

    private sealed class Definition : InteractionDefinition<Sim, Sim, PoliceSituation.GetRoundedUp>
    {
      protected override bool Test (Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
      {
        // Only teens may run this interaction.
        return a.SimDescription.Age == CASAgeGenderFlags.Teen;
      }
    }
  }

  private sealed class CallOverTeens : Interaction<Sim, Sim>
  {
    public static readonly InteractionDefinition Singleton = (InteractionDefinition) new PoliceSituation.CallOverTeens.Definition ();

    protected override bool Run ()
    {
      this.Actor.RouteTurnToFace (this.Target.Position);
      this.EnterStateMachine ("social_callOver", "Enter", "x");
      this.AnimateSim ("Exit");
      return true;
    }

    private sealed class Definition : InteractionDefinition<Sim, Sim, PoliceSituation.CallOverTeens>
    {
      protected override bool Test (Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
      {
        return true;
      }
    }
  }

  /// <summary>
  /// Gathers the teens for a curfew call. Outside the curfew hours it takes only the requesting sim
  /// as a prankster; inside them it takes unsupervised household teens, and then calls them over.
  /// </summary>
  public class RoundUpTeens : ChildSituation<PoliceSituation>
  {
    private const string sLocalizationKey = "Gameplay/Services/PoliceSituation/RoundUpTeens";

    private static string LocalizeString (bool bIsFemale, string name, params object[] parameters)
    {
      return Localization.LocalizeString (bIsFemale, "Gameplay/Services/PoliceSituation/RoundUpTeens:" + name, parameters);
    }

    public RoundUpTeens ()
    {
    }

    public RoundUpTeens (PoliceSituation parent)
      : base (parent)
    {
    }

    public override void Init (PoliceSituation parent)
    {
      // Without an active actor there is no household to search, so the officer leaves.
      if (Sim.ActiveActor == null) {
        parent.SetState ((AbstractState) new PoliceSituation.Leave (parent));
        return;
      }
      // Outside the curfew window, only the requesting sim is added and the pickup counts as a
      // prank.
      if (!SimClock.IsTimeBetweenTimes (Sim.TeenBreakCurfewHour, Sim.TeenEndCurfewHour)) {
        parent.AddTeen (parent.RequestingSim);
        parent.mPickingUpPrankster = true;
      }
      else {
        Household household = Sim.ActiveActor.Household;
        // On a lot that is not a world lot, every unsupervised teen of the active household on
        // that lot is taken. On a world lot, the household's unsupervised teens are taken only if
        // they are the requester or within Police.DistanceToGetTeensOnWorldLot of the officer.
        if (!parent.Lot.IsWorldLot) {
          using (List<Sim>.Enumerator enumerator = parent.Lot.GetSims ().GetEnumerator ()) {
            while (enumerator.MoveNext ()) {
              Sim current = enumerator.Current;
              if (current.Household == household && current.SimDescription.Age == CASAgeGenderFlags.Teen && !current.IsSupervised ())
                parent.AddTeen (current);
            }
          }
        }
        else {
          using (List<Sim>.Enumerator enumerator = household.Sims.GetEnumerator ()) {
            while (enumerator.MoveNext ()) {
              Sim current = enumerator.Current;
              if (current.SimDescription.Age == CASAgeGenderFlags.Teen && !current.IsSupervised () && (current == parent.RequestingSim || parent.Worker.GetDistanceToObject (current) < Police.DistanceToGetTeensOnWorldLot))
                parent.AddTeen (current);
            }
          }
        }
      }
      if (this.Parent.Teens.Count == 0) {
        parent.SetState ((AbstractState) new PoliceSituation.Leave (parent));
      }
      else {
        // The call-over animation is aimed only at the first teen; the others are pulled in by
        // OnCalledOver.
        this.ForceSituationSpecificInteraction ((IGameObject) this.Parent.Teens[0], parent.Worker, PoliceSituation.CallOverTeens.Singleton, (Callback) null, new Callback (this.OnCalledOver), new Callback (this.OnCalledOver));
      }
    }

    /// <summary>
    /// Runs on success or failure of the call-over. Every teen gets a must-run GetRoundedUp next in
    /// queue and is synced to the officer. The officer then idles and waits, teen by teen, up to 60
    /// units for each to reach Completed, before going to BringTeensHome.
    /// </summary>
    private void OnCalledOver (Sim sim, float x)
    {
      Audio.StartSound ("sting_busted");
      StyledNotification.Format format = new StyledNotification.Format (RoundUpTeens.LocalizeString (this.Parent.Worker.IsFemale, this.Parent.mPickingUpPrankster ? "CaughtPrankster" : "CaughtTeen"), this.Parent.Worker.ObjectId, this.Parent.Teens[0].ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
      StyledNotification.Show (format);
      foreach (Sim sim1 in this.Parent.Teens) {
        InteractionInstance instance = PoliceSituation.GetRoundedUp.Singleton.CreateInstance ((IGameObject) this.Parent.Worker, sim1, new InteractionPriority (InteractionPriorityLevel.High), true, false);
        instance.MustRun = true;
        (instance as PoliceSituation.GetRoundedUp).PickingUpPranksters = this.Parent.mPickingUpPrankster;
        sim1.InteractionQueue.AddNext (instance);
        sim1.SynchronizationLevel = Sim.SyncLevel.NotStarted;
        sim1.SynchronizationTarget = this.Parent.Worker;
      }
      this.Parent.Worker.LoopIdle ();
      foreach (Sim teen in this.Parent.Teens)
        this.Parent.Worker.WaitForSynchronizationLevelWithSim (teen, Sim.SyncLevel.Completed, 60f);
      this.Parent.SetState ((AbstractState) new PoliceSituation.BringTeensHome (this.Parent));
    }
  }

  /// <summary>
  /// Keeps the actor idle in a loop until an exit reason ends it, then gets the actor out of any
  /// vehicle. It holds teens in the car during the drive and keeps the adult waiting for them.
  /// </summary>
  public class Wait : Interaction<Sim, Sim>
  {
    public static readonly InteractionDefinition Singleton = (InteractionDefinition) new PoliceSituation.Wait.Definition ();

    protected override bool Run ()
    {
      this.StandardEntry ();
      this.BeginCommodityUpdates ();
      bool flag = this.DoLoop (ExitReason.Default);
      this.EndCommodityUpdates (flag);
      if (this.Actor.Posture is SittingInVehicle) {
        ((this.Actor.Posture as SittingInVehicle).Container as Vehicle).GetOut (this.Actor);
      }
      this.StandardExit ();
      return flag;
    }

    private sealed class Definition : InteractionDefinition<Sim, Sim, PoliceSituation.Wait>
    {
      protected override bool Test (Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
      {
        return true;
      }
    }
  }

  /// <summary>
  /// Takes the gathered teens home, by car when the home is reachable over land and by teleport
  /// otherwise. It counts them in and out with mTeensInCar, and once the last one is out it hands
  /// them to a parent, punishments or a lecture.
  /// </summary>
  public class BringTeensHome : ChildSituation<PoliceSituation>
  {
    private Sim mSimToWakeUp;
    /// <summary>
    /// Incremented as each teen boards or is sent off by teleport, and decremented in
    /// OnTeenOutOfCar; reaching zero marks the last teen out.
    /// </summary>
    private int mTeensInCar;
    private bool mNeedToTeleport;

    public BringTeensHome ()
    {
    }

    public BringTeensHome (PoliceSituation parent)
      : base (parent)
    {
    }

    public override void Init (PoliceSituation parent)
    {
      // The first teen's home is used as the destination for every teen.
      Lot lotHome = this.Parent.Teens[0].LotHome;
      // The adult found here is given a must-run Wait so they are ready when the teens arrive.
      this.mSimToWakeUp = this.FindSimToWakeUp (this.Parent.Teens);
      if (this.mSimToWakeUp != null) {
        InteractionInstance instance = PoliceSituation.Wait.Singleton.CreateInstance (this.mSimToWakeUp, this.mSimToWakeUp, new InteractionPriority (InteractionPriorityLevel.High), false, true);
        instance.MustRun = true;
        this.mSimToWakeUp.InteractionQueue.AddNext (instance);
      }
      // Teleporting is used when the car and the home lot are not connected by land.
      if (!Terrain.ArePointsConnectedByLand (lotHome.Position, this.Parent.PoliceCar.Position))
        this.mNeedToTeleport = true;
      bool flag = false;
      foreach (Sim teen in this.Parent.Teens) {
        if (!parent.mPickingUpPrankster)
          ActiveTopic.AddToSim (teen, "Caught After Curfew");
        InteractionInstance instance = (InteractionInstance) null;
        if (this.mNeedToTeleport) {
          instance = teen.CreateTeleportInstanceToPositionOnLot (lotHome, new Callback (this.OnTeenOutOfCar), new Callback (this.OnTeenOutOfCar));
          // If any teen cannot get a teleport, the whole trip is abandoned. The teleports already
          // issued stay queued, and the adult's Wait, if queued, is cancelled on the Wait cancel
          // below.
          if (instance == null) {
            flag = true;
            break;
          }
          instance.CancellableByPlayer = false;
          this.ForceSituationSpecificInteraction (teen, instance);
          // Once every teen has a teleport queued, the officer teleports too; OnRouted then
          // removes the car. If the officer cannot teleport, the state goes straight to Leave.
          if (++this.mTeensInCar == this.Parent.Teens.Count) {
            Sim worker = this.Parent.Worker;
            instance = worker.CreateTeleportInstanceToPositionOnLot (lotHome, new Callback (this.OnRouted), new Callback (this.OnRouted));
            if (instance != null)
              this.ForceSituationSpecificInteraction (worker, instance);
            else
              this.Parent.SetState ((AbstractState) new PoliceSituation.Leave (this.Parent));
          }
        }
        else {
          // On the driving path each teen boards the car as a passenger and cannot be cancelled by
          // the player; boarding, or failing to board, leads to OnTeenInCar.
          instance = this.CreateSituationSpecificInteraction ((IGameObject) parent.PoliceCar, teen, GetInCarPassenger.Singleton, new InteractionPriority (InteractionPriorityLevel.High), (Callback) null, new Callback (this.OnTeenInCar), new Callback (this.OnTeenInCar));
          instance.CancellableByPlayer = false;
          this.ForceSituationSpecificInteraction (teen, instance);
        }
      }
      if (!flag)
        return;
      // This cancels the Wait interactions queued on the teens and on the adult given a Wait in
      // this Init.
      if (this.mSimToWakeUp != null)
        this.mSimToWakeUp.InteractionQueue.CancelAllInteractionsByType (PoliceSituation.Wait.Singleton);
      for (int index = 0; index < this.Parent.Teens.Count; ++index) {
        Sim teen = this.Parent.Teens[index];
        if (teen != null)
          teen.InteractionQueue.CancelAllInteractionsByType (PoliceSituation.Wait.Singleton);
      }
      this.Parent.SetState ((AbstractState) new PoliceSituation.Leave (this.Parent));
    }

    /// <summary>
    /// The boarded teen's autonomous actions are cleared and a Wait is queued whose end leads to
    /// OnTeenOutOfCar. When the last teen is aboard, the officer drives to the first teen's home.
    /// </summary>
    private void OnTeenInCar (Sim s, float x)
    {
      s.InteractionQueue.CancelAutonomousInteractions ();
      InteractionInstance instance = this.CreateSituationSpecificInteraction ((IGameObject) s, s, PoliceSituation.Wait.Singleton, new InteractionPriority (InteractionPriorityLevel.High), (Callback) null, new Callback (this.OnTeenOutOfCar), new Callback (this.OnTeenOutOfCar));
      instance.CancellableByPlayer = false;
      this.ForceSituationSpecificInteraction (s, instance);
      if (++this.mTeensInCar != this.Parent.Teens.Count)
        return;
      this.ForceSituationSpecificInteraction ((IGameObject) this.Parent.Teens[0].LotHome, this.Parent.Worker, (InteractionDefinition) new DriveToLotInServiceCar.Definition (this.Parent.PoliceCar, false, false, this.mSimToWakeUp == null, (List<Sim>) null, 30f, true), (Callback) null, new Callback (this.OnRouted), new Callback (this.OnRouted));
    }

    /// <summary>
    /// Returns the first sim on the home lot who is a parent or step-parent of any teen and is not
    /// about to pass out, checking teens in order. Failing that, it returns the nearest household
    /// adult, which may be null.
    /// </summary>
    private Sim FindSimToWakeUp (List<Sim> teens)
    {
      Lot lotHome = teens[0].LotHome;
      foreach (Sim teen in teens) {
        foreach (Sim sim in lotHome.GetSims ()) {
          if (teen.Genealogy.IsParentOrStepParent (sim.Genealogy) && !sim.InteractionQueue.HasInteractionOfType (ActorSystems.BuffExhausted.PassOut.Singleton))
            return sim;
        }
      }
      return this.Parent.GetNearestHouseholdAdultSim ();
    }

    /// <summary>
    /// After a teleport, the camera centres on the arriving actor and the car fades out and is
    /// destroyed. Both car references are cleared so CleanUp does not destroy it again. After a
    /// drive, the parking spot is freed and each teen's Wait is ended, which triggers
    /// OnTeenOutOfCar.
    /// </summary>
    private void OnRouted (Sim actor, float x)
    {
      if (this.mNeedToTeleport) {
        Camera.FocusOnSim (actor, -100f, -100f, 2f, true, false);
        this.Parent.PoliceCar.FadeOut (false);
        this.Parent.PoliceCar.Destroy ();
        this.Parent.PoliceCar = (CarService) null;
        this.Parent.Car = (CarService) null;
      }
      else {
        if (this.Lot.StreetParking != null)
          this.Lot.StreetParking.FreeParkingSpotForCar ((Car) this.Parent.PoliceCar);
        for (int index = 0; index < this.Parent.Teens.Count; ++index) {
          Sim teen = this.Parent.Teens[index];
          teen.AddExitReason (ExitReason.Finished);
        }
      }
    }

    /// <summary>
    /// Only the last teen out goes past the early return. Example: with two teens the count is 2;
    /// the first call drops it to 1 and returns, the second drops it to 0 and continues.
    /// </summary>
    private void OnTeenOutOfCar (Sim actor, float x)
    {
      if (--this.mTeensInCar != 0)
        return;
      // When GameUtils reports ProductVersion.EP4 installed, the adult's Wait is cancelled and
      // each teen gets the curfew and/or prank punishment and is sent home, and then the officer
      // leaves. Otherwise the adult lectures each teen, or the officer lectures them when there is
      // no adult.
      if (GameUtils.IsInstalled (ProductVersion.EP4)) {
        if (this.mSimToWakeUp != null)
          this.mSimToWakeUp.InteractionQueue.CancelInteractionByType (PoliceSituation.Wait.Singleton);
        foreach (Sim teen in this.Parent.Teens) {
          if (this.Parent.IsCurfewSituation)
            ChildAndTeenUpdates.Punishment.ApplyDeviantBehaviorToSim (teen, ChildAndTeenUpdates.Punishment.DeviantBehaviorType.CopPickupCurfew);
          if (this.Parent.mPickingUpPrankster)
            ChildAndTeenUpdates.Punishment.ApplyDeviantBehaviorToSim (teen, ChildAndTeenUpdates.Punishment.DeviantBehaviorType.CopPickupPrankInTown);
          Sim.MakeSimGoHome (teen, false, new InteractionPriority (InteractionPriorityLevel.High));
        }
        this.Parent.SetState ((AbstractState) new PoliceSituation.Leave (this.Parent));
      }
      else {
        if (this.mSimToWakeUp != null) {
          SituationSocial.Definition interactionDefinition = new SituationSocial.Definition ("Lecture Teen", new string[0], (ActiveTopic) null, false);
          // Ends the adult's Wait before queuing one must-run "Lecture Teen" social per teen at
          // the front of the adult's queue.
          this.mSimToWakeUp.AddExitReason (ExitReason.Finished);
          using (List<Sim>.Enumerator enumerator = this.Parent.Teens.GetEnumerator ()) {
            while (enumerator.MoveNext ()) {
              Sim current = enumerator.Current;
              InteractionInstance instance = interactionDefinition.CreateInstance ((IGameObject) current, (IActor) this.mSimToWakeUp, new InteractionPriority (InteractionPriorityLevel.High, 1f), false, true);
              instance.MustRun = true;
              this.mSimToWakeUp.InteractionQueue.AddNext (instance);
            }
          }
          this.Parent.SetState ((AbstractState) new PoliceSituation.Leave (this.Parent));
        }
        else
          this.Parent.SetState ((AbstractState) new PoliceSituation.LectureTeen (this.Parent));
      }
    }
  }

  /// <summary>
  /// The officer lectures the first rounded-up teen when no parent is available, then leaves.
  /// </summary>
  public class LectureTeen : PoliceSituation.LectureSim
  {
    public LectureTeen ()
    {
    }

    public LectureTeen (PoliceSituation parent)
      : base (parent, parent.Teens[0])
    {
    }

    /// <summary>
    /// The text depends on prank versus curfew. Curfew teens get the caught-after-curfew buff, and
    /// every teen is queued to go inside its home lot.
    /// </summary>
    protected override void ShowLectureTNS ()
    {
      StyledNotification.Format format = new StyledNotification.Format (LectureTeen.LocalizeString (this.Parent.mPickingUpPrankster ? "PoliceLectureTeenPrank" : "PoliceLectureTeen"), this.Parent.Worker.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
      StyledNotification.Show (format);
      foreach (Sim teen in this.Parent.Teens) {
        if (!this.Parent.mPickingUpPrankster)
          teen.BuffManager.AddElement (BuffNames.CaughtAfterCurfew, ActorSystems.Origin.FromBeingLectured);
        InteractionInstance instance = GoInsideLot.Singleton.CreateInstance (teen.LotHome, teen, new InteractionPriority (InteractionPriorityLevel.UserDirected), false, true);
        teen.InteractionQueue.Add (instance);
      }
    }
  }
}
}
