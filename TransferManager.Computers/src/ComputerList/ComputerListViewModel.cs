using System.Collections.ObjectModel;
using System.Linq;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using Elretra.Tools.Popups;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using TransferManager.Computers.AddedComputers;
using TransferManager.Computers.Properties;
using TransferManager.Infrastructure;
using TransferManager.Infrastructure.DiscoveryEvents;
using TransferManager.Infrastructure.UiEvents;
using TransferManager.PcmMonitors.Computers;
using TransferManager.PcmMonitors.PcmMonitorEvents;
using Unity;

namespace TransferManager.Computers.ComputerList
{
    /// <summary>
    /// A computer in the list, which the user can select for a transfer or remove.
    /// </summary>
    public class ComputerViewModel : PcmMonitorViewModel
    {
        private readonly ComputerListViewModel _list;
        private bool _isSelected;

        public ComputerViewModel(PcmMonitor monitor, IUnityContainer container, IEventAggregator eventAggregator, ComputerListViewModel list)
            : base(monitor, container, eventAggregator)
        {
            _list = list;
            // The row isn't dropped here; it leaves Computers only when PcmMonitorRemoved arrives
            // for its monitor.
            RemoveCommand = new DelegateCommand(() => eventAggregator.GetEvent<RemoveComputerRequest>().Publish(HostName));
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Only a real change republishes the selection.
                if (SetProperty(ref _isSelected, value))
                    _list.PublishSelection();
            }
        }

        public DelegateCommand RemoveCommand { get; }
    }

    /// <summary>
    /// The computers the console watches, found or added by hand; the selected ones are set up
    /// for a transfer.
    /// </summary>
    public class ComputerListViewModel : BindableBase
    {
        private readonly IUnityContainer _container;
        private readonly IEventAggregator _eventAggregator;
        private readonly PcmMonitorCollection _monitors;
        private readonly AddedComputerCollection _addedComputers;
        private string _newHost;

        public ComputerListViewModel(IUnityContainer container, IEventAggregator eventAggregator, IPcmMonitorCollection monitors,
            AddedComputerCollection addedComputers)
        {
            _container = container;
            _eventAggregator = eventAggregator;
            // Needs the concrete PcmMonitorCollection; any other implementation throws
            // InvalidCastException here.
            _monitors = (PcmMonitorCollection)monitors;
            _addedComputers = addedComputers;
            // Handlers run on the UI thread because Computers is bound to the view.
            eventAggregator.GetEvent<PcmMonitorAdded>().Subscribe(Add, ThreadOption.UIThread);
            eventAggregator.GetEvent<PcmMonitorRemoved>().Subscribe(Remove, ThreadOption.UIThread);
            eventAggregator.GetEvent<PopulateComputerList>().Subscribe(Populate, ThreadOption.UIThread);
            AddComputerCommand = new DelegateCommand(AddComputer);
            // Runs after subscribing, so no monitor added meanwhile is missed; Add drops any
            // monitor it sees twice.
            Populate();
        }

        public ObservableCollection<ComputerViewModel> Computers { get; } = new ObservableCollection<ComputerViewModel>();

        public string NewHost
        {
            get => _newHost;
            set => SetProperty(ref _newHost, value);
        }

        public DelegateCommand AddComputerCommand { get; }

        private void Populate()
        {
            foreach (var monitor in _monitors.GetMonitorList())
                Add(monitor);
        }

        private void Add(PcmMonitor monitor)
        {
            // Monitors compare by reference, so populating again adds no duplicate rows.
            if (Computers.All(c => c.Monitor != monitor))
                Computers.Add(new ComputerViewModel(monitor, _container, _eventAggregator, this));
        }

        private void Remove(PcmMonitor monitor)
        {
            var computer = Computers.FirstOrDefault(c => c.Monitor == monitor);
            if (computer == null)
                return;
            Computers.Remove(computer);
            computer.Dispose();
            // The row is removed before publishing, so the selection sent no longer holds this
            // monitor. A row that wasn't selected leaves the selection unchanged.
            if (computer.IsSelected)
                PublishSelection();
        }

        /// <summary>
        /// The host is watched from now on: its loader's endpoints, then its engine's and its
        /// download service's; a name that makes no address is refused.
        /// </summary>
        private async void AddComputer()
        {
            // A name of only spaces counts as empty and gets the error.
            var host = NewHost?.Trim();
            if (!string.IsNullOrEmpty(host) && _addedComputers.AddComputer(host, SchemeHelper.ConnectionType.Wcf))
            {
                _addedComputers.AddPcmoverEndpoints(host);
                // Cleared only on success, so a refused name stays for the user to correct.
                NewHost = string.Empty;
                return;
            }

            await WPFMessageBox.ShowDialogAsync(_container, _eventAggregator, Resources.Error_InvalidHostName);
        }

        internal void PublishSelection()
        {
            // DefaultPolicyPath is read anew on each publish and is null when unset; Monitors is a
            // copy taken now.
            _eventAggregator.GetEvent<SelectedComputersChanged>().Publish(new SelectedComputersInfo
            {
                Monitors = Computers.Where(c => c.IsSelected).Select(c => c.Monitor).ToList(),
                DefaultPolicyPath = ConfigHelper.GetStringSetting("DefaultPolicyPath", null)
            });
        }
    }
}
