using System;

namespace topMetaCore
{
    // The one random number generator of a run: seeding it once repeats the whole run
    public static class RandomNumbers
    {
        /// <summary>
        /// The generator stays unseeded until Create runs, so such runs cannot be repeated.
        /// </summary>
        private static Random random = new Random();

        public static void Create(int seed)
        {
            random = new Random(seed);
        }

        // A number in [0, 1)
        public static double NextDouble()
        {
            return random.NextDouble();
        }

        // An integer in [0, max)
        public static int NextInteger(int max)
        {
            // A max of 0 returns 0, and a negative max throws.
            return random.Next(max);
        }
    }
}
