/*
 * A privacy situation for a group of sims: it clears the sync target's room of other sims and then
 * watches for intruders. Start refuses if another privacy situation in the room blocks the sync
 * target, and otherwise enters ClearRoom. ClearRoom shoos non-members over several rounds and then
 * moves to Undisturbed, FailedToShoo or SyncTargetHadExitReason. Undisturbed checks the lot on a
 * repeating alarm and switches to SomeoneIntruded when anyone else is in the room. The React
 * virtuals are hooks for subclasses to change the reactions.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Situations
{
  public class GenericPrivacySituation : PrivacySituation
  {
    [Tunable]
    public static int kMaxShooAttempts = 3;
    [Tunable]
    public static float kWaitBetweenShooAttempts = 7f;
    /// <summary>
    /// Members of the situation; sims that may join are added during ClearRoom and Undisturbed.
    /// </summary>
    public readonly List<Sim> Participants = new List<Sim>();
    /// <summary>
    /// Non-members that Undisturbed has seen on the lot; the list is kept until the situation
    /// cleans up.
    /// </summary>
    public readonly List<Sim> OtherSims = new List<Sim>();
    /// <summary>
    /// Sims still in the room when shooing failed, or found there later; a non-empty list means
    /// someone intruded.
    /// </summary>
    public readonly List<Sim> Intruders = new List<Sim>();
    public InteractionPriority InheritedPriority;
    /// <summary>
    /// Owner of Undisturbed's repeating alarm; the constructor sets it to the sync target.
    /// </summary>
    public GameObject AlarmHost;

    public bool SomeoneDidIntrude
    {
      get
      {
        return this.Intruders.Count > 0;
      }
    }

    protected override void OnParticipantDeleted(Sim participant)
    {
      // Deleting the sync target ends the whole situation; in every case the sim is dropped from
      // all three lists.
      if (participant == this.SyncTarget)
        this.Exit();
      this.Participants.Remove(participant);
      this.OtherSims.Remove(participant);
      this.Intruders.Remove(participant);
    }

    public GenericPrivacySituation()
    {
    }

    public GenericPrivacySituation(Lot lot, params Sim[] privacyMembers)
      : base(lot, privacyMembers[0])
    {
      if (privacyMembers.Length == 0)
        throw new ArgumentException("privacyMembers", "No participants!");
      // The first member becomes the sync target and is also a participant with the rest; every
      // member gets this situation as its role.
      this.Participants.AddRange((IEnumerable<Sim>) privacyMembers);
      this.AlarmHost = this.SyncTarget;
      this.InheritedPriority = this.SyncTarget.InheritedPriority();
      foreach (Sim participant in this.Participants)
        participant.AssignRole(this);
    }

    public virtual bool Start()
    {
      List<PrivacySituation> roomPrivacySituations = this.Lot.GetRoomPrivacySituations(this.RoomId);
      foreach (PrivacySituation privacySituation in roomPrivacySituations)
      {
        // Another privacy situation in the same room blocks this one unless the sync target may
        // either ignore it or join it.
        if (privacySituation != this && (!privacySituation.OtherSimCanIgnorePrivacy(this.SyncTarget) && !privacySituation.OtherSimCanJoinSituation(this.SyncTarget)))
          return false;
      }
      this.SetState(new GenericPrivacySituation.ClearRoom(this));
      // True when no intruders are recorded after switching to ClearRoom.
      return !this.SomeoneDidIntrude;
    }

    public virtual void ReactToFailureToShoo()
    {
      // Each participant reacts once on its own and then once per intruder; the per-pair overload
      // does nothing here.
      foreach (Sim participant in this.Participants)
      {
        this.ReactToFailureToShoo(participant);
        foreach (Sim intruder in this.Intruders)
          this.ReactToFailureToShoo(participant, intruder);
      }
    }

    public virtual void ReactToFailureToShoo(Sim participant)
    {
      // The default reaction is an angry reaction followed by looping idle, then the
      // CanceledByScript exit reason.
      participant.PlayReaction(ReactionTypes.Angry, ReactionSpeed.ImmediateWithoutOverlay);
      participant.LoopIdle();
      participant.AddExitReason(ExitReason.CanceledByScript);
    }

    public virtual void ReactToFailureToShoo(Sim participant, Sim intruder)
    {
    }

    public virtual void ReactToIntrusion()
    {
      foreach (Sim participant in this.Participants)
      {
        this.ReactToIntrusion(participant);
        foreach (Sim intruder in this.Intruders)
          this.ReactToIntruder(participant, intruder);
      }
    }

    public virtual void ReactToIntrusion(Sim participant)
    {
      participant.AddExitReason(ExitReason.CanceledByScript);
    }

    public virtual void ReactToIntruder(Sim participant, Sim intruder)
    {
      this.ReactToPrivacyIntrusion(participant, intruder, 0);
    }

    protected override void CleanUp()
    {
      // The finally block makes sure base CleanUp runs even if removing a role throws.
      try
      {
        foreach (Sim participant in this.Participants)
          participant.RemoveRole((Situation) this);
      }
      finally
      {
        base.CleanUp();
      }
    }

    public override bool SimIsInPrivacySituation(Sim actor)
    {
      // Participants and recorded other sims both count as being in the situation.
      if (!this.Participants.Contains(actor))
        return this.OtherSims.Contains(actor);
      return true;
    }

    public override bool OtherSimCanJoinSituation(Sim otherSim)
    {
      // Nobody may join here, so the join branches in ClearRoom and Undisturbed only add sims when
      // a subclass overrides this.
      return false;
    }

    public override bool OtherSimCanIgnorePrivacy(Sim sim)
    {
      // Only toddlers and younger may ignore the privacy.
      if (sim.SimDescription.ToddlerOrBelow)
        return true;
      return false;
    }

    private class ClearRoom : ChildSituation<GenericPrivacySituation>
    {
      /// <summary>
      /// Rebuilt on every scan; during a wait, ShooExited removes each sim whose shoo interaction
      /// ends.
      /// </summary>
      private List<Sim> mSimsThatNeedToBeShooed;
      /// <summary>
      /// True only while the sync target waits, so shoo interactions that end outside the wait
      /// leave the list alone.
      /// </summary>
      private bool mWaitingForShooedSimsToLeave;

      public ClearRoom()
      {
      }

      public ClearRoom(GenericPrivacySituation parent)
        : base(parent)
      {
      }

      public override void Init(GenericPrivacySituation parent)
      {
        int num1 = GenericPrivacySituation.kMaxShooAttempts;
        // Sims that are not pushed a new shoo interaction: those already heading out of this room,
        // or already holding a BeShooedToNextRoom for it.
        List<Sim> list = new List<Sim>();
        this.mSimsThatNeedToBeShooed = new List<Sim>();
        // Each pass scans the lot and, except on the last pass, shoos; the loop also stops once
        // the sync target has a Default exit reason.
        while (num1 >= 0 && !this.Parent.SyncTarget.HasExitReason(ExitReason.Default))
        {
          this.mSimsThatNeedToBeShooed.Clear();
          foreach (Sim sim in this.Parent.Lot.GetSims())
          {
            // Only non-members other than the sync target who stand in its room are considered.
            if (sim != this.Parent.SyncTarget && this.Parent.SyncTarget.RoomId == sim.RoomId && !this.Parent.Participants.Contains(sim))
            {
              if (this.Parent.OtherSimCanJoinSituation(sim))
              {
                this.Parent.Participants.Add(sim);
              }
              else if (!this.Parent.OtherSimCanIgnorePrivacy(sim) && !sim.Posture.Satisfies(CommodityKind.BeingCarried, (IGameObject) null))
              {
                // If a sim's head interaction targets a spot on another lot or in another room,
                // the sim is heading out already; it still counts as needing to leave but gets no
                // extra shoo.
                InteractionInstance headInteraction = sim.InteractionQueue.GetHeadInteraction();
                if (headInteraction != null)
                {
                  LotLocation result = LotLocation.Invalid;
                  ulong lotLocation = World.GetLotLocation(headInteraction.GetTargetPosition(), ref result);
                  if ((long) lotLocation != (long) this.Parent.SyncTarget.LotCurrent.LotId || (int) result.mRoom != (int) this.Parent.SyncTarget.RoomId)
                    list.Add(sim);
                }
                foreach (InteractionInstance interactionInstance in (IEnumerable<InteractionInstance>) sim.InteractionQueue.InteractionList)
                {
                  PrivacySituation.BeShooedToNextRoom beShooedToNextRoom = interactionInstance as PrivacySituation.BeShooedToNextRoom;
                  if (beShooedToNextRoom != null && beShooedToNextRoom.RoomId == this.Parent.SyncTarget.RoomId)
                    list.Add(sim);
                }
                this.mSimsThatNeedToBeShooed.Add(sim);
              }
            }
          }
          // The last scan only records who remains and does not shoo.
          if (num1 == 0)
            break;
          --num1;
          if (this.mSimsThatNeedToBeShooed.Count > 0)
          {
            // Participants shoo from the last to the first, and only index 0 passes true as the
            // first Shoo argument.
            for (int index = this.Parent.Participants.Count - 1; index >= 0; --index)
            {
              try
              {
                this.Parent.Participants[index].Posture.Shoo(index == 0, this.mSimsThatNeedToBeShooed);
              }
              catch (ResetException)
              {
                this.Exit();
                throw;
              }
              catch (Exception)
              {
              }
            }
            foreach (Sim sim in this.mSimsThatNeedToBeShooed)
            {
              if (!list.Contains(sim))
                this.ForceSituationSpecificInteraction((IGameObject) this.Parent.SyncTarget, sim, PrivacySituation.BeShooedToNextRoom.Singleton, (Sims3.Gameplay.Autonomy.Callback) null, new Sims3.Gameplay.Autonomy.Callback(this.ShooExited), new Sims3.Gameplay.Autonomy.Callback(this.ShooExited));
            }
            this.mWaitingForShooedSimsToLeave = true;
            // ShooExited adds StageComplete when the list becomes empty; that reason is removed
            // after the wait so it does not carry into the next round.
            this.Parent.SyncTarget.WaitForExitReason(GenericPrivacySituation.kWaitBetweenShooAttempts, ExitReason.Default);
            this.mWaitingForShooedSimsToLeave = false;
            this.Parent.SyncTarget.RemoveExitReason(ExitReason.StageComplete);
          }
        }
        // An exit reason on the sync target takes precedence; otherwise an empty final list means
        // success, and a non-empty one turns those sims into intruders.
        if (this.Parent.SyncTarget.HasExitReason(ExitReason.Default))
          this.Parent.SetState(new GenericPrivacySituation.SyncTargetHadExitReason(this.Parent));
        else if (this.mSimsThatNeedToBeShooed.Count == 0)
        {
          this.Parent.SetState(new GenericPrivacySituation.Undisturbed(this.Parent));
        }
        else
        {
          this.Parent.Intruders.AddRange((IEnumerable<Sim>) this.mSimsThatNeedToBeShooed);
          this.Parent.SetState(new GenericPrivacySituation.FailedToShoo(this.Parent));
        }
      }

      private void ShooExited(Sim exiter, float ignored)
      {
        // Ignore shoo interactions that end while no wait is in progress.
        if (!this.mWaitingForShooedSimsToLeave)
          return;
        this.mSimsThatNeedToBeShooed.Remove(exiter);
        if (this.mSimsThatNeedToBeShooed.Count != 0)
          return;
        this.Parent.SyncTarget.AddExitReason(ExitReason.StageComplete);
      }
    }

    private class Undisturbed : ChildSituation<GenericPrivacySituation>
    {
      private AlarmHandle mPeriodicIntruderCheck = AlarmHandle.kInvalidHandle;

      public Undisturbed()
      {
      }

      public Undisturbed(GenericPrivacySituation parent)
        : base(parent)
      {
      }

      public override void Init(GenericPrivacySituation parent)
      {
        // A repeating alarm on AlarmHost with 1 and 2 minute timings; CleanUp removes it.
        this.mPeriodicIntruderCheck = parent.AlarmHost.AddAlarmRepeating(1f, TimeUnit.Minutes, new AlarmTimerCallback(this.GenericPrivacyIntruderCheck), 2f, TimeUnit.Minutes, "GenericPrivacyIntruderCheck", AlarmType.DeleteOnReset);
      }

      protected override void CleanUp()
      {
        this.Parent.AlarmHost.RemoveAlarm(this.mPeriodicIntruderCheck);
        base.CleanUp();
      }

      private void GenericPrivacyIntruderCheck()
      {
        // Skip the check once the sync target is gone.
        if (this.Parent.SyncTarget == null)
          return;
        int roomId = (int) this.Parent.SyncTarget.RoomId;
        // Starts with every known other sim, and each sim still on the lot is struck off; the sims
        // left over have left the lot and lose their checks.
        List<Sim> list = new List<Sim>((IEnumerable<Sim>) this.Parent.OtherSims);
        foreach (Sim sim in this.Parent.Lot.GetSims())
        {
          list.Remove(sim);
          // The Grim Reaper, the sync target and participants are never tracked or treated as
          // intruders.
          if ((sim.Service == null || sim.Service.ServiceType != ServiceType.GrimReaper) && (this.Parent.SyncTarget != sim && !this.Parent.Participants.Contains(sim)))
          {
            // A sim is added to OtherSims the first time it is seen, so its room check with the
            // -100 politeness change is set up only once.
            if (!this.Parent.OtherSims.Contains(sim))
            {
              this.Parent.OtherSims.Add(sim);
              if (!this.Parent.OtherSimCanJoinSituation(sim) && !this.Parent.OtherSimCanIgnorePrivacy(sim))
              {
                Check check = (Check) new RoomCheck(this.Lot, (Sim) this.Parent.SyncTarget, (Sims3.Gameplay.Autonomy.Callback) null, (Sims3.Gameplay.Autonomy.Callback) null, new CommodityChange(CommodityKind.Politeness, -100f));
                this.AddChecks(sim, check);
              }
            }
            // Being in the sync target's room on any check makes a sim a joiner or an intruder,
            // whether or not it is new.
            if (roomId == (int) sim.RoomId)
            {
              if (this.Parent.OtherSimCanJoinSituation(sim))
                this.Parent.Participants.Add(sim);
              else if (!this.Parent.OtherSimCanIgnorePrivacy(sim))
                this.Parent.Intruders.Add(sim);
            }
          }
        }
        foreach (Sim sim in list)
          this.RemoveAllChecks(sim);
        // Any recorded intruder ends this state and switches to SomeoneIntruded.
        if (!this.Parent.SomeoneDidIntrude)
          return;
        this.Parent.SetState(new GenericPrivacySituation.SomeoneIntruded(this.Parent));
      }
    }

    private class SomeoneIntruded : ChildSituation<GenericPrivacySituation>
    {
      public SomeoneIntruded()
      {
      }

      public SomeoneIntruded(GenericPrivacySituation parent)
        : base(parent)
      {
      }

      public override void Init(GenericPrivacySituation parent)
      {
        // Entering this state runs the intrusion reactions once for every participant.
        this.Parent.ReactToIntrusion();
      }
    }

    private class FailedToShoo : ChildSituation<GenericPrivacySituation>
    {
      public FailedToShoo()
      {
      }

      public FailedToShoo(GenericPrivacySituation parent)
        : base(parent)
      {
      }

      public override void Init(GenericPrivacySituation parent)
      {
        // Entering this state runs the failed-shoo reactions once for every participant.
        this.Parent.ReactToFailureToShoo();
      }
    }

    private class SyncTargetHadExitReason : ChildSituation<GenericPrivacySituation>
    {
      public SyncTargetHadExitReason()
      {
      }

      public SyncTargetHadExitReason(GenericPrivacySituation parent)
        : base(parent)
      {
      }

      /// <summary>
      /// Init does nothing; this state only records that clearing stopped because of an exit
      /// reason.
      /// </summary>
      public override void Init(GenericPrivacySituation parent)
      {
      }
    }
  }
}
