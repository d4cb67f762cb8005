using System;

namespace TaldaRio
{
    /// <summary>
    /// The result of comparing two values, chained into a sort order: a | b compares by b where a ties,
    /// ~a reverses a.
    /// </summary>
    public struct Comparison
    {
        public int Ord { get; private set; }

        private Comparison(int ord) : this()
        {
            Ord = Math.Sign(ord);
        }

        public static Comparison Of<T>(T a, T b) where T : IComparable<T>
        {
            return new Comparison(a.CompareTo(b));
        }

        public static Comparison operator ~(Comparison comparison)
        {
            return new Comparison(-comparison.Ord);
        }

        public static Comparison operator |(Comparison first, Comparison then)
        {
            return first.Ord != 0 ? first : then;
        }
    }
}
