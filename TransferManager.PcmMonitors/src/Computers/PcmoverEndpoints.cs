/*
 * Holds one computer's service endpoint addresses, one slot per endpoint type, and raises change
 * notifications both for each slot and for the derived Has* flags it feeds. Outside callers can
 * only go through Set, Get, Matches and Remove, because the property setters are private. Those
 * methods pick the slot for a type with a switch and assign through its property, so a real change
 * is announced. The unified slot differs from the rest: it lives in an SbAndTcpEndpoint helper
 * whose SetEndpoint and RemoveEndpoint report whether anything changed, and the UnifiedEndpoint
 * property reads back through that helper.
 */
using System.ServiceModel;
using Prism.Mvvm;
using TransferManager.Infrastructure;

namespace TransferManager.PcmMonitors.Computers
{
    public class PcmoverEndpoints : BindableBase
    {
        /// <summary>
        /// True when either loader slot is non-null; the two loader setters raise this flag and
        /// HasAny themselves, since computed properties have no backing field to trigger a
        /// notification.
        /// </summary>
        public bool HasLoaderEndpoint => LoaderServiceEndpoint != null || LoaderUiEndpoint != null;
        public bool HasPcmoverEndpoint => PcmoverQueryEndpoint != null || PcmoverMonitorEndpoint != null || PcmoverControlEndpoint != null;
        /// <summary>
        /// Download endpoints are not part of this check, so a computer holding only download
        /// addresses reports HasAny as false.
        /// </summary>
        public bool HasAny => HasPcmoverEndpoint || HasLoaderEndpoint || HasUnifiedEndpoint;
        public bool HasUnifiedEndpoint => UnifiedEndpoint != null;
        /// <summary>
        /// Only the three download setters raise this flag, and they never raise HasAny, which
        /// matches its definition above.
        /// </summary>
        public bool HasDownloadEndpoint => DownloadQueryEndpoint != null || DownloadMonitorEndpoint != null || DownloadControlEndpoint != null;

        public EndpointAddress LoaderServiceEndpoint
        {
            get => _loaderServiceEndpoint;
            private set
            {
                // SetProperty returns true only when the new value differs, so assigning the same
                // address twice raises nothing.
                if (SetProperty(ref _loaderServiceEndpoint, value))
                {
                    RaisePropertyChanged(nameof(HasLoaderEndpoint));
                    RaisePropertyChanged(nameof(HasAny));
                }
            }
        }

        public EndpointAddress LoaderUiEndpoint
        {
            get => _loaderUiEndpoint;
            private set
            {
                if (SetProperty(ref _loaderUiEndpoint, value))
                {
                    RaisePropertyChanged(nameof(HasLoaderEndpoint));
                    RaisePropertyChanged(nameof(HasAny));
                }
            }
        }

        /// <summary>
        /// Shared by the three PCmover setters so that each raises the same pair of derived flags.
        /// </summary>
        private void RaisePcmoverEndpointChanged()
        {
            RaisePropertyChanged(nameof(HasPcmoverEndpoint));
            RaisePropertyChanged(nameof(HasAny));
        }

        public EndpointAddress PcmoverQueryEndpoint
        {
            get => _pcmoverQueryEndpoint;
            private set
            {
                if (SetProperty(ref _pcmoverQueryEndpoint, value))
                {
                    RaisePcmoverEndpointChanged();
                }
            }
        }

        public EndpointAddress PcmoverMonitorEndpoint
        {
            get => _pcmoverMonitorEndpoint;
            private set
            {
                if (SetProperty(ref _pcmoverMonitorEndpoint, value))
                {
                    RaisePcmoverEndpointChanged();
                }
            }
        }

        public EndpointAddress PcmoverControlEndpoint
        {
            get => _pcmoverControlEndpoint;
            private set
            {
                if (SetProperty(ref _pcmoverControlEndpoint, value))
                {
                    RaisePcmoverEndpointChanged();
                }
            }
        }

        public EndpointAddress DownloadQueryEndpoint
        {
            get => _downloadQueryEndpoint;
            private set
            {
                if (SetProperty(ref _downloadQueryEndpoint, value))
                {
                    RaisePropertyChanged(nameof(HasDownloadEndpoint));
                }
            }
        }

        public EndpointAddress DownloadMonitorEndpoint
        {
            get => _downloadMonitorEndpoint;
            private set
            {
                if (SetProperty(ref _downloadMonitorEndpoint, value))
                {
                    RaisePropertyChanged(nameof(HasDownloadEndpoint));
                }
            }
        }

        public EndpointAddress DownloadControlEndpoint
        {
            get => _downloadControlEndpoint;
            private set
            {
                if (SetProperty(ref _downloadControlEndpoint, value))
                {
                    RaisePropertyChanged(nameof(HasDownloadEndpoint));
                }
            }
        }

        public EndpointAddress UnifiedEndpoint
        {
            // Reads through the helper rather than from a field of this class.
            get => _unifiedMultiEndpoint.Endpoint;
            private set
            {
                // The helper's bool result gates the notifications, in the role SetProperty plays
                // for the other slots; the argument-less RaisePropertyChanged call takes the
                // caller's name, UnifiedEndpoint.
                if (_unifiedMultiEndpoint.SetEndpoint(value))
                {
                    RaisePropertyChanged();
                    RaisePropertyChanged(nameof(HasUnifiedEndpoint));
                    RaisePropertyChanged(nameof(HasAny));
                }
            }
        }

        #region Implementation

        /// <summary>
        /// Readonly and created once, so the unified slot is changed only through the helper's
        /// methods, never by replacing the helper.
        /// </summary>
        private readonly SbAndTcpEndpoint _unifiedMultiEndpoint = new SbAndTcpEndpoint();
        private EndpointAddress _loaderServiceEndpoint;
        private EndpointAddress _loaderUiEndpoint;
        private EndpointAddress _pcmoverQueryEndpoint;
        private EndpointAddress _pcmoverMonitorEndpoint;
        private EndpointAddress _pcmoverControlEndpoint;
        private EndpointAddress _downloadQueryEndpoint;
        private EndpointAddress _downloadMonitorEndpoint;
        private EndpointAddress _downloadControlEndpoint;

        public bool Matches(PcmoverEndpointAddress pcmAddress)
        {
            // An unknown type or an empty slot gives null here.
            var address = Get(pcmAddress.Type);
            if (address == null)
            {
                // An empty slot never matches, even when pcmAddress.Address is itself null: both
                // null gives false, not true.
                return false;
            }
            else
            {
                // Uses EndpointAddress equality, so an equal address built separately still
                // matches the stored one.
                return address == pcmAddress.Address;
            }
        }

        public void Set(PcmoverEndpointAddress pcmAddress)
        {
            // The type chooses the slot and the address overwrites whatever it held.
            Set(pcmAddress.Type, pcmAddress.Address);
        }

        public void Set(PcmoverEndpointType type, EndpointAddress epAddress)
        {
            // A type outside these cases falls through with no assignment and no notification.
            switch (type)
            {
                case PcmoverEndpointType.LoaderService:
                    LoaderServiceEndpoint = epAddress;
                    break;
                case PcmoverEndpointType.LoaderUi:
                    LoaderUiEndpoint = epAddress;
                    break;
                case PcmoverEndpointType.PcmoverQuery:
                    PcmoverQueryEndpoint = epAddress;
                    break;
                case PcmoverEndpointType.PcmoverMonitor:
                    PcmoverMonitorEndpoint = epAddress;
                    break;
                case PcmoverEndpointType.PcmoverControl:
                    PcmoverControlEndpoint = epAddress;
                    break;
                case PcmoverEndpointType.DownloadQuery:
                    DownloadQueryEndpoint = epAddress;
                    break;
                case PcmoverEndpointType.DownloadMonitor:
                    DownloadMonitorEndpoint = epAddress;
                    break;
                case PcmoverEndpointType.DownloadControl:
                    DownloadControlEndpoint = epAddress;
                    break;
                case PcmoverEndpointType.Unified:
                    UnifiedEndpoint = epAddress;
                    break;
            }
        }

        public EndpointAddress Get(PcmoverEndpointType epType)
        {
            switch (epType)
            {
                case PcmoverEndpointType.LoaderService:
                    return LoaderServiceEndpoint;
                case PcmoverEndpointType.LoaderUi:
                    return LoaderUiEndpoint;
                case PcmoverEndpointType.PcmoverQuery:
                    return PcmoverQueryEndpoint;
                case PcmoverEndpointType.PcmoverMonitor:
                    return PcmoverMonitorEndpoint;
                case PcmoverEndpointType.PcmoverControl:
                    return PcmoverControlEndpoint;
                case PcmoverEndpointType.DownloadQuery:
                    return DownloadQueryEndpoint;
                case PcmoverEndpointType.DownloadMonitor:
                    return DownloadMonitorEndpoint;
                case PcmoverEndpointType.DownloadControl:
                    return DownloadControlEndpoint;
                case PcmoverEndpointType.Unified:
                    return UnifiedEndpoint;
                default:
                    // Matches turns this null into false for such types.
                    return null;
            }
        }

        public void Remove(PcmoverEndpointAddress pcmAddress)
        {
            if (pcmAddress.Type == PcmoverEndpointType.Unified)
            {
                // Only the unified slot removes a specific address, and it raises notifications
                // only when the helper reports that something was actually removed.
                if (_unifiedMultiEndpoint.RemoveEndpoint(pcmAddress.Address))
                {
                    // Raised by name because this path changes the helper without going through
                    // the UnifiedEndpoint setter.
                    RaisePropertyChanged(nameof(UnifiedEndpoint));
                    RaisePropertyChanged(nameof(HasUnifiedEndpoint));
                    RaisePropertyChanged(nameof(HasAny));
                }
            }
            else
            {
                // Other slots are cleared whatever address they hold, even one different from
                // pcmAddress.Address; going through the setter raises the Has* notifications if
                // the slot was non-null.
                Set(pcmAddress.Type, null);
            }
        }

        #endregion
    }
}
