// Stand-in for the maker's TigerApp.ShellService library (not available).
using System.ComponentModel.Composition.Hosting;

namespace TigerApp.ShellService.MVVM
{
    public static class CompositeContainer
    {
        public static T GetExportedInstance<T>(this CompositionContainer container)
        {
            return container.GetExportedValue<T>();
        }
    }
}
