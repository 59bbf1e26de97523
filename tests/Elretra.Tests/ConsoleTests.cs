using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;
using Elretra.Pcmover.Client.Cscs;
using Elretra.Pcmover.Hosts.ExternalProcess.Infrastructure;
using Xunit;

namespace Elretra.Tests
{
    /// <summary>
    /// The console program, with lines typed at its prompt and its output read back.
    /// </summary>
    public sealed class ConsoleSession : IDisposable
    {
        /// <summary>
        /// ReadLine blocks until a line is queued. After CompleteAdding it returns null once the
        /// queue is empty, and Dispose relies on that so the console thread can finish before Join.
        /// </summary>
        private class Keyboard : TextReader
        {
            public readonly BlockingCollection<string> Lines = new BlockingCollection<string>();
            public override string ReadLine() => Lines.TryTake(out var line, Timeout.Infinite) ? line : null;
        }

        private const string Prompt = "PCmover> ";
        private readonly Keyboard _keyboard = new Keyboard();
        private readonly StringBuilder _output = new StringBuilder();
        private readonly TextReader _in = Console.In;
        private readonly TextWriter _out = Console.Out;
        private readonly Thread _console;
        private int _read;
        private int _waited;

        public ConsoleSession()
        {
            Console.SetIn(_keyboard);
            // The console thread writes here while the test thread reads the text back, so writes
            // go through a synchronized wrapper.
            Console.SetOut(TextWriter.Synchronized(new StringWriter(_output)));
            _console = new Thread(() => new PcmoverConsoleApp().Run(new string[0]));
            _console.Start();
            // Waits for the startup prompt so that Type's prompt count starts from settled output.
            // Otherwise the first Type could take the startup prompt as its answer.
            Until(() => Prompts() > 0);
        }

        private string Output()
        {
            lock (_output)
                return _output.ToString();
        }

        /// <summary>
        /// Counts every occurrence of the prompt, including one inside other written text. The
        /// search restarts one character on, so each occurrence counts once.
        /// </summary>
        private int Prompts()
        {
            var output = Output();
            var count = 0;
            for (var i = output.IndexOf(Prompt); i >= 0; i = output.IndexOf(Prompt, i + 1))
                count++;
            return count;
        }

        /// <summary>
        /// Polls up to 200 times, 50 ms apart, which is about 10 s. It then checks once more so
        /// that a condition met on the last sleep still passes.
        /// </summary>
        private static void Until(Func<bool> done)
        {
            for (var i = 0; i < 200 && !done(); i++)
                Thread.Sleep(50);
            if (!done())
                throw new TimeoutException("The console did not answer");
        }

        /// <summary>
        /// Types the line and returns what the console wrote until its next prompt.
        /// </summary>
        public string Type(string line)
        {
            // Counted before the line is queued, so the wait is for the prompt that follows this
            // line.
            var prompts = Prompts();
            _keyboard.Lines.Add(line);
            Until(() => Prompts() > prompts);
            var output = Output();
            // The answer runs from the end of the previous answer to the last prompt, so text
            // written by callbacks in between is included. With _read 9 and output "PCmover>
            // 3\nPCmover> ", the last prompt is at 11 and the answer is "3\n".
            var answer = output.Substring(_read, output.LastIndexOf(Prompt) - _read);
            // Includes the trailing prompt, so the next answer starts after it.
            _read = output.Length;
            return answer;
        }

        /// <summary>
        /// Waits for text that a callback writes, whenever it comes.
        /// </summary>
        public void WaitFor(string expected)
        {
            // _waited is separate from _read, so Type never consumes text a WaitFor still needs.
            // It moves past each match, so waiting twice for the same text needs a second
            // occurrence.
            Until(() => Output().IndexOf(expected, _waited) >= 0);
            _waited = Output().IndexOf(expected, _waited) + expected.Length;
        }

        public void Dispose()
        {
            // Ending the keyboard lets the console thread return before Join. The real console is
            // restored only after Join, so that thread never writes to it.
            _keyboard.Lines.CompleteAdding();
            _console.Join();
            Console.SetIn(_in);
            Console.SetOut(_out);
        }
    }

    public class ConsoleTests
    {
        private class Notify : IServiceNotify
        {
            public void OnServiceStarted() { }
            public void OnServiceStopped() { }
            public void OnLoaderUninstalled() { }
        }

        [Fact]
        public void LoaderIsReachedFromThePrompt()
        {
            // The loader host is opened before the console connects to it, and it is closed in
            // finally even if the session fails.
            var host = new PcmoverLoadManager(new Notify()).CreateServiceHost();
            try
            {
                using (var console = new ConsoleSession())
                {
                    console.Type("function cb(ok, msg) { print(\"loader \", ok, \" \", msg); }");
                    console.Type("l = GetLoaderService(); l.StartConnection(\"cb\");");
                    console.WaitFor("loader 1 Connected");
                    Assert.Contains("MachineName: " + Environment.MachineName, console.Type("l.LoaderInterface.GetLoaderInfo(1)"));
                    // The console prints a true comparison as 1.
                    Assert.EndsWith("1", console.Type("l.LoaderInterface.Unload() == \"InvalidState\"").Trim());
                    console.Type("l.StartConnection(\"cb\")");
                    console.WaitFor("loader 1 Already connected");
                    console.Type("u = GetLoaderUi(); u.StartConnection(\"cb\")");
                    // Only the loader service host is open here, so the UI connection reports
                    // failure with ok 0.
                    console.WaitFor("loader 0 ");
                    Assert.Contains("Error: Unknown function nosuch", console.Type("nosuch(1)"));
                    Assert.Contains("Error: cb expects 2 arguments, got 1", console.Type("cb(1)"));
                    Assert.EndsWith("3", console.Type("1 + 2").Trim());
                }
            }
            finally
            {
                host.Close();
            }
        }

        /// <summary>
        /// Polls up to 50 times, 100 ms apart, and returns without failing. The State assertion
        /// after it catches an activity that never finished.
        /// </summary>
        private static void UntilDone(ConsoleSession console, string activity)
        {
            for (var i = 0; i < 50 && !console.Type($"c.GetActivityInfo({activity}).IsDone").Trim().EndsWith("1"); i++)
                Thread.Sleep(100);
        }

        [Fact]
        public void EngineIsDrivenFromThePromptAndItsPromptsAnswered()
        {
            using (new StandInProcess("PcmoverEngine.exe", 29728))
            using (var console = new ConsoleSession())
            {
                console.Type("function cb(ok, msg) { print(\"engine \", ok, \" \", msg); }");
                console.Type("p = GetPcmover(); p.Events.StartCollectingEvents(); p.StartConnection(\"cb\");");
                console.WaitFor("engine 1 Connected");
                console.Type("c = p.ControlInterface; c.BecomeController(1)");
                console.Type("c.InitPcmoverApp(null)");
                Assert.Contains(": PcmoverStatusChanged:", console.Type("p.Events.GetPendingEvents()"));
                console.Type("tm = c.CreateTransferMethod(0); a = c.CreateGetSnapshotActivity(tm).Handle");

                // With no handler the engine's message box gets its default answer, OK.
                console.Type("c.StartActivity(a)");
                UntilDone(console, "a");
                Assert.EndsWith("1", console.Type("c.GetActivityInfo(a).State == \"Success\"").Trim());
                Assert.Contains(": ActivityChanged:Changed,", console.Type("p.Events.GetPendingEvents()"));

                // A handler answers for itself, here later and with Cancel.
                console.Type("function onBox(h, msg, type, help, def) { box = h; print(\"asked \", msg); }");
                console.Type("p.ControlCallbacks.UiMessageBox = \"onBox\"; b = c.CreateGetSnapshotActivity(tm).Handle; c.StartActivity(b)");
                console.WaitFor("asked Start PCmover");
                // box holds the reply handle that onBox saved.
                console.Type("c.SendCallbackReply(box, 2)");
                UntilDone(console, "b");
                Assert.EndsWith("1", console.Type("c.GetActivityInfo(b).State == \"Failure\"").Trim());
            }
        }

        [Fact]
        public void DownloadAndUnifiedAreReachedFromThePrompt()
        {
            using (var console = new ConsoleSession())
            {
                console.Type("function cb(ok, msg) { print(\"download \", ok); }");
                // The download service is reached by its named pipe, which Mono cannot open.
                console.Type("d = GetDownload(); d.StartConnection(\"cb\")");
                console.WaitFor("download 0");
                // A failed connection leaves ControlInterface null.
                Assert.EndsWith("1", console.Type("d.ControlInterface == null").Trim());

                console.Type("u = GetUnified(); u.Events.StartCollectingEvents(); u.ConfigureMonitorCallbacksUnified(1)");
                Assert.EndsWith("None", console.Type("u.GetAvailableContracts()").Trim());
            }
        }
    }
}
