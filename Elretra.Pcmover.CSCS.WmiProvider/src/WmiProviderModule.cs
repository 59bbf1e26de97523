using System.Collections.Generic;
using System.Diagnostics;
using System.Management.Instrumentation;
using System.Reflection;
using SplitAndMerge;
using System.Security.Permissions;
using Elretra.Tools.Helpers;

/*
 * WMI provider assembly
 *
 * Provides methods to load and publish new interpreter instances
 */

namespace Elretra.Pcmover.CSCS.WmiProvider
{
  /// <summary>
  /// Provides a function to fire script events that will be turned into WMI events.
  /// </summary>
  public class WmiProviderModule : ICscsModule
  {
    ScriptInstance _instance;
    /// <summary>
    /// Counts modules created in this process so that each one writes its own log file.
    /// </summary>
    static int _numModules;

    public List<ICscsModule> Modules { get; set; }
    public LlTraceSource Ts { get; }

    public WmiProviderModule(List<ICscsModule> modules, bool isWindowsService)
    {
      Modules = modules;

      Ts = new LlTraceSource("CSCS.Wmi")
      {
        EnabledSettingName = "WmiLoggingEnabled",
        PreviousLogFileSettingName = "WmiPreviousLogFileSettingName"
      };

      string suffix = string.Empty;
      // The first module logs to CSCS.Wmi.log, the second to CSCS.Wmi2.log, the third to
      // CSCS.Wmi3.log.
      if (_numModules++ != 0)
      {
        suffix = _numModules.ToString();
      }

      Ts.InitLoggingFromAppData(@"Elretra\Pcmover\CSCS.Wmi" + suffix + ".log");

      _instance = new ScriptInstance(this, Process.GetCurrentProcess().Id.ToString(), isWindowsService);

      // A failed publish is only logged, and the module still hands out this instance.
      if (_instance.Publish())
      {
        Ts.TraceInformation("Published ScriptInstance");
      }
      else
      {
        Ts.TraceError("Failed to publish ScriptInstance");
      }
    }

    public ICscsModuleInstance CreateInstance(Interpreter interpreter)
    {
      // All interpreters created by this module share one ScriptInstance.
      return new WmiProviderInstance(interpreter, _instance);
    }

    // ICscsModule - Terminate
    // Must be called when the module will no longer be used
    public void Terminate()
    {
      Ts.TraceCaller("Terminating WmiModule");

      _instance.Dispose();
      Assembly assembly = Assembly.GetExecutingAssembly();
      try
      {
        // when debugging in Visual Studio, the application does not exit and the assembly is not unloaded, so when we debug
        // again, we get an exception. If we don't try to explicitly unregister, it seems to work
        InstrumentationManager.UnregisterAssembly(assembly);
      }
      catch
      {
      }
    }
  }
}
