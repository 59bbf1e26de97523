// Stand-in for the download service program: opens the v2.0056 DownloadServiceHost over the
// stand-in download manager and serves until it is killed.
using System.Diagnostics;
using System.Threading;
using Elretra.Download.Service;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;

namespace DownloadService
{
    public static class Program
    {
        public static void Main()
        {
            var ts = new LlTraceSource("DownloadService");
            ts.Listeners.Add(new ConsoleTraceListener(true));
            Trace.AutoFlush = true;
            LlServiceHost.CreateHost(() => new DownloadServiceHost(new DownloadManager(ts), ts), true);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
