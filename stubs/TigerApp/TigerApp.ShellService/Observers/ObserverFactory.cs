// Stand-in for the maker's TigerApp.ShellService library (not available). The program starts no
// observers through it, so shutting them down has nothing to stop.
namespace TigerApp.ShellService.Observers
{
    public static class ObserverFactory
    {
        public static void Shutdown()
        {
        }
    }
}
