// Stand-in for the maker's TigerApp.ShellService library (not available): gets an exported part from the MEF
// container.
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
