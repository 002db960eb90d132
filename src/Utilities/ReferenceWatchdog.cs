/*
 * Holds weak references to objects registered as destroyed and checks them in the task's Simulate
 * loop. Each pass forces a garbage collection. An object still alive more than kNumTicksToDelay
 * ticks after registration is treated as kept by a lingering reference, and is scanned and logged
 * when sScanAllReferences is set. The task sleeps indefinitely while nothing is pending, and
 * RegisterObjectInternal wakes it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Sims3.SimIFace;

namespace Sims3.Gameplay.Utilities
{
    public class ReferenceWatchdog : Task
    {
        const long kNumTicksToDelay = 10;

        /// <summary>
        /// When false, overdue live objects are dropped without being scanned.
        /// </summary>
        static bool sScanAllReferences = false;

        List<Pair<long, WeakReference> > mDestroyedObjects = new List<Pair<long, WeakReference> >();
        /// <summary>
        /// Lets RegisterObjectInternal tell whether the loop needs a Wake call.
        /// </summary>
        volatile bool mIsSleeping = false;

        static public void Initialize()
        {
        }

        static public void Shutdown()
        {
        }

        /// <summary>
        /// Because of the Conditional attributes, calls to this method are compiled only when
        /// EA_DEBUGRELEASE or EA_DEBUG is defined.
        /// </summary>
        [Conditional("EA_DEBUGRELEASE"), Conditional("EA_DEBUG")]
        static public void RegisterObject(object destroyedObject)
        {
        }

        public override void Simulate()
        {
            try
            {
                while (true)
                {
                    ValidateReferences();

                    if (mDestroyedObjects.Count == 0)
                    {
                        mIsSleeping = true;
                        Simulator.Sleep(uint.MaxValue);
                        mIsSleeping = false;
                    }
                    else
                    {
                        // Yields for one step while entries are pending, so they get retried on
                        // the next pass.
                        Simulator.Sleep(0);
                    }
                }
            }
            catch (ResetException)
            {
                // Clearing the flag after a reset keeps a later registration from trying to wake
                // this task.
                mIsSleeping = false;
            }
        }

        void RegisterObjectInternal(object destroyedObject)
        {
            // The weak reference tracks resurrection, so an object kept alive through finalization
            // still counts as alive.
            mDestroyedObjects.Add(new Pair<long, WeakReference>(Simulator.TicksElapsed(), new WeakReference(destroyedObject, true)));

            if (mIsSleeping)
            {
                mIsSleeping = false;
                Simulator.Wake(ObjectId);
            }
        }

        void ValidateReferences()
        {
            if (mDestroyedObjects.Count == 0) return;

            // Swapping in a new list lets entries that are too young be re-added while the old
            // list is being iterated.
            List<Pair<long, WeakReference> > tempList = mDestroyedObjects;
            mDestroyedObjects = new List<Pair<long, WeakReference> >();

            GC.Collect();

            long currentTime = Simulator.TicksElapsed();
            foreach (Pair<long, WeakReference> entry in tempList)
            {
                WeakReference destroyedObject = entry.Second;
                // Collected objects fall through and are dropped, because only live entries that
                // are too young get re-added.
                if (destroyedObject.IsAlive)
                {
                    // An entry registered at tick 100 is retried at tick 110 and counts as
                    // dangling from tick 111 on.
                    if (entry.First + kNumTicksToDelay >= currentTime)
                    {
                        // not enough time has elasped to conclude that we have a dangling reference.
                        // so, retry this object on the next loop.
                        mDestroyedObjects.Add(entry);
                        continue;
                    }

                    object destroyedEntry = destroyedObject.Target;
                    if (sScanAllReferences)
                    {
                        ReferenceScanner scanner = new ReferenceScanner();
                        scanner.Find(destroyedEntry);

                        scanner.LogReferences();
                    }
                }
            }
        }
    }
}
