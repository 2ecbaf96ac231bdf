// Stand-in for the maker's TigerApp.ShellService library (not available): the view and view model
// contracts the program's views and view models implement.
using System.ComponentModel.Composition;

namespace TigerApp.ShellService.MVVM
{
    /// <summary>
    /// Called by the view: OnRegisterCommands and OnLoad when it loads, OnClosing and
    /// OnUnRegisterCommands when it unloads or its window closes.
    /// </summary>
    public interface IViewModel
    {
        void OnLoad();
        void OnClosing();
        void OnRegisterCommands();
        void OnUnRegisterCommands();
    }

    public interface IBaseViewModel : IViewModel
    {
        void OnLoadView();
        void OnRemoveView();
    }

    public interface IView
    {
        IViewModel ViewModel { get; set; }
    }

    public interface IBaseView : IView
    {
    }

    /// <summary>
    /// The shell's service, handed to the shell view model by the container.
    /// </summary>
    public interface IShellService
    {
    }

    [Export(typeof(IShellService))]
    public class DefaultShellService : IShellService
    {
    }
}
