using System;
using System.Collections.Generic;
using System.Threading;
using Elretra.Pcmover.CSCS.Pcmover;
using Elretra.Pcmover.CSCS.WmiProvider;
using SplitAndMerge;

namespace Elretra.Pcmover.CSCS.WmiHost
{
    /// <summary>
    /// Publishes this machine's script host through WMI, with the PCmover and WMI modules in each
    /// interpreter it makes, until Ctrl+C.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var modules = new List<ICscsModule> { new PcmoverModule() };
            modules.Add(new WmiProviderModule(modules, false));

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            stop.WaitOne();
            modules.ForEach(m => m.Terminate());
        }
    }
}
