using Elretra.Pcmover.ClientEngine;
using Elretra.Pcmover.Contracts;
using SplitAndMerge;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Elretra.Pcmover.CSCS.Pcmover
{
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant, UseSynchronizationContext = false, IncludeExceptionDetailInFaults = true, ValidateMustUnderstand = true)]
    internal class PcmoverControlCallback : PcmoverMonitorCallback, IPcmoverControlCallback
    {
        private PcmoverControlCallbacks _controlCallbacks;

        protected IPcmoverControl ControlInterface => Engine.ControlInterface;

        public PcmoverControlCallback(PcmoverWrapper engine, PcmoverControlCallbacks controlCallbacks, PcmoverMonitorCallbacks monitorCallbacks)
            : base(engine, monitorCallbacks)
        {
            _controlCallbacks = controlCallbacks;
        }

        /// <summary>
        /// Forwards a machine found during discovery, with the discovery activity handle, and
        /// records its net name and IsOld flag.
        /// </summary>
        public virtual void OnDiscoveredMachine(int discoveryActivityHandle, ConnectableMachine machine)
        {
            var callback = _controlCallbacks?.OnDiscoveredMachine;
            if (!string.IsNullOrWhiteSpace(callback))
            {
                InterpreterInstance.Run(callback, new Variable(discoveryActivityHandle), new Variable(machine));
            }
            if (Events.CollectEvents)
            {
                Events.QueueEvent($"{nameof(OnDiscoveredMachine)}:{discoveryActivityHandle},{machine.NetName},{machine.IsOld}");
            }

        }

        public virtual void OnConnectionEvent(int connectionActivityHandle, ConnectionInfo connectionInfo, ConnectionEvent connectionEvent)
        {
            if (Events.CollectEvents)
            {
                Events.QueueEvent($"{nameof(OnConnectionEvent)}:{connectionActivityHandle},{connectionEvent},{connectionInfo?.MachineInfo?.FriendlyName}");
            }
        }

        /// <summary>
        /// Forwards the machine passed when the direction is set, and records its net name and
        /// IsOld flag.
        /// </summary>
        public virtual void OnSetDirection(ConnectableMachine machine)
        {
            var callback = _controlCallbacks?.OnSetDirection;
            if (!string.IsNullOrWhiteSpace(callback))
            {
                InterpreterInstance.Run(callback, new Variable(machine));
            }
            if (Events.CollectEvents)
            {
                Events.QueueEvent($"{nameof(OnSetDirection)}:{machine.NetName},{machine.IsOld}");
            }

        }

        /// <summary>
        /// With no handler the engine gets reply 0 here; with a handler the script is expected to
        /// send the reply itself, as no reply is sent after it runs.
        /// </summary>
        public virtual void UiAssignMissingPassword(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, UserDetail detail)
        {
            var callback = _controlCallbacks?.UiAssignMissingPassword;
            //
            // Special guard here - Normally the engine wants all the callbacks to return a value via SendCallbackReply, but caller might not want
            // that, so we need to do it for them, if possible.  An invalid replyHandle does nothing, and if there is a problem you get will
            // the ArgumentException so it is worth having.
            //
            if (string.IsNullOrWhiteSpace(callback))
            {
                ControlInterface.SendCallbackReply(replyHandle, 0);
            }
            else
            {
                // More than three arguments are passed as a list.
                InterpreterInstance.Run(callback, new List<Variable>() { new Variable(replyHandle), new Variable(activityInfo), new Variable(transferTaskHandle), new Variable(detail) });
            }
        }

        /// <summary>
        /// With no handler the proxy authentication prompt gets reply 0; a script handler receives
        /// the handle and the proxy text and must reply.
        /// </summary>
        public virtual void UiPromptForProxyAuth(int replyHandle, string proxy)
        {
            var callback = _controlCallbacks?.UiPromptForProxyAuth;
            //
            // Special guard here - Normally the engine wants all the callbacks to return a value via SendCallbackReply, but caller might not want
            // that, so we need to do it for them, if possible.  An invalid replyHandle does nothing, and if there is a problem you get will
            // the ArgumentException so it is worth having.
            //
            if (string.IsNullOrWhiteSpace(callback))
            {
                ControlInterface.SendCallbackReply(replyHandle, 0);
            }
            else
            {
                InterpreterInstance.Run(callback, new Variable(replyHandle), new Variable(proxy));
            }
        }

        /// <summary>
        /// The event record is queued whether or not a handler ran, unlike the other prompt
        /// callbacks here, which queue no record.
        /// </summary>
        public virtual void UiAuthorizationError(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, ValidationResult validationResult)
        {
            var callback = _controlCallbacks?.UiAuthorizationError;
            //
            // Special guard here - Normally the engine wants all the callbacks to return a value via SendCallbackReply, but caller might not want
            // that, so we need to do it for them, if possible.  An invalid replyHandle does nothing, and if there is a problem you get will
            // the ArgumentException so it is worth having.
            //
            if (string.IsNullOrWhiteSpace(callback))
            {
                ControlInterface.SendCallbackReply(replyHandle, 0);
            }
            else
            {
                InterpreterInstance.Run(callback, new List<Variable>() { new Variable(replyHandle), new Variable(activityInfo), new Variable(transferTaskHandle), new Variable(validationResult) });
            }
            if (Events.CollectEvents)
            {
                Events.QueueEvent(nameof(UiAuthorizationError) + ":"
                    + $"{replyHandle}," + $"{activityInfo.Handle}," + $"{activityInfo.State}," + $"{activityInfo.Phase}," + $"{activityInfo.Type}," + $"{activityInfo.FailureReason}," +
                    $"{transferTaskHandle}," + $"{validationResult.IsAuthorized}," + $"{validationResult.ErrorCode}," + $"{validationResult.IsPreValidated}");
            }

        }



        /// <summary>
        /// Default reply here is 1, not 0 as in most prompts, so an unhandled disk space check gets
        /// a different answer.
        /// </summary>
        public virtual void UiCheckDiskSpace(int replyHandle, ActivityInfo activityInfo, List<DriveSpaceRequired> requiredList)
        {
            var callback = _controlCallbacks?.UiCheckDiskSpace;
            //
            // Special guard here - Normally the engine wants all the callbacks to return a value via SendCallbackReply, but caller might not want
            // that, so we need to do it for them, if possible.  An invalid replyHandle does nothing, and if there is a problem you get will
            // the ArgumentException so it is worth having.
            //
            if (string.IsNullOrWhiteSpace(callback))
            {
                ControlInterface.SendCallbackReply(replyHandle, 1);
            }
            else
            {
                InterpreterInstance.Run(callback, new Variable(replyHandle), new Variable(activityInfo), new Variable(requiredList));
            }
        }

        /// <summary>
        /// With no handler the user match prompt gets reply 0; the bShowUsersOnly flag reaches only
        /// a script handler.
        /// </summary>
        public virtual void UiConfirmUserMatches(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, bool bShowUsersOnly)
        {
            var callback = _controlCallbacks?.UiConfirmUserMatches;
            //
            // Special guard here - Normally the engine wants all the callbacks to return a value via SendCallbackReply, but caller might not want
            // that, so we need to do it for them, if possible.  An invalid replyHandle does nothing, and if there is a problem you get will
            // the ArgumentException so it is worth having.
            //
            if (string.IsNullOrWhiteSpace(callback))
            {
                ControlInterface.SendCallbackReply(replyHandle, 0);
            }
            else
            {
                InterpreterInstance.Run(callback, new List<Variable>() { new Variable(replyHandle), new Variable(activityInfo), new Variable(transferTaskHandle), new Variable(bShowUsersOnly) });
            }
        }

        /// <summary>
        /// With no handler the drive map prompt gets reply 0; a script handler gets the activity
        /// and transfer task handle.
        /// </summary>
        public virtual void UiDisplayDriveMap(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle)
        {
            var callback = _controlCallbacks?.UiDisplayDriveMap;
            //
            // Special guard here - Normally the engine wants all the callbacks to return a value via SendCallbackReply, but caller might not want
            // that, so we need to do it for them, if possible.  An invalid replyHandle does nothing, and if there is a problem you get will
            // the ArgumentException so it is worth having.
            //
            if (string.IsNullOrWhiteSpace(callback))
            {
                ControlInterface.SendCallbackReply(replyHandle, 0);
            }
            else
            {
                InterpreterInstance.Run(callback, new Variable(replyHandle), new Variable(activityInfo), new Variable(transferTaskHandle));
            }
        }

        /// <summary>
        /// With no handler the application selection prompt gets reply 0; a script handler gets the
        /// activity and transfer task handle.
        /// </summary>
        public virtual void UiDisplayAppSelection(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle)
        {
            var callback = _controlCallbacks?.UiDisplayAppSelection;
            //
            // Special guard here - Normally the engine wants all the callbacks to return a value via SendCallbackReply, but caller might not want
            // that, so we need to do it for them, if possible.  An invalid replyHandle does nothing, and if there is a problem you get will
            // the ArgumentException so it is worth having.
            //
            if (string.IsNullOrWhiteSpace(callback))
            {
                ControlInterface.SendCallbackReply(replyHandle, 0);
            }
            else
            {
                InterpreterInstance.Run(callback, new Variable(replyHandle), new Variable(activityInfo), new Variable(transferTaskHandle));
            }
        }

        /// <summary>
        /// With no handler a save or load error gets reply 0; all eight values are passed to a
        /// script handler as a list.
        /// </summary>
        public virtual void UiDisplaySaveLoadException(int replyHandle, UiExceptionType uxt, int cause, int errorCode, string strFileName, bool bSaving, bool bNetwork, string msg)
        {
            var callback = _controlCallbacks?.UiDisplaySaveLoadException;
            //
            // Special guard here - Normally the engine wants all the callbacks to return a value via SendCallbackReply, but caller might not want
            // that, so we need to do it for them, if possible.  An invalid replyHandle does nothing, and if there is a problem you get will
            // the ArgumentException so it is worth having.
            //
            if (string.IsNullOrWhiteSpace(callback))
            {
                ControlInterface.SendCallbackReply(replyHandle, 0);
            }
            else
            {
                InterpreterInstance.Run(callback, new List<Variable>() { new Variable(replyHandle), new Variable(uxt), new Variable(cause), new Variable(errorCode), new Variable(strFileName), new Variable(bSaving), new Variable(bNetwork), new Variable(msg) });
            }
        }

        /// <summary>
        /// Default reply for span notifications is also 1 when no handler is set.
        /// </summary>
        public virtual void UiDisplaySpanNotification(int replyHandle, UiCallbackCode code, string fileName, string msg, bool showCheckbox)
        {
            var callback = _controlCallbacks?.UiDisplaySpanNotification;
            //
            // Special guard here - Normally the engine wants all the callbacks to return a value via SendCallbackReply, but caller might not want
            // that, so we need to do it for them, if possible.  An invalid replyHandle does nothing, and if there is a problem you get will
            // the ArgumentException so it is worth having.
            //
            if (string.IsNullOrWhiteSpace(callback))
            {
                ControlInterface.SendCallbackReply(replyHandle, 1);
            }
            else
            {
                InterpreterInstance.Run(callback, new List<Variable>() { new Variable(replyHandle), new Variable(code), new Variable(fileName), new Variable(msg), new Variable(showCheckbox) });
            }
        }

        /// <summary>
        /// Without a handler the reply is the engine's own nDefault.
        /// </summary>
        public virtual void UiDisplayUiccMessage(int replyHandle, UiCallbackCode code, string msg, uint nType, uint nIDHelp, int nDefault)
        {
            var callback = _controlCallbacks?.UiDisplayUiccMessage;
            //
            // Special guard here - Normally the engine wants all the callbacks to return a value via SendCallbackReply, but caller might not want
            // that, so we need to do it for them, if possible.  An invalid replyHandle does nothing, and if there is a problem you get will
            // the ArgumentException so it is worth having.
            //
            if (string.IsNullOrWhiteSpace(callback))
            {
                ControlInterface.SendCallbackReply(replyHandle, nDefault);
            }
            else
            {
                // The uint values are widened to long before wrapping, so the full unsigned range
                // reaches the script.
                InterpreterInstance.Run(callback, new List<Variable>() { new Variable(replyHandle), new Variable(code), new Variable(msg), new Variable((long)nType), new Variable((long)nIDHelp), new Variable(nDefault) });
            }
        }

        /// <summary>
        /// Same as the message callback above with one extra text parameter; no handler means the
        /// reply is nDefault.
        /// </summary>
        public virtual void UiDisplayUiccMessage1Param(int replyHandle, UiCallbackCode code, string param, string msg, uint nType, uint nIDHelp, int nDefault)
        {
            var callback = _controlCallbacks?.UiDisplayUiccMessage1Param;
            //
            // Special guard here - Normally the engine wants all the callbacks to return a value via SendCallbackReply, but caller might not want
            // that, so we need to do it for them, if possible.  An invalid replyHandle does nothing, and if there is a problem you get will
            // the ArgumentException so it is worth having.
            //
            if (string.IsNullOrWhiteSpace(callback))
            {
                ControlInterface.SendCallbackReply(replyHandle, nDefault);
            }
            else
            {
                InterpreterInstance.Run(callback, new List<Variable>() { new Variable(replyHandle), new Variable(code), new Variable(param), new Variable(msg), new Variable((long)nType), new Variable((long)nIDHelp), new Variable(nDefault) });
            }
        }

        /// <summary>
        /// Same as the message callback above with a url; no handler means the reply is nDefault,
        /// and the uint values are widened to long.
        /// </summary>
        public virtual void UiDisplayUiccMessageAndUrl(int replyHandle, UiCallbackCode code, string url, string msg, uint nType, uint nIDHelp, int nDefault)
        {
            var callback = _controlCallbacks?.UiDisplayUiccMessageAndUrl;
            //
            // Special guard here - Normally the engine wants all the callbacks to return a value via SendCallbackReply, but caller might not want
            // that, so we need to do it for them, if possible.  An invalid replyHandle does nothing, and if there is a problem you get will
            // the ArgumentException so it is worth having.
            //
            if (string.IsNullOrWhiteSpace(callback))
            {
                ControlInterface.SendCallbackReply(replyHandle, nDefault);
            }
            else
            {
                InterpreterInstance.Run(callback, new List<Variable>() { new Variable(replyHandle), new Variable(code), new Variable(url), new Variable(msg), new Variable((long)nType), new Variable((long)nIDHelp), new Variable(nDefault) });
            }
        }

        /// <summary>
        /// With no handler the wrong edition prompt gets reply 0; a script handler gets both
        /// editions and the message.
        /// </summary>
        public virtual void UiDisplayWrongEditionError(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, PcmoverEdition otherEdition, PcmoverEdition myEdition, string msg)
        {
            var callback = _controlCallbacks?.UiDisplayWrongEditionError;
            //
            // Special guard here - Normally the engine wants all the callbacks to return a value via SendCallbackReply, but caller might not want
            // that, so we need to do it for them, if possible.  An invalid replyHandle does nothing, and if there is a problem you get will
            // the ArgumentException so it is worth having.
            //
            if (string.IsNullOrWhiteSpace(callback))
            {
                ControlInterface.SendCallbackReply(replyHandle, 0);
            }
            else
            {
                InterpreterInstance.Run(callback, new List<Variable>() { new Variable(replyHandle), new Variable(activityInfo), new Variable(transferTaskHandle), new Variable(otherEdition), new Variable(myEdition), new Variable(msg) });
            }
        }

        /// <summary>
        /// With no handler the earlier version prompt gets reply 0; a script handler gets both
        /// Windows version values.
        /// </summary>
        public virtual void UiEarlierVersion(int replyHandle, ActivityInfo activityInfo, WindowsVersionData srcWindowsVersion,
            WindowsVersionData destWindowsVersion)
        {
            var callback = _controlCallbacks?.UiEarlierVersion;
            //
            // Special guard here - Normally the engine wants all the callbacks to return a value via SendCallbackReply, but caller might not want
            // that, so we need to do it for them, if possible.  An invalid replyHandle does nothing, and if there is a problem you get will
            // the ArgumentException so it is worth having.
            //
            if (string.IsNullOrWhiteSpace(callback))
            {
                ControlInterface.SendCallbackReply(replyHandle, 0);
            }
            else
            {
                InterpreterInstance.Run(callback, new List<Variable>() { new Variable(replyHandle), new Variable(activityInfo), new Variable(srcWindowsVersion), new Variable(destWindowsVersion) });
            }
        }

        /// <summary>
        /// No handler means the reply is nDefault; a script handler gets the message, the uint
        /// values widened to long, and nDefault.
        /// </summary>
        public virtual void UiMessageBox(int replyHandle, string msg, uint nType, uint nIDHelp, int nDefault)
        {
            var callback = _controlCallbacks?.UiMessageBox;
            //
            // Special guard here - Normally the engine wants all the callbacks to return a value via SendCallbackReply, but caller might not want
            // that, so we need to do it for them, if possible.  An invalid replyHandle does nothing, and if there is a problem you get will
            // the ArgumentException so it is worth having.
            //
            if (string.IsNullOrWhiteSpace(callback))
            {
                ControlInterface.SendCallbackReply(replyHandle, nDefault);
            }
            else
            {
                InterpreterInstance.Run(callback, new List<Variable>() { new Variable(replyHandle), new Variable(msg), new Variable((long)nType), new Variable((long)nIDHelp), new Variable(nDefault) });
            }
        }

        /// <summary>
        /// With no handler the password prompt gets reply 0; a script handler gets the activity and
        /// transfer task handle.
        /// </summary>
        public virtual void UiPromptForVanPassword(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle)
        {
            var callback = _controlCallbacks?.UiPromptForVanPassword;
            //
            // Special guard here - Normally the engine wants all the callbacks to return a value via SendCallbackReply, but caller might not want
            // that, so we need to do it for them, if possible.  An invalid replyHandle does nothing, and if there is a problem you get will
            // the ArgumentException so it is worth having.
            //
            if (string.IsNullOrWhiteSpace(callback))
            {
                ControlInterface.SendCallbackReply(replyHandle, 0);
            }
            else
            {
                InterpreterInstance.Run(callback, new List<Variable>() { new Variable(replyHandle), new Variable(activityInfo), new Variable(transferTaskHandle) });
            }
        }

        /// <summary>
        /// With no handler the wrong machine prompt gets reply 0; a script handler also gets the
        /// net name of the loaded machine.
        /// </summary>
        public virtual void UiWrongMachine(int replyHandle, ActivityInfo activityInfo, string loadedMachineNetName)
        {
            var callback = _controlCallbacks?.UiWrongMachine;
            //
            // Special guard here - Normally the engine wants all the callbacks to return a value via SendCallbackReply, but caller might not want
            // that, so we need to do it for them, if possible.  An invalid replyHandle does nothing, and if there is a problem you get will
            // the ArgumentException so it is worth having.
            //
            if (string.IsNullOrWhiteSpace(callback))
            {
                ControlInterface.SendCallbackReply(replyHandle, 0);
            }
            else
            {
                InterpreterInstance.Run(callback, new List<Variable>() { new Variable(replyHandle), new Variable(activityInfo), new Variable(loadedMachineNetName) });
            }
        }

    }
}
