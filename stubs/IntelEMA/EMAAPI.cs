// Stand-in for the Intel EMA server and its client library (IntelEMA): only the members that the
// project calls. Its one endpoint is this machine, whose EMA agent runs scripts in this machine's
// script host (the WMI provider's ScriptInstance, called directly, as there is no WMI here). It
// manages no power and installs nothing: PCmover counts as installed where the script host runs.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;
using Elretra.Pcmover.CSCS.Pcmover;
using Elretra.Pcmover.CSCS.WmiProvider;
using SplitAndMerge;

namespace IntelEMA
{
    public class EndpointData
    {
        public string EndpointId { get; set; }
        public string ComputerName { get; set; }
        public string EndpointGroupName { get; set; }
        public int? PowerState { get; set; }
        public bool? IsConnected { get; set; }
        public bool? IsCiraConnected { get; set; }
    }

    public class EndpointGroup
    {
        public string Name { get; set; }
    }

    public class ScriptInterpreter
    {
        public string InterpreterID { get; set; }
        public string EventID { get; set; }
    }

    /// <summary>
    /// A script's outcome on an endpoint: Result 0 is success, and Text is the script's value or
    /// the error; Output is what it printed.
    /// </summary>
    public class ScriptReturnedData
    {
        public int Result { get; set; }
        public string Text { get; set; }
        public string Output { get; set; }
    }

    public enum InstallState
    {
        Unknown,
        NotInstalled,
        Installed,
        Error,
        Timeout,

        UNKNOWN = Unknown,
        UNINSTALLED = NotInstalled,
        INSTALLED = Installed,
        ERROR = Error
    }

    public enum PowerOptionsEnum
    {
    }

    public enum PowerStateEnum
    {
        On,
        RSoft,
        RHard
    }

    public enum ChangePowerState
    {
        PowerOn,
        PowerCycle,
        Hibernate,
        PowerOff
    }

    public enum PCmoverStatus
    {
        NotInstalled,
        Installed,
        Running
    }

    public class ConnectableEndpoint : INotifyPropertyChanged
    {
        private PCmoverStatus _status;

        public ConnectableEndpoint(EndpointData endpointData)
        {
            EndpointData = endpointData;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public EndpointData EndpointData { get; }

        public PowerStateEnum State => (PowerStateEnum)(EndpointData.PowerState ?? 0);

        public PCmoverStatus Status
        {
            get => _status;
            set
            {
                _status = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Status)));
            }
        }
    }

    public class EMAAPI
    {
        private static readonly Lazy<ScriptInstance> ScriptHost = new Lazy<ScriptInstance>(() =>
        {
            var modules = new List<ICscsModule> { new PcmoverModule() };
            var wmi = new WmiProviderModule(modules, false);
            modules.Add(wmi);
            return new ScriptInstance(wmi, Process.GetCurrentProcess().Id.ToString(), false);
        });

        private readonly EndpointData _thisMachine = new EndpointData
        {
            EndpointId = "1",
            ComputerName = Environment.MachineName,
            EndpointGroupName = "Default",
            PowerState = 0,
            IsConnected = true,
            IsCiraConnected = false
        };

        public EMAAPI(string server)
        {
            Server = server;
        }

        public string Server { get; }

        public bool IsAuthenticated { get; private set; }

        /// <summary>
        /// Any non-empty username and password count as authenticated in this stub, and no request
        /// goes to Server; the real client has the EMA server check the credentials.
        /// </summary>
        public Task<HttpStatusCode> AuthenticateAsync(string username, string password)
        {
            IsAuthenticated = !string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password);
            return Task.FromResult(IsAuthenticated ? HttpStatusCode.OK : HttpStatusCode.Unauthorized);
        }

        public Task<List<EndpointData>> GetEndpointsAsync() =>
            Task.FromResult(new List<EndpointData> { _thisMachine });

        public Task<List<EndpointGroup>> GetEndpointGroupsAsync() =>
            Task.FromResult(new List<EndpointGroup> { new EndpointGroup { Name = _thisMachine.EndpointGroupName } });

        private bool IsThisMachine(EndpointData endpoint) => endpoint?.EndpointId == _thisMachine.EndpointId;

        public Task<InstallState> GetInstallStateAsync(EndpointData endpoint) =>
            Task.FromResult(IsThisMachine(endpoint) ? InstallState.Installed : InstallState.Unknown);

        public Task<InstallState> InstallPCmoverAsync(EndpointData endpoint) => GetInstallStateAsync(endpoint);

        /// <summary>
        /// 1 on success, 2 on failure; there is no power management here.
        /// </summary>
        public Task<int> DoPowerAsync(EndpointData endpoint, PowerOptionsEnum powerOption) => Task.FromResult(2);

        /// <summary>
        /// The endpoint's script host, or -1 where there is none.
        /// </summary>
        public Task<int> DoGetScriptInstanceAsync(EndpointData endpoint) =>
            Task.FromResult(IsThisMachine(endpoint) ? int.Parse(ScriptHost.Value.Id) : -1);

        /// <summary>
        /// This stub ignores the endpoint and scriptID and always creates the interpreter in this
        /// machine's script host; the real client creates it on the agent of the endpoint it is
        /// given.
        /// </summary>
        public Task<ScriptInterpreter> doScriptCreateInterpreterAsync(EndpointData endpoint, int scriptID)
        {
            var interpreterId = ScriptHost.Value.CreateInterpreter(-1, out var eventId);
            ScriptHost.Value.EnableOutputCollection(interpreterId, true);
            return Task.FromResult(new ScriptInterpreter { InterpreterID = interpreterId, EventID = eventId });
        }

        /// <summary>
        /// The endpoint and scriptID are ignored here as well: the script runs on a pool thread in
        /// this process, not on the endpoint's agent.
        /// </summary>
        public Task<ScriptReturnedData> DoSendScriptAsync(EndpointData endpoint, string scriptCommand, int scriptID, string interpreterID)
        {
            return Task.Run(() =>
            {
                var result = ScriptHost.Value.ProcessScript(interpreterID, scriptCommand, out var text);
                return new ScriptReturnedData { Result = result, Text = text, Output = ScriptHost.Value.GetPendingOutput(interpreterID) };
            });
        }
    }
}
