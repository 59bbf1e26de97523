using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Helpers;

namespace Elretra.Pcmover.ClientEngine
{
    /// <summary>
    /// A client that drives one engine through its control interface.
    /// </summary>
    public abstract class PcmoverClientEngine<T> : IPcmoverClientEngine where T : IPcmoverControl
    {
        /// <summary>
        /// The policy goes to the engine in pages of this many characters.
        /// </summary>
        private const int PolicyPageSize = 4096;

        protected PcmoverClientEngine(LlTraceSource ts)
        {
            Ts = ts;
        }

        public LlTraceSource Ts { get; }

        public string HostName { get; set; }

        public T PcmoverControlProxy { get; set; }

        public bool HasControlInterface => PcmoverControlProxy != null;

        public T ControlInterface => PcmoverControlProxy;

        IPcmoverControl IPcmoverClientEngine.ControlInterface => PcmoverControlProxy;

        public ActivityClientCollection ActivityClients { get; } = new ActivityClientCollection();

        public PcmoverServiceAnalysis ServiceData { get; set; }

        /// <summary>
        /// What the engine calls back on this client's control channel.
        /// </summary>
        public IPcmoverControlCallback PcmoverControlCallback { get; protected set; }

        public MachineData ThisMachine { get; set; }

        /// <summary>
        /// True when the engine was already past initialization, so its transfer goes on.
        /// </summary>
        public bool IsResuming { get; set; }

        /// <summary>
        /// Reads the engine's state; null when it can't be reached.
        /// </summary>
        public PcmoverServiceAnalysis GetPcmoverServiceData()
        {
            if (!HasControlInterface)
                return null;
            try
            {
                var control = ControlInterface;
                var data = new PcmoverServiceAnalysis
                {
                    PcmoverInfo = control.GetPcmoverStatus(),
                    ThisMachine = control.GetThisMachine(),
                    Machines = control.GetAllMachineData()?.ToList() ?? new List<MachineData>(),
                    Tasks = control.GetAllTaskData()?.ToList() ?? new List<PcmTaskData>(),
                    TransferMethods = control.GetAllTransferMethodData()?.ToList() ?? new List<TransferMethodData>(),
                    Activities = control.GetAllActivityInfo()?.ToList() ?? new List<ActivityInfo>(),
                    PublicProperties = control.GetAllPublicProperties()?.ToDictionary(p => p.Key, p => p.Value) ?? new Dictionary<string, string>()
                };
                foreach (var activity in data.Activities)
                {
                    var machineHandle = control.GetActivityMachineHandle(activity.Handle);
                    if (machineHandle != 0)
                        data.ActivityMachineHandles[activity.Handle] = machineHandle;
                }
                return data;
            }
            catch (CommunicationException ex)
            {
                Ts.TraceException(ex, nameof(GetPcmoverServiceData));
                return null;
            }
        }

        /// <summary>
        /// Creates one transfer method of each type, with the network password where one is
        /// given, and returns the handles of those the engine created.
        /// </summary>
        public IEnumerable<int> CreateTransferMethods(IEnumerable<TransferMethodType> types, string networkPassword)
        {
            var handles = new List<int>();
            foreach (var type in types)
            {
                var handle = ControlInterface.CreateTransferMethod(type);
                if (handle == 0)
                    continue;
                if (networkPassword != null)
                    ControlInterface.SetNetworkTransferMethodInfo(handle,
                        new NetworkTransferMethodInfo { bSecure = type == TransferMethodType.TcpIpSsl, Password = networkPassword });
                handles.Add(handle);
            }
            return handles;
        }

        /// <summary>
        /// Runs a call to the engine; a lost channel goes to OnCommunicationException instead of
        /// to the caller.
        /// </summary>
        public void CatchCommEx(Action action, string caller)
        {
            try
            {
                action();
            }
            catch (Exception ex) when (ex is CommunicationException || ex is TimeoutException)
            {
                Ts.TraceException(ex, caller);
                OnCommunicationException(ex);
            }
        }

        public virtual void OnCommunicationException(Exception ex)
        {
        }

        public string GetDefaultCertificateName() => ControlInterface.GetDefaultCertificateName();

        /// <summary>
        /// Sends the policy to the engine, page by page.
        /// </summary>
        public bool SetPolicy(string policy)
        {
            for (int start = 0; start == 0 || start < policy.Length; start += PolicyPageSize)
            {
                var page = policy.Substring(start, Math.Min(PolicyPageSize, policy.Length - start));
                if (!ControlInterface.SetPolicy(page, policy.Length, start == 0, start + PolicyPageSize >= policy.Length))
                    return false;
            }
            return true;
        }
    }
}
