/*
 * A child state of a performer show that keeps the worker singing one song after another. Init
 * forces DoSong on the worker, and both of that interaction's end callbacks lead to DoSomething.
 * DoSomething does one of four things: it moves the show to its queued next state, waits while a
 * high-priority interaction is queued, starts the show over once if there is no audience, or
 * replaces itself with a fresh DoSongSituation for the next song.
 */
#region Using Directives

using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;

#endregion

namespace Sims3.Gameplay.Services
{
  public class DoSongSituation : ChildSituation<PerformerSituation.ShowSituation>
  {
    /// <summary>
    /// The pending five-minute retry of DoSomething; CleanUp removes it so a retry does not fire
    /// after this state ends.
    /// </summary>
    private AlarmHandle mDelayHandle;
    /// <summary>
    /// Set when no audience was found and start-show was forced; if there is still no audience on
    /// the next call, the code goes on to sing instead of retrying again.
    /// </summary>
    private bool mHasCheckedLocation;

    private DoSongSituation()
    {
    }

    public DoSongSituation(PerformerSituation.ShowSituation parent)
      : base(parent)
    {
    }

    public override void Init(PerformerSituation.ShowSituation parent)
    {
      // Completion and failure both call InteractionDone, so the show moves on whether or not the
      // song ran.
      InteractionInstance interaction = this.CreateSituationSpecificInteraction((IGameObject) parent.Parent.Worker, parent.Parent.Worker, DoSong.Singleton, PerformerBase.InteractionPriority, (Sims3.Gameplay.Autonomy.Callback) null, new Sims3.Gameplay.Autonomy.Callback(this.InteractionDone), new Sims3.Gameplay.Autonomy.Callback(this.InteractionDone));
      this.ForceSituationSpecificInteraction(parent.Parent.Worker, interaction);
    }

    private void InteractionDone(Sim s, float x)
    {
      this.DoSomething();
    }

    private void DoSomething()
    {
      // Every call counts a trick, including calls from the pause alarm and after start-show.
      ++this.Parent.Parent.TrickCount;
      // A next state already set on the show takes precedence over another song.
      if (this.Parent.Parent.NextState == null)
      {
        foreach (InteractionInstance interactionInstance in this.Parent.Parent.Worker.InteractionQueue.InteractionList)
        {
          // Any queued interaction at or above the performer priority puts the show on hold; the
          // alarm calls DoSomething again after five minutes.
          if (interactionInstance.GetPriority().CompareTo(PerformerBase.InteractionPriority) >= 0)
          {
            this.mDelayHandle = AlarmManager.Global.AddAlarm(5f, TimeUnit.Minutes, new AlarmTimerCallback(this.DoSomething), "Singer Pause", AlarmType.DeleteOnReset, this.Parent.Parent.Worker);
            return;
          }
        }
        // Counts the audience: sims around the worker that are running Watch, or, if there are
        // none, awake sims within kWatchMaxRadius in the worker's room.
        int num1 = 0;
        foreach (Sim sim in this.Parent.Parent.Worker.GetReferrersUsersAndContainedActors())
        {
          if (sim.CurrentInteraction is PerformerSituation.Watch)
            ++num1;
        }
        if (num1 == 0)
        {
          Sim[] objects = Sims3.Gameplay.Queries.GetObjects<Sim>(this.Parent.Parent.Worker.Position, (float) PerformerBase.kWatchMaxRadius);
          for (int index = 0; index < objects.Length; ++index)
          {
            if (!objects[index].IsSleeping && objects[index] != this.Parent.Parent.Worker && objects[index].RoomId == this.Parent.Parent.Worker.RoomId)
              ++num1;
          }
        }
        // With no audience and no retry yet, force start-show on the worker once; its callbacks
        // come back here.
        if (num1 == 0 && !this.mHasCheckedLocation)
        {
          this.mHasCheckedLocation = true;
          InteractionInstance interaction = this.CreateSituationSpecificInteraction((IGameObject) this.Parent.Parent.Worker, this.Parent.Parent.Worker, PerformerSituation.StartShow.Singleton, PerformerBase.InteractionPriority, (Sims3.Gameplay.Autonomy.Callback) null, new Sims3.Gameplay.Autonomy.Callback(this.InteractionDone), new Sims3.Gameplay.Autonomy.Callback(this.InteractionDone));
          this.ForceSituationSpecificInteraction(this.Parent.Parent.Worker, interaction);
        }
        else
        {
          this.mHasCheckedLocation = false;
          // The new instance starts with its own flag cleared and begins the next song in its
          // Init.
          Sims3.Gameplay.Autonomy.Situation situation = (Sims3.Gameplay.Autonomy.Situation) new DoSongSituation(this.Parent);
          this.Parent.SetState(situation);
        }
      }
      else
        this.Parent.Parent.SetState(this.Parent.Parent.NextState);
    }

    protected override void CleanUp()
    {
      // Remove the pause alarm so it cannot call DoSomething on a state that has ended.
      AlarmManager.RemoveAlarm(this.mDelayHandle);
      this.mDelayHandle = AlarmHandle.kInvalidHandle;
      base.CleanUp();
    }

    public override bool ShouldPauseFakeMetaAutonomy
    {
      get
      {
        return true;
      }
    }
  }
}
