using Elretra.Pcmover.Contracts;

namespace Elretra.Pcmover.ClientEngine
{
    /// <summary>
    /// A client of one engine: its control interface and the clients of its activities.
    /// </summary>
    public interface IPcmoverClientEngine
    {
        IPcmoverControl ControlInterface { get; }

        ActivityClientCollection ActivityClients { get; }
    }
}
