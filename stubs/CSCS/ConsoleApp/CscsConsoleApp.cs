// Stand-in for the CSCS console (CSCS.ConsoleApp), written from its callers: runs a script file
// named on the command line, or reads script lines at the prompt until the input ends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SplitAndMerge;

namespace CSCS.ConsoleApp
{
    public class CscsConsoleApp
    {
        /// <summary>
        /// The stand-in has no debugger to start.
        /// </summary>
        protected bool _startDebugger = true;

        protected virtual List<ICscsModule> GetModuleList() => new List<ICscsModule>();

        protected virtual void SetupMono()
        {
        }

        protected virtual string GetPrompt() => "> ";

        public int Run(string[] args)
        {
            SetupMono();
            var interpreter = new Interpreter(0);
            interpreter.OnOutput += (s, e) => Console.Write(e.Output);
            var modules = GetModuleList();
            modules.ForEach(m => m.CreateInstance(interpreter));
            try
            {
                if (args.Length > 0)
                {
                    return Execute(interpreter, File.ReadAllText(args[0]), args[0]) ? 0 : 1;
                }

                var pending = string.Empty;
                while (true)
                {
                    Console.Write(pending.Length == 0 ? GetPrompt() : "... ");
                    var line = Console.ReadLine();
                    if (line == null)
                        return 0;
                    pending += line + "\n";
                    // A line that opens more braces than it closes goes on on the next line.
                    if (pending.Count(c => c == '{') > pending.Count(c => c == '}'))
                        continue;
                    Execute(interpreter, pending, string.Empty);
                    pending = string.Empty;
                }
            }
            finally
            {
                modules.ForEach(m => m.Terminate());
            }
        }

        private static bool Execute(Interpreter interpreter, string script, string filename)
        {
            try
            {
                var result = interpreter.Process(script, filename, true, null).ToString();
                if (result.Length > 0)
                    Console.WriteLine(result);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                interpreter.InvalidateStacksAfterLevel(0);
                return false;
            }
        }
    }
}
