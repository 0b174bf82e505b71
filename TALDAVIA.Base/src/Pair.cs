namespace TALDAVIA.Base
{
    /// <summary>
    /// Two values kept together.
    /// </summary>
    public class Pair<T, U>
    {
        public T First { get; set; }
        public U Second { get; set; }

        public Pair(T first, U second)
        {
            First = first;
            Second = second;
        }
    }
}
