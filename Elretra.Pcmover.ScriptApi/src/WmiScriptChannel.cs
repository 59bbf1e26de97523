using System;
using System.Linq;
using System.Management;
using System.ServiceModel;
using Elretra.Tools.Helpers;

namespace Elretra.Pcmover.ScriptApi
{
    /// <summary>
    /// A script channel over WMI to the ScriptInstance that the target's script host publishes.
    /// </summary>
    public class WmiScriptChannel : ScriptChannelBase
    {
        private ManagementObject _scriptInstance;
        private string _interpreterId;

        public WmiScriptChannel(Uri uri, LlTraceSource ts) : base(uri, ts)
        {
        }

        public override void Open()
        {
            // Queries the root\default namespace on the host named in the address.
            var scope = new ManagementScope($@"\\{Uri.Host}\root\default");
            scope.Connect();
            using (var searcher = new ManagementObjectSearcher(scope, new ObjectQuery("SELECT * FROM ScriptInstance")))
            {
                // The first ScriptInstance found is used; if there is none, the open fails.
                _scriptInstance = searcher.Get().Cast<ManagementObject>().FirstOrDefault()
                    ?? throw new CommunicationException($"No script host on {Uri.Host}");
            }

            // Every later call names this interpreter, so Open must succeed before RunScript or
            // Close.
            _interpreterId = (string)Invoke("CreateInterpreter", ("timeout", InterpreterTimeout))["ReturnValue"];
        }

        public override void Close()
        {
            Invoke("DeleteInterpreter", ("interpreterId", _interpreterId));
        }

        protected override string RunScript(string script)
        {
            var result = Invoke("ProcessScript", ("interpreterId", _interpreterId), ("script", script));
            // Read before the check, so a failure can report the host's output.
            var text = (string)result["text"];
            if (Convert.ToInt32(result["ReturnValue"]) != 0)
                throw ScriptFailed(script, text);
            return text;
        }

        private ManagementBaseObject Invoke(string method, params (string Name, object Value)[] args)
        {
            // Each argument name must be an in-parameter name of that WMI method.
            var parameters = _scriptInstance.GetMethodParameters(method);
            foreach (var arg in args)
                parameters[arg.Name] = arg.Value;
            return _scriptInstance.InvokeMethod(method, parameters, null);
        }
    }
}
