// Stand-in for the maker's TigerApp.Utility library (not available). The program hands it no threads
// to track, so there is nothing to stop at shutdown.
namespace TigerApp.Utility.Threads
{
    public static class ThreadHandler
    {
        public static void Shutdown()
        {
        }
    }
}
