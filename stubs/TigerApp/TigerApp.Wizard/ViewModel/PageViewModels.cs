// Stand-in for the maker's TigerApp.Wizard library (not available): the wizard's page view models, each
// with a View showing its properties.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TigerApp.ShellService.MVVM;

namespace TigerApp.Wizard.ViewModel
{
    /// <summary>
    /// A wizard page. View is built on first use and bound to this view model.
    /// </summary>
    public abstract class PageViewModel : ObservableObj
    {
        private UserControl _view;

        public UserControl View
        {
            get { return _view ?? (_view = CreateView()); }
        }

        protected abstract UserControl CreateView();

        /// <summary>
        /// The parts stacked from the top, the last one taking the rest of the page.
        /// </summary>
        protected UserControl Page(bool hasFont, params FrameworkElement[] parts)
        {
            var panel = new DockPanel();
            foreach (var part in parts)
            {
                DockPanel.SetDock(part, Dock.Top);
                panel.Children.Add(part);
            }
            var view = new UserControl { DataContext = this, Content = panel };
            if (hasFont)
            {
                view.SetBinding(Control.FontFamilyProperty, "FontFamily");
            }
            return view;
        }

        protected static Image Picture(string path, double height)
        {
            var image = new Image { Height = height, Margin = new Thickness(4) };
            image.SetBinding(Image.SourceProperty, path);
            return image;
        }

        protected static TextBlock Text(string path, double fontSize)
        {
            var text = new TextBlock { FontSize = fontSize, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center, Margin = new Thickness(4) };
            text.SetBinding(TextBlock.TextProperty, path);
            return text;
        }

        protected static ContentControl Host(string path)
        {
            var host = new ContentControl { Margin = new Thickness(4) };
            host.SetBinding(ContentControl.ContentProperty, path);
            return host;
        }
    }

    /// <summary>
    /// The language page: logo, title and the program's language list.
    /// </summary>
    public class LanguageViewModel : PageViewModel
    {
        private string _appTitle, _logoPath;
        private object _controlContent;

        public string AppTitle { get { return _appTitle; } set { Set(ref _appTitle, value); } }
        public string LogoPath { get { return _logoPath; } set { Set(ref _logoPath, value); } }
        public object ControlContent { get { return _controlContent; } set { Set(ref _controlContent, value); } }

        protected override UserControl CreateView()
        {
            return Page(false, Picture("LogoPath", 96), Text("AppTitle", 26), Host("ControlContent"));
        }
    }

    /// <summary>
    /// The welcome and done pages: texts, an optional control and a footer.
    /// </summary>
    public class WelcomeViewModel : PageViewModel
    {
        private string _appTitle, _logoPath, _header, _description, _footerLogoPath, _footer;
        private FontFamily _fontFamily;
        private UserControl _controlContent;

        public string AppTitle { get { return _appTitle; } set { Set(ref _appTitle, value); } }
        public string LogoPath { get { return _logoPath; } set { Set(ref _logoPath, value); } }
        public string Header { get { return _header; } set { Set(ref _header, value); } }
        public string Description { get { return _description; } set { Set(ref _description, value); } }
        public string FooterLogoPath { get { return _footerLogoPath; } set { Set(ref _footerLogoPath, value); } }
        public string Footer { get { return _footer; } set { Set(ref _footer, value); } }
        public FontFamily FontFamily { get { return _fontFamily; } set { Set(ref _fontFamily, value); } }
        public UserControl ControlContent { get { return _controlContent; } set { Set(ref _controlContent, value); } }

        protected override UserControl CreateView()
        {
            return Page(true, Picture("LogoPath", 96), Text("AppTitle", 26), Text("Header", 20), Text("Description", 14),
                Host("ControlContent"), Picture("FooterLogoPath", 48), Text("Footer", 12));
        }
    }

    /// <summary>
    /// The instructions page: title, picture and a bulleted list.
    /// </summary>
    public class InstructionViewModel : PageViewModel
    {
        private string _logo, _title, _deviceImage;
        private FontFamily _fontFamily;
        private List<string> _instructions;

        public string Logo { get { return _logo; } set { Set(ref _logo, value); } }
        public string Title { get { return _title; } set { Set(ref _title, value); } }
        public string DeviceImage { get { return _deviceImage; } set { Set(ref _deviceImage, value); } }
        public FontFamily FontFamily { get { return _fontFamily; } set { Set(ref _fontFamily, value); } }
        public List<string> Instructions { get { return _instructions; } set { Set(ref _instructions, value); } }

        protected override UserControl CreateView()
        {
            var list = new ItemsControl { ItemStringFormat = "\u2022 {0}", FontSize = 14, Margin = new Thickness(40, 10, 40, 10) };
            list.SetBinding(ItemsControl.ItemsSourceProperty, "Instructions");
            return Page(true, Picture("Logo", 48), Text("Title", 20), Picture("DeviceImage", 180), list);
        }
    }

    /// <summary>
    /// A device or service page around the program's own control. OnClosed is raised when the page
    /// leaves the wizard, so the program can release that control.
    /// </summary>
    public class DeviceControlViewModel : PageViewModel
    {
        private string _logo, _title, _deviceImage;
        private FontFamily _fontFamily;
        private object _deviceContent;

        public event EventHandler OnClosed;

        public string Logo { get { return _logo; } set { Set(ref _logo, value); } }
        public string Title { get { return _title; } set { Set(ref _title, value); } }
        public string DeviceImage { get { return _deviceImage; } set { Set(ref _deviceImage, value); } }
        public FontFamily FontFamily { get { return _fontFamily; } set { Set(ref _fontFamily, value); } }
        public object DeviceContent { get { return _deviceContent; } set { Set(ref _deviceContent, value); } }

        protected override UserControl CreateView()
        {
            var view = Page(true, Picture("Logo", 48), Text("Title", 20), Picture("DeviceImage", 64), Host("DeviceContent"));
            view.Unloaded += (s, e) =>
            {
                if (OnClosed != null)
                {
                    OnClosed(this, EventArgs.Empty);
                }
            };
            return view;
        }
    }
}
