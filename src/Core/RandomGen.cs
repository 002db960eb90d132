using System;

namespace Sims3.Gameplay.Core
{
    // The game's shared random number source. RandomUtil and the other helpers draw from here
    // unless they are handed a Random of their own. Calls come from the simulator's single
    // thread, but the generator is locked anyway so a stray caller on another thread cannot
    // corrupt its state.
    public static class RandomGen
    {
        private static readonly object sLock = new object();
        private static Random sRandom = new Random();
        private static Random sSeeds = new Random();

        // A value in [0, 1).
        public static double NextDouble()
        {
            lock (sLock)
            {
                return sRandom.NextDouble();
            }
        }

        // A non-negative value below int.MaxValue.
        public static int Next()
        {
            lock (sLock)
            {
                return sRandom.Next();
            }
        }

        // A value in [0, maxValue).
        public static int Next(int maxValue)
        {
            lock (sLock)
            {
                return sRandom.Next(maxValue);
            }
        }

        // A value in [minValue, maxValue).
        public static int Next(int minValue, int maxValue)
        {
            lock (sLock)
            {
                return sRandom.Next(minValue, maxValue);
            }
        }

        // A generator of its own for the gameplay that makes one (a pet's looks and traits, a baby's): seeded from a stream
        // of seeds that follows the run's seed, so a seeded run repeats, and the shared sequence does not move.
        public static Random NewRandom()
        {
            lock (sLock)
            {
                return new Random(sSeeds.Next());
            }
        }

        // Restarts the sequence from a fixed seed, so a run (e.g. a test) can be repeated.
        public static void Seed(int seed)
        {
            lock (sLock)
            {
                sRandom = new Random(seed);
                sSeeds = new Random(seed);
            }
        }
    }
}
