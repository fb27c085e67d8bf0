// A small working replacement for the maker's VideoOS.UI.Common.WPF library, which no package registry serves:
// only what the Server Configurator calls.
using System.ComponentModel;
using System.Windows;

namespace VideoOS.UI.Common.WPF.Utils.MvvmHelpers
{
    /// <summary>
    /// Attached properties of windows.
    /// </summary>
    public static class WindowProperties
    {
        /// <summary>
        /// While true, the window cancels its closing.
        /// </summary>
        public static readonly DependencyProperty CancelClosingProperty = DependencyProperty.RegisterAttached(
            "CancelClosing", typeof(bool), typeof(WindowProperties), new PropertyMetadata(false, OnCancelClosingChanged));

        public static bool GetCancelClosing(Window window) => (bool)window.GetValue(CancelClosingProperty);

        public static void SetCancelClosing(Window window, bool value) => window.SetValue(CancelClosingProperty, value);

        private static void OnCancelClosingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Window window)
            {
                window.Closing -= Window_Closing;
                window.Closing += Window_Closing;
            }
        }

        private static void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = GetCancelClosing((Window)sender);
        }
    }
}
