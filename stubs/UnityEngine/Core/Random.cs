// Stand-in for the engine's Random: whole numbers from System.Random.
namespace UnityEngine
{
    public static partial class Random
    {
        static readonly System.Random random = new System.Random();

        /// <summary>From min (included) to max (excluded).</summary>
        public static int Range(int min, int max) { return random.Next(min, max); }
    }
}
