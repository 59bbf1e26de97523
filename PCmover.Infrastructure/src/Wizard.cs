using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using Elretra.Pcmover.Contracts;
using Prism.Events;
using Unity;

namespace PCmover.Infrastructure
{
    /// <summary>
    /// A module that a wizard initializes in its own container.
    /// </summary>
    public interface IPcmoverModule
    {
        bool DeferredInitialize(IUnityContainer container);
    }

    /// <summary>
    /// A client engine module: it registers the engine that the wizard drives.
    /// </summary>
    public interface IClientEngineLiveModule : IPcmoverModule
    {
        void RegisterPcmoverEngine(IUnityContainer container);
    }

    /// <summary>
    /// The client engine module that reaches the engine over WCF.
    /// </summary>
    public interface IClientEngineWcfModule : IClientEngineLiveModule
    {
    }

    /// <summary>
    /// The client engine module that reaches the engine over a script channel.
    /// </summary>
    public interface IClientEngineScrModule : IClientEngineLiveModule
    {
    }

    /// <summary>
    /// The engine that a wizard drives.
    /// </summary>
    public interface IPCmoverEngine
    {
        Task<bool> ConnectToPcmoverServiceAsync();

        IEnumerable<ApplicationInfo> ApplicationList { get; }
    }

    /// <summary>
    /// Where and how a wizard's engine reaches the migration engine.
    /// </summary>
    public interface IEngineParameters
    {
        EndpointAddress PcmoverServiceAddress { get; }

        IConnectToService ConnectToService { get; }

        string ConnectionId { get; }
    }

    /// <summary>
    /// How a transfer ended, or that it goes on.
    /// </summary>
    public enum TransferStateEnum
    {
        InProgress,
        Completed,
        Failed,
        Cancelled
    }

    /// <summary>
    /// What an edition of the product offers.
    /// </summary>
    public interface IEditionData
    {
        VProFeature VPro { get; }
    }

    public interface IEditionModule
    {
        IEditionData Data { get; }

        void InitData(DefaultPolicy policy);
    }

    public class BaseEditionData : IEditionData
    {
        public VProFeature VPro { get; protected set; } = new VProFeature(null);
    }

    /// <summary>
    /// The vPro popup that an edition offers; none when its type is null.
    /// </summary>
    public class VProFeature
    {
        public VProFeature(Type popupType)
        {
            PopupType = popupType;
        }

        public Type PopupType { get; }

        public bool IsAvailable => PopupType != null;
    }
}

namespace PCmover.Infrastructure.Events
{
    /// <summary>
    /// The wizard asks the old computer's engine to connect to this computer.
    /// </summary>
    public class ReverseConnectionArgs
    {
        public ConnectableMachine machine;
        public bool SetDirection;
        public bool UseSSL;
    }

    public class RequestReverseConnection : PubSubEvent<ReverseConnectionArgs>
    {
    }

    /// <summary>
    /// How a wizard asks its engine to shut down: the transfer's state then, and whether the
    /// engine's service ends too.
    /// </summary>
    public class ShutdownEventArgs
    {
        public TransferStateEnum TransferState { get; set; }

        public bool TerminateService { get; set; }
    }

    public class ProcessShutdownRequest : PubSubEvent<ShutdownEventArgs>
    {
    }

    /// <summary>
    /// The engine has shut down.
    /// </summary>
    public class ShutdownEvent : PubSubEvent
    {
    }

    public class TransferStateChanged : PubSubEvent<TransferStateEnum>
    {
    }
}

namespace PCmover.Infrastructure.EngineEvents
{
    /// <summary>
    /// The engine's transfer ended.
    /// </summary>
    public class TransferComplete : PubSubEvent<TransferCompleteInfo>
    {
    }

    /// <summary>
    /// The engine could not authorize the transfer; the subscriber answers through ResumeAction.
    /// </summary>
    public class AuthorizationError : PubSubEvent<AuthorizationErrorEventArgs>
    {
    }

    /// <summary>
    /// The engine analyzed the computer; the figures of what it would transfer.
    /// </summary>
    public class AnalyzeComputerEvent : PubSubEvent<TaskStats>
    {
    }
}

namespace PCmover.Infrastructure
{
    public class TransferCompleteInfo
    {
        public ActivityInfo ActivityInfo { get; set; }
    }

    public class AuthorizationErrorEventArgs
    {
        public ValidationResult Result { get; set; }

        /// <summary>
        /// Answers the engine: true to try again.
        /// </summary>
        public Action<bool> ResumeAction { get; set; }
    }
}

namespace PCmover.Infrastructure
{
    /// <summary>
    /// What the vPro popup is opened with: the EMA server's settings from the policy, and where the
    /// old computer that the user chose goes, or null when the user cancels.
    /// </summary>
    public class VProPopupData
    {
        public EnginePolicy.ConnectionPolicy.EMA EMASettings { get; set; }

        public System.Threading.Tasks.TaskCompletionSource<ConnectableMachine> SelectedMachineTcs { get; } =
            new System.Threading.Tasks.TaskCompletionSource<ConnectableMachine>();
    }
}
