using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Elretra.Pcmover.Contracts
{
    public class PcmTaskData
    {
        public int Handle { get; set; }
        public PcmTaskType TaskType { get; set; }
        public int SourceMachineHandle { get; set; }
        public int DestMachineHandle { get; set; }
    }

    /// <summary>
    /// The handle of a new fill task, or why none was made.
    /// </summary>
    [DataContract]
    public class FillTaskData
    {
        /// <summary>
        /// Success: TaskHandle is set, Result keeps its default value and Message stays null.
        /// </summary>
        public FillTaskData(int taskHandle)
        {
            TaskHandle = taskHandle;
        }

        /// <summary>
        /// Failure: TaskHandle stays 0, so read Result before using the handle.
        /// </summary>
        public FillTaskData(FillTaskResult result, string message)
        {
            Result = result;
            Message = message;
        }

        /// <summary>
        /// Private setters are still filled on the receiving side, because the data contract
        /// serializer sets [DataMember] members whatever their access. A member without
        /// [DataMember] would not be sent at all, since this class is marked [DataContract].
        /// </summary>
        [DataMember] public FillTaskResult Result { get; private set; }
        [DataMember] public string Message { get; private set; }
        [DataMember] public int TaskHandle { get; private set; }
    }

    public class TaskStats
    {
        public ContainerStats Disk { get; set; }
        public ContainerStats Registry { get; set; }
        public List<DriveSpaceRequired> DriveSpaceRequired { get; set; }
    }

    public class ContainerStats
    {
        public int NumContainers { get; set; }
        public int NumItems { get; set; }
        /// <summary>
        /// TotalSize is a long, while the two counts above it are ints.
        /// </summary>
        public long TotalSize { get; set; }
    }

    public class MiscSettingsData
    {
        public List<MiscSettingsGroupData> Groups { get; set; }
    }

    public class MiscSettingsGroupData
    {
    }

    public class MiscSettingData
    {
    }

    public class CustomizationData
    {
        public CustomizationResult Result { get; set; }
    }

    public class FinishTransferData
    {
        public bool Succeeded { get; set; }
        public string FailureReason { get; set; }
    }

    public class AuthorizationInfo
    {
        public bool IsAuthorized { get; set; }
    }

    public class AuthorizationRequestData
    {
        public string SerialNumber { get; set; }
        public string ValidationCode { get; set; }
        public string User { get; set; }
        public string Email { get; set; }
    }

    public class ValidationResult
    {
        public bool IsAuthorized { get; set; }
        public int ErrorCode { get; set; }
        public bool IsPreValidated { get; set; }
    }

    public class TaskAlertData
    {
        /// <summary>
        /// Used as the alert kind by PolicyGetInteractiveAlert and TaskPostAlerts.
        /// </summary>
        public enum AlertType
        {
        }
    }

    public class DriveData
    {
    }

    public class DrivePair
    {
    }

    public class ItemFilterData
    {
    }

    public class CountDetail
    {
    }

    public class TransferrableContainerData
    {
    }

    public class TransferContainerData
    {
    }

    public class TaskSummaryData
    {
    }

    public class TransferProcessResult
    {
    }
}
