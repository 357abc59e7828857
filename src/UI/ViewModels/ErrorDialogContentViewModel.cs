/*
 * Backs the shared error dialog content: MainWindow.ShowErrorDialog sets Title and Content before
 * showing its dialog, and the dismiss command hides the window's current _errorDialog through the
 * main window view model.
 */
using MahApps.Metro.Controls.Dialogs;
using RainforestExcavator.UI.Helpers;
using System.Windows.Input;

namespace RainforestExcavator.UI.ViewModels
{
    public class ErrorDialogContentViewModel : ViewModelBase
    {
        private string title;
        private string content;

        public ICommand DismissCommand { get; set; }
        public ErrorDialogContentViewModel()
        {
            // Default title, kept only until a caller sets Title.
            title = "Operation Encountered ";
            LoadCommand();
        }

        private void LoadCommand()
        {
            DismissCommand = new CustomCommand(Dismiss);
        }

        private void Dismiss(object obj)
        {
            // Hides only the most recent error dialog, since ShowErrorDialog replaces _errorDialog
            // on each call; the hide is not awaited.
            ViewModelLocator.MainWindowViewModel.MainWindow.HideMetroDialogAsync(ViewModelLocator.MainWindowViewModel.MainWindow._errorDialog);
        }

        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }
        public string Content
        {
            get
            {
                return content;
            }
            set
            {
                content = value;
                RaisePropertyChanged(nameof(Content));
            }
        }

      

    }
}
