using System;
using System.Linq;
using System.ServiceModel;
using Elretra.Tools.Helpers;
using IntelEMA;
using PCmover.Infrastructure;

namespace Elretra.Pcmover.ScriptApi
{
    /// <summary>
    /// A script channel through the Intel EMA server, whose agent on the target runs the scripts;
    /// it needs the program to be logged on to the server (EMAdata).
    /// </summary>
    public class EmaScriptChannel : ScriptChannelBase
    {
        private EndpointData _endpoint;
        private int _scriptId;
        private string _interpreterId;

        public EmaScriptChannel(Uri uri, LlTraceSource ts) : base(uri, ts)
        {
        }

        public override void Open()
        {
            var emapi = EMAdata.emapi ?? throw new CommunicationException("Not logged on to an EMA server");
            _endpoint = EMAdata.GetEndpoints().Result.FirstOrDefault(e => string.Equals(e.ComputerName, Uri.Host, StringComparison.OrdinalIgnoreCase))
                ?? throw new CommunicationException($"The EMA server does not know {Uri.Host}");
            _scriptId = emapi.DoGetScriptInstanceAsync(_endpoint).Result;
            if (_scriptId == -1)
                throw new CommunicationException($"No script host on {Uri.Host}");
            _interpreterId = emapi.doScriptCreateInterpreterAsync(_endpoint, _scriptId).Result.InterpreterID;
        }

        /// <summary>
        /// The agent drops the interpreter once it is left idle.
        /// </summary>
        public override void Close()
        {
        }

        protected override string RunScript(string script)
        {
            var returned = EMAdata.emapi.DoSendScriptAsync(_endpoint, script, _scriptId, _interpreterId).Result;
            if (returned.Result != 0)
                throw ScriptFailed(script, returned.Text);
            return returned.Text;
        }
    }
}
