using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elretra.Pcmover.Contracts;

namespace TransferManager.MockServices
{
    /// <summary>
    /// Items of one kind under the handles the engine gives them, starting at 1; 0 is never a
    /// handle.
    /// </summary>
    public class HandleCollection<T> where T : class
    {
        /// <summary>
        /// Every access to the dictionary locks it, so the collection can be used from several
        /// threads at once.
        /// </summary>
        private readonly Dictionary<int, T> _items = new Dictionary<int, T>();
        private int _nextHandle = 1;

        public int Add(T item)
        {
            lock (_items)
            {
                // Handles only ever grow, so a deleted item's handle is never given to a later
                // item.
                var handle = _nextHandle++;
                _items[handle] = item;
                return handle;
            }
        }

        /// <summary>
        /// An unknown handle, 0 included, gives null rather than throwing.
        /// </summary>
        public T Get(int handle)
        {
            lock (_items)
                return _items.TryGetValue(handle, out var item) ? item : null;
        }

        public bool Delete(int handle)
        {
            lock (_items)
                return _items.Remove(handle);
        }

        /// <summary>
        /// Runs the match over a copy, outside the lock, so an item deleted meanwhile can still be
        /// returned; gives null if none matches.
        /// </summary>
        public T Find(Predicate<T> match) => Items.FirstOrDefault(item => match(item));

        /// <summary>
        /// Each read copies the values into a new list; changing that list leaves the collection as
        /// it is.
        /// </summary>
        public List<T> Items
        {
            get
            {
                lock (_items)
                    return _items.Values.ToList();
            }
        }

        /// <summary>
        /// Counts a fresh copy of the values.
        /// </summary>
        public int Count => Items.Count;

        /// <summary>
        /// The action runs over a copy, so it may add to or delete from this collection without
        /// breaking the loop.
        /// </summary>
        public void CallForEach(Action<T> action) => Items.ForEach(action);

        public void Clear()
        {
            lock (_items)
                _items.Clear();
        }
    }

    public class ServiceMachine
    {
        public ServiceMachine(string netName)
        {
            NetName = netName;
        }

        public int Handle { get; internal set; }

        public string NetName { get; }

        public MachineData Data => new MachineData { Handle = Handle, FriendlyName = NetName };
    }

    public class ServiceTask
    {
        public int Handle { get; internal set; }
        public ServiceMachine SrcServiceMachine { get; set; }
        public ServiceMachine DstServiceMachine { get; set; }
        public PcmTaskType TaskType { get; set; }
        public ServiceTransferMethodData TransferMethod { get; set; }

        /// <summary>
        /// A missing machine is reported as handle 0, which no machine ever has.
        /// </summary>
        public PcmTaskData Data => new PcmTaskData
        {
            Handle = Handle,
            SourceMachineHandle = SrcServiceMachine?.Handle ?? 0,
            TaskType = TaskType,
            DestMachineHandle = DstServiceMachine?.Handle ?? 0
        };
    }

    public class ServiceTransferMethodData
    {
        public int Handle { get; set; }
        public TransferMethodType TransferMethodType { get; set; }

        /// <summary>
        /// Only the handle is passed on; the method's type stays here.
        /// </summary>
        public TransferMethodData Data => new TransferMethodData { Handle = Handle };
    }

    public class ServiceNetworkTransferMethodData : ServiceTransferMethodData
    {
        public ServiceNetworkTransferMethodData(NetworkTransferMethodInfo info)
        {
            NetworkTransferMethod = info;
        }

        public NetworkTransferMethodInfo NetworkTransferMethod { get; set; }
    }

    /// <summary>
    /// A prompt that waits for the controller's SendCallbackReply.
    /// </summary>
    public class CallbackReply
    {
        private readonly MockPcmoverService _service;
        private readonly Func<int, Action<IPcmoverControlCallback>> _prompt;
        private readonly TaskCompletionSource<int> _result = new TaskCompletionSource<int>();

        public CallbackReply(MockPcmoverService service, Func<int, Action<IPcmoverControlCallback>> prompt)
        {
            _service = service;
            _prompt = prompt;
        }

        public int Handle { get; internal set; }

        public Task<int> Result => _result.Task;

        /// <summary>
        /// The first reply completes Result; later replies are ignored rather than throwing.
        /// </summary>
        public void SetResult(int result) => _result.TrySetResult(result);

        /// <summary>
        /// Asks, or asks again, whoever is controller now.
        /// </summary>
        public void Refresh() => _service.CallControlCallback(_prompt(Handle));
    }
}
