/*
 * Registers the FireWmiEvent script function on one interpreter, bound to the shared
 * ScriptInstance so that its events carry that interpreter's event id.
 */
using SplitAndMerge;

namespace Elretra.Pcmover.CSCS.WmiProvider
{
  /// <summary>
  /// Functions for any interpreter.
  /// </summary>
  public class WmiProviderInstance : ICscsModuleInstance
  {
    public WmiProviderInstance(Interpreter interpreter, ScriptInstance instance)
    {
      interpreter.RegisterFunction("FireWmiEvent", new FireWmiEventFunction(instance), true);
    }
  }
}
