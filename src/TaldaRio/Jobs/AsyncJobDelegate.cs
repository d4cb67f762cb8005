/*
 * Declares a callback signature that takes no arguments and returns nothing.
 */
namespace TaldaRio.Jobs
{
    public delegate void AsyncJobDelegate();
}
