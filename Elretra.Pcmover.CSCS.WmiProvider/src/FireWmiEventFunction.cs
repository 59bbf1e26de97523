/*
 * Script function FireWmiEvent(type, text). It reads two string arguments and hands them, together
 * with the calling interpreter, to ScriptInstance.FireEvent, which queues a WMI event.
 */
using SplitAndMerge;
using System.Collections.Generic;

namespace Elretra.Pcmover.CSCS.WmiProvider
{
  internal class FireWmiEventFunction : ParserFunction
  {
    readonly ScriptInstance _instance;

    public FireWmiEventFunction(ScriptInstance instance)
    {
      _instance = instance;
    }

    protected override Variable Evaluate(ParsingScript script)
    {
      List<Variable> args = script.GetFunctionArgs('(', ')');
      Utils.CheckArgs(args.Count, 2, "FireWmiEvent", checkMaxOnly: true);

      string eventType = Utils.GetSafeString(args, 0);
      string eventText = Utils.GetSafeString(args, 1);
      // The script gets back the Boolean from FireEvent, which is true once the event has been
      // queued.
      return new Variable(_instance.FireEvent(InterpreterInstance, eventType, eventText));
    }
  }
}
