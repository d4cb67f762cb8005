namespace TaldaRio.Jobs
{
    /// <summary>
    /// A job run off the main thread by an AsyncJobQueue.
    /// </summary>
    public interface IAsyncJob
    {
        void Run();
    }
}
