/*
 * Shuffles a list in place with a Fisher–Yates pass, using the calling thread's Random.
 */
namespace ListShuffling 
{
    internal static class ListExtensions 
    {
        public static void Shuffle<T>(this System.Collections.Generic.IList<T> list)
        {
            int n = list.Count;
            while (n > 1)
            {
                n--;
                // Next(n + 1) can return n itself, so an element may stay where it is.
                int k = CaldaBex.ThreadSafeRandom.ThisThreadsRandom.Next(n + 1);
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }
    }
}
