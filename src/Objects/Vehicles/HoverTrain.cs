/*
 * A car subtype used as a hover train that carries Sims between two stations whose ids it stores.
 * Its hover effect tuning is chosen on every read from a rocking flag and the current
 * cause-and-effect world state, and its sound spec is set both at startup and after import. When a
 * route finishes with a driver aboard, every occupant is taken out and placed at the destination
 * station through GetOutHoverTrain, which also releases the train once it holds neither driver nor
 * passengers.
 */
using Sims3;
using Sims3.Gameplay;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.TimeTravel;
using Sims3.UI;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Moving;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using Sims3;
using Sims3.Gameplay;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Moving;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using Sims3.Gameplay.Objects.Fishing;

namespace Sims3.Gameplay.Objects.Vehicles
{
  public class HoverTrain : Car, ICanExistNotOnLot, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
  {
    [Tunable]
    private static Car.CarTunables kCarTuning = new Car.CarTunables();
    [Tunable]
    private static HoverEffectTunables kHoverTuning = new HoverEffectTunables();
    [Tunable]
    private static HoverEffectTunables kDystopiaHoverTuning = new HoverEffectTunables();
    [Tunable]
    private static HoverEffectTunables kRainbowHoverTuning = new HoverEffectTunables();
    [Tunable]
    private static HoverEffectTunables kWooHooHoverTuning = new HoverEffectTunables();
    public static string kCarAudioSuffix = "";
    /// <summary>
    /// Three fixed slots returned by GetPassengerSlots for every hover train.
    /// </summary>
    public static Slot[] mPassengerSlots = new Slot[3]
    {
      (Slot) 2820733092U,
      (Slot) 2820733093U,
      (Slot) 2820733090U
    };
    /// <summary>
    /// Set from outside; GetOutHoverTrain looks both stations up by these ids when a Sim leaves.
    /// </summary>
    private ObjectGuid mStartingStationGuid;
    private ObjectGuid mDestinationStationGuid;
    /// <summary>
    /// When set, overrides the world-state hover tuning with the WooHoo tuning.
    /// </summary>
    private bool mIsTheTrainARocking;

    public override Car.CarTunables CarTuning
    {
      get
      {
        return HoverTrain.kCarTuning;
      }
    }

    /// <summary>
    /// Checked in order: the rocking flag wins, then a Dystopia or Rainbowland world state, and the
    /// default tuning is used when neither applies or the cause-and-effect service is absent.
    /// </summary>
    protected override Car.HoverEffectTunables HoverEffectTuning
    {
      get
      {
        if (this.mIsTheTrainARocking)
          return HoverTrain.kWooHooHoverTuning;
        CauseEffectService instance = CauseEffectService.GetInstance();
        if (instance != null)
        {
          CauseEffectWorldState currentCauseEffectWorldState = instance.GetCurrentCauseEffectWorldState();
          if (currentCauseEffectWorldState == CauseEffectWorldState.CauseEffectWorldState_Dystopia)
            return HoverTrain.kDystopiaHoverTuning;
          if (currentCauseEffectWorldState == CauseEffectWorldState.CauseEffectWorldState_Rainbowland)
            return HoverTrain.kRainbowHoverTuning;
        }
        return HoverTrain.kHoverTuning;
      }
    }

    public ObjectGuid DestinationStationGuid
    {
      get
      {
        return this.mDestinationStationGuid;
      }
      set
      {
        this.mDestinationStationGuid = value;
      }
    }

    public ObjectGuid StartingStationGuid
    {
      get
      {
        return this.mStartingStationGuid;
      }
      set
      {
        this.mStartingStationGuid = value;
      }
    }

    /// <summary>
    /// Write-only; the value is read only by HoverEffectTuning.
    /// </summary>
    public bool IsTrainARocking
    {
      set
      {
        this.mIsTheTrainARocking = value;
      }
    }

    public HoverTrain()
    {
    }

    public override void OnCreation()
    {
      base.OnCreation();
    }

    public override void OnStartup()
    {
      base.OnStartup();
      this.CreateSound();
      this.UpdateFadePriority();
    }

    /// <summary>
    /// Sound and fade priority are reapplied after import, as on startup, and the base import
    /// result is returned unchanged.
    /// </summary>
    public override bool ImportContent(Sims3.SimIFace.CustomContent.ResKeyTable resKeyTable, Sims3.SimIFace.CustomContent.ObjectIdTable objIdTable, IPropertyStreamReader reader)
    {
      bool flag = base.ImportContent(resKeyTable, objIdTable, reader);
      this.CreateSound();
      this.UpdateFadePriority();
      return flag;
    }

    private void CreateSound()
    {
      // Skips the sound setup while the object has no valid id.
      if (!Sims3.SimIFace.Objects.IsValid(this.ObjectId))
        return;
      this.UpdateTrainSoundSpec();
    }

    public void UpdateTrainSoundSpec()
    {
      string ambientSoundBehavior = "monorail_start_loop";
      string onStopSoundBehavior = "monorail_stop";
      RouteSoundSpec soundSpec = new RouteSoundSpec(ambientSoundBehavior, onStopSoundBehavior);
      this.SetCarSoundSpec(soundSpec);
    }

    public Sim GetDriver()
    {
      return this.Driver;
    }

    public Sim[] GetOccupants()
    {
      return this.Occupants;
    }

    public override bool AddWastingNaturalResourcesBuff
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// NPCs may use the train only in MonorailWorld.
    /// </summary>
    public override bool IsPermittedForNPCUseInCurrentWorld()
    {
      if (GameUtils.GetCurrentWorld() == WorldName.MonorailWorld)
        return true;
      return false;
    }

    protected override string CarAudioSuffix
    {
      get
      {
        return HoverTrain.kCarAudioSuffix;
      }
    }

    /// <summary>
    /// The CanDrive requirement applies unless bIgnoreCanDrive is set; in either case only children
    /// and older pass.
    /// </summary>
    protected override bool ValidAgeToUse(SimDescription desc, bool bIgnoreCanDrive)
    {
      if (!bIgnoreCanDrive && !desc.CanDrive)
        return false;
      return desc.ChildOrAbove;
    }

    public override Slot[] GetPassengerSlots()
    {
      return HoverTrain.mPassengerSlots;
    }

    /// <summary>
    /// Only an empty train, with no driver and no passengers, is released.
    /// </summary>
    protected override bool ShouldRelease()
    {
      if (this.Driver == null)
        return this.mPassengers.Count == 0;
      return false;
    }

    public override void GetOut(Sim a, bool bOnReset)
    {
      if (a == null)
        return;
      this.GetOutHoverTrain(a, bOnReset);
    }

    /// <summary>
    /// The Sim running the current task is taken out last, after all others; for [A, B, C] with B
    /// current, the order is A, C, B. Only the first such Sim is deferred, and an empty array does
    /// nothing.
    /// </summary>
    public override void GetOut(Sim[] sims, bool bOnReset)
    {
      int length = sims.Length;
      if (length <= 0)
        return;
      int index = -1;
      for (int index1 = 0; index1 < length; ++index1)
      {
        Sim sim = sims[index1];
        if (index == -1 && sim.ObjectId == Simulator.CurrentTask)
          index = index1;
        else
          this.GetOutHoverTrain(sims[index1], bOnReset);
      }
      if (index == -1)
        return;
      this.GetOutHoverTrain(sims[index], bOnReset);
    }

    protected void GetOutHoverTrain(Sim a, bool bOnReset)
    {
      // Records whether ReleaseSim has already run, so the finally block knows whether to release
      // the Sim or the train.
      bool flag = false;
      try
      {
        // A Sim not seated in this train leaves early, but the finally block still calls
        // ReleaseSim for it.
        if (a == null || a.Posture == null || a.Posture.Container != this)
          return;
        // Decided before posture changes: the Sim is put into a looping idle only when it is the
        // running task and this is not a reset.
        bool bLoopMyselfIfCurrent = a.ObjectId == Simulator.CurrentTask && !bOnReset;
        a.RoutingComponent.RoutingParent = null;
        a.FadeOut(false, false, 0.0f);
        a.UnParent();
        IHoverTrainStation objectGuid1 = GameObject.GetObject(this.StartingStationGuid) as IHoverTrainStation;
        IHoverTrainStation objectGuid2 = GameObject.GetObject(this.DestinationStationGuid) as IHoverTrainStation;
        this.ReleaseSim(a, bOnReset);
        flag = true;
        a.PopPosture();
        // The Sim is placed by the destination station, which is also given the starting station.
        objectGuid2.PlaceArrivingSim(a, objectGuid1);
        if (bLoopMyselfIfCurrent)
          a.LoopIdle();
        if (PlumbBob.SelectedActor == a)
          Simulator.AddObject(new OneShotFunctionTask(new Function(this.SelectTheSelectedActor)));
        if (a.IsSelectable)
          a.BuffManager.AddElement(BuffNames.FuturePassenger, Origin.FromHoverTrain);
        this.PlayGetOutFXOnActor(a);
        a.FadeIn(false);
      }
      finally
      {
        // If the Sim was never released it is released now; otherwise the train itself is released
        // once ShouldRelease finds it empty, with the argument inverted from bOnReset.
        if (a != null && !flag)
          this.ReleaseSim(a, bOnReset);
        else if (this.ShouldRelease())
          this.Release(!bOnReset);
      }
    }

    /// <summary>
    /// Besides leaving the use list, an NPC driver is handed back to the NPC driver manager and
    /// destroyed, and each active-household Sim tracking this train on its map has the tag
    /// refreshed while player Sims remain aboard, or removed otherwise.
    /// </summary>
    protected override void OnRemoveSimFromVehicle(Sim s)
    {
      if (this.IsActorUsingMe(s))
        this.RemoveFromUseList(s);
      s.SimRoutingComponent.ShouldIgnoreAllObstacles = false;
      if (CarNpcManager.Singleton != null && CarNpcManager.Singleton.NpcDriversManager.IsNpcDriver(s))
      {
        CarNpcManager.Singleton.NpcDriversManager.ReleaseNpcDriver(s);
        s.Destroy();
      }
      if (Sim.ActiveActor != null && Sim.ActiveActor.Household != null && Sim.ActiveActor.Household.AllActors != null)
      {
        foreach (Sim allActor in Sim.ActiveActor.Household.AllActors)
        {
          if (allActor != null && allActor.MapTagManager != null && allActor.MapTagManager.HasTag((GameObject) this))
          {
            if (this.PlayerSimCount() > 0U)
              allActor.MapTagManager.RefreshTag((GameObject) this);
            else
              allActor.MapTagManager.RemoveTag((GameObject) this);
          }
        }
      }
      this.UpdateFadePriority();
    }

    /// <summary>
    /// Unloading happens only when there was a driver at route end, and the driver is captured
    /// first so the notification still gets it after everyone has left.
    /// </summary>
    public override void OnRouteFinished(Route r, bool routeSuccess, bool atDestination)
    {
      base.OnRouteFinished(r, routeSuccess, atDestination);
      Sim driver = this.Driver;
      if (driver == null)
        return;
      this.GetOut(this.Occupants);
      this.NotifySelectVehicleInteractionOnRouteFinished(r, routeSuccess, atDestination, driver);
    }
  }
}
