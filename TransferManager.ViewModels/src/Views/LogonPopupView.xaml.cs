using System;
using System.Windows;
using System.Windows.Controls;
using Elretra.Tools.Popups;
using Prism.Commands;
using Prism.Events;
using TransferManager.Infrastructure.UiEvents;
using TransferManager.ViewModels;

namespace TransferManager.Views
{
    /// <summary>
    /// The logon that the console asks for where its brand enforces domain authentication: it
    /// stays open until a member of the administrators' group logs on.
    /// </summary>
    public partial class LogonPopupView : UserControl, IHasPopupData
    {
        public LogonPopupView(IEventAggregator eventAggregator)
        {
            InitializeComponent();
            // The view model is made here, not resolved from the container, and its popup data
            // gets this view as the popup's content.
            Vm = new LogonPopupViewModel(eventAggregator);
            Vm.PopupData.Content = this;
            DataContext = Vm;
        }

        public LogonPopupViewModel Vm { get; }

        public PopupData PopupData => Vm.PopupData;
    }

    public class LogonPopupViewModel : PopupViewModelBase
    {
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// The fields default to the current Windows user's domain and name, so usually only the
        /// password has to be typed.
        /// </summary>
        private string _domain = Environment.UserDomainName;
        private string _username = Environment.UserName;
        private bool _failed;

        public LogonPopupViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            PopupData.IsBlackout = true;
            PopupData.UseOverlay = true;
            // The popup is open as soon as it is constructed; only a successful logon closes it.
            PopupData.IsOpen = true;
            OnLogon = new DelegateCommand<PasswordBox>(Logon);
        }

        public string Domain
        {
            get => _domain;
            set => SetProperty(ref _domain, value);
        }

        public string Username
        {
            get => _username;
            set => SetProperty(ref _username, value);
        }

        public Visibility FailureVisibility => _failed ? Visibility.Visible : Visibility.Collapsed;

        public DelegateCommand<PasswordBox> OnLogon { get; }

        private void Logon(PasswordBox password)
        {
            // The password is read from the PasswordBox at the moment of logon, since WPF's
            // PasswordBox.Password cannot be bound.
            _failed = !MainWindowViewModel.DomainAuthentication(Username, password.Password, Domain);
            RaisePropertyChanged(nameof(FailureVisibility));
            if (_failed)
                return;
            // The popup closes before IsAuthenticated is published, so handlers of that event
            // never see it still open.
            PopupData.IsOpen = false;
            _eventAggregator.GetEvent<IsAuthenticated>().Publish();
        }
    }
}
