using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Elretra.Tools.Helpers;

namespace Elretra.Pcmover.ScriptApi
{
    /// <summary>
    /// A client of a service on another machine that works by running script text in that
    /// machine's script host. It owns its channel, or shares the channel of another client, which
    /// then opens and closes it.
    /// </summary>
    public class ScriptClientBase : CommunicationObject
    {
        private static readonly TimeSpan EventPollInterval = TimeSpan.FromSeconds(1);
        private readonly bool _ownsChannel;
        private CancellationTokenSource _eventPolling;

        public ScriptClientBase(Uri uri, LlTraceSource ts) : this(ScriptChannelBase.Create(uri, ts), uri, ts, true)
        {
        }

        public ScriptClientBase(ScriptChannelBase channelBase, Uri uri, LlTraceSource ts) : this(channelBase, uri, ts, false)
        {
        }

        protected ScriptClientBase(ScriptChannelBase channelBase, Uri uri, LlTraceSource ts, bool ownsChannel)
        {
            ChannelBase = channelBase;
            Uri = uri;
            Ts = ts;
            _ownsChannel = ownsChannel;
        }

        public Uri Uri { get; }

        public LlTraceSource Ts { get; }

        protected ScriptChannelBase ChannelBase { get; }

        protected ScriptChannelBase Channel => ChannelBase;

        /// <summary>
        /// The script that returns the events collected on the target since the last poll.
        /// </summary>
        protected string GetPendingEventsScript { get; set; }

        /// <summary>
        /// Called once the channel is open, to prepare the target's scripts.
        /// </summary>
        protected virtual void FinishOpen()
        {
        }

        /// <summary>
        /// Has the target's script NAME.cscs connect to its service (ConnectToNAME, then
        /// GetNAMEConnectionStatus until it is no longer 2, for up to 30 seconds; 1 is connected),
        /// then follows the events of its object nameEvents.
        /// </summary>
        protected void ConnectTargetScript(string name, string serviceName)
        {
            ChannelBase.DoInvokeScript($"include(\"{name}.cscs\");", true);
            ChannelBase.DoInvokeScript($"ConnectTo{name}();", true);
            if (!ChannelBase.DoPoll($"Get{name}ConnectionStatus();", status => status != "2", TimeSpan.FromSeconds(30), true, out var status))
                ThrowCommunicationException("Time out attempting to connect to " + serviceName, null);
            if (status != "1")
                ThrowCommunicationException("Unable to connect to " + serviceName, null);
            GetPendingEventsScript = $"{name.ToLowerInvariant()}Events.GetPendingEvents();";
            StartEventPolling();
        }

        protected void ThrowCommunicationException(string message, Exception inner)
        {
            throw new CommunicationException(message, inner);
        }

        #region Script results

        public static T ScriptResultToEnum<T>(string scriptResult) where T : struct =>
            (T)Enum.Parse(typeof(T), scriptResult.Trim(), true);

        /// <summary>
        /// A script's truth value: 1 or 0, as the script host gives booleans, or true or false.
        /// </summary>
        public static bool ScriptResultToBool(string scriptResult)
        {
            var text = scriptResult.Trim();
            return text == "1" || (text != "0" && bool.Parse(text));
        }

        /// <summary>
        /// The script text of a .NET value: literals for plain values, otherwise the value as XML
        /// that the target's FromXml turns back into the object.
        /// </summary>
        protected static string ScriptLiteral(object value)
        {
            switch (value)
            {
                case null: return "null";
                case string s: return Quote(s);
                case bool b: return b ? "true" : "false";
                case Enum e: return Convert.ToInt64(e).ToString(CultureInfo.InvariantCulture);
                case IConvertible c when IsPlain(value.GetType()): return c.ToString(CultureInfo.InvariantCulture);
                default: return $"FromXml({Quote(ToXml(value))}, {Quote(value.GetType().AssemblyQualifiedName)})";
            }
        }

        private static string Quote(string text) =>
            "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";

        private static bool IsPlain(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string);
        }

        /// <summary>
        /// The data contract type that a value of the given type is read as.
        /// </summary>
        private static Type ContractType(Type type)
        {
            if (!type.IsInterface || !type.IsGenericType)
                return type;
            var args = type.GetGenericArguments();
            return args.Length == 2 ? typeof(Dictionary<,>).MakeGenericType(args) : args[0].MakeArrayType();
        }

        private static string ToXml(object value)
        {
            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text))
                new DataContractSerializer(value.GetType()).WriteObject(writer, value);
            return text.ToString();
        }

        private static object FromScriptText(string text, Type type)
        {
            if (type == typeof(string))
                return text;
            var plain = Nullable.GetUnderlyingType(type) ?? type;
            if (IsPlain(plain))
            {
                if (string.IsNullOrEmpty(text))
                    return null;
                if (plain == typeof(bool))
                    return ScriptResultToBool(text);
                if (plain.IsEnum)
                    return Enum.Parse(plain, text.Trim(), true);
                return Convert.ChangeType(text, plain, CultureInfo.InvariantCulture);
            }

            if (string.IsNullOrEmpty(text))
                return null;
            using (var reader = XmlReader.Create(new StringReader(text)))
                return new DataContractSerializer(ContractType(type)).ReadObject(reader);
        }

        /// <summary>
        /// Calls the method of a script object on the target and returns its value.
        /// </summary>
        protected T Call<T>(string scriptObject, string method, params object[] args)
        {
            var call = $"{scriptObject}.{method}({string.Join(", ", args.Select(ScriptLiteral))})";
            return (T)FromScriptText(Channel.InvokeScript(IsPlain(typeof(T)) ? call + ";" : $"ToXml({call});"), typeof(T));
        }

        protected void Call(string scriptObject, string method, params object[] args)
        {
            Channel.InvokeScript($"{scriptObject}.{method}({string.Join(", ", args.Select(ScriptLiteral))});");
        }

        #endregion

        #region Events

        /// <summary>
        /// Polls the target for its event lines, each "time: name:data", and hands them to
        /// ProcessEvent, until the client closes.
        /// </summary>
        protected void StartEventPolling()
        {
            _eventPolling = new CancellationTokenSource();
            var stop = _eventPolling.Token;
            Task.Run(async () =>
            {
                while (!stop.IsCancellationRequested)
                {
                    var lines = ChannelBase.DoInvokeScript(GetPendingEventsScript, false) ?? string.Empty;
                    foreach (var line in lines.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (TryParseEventLine(line, out var name, out var data))
                            CodeHelper.trycatch(Ts, () => ProcessEvent(name, data));
                    }

                    await Task.Delay(EventPollInterval);
                }
            });
        }

        public static bool TryParseEventLine(string line, out string eventName, out string eventData)
        {
            eventName = eventData = null;
            var time = line.IndexOf(": ", StringComparison.Ordinal);
            if (time < 0)
                return false;
            var text = line.Substring(time + 2);
            var colon = text.IndexOf(':');
            eventName = colon < 0 ? text : text.Substring(0, colon);
            eventData = colon < 0 ? string.Empty : text.Substring(colon + 1);
            return true;
        }

        protected virtual void ProcessEvent(string eventName, string eventData)
        {
        }

        #endregion

        #region CommunicationObject

        protected override TimeSpan DefaultOpenTimeout => TimeSpan.FromMinutes(1);

        protected override TimeSpan DefaultCloseTimeout => TimeSpan.FromMinutes(1);

        protected override void OnOpen(TimeSpan timeout)
        {
            if (_ownsChannel)
                ChannelBase.Open();
            FinishOpen();
        }

        protected override void OnClose(TimeSpan timeout)
        {
            _eventPolling?.Cancel();
            if (_ownsChannel)
                ChannelBase.Close();
        }

        protected override void OnAbort()
        {
            _eventPolling?.Cancel();
            if (_ownsChannel)
                CodeHelper.trycatch(Ts, ChannelBase.Close);
        }

        private static IAsyncResult Begin(Action action, AsyncCallback callback, object state)
        {
            var task = Task.Factory.StartNew(_ => action(), state);
            if (callback != null)
                task.ContinueWith(t => callback(t));
            return task;
        }

        private static void End(IAsyncResult result) => ((Task)result).GetAwaiter().GetResult();

        protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state) =>
            Begin(() => OnOpen(timeout), callback, state);

        protected override void OnEndOpen(IAsyncResult result) => End(result);

        protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state) =>
            Begin(() => OnClose(timeout), callback, state);

        protected override void OnEndClose(IAsyncResult result) => End(result);

        #endregion
    }
}
