using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Elretra.Tools.Helpers;
using Elretra.Tools.Popups;
using Prism.Commands;
using Prism.Events;
using TransferManager.Infrastructure.UiEvents;
using PCmover.Infrastructure;
using TransferManager.Vpro.Properties;

namespace TransferManager.Vpro.ViewModels
{
    /// <summary>
    /// Logon popup for the remote-management server. It reads and writes the shared static EMAdata
    /// fields, not the injected instance.
    /// </summary>
    public class EmaLogonViewModel : PopupViewModelBase
    {
        private readonly IEventAggregator eventAggregator;
        private readonly EMAdata emaData;
        private string _Username;
        private string _Password;
        private string _Server;
        private bool _LogonFailure;
        private Brush _BorderBrush;
        private string _LogonFailureMessage;



        #region Trace
        public LlTraceSource Ts { get; }
        #endregion

        #region Constructor
        public EmaLogonViewModel(IEventAggregator eventAggregator, LlTraceSource ts)
        {
            this.eventAggregator = eventAggregator;
            Ts = ts;

            LogonFailure = false;
            this.PopupData.Animation = PopupAnimation.Scroll;
            this.PopupData.IsBlackout = true;
            this.PopupData.UseOverlay = true;

            // The popup opens as soon as the view model is built; OK with a password or Cancel
            // closes it.
            this.PopupData.IsOpen = true;

            this.OnLoginOK = new DelegateCommand<PasswordBox>(this.OnLoginOKCommand, this.CanOnLoginOKCommand);
            this.OnLoginCancel = new DelegateCommand(this.OnLoginCancelCommand);

            LogonFailure = false;
            BorderBrush = Brushes.Silver;
            // Fields come from the last attempt, so a retry after a failed login is filled in and
            // shows the failure message.
            Server = EMAdata.server;
            Username = EMAdata.username;
            Password = EMAdata.password;
            LogonFailure = EMAdata.loginFailed;
            if (LogonFailure)
            {
                LogonFailureMessage = Resources.LoginFailed;
            }



        }
        #endregion

        #region Properties

        public string Username
        {
            get => this._Username;
            set => this.SetProperty(ref this._Username, value);
        }

        public string Password
        {
            get => this._Password;
            private set => this.SetProperty(ref this._Password, value);
        }

        public string Server
        {
            get => this._Server;
            set => this.SetProperty(ref this._Server, value);
        }

        public bool LogonFailure
        {
            get => this._LogonFailure;
            private set => this.SetProperty(ref this._LogonFailure, value);
        }

        public Brush BorderBrush
        {
            get => this._BorderBrush;
            private set => this.SetProperty(ref this._BorderBrush, value);
        }

        public string LogonFailureMessage
        {
            get => this._LogonFailureMessage;
            private set => this.SetProperty(ref this._LogonFailureMessage, value);
        }

        #endregion

        #region Logon Execution

        public DelegateCommand<PasswordBox> OnLoginOK { get; private set; }

        private bool CanOnLoginOKCommand(PasswordBox passwordBox)
        {
            return true;
        }


        /// <summary>
        /// The password is read from the PasswordBox passed as the command parameter, because
        /// PasswordBox.Password cannot be data-bound.
        /// </summary>
        private void OnLoginOKCommand(PasswordBox passwordBox)
        {
            EMAdata.server = Server;
            EMAdata.username = Username;
            EMAdata.password = passwordBox.Password;
            // Server and user name are saved before this check, so they are kept even when the
            // popup stays open for a missing password.
            if (string.IsNullOrEmpty(EMAdata.password))
            {
                LogonFailureMessage = Resources.NoPassword;
                LogonFailure = true;
                return;
            }
            LogonFailureMessage = string.Empty;
            LogonFailure = false;
            this.PopupData.IsOpen = false;
            // Subscribers use this event to start connecting with the stored credentials; it is
            // published only when a password was entered.
            this.eventAggregator.GetEvent<EmaConfigured>().Publish();
        }



        public DelegateCommand OnLoginCancel { get; private set; }

        /// <summary>
        /// Closes the popup without publishing EmaConfigured, so no logon is started; the stored
        /// credentials are left as they were.
        /// </summary>
        private void OnLoginCancelCommand()
        {
            LogonFailureMessage = string.Empty;
            LogonFailure = false;
            this.PopupData.IsOpen = false;
        }
        #endregion

    }
}
