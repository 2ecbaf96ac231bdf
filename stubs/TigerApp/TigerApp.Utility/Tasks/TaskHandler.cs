// Stand-in for the maker's TigerApp.Utility library (not available). The program hands it no tasks to
// track, so there is nothing to stop at shutdown.
namespace TigerApp.Utility.Tasks
{
    public static class TaskHandler
    {
        public static void Shutdown()
        {
        }
    }
}
