using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elretra.Pcmover.ClientEngine;
using Elretra.Pcmover.Contracts;
using Prism.Events;

namespace PCmover.Infrastructure
{
    /// <summary>
    /// What the engine's client asks of the wizard that hosts it.
    /// </summary>
    public interface IClientEngineCallback
    {
        void SaveApplicationsReport(string reportName);
    }

    /// <summary>
    /// Where a transfer stands while its computers connect.
    /// </summary>
    public enum TransferStage
    {
        None,
        ConnectionWait,
        PrepareTransferWait
    }

    public enum GroupType
    {
        Documents,
        Pictures,
        Music,
        Video,
        Other,
        None
    }

    /// <summary>
    /// A group of disk categories as the customization screens show them.
    /// </summary>
    public class GroupInfo
    {
        public GroupInfo(string name, IPCmoverEngine engine, bool expanded)
        {
            Name = name;
        }

        public string Name { get; }

        public List<TransferrableCategoryDefinition> Categories { get; } = new List<TransferrableCategoryDefinition>();

        /// <summary>
        /// The categories whose totals the group reads in.
        /// </summary>
        public List<TransferrableCategoryDefinition> TotalledCategories { get; } = new List<TransferrableCategoryDefinition>();

        public void AddCategory(TransferrableCategoryDefinition category, bool updateCategory)
        {
            Categories.Add(category);
            if (updateCategory)
            {
                TotalledCategories.Add(category);
            }
        }
    }

    public class ApplicationInfo
    {
        public ApplicationData Data { get; set; }
    }

    public class FileFilter
    {
        public ItemFilterData Data { get; set; }
    }

    /// <summary>
    /// The wizard's switches, by name.
    /// </summary>
    public class Settings : Dictionary<string, bool>
    {
    }

    public class TransferProgressInfo
    {
    }

    /// <summary>
    /// Asks the user for the proxy's credentials; Tcs is true when they were given.
    /// </summary>
    public class ProxyCredentialsData
    {
        public int ReplyHandle { get; set; }
        public string ProxyServer { get; set; }
        public TaskCompletionSource<bool> Tcs { get; set; }
    }
}

namespace PCmover.Infrastructure.EngineEvents
{
    public class CommunicationExceptionEvent : PubSubEvent<Exception>
    {
    }

    public class ServiceStateChanged : PubSubEvent<PcmoverState>
    {
    }

    public class TransferStageChanged : PubSubEvent<TransferStage>
    {
    }

    /// <summary>
    /// The engine's client connected for the first time; null when it could not.
    /// </summary>
    public class ClientEngineIsReady : PubSubEvent<PcmoverServiceAnalysis>
    {
    }

    /// <summary>
    /// The engine's client connected again; null when it could not.
    /// </summary>
    public class EngineReinitializedEvent : PubSubEvent<PcmoverServiceAnalysis>
    {
    }

    public class ShowProxyCredentialsPopupEvent : PubSubEvent<ProxyCredentialsData>
    {
    }

    public class ReceiverProgressChanged : PubSubEvent<ProgressInfo>
    {
    }

    public class ReadyForCustomizationEvent : PubSubEvent
    {
    }
}

namespace PCmover.Infrastructure.BrandUi
{
    /// <summary>
    /// The brand's own texts, which go before the program's.
    /// </summary>
    public static class BrandResources
    {
        public static string GetString(string id) => PcmBrandUI.Properties.Resources.ResourceManager.GetString(id);
    }
}
