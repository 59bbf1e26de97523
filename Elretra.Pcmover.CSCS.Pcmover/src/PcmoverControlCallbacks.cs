/*
 * Holds one settable string for each PCmover control notification, such as machine discovery,
 * direction setting, password and proxy prompts, disk space checks, drive maps, app selection and
 * message boxes. It follows the same pattern as DownloadControlCallbacks, whose strings name
 * script functions. None of the properties has a default, so an unset entry stays null, and no
 * code here reads or runs them.
 */
using System.ServiceModel;

namespace Elretra.Pcmover.CSCS.Pcmover
{
    public class PcmoverControlCallbacks
    {
        public string OnDiscoveredMachine { get; set; }
        public string OnSetDirection { get; set; }
        public string UiAssignMissingPassword { get; set; }
        public string UiPromptForProxyAuth { get; set; }
        public string UiAuthorizationError { get; set; }
        public string UiCheckDiskSpace { get; set; }
        public string UiConfirmUserMatches { get; set; }
        public string UiDisplayDriveMap { get; set; }
        public string UiDisplayAppSelection { get; set; }
        public string UiDisplaySaveLoadException { get; set; }
        public string UiDisplaySpanNotification { get; set; }
        public string UiDisplayUiccMessage { get; set; }
        public string UiDisplayUiccMessage1Param { get; set; }
        public string UiDisplayUiccMessageAndUrl { get; set; }
        public string UiDisplayWrongEditionError { get; set; }
        public string UiEarlierVersion { get; set; }
        public string UiMessageBox { get; set; }
        public string UiPromptForVanPassword { get; set; }
        public string UiWrongMachine { get; set; }
    }
}
