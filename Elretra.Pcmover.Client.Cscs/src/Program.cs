/*
 * Launches a prompt-driven console app by passing the command-line arguments to a CscsConsoleApp
 * subclass, which appends a PcmoverModule to the base module list, shows a "PCmover> " prompt and
 * sets the debugger flag off.
 */
using CSCS.ConsoleApp;
using Elretra.Pcmover.CSCS.Pcmover;
using System.Collections.Generic;
using SplitAndMerge;

namespace Elretra.Pcmover.Client.Cscs
{
    public class Program
	{
        /// <summary>
        /// The int returned by Run becomes the process exit code.
        /// </summary>
        static int Main(string[] args) => new PcmoverConsoleApp().Run(args);
    }

	public class PcmoverConsoleApp : CscsConsoleApp
	{

		protected override List<ICscsModule> GetModuleList()
		{
			var moduleList = base.GetModuleList();
			moduleList.Add(new PcmoverModule());

			return moduleList;
		}

		protected override void SetupMono()
		{}

		protected override string GetPrompt() => "PCmover> ";

		public PcmoverConsoleApp()
		{
			_startDebugger = false;
		}
    }
}
