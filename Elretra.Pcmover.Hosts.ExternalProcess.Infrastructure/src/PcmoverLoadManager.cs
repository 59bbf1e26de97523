using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel;
using System.Threading;
using Elretra.PcmoverLoad.Contracts;
using Elretra.Service.Infrastructure;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using Microsoft.Win32;
using Diagnostics = System.Diagnostics;

namespace Elretra.Pcmover.Hosts.ExternalProcess.Infrastructure
{
    using Level = Diagnostics.TraceEventType;

    /// <summary>
    /// Interface for a class the receives notifications from the service.
    /// </summary>
    public interface IServiceNotify
    {
        /// <summary>
        /// Called when service starts (from ETH.exe)
        /// </summary>
        void OnServiceStarted();

        /// <summary>
        /// Called when service stops (from ETH.exe)
        /// </summary>
        void OnServiceStopped();

        /// <summary>
        /// Called when the loader is uninstalled.
        /// </summary>
        void OnLoaderUninstalled();
    }

    /// <summary>
    /// Load manager class. Implements the PCmoverLoadService contract.
    /// </summary>
    [ServiceBehavior(
        Namespace = "http://elretra.com/services/pcmoverloadercontracts/v2.0056",
        InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Multiple,
        IncludeExceptionDetailInFaults = true)]
    public class PcmoverLoadManager : IPcmoverLoaderService, IPcmoverLoaderBase
    {
        /// <summary>
        /// Tracer.
        /// </summary>
        private readonly LlTraceSource Ts = new LlTraceSource("PcmoverLoader");

        /// <summary>
        /// Lock for examining and changing _state.
        /// </summary>
        private readonly object _stateLock = new object();

        /// <summary>
        /// Service object.
        /// </summary>
        private readonly IServiceNotify _serviceNotify;

        /// <summary>
        /// Load state.
        /// </summary>
        private LoadState _state = LoadState.NotLoaded;

        /// <summary>
        /// Start time.
        /// </summary>
        private DateTime _startTime = DateTime.UtcNow;

        /// <summary>
        /// Process object.
        /// </summary>
        private Diagnostics.Process _process;

        /// <summary>
        /// Event used to signal the process that it should stop.
        /// </summary>
        private EventWaitHandle _signalStopEvent;

        /// <summary>
        /// Path to the PCmover engine.
        /// </summary>
        private string _pcmoverPath = ".";

        /// <summary>
        /// Gets or sets the path to the PCmover engine.
        /// </summary>
        public string PcmoverPath
        {
            get => _pcmoverPath;
            set
            {
                _pcmoverPath = value;
                Ts.TraceInformation("PcmoverPath = " + _pcmoverPath);
            }
        }

        /// <summary>
        /// Gets or sets the PCmoverEngine process to start.
        /// </summary>
        public string ExeName { get; set; } = "PcmoverEngine.exe";

        /// <summary>
        /// PCmover load manager.
        /// </summary>
        /// <param name="serviceNotify">Object that gets notified when the service
        /// is loaded or unloaded.</param>
        public PcmoverLoadManager(IServiceNotify serviceNotify)
        {
            this.Ts.InitLoggingFromAppData(@"Elretra\PCmover\PcmoverLoader.log");
            Ts.TraceInformation("Starting PcmoverLoadManager");

            // Default engine executable.
            var executableBase = Path.GetDirectoryName(
                Assembly.GetExecutingAssembly().Location);
            ExeName = Path.Combine(executableBase, "PcmoverEngine.exe");

            // If machine is 64 bit OS and there is a corresponding version
            // of the engine, use it.
            if (Environment.Is64BitOperatingSystem)
            {
                var executable64 = Path.Combine(
                    executableBase,
                    "PcmoverEngine64.exe");
                if (File.Exists(executable64))
                {
                    ExeName = executable64;
                }
            }

            _serviceNotify = serviceNotify;
        }

        /// <summary>
        /// Create a WCF service host for this service.
        /// </summary>
        /// <returns>ServiceHost.</returns>
        public ServiceHost CreateServiceHost()
        {
            Ts.TraceInformation(
                "Loader contracts namespace = http://elretra.com/services/pcmoverloadercontracts/v2.0056");

            // Make host.
            ServiceHost serviceHost = null;
            var count = 2;
            while (serviceHost == null && count-- > 0)
            {
                try
                {
                    serviceHost = LlServiceHost.CreateHost<PcmoverLoaderServiceServiceHost>(
                        () => new PcmoverLoaderServiceServiceHost(this, Ts),
                        false);

                    if (serviceHost == null)
                    {
                        Ts.TraceCaller(Level.Error, "Host not created");
                    }
                    else
                    {
                        Ts.TraceInformation("Host created");
                    }
                }
                catch (Exception ex)
                {
                    Ts.TraceException(ex);
                    serviceHost = null;
                }

                if (serviceHost != null || count <= 0)
                {
                    continue;
                }

                Ts.TraceCaller(Level.Error, "Wait a second and try again");
                Thread.Sleep(1000);
            }

            return serviceHost;
        }

        /// <summary>
        /// Returns information about this loader.
        /// </summary>
        /// <param name="flags">Specify which information to return.</param>
        /// <returns>Loader information.</returns>
        LoaderInfo IPcmoverLoaderBase.GetLoaderInfo(LoaderInfoFlags flags)
        {
            // Prepare a response.
            var info = new LoaderInfo
            {
                ValidProperties = flags,
                IsService = true,
                StartTime = _startTime,
                State = _state,
                WindowsVersion = Environment.OSVersion.Version,
                MachineName = Environment.MachineName
            };

            if (flags.HasFlag(LoaderInfoFlags.PcmoverPath))
            {
                info.PcmoverPath = PcmoverPath;

                // Do accessible test for PcmoverPath on user account.
                var userIdentity = ServiceSecurityContext.Current?.WindowsIdentity;
                using (userIdentity?.Impersonate())
                {
                    info.IsPcmoverAccessible = IsAccessible(PcmoverPath);
                }
            }

            if (flags.HasFlag(LoaderInfoFlags.SystemCreationTime))
            {
                info.CreationTime = MachineAge.GetMyCreationTime();
            }

            if (flags.HasFlag(LoaderInfoFlags.RebootPending))
            {
                info.RebootPending = CheckRebootHelper.GetRebootPendingReasons(Ts);
            }

            if (flags.HasFlag(LoaderInfoFlags.SystemEnvVar))
            {
                info.EnvironmentVariables = Environment.GetEnvironmentVariables();
            }

            Ts.TraceVerbose($"Returning loader info for {flags}");

            return info;
        }

        /// <summary>
        /// Tell the service (ETH.exe) to load the PCmover host process.
        /// </summary>
        /// <param name="environment">Dictionary of environment variables to set on the new process.
        /// Treats 'null' as no changes to environment.</param>
        /// <returns>Status result.</returns>
        LoadResult IPcmoverLoaderBase.Load(IDictionary environment)
        {
            var scheme = OperationContext.Current?.Channel.LocalAddress.Uri.Scheme ?? string.Empty;
            return Load(
                PcmoverPath,
                environment,
                ServiceSecurityContext.Current?.WindowsIdentity,
                scheme);
        }

        /// <summary>
        /// Tell the service (ETH.exe) to load the PCmover host process.
        /// </summary>
        /// <param name="path">Path to the PCmover folder.</param>
        /// <param name="environment">Dictionary of environment variables to set on the new process.
        /// Treats 'null' as no changes to environment.</param>
        /// <param name="identity">Windows identity - User account that process is to run with.</param>
        /// <param name="scheme">Transport used for this connection (net.pipe or wcf.pipe)</param>
        /// <returns>Status result.</returns>
        public LoadResult Load(
            string path,
            IDictionary environment,
            WindowsIdentity identity,
            string scheme)
        {
            // Lock around state check.
            lock (_stateLock)
            {
                EventWaitHandle notifyEvent = null;
                ManualResetEvent notifyProcess = null;
                try
                {
                    Ts.TraceInformation("Processing Load request");

                    // Can't load if state is not unloaded!
                    if (_state != LoadState.NotLoaded)
                    {
                        Ts.TraceInformation($"Cannot load. State is {_state}.");
                        return LoadResult.InvalidState;
                    }

                    // Create new Stop signal and corresponding process argument.
                    var guid = Guid.NewGuid().ToString();

                    // Create a signal (named event) for the Stop signal.
                    var stopSignalName = "PcmoverLoad.Stop." + guid;
                    _signalStopEvent = new EventWaitHandle(
                        false,
                        EventResetMode.ManualReset,
                        stopSignalName);

                    // Create a signal (named event) for the Notify signal.
                    var notifyEventName = "PcmoverLoad.Notify." + guid;
                    notifyEvent = new EventWaitHandle(
                        false,
                        EventResetMode.ManualReset,
                        notifyEventName);

                    // Prepare arguments for child process.
                    var processId = Diagnostics.Process.GetCurrentProcess().Id.ToString();
                    var token = identity == null ? "0" : identity.Token.ToString();

                    // Path will ending with the directory separator character
                    if (path.EndsWith("\\"))
                    {
                        path += "\\";
                    }

                    var args = "\"" + path + "\" " +
                               stopSignalName + " " +
                               notifyEventName + " " +
                               processId + " " + token + " " + scheme;

                    // Start the new process.
                    Ts.TraceCaller("Launching " + ExeName + " " + args);
                    var startInfo = new Diagnostics.ProcessStartInfo(ExeName, args);
                    startInfo.UseShellExecute = false;
                    if (environment != null)
                    {
                        // Set any provided environment variables on the child process.
                        foreach (DictionaryEntry entry in environment)
                        {
                            var key = entry.Key.ToString().ToUpper();

                            // If the variable is on the do not replace list or remap PATH,
                            // then don't add them.
                            if (EnvLookup.Excluded6432Vars.Contains(key) || key == @"PATH")
                            {
                                continue;
                            }

                            startInfo.Environment[key] = entry.Value.ToString();
                        }
                    }

                    _process = Diagnostics.Process.Start(startInfo);

                    if (_process == null)
                    {
                        Ts.TraceInformation("Error trying to start host");
                        return LoadResult.ErrorStarting;
                    }

                    _state = LoadState.Transition;

                    // Wait for the process to notify us that it is fully loaded, or
                    //  to exit prematurely.
                    notifyProcess = new ManualResetEvent(false)
                    {
                        SafeWaitHandle =
                            new Microsoft.Win32.SafeHandles.SafeWaitHandle(_process.Handle, false)
                    };

                    var millisecondsTimeout = 60000;
                    var resultIndex = WaitHandle.WaitAny(
                        new WaitHandle[] { notifyEvent, notifyProcess },
                        millisecondsTimeout);

                    // Analyze the result.
                    if (resultIndex != 0)
                    {
                        LoadResult loadResult;
                        if (resultIndex == WaitHandle.WaitTimeout)
                        {
                            Ts.TraceInformation("Time out waiting for host to notify that it is done.");
                            _process.Kill();
                            loadResult = LoadResult.TimeOut;
                        }
                        else
                        {
                            loadResult = (LoadResult)_process.ExitCode;
                            Ts.TraceInformation($"Host terminated unexpectedly: {loadResult}");
                        }

                        _state = LoadState.NotLoaded;
                        _process.Dispose();
                        _process = null;
                        _signalStopEvent.Dispose();
                        _signalStopEvent = null;

                        return loadResult;
                    }

                    // Success.
                    Ts.TraceInformation("Host started");

                    _state = LoadState.Loaded;
                    _serviceNotify?.OnServiceStarted();

                    // Watch the process to see if it terminates. If it does, 
                    // we go back into NotLoaded state.
                    _process.EnableRaisingEvents = true;
                    var localProcess = _process;
                    localProcess.Exited += Process_Exited;
                    if (localProcess.HasExited)
                    {
                        // It's possible that the process will have already exited,
                        // so if it has, handle that case now.
                        Process_Exited(localProcess, null);
                    }

                    return LoadResult.Success;
                }
                catch (Exception ex)
                {
                    Ts.TraceException(ex);
                    if (_state != LoadState.Loaded)
                    {
                        _process?.Dispose();
                        _process = null;
                        _signalStopEvent?.Dispose();
                        _signalStopEvent = null;
                        _state = LoadState.NotLoaded;
                    }
                    return LoadResult.Exception;
                }
                finally
                {
                    notifyEvent?.Dispose();
                    notifyProcess?.Dispose();
                }
            }
        }

        /// <summary>
        /// Handles when the process that is loaded terminates.
        /// </summary>
        /// <param name="sender">The process.</param>
        /// <param name="e">The event arguments.</param>
        private void Process_Exited(object sender, EventArgs e)
        {
            lock (_stateLock)
            {
                // Raised by the process and, when it had already exited, by Load too: only once.
                if (sender != _process)
                {
                    return;
                }

                Ts.TraceInformation("Host process exited");

                _process = null;

                _signalStopEvent?.Dispose();
                _signalStopEvent = null;
                _state = LoadState.NotLoaded;
                _serviceNotify?.OnServiceStopped();
            }
        }

        /// <summary>
        /// Tell the service (ETH.exe) to release the PCmover host process.
        /// </summary>
        /// <returns>Status result.</returns>
        public LoadResult Unload()
        {
            // Lock around state check.
            lock (_stateLock)
            {
                Ts.TraceInformation("Processing Unload request");

                // Can't unload if state is not loaded!
                if (_state != LoadState.Loaded)
                {
                    Ts.TraceInformation($"Cannot unload. State is {_state}.");
                    return LoadResult.InvalidState;
                }

                _state = LoadState.Unloading;
                
                // Tell child process to shut down.
                // Should automatically return to unloaded when the process terminates.
                _signalStopEvent?.Set();

                return LoadResult.Success;
            }
        }

        /// <summary>
        /// Checks whether a path is accessible or not.
        /// </summary>
        /// <param name="path">Path to test accessibility.</param>
        /// <returns>True if the path is accessible, otherwise false.</returns>
        private bool IsAccessible(string path)
        {
            // Make sure the directory can be seen.
            return Directory.Exists(path);
        }

        /// <summary>
        /// Gets the uninstall key for the Loader.
        /// </summary>
        /// <returns>Product code - a GUID.</returns>
        private string GetProductCode()
        {
            using (var hklm = RegistryKey.OpenBaseKey(
                RegistryHive.LocalMachine,
                RegistryView.Registry32))
            {
                if (hklm != null)
                {
                    using (var loaderKey = hklm.OpenSubKey(
                        @"Software\Elretra\PCmoverLoader",
                        false))
                    {
                        if (loaderKey != null)
                        {
                            if (loaderKey.GetValue("ProductCode") is string result)
                            {
                                return result;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the uninstall string for the specified product code.
        /// </summary>
        /// <param name="productCode">Product code (GUID).</param>
        /// <returns>Command line.</returns>
        private string GetUninstallString(string productCode)
        {
            using (var hklm = RegistryKey.OpenBaseKey(
                RegistryHive.LocalMachine,
                RegistryView.Registry32))
            {
                if (hklm != null)
                {
                    using (var loaderKey = hklm.OpenSubKey(
                        @"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + productCode,
                        false))
                    {
                        if (loaderKey != null)
                        {
                            // First try quiet string.
                            if (loaderKey.GetValue("QuietUninstallString") is string quietString)
                            {
                                return quietString;
                            }

                            // Next try just uninstall string.
                            if (loaderKey.GetValue("UninstallString") is string result)
                            {
                                return result + @" /qn";
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Parse the executable from a command line.
        /// </summary>
        /// <param name="commandLine">Command line.</param>
        /// <returns>Process start info.</returns>
        private Diagnostics.ProcessStartInfo ParseCommandLine(string commandLine)
        {
            if (string.IsNullOrWhiteSpace(commandLine))
            {
                return null;
            }

            var cl = commandLine.Trim();

            string executable = null;
            string args = null;
            if (cl[0] == '\"')
            {
                // Find next ending quote.
                var i = cl.IndexOf('\"', 1);
                if (i > 0)
                {
                    executable = cl.Substring(1, i - 1);
                    args = cl.Substring(i + 1).Trim();
                }
            }
            else
            {
                // Find next space.
                var i = cl.IndexOf(' ');
                if (i > 0)
                {
                    executable = cl.Substring(0, i);
                    args = cl.Substring(i + 1).Trim();
                }
            }

            // If we haven't found a valid executable at this point,
            // whole thing is the executable!
            if (executable == null)
            {
                executable = cl;
            }

            // Put together arguments and return.
            return new Diagnostics.ProcessStartInfo(executable, args) { UseShellExecute = false, CreateNoWindow = true };
        }

        /// <summary>
        /// Uninstalls the Loader MSI.
        /// </summary>
        /// <returns>bool - True if uninstall started, otherwise false.</returns>
        public bool UninstallLoader()
        {
            // Get product code from registry.
            var productCode = GetProductCode();
            if (productCode == null)
            {
                Ts.TraceCaller(Level.Error, "Cannot find product code");
                return false;
            }

            // Get uninstall string from registry.
            var uninstallString =
                GetUninstallString(productCode);
            if (uninstallString == null)
            {
                Ts.TraceCaller(Level.Error, "Cannot find uninstall string");
                return false;
            }

            // Parse out the executable and arguments from the uninstall string.
            var startInfo = ParseCommandLine(uninstallString);
            if (startInfo == null)
            {
                Ts.TraceCaller(Level.Error, "Cannot parse uninstall string: " + uninstallString);
                return false;
            }

            // Start the process from the parsed command line.
            try
            {
                if (Diagnostics.Process.Start(startInfo) != null)
                {
                    Ts.TraceCaller("Uninstall underway");
                    _serviceNotify?.OnLoaderUninstalled();
                    return true;
                }
            }
            catch (Exception ex)
            {
                Ts.TraceException(ex);
            }

            Ts.TraceCaller(Level.Error, "Cannot start process " + uninstallString);
            return false;
        }
    }
}
