// Stand-in for UnityEngine (core): Random, seedable and deterministic (System.Random underneath).
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random(0);

        public static void InitState(int seed) => rng = new System.Random(seed);

        public static float value => (float)rng.NextDouble();

        public static float Range(float min, float max) => min + (max - min) * value;

        // Max is exclusive; when max < min the result lies in (max, min].
        public static int Range(int min, int max) =>
            min < max ? rng.Next(min, max) : min == max ? min : min - rng.Next(0, min - max);

        public static Vector2 insideUnitCircle
        {
            get
            {
                float a = value * 2f * Mathf.PI, r = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r);
            }
        }
    }
}
