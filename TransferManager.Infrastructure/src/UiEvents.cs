using Prism.Events;

namespace TransferManager.Infrastructure.UiEvents
{
    /// <summary>
    /// Show or hide the list of computers' services.
    /// </summary>
    public class ShowServicesRegion : PubSubEvent<bool>
    {
    }

    public class ShowTransferConfiguration : PubSubEvent<bool>
    {
    }

    public class ShowPcmDetail : PubSubEvent<bool>
    {
    }

    public class ShowScriptScreen : PubSubEvent<bool>
    {
    }

    /// <summary>
    /// List the reports in this folder.
    /// </summary>
    public class ShowReports : PubSubEvent<string>
    {
    }

    /// <summary>
    /// Ask the user for a policy, starting from this one.
    /// </summary>
    public class PolicyRequested : PubSubEvent<string>
    {
    }

    /// <summary>
    /// The policy the user chose; null for none.
    /// </summary>
    public class PolicySelected : PubSubEvent<PolicyFileName>
    {
    }

    public class IsAuthenticated : PubSubEvent
    {
    }

    public class PopulateComputerList : PubSubEvent
    {
    }

    /// <summary>
    /// The transfer tab shown now, by its transfer's name.
    /// </summary>
    public class TransferTabChanged : PubSubEvent<string>
    {
    }

    /// <summary>
    /// The user logged on to the EMA server.
    /// </summary>
    public class EmaConfigured : PubSubEvent
    {
    }

    /// <summary>
    /// Read again the install state of the EMA computer of this id.
    /// </summary>
    public class GetInstallState : PubSubEvent<string>
    {
    }

    /// <summary>
    /// The EMA computer and script instance the script screen talks to.
    /// </summary>
    public class SetScriptData : PubSubEvent<ScriptData>
    {
    }

    public class SendScriptCommand : PubSubEvent<ScriptData>
    {
    }

    public class ReceivedScriptResult : PubSubEvent<ScriptData>
    {
    }
}
