/*
 * Binding source for a two-button dialog: MainWindow.ShowGenericDialogue creates one per dialog,
 * hands over the confirmation and cancellation commands at construction, then sets the header,
 * message and button captions. Each text setter raises a change notification, so the bound
 * controls update even though the view model is attached before the texts are set.
 */
using MahApps.Metro.Controls.Dialogs;
using RainforestExcavator.UI.Helpers;
using System.Windows.Input;

namespace RainforestExcavator.UI.ViewModels
{
    public class GenericDialogueViewModel : ViewModelBase
    {
        private string header;
        private string message;
        private string confirmationBtnContent;
        private string cancellationBtnContent;
        public ICommand ConfirmationCommand { get; set; }
        public ICommand CancellationCommand { get; set; }

        /// <summary>
        /// The commands come from the caller, so what each button does is decided by whoever opens
        /// the dialog; this class adds no behaviour of its own.
        /// </summary>
        public GenericDialogueViewModel(CustomCommand confirmation, CustomCommand cancellation)
        {
            LoadCommand(confirmation, cancellation);
        }

        private void LoadCommand(CustomCommand confirmation, CustomCommand cancellation)
        {
            ConfirmationCommand = confirmation;
            CancellationCommand = cancellation;
        }

        public string Header
        {
            get
            {
                return header;
            }
            set
            {
                header = value;
                RaisePropertyChanged(nameof(Header));
            }
        }
        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                message = value;
                RaisePropertyChanged(nameof(Message));
            }
        }
        /// <summary>
        /// Caption text for the buttons, separate from the commands they trigger.
        /// </summary>
        public string ConfirmationBtnContent
        {
            get
            {
                return confirmationBtnContent;
            }
            set
            {
                confirmationBtnContent = value;
                RaisePropertyChanged(nameof(ConfirmationBtnContent));
            }
        }
        public string CancellationBtnContent
        {
            get
            {
                return cancellationBtnContent;
            }
            set
            {
                cancellationBtnContent = value;
                RaisePropertyChanged(nameof(CancellationBtnContent));
            }
        }


    }
}
