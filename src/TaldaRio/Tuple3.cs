/*
 * Holds three values set in the constructor; the setters are private and nothing else in the class
 * writes them.
 */
namespace TaldaRio
{
    public class Tuple3<T1, T2, T3>
    {
        public T1 First { get; private set; }
        public T2 Second { get; private set; }
        public T3 Third { get; private set; }

        public Tuple3(T1 first, T2 second, T3 third)
        {
            First = first;
            Second = second;
            Third = third;
        }
    }
}
