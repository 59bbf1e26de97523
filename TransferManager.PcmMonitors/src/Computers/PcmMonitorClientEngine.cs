/*
 * Wraps one PcmMonitor's PCmover control session: the service is loaded through the monitor, a
 * control connection is opened, controller status can be taken, and PCmover is then initialized or
 * resumed. Setting Connection is what refreshes the base engine's PcmoverControlProxy. The
 * _isController flag is the state shared between BecomeController and CloseConnection, telling the
 * close path whether controller status must be given up first.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Elretra.Pcmover.ClientEngine;
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Helpers;
using PCmover.Infrastructure;
using TransferManager.Infrastructure;

namespace TransferManager.PcmMonitors.Computers
{
    public class PcmMonitorClientEngine : PcmoverClientEngine<IPcmoverControl>
    {
        public PcmMonitor Mon
        {
            get;
        }

        private IPcmoverControlConnection _connection;
        /// <summary>
        /// Setting this also sets PcmoverControlProxy to the new connection's ControlInterface, or
        /// to null when the value is null, keeping the two in step whenever the connection is
        /// replaced or cleared.
        /// </summary>
        protected IPcmoverControlConnection Connection
        {
            get => _connection;
            set
            {
                _connection = value;
                PcmoverControlProxy = _connection?.ControlInterface;
            }
        }

        /// <summary>
        /// True only after BecomeController succeeded; CloseConnection uses it to decide whether
        /// StopBeingController must be called.
        /// </summary>
        private bool _isController = false;

        public PcmMonitorClientEngine(PcmMonitor mon, LlTraceSource ts) : base(ts)
        {
            Mon = mon;
            HostName = Mon.HostName;
        }

        public Task<LoadPcmoverResultInfo> LoadPcmoverServiceAsync()
        {
            return Mon.LoadPcmoverServiceAsync(5000);
        }

        /// <summary>
        /// IsConnected stays false unless the service load reports Success and the returned
        /// connection is open. Any exception is traced and the partly filled result is returned, so
        /// LoadResult can be null when the load itself threw.
        /// </summary>
        public async Task<ConnectToPcmoverResultInfo> ConnectToControlAsync(IPcmoverControlCallback controlCallback)
        {
            var result = new ConnectToPcmoverResultInfo() { IsConnected = false };
            try
            {
                result.LoadResult = await Mon.LoadPcmoverServiceAsync(5000);
                if (result.LoadResult.Result == LoadPcmoverResult.Success)
                {
                    Connection = await Mon.GetPcmoverControlConnectionAsync(controlCallback);
                    result.IsConnected = Connection != null && Connection.IsOpen;
                }
            }
            catch(Exception ex)
            {
                Ts.TraceException(ex, "ConnectToControlAsync");
            }
            return result;
        }

        /// <summary>
        /// Connection is cleared after the try block, so even if StopBeingController or Close
        /// throws, the engine ends with no connection and a null proxy.
        /// </summary>
        public void CloseConnection()
        {
            try
            {
                if (_isController && HasControlInterface)
                {
                    ControlInterface.StopBeingController();
                }
                _isController = false;
                Connection?.Close();
            }
            catch (Exception ex)
            {
                Ts.TraceException(ex, "CloseConnection");
            }
            Connection = null;
        }

        /// <summary>
        /// With closeService true the PCmover app is asked to shut down; otherwise only controller
        /// status is dropped. CloseConnection runs in both cases.
        /// </summary>
        public void Shutdown(bool closeService)
        {
            if (closeService)
            {
                CodeHelper.trycatch(() =>
                {
                    ControlInterface.ShutdownPcmoverApp(true);
                });
            }
            else
            {
                CodeHelper.trycatch(() =>
                {
                    ControlInterface.StopBeingController();
                });
            }
            CloseConnection();
        }
        /// <summary>
        /// On success it records the controller name as a public property and sets _isController so
        /// a later close gives up control.
        /// </summary>
        public bool BecomeController()
        {
            if (!ControlInterface.BecomeController(Elretra.Service.Contracts.CallbackState.All))
            {
                Ts.TraceCaller("Cannot become controller", "BecomeController");
                return false;
            }
            ControlInterface.SetPublicProperty(PublicProperties.ControllerProperty, "TransferManager");
            _isController = true;
            return true;
        }

        /// <summary>
        /// Returns false with errorMessage set when service data can't be read, when the service is
        /// shutting down, or when initialization ends in any state but Ready. An Idle service is
        /// initialized here; any other state only sets IsResuming.
        /// </summary>
        public bool InitPcmover(PcmoverEdition edition, PolicyInfo policyInfo, out string errorMessage)
        {
            errorMessage = string.Empty;
            ServiceData = GetPcmoverServiceData();
            if( ServiceData == null )
            {
                errorMessage = "Cannot get Pcmover Service Data, probaby because of a CommunicationException";
                return false;
            }
            var state = ServiceData.PcmoverInfo.State;
            if (state == PcmoverState.ShuttingDown)
            {
                Ts.TraceCaller("PCmover service is shutting down, cannot initialize", "InitPcmover");
                errorMessage = "PCmover service is shutting down, cannot initialize";
                return false;
            }
            else if (state == PcmoverState.Idle)
            {
                IsResuming = false;
                bool usedPolicy = false;
                // The policy text comes from the first source available: an existing PolicyString,
                // then the Policy object, then the file at PolicyPath.
                if (string.IsNullOrWhiteSpace(policyInfo.PolicyString))
                {
                    if( policyInfo.Policy != null)
                    {
                        policyInfo.PolicyString = policyInfo.Policy.GetPolicyString();
                    }
                    else if (!string.IsNullOrWhiteSpace(policyInfo.PolicyPath))
                    {
                        CodeHelper.trycatch(() =>
                        {
                            policyInfo.PolicyString = File.ReadAllText(policyInfo.PolicyPath);
                        });
                    }
                }
                // usedPolicy is true only when there is policy text and SetPolicy accepts it; only
                // then does initData carry the policy-file marker.
                if (!string.IsNullOrWhiteSpace(policyInfo.PolicyString) && SetPolicy(policyInfo.PolicyString))
                {
                    usedPolicy = true;
                }
                var initData = new InitPcmoverData()
                {
                    Edition = edition,
                };
                if (usedPolicy) 
                {
                    initData.PolicyFile = "*SPF*"; 
                }
                // If the init call returns Initializing, the status is polled until it changes,
                // e.g. polls of Initializing, Initializing, Ready sleep 50 ms twice and leave the
                // loop with Ready.
                state = ControlInterface.InitPcmoverApp(initData);
                while (state == PcmoverState.Initializing)
                {
                    state = ControlInterface.GetPcmoverStatus().State;
                    if (state == PcmoverState.Initializing)
                    {
                        Thread.Sleep(50);
                    }
                }
                if (state != PcmoverState.Ready)
                {
                    Ts.TraceCaller($"Unexpected PCmover state: {state.ToString()}", "InitPcmover");
                    errorMessage = $"Unexpected PCmover state: {state.ToString()}";
                    return false;
                }
            }
            else
            {
                IsResuming = true;
            }
            return true;
        }
    }
}
