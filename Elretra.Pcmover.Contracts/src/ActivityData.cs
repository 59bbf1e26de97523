using System;
using System.Collections.Generic;

namespace Elretra.Pcmover.Contracts
{
    public class ActivityInfo
    {
        public int Handle { get; set; }
        public ActivityType Type { get; set; }
        public ActivityState State { get; set; }
        public int Phase { get; set; }
        public string PhaseString { get; set; }

        /// <summary>
        /// A CreationFailedReason when creation failed.
        /// </summary>
        public int FailureReason { get; set; }
        public string FailureReasonString { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Both times are UTC; convert them before showing local time.
        /// </summary>
        public DateTime StartTimeUtc { get; set; }
        public DateTime EndTimeUtc { get; set; }
        /// <summary>
        /// True for every end state, including the aliases Completed and Invalid; Idle, Active and
        /// CancelPending still count as running.
        /// </summary>
        public bool IsDone => State == ActivityState.Success || State == ActivityState.Failure || State == ActivityState.CreationFailed;
    }

    public class ProgressInfo
    {
        public DateTime TimeStampUtc { get; set; }
        public int TaskCode { get; set; }
        public int ActionCode { get; set; }
        public int ItemCode { get; set; }
        public string Task { get; set; }
        public string Action { get; set; }
        public string Item { get; set; }
        public int Percentage { get; set; }
        /// <summary>
        /// long, because byte counts past 2,147,483,647 (about 2 GB) would overflow an int.
        /// </summary>
        public long BytesProcessed { get; set; }
    }

    public class TransferActivityParameters
    {
        public int TransferMethodHandle { get; set; }
        public int FillTaskHandle { get; set; }
        public bool AllowUndo { get; set; }
    }

    public class ExpandSnapshotActivityParameters
    {
        public int MachineHandle { get; set; }
        public ItemType ItemType { get; set; }
        public bool RegularUsersOnly { get; set; }
        public bool ExpandGlobalCategories { get; set; }
    }

    public class AppInventoryStatus
    {
        public AppInventoryAmount Completed { get; set; }
    }

    public class TransferSpeeds
    {
    }

    public class ReportData
    {
    }

    public class ConnectableMachine
    {
        public string NetName { get; set; }
        public string FriendlyName { get; set; }
        public bool IsOld { get; set; }
        public int TransferMethodHandle { get; set; }
        public DiscoveredMachineStatus Status { get; set; }
    }
}
