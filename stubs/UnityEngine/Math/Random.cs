// Stands in for the engine's UnityEngine.Random (one shared generator, reseeded through seed/InitState).
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static readonly object sync = new object();
        private static int currentSeed = Environment.TickCount;
        private static System.Random generator = new System.Random(currentSeed);

        public static int seed
        {
            get { return currentSeed; }
            set { InitState(value); }
        }

        public static void InitState(int seed)
        {
            lock (sync)
            {
                currentSeed = seed;
                generator = new System.Random(seed);
            }
        }

        // A number from 0 to 1, both included.
        public static float value
        {
            get
            {
                lock (sync) return (float)(generator.Next(0x1000000 + 1) / (double)0x1000000);
            }
        }

        // min included, max excluded; min when they are equal; with max below min, from above max up to min.
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            lock (sync)
            {
                if (min < max) return generator.Next(min, max);
                return max + 1 + generator.Next(min - max);
            }
        }

        // Both ends included.
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }
    }
}
