using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Core;

namespace Sims3.Gameplay.Core
{
    /// <summary>
    /// Shared random helpers. Integer and byte ranges are inclusive of both ends, float and double
    /// ranges exclude the upper end, and most helpers draw from RandomGen unless a Random is passed
    /// in.
    /// </summary>
    public static class RandomUtil
    {
        // Random Doubles
        public static double GetDouble(double maxValue)
        {
            return GetDouble(0.0, maxValue);
        }

        public static double GetDouble(double minValue, double maxValue)
        {
            // Upper bound is exclusive because NextDouble returns values in [0, 1). For example,
            // min 2.0 and max 4.0 yield values from 2.0 up to but not including 4.0.
            return minValue + (maxValue - minValue) * RandomGen.NextDouble();
        }

        // Random Floats
        public static float GetFloat(float maxValue)
        {
            return GetFloat(0, maxValue);
        }

        public static float GetFloat(float minValue, float maxValue)
        {
            return minValue + (float)((maxValue - minValue) * RandomGen.NextDouble());
        }

        // Random Bytes
        public static byte GetByte(byte maxValue)
        {
            return GetByte(0, maxValue);
        }

        public static byte GetByte(byte minValue, byte maxValue)
        {
            // Both ends are inclusive: the +1 widens the span so maxValue can be hit. For example,
            // 0..255 scales NextDouble by 256 and truncates to 0..255.
            return (byte)(minValue + (byte)((maxValue - minValue + 1) * RandomGen.NextDouble()));
        }

        // Random Integers
        public static int GetInt(int maxValue)
        {
            return GetInt(0, maxValue);
        }

        public static int GetInt(int minValue, int maxValue)
        {
            // Inclusive of maxValue because of the +1 and truncation. For example, GetInt(3, 5)
            // scales NextDouble by 3, giving 3, 4 or 5 with equal chance.
            return minValue + (int)((maxValue - minValue + 1) * RandomGen.NextDouble());
        }

        public static int GetInt(int minValue, int maxValue, Random gen)
        {
            // Same inclusive range as GetInt(min, max), but drawn from the caller's generator so a
            // seeded sequence can be repeated.
            return minValue + (int)((maxValue - minValue + 1) * gen.NextDouble());
        }

        public static bool CoinFlip()
        {
            return RandomChance(50);
        }

        /// <summary>
        /// The chance is interpolated between min and max, and a random test is run on the result... Basic given the input value, does a weighted random
        /// </summary>
        /// <param name="min">Input value at which the chance is chanceAtMin</param>
        /// <param name="max">Input value at which the chance is chanceAtMax</param>
        /// <param name="chanceAtMin">Chance when input = min</param>
        /// <param name="chanceAtMax">Chance when input = max</param>
        /// <param name="value">Value to validate</param>
        /// <returns>Random Result</returns>
        public static bool InterpolatedChance(float min, float max, float chanceAtMin, float chanceAtMax, float value)
        {
            float newChance = MathHelpers.LinearInterpolate(min, max, chanceAtMin, chanceAtMax, value);
            return RandomChance(newChance);
        }

        /// <summary>
        /// Pass in a chance from 0 to 100. If the randomly generated number is below the given value,
        /// returns true. Represents the result of a percentage based dice roll. ie. 50 would return
        /// true about 50% of the time.
        /// </summary>
        /// <param name="chance"></param>
        /// <returns></returns>
        public static bool RandomChance(float chance)
        {
            // The chance is a percentage. Zero or less never passes, and 100 or more always passes
            // because the roll stays below 100.
            return (GetFloat(0f, 100f) < chance);
        }

        /// <summary>
        /// Pass in a chance from 0 to 1. If the given value is higher than the randomly generated number, 
        /// returns true. Represents the result of a percentage based dice roll. ie. .5 would return true 
        /// about 50% of the time.
        /// </summary>
        /// <param name="chance"></param>
        /// <returns></returns>
        public static bool RandomChance01(float chance)
        {
            // Same test as RandomChance but on a 0..1 scale, so pass 0.25 rather than 25.
            return (GetFloat(0f, 1f) < chance);
        }

        /// <summary>
        /// Returns true with a chance that ramps up from 0 to 1 as the elapsed time runs through the period.
        /// Elapsed times beyond the period wrap around, so the chance restarts at 0 after each full period.
        /// </summary>
        /// <param name="period">the full time window. After this amount of time has passed, the chance restarts at 0.</param>
        /// <param name="elapsedTime">the amount of time that has elapsed since the last true result.</param>
        /// <returns></returns>
        public static bool GetRandomChanceRamped(float period, float elapsedTime)
        {
            // The numerator is elapsedTime modulo period. For example, period 10 and elapsed 23
            // give (23 - 2*10)/10 = 0.3, a 30% chance. A period of zero divides by zero.
            return RandomChance01((elapsedTime - (int)(elapsedTime / period) * period) / period);
        }

        /// <summary>        
        /// This function returns a random float value between fBegin and fEnd,
        /// based on a gaussian distribution. The algorithm works by repeatedly 
        /// sampling 3 random values and averaging them together. This sampling 
        /// process creates a gaussian distribution, around the mean of fBegin and fENd
        /// <returns>A random float based on gaussian distribution with mean of fBegin and fEnd</returns>
        /// </summary>
        public static float RandomFloatGaussianDistribution(float fBegin, float fEnd)
        {
            float val1, val2, val3;

            val1 = (float)RandomGen.NextDouble();
            val2 = (float)RandomGen.NextDouble();
            val3 = (float)RandomGen.NextDouble();
            // Averaging three uniform samples bunches results toward the midpoint, and the result
            // stays inside [fBegin, fEnd). For example, 0..9 averages three draws and centres on
            // 4.5.
            return fBegin + ((fEnd - fBegin) * ((1.0f / 3.0f) * (val1 + val2 + val3)));
        }

        /// <summary>        
        /// This function returns a random float value around a mean value, 
        /// based on a gaussian distribution. The skew value specifies how much above
        /// and below the mean the distribution should be created. 
        /// The algorithm works by repeatedly sampling 3 random values and averaging them together. 
        /// This sampling process creates a gaussian distribution
        /// <returns>A random float based on gaussian distribution with mean of mean</returns>
        /// </summary>
        public static float RandomFloatGaussianDistributionWithSkew(float mean, float skew)
        {
            // Skew is a fraction of the mean. For example, mean 10 and skew 0.2 give a range of
            // 8..12. With a negative mean, fBegin ends up above fEnd.
            float fBegin = mean * (1 - skew);
            float fEnd = mean * (1 + skew);
            return RandomFloatGaussianDistribution(fBegin, fEnd);
        }

        /// <summary>
        /// This function returns a <see cref="Int32"/> between min and max concerning they are a multiple of the given base multiple (i.e. both must be equally divisable by base multiple)
        /// </summary>
        public static int GetIntMultiple(int min, int max, int baseMultiple)
        {
            // min / baseMultiple is integer division, so it truncates before Ceiling or Floor run.
            // This is why both bounds must already be multiples of baseMultiple.
            double minMultiple = Math.Ceiling((double)(min / baseMultiple));
            double maxMultiple = Math.Floor((double)(max / baseMultiple));
            // GetInt is inclusive, so maxMultiple can be returned. For example, 10..30 with base
            // 10 gives 10, 20 or 30.
            return (GetInt((int)minMultiple, (int)maxMultiple) * baseMultiple);
        }

        /// <summary>
        /// Pass in a 32-bit bitfield which may have any set of bits turned on in it... and this function
        /// will pull one of the 32-bits out randomly for you and return it
        /// </summary>
        public static uint SelectOneRandomBit(uint bitfield)
        {
            int numBitsOn = MathUtils.CountBits(bitfield);
            // With zero or one bit set, the input already is the answer and is returned unchanged.
            if (numBitsOn > 1)
            {
                uint bits = bitfield;

                // Clears a random number (0 to count-1) of the lowest set bits and then isolates
                // the next one. For example, with bits 0b1011 and n = 1, bit 0 is cleared and
                // 0b0010 is returned.
                for (int n = GetInt(numBitsOn - 1); n > 0; n--)
                    bits = MathUtils.TurnOffLowestBit(bits);

                bitfield = MathUtils.IsolateLowestBit(bits);
            }

            return bitfield;
        }

        public static Vector3 GetRandomDirXZ()
        {
            // The angle is uniform over a full turn, so the result is a unit vector in the ground
            // plane with Y = 0.
            float theta = GetFloat(0, (float)(2 * Math.PI));
            return new Vector3((float)Math.Cos(theta), 0, (float)Math.Sin(theta));
        }

        /// <summary>
        /// Pass in a list, and get a random object from the list.
        /// </summary>
        public static E GetRandomObjectFromList<E>(List<E> randomList, Random r)
        {
            if (randomList.Count == 0)
            {
                throw new ArgumentException("The list is empty.");
            }
            else if (randomList.Count == 1)
            {
                return randomList[0];
            }
            else
            {
                // Random.Next has an exclusive upper bound, so Count is correct here. The GetInt
                // overloads below use Count - 1 because GetInt is inclusive.
                int choice = r.Next(0, randomList.Count);
                return randomList[choice];
            }
        }

        /// <summary>
        /// Pass in a list, and get a random object from the list.
        /// </summary>
        public static E GetRandomObjectFromList<E>(List<E> randomList)
        {

            if (randomList.Count == 0)
            {
                throw new ArgumentException("The list is empty.");
            }
            else if (randomList.Count == 1)
            {
                return randomList[0];
            }
            else
            {
                int choice = GetInt(0, (randomList.Count - 1));
                return randomList[choice];
            }
        }

        /// <summary>
        /// Pass in a list, and get a random object from the list.
        /// </summary>
        public static E GetRandomObjectFromList<E>(IList<E> randomList)
        {

            if (randomList.Count == 0)
            {
                throw new ArgumentException("The list is empty.");
            }
            else if (randomList.Count == 1)
            {
                return randomList[0];
            }
            else
            {
                int choice = GetInt(0, (randomList.Count - 1));
                return randomList[choice];
            }
        }

        /// <summary>
        /// Pass in a list of E, and we return a random element from the list
        /// </summary>
        /// <typeparam name="E">Any object instance to randomize</typeparam>
        /// <param name="randomList">List of items to select randomly from</param>
        /// <returns>A randomly selected member of the list</returns>
        public static E GetRandomObjectFromList<E>(params E[] randomList)
        {

            if (randomList.Length == 0)
            {
                throw new ArgumentException("The list is empty.");
            }
            else if (randomList.Length == 1)
            {
                return randomList[0];
            }
            else
            {
                int choice = GetInt(0, (randomList.Length - 1));
                return randomList[choice];
            }
        }

        /// <summary>
        /// Pass in a List of objectList, and we randomize them so they're mixed up.
        /// </summary>
        /// <typeparam name="T">Any object instance to randomize</typeparam>
        /// <param name="objectList">List of items to randomize</param>
        public static void RandomizeListOfObjects<T>(List<T> objectList, Random rnd)
        {
            if (objectList == null)
            {
                throw new ArgumentException("List cannot be null.");
            }
            else
            {
                int listLength = objectList.Count;
                if (listLength > 1)
                {
                    // Fisher-Yates shuffle: each position i swaps with a uniformly chosen j in
                    // 0..i.
                    for (int i = 1; i < listLength; i++)
                    {
                        int j = 0;
                        if (rnd == null)
                        {
                            // GetInt is inclusive, so j can equal i.
                            j = GetInt(0, i);
                        }
                        else
                        {
                            // Random.Next(i + 1) excludes i + 1, so j can equal i. This gives the
                            // same distribution as the GetInt path above.
                            j = rnd.Next(i + 1);
                        }

                        if (j != i)
                        {
                            // OK, we must do the swap
                            T temp = objectList[j];
                            objectList[j] = objectList[i];
                            objectList[i] = temp;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pass in a List of objectList, and we randomize them so they're mixed up.
        /// </summary>
        /// <typeparam name="T">Any object instance to randomize</typeparam>
        /// <param name="objectList">List of items to randomize</param>
        public static void RandomizeListOfObjects<T>(List<T> objectList)
        {
            RandomizeListOfObjects<T>(objectList, null);
        }

        /// <summary>
        /// Pass in a random list, and get a random string from the list.
        /// </summary>
        public static string GetRandomStringFromList(params string[] randomList)
        {
            if (randomList.Length == 0)
            {
                throw new ArgumentException("The list is empty.");
            }
            else if (randomList.Length == 1)
            {
                return randomList[0];
            }
            else
            {
                int choice = GetInt(0, (randomList.Length - 1));
                return randomList[choice];
            }
        }

        public static IWeightable GetWeightedRandomObjectFromList(IWeightable[] randomList)
        {
            if (randomList.Length == 0)
            {
                throw new ArgumentException("The list is empty.");
            }
            else if (randomList.Length == 1)
            {
                return randomList[0];
            }
            else
            {
                float weightSum = 0;
                foreach (IWeightable o in randomList)
                {
                    weightSum += o.Weight;
                }

                // The roll lies in [0, weightSum). Cumulative weights are compared with <=, so an
                // item with zero weight is picked only when the roll lands exactly on its
                // boundary.
                float choice = GetFloat(weightSum);

                float weight = 0;
                foreach (IWeightable o in randomList)
                {
                    weight += o.Weight;
                    if (choice <= weight)
                    {
                        return o;
                    }
                }

            }

            // Put something here to avoid compiler warnings
            return randomList[0];
        }

        public static T GetWeightedRandomObjectFromList<T>(List<T> randomList) where T : IWeightable
        {
            if (randomList.Count == 0)
            {
                throw new ArgumentException("The list is empty.");
            }
            else if (randomList.Count == 1)
            {
                return randomList[0];
            }
            else
            {
                float weightSum = 0;
                foreach (T o in randomList)
                {
                    weightSum += o.Weight;
                }

                float choice = GetFloat(weightSum);

                float weight = 0;
                foreach (T o in randomList)
                {
                    weight += o.Weight;
                    if (choice <= weight)
                    {
                        return o;
                    }
                }

            }

            // Put something here to avoid compiler warnings
            return randomList[0];
        }
        
        /// <summary>
        /// This function does the same thing as GetWeightedRandomObjectFromList, but returns the index that was selected instead of the object that was at it.
        /// </summary>        
        public static int GetWeightedIndex(float[] randomList)
        {
            if (randomList.Length == 0)
            {
                throw new ArgumentException("The list is empty.");
            }
            else if (randomList.Length == 1)
            {
                return 0;
            }
            else
            {
                float weightSum = 0;
                foreach (float w in randomList)
                {
                    weightSum += (float)w;
                }

                // For example, weights {1, 3} sum to 4. A roll of 0.5 returns index 0, and a roll
                // of 2.0 passes 1 and stops at the cumulative 4, returning index 1.
                float choice = GetFloat(weightSum);

                float weight = 0;
                int index = 0;
                foreach (float w in randomList)
                {
                    weight += (float)w;
                    if (choice <= weight)
                    {
                        return index;
                    }
                    index++;
                }

            }

            // Put something here to avoid compiler warnings
            return 0;
        }

        public static int GetWeightedIndex(float[] randomList, Random random)
        {
            if (randomList.Length == 0)
            {
                throw new ArgumentException("The list is empty.");
            }
            else if (randomList.Length == 1)
            {
                return 0;
            }
            else
            {
                float weightSum = 0;
                foreach (float w in randomList)
                {
                    weightSum += (float)w;
                }

                float choice = (float)(random.NextDouble() * weightSum);

                float weight = 0;
                int index = 0;
                foreach (float w in randomList)
                {
                    weight += (float)w;
                    if (choice <= weight)
                    {
                        return index;
                    }
                    index++;
                }

            }

            // Put something here to avoid compiler warnings
            return 0;
        }

        public static int GetWeightedIndex(List<float> randomList, Random random)
        {
            if (randomList.Count == 0)
            {
                throw new ArgumentException("The list is empty.");
            }
            else if (randomList.Count == 1)
            {
                return 0;
            }
            else
            {
                float weightSum = 0;
                foreach (float w in randomList)
                {
                    weightSum += (float)w;
                }

                float choice = (float)(random.NextDouble() * weightSum);

                float weight = 0;
                int index = 0;
                foreach (float w in randomList)
                {
                    weight += (float)w;
                    if (choice <= weight)
                    {
                        return index;
                    }
                    index++;
                }

            }

            // Put something here to avoid compiler warnings
            return 0;
        }

        public static int GetWeightedIndex(List<float> randomList)
        {
            if (randomList.Count == 0)
            {
                throw new ArgumentException("The list is empty.");
            }
            else if (randomList.Count == 1)
            {
                return 0;
            }
            else
            {
                float weightSum = 0;
                foreach (float w in randomList)
                {
                    weightSum += (float)w;
                }

                // GetDouble(1.0) is a value in [0, 1), scaled by the total, which matches the
                // other overloads.
                float choice = (float)(GetDouble(1.0) * weightSum);

                float weight = 0;
                int index = 0;
                foreach (float w in randomList)
                {
                    weight += (float)w;
                    if (choice <= weight)
                    {
                        return index;
                    }
                    index++;
                }

            }

            // Put something here to avoid compiler warnings
            return 0;
        }

        /// <summary>
        /// Given a list of potential weights and a temperature value, exponentiates the weights
        /// (each weight becomes e raised to weight * scale / temperature, with the exponent clamped). 
        /// Temps that are close to 0 will return weights that lean towards highly selecting the highest value 
        /// and temps further from 0 will trend more towards a uniform distribution.
        /// </summary>
        /// <param name="weights">The array of weights.</param>
        /// <param name="temperature">Temperature. Values near 0 sharpen the weights, larger values flatten them.</param>
        /// <param name="scale">Scale adjusts the range of weights given the same temperature.</param>
        public static void ExponentiateWeights(float[] weights, float temperature, float scale)
        {
            double exponent;

            if (temperature != 0)
            {
                // Temperature near zero makes the exponent large, which sharpens the weights. A
                // zero temperature is treated as an extreme sharpening instead of a divide by
                // zero.
                exponent = scale / temperature;
            }
            else
            {
                exponent = float.MaxValue;
            }

            for (int i = 0, count = weights.Length; i < count; i++)
            {
                float w = weights[i];

                // Clamp x to keep the exponent in range
                double x = w * exponent;
                // Clamping x to ±63 keeps Exp within float range. e^63 is about 2.3e27, so the
                // result never becomes infinity, and zero or negative weights still map to
                // positive values.
                if (x > 63.0)
                {
                    x = 63.0;
                }
                else if (x < -63.0)
                {
                    x = -63.0;
                }

                weights[i] = (float)Math.Exp(x);
            }
        }

        public static ResultType GetWeightedRandomObjectFromList<ResultType>(List<float> chances, List<ResultType> results)
        {
            float chosenWeight;
            return GetWeightedRandomObjectFromList<ResultType>(chances.ToArray(), results.ToArray(), out chosenWeight);
        }

        public static ResultType GetWeightedRandomObjectFromList<ResultType>(List<float> chances, List<ResultType> results, out float chosenWeight)
        {
            return GetWeightedRandomObjectFromList<ResultType>(chances.ToArray(), results.ToArray(), out chosenWeight);
        }

        public static ResultType GetWeightedRandomObjectFromList<ResultType>(float[] chances, ResultType[] results)
        {
            float chosenWeight;
            return GetWeightedRandomObjectFromList<ResultType>(chances, results, out chosenWeight);
        }

        public static ResultType GetWeightedRandomObjectFromList<ResultType>(float[] chances, ResultType[] results, out float chosenWeight)
        {
            int length = chances.Length;
            if (length != results.Length)
            {
                throw new ArgumentException("The lists are unequal in length.");
            }
            else if (length == 0)
            {
                throw new ArgumentException("The list is empty.");
            }
            else if (length == 1)
            {
                // With a single result no roll is made, and chosenWeight is reported as 0 rather
                // than chances[0].
                chosenWeight = 0;
                return results[0];
            }
            else
            {
                float totalWeight = 0;
                for (int i=0; i < length; ++i)
                {
                    totalWeight += chances[i];
                }

                float choice = GetFloat((float)totalWeight);

                float currentWeight = 0;
                for (int i = 0; i < length; ++i)
                {
                    currentWeight += chances[i];
                    if (choice <= currentWeight)
                    {
                        chosenWeight = chances[i];
                        return results[i];
                    }
                }
            }
            chosenWeight = chances[0];
            // Put something here to avoid compiler warnings
            return results[0];
        }

        internal static ResultType GetWeightedRandomObjectFromList<ResultType>(List<int> chances, List<ResultType> results, out int chosenWeight)
        {
            return GetWeightedRandomObjectFromList<ResultType>(chances.ToArray(), results.ToArray(), out chosenWeight);
        }

        internal static ResultType GetWeightedRandomObjectFromList<ResultType>(int[] chances, ResultType[] results, out int chosenWeight)
        {
            int length = chances.Length;
            if (length != results.Length)
            {
                throw new ArgumentException("The arrays are unequal in length.");
            }
            else if (length == 0)
            {
                throw new ArgumentException("The array is empty.");
            }
            else if (length == 1)
            {
                chosenWeight = 0;
                return results[0];
            }
            else
            {
                int totalWeight = 0;
                for (int i = 0; i < length; ++i)
                {
                    totalWeight += chances[i];
                }

                // Integer weights roll 1..total inclusive. For example, chances {2, 3} give a roll
                // of 1 or 2 for item 0 and 3 to 5 for item 1, exactly proportional. Zero-weight
                // items are never chosen.
                int choice = GetInt(1, totalWeight);

                int currentWeight = 0;
                for (int i = 0; i < length; ++i)
                {
                    currentWeight += chances[i];
                    if (choice <= currentWeight)
                    {
                        chosenWeight = chances[i];
                        return results[i];
                    }
                }
            }
            chosenWeight = chances[0];
            // Put something here to avoid compiler warnings
            return results[0];
        }

        internal static ResultType GetRandomObjectFromDictionary<KeyType, ResultType>(Dictionary<KeyType, ResultType> dictionary)
        {
            int length = dictionary.Count;
            if (length == 0)
            {
                throw new ArgumentException("The dictionary is empty.");
            }
            // Picks a position in the dictionary's enumeration order and walks to it. This costs
            // O(n) but needs no index access.
            int chosenIndex = GetInt(0, length - 1);
            int currentIndex = 0;
            
            foreach (ResultType r in dictionary.Values)
            {
                if (currentIndex == chosenIndex)
                {
                    // Found the chosen result!
                    return r;
                }
                ++currentIndex;
            }
            throw new Exception("GetRandomObjectFromDictionary internal error - did not find chosen index of " + chosenIndex + " in dictionary of length " + dictionary.Count);
        }

        public static Guid GetRandomGuid()
        {
            byte[] buf = new byte[0x10];
            for (int i = 0; i < 16; i++)
            {
                // GetByte with 255 is inclusive, so every byte value can appear. The result is not
                // a standards-formatted version-4 Guid.
                buf[i] = GetByte(byte.MaxValue);
            }
            return new Guid(buf);
        }

        internal static KeyValuePair<KeyType, ResultType> GetRandomKeyValuePairFromPairedListDictionary<KeyType, ResultType>(PairedListDictionary<KeyType, ResultType> dictionary)
        {
            int length = dictionary.Count;
            if (length == 0)
            {
                throw new ArgumentException("The dictionary is empty.");
            }
            int chosenIndex = GetInt(0, length - 1);
            int currentIndex = 0;

            foreach (KeyType k in dictionary.Keys)
            {
                if (currentIndex == chosenIndex)
                {
                    // Found the chosen result!
                    return new KeyValuePair<KeyType, ResultType>(k, dictionary[k]);
                }
                ++currentIndex;
            }
            throw new Exception("GetRandomKeyValuePairFromPairedListDictionary internal error - did not find chosen index of " + chosenIndex + " in dictionary of length " + dictionary.Count);
        }
    }
}
