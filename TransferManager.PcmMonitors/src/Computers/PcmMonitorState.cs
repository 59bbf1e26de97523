using System;
using Elretra.Pcmover.Contracts;
using Elretra.PcmoverLoad.Contracts;
using Elretra.Download.Contracts;

namespace TransferManager.PcmMonitors.Computers
{
    public class PcmMonitorState : Prism.Mvvm.BindableBase
    {
        public enum ConnectionState
        {
            NotTried,
            Succeeded,
            Failed,

            // Other names of the values above.
            Connected = Succeeded,
            Disconnected = Failed,
            NotConnected = Failed
        }

        public enum MonitorState
        {
            Unknown,   // We haven't calculated it yet
            UnifiedFailed,
            LoadFailed,
            MonitorFailed,
            UseLoadState,
            UsePcmoverState,
            AddFailed
        }

        public ConnectionState LoaderConnectionState
        {
            get => _loaderConnectionState;
            set
            {
                var oldValue = _loaderConnectionState;
                if (SetProperty(ref _loaderConnectionState, value))
                {
                    Monitor.TraceVerbose($"Changing PcmMonitorState.LoaderConnectionState from {oldValue} to {value}");
                    RecalculateState();
                }
            }
        }

        public ConnectionState PcmoverConnectionState
        {
            get => _pcmoverConnectionState;
            set
            {
                var oldValue = _pcmoverConnectionState;
                if (SetProperty(ref _pcmoverConnectionState, value))
                {
                    Monitor.TraceVerbose($"Changing PcmMonitorState.PcmoverConnectionState from {oldValue} to {value}");
                    RecalculateState();
                }
            }
        }

        public ConnectionState UnifiedConnectionState
        {
            get => _unifiedConnectionState;
            set
            {
                var oldValue = _unifiedConnectionState;
                if (SetProperty(ref _unifiedConnectionState, value))
                {
                    Monitor.TraceVerbose($"Changing PcmMonitorState.UnifiedConnectionState from {oldValue} to {value}");
                    RecalculateState();
                }
            }
        }

        // This state stores the calculated results of using the state from PCmover or from the Loader.
        // Note that this is the priority we use for determining the state regardless of whether we've
        // gotten data from PCmover or from Load.
        public MonitorState State
        {
            get => _state;
            private set
            {
                var oldValue = _state;
                if (SetProperty(ref _state, value))
                {
                    Monitor.TraceVerbose($"Changing PcmMonitorState.State from {oldValue} to {value}");
                }
            }
        }

        /// <summary>
        /// Called from each connection-state setter only when the value actually changed, so State
        /// is never recomputed from an unchanged input.
        /// </summary>
        internal void RecalculateState()
        {
            State = DetermineState();
        }

        private MonitorState DetermineState()
        {
            if (_unifiedConnectionState == ConnectionState.Failed && Monitor.HasUnifiedEndpoint)
            {
                // If this computer has a unified endpoint and the unified connection failed, this
                // is a unified monitor failure - no matter what the state was for PCmover or PCmoverLoad
                return MonitorState.UnifiedFailed;
            }

            // The PCmover connection is consulted next; a PCmover success wins over any Loader
            // result, and a NotTried PCmover connection falls through to the Loader checks.
            if (Monitor.IsPcmoverMonitorAvailable)
            {
                switch (_pcmoverConnectionState)
                {
                    case ConnectionState.Succeeded:
                        return MonitorState.UsePcmoverState;
                    case ConnectionState.Failed:
                        // When both connections failed and the Loader is available, this breaks
                        // out so the Loader rule below picks AddFailed or LoadFailed instead.
                        if (!Monitor.IsLoaderAvailable || _loaderConnectionState != ConnectionState.Failed)
                        {
                            // PCmover failed but its loader did not, so the monitor itself failed. If both
                            // failed, the loader state below decides.
                            return MonitorState.MonitorFailed;
                        }
                        break;
                }
            }


            // If the Loader was established but is no longer available and the monitor was added to the collection,
            // then this is an add failure (otherwise, it's a monitor failure)
            if (Monitor.IsLoaderAvailable)
            {
                // A NotTried Loader connection falls through to the unified check rather than
                // deciding the state here.
                switch (_loaderConnectionState)
                {
                    case ConnectionState.Succeeded:
                        return MonitorState.UseLoadState;
                    case ConnectionState.Failed:
                        return Monitor.IsAdded ? MonitorState.AddFailed : MonitorState.LoadFailed;
                }
            }

            // Unknown is also returned when every connection is still NotTried.
            return MonitorState.Unknown;
        }

        #region PCmover state

        public PcmoverStatusInfo PcmoverStatusInfo
        {
            get => _pcmoverStatusInfo;
            set
            {
                // A null status is ignored, leaving the previous PCmover values in place.
                if (value == null)
                {
                    return;
                }

                // Each field goes through its own property so change notifications and the State
                // update fire per field.
                PcmoverState = value.State;
                HasController = value.HasController;
                NumCallbacksPending = value.NumCallbacksPending;
            }
        }

        private readonly PcmoverStatusInfo _pcmoverStatusInfo = new PcmoverStatusInfo();

        // This is volatile - it can be updated at any time whether load is active or not
        public PcmoverState PcmoverState
        {
            get => _pcmoverStatusInfo.State;
            set
            {
                // State is forced to UsePcmoverState on every assignment, changed or not, so any
                // fresh PCmover report overrides a Loader or failure state.
                if (_pcmoverStatusInfo.State != value)
                {
                    Ts.TraceInformation($"{Monitor.HostName}: Changing PcmoverState from {_pcmoverStatusInfo.State} to {value}");
                    _pcmoverStatusInfo.State = value;

                    // In this case, we don't inherit the connection state from PcmoverConnectionState
                    // because the fact that we are able to get a value doesn't change the communication occurring.
                    State = MonitorState.UsePcmoverState;

                    RaisePropertyChanged();
                }
                else
                {
                    State = MonitorState.UsePcmoverState;
                }
            }
        }

        public bool HasController
        {
            get => _pcmoverStatusInfo.HasController;
            set
            {
                if (_pcmoverStatusInfo.HasController != value)
                {
                    _pcmoverStatusInfo.HasController = value;
                    RaisePropertyChanged();
                }
            }
        }

        public int NumCallbacksPending
        {
            get => _pcmoverStatusInfo.NumCallbacksPending;
            set
            {
                if (_pcmoverStatusInfo.NumCallbacksPending != value)
                {
                    _pcmoverStatusInfo.NumCallbacksPending = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// True only while PCmover data is the chosen source; a stale PcmoverState behind a Loader
        /// or failure state does not count.
        /// </summary>
        public bool IsPcmoverActive => State == MonitorState.UsePcmoverState && PcmoverState.IsActive();

        #endregion

        #region Loader state

        // This is volatile - it can be updated at any time whether load is active or not
        private LoadState _loadState = LoadState.NotRunning;

        public LoadState LoadState
        {
            get => _loadState;
            set
            {
                var oldValue = _loadState;
                // The body also runs for an unchanged value when this is the first report since a
                // new start time, or when the Loader had failed, so State can move back to
                // UseLoadState.
                if (SetProperty(ref _loadState, value) || !_loadStateInitialized || State == MonitorState.LoadFailed)
                {
                    Ts.TraceInformation($"{Monitor.HostName}: Changing LoadState from {oldValue} to {value}");

                    _loadStateInitialized = true;

                    // Don't override a PCmover state with a running Loader state
                    if (_loadState == LoadState.NotRunning || State != MonitorState.UsePcmoverState)
                    {
                        State = MonitorState.UseLoadState;
                    }

                    // The event fires both when entering and when leaving the blackout period.
                    if (oldValue == LoadState.BlackoutPeriod || value == LoadState.BlackoutPeriod)
                    {
                        // We don't want the blackout period to show for very long and user expectation is that it will only
                        // show up for one pass of the monitor loop. We don't know if we even got the state changes immediately
                        // before or after the monitor loop - because we process all the state changes and then go process
                        // the channels. So, the monitor might not look at the blackout state for a while. Just in case, we
                        // ask the monitor to look at the state again immediately disgregarding the idea that "we already did that".
                        Monitor.EventAggregator?.GetEvent<PcmMonitorEvents.LoadStateChanged>().Publish(Monitor);
                    }
                }
            }
        }

        private DateTime _loaderStartTime = DateTime.MinValue;

        public DateTime LoaderStartTime
        {
            get => _loaderStartTime;
            set
            {
                if (SetProperty(ref _loaderStartTime, value))
                {
                    // Clearing this makes the next LoadState assignment run its full update even
                    // if the value is unchanged.
                    _loadStateInitialized = false;

                    // Reset PcmoverState from Error if we get a new start time (i.e. the information is new).
                    // If we already processed an Error state, ignore the StartTime since that just means we are still waiting.
                    // This can happen if we found an Ended state from Pcmover before we processed an Error state from the loader.
                    if (PcmoverState == PcmoverState.Ended)
                    {
                        PcmoverState = PcmoverState.NotStarted;
                        LoadState = LoadState.NotRunning;
                    }
                }
            }
        }

        private bool _loadStateInitialized;
        private PcmMonitorState.ConnectionState _loaderConnectionState;
        private PcmMonitorState.ConnectionState _pcmoverConnectionState;
        private PcmMonitorState.ConnectionState _unifiedConnectionState;
        private PcmMonitorState.MonitorState _state;

        #endregion

        #region DownloadState

        public DownloadStatusInfo DownloadStatusInfo
        {
            get => _downloadStatusInfo;
            set
            {
                // A null value is treated as a default status, so the stored State and
                // HasController are reset to defaults rather than left unchanged.
                var newValue = value ?? new DownloadStatusInfo();
                var changed = false;

                // The stored instance is updated field by field and never replaced, so the getter
                // always returns the same object.
                if (_downloadStatusInfo.State != newValue.State)
                {
                    _downloadStatusInfo.State = newValue.State;
                    changed = true;
                }

                if (_downloadStatusInfo.HasController != newValue.HasController)
                {
                    _downloadStatusInfo.HasController = newValue.HasController;
                    changed = true;
                }

                if (changed)
                {
                    RaisePropertyChanged();
                }
            }
        }

        private DownloadStatusInfo _downloadStatusInfo = new DownloadStatusInfo();

        #endregion

        #region Implementation

        private Elretra.Tools.Helpers.LlTraceSource Ts => Monitor.Ts;
        private PcmMonitor Monitor { get; }

        public PcmMonitorState(PcmMonitor monitor)
        {
            // Monitor is used by nearly every member for tracing and availability checks, so it
            // must not be null.
            Monitor = monitor;
        }

        public override string ToString()
        {
            // The text shows the underlying Loader or PCmover state when one is chosen, otherwise
            // the monitor state name.
            switch (State)
            {
                case MonitorState.UseLoadState:
                    return LoadState.ToString();
                case MonitorState.UsePcmoverState:
                    return PcmoverState.ToString();
                default:
                    return State.ToString();
            }
        }

        #endregion
    }
}
