using Elretra.Pcmover.Contracts;

namespace Elretra.Pcmover.ClientEngine
{
    /// <summary>
    /// A connection through which an engine can be driven.
    /// </summary>
    public interface IPcmoverController
    {
        string HostName { get; }

        IPcmoverControl ControlInterface { get; }
    }
}
