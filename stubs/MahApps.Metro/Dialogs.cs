// Stand-in for the MahApps.Metro dialogs (not the real library): a message shows as a message box,
// a dialog's content shows in a window owned by the MetroWindow, and hiding it closes that window.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    public enum MetroDialogColorScheme
    {
        Theme,
        Accented,
        Inverted
    }

    public class MetroDialogSettings
    {
        public MetroDialogColorScheme ColorScheme { get; set; }
    }

    public class CustomDialog : ContentControl
    {
        internal Window Host;
    }

    public static class DialogManager
    {
        public static Task ShowMessageAsync(this MetroWindow window, string title, string message)
        {
            return window.Dispatcher.InvokeAsync(() => MessageBox.Show(window, message, title)).Task;
        }

        public static Task ShowMetroDialogAsync(this MetroWindow window, CustomDialog dialog)
        {
            dialog.Host = new Window
            {
                Owner = window,
                Content = dialog,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            dialog.Host.Show();
            return Task.CompletedTask;
        }

        public static Task HideMetroDialogAsync(this MetroWindow window, CustomDialog dialog)
        {
            if (dialog.Host != null)
            {
                dialog.Host.Content = null;
                dialog.Host.Close();
                dialog.Host = null;
            }
            return Task.CompletedTask;
        }
    }
}
