/*
 * Wraps a StopWatch so its state survives saving and loading. The stopwatch itself is excluded
 * from persistence; before each save, its elapsed time and running state are copied into plain
 * fields. After load, PersistPostLoad rebuilds the stopwatch from those fields and starts it again
 * if it was running. Every timing method goes through InternalStopWatch, which also rebuilds a
 * missing stopwatch from the saved elapsed time. That covers loads that skip the post-load hook
 * and use after Dispose.
 */
using System;

using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.CAS;

namespace Sims3.Gameplay.Core
{
    [Persistable]
    public class PersistableStopWatch : IPersistPreSave, IPersistPostLoad
    {
        #region Members

        /// <summary>
        /// Not saved; rebuilt from the fixup fields after load or on first access.
        /// </summary>
        [Persistable(false)]
        StopWatch mInternalStopWatch;

        /// <summary>
        /// Saved so a rebuilt stopwatch uses the same tick style as before the save.
        /// </summary>
        StopWatch.TickStyles mTickStyle = StopWatch.TickStyles.Milliseconds;

        // These are included to deal with using SaveUtility (which doesn't have a PreSave implmentation).
        // At least we can get the information saved this way via reflection even if it doesn't have
        // the latest information.
        bool mShouldFixupOnLoad;
        /// <summary>
        /// Elapsed time captured by PersistPreSave, in the stopwatch's float units; the starting
        /// point for any rebuilt stopwatch.
        /// </summary>
        float mFixupElapsedTime;
        /// <summary>
        /// Restarts the stopwatch on load when set; written by PersistPreSave.
        /// </summary>
        bool mFixupIsRunning;

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves the stopwatch null; InternalStopWatch creates it on first use.
        /// </summary>
        public PersistableStopWatch() { }
        public PersistableStopWatch(StopWatch.TickStyles tickStyle)
        {
            mTickStyle = tickStyle;

            mInternalStopWatch = StopWatch.Create(mTickStyle);
        }
        
        #endregion

        #region Static Methods

        public static PersistableStopWatch Create(StopWatch.TickStyles tickStyle)
        {
            return new PersistableStopWatch()
            {
                mInternalStopWatch = StopWatch.Create(tickStyle)
            };
        }

        #endregion

        #region Properties

        public StopWatch InternalStopWatch
        {
            get
            {
                // This check may be invalid if mInternalStopWatch is loaded direclty via SaveUtility instead of our new persistance scheme).
                if (mInternalStopWatch == null)
                {
                    // The rebuilt stopwatch resumes from the last saved elapsed time, or 0 if
                    // nothing was saved; it is not started here even if it was running at save.
                    mInternalStopWatch = StopWatch.Create(mTickStyle);
                    mInternalStopWatch.SetElapsedTimeFloat(mFixupElapsedTime);
                }

                return mInternalStopWatch;
            }
        }

        #endregion

        #region Inherited Methods

        #region IDisposable

        public void Dispose()
        {
            if (mInternalStopWatch != null)
            {
                mInternalStopWatch.Dispose();
                mInternalStopWatch = null;
            }
        }
        #endregion

        #region Exposed Internal StopWatch Methods

        public void Start()
        {
            InternalStopWatch.Start();
        }

        public void Stop()
        {
            InternalStopWatch.Stop();
        }

        public void Reset()
        {
            InternalStopWatch.Reset();
        }

        public void Restart()
        {
            InternalStopWatch.Restart();
        }

        public uint GetElapsedTime()
        {
            return InternalStopWatch.GetElapsedTime();
        }

        public float GetElapsedTimeFloat()
        {
            return InternalStopWatch.GetElapsedTimeFloat();
        }

        public void SetElapsedTime(uint elapsedTime)
        {
            InternalStopWatch.SetElapsedTime(elapsedTime);
        }

        public void SetElapsedTimeFloat(float elapsedTime)
        {
            InternalStopWatch.SetElapsedTimeFloat(elapsedTime);
        }

        public bool IsRunning()
        {
            return InternalStopWatch.IsRunning();
        }
        #endregion

        #region IPersistPreSave

        /// <summary>
        /// Runs before each save. With no stopwatch yet, the fixup flag is cleared so load leaves
        /// creation to InternalStopWatch.
        /// </summary>
        public void PersistPreSave()
        {
            if (mInternalStopWatch != null)
            {
                mShouldFixupOnLoad = true;
                mFixupElapsedTime = mInternalStopWatch.GetElapsedTimeFloat();
                mFixupIsRunning = mInternalStopWatch.IsRunning();
            }
            else
            {
                mShouldFixupOnLoad = false;

                mFixupElapsedTime = 0.0f;
            }
        }

        #endregion

        #region IPersistPostLoad

        public void PersistPostLoad()
        {
            // Only acts when the save recorded a live stopwatch. For example, one saved at 1500
            // while running is recreated at 1500 and keeps counting.
            if (mShouldFixupOnLoad)
            {
                mInternalStopWatch = StopWatch.Create(mTickStyle);

                if (mInternalStopWatch != null)
                {
                    mInternalStopWatch.SetElapsedTimeFloat(mFixupElapsedTime);

                    if (mFixupIsRunning)
                        mInternalStopWatch.Start();
                }
            }
        }

        #endregion
        #endregion
    }
}
