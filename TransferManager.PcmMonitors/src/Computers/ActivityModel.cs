/*
 * Wraps an ActivityInfo and a ProgressInfo snapshot as a bindable view model whose properties give
 * localized, display-ready text. Setting Info or Progress replaces the snapshot. It then raises
 * change notifications only for the derived properties whose source fields differ, and a change to
 * or from null raises the whole group at once. Setting Info first clears Progress, so progress
 * left over from an earlier snapshot is not shown beside new activity data. The constructor stores
 * both snapshots without raising anything, so bindings read the initial values when they attach.
 */
using System;
using System.Windows;
using Elretra.Pcmover.Contracts;
using Prism.Mvvm;

namespace TransferManager.PcmMonitors.Computers
{
	public class ActivityModel : BindableBase
	{
		private ActivityInfo _info;
		public ActivityInfo Info
		{
			get => _info;
			internal set
			{
				// This runs before the new info is stored, and the Progress setter raises the
				// progress group only if progress was non-null.
				Progress = null;
				// When the previous info was null, notifications follow only if the new value is
				// non-null, so assigning null over null raises nothing.
				if (_info == null) {
					_info = value;
					if (value != null) {
						RaiseActivityPropertiesChanged();
					}
				} else if (value == null) {
					_info = value;
					RaiseActivityPropertiesChanged();
				} else {
					var prevInfo = _info;
					_info = value;
					// Info already returns the new value here. A different activity type raises
					// all six activity properties rather than comparing field by field.
					if (prevInfo.Type != Info.Type) {
						RaiseActivityPropertiesChanged();
					} else {
						// Status depends on both State and Phase, so it is raised once when either
						// one changes. Each of State and Phase is then raised only for its own
						// change.
						if (prevInfo.State != _info.State || prevInfo.Phase != _info.Phase) {
							RaisePropertyChanged("Status");
							if (prevInfo.State != _info.State) {
								RaisePropertyChanged("State");
							}
							if (prevInfo.Phase != _info.Phase) {
								RaisePropertyChanged("Phase");
							}
						}
						if (prevInfo.StartTimeUtc != _info.StartTimeUtc) {
							RaisePropertyChanged("StartTime");
						}
						if (prevInfo.EndTimeUtc != _info.EndTimeUtc) {
							RaisePropertyChanged("EndTime");
						}
					}
				}
			}
		}

		/// <summary>
		/// With no Info, Type and Phase give "" while State, Status, StartTime and EndTime give
		/// null.
		/// </summary>
		public string Type => Info == null ? "" : TypeEnumToString(Info.Type);
		public string State => Info == null ? null : StateEnumToString(Info.State);
		public string Phase => Info == null ? "" : PhaseStringToLocalizedString(Info.PhaseString);
		/// <summary>
		/// An active activity shows its phase text, and any other state shows the state text. For
		/// example, Active with PhaseString "Connecting" gives Resources.Connecting, and Success
		/// gives Resources.ActivityStateSuccess.
		/// </summary>
		public string Status => Info == null ? null : Info.State == ActivityState.Active ? PhaseStringToLocalizedString(Info.PhaseString) : StateEnumToString(Info.State);
		public string StartTime => Info?.StartTimeUtc.ToLocalTime().ToString();
		/// <summary>
		/// The end time is shown only once IsDone is true, converted from UTC to local time.
		/// </summary>
		public string EndTime => Info == null || !Info.IsDone ? null : Info.EndTimeUtc.ToLocalTime().ToString();

		/// <summary>
		/// Any phase string without a case, including null, is returned unchanged, so unknown
		/// phases still show their raw text.
		/// </summary>
		public string PhaseStringToLocalizedString(string PhaseString)
		{
			switch (PhaseString) {
				case "Idle": return Properties.Resources.Idle;
				case "Init": return Properties.Resources.Init;
				case "GetInfo": return Properties.Resources.GetInfo;
				case "ScanShortcuts": return Properties.Resources.ScanShortcuts;
				case "ScanOthers": return Properties.Resources.ScanOthers;
				case "Preparing": return Properties.Resources.Preparing;
				case "Building": return Properties.Resources.Building;
				case "SavingLog": return Properties.Resources.SavingLog;
				case "CheckingVersion": return Properties.Resources.CheckingVersion;
				case "Connecting": return Properties.Resources.Connecting;
				case "GetSnapshot": return Properties.Resources.GetSnapshot;
				case "GetSnapshotEnded": return Properties.Resources.GetSnapshotEnded;
				case "WaitingForConnection": return Properties.Resources.WaitingForConnection;
				case "FailedToAccept": return Properties.Resources.FailedToAccept;
				case "ConnectedOn": return Properties.Resources.ConnectedOn;
				case "WaitingForCommand": return Properties.Resources.WaitingForCommand;
				case "ProcessingCommand": return Properties.Resources.ProcessingCommand;
				case "AnalyzingPC": return Properties.Resources.AnalyzingPC;
				case "WaitingToCompleteTransfer": return Properties.Resources.WaitingToCompleteTransfer;
				case "ReceivingTransferInstructions": return Properties.Resources.ReceivingTransferInstructions;
				case "WaitingToTransferData": return Properties.Resources.WaitingToTransferData;
				case "FinishedTransfer": return Properties.Resources.FinishedTransfer;
				case "FinishedTransferWithError": return Properties.Resources.FinishedTransferWithError;
				case "VersionError": return Properties.Resources.VersionError;
				case "InvalidCommand": return Properties.Resources.InvalidCommand;
				case "ListenProtocolEnded": return Properties.Resources.ListenProtocolEnded;
				case "CommTest": return Properties.Resources.CommTest;
				case "CommTestSucceeded": return Properties.Resources.CommTestSucceeded;
				case "CommTestFailed": return Properties.Resources.CommTestFailed;
				case "UnexpectedException": return Properties.Resources.UnexpectedException;
				case "RemoteMachineNameReceived": return Properties.Resources.RemoteMachineNameReceived;
				case "AuthorizingTransfer": return Properties.Resources.AuthorizingTransfer;
				case "SendingJournal": return Properties.Resources.SendingJournal;
				case "ReceivingVan": return Properties.Resources.ReceivingVan;
				case "Initializing": return Properties.Resources.Initializing;
				case "ReadingHeader": return Properties.Resources.ReadingHeader;
				case "ProcessingHeader": return Properties.Resources.ProcessingHeader;
				case "ProcessingData": return Properties.Resources.ProcessingData;
				case "SendingEnd": return Properties.Resources.SendingEnd;
				case "ApplicationAutoRun": return Properties.Resources.ApplicationAutoRun;

				default: return PhaseString;
			}
		}

		/// <summary>
		/// Types without a case fall back to the enum name. ExpandSelected and GetProofTagFile
		/// deliberately share the unknown-type text.
		/// </summary>
		public string TypeEnumToString(ActivityType type)
		{
			string result = "";
			switch (type) {
				case ActivityType.Unknown:
					result = Properties.Resources.ActivityTypeUnknown;
					break;
				case ActivityType.AppInventory:
					result = Properties.Resources.ActivityTypeAppInventory;
					break;
				case ActivityType.Discovery:
					result = Properties.Resources.ActivityTypeDiscovery;
					break;
				case ActivityType.SaveSnapshot:
					result = Properties.Resources.ActivityTypeSaveSnapshot;
					break;
				case ActivityType.GetSnapshot:
					result = Properties.Resources.ActivityTypeGetSnapshot;
					break;
				case ActivityType.BuildChangeLists:
					result = Properties.Resources.ActivityTypeBuildChangeLists;
					break;
				case ActivityType.SaveMovingVan:
					result = Properties.Resources.ActivityTypeSaveMovingVan;
					break;
				case ActivityType.Transfer:
					result = Properties.Resources.ActivityTypeTransfer;
					break;
				case ActivityType.Listen:
					result = Properties.Resources.ActivityTypeListen;
					break;
				case ActivityType.Undo:
					result = Properties.Resources.ActivityTypeUndo;
					break;
				case ActivityType.ExpandSnapshot:
					result = Properties.Resources.ActivityTypeExpandSnapshot;
					break;
				case ActivityType.ExpandSelected:
					result = Properties.Resources.ActivityTypeUnknown;
					break;
				case ActivityType.GetProofTagFile:
					result = Properties.Resources.ActivityTypeUnknown;
					break;
				default: {
						result = type.ToString();
						break;
					}
			}

			return result;
		}

		/// <summary>
		/// Only the Failure text depends on the current Info and not just on the passed state, so
		/// callers must have Info set first. State and Status check for this.
		/// </summary>
		public string StateEnumToString(ActivityState state)
		{
			string result = "";
			switch (state) {
				case ActivityState.CreationFailed:
					result = Properties.Resources.ActivityStateCreationFailed;
					break;
				case ActivityState.Idle:
					result = Properties.Resources.ActivityStateIdle;
					break;
				case ActivityState.Active:
					result = Properties.Resources.ActivityStateActive;
					break;
				case ActivityState.CancelPending:
					result = Properties.Resources.ActivityStateCancelPending;
					break;
				case ActivityState.Success:
					result = Properties.Resources.ActivityStateSuccess;
					break;
				case ActivityState.Failure:
					// The failure reason is appended straight after the resource text, and a null
					// reason leaves the resource text alone.
					result = Properties.Resources.ActivityStateFailure + Info.FailureReasonString;
					break;
				default: {
						result = state.ToString();
						break;
					}
			}

			return result;
		}

		private ProgressInfo _progress;
		/// <summary>
		/// Same pattern as Info: null transitions raise the whole progress group, and otherwise
		/// each field that changed raises its own property.
		/// </summary>
		internal ProgressInfo Progress
		{
			get => _progress;
			set
			{
				if (_progress == null) {
					_progress = value;
					if (value != null) {
						RaiseProgressPropertiesChanged();
					}
				} else if (value == null) {
					_progress = value;
					RaiseProgressPropertiesChanged();
				} else {
					var prevProgress = _progress;
					_progress = value;
					if (prevProgress.TimeStampUtc != _progress.TimeStampUtc) {
						RaisePropertyChanged("TimeStamp");
					}
					if (prevProgress.Task != _progress.Task) {
						RaisePropertyChanged("Task");
					}
					if (prevProgress.Action != _progress.Action) {
						RaisePropertyChanged("Action");
					}
					if (prevProgress.Item != _progress.Item) {
						RaisePropertyChanged("Item");
					}
					if (prevProgress.Percentage != _progress.Percentage) {
						RaisePropertyChanged("Percentage");
					}
					if (prevProgress.BytesProcessed != _progress.BytesProcessed) {
						RaisePropertyChanged("BytesProcessed");
					}
				}
			}
		}

		/// <summary>
		/// Hidden, not Collapsed, so the progress area keeps its layout space while empty.
		/// </summary>
		public Visibility ProgressVisibility =>
			Progress == null ? Visibility.Hidden : Visibility.Visible;

		public string TimeStamp => Progress?.TimeStampUtc.ToLocalTime().ToString();
		public string Task => Progress != null ? Progress.Task : null;
		public string Action => Progress != null ? Progress.Action : null;
		public string Item => Progress != null ? Progress.Item : null;
		/// <summary>
		/// Percentage reads 0 when there is no progress, because an int cannot be null.
		/// </summary>
		public int Percentage => Progress != null ? Progress.Percentage : 0;
		/// <summary>
		/// Zero bytes shows nothing. Other counts use "N0" grouping, so 1234567 shows as
		/// "1,234,567" under an en-US culture.
		/// </summary>
		public string BytesProcessed => Progress != null && Progress.BytesProcessed != 0 ? Progress.BytesProcessed.ToString("N0") : null;

		public ActivityModel(ActivityInfo info, ProgressInfo progress) : base()
		{
			_info = info;
			_progress = progress;
		}

		private void RaiseActivityPropertiesChanged()
		{
			RaisePropertyChanged("Type");
			RaisePropertyChanged("State");
			RaisePropertyChanged("Phase");
			RaisePropertyChanged("StartTime");
			RaisePropertyChanged("EndTime");
			RaisePropertyChanged("Status");
		}

		private void RaiseProgressPropertiesChanged()
		{
			RaisePropertyChanged("TimeStamp");
			RaisePropertyChanged("Task");
			RaisePropertyChanged("Action");
			RaisePropertyChanged("Item");
			RaisePropertyChanged("Percentage");
			RaisePropertyChanged("BytesProcessed");
			// ProgressVisibility depends only on whether Progress is null, so it is raised just
			// with the whole group.
			RaisePropertyChanged("ProgressVisibility");
		}
	}
}
