using System.Threading.Tasks;
using ClientEngineModule.Infrastructure;
using Elretra.Pcmover.ScriptApi;
using Elretra.Pcmover.ScriptApi.Pcmover;
using Elretra.Tools.Helpers;
using PCmover.Infrastructure;
using Prism.Events;
using Unity;

namespace ClientEngineModule.Scr
{
    /// <summary>
    /// The live engine over a script channel: the engine's object in the target's script answers
    /// the calls, and the prompts that its script keeps are polled.
    /// </summary>
    public class PcmoverEngineScr : PcmoverEngineClient<PcmoverControlScriptClient>
    {
        private ScriptChannelBase _channel;
        private PcmoverControlCallbackPoll _callbackPoll;

        public PcmoverEngineScr(IUnityContainer container, IEventAggregator eventAggregator, IEngineParameters engineParameters,
            IClientEngineCallback callback, LlTraceSource ts) : base(container, eventAggregator, engineParameters, callback, ts)
        {
        }

        protected override Task<bool> MakeConnectionAsync() => Task.Run(() =>
        {
            var uri = EngineParameters.PcmoverServiceAddress.Uri;
            HostName = uri.Host;
            _channel = ScriptChannelBase.Create(uri, Ts);
            _channel.Open();
            // The callback alone passes activity changes on to this engine's activity clients.
            var client = new PcmoverControlScriptClient(_channel, uri, null, PcmoverControlCallback, PcmoverControlCallback, Ts);
            client.Open();
            PcmoverControlProxy = client;
            _callbackPoll = new PcmoverControlCallbackPoll(EventAggregator, _channel);
            return true;
        });

        protected override void CloseConnection()
        {
            base.CloseConnection();
            _channel?.Close();
        }
    }

    /// <summary>
    /// Gives the console the script engine module.
    /// </summary>
    public class ClientEngineScrModule : ClientEngineModule<IClientEngineScrModule, PcmoverEngineScr>, IClientEngineScrModule
    {
        public ClientEngineScrModule(IUnityContainer container) : base(container)
        {
        }
    }
}
