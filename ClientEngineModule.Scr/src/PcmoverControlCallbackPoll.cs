/*
 * Polls a script channel every two seconds for a pending authorization error and for the end of
 * change-list building and of transfer, turning each into a published event. Each tick runs the
 * three checks in order; the authorization check publishes an event carrying a resume callback,
 * blocks until that callback signals the shared reset event, then sends the stored reply back over
 * the channel.
 */
using System;
using System.Threading;

using Elretra.Pcmover.ScriptApi;
using PCmover.Infrastructure;
using PCmover.Infrastructure.Events;
using EngineEvents = PCmover.Infrastructure.EngineEvents;
using Prism.Events;
using Elretra.Pcmover.Contracts;
using System.Timers;

namespace ClientEngineModule.Scr
{
	internal class PcmoverControlCallbackPoll
	{
		private System.Timers.Timer _PollTimer;
		private IScriptChannel _ScriptConnection;
		private IEventAggregator _EventAggregator;
		/// <summary>
		/// Starts unsignalled, so UiAuthorizationError waits until a subscriber calls the resume
		/// action.
		/// </summary>
		AutoResetEvent _CallbackResetEvent = new AutoResetEvent(false);
		/// <summary>
		/// Handed from the resume callback to the polling thread: 1 to retry, 0 otherwise.
		/// </summary>
		int _AuthorizationReply = 0;
		bool Done_BuildChangeListsFired = false;
		bool Done_TransferFired = false;

		public PcmoverControlCallbackPoll(IEventAggregator eventAggregator, IScriptChannel scriptConnection)
		{
			_EventAggregator = eventAggregator;
			_ScriptConnection = scriptConnection;
			_PollTimer = new System.Timers.Timer(2000);
			_PollTimer.Elapsed += _PollTimer_Elapsed;
			_PollTimer.Start();
		}

		private void _PollTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// Stopping first keeps a slow check, such as the blocking authorization wait, from
			// overlapping the next tick.
			_PollTimer?.Stop();
			try
			{
				UiAuthorizationError();
				Done_BuildChangeLists();
				Done_Transfer();
			}
			finally
			{
				// Restart only after all three checks, failed or not, so the next tick comes 2
				// seconds after this one finishes, not on a fixed schedule.
				_PollTimer.Start();
			}
		}

		private void UiAuthorizationError()
		{
			//See if authorization errors are pending
			var result = _ScriptConnection?.Poll("authErrorPending;", r => r == "1", TimeSpan.FromSeconds(1));
			if (result != null && result.Result != ScriptResult.Idle)
			{
				//Get the authorization error event handle
				result = _ScriptConnection?.InvokeScript("authErrorReplyHandle;");
				// The handle text must parse as an integer; it is passed back unchanged in the
				// reply.
				int eventHandle = Convert.ToInt32(result.Text);

				//Call pcmover-core to check that the user can authenticate
				var info = new AuthorizationErrorEventArgs() { ResumeAction = ResumeAuthorizationCallbackThread, Result = new ValidationResult() };
				_EventAggregator.GetEvent<EngineEvents.AuthorizationError>().Publish(info);

				//block until callback result is obtained
				_CallbackResetEvent.WaitOne();

				//Publish result back to pcmover-core
				SendCallbackReply(eventHandle, _AuthorizationReply);
				// Clearing the pending flag after replying stops the next tick from handling the
				// same error again.
				_ScriptConnection.InvokeScript("authErrorPending=false;");
			}
		}

		private void Done_BuildChangeLists()
		{
			// The flag is set before publishing, so each completion event is raised at most once.
			if (Done_BuildChangeListsFired) return;

			var res = _ScriptConnection?.InvokeScript("BuildChangeListsComplete;");
			// The text is read as a number first, so "1" gives true and "0" gives false.
			bool isComplete = Convert.ToBoolean(Convert.ToInt16(res.Text));
			if (isComplete)
			{
				Done_BuildChangeListsFired = true;
				// Subscribers get only the completion signal; the stats hold just a new, empty
				// disk entry.
				TaskStats fakeStats = new TaskStats();
				fakeStats.Disk = new ContainerStats();
				_EventAggregator.GetEvent<EngineEvents.AnalyzeComputerEvent>().Publish(fakeStats);
			}
		}

		private void Done_Transfer()
		{
			if (Done_TransferFired) return;

			var res = _ScriptConnection?.InvokeScript("TransferComplete;");
			bool isComplete = Convert.ToBoolean(Convert.ToInt16(res.Text));
			if (isComplete)
			{
				Done_TransferFired = true;
				TransferCompleteInfo info = new TransferCompleteInfo();
				info.ActivityInfo = new ActivityInfo();
				info.ActivityInfo.State = ActivityState.Completed;
				_EventAggregator.GetEvent<EngineEvents.TransferComplete>().Publish(info);
			}
		}

		private void ResumeAuthorizationCallbackThread(bool retry)
		{
			_AuthorizationReply = retry ? 1 : 0;
			_CallbackResetEvent.Set();
		}

		private void SendCallbackReply(int replyHandle, int result)
		{
			// For example, handle 42 and result 1 give iPcmover.SendCallbackReply('42', '1');
			_ScriptConnection?.InvokeScript(string.Format("iPcmover.SendCallbackReply('{0}', '{1}');", replyHandle, result));
		}
	}
}
