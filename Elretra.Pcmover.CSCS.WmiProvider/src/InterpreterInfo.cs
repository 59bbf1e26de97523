using Elretra.Tools.Helpers;
using SplitAndMerge;
using System;
using System.Text;

namespace Elretra.Pcmover.CSCS.WmiProvider
{
  /*
   * Interpreter created by WMI via a call to ScriptInstance::CreateInterpreter.
   * Tracks the interpreter instance, timeout, script output
   */
  class InterpreterInfo
  {
    LlTraceSource _ts;
    StringBuilder _output = new StringBuilder();
    public Interpreter InterpreterInstance { get; }
    public string InterpreterId { get; }
    public string EventId { get; }
    public TimeSpan Timeout { get; }
    public DateTime LastActionTime { get; private set; }
    public bool CollectOutput { get; set; }

    public InterpreterInfo(Interpreter interpreter, int timeout, LlTraceSource ts)
    {
      _ts = ts;
      InterpreterInstance = interpreter;
      // -1 seconds means no timeout.
      Timeout = timeout == -1 ? System.Threading.Timeout.InfiniteTimeSpan : TimeSpan.FromSeconds(timeout);
      InterpreterId = Guid.NewGuid().ToString();
      EventId = Guid.NewGuid().ToString();

      InterpreterInstance.OnOutput += InterpreterInstance_OnOutput;
      ResetActionTime();
    }

    void InterpreterInstance_OnOutput(object sender, OutputAvailableEventArgs e)
    {
      // trace output, but trim newline if the output ends with one
      _ts.TraceVerbose("Output: " + e.Output.TrimIfEndsWith(Environment.NewLine));

      if (CollectOutput)
      {
        lock (_output)
        {
          if (CollectOutput)
          {
            _output.Append(e.Output);
          }
        }
      }
    }

    public void ResetActionTime()
    {
      LastActionTime = DateTime.Now;
    }

    /*
     * If not indefinite, returns the number of milliseconds until expiration
     */
    public double MillisecondsRemaining(DateTime startTime)
    {
      if (Timeout.TotalMilliseconds == -1)
      {
        return -1;
      }

      DateTime expirationTime = LastActionTime + Timeout;

      if (expirationTime <= startTime)
      {
        return 0;
      }

      return (expirationTime - startTime).TotalMilliseconds;
    }

    /*
     * Return true if the effective expiration time is at or before 'startTime'
     */
    public bool IsExpired(DateTime startTime)
    {
      if (Timeout.TotalMilliseconds == -1)
      {
        return false;
      }

      return LastActionTime + Timeout <= startTime;
    }

    public string GetAndResetOutput()
    {
      lock (_output)
      {
        // Empty string builder and return string
        string output = _output.ToString();
        _output.Clear();
        return output;
      }
    }
  }
}
