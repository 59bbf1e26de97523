/*
 * Hosts one PCmover wizard UI in its own Unity container and region manager, and shows it as a
 * view inside a region that belongs to the main application. The constructor takes the main
 * container, the target region and the wizard parameters, and opens a numbered log file. The
 * overrides then build the child container, register the trace source and parameters, and run a
 * one-shot callback. They also create the shell view and its view model and add the shell to the
 * main region. Finally they start the edition, client-engine and wizard modules and the engine
 * connection. InitializeModules relies on CreateShell having already set UiVm. Activate and
 * RemoveShell later bring the view to the front or detach it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using TransferManager.ControlTransfer.Views;
using Elretra.Tools;
using TransferManager.Infrastructure;
using TransferManager.Infrastructure.Prism;
using Unity;
using Unity.Lifetime;
using Prism.Logging;
using Prism.Regions;
using PCmover.Infrastructure;
using WizardModule;
using Prism.Events;
using PCmover.Infrastructure.Events;
using Elretra.Tools.Popups;
using Elretra.Tools.Popups.PopupEvents;
using TransferManager.ControlTransfer.Properties;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using Unity.Utility;
using TransferManager.PcmMonitors.Computers;

namespace TransferManager.ControlTransfer
    {
    public class PcmoverUiBootstrapper : SecondaryUnityBootstrapper
        {
        /// <summary>
        /// Set in CreateShell from the view's view model, so it stays null until the shell has been
        /// created.
        /// </summary>
        public PcmoverUiViewModel UiVm { get; private set; }

        /// <summary>
        /// The main application's container. Shared modules and the event aggregator for popups are
        /// resolved from it, while Container is this instance's own child container.
        /// </summary>
        readonly IUnityContainer _originalContainer;
        private readonly string _name;
        private readonly WizardParameters _parameters;
        private readonly PcmMonitor _mon;

        /// <summary>
        /// A region of the main application's region manager. It must already exist when this
        /// constructor runs, because it is looked up here and not later.
        /// </summary>
        private readonly IRegion _pcmoverUiRegion;

        private LlTraceSource _ts;


        /// <summary>
        /// A static counter shared by every instance and incremented once per construction. The
        /// first UI logs to PcmoverUi0.log, the next to PcmoverUi1.log, and so on.
        /// </summary>
        private static int _count;
        /// <summary>
        /// A one-shot hook that receives the configured container. ConfigureContainer clears it
        /// after invoking it.
        /// </summary>
        private Action<IUnityContainer> _callback;

        public PcmoverUiBootstrapper(IUnityContainer originalContainer, WizardParameters parameters, string name, PcmMonitor mon, Action<IUnityContainer> callback)
            {
            _originalContainer = originalContainer;
            _name = name;
            _parameters = parameters;
            _mon = mon;
            _callback = callback;

            IRegionManager regionManager = originalContainer.Resolve<IRegionManager>();
            _pcmoverUiRegion = regionManager.Regions[RegionNames.PcmoverUiRegion];

            _ts = new LlTraceSource( "PCmoverUI" );
            _ts.EnabledSettingName = "PCmoverUILoggingEnabled";
            _ts.PreviousLogFileSettingName = "PCmoverUIPreviousLogFile";

            // _parameters.LogFolder must be set before construction; StartUi sets it.
            _ts.InitLogging(Path.Combine(_parameters.LogFolder, $"PcmoverUi{_count++}.log"), null);

            // Records the file version of the executing assembly, followed by the transfer name.
            _ts.TraceInformation("Transfer Manager Build " + FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);
            _ts.TraceInformation(_name);
            }


        protected override void ConfigureContainer()
            {
            // Registered as a singleton before the base configuration, so that resolving
            // IRegionManager inside this container gives this instance's LlRegionManager and not
            // the main one.
            Container.RegisterInstance<IRegionManager>(new LlRegionManager(Container), new ContainerControlledLifetimeManager());

            base.ConfigureContainer();

            // Maps this instance's region manager to its container. RemoveShell deletes the entry
            // again.
            RegionManagerToContainerMap.Current.Add(Container.Resolve<IRegionManager>(), Container);

            Container.RegisterInstance(_ts);
            Container.RegisterInstance(_parameters);
            Container.RegisterInstance<IEngineParameters>(_parameters);

            // Cleared after use, so the hook runs at most once even if ConfigureContainer is
            // called again.
            _callback?.Invoke(Container);
            _callback = null;
            }

        protected override IUnityContainer CreateContainer()
            {
            return base.CreateContainer();
            }

        protected override IRegionBehaviorFactory ConfigureDefaultRegionBehaviors()
            {
            IRegionBehaviorFactory regionBehaviors = Container.Resolve<IRegionBehaviorFactory>();
            if (regionBehaviors != null)
                {
                // AddIfMissing keeps the custom registration behavior from being added twice, and
                // it is added before the base registers its defaults.
                regionBehaviors.AddIfMissing(CustomRegionManagerRegistrationBehavior.BehaviorKey, typeof(CustomRegionManagerRegistrationBehavior));
                }

            regionBehaviors = base.ConfigureDefaultRegionBehaviors();

            return regionBehaviors;
            }

        protected override ILoggerFacade CreateLogger()
            {
            // Routes Prism's own log output into the same trace source and log file as the rest of
            // this UI.
            return new PrismLogger(_ts);
            }

        /// <summary>
        /// Being async void, everything after the awaited dialog runs after the caller has moved
        /// on. Failures are reported by setting UiVm.State to ExitedEngineTerminated, which
        /// DriveTransfer watches to tear the UI down.
        /// </summary>
        protected override async void InitializeModules()
            {
            base.InitializeModules();

            TransferManagerEditionModule module = new TransferManagerEditionModule();
            module.DeferredInitialize(Container); // We init it here, so the running states don't get disabled

            IClientEngineLiveModule clientLiveModule;

            // Script-type service addresses use the script client module and all others use the
            // WCF one. Either is resolved from the main container and then registered into this
            // one.
            if (_parameters.PcmoverServiceAddress.Uri.IsScriptConnectionType())
                {
                clientLiveModule = _originalContainer.Resolve<IClientEngineScrModule>();
                }
            else
                {
                clientLiveModule = _originalContainer.Resolve<IClientEngineWcfModule>();
                }

            Container.RegisterInstance(clientLiveModule);

            clientLiveModule.DeferredInitialize(Container);
            clientLiveModule.RegisterPcmoverEngine(Container);

            WizardModuleModule wizardModule = _originalContainer.Resolve<WizardModuleModule>();

            try
                {
                // A false result means the policy could not be loaded. The user gets a close-only
                // message naming the policy path, and the UI is marked as exited.
                if (!wizardModule.DeferredInitialize(Container))
                    {
                    string message = string.Format(Resources.ERROR_PolicyLoadError, _parameters.PolicyInfo.PolicyPath);
                    _ts.TraceError(message);

                    IEventAggregator ea = _originalContainer.Resolve<IEventAggregator>();
                    await WPFMessageBox.ShowDialogAsync(_originalContainer, ea, message, Resources.ERROR,
                        MBType.Plain_Close, MessageBoxImage.None, MessageBoxResult.None);
                    UiVm.State = PcmoverUiViewModel.UiState.ExitedEngineTerminated;
                    return;
                    }

                module.InitData(Container.Resolve<DefaultPolicy>());
                UiVm.Engine = Container.Resolve<IPCmoverEngine>();

                // The connection is started on the thread pool and not awaited, so its outcome is
                // not handled here.
                Task.Run( () => UiVm.Engine.ConnectToPcmoverServiceAsync() );
                }
            catch (Exception exc)
                {
                _ts.TraceException(exc, traceOption: LlTraceSource.ExceptionDetails.Parent | LlTraceSource.ExceptionDetails.StackTrace);
                UiVm.State = PcmoverUiViewModel.UiState.ExitedEngineTerminated;
                }
            }

        protected override DependencyObject CreateShell()
            {
            // The view receives both containers and the monitor. Its view model becomes UiVm, and
            // the transfer name is copied onto it.
            PcmoverUiView v = new PcmoverUiView(_originalContainer, Container, _mon);
            UiVm = v.Vm;
            UiVm.TransferName = _name;
            return v;
            }
				
        protected override void InitializeShell()
            {
            // The shell is added to the main region and given this instance's region manager as
            // its attached manager, so any regions inside the shell register there. Then it is
            // shown.
            _pcmoverUiRegion.Add(Shell);
            RegionManager.SetRegionManager(Shell, Container.Resolve<IRegionManager>());
            _pcmoverUiRegion.Activate(Shell);                
            }

        internal void Activate()
            {
            // Does nothing until both the region and the shell exist.
            if (_pcmoverUiRegion != null && Shell != null)
                {
                _pcmoverUiRegion.Activate(Shell);
                }
            }

        public void RemoveShell()
            {
            // Shell is set to null after removal, so repeated calls do not remove it twice. The
            // region-manager map entry is removed on every call.
            if (Shell != null)
                {
                _pcmoverUiRegion.Remove(Shell);
                Shell = null;
                }

            RegionManagerToContainerMap.Current.Remove(Container.Resolve<IRegionManager>());
            }
        }
    }
