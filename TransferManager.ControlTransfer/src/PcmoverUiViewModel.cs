using PCmover.Infrastructure;
using PCmover.Infrastructure.Events;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using TransferManager.PcmMonitors.Computers;
using Unity;
using WizardModule;

namespace TransferManager.ControlTransfer
{
    /// <summary>
    /// The hosted wizard of one transfer: its engine, how its transfer stands, and its closing,
    /// which has the engine shut down.
    /// </summary>
    public class PcmoverUiViewModel : BindableBase
    {
        public enum UiState
        {
            Active,
            Exited,
            ExitedEngineTerminated
        }

        private readonly IUnityContainer _container;
        private readonly IEventAggregator _eventAggregator;
        private UiState _state;
        private IPCmoverEngine _engine;
        private TransferStateEnum _transferState;
        private string _transferName;
        private bool _terminateService;

        public PcmoverUiViewModel(IUnityContainer originalContainer, IUnityContainer container, PcmMonitor mon)
        {
            _container = container;
            Monitor = mon;
            _eventAggregator = container.Resolve<IEventAggregator>();
            _eventAggregator.GetEvent<TransferStateChanged>().Subscribe(s => TransferState = s, ThreadOption.UIThread);
            _eventAggregator.GetEvent<ShutdownEvent>().Subscribe(OnShutdown, ThreadOption.UIThread);
            CloseCommand = new DelegateCommand(OnWindowClosingCommand);
        }

        public PcmMonitor Monitor { get; }

        public string TransferName
        {
            get => _transferName;
            set => SetProperty(ref _transferName, value);
        }

        public UiState State
        {
            get => _state;
            set => SetProperty(ref _state, value);
        }

        public IPCmoverEngine Engine
        {
            get => _engine;
            set => SetProperty(ref _engine, value);
        }

        public TransferStateEnum TransferState
        {
            get => _transferState;
            private set => SetProperty(ref _transferState, value);
        }

        public string ReportFolder => _container.Resolve<WizardParameters>().ReportFolder;

        public DelegateCommand CloseCommand { get; }

        /// <summary>
        /// The user closes the wizard: its engine shuts down, and its service with it.
        /// </summary>
        public void OnWindowClosingCommand() => Close(true);

        /// <summary>
        /// Has the engine shut down, its service too if asked; without an engine the wizard has
        /// ended at once.
        /// </summary>
        public void Close(bool terminateService)
        {
            if (State != UiState.Active)
                return;
            _terminateService = terminateService;
            if (Engine == null)
            {
                OnShutdown();
                return;
            }

            _eventAggregator.GetEvent<ProcessShutdownRequest>().Publish(new ShutdownEventArgs { TransferState = TransferState, TerminateService = terminateService });
        }

        private void OnShutdown()
        {
            State = _terminateService ? UiState.ExitedEngineTerminated : UiState.Exited;
        }
    }
}
