/*
 * Builds sims for queued aging states one at a time, highest priority first, inside a simulator
 * task. Add queues a state once and calls Start, which wakes the task if it is asleep. Simulate
 * sorts the queue, starts the head's builder task, drops it once it is done or failed, and
 * otherwise sleeps until woken. mSleeping is set before each sleep, so Start only wakes a task
 * that is sleeping.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    internal class AgingQueue : Task
    {
        private List<AgingState> mQueue;
        private bool mSleeping;
        private int CompareFunction(AgingState a, AgingState b)
        {
            return ScoringFunction(a) - ScoringFunction(b);
        }

        /// <summary>
        /// The priority score is negated so the ascending sort puts the highest score first: a
        /// selectable non-NPC sim in the active household with a builder task scores 10000+100+3000
        /// = 13100 and returns -13100, ahead of a created NPC at -100.
        /// </summary>
        private int ScoringFunction(AgingState state)
        {
            SimDescription description = state.SimDescription;
            Sim createdSim = description.CreatedSim;
            int result = 0;
            if (state.SimBuilderTask != null)
            {
                result += 10000;
            }

            if (createdSim != null)
            {
                result += 100;
                if (!createdSim.IsNPC)
                {
                    result += 1000;
                }

                if (createdSim.IsSelectable)
                {
                    result += 1000;
                }

                if (createdSim.IsInActiveHousehold)
                {
                    result += 1000;
                }
            }

            return -result;
        }

        internal void Start()
        {
            if (mQueue == null)
            {
                mQueue = new List<AgingState>();
            }

            if (mSleeping)
            {
                mSleeping = false;
                Simulator.Wake(ObjectId);
            }
        }

        public override void Simulate()
        {
            try
            {
                while (true)
                {
                    if (!AgingManager.Singleton.Enabled || mQueue.Count == 0)
                    {
                        mSleeping = true;
                        // This sleep has no timeout, so only a Wake from Start resumes the loop.
                        Simulator.Sleep(2147483647u);
                        continue;
                    }

                    mQueue.Sort(CompareFunction);
                    AgingState state = mQueue[0];
                    state.StartSimBuilderTask();
                    // The head stays at the front until its builder task is done or failed.
                    if (state.SimBuilderTask.Done || state.SimBuilderTask.Failed)
                    {
                        mQueue.RemoveAt(0);
                        continue;
                    }

                    mSleeping = true;
                    Simulator.Sleep(2147483647u);
                }
            }
            catch (ResetException)
            {
                mSleeping = false;
            }
        }

        internal void Add(AgingState state)
        {
            if (!mQueue.Contains(state))
            {
                mQueue.Add(state);
            }

            Start();
        }

        internal void OnAgingDisabled()
        {
            // Clearing the queue and then waking the task lets the loop see an empty queue and go
            // back to sleep.
            mQueue.Clear();
            Start();
        }
    }
}
