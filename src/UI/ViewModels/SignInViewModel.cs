/*
 * Backs the sign-in dialog, showing the tokens and connection state held by Session and letting
 * the user clear or replace the Rainforest and VSTS tokens. Signing in checks both tokens before
 * the VSTS token is stored. On success it hides the main window's custom dialog, broadcasts a
 * LoginSuccessful message, and copies security group and admin status from Session into other view
 * models. Signing out disconnects VSTS and shows that dialog again; cancelling shuts the
 * application down.
 */
namespace RainforestExcavator.UI.ViewModels
{
    using MahApps.Metro.Controls.Dialogs;
    using RainforestExcavator.Services.TFS;
    using RainforestExcavator.UI.Helpers;
    using RainforestExcavator.UI.Messenger;
    using System.Windows;
    using System.Windows.Input;
    using Microsoft.TeamFoundation.Common;

    public class SignInViewModel : ViewModelBase
    {
        /// <summary>
        /// Private auto-properties backing the public token and validity properties below.
        /// </summary>
        private string vstsToken { get; set; }

        private bool validVSTSToken { get; set; }

        private string rfToken { get; set; }

        private bool validRFToken { get; set; }

        public ICommand SignInCommand { get; set; }

        public ICommand SignOutCommand { get; set; }

        public ICommand CancelCommand { get; set; }

        public ICommand ClearVSTSTokenCommand { get; set; }

        public ICommand ClearRFTokenCommand { get; set; }

        /// <summary>
        /// Commands are created first, then the validity flags and both tokens are loaded from
        /// Session, so the dialog opens showing the current state.
        /// </summary>
        public SignInViewModel()
        {
            this.LoadCommand();
            ValidRFToken = Session.CheckRFConnectivity();
            ValidVSTSToken = Session.IsVSTSConnected();
            RFToken = Session.GetRFClientToken();
            VSTSToken = Session.GetVSTSAcessToken();
        }

        private void LoadCommand()
        {
            this.SignInCommand = new CustomCommand(this.SignIn);
            this.SignOutCommand = new CustomCommand(this.Disconnect, this.canDisconnect);
            this.CancelCommand = new CustomCommand(this.cancelSignIn);
            this.ClearVSTSTokenCommand = new CustomCommand(this.ClearVSTSToken, this.canClearVSTSToken);
            this.ClearRFTokenCommand = new CustomCommand(this.ClearRFToken, this.canClearRFToken);
        }

        private void ClearRFToken(object obj)
        {
            this.RFToken = "";
        }

        /// <summary>
        /// Each clear button is enabled only while its token is non-empty; IsNullOrEmpty also
        /// treats null as empty.
        /// </summary>
        private bool canClearRFToken(object obj)
        {
            return !this.RFToken.IsNullOrEmpty();
        }

        private bool canClearVSTSToken(object obj)
        {
            return !this.VSTSToken.IsNullOrEmpty();
        }


        private void ClearVSTSToken(object obj)
        {
            this.VSTSToken = "";
        }

        /// <summary>
        /// Cancelling sign-in ends the whole application, not just the dialog.
        /// </summary>
        private void cancelSignIn(object obj)
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Sign-out is always allowed.
        /// </summary>
        private bool canDisconnect(object obj)
        {
            return true;
        }

        private void Disconnect(object obj)
        {
            Session.VSTSDisconnect();
            // Shows the same custom dialog that a successful SignIn hides.
            ViewModelLocator.MainWindowViewModel.MainWindow.ShowMetroDialogAsync(ViewModelLocator.MainWindowViewModel.MainWindow._customDialog);
        }

        /// <summary>
        /// async void command handler: a validation failure is shown as a dialog and ends the
        /// method.
        /// </summary>
        private async void SignIn(object obj)
        {
            // The entered Rainforest token goes into Session before the connectivity check, so the
            // check tests the new token, and the token stays in Session even when sign-in fails.
            Session.ReplaceRFToken(RFToken);
            // The || short-circuits, so VSTSConnect is not attempted when Rainforest is
            // unreachable.
            if (!Session.CheckRFConnectivity() || !Session.VSTSConnect(VSTSToken))
            {
                await DialogManager.ShowMessageAsync(ViewModelLocator.MainWindowViewModel.MainWindow, "Incorrect Tokens", "Please provide valid token(s).");
                return;
            }
            // The VSTS token is stored only after both checks pass.
            Session.ReplaceVSTSToken(VSTSToken);
            await ViewModelLocator.MainWindowViewModel.MainWindow.HideMetroDialogAsync(ViewModelLocator.MainWindowViewModel.MainWindow._customDialog);
            Messenger.Default.Send<string>("Success", "LoginSuccessful");
            // Enables the run panel's start command for security group members.
            ViewModelLocator.RFRunPanelViewModel.InSecurityGroup = Session.RainforestSecurityMember;
            ViewModelLocator.MainWindowViewModel.IsAdmin = Session.IsItAdmin;
            // An AdminSettingWindow is created only for admins; for others the main window's
            // existing value is left unchanged.
            if (ViewModelLocator.MainWindowViewModel.IsAdmin)
            {
                ViewModelLocator.MainWindowViewModel.MainWindow.AdminSettingsWindow = new Core.AdminSettingWindow();
            }
        }

        #region Property
        
        public string VSTSToken
        {
            get
            {
                return vstsToken;
            }
            set
            {
                vstsToken = value;
                RaisePropertyChanged(nameof(VSTSToken));
            }
        }

        public bool ValidRFToken
        {
            get
            {
                return validRFToken;
            }
            set
            {
                validRFToken = value;
                RaisePropertyChanged(nameof(ValidRFToken));
            }
        }

        public bool ValidVSTSToken
        {
            get
            {
                return validVSTSToken;
            }
            set
            {
                validVSTSToken = value;
                RaisePropertyChanged(nameof(ValidVSTSToken));
            }
        }

        public string RFToken
        {
            get
            {
                return rfToken;
            }
            set
            {
                rfToken = value;
                RaisePropertyChanged(nameof(RFToken));
            }
        }

        #endregion
    }
}
