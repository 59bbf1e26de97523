/*
 * Defines one operation that connects to a control service at a WCF endpoint address and registers
 * a callback object.
 */
using System.ServiceModel;
using Elretra.Pcmover.Contracts;

namespace PCmover.Infrastructure
{
    public interface IConnectToPcmoverService
    {
        IPcmoverControl ConnectToPcmoverControl(EndpointAddress endpointAddress, IPcmoverControlCallback callback);
    }
}
