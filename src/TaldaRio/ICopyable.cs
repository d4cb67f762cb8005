/*
 * A type that can produce a copy of itself as T.
 */
namespace TaldaRio
{
    public interface ICopyable<T>
    {
        T GenerateCopy();
    }
}
