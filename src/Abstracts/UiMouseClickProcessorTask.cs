/*
 * Feeds scene clicks one at a time to the subclass's ProcessClick. RequestClickEvent stores the
 * first pending click in mEventArgs and queues later ones. Simulate, which the simulator runs,
 * processes them in arrival order. Both sides share mEventArgs, the queue and mSleeping: the task
 * sleeps indefinitely when nothing is pending, and RequestClickEvent wakes it when it accepts a
 * click.
 */
namespace Sims3.Gameplay.Abstracts
{
    using Sims3.SimIFace;
    using Sims3.UI;
    using System.Collections.Generic;

    public abstract class UiMouseClickProcessorTask : Task
    {
        /// <summary>
        /// A follow-up click is queued only when its squared distance from the last pending click
        /// exceeds this. From (10,10), a click at (10.3,10) gives 0.09 and is dropped, while one at
        /// (10.4,10) gives 0.16 and is kept.
        /// </summary>
        private const float ENQUEUE_CLICK_DIST_SQR_THRESHOLD = 0.1f;

        ScenePickArgs? mEventArgs = null;
        List<ScenePickArgs> mEventArgsQueue = new List<ScenePickArgs>();
        /// <summary>
        /// Counts only queued clicks, not mEventArgs, so up to maxQueueDepth + 1 clicks can be
        /// pending; with 0, only one click can be pending at a time.
        /// </summary>
        uint mMaxQueueDepth = 5;  // Default max queue depth of 5.
        bool mRunning = false;
        bool mSleeping = false;

        public UiMouseClickProcessorTask(uint maxQueueDepth)
        {
            // Setup our private properties.
            mMaxQueueDepth = maxQueueDepth;
        }

        private UiMouseClickProcessorTask()
        {
            // We should never, but just in case, block the creation of the nullary constructor.
        }

        public bool RequestClickEvent(ScenePickArgs eventArgs)
        {
            bool enqueued = false;

            if (!mEventArgs.HasValue)
            {
                mEventArgs = eventArgs;
                enqueued = true;
            }
            else
            {
                if (mMaxQueueDepth > 0)
                {
                    int lastIdx = mEventArgsQueue.Count;
                    // Compares against the newest pending click: the queue tail, or mEventArgs
                    // while the queue is empty.
                    ScenePickArgs lastEvent = (lastIdx == 0) ? mEventArgs.Value : mEventArgsQueue[lastIdx-1];
                    Vector2 dist = new Vector2(lastEvent.mX - eventArgs.mX, lastEvent.mY -eventArgs.mY);

                    if (lastIdx < mMaxQueueDepth && dist.LengthSqr() > ENQUEUE_CLICK_DIST_SQR_THRESHOLD)
                    {
                        mEventArgsQueue.Add(eventArgs);
                        enqueued = true;
                    }
                }
            }

            // Wake up from sleep if we just acted upon a queued event (or dequeued an event and enqueued a new one).
            if (enqueued && mSleeping) 
            {
                Simulator.Wake(base.ObjectId);
                mSleeping = false;
            }

            return enqueued;
        }

        public override void Simulate()
        {
            mRunning = true;

            while (mRunning)
            {
                if (mEventArgs.HasValue)
                {
                    try
                    {
                        ProcessClick(mEventArgs.Value);
                    }
                    finally
                    {
                        // Runs even if ProcessClick throws, so a failing click is dropped rather
                        // than retried.
                        if (mEventArgsQueue.Count > 0)
                        {
                            mEventArgs = mEventArgsQueue[0];
                            mEventArgsQueue.RemoveAt(0);
                        }
                        else
                        {
                            mEventArgs = null;
                        }
                    }
                }

                if (mEventArgs.HasValue)
                {
                    try
                    {
                        // More clicks are pending, so the task yields for one tick instead of
                        // sleeping until woken.
                        Sims3.SimIFace.Simulator.Sleep(0);
                    }
                    catch (ResetException)
                    {
                        mRunning = false;
                        break;
                    }
                }
                else
                {
                    // Set before sleeping so that a RequestClickEvent arriving during the sleep
                    // knows it must wake the task.
                    mSleeping = true;

                    try
                    {
                        Simulator.Sleep(uint.MaxValue);
                    }
                    catch (ResetException)
                    {
                        mSleeping = false;
                        mRunning = false;
                        break;
                    }
                }
            }
        }

        public override void Stop()
        {
            base.Stop();
            // Simulate sees this at the top of its next loop iteration and leaves the loop.
            mRunning = false;
        }

        protected abstract void ProcessClick(ScenePickArgs eventArgs);
    }
}
