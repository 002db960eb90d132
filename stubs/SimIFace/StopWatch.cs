// Stand-in for the engine's StopWatch: measures time by the simulator's ticks (kTicksPerSecond of them make a second), so
// timings follow the simulation the host runs and not the wall clock.
using System;

namespace Sims3.SimIFace
{
    public class StopWatch : IDisposable
    {
        public enum TickStyles
        {
            Ticks,
            StopWatchTick,
            Milliseconds,
            Seconds,
            ClockTime,
            WorldTime
        }

        public const float kTicksPerSecond = 30f;

        private readonly TickStyles mStyle;
        private long mStartTick;
        private double mAccumulatedTicks;
        private bool mRunning;

        private StopWatch(TickStyles style)
        {
            mStyle = style;
        }

        public static StopWatch Create(TickStyles style)
        {
            return new StopWatch(style);
        }

        public TickStyles Style
        {
            get { return mStyle; }
        }

        private double ElapsedTicks
        {
            get { return mAccumulatedTicks + (mRunning ? Simulator.TicksElapsed() - mStartTick : 0L); }
        }

        private double TicksPerUnit
        {
            get
            {
                switch (mStyle)
                {
                    case TickStyles.Milliseconds:
                        return kTicksPerSecond / 1000.0;
                    case TickStyles.Seconds:
                    case TickStyles.ClockTime:
                    case TickStyles.WorldTime:
                        return kTicksPerSecond;
                    default:
                        return 1.0;
                }
            }
        }

        public void Start()
        {
            if (!mRunning)
            {
                mStartTick = Simulator.TicksElapsed();
                mRunning = true;
            }
        }

        public void Stop()
        {
            if (mRunning)
            {
                mAccumulatedTicks = ElapsedTicks;
                mRunning = false;
            }
        }

        public void Reset()
        {
            mAccumulatedTicks = 0.0;
            mStartTick = Simulator.TicksElapsed();
        }

        public void Restart()
        {
            Reset();
            mRunning = true;
        }

        public bool IsRunning()
        {
            return mRunning;
        }

        public float GetElapsedTimeFloat()
        {
            return (float)(ElapsedTicks / TicksPerUnit);
        }

        public uint GetElapsedTime()
        {
            return (uint)GetElapsedTimeFloat();
        }

        public void SetElapsedTimeFloat(float elapsed)
        {
            mAccumulatedTicks = elapsed * TicksPerUnit;
            mStartTick = Simulator.TicksElapsed();
        }

        public void SetElapsedTime(uint elapsed)
        {
            SetElapsedTimeFloat(elapsed);
        }

        public void Dispose()
        {
            mRunning = false;
        }
    }
}
