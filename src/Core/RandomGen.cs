using System;

namespace Sims3.Gameplay.Core
{
    /// <summary>
    /// The game's shared random number source. RandomUtil and the other helpers draw from here
    /// unless they are handed a Random of their own. Calls come from the simulator's single
    /// thread, but the generator is locked anyway so a stray caller on another thread cannot
    /// corrupt its state.
    /// </summary>
    public static class RandomGen
    {
        private static readonly object sLock = new object();
        private static Random sRandom = new Random();

        /// <summary>A value in [0, 1).</summary>
        public static double NextDouble()
        {
            lock (sLock)
            {
                return sRandom.NextDouble();
            }
        }

        /// <summary>A non-negative value below int.MaxValue.</summary>
        public static int Next()
        {
            lock (sLock)
            {
                return sRandom.Next();
            }
        }

        /// <summary>A value in [0, maxValue).</summary>
        public static int Next(int maxValue)
        {
            lock (sLock)
            {
                return sRandom.Next(maxValue);
            }
        }

        /// <summary>A value in [minValue, maxValue).</summary>
        public static int Next(int minValue, int maxValue)
        {
            lock (sLock)
            {
                return sRandom.Next(minValue, maxValue);
            }
        }

        /// <summary>
        /// Restarts the sequence from a fixed seed, so a run (e.g. a test) can be repeated.
        /// </summary>
        public static void Seed(int seed)
        {
            lock (sLock)
            {
                sRandom = new Random(seed);
            }
        }
    }
}
