/*
 * Exposes this process to WMI as a managed entity that creates script interpreters on request,
 * runs script text in them, buffers their output and removes idle ones. All interpreters live in
 * one list guarded by a lock. Each call that adds, uses or removes one reschedules a single timer
 * to the earliest pending expiry, and the timer's callback prunes expired entries and reschedules
 * again. Scripts raise events through FireEvent, which only queues them; a dedicated thread drains
 * the queue and fires each one as a WMI event until Dispose cancels it. Callers pass the id
 * returned by CreateInterpreter to every later call.
 */
using System.Collections.Concurrent;
using Elretra.Tools.Helpers;
using SplitAndMerge;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management.Instrumentation;
using System.Security.Principal;
using System.Threading;

namespace Elretra.Pcmover.CSCS.WmiProvider
{
  /*
   * WMI instance that is published on module initialization and managed by WMI.
   * Exposes properties and methods for the CSCS module manager to query and control this instance of
   * the CSCS executable
   */
  [ManagementEntity]
  [ManagementQualifier("Description", Value = "Object for accessing the script environment")]
  public class ScriptInstance : InstanceBase, IDisposable
  {
    private string _id;
    private readonly bool _isWindowsService;
    private readonly WmiProviderModule _module;
    /// <summary>
    /// Identity of the thread that constructed this object; ProcessScript impersonates it, so
    /// scripts run under it rather than the identity of the WMI calling thread.
    /// </summary>
    private readonly WindowsIdentity _applicationIdentity;

    /// <summary>
    /// Every read or change of this list holds a lock on it. Monitor locks are reentrant, so
    /// helpers that lock it again can run inside an outer lock.
    /// </summary>
    private readonly List<InterpreterInfo> _interpreters = new List<InterpreterInfo>();
    /// <summary>
    /// One-shot timer, set to the earliest interpreter expiry or disabled when no interpreter can
    /// expire.
    /// </summary>
    private readonly Timer _interpreterTimeoutTimer;

    // Event handling
    private readonly CancellationTokenSource _cancellationTokenSource;
    /// <summary>
    /// Queue between FireEvent, which adds events, and _eventThread, which takes them and fires
    /// them.
    /// </summary>
    private readonly BlockingCollection<ScriptEvent> _events;
    private readonly Thread _eventThread;

    /// <summary>
    /// ProcessScript returns these values cast to int.
    /// </summary>
    public enum ScriptResult
    {
      Success = 0,
      InvalidInterpreter = 1,
      UnexpectedException = 2,
    }

    /// <summary>
    /// WMI tells published instances apart by this key; WmiProviderModule passes the current
    /// process id.
    /// </summary>
    [ManagementKey]
    public string Id => _id;

    /// <summary>
    /// Returns a version of script code being used to manage this VM.
    /// If the script is not compatible a module manager may want to take corrective action.
    /// </summary>
    [ManagementProbe]
    public string ScriptVersion => "0.9.4";

    [ManagementProbe]
    public bool IsWindowsService => _isWindowsService;

    /// <summary>
    /// Create a WMI interpreter
    /// </summary>
    [ManagementTask]
    [ManagementQualifier("Description", Value = "Create an interpreter")]
    public string CreateInterpreter(int timeout, out string eventId)
    {
      const int maxStackLevels = 1; // WMI managed interpreters only support a single stack level
      Interpreter interpreter = new Interpreter(maxStackLevels);

      // Each module registers its functions on the new interpreter; for WmiProviderModule this
      // adds FireWmiEvent.
      foreach (var module in _module.Modules)
      {
        module.CreateInstance(interpreter);
      }

      // timeout is in seconds, and -1 means the interpreter never expires.
      InterpreterInfo interpreterInfo = new InterpreterInfo(interpreter, timeout, Ts);

      lock (_interpreters)
      {
        _interpreters.Add(interpreterInfo);
        // Reschedules so the new expiry is considered. For example, adding a 30 s interpreter
        // while another has 60 s left makes the timer fire in 30 s.
        StartTimer();
      }

      // This id is stamped on every ScriptEvent the interpreter fires, so the caller can pick out
      // its own WMI events.
      eventId = interpreterInfo.EventId;
      Ts.TraceCaller("Interpreter: " + interpreterInfo.InterpreterId + " EventId: " + interpreterInfo.EventId);
      return interpreterInfo.InterpreterId;
    }

    /// <summary>
    /// Delete a WMI interpreter
    /// </summary>
    [ManagementTask]
    [ManagementQualifier("Description", Value = "Delete an interpreter")]
    public bool DeleteInterpreter(string interpreterId)
    {
      // Lookup and removal share one lock, so the timer callback cannot remove the entry between
      // them.
      lock (_interpreters)
      {
        InterpreterInfo interpreterInfo = GetInterpreterInfo(interpreterId);
        if (interpreterInfo == null)
        {
          Ts.TraceCaller("Invalid interpreter: " + interpreterId);
          return false;
        }

        if (!_interpreters.Remove(interpreterInfo))
        {
          Ts.TraceCaller("Could not remove interpreter: " + interpreterId);
          return false;
        }

        // Restart Timer
        Ts.TraceCaller("Deleted interpreter " + interpreterId);
        // With the entry gone, the timer moves to the next earliest expiry, or is disabled if none
        // remain.
        StartTimer();

        return true;
      }
    }

    /// <summary>
    /// Return the number of interpreters that are active. Used for testing
    /// </summary>
    [ManagementTask]
    [ManagementQualifier("Description", Value = "Retrieve the number of interpreters that are active")]
    public int GetInterpreterCount()
    {
      lock (_interpreters)
      {
        return _interpreters.Count;
      }
    }

    /// <summary>
    /// Process a string script in the interpreter
    /// </summary>
    [ManagementTask]
    [ManagementQualifier("Description", Value = "Process a script and receive the result")]
    public int ProcessScript(string interpreterId, string script, out string text)
    {
      // text stays empty when the script yields null.
      text = string.Empty;

      InterpreterInfo interpreterInfo = GetInterpreterInfo(interpreterId);
      if (interpreterInfo == null)
      {
        Ts.TraceError("ProcessScript: Invalid Interpreter " + interpreterId + ", Script: " + script);
        return (int)ScriptResult.InvalidInterpreter;
      }

      // Processing counts as activity and pushes this interpreter's expiry out by its full
      // timeout.
      interpreterInfo.ResetActionTime();
      StartTimer();
      try
      {
        WindowsImpersonationContext impersonationContext = null;
        try
        {
          // Runs under the identity captured at construction; the Undo in finally restores the
          // thread's identity even if Process throws.
          impersonationContext = _applicationIdentity?.Impersonate();
          Variable result = interpreterInfo.InterpreterInstance.Process(script, "", false, null);
          if (result != null)
          {
            text = result.ToString();
          }
        }
        finally
        {
          impersonationContext?.Undo();
        }

        Ts.TraceVerbose("Interpreter: " + interpreterId + " - Script: " + script + " - Result: " + text);
        return (int)ScriptResult.Success;
      }
      catch (Exception x)
      {
        Ts.TraceException(x, "ProcessScript Interpreter: " + interpreterId + " - Script: " + script);
        // When the exception wraps another, the caller gets the inner message.
        text = x.InnerException != null ? x.InnerException.Message : x.Message;
        // The interpreter stays registered after a failure; its stacks after level 0 are
        // invalidated before the error code is returned.
        interpreterInfo.InterpreterInstance.InvalidateStacksAfterLevel(0);
        return (int)ScriptResult.UnexpectedException;
      }
    }

    /// <summary>
    /// Enable or disable collection of output into a buffer
    /// </summary>
    [ManagementTask]
    [ManagementQualifier("Description", Value = "Enable or disable output collection")]
    public bool EnableOutputCollection(string interpreterId, bool enable)
    {
      InterpreterInfo interpreterInfo = GetInterpreterInfo(interpreterId);
      if (interpreterInfo == null)
      {
        Ts.TraceError("EnableOuputCollection: Invalid Interpreter " + interpreterId);
        return false;
      }

      // Only sets the flag; output already buffered stays until GetPendingOutput takes it.
      interpreterInfo.CollectOutput = enable;

      return true;
    }

    /// <summary>
    /// Return any output since the last request
    /// </summary>
    [ManagementTask]
    [ManagementQualifier("Description", Value = "Retrieve new output")]
    public string GetPendingOutput(string interpreterId)
    {
      InterpreterInfo interpreterInfo = GetInterpreterInfo(interpreterId);
      if (interpreterInfo == null)
      {
        Ts.TraceError("GetPendingOutput: Invalid Interpreter " + interpreterId);
        // null, rather than an empty string, separates an unknown interpreter from one with no new
        // output.
        return null;
      }

      return interpreterInfo.GetAndResetOutput();
    }

    /// <summary>
    /// Trace source shared with the owning module.
    /// </summary>
    internal LlTraceSource Ts => _module.Ts;

    string AsAService => (IsWindowsService ? "as a service" : "as a console app");

    public ScriptInstance(WmiProviderModule module, string id, bool isWindowsService)
    {
      _module = module;
      _id = id;
      _isWindowsService = isWindowsService;
      Ts.TraceInformation("Starting ScriptInstance " + Id + " " + ScriptVersion + " " + AsAService);
      // Created with no due time, so it stays idle until StartTimer schedules it.
      _interpreterTimeoutTimer = new Timer(OnInterpreterTimeoutTimer);
      _applicationIdentity = WindowsIdentity.GetCurrent();
      _cancellationTokenSource = new CancellationTokenSource();
      _events = new BlockingCollection<ScriptEvent>();
      // The event thread starts here and runs until Dispose cancels the token.
      _eventThread = new Thread(EventThread);
      _eventThread.Start();
    }

    private void OnInterpreterTimeoutTimer(object state)
    {
      DeleteAbandonedInterpreters();
    }

    private void DeleteAbandonedInterpreters()
    {
      // Remove all the expired interpreters
      DateTime now = DateTime.Now;

      lock (_interpreters)
      {
        // Expired entries are gathered first because removing from a List inside its own foreach
        // would throw.
        List<InterpreterInfo> expiredInterpreters = new List<InterpreterInfo>();
        foreach (var interpreterInfo in _interpreters)
        {
          // One "now" is used for all entries, so every check in a pass compares against the same
          // moment.
          if (interpreterInfo.IsExpired(now))
          {
            expiredInterpreters.Add(interpreterInfo);
          }
        }

        foreach (var oldInterpreterInfo in expiredInterpreters)
        {
          Ts.TraceCaller("Removing timed out interpreter " + oldInterpreterInfo.InterpreterId);
          _interpreters.Remove(oldInterpreterInfo);
        }

        // Reschedules for the remaining interpreters; if none can expire, the timer is disabled.
        StartTimer();
      }
    }

    /// <summary>
    /// Scan all interpreters starting a timer to remove the first one to expire
    /// </summary>
    private void StartTimer()
    {
      lock (_interpreters)
      {
        // StartTimer can be called multiple times. Stop and restart the timer
        DateTime start = DateTime.Now;
        double timeout = -1; // infinite
        foreach (var interpreterInfo in _interpreters)
        {
          // -1 means this interpreter never expires, and 0 means it is already due.
          double timeRemaining = interpreterInfo.MillisecondsRemaining(start);

          // Keeps the smallest non-negative remaining time. Remaining values of -1, 5000 and 2000
          // give 2000; if all are -1, timeout stays -1.
          if (timeRemaining >= 0 && (timeout < 0 || timeRemaining < timeout))
          {
            timeout = timeRemaining;
          }
        }

        // A due time of -1 disables the timer. A period of Infinite makes each schedule fire at
        // most once, and Change replaces any earlier schedule.
        _interpreterTimeoutTimer.Change((long)timeout, Timeout.Infinite);
      }
    }

    private InterpreterInfo GetInterpreterInfo(string interpreterId)
    {
      lock (_interpreters)
      {
        // Returns null for an unknown id; ids are GUID strings created by InterpreterInfo.
        return _interpreters.Find(info => info.InterpreterId == interpreterId);
      }
    }

    private InterpreterInfo GetInterpreterInfo(Interpreter interpreter)
    {
      lock (_interpreters)
      {
        // Matches by reference to find which interpreter's script called FireWmiEvent.
        return _interpreters.Find(info => info.InterpreterInstance == interpreter);
      }
    }

    #region Event firing

    internal bool FireEvent(Interpreter interpreter, string eventType, string eventText)
    {
      // Events are asynchronous - store them with the associated interpreter id and fire them on a thread
      string eventId = string.Empty;

      lock (_interpreters) // protect the interpreter list when removing/adding
      {
        InterpreterInfo interpreterInfo = GetInterpreterInfo(interpreter);
        if (interpreterInfo != null)
        {
          // If the interpreter has already been removed, the event is still queued, with an empty
          // event id.
          eventId = interpreterInfo.EventId;
        }
      }

      ScriptEvent scriptEvent = new ScriptEvent(eventId, eventType, eventText);
      // Add returns without waiting for the event to be fired.
      _events.Add(scriptEvent);

      // Queuing is the only step, so the script always sees true.
      return true;
    }

    private void EventThread()
    {
      while (true)
      {
        ScriptEvent e;
        try
        {
          // Blocks until an event arrives; when Dispose cancels the token this throws, which ends
          // the loop.
          e = _events.Take(_cancellationTokenSource.Token);
        }
        catch (OperationCanceledException)
        {
          break;
        }

        // Resolves to InstanceBase.FireEvent(object). After its first failure, that method clears
        // its registration flag and skips every later event.
        FireEvent(e);
      }
    }

    #endregion

    public void Dispose()
    {
      // Withdraws the published instance from WMI before the timer and the event thread are
      // stopped.
      CodeHelper.trycatch(Revoke);
      _interpreterTimeoutTimer.Dispose();
      // Cancelling wakes the event thread out of Take so that it exits.
      _cancellationTokenSource.Cancel();
    }
  }
}
