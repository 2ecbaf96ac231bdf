// Stand-in for the maker's TigerApp.ShellService library (not available): sends a button's click to a
// command together with the button's parameter, as the language views use it.
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace TigerApp.ShellService.Commands
{
    public class EventToCommandArgs
    {
        public object CommandParameter { get; set; }
    }

    public static class EventToCommand
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached(
            "Command", typeof(ICommand), typeof(EventToCommand), new PropertyMetadata(null, OnCommandChanged));

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.RegisterAttached(
            "CommandParameter", typeof(object), typeof(EventToCommand), new PropertyMetadata(null));

        public static ICommand GetCommand(DependencyObject element)
        {
            return (ICommand)element.GetValue(CommandProperty);
        }

        public static void SetCommand(DependencyObject element, ICommand value)
        {
            element.SetValue(CommandProperty, value);
        }

        public static object GetCommandParameter(DependencyObject element)
        {
            return element.GetValue(CommandParameterProperty);
        }

        public static void SetCommandParameter(DependencyObject element, object value)
        {
            element.SetValue(CommandParameterProperty, value);
        }

        private static void OnCommandChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            var button = element as ButtonBase;
            if (button != null)
            {
                button.Click -= OnClick;
                button.Click += OnClick;
            }
        }

        private static void OnClick(object sender, RoutedEventArgs e)
        {
            var element = (DependencyObject)sender;
            var command = GetCommand(element);
            if (command != null)
            {
                command.Execute(new EventToCommandArgs { CommandParameter = GetCommandParameter(element) });
            }
        }
    }
}
