/*
 * Makes the performer do one trick during a show and then decides what comes next. Init forces the
 * DoTrick interaction on the worker. However that interaction ends, DoSomething counts the trick
 * and then does one of two things: it switches the performer situation to its queued NextState, or
 * it replaces this state with a fresh DoTrickSituation. Tricks therefore repeat until a next state
 * is set. Parent is the ShowSituation, and Parent.Parent is the performer situation that holds the
 * worker, the trick count and the next state.
 */
using System;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Services
{
    public class DoTrickSituation : ChildSituation<PerformerSituation.ShowSituation>
    {
        /// <summary>
        /// Alarm that retries DoSomething after five minutes while the worker is busy. CleanUp
        /// removes it.
        /// </summary>
        private AlarmHandle mDelayHandle;
        /// <summary>
        /// Set after one repositioning attempt that found no audience. A second empty count then
        /// goes on with the next trick instead of moving again.
        /// </summary>
        private bool mHasCheckedLocation;

        private DoTrickSituation()
        {
        }
        public DoTrickSituation(PerformerSituation.ShowSituation parent)
            : base(parent)
        {
        }

        public override void Init(PerformerSituation.ShowSituation parent)
        {
            InteractionInstance interaction = CreateSituationSpecificInteraction(parent.Parent.Worker,
                parent.Parent.Worker, DoTrick.Singleton, PerformerBase.InteractionPriority, null,
                InteractionDone, InteractionDone);
            ForceSituationSpecificInteraction(parent.Parent.Worker, interaction);
        }

        /// <summary>
        /// Passed as both the success and the failure callback, so the next step runs whether the
        /// interaction completes or not.
        /// </summary>
        void InteractionDone(Sim s, float x)
        {
            DoSomething();
        }

        /// <summary>
        /// Increments the trick count. If the Parent.NextState of the magician's situation is null, this figures
        /// out which state to go to next, looping back around to this situation; otherwise it switches to that state.
        /// </summary>
        void DoSomething()
        {
            Parent.Parent.TrickCount++;
            if (Parent.Parent.NextState == null)
            {
                // If the interaction queue is already busy doing something of equal or higher priority,
                // delay doing something for a few minutes.
                foreach (InteractionInstance interaction in Parent.Parent.Worker.InteractionQueue.InteractionList)
                {
                    // Any queued interaction at or above PerformerBase.InteractionPriority counts
                    // as busy. The loop returns at the first match without checking the rest.
                    if (interaction.GetPriority().CompareTo(PerformerBase.InteractionPriority) >= 0)
                    {
                        // The retry alarm is tied to the worker and deleted on reset.
                        mDelayHandle = AlarmManager.Global.AddAlarm(5, TimeUnit.Minutes, DoSomething,
                            "Magician Pause", AlarmType.DeleteOnReset, Parent.Parent.Worker);
                        return;
                    }
                }
                int countThoseWatching = 0;
                // The audience count starts with Sims linked to the worker whose current
                // interaction is the performer Watch interaction.
                foreach (Sim sim in Parent.Parent.Worker.GetReferrersUsersAndContainedActors())
                {
                    if (sim.CurrentInteraction is PerformerSituation.Watch)
                    {
                        countThoseWatching++;
                    }
                }
                // With no formal watchers, any awake Sim other than the worker, within
                // kWatchMaxRadius and in the same room, also counts as audience.
                if (countThoseWatching == 0)
                {
                    Sim[] sims = Queries.GetObjects<Sim>(Parent.Parent.Worker.Position, PerformerBase.kWatchMaxRadius);
                    for (int i = 0; i < sims.Length; i++)
                    {
                        if (!sims[i].IsSleeping && sims[i] != Parent.Parent.Worker && sims[i].RoomId == Parent.Parent.Worker.RoomId)
                        {
                            countThoseWatching++;
                        }
                    }
                }
                // Example: no audience and the flag clear means StartShow is forced to move the
                // worker, and its end calls DoSomething again. If the count is still zero, the
                // flag is now set, so the else branch clears it and loops to another trick.
                if (countThoseWatching == 0 && !mHasCheckedLocation)
                {
                    mHasCheckedLocation = true;
                    InteractionInstance position = CreateSituationSpecificInteraction(Parent.Parent.Worker, Parent.Parent.Worker, 
                        PerformerSituation.StartShow.Singleton, PerformerBase.InteractionPriority, null,
                        InteractionDone, InteractionDone);
                    ForceSituationSpecificInteraction(Parent.Parent.Worker, position);
                }
                else
                {
                    mHasCheckedLocation = false;
                    // The new instance runs Init again and forces another DoTrick.
                    Parent.SetState(new DoTrickSituation(Parent));
                }
            }
            else
            {
                // A queued next state wins over the trick loop. It is set on the performer
                // situation, not on the show.
                Parent.Parent.SetState(Parent.Parent.NextState);
            }
        }

        protected override void CleanUp()
        {
            AlarmManager.RemoveAlarm(mDelayHandle);
            mDelayHandle = AlarmHandle.kInvalidHandle;
            base.CleanUp();
        }

        /// <summary>
        /// Returning true pauses fake meta-autonomy while this state runs.
        /// </summary>
        public override bool ShouldPauseFakeMetaAutonomy
        {
            get
            {
                return true;
            }
        }
    }
}
