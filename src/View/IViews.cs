/*
 * Declares the contracts views are exported under through MEF, as DeviceView and ShellView show.
 * Most only name a view; the barcode test view adds a focus call, the message view exposes its
 * three buttons, and the last four extend IBaseView rather than IView.
 */
using System.Windows.Controls;
using TigerApp.ShellService.MVVM;

namespace NIDV.View
{
    public interface IShellView : IView
    {
    }

    public interface IAboutView : IView
    {
    }

    public interface ILanguageSelectionView : IView
    {
    }

    public interface IWizardLanSelView : IView
    {
    }

    public interface IDeviceConfigStatusView : IView
    {
    }

    public interface IServiceView : IView
    {
    }

    public interface ITestMrzView : IView
    {
    }

    public interface ITestSmartCardView : IView
    {
    }

    public interface ITestBarcodeView : IView
    {
        void FocusUI();
    }

    public interface IMessageView : IView
    {
        Button YesButton { get; }
        Button NoButton { get; }
        Button CloseButton { get; }
    }

    public interface IChipDataView : IBaseView
    {
    }

    public interface IBarcodeDataView : IBaseView
    {
    }

    public interface IMRZDataView : IBaseView
    {
    }

    public interface IDeviceView : IBaseView
    {
    }
}
