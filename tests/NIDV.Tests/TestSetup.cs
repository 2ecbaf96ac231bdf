using Microsoft.Win32;
using NIDV.Infrastructure.Globals;
using TigerApp.Localization;
using Xunit;

// Tests share the registry, the device bench variable and the program's singletons.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NIDV.Tests
{
    /// <summary>
    /// What App.InitializeApp sets up before any view model runs, and a clean registry.
    /// </summary>
    public abstract class TestBase
    {
        protected TestBase()
        {
            LocaleManager.SetLocaleAssembly("NIDV.Infrastructure.Properties.Resources", typeof(RegistryConstants).Assembly);
            LocaleManager.SetApplicationCultures(CultureNames.en_US, CultureNames.bn_BD);
            LocaleManager.SetCurrentLanguage(CultureNames.en_US);
            Registry.CurrentUser.DeleteSubKeyTree(RegistryConstants.KEY_PATH, false);
        }
    }
}
