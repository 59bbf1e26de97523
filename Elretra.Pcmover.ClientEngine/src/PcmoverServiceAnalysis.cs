using System.Collections.Generic;
using System.Linq;
using Elretra.Pcmover.Contracts;

namespace Elretra.Pcmover.ClientEngine
{
    /// <summary>
    /// What an engine holds at one time: its status, machines, tasks, transfer methods, activities
    /// and public properties.
    /// </summary>
    public class PcmoverTransferState
    {
        public PcmoverStatusInfo PcmoverInfo { get; set; }

        public MachineData ThisMachine { get; set; }

        public List<MachineData> Machines { get; set; } = new List<MachineData>();

        public List<PcmTaskData> Tasks { get; set; } = new List<PcmTaskData>();

        public List<TransferMethodData> TransferMethods { get; set; } = new List<TransferMethodData>();

        public List<ActivityInfo> Activities { get; set; } = new List<ActivityInfo>();

        public Dictionary<string, string> PublicProperties { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// The transfer's state in words, as the one who analyzed it put it.
        /// </summary>
        public string TransferState { get; set; }
    }

    /// <summary>
    /// Answers about the engine's state: its activities, the machine each belongs to, and the
    /// transfer's id.
    /// </summary>
    public class PcmoverServiceAnalysis : PcmoverTransferState
    {
        /// <summary>
        /// The machine handle of each machine's activity, by activity handle.
        /// </summary>
        public Dictionary<int, int> ActivityMachineHandles { get; set; } = new Dictionary<int, int>();

        public string TransferId => PublicProperties.TryGetValue(Contracts.PublicProperties.TransferIdProperty, out var id) ? id : null;

        public ActivityInfo GetActivity(ActivityType type) => Activities.FirstOrDefault(a => a.Type == type);

        public ActivityInfo GetMachineActivity(ActivityType type, int machineHandle) =>
            Activities.FirstOrDefault(a => a.Type == type &&
                ActivityMachineHandles.TryGetValue(a.Handle, out var handle) && handle == machineHandle);
    }
}
