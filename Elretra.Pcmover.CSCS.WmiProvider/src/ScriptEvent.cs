/*
 * WMI event class whose three public fields become the event's properties when it is fired;
 * ScriptInstance fills them from script calls.
 */
using System.Management.Instrumentation;

namespace Elretra.Pcmover.CSCS.WmiProvider
{
  [InstrumentationClass(InstrumentationType.Event)]
  [ManagementQualifier("Description", Value = "Event fired from script code")]
  public class ScriptEvent
  {
    /// <summary>
    /// Empty when the firing interpreter was no longer registered.
    /// </summary>
    public string EventId;
    public string EventType;
    public string EventText;

    public ScriptEvent(string eventId, string eventType, string eventText)
    {
      EventId = eventId;
      EventType = eventType;
      EventText = eventText;
    }
  }
}
