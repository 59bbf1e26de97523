using System;
using System.ServiceModel.Channels;
using Elretra.Tools.Helpers.Wcf;

namespace Elretra.Pcmover.ScriptApi
{
    /// <summary>
    /// The binding of a script address (wmi://host/...): it has no WCF channel stack, as the
    /// script clients carry its calls over a ScriptChannelBase.
    /// </summary>
    public abstract class ScriptBinding : Binding
    {
        /// <summary>
        /// The URI scheme this binding answers to, set once by the subclass.
        /// </summary>
        private readonly string _scheme;

        protected ScriptBinding(string scheme)
        {
            _scheme = scheme;
        }

        public override string Scheme => _scheme;

        /// <summary>
        /// Empty on purpose: WCF can build no channel from it, so it only names the scheme for the
        /// script clients.
        /// </summary>
        public override BindingElementCollection CreateBindingElements() => new BindingElementCollection();
    }

    public class WmiBinding : ScriptBinding
    {
        public WmiBinding() : base(LlEndpoint.UriSchemeWmi)
        {
        }
    }

    public class EmaBinding : ScriptBinding
    {
        public EmaBinding() : base(LlEndpoint.UriSchemeEma)
        {
        }
    }

    public class WmiBindingFactory : BindingFactory
    {
        public WmiBindingFactory()
        {
            Scheme = LlEndpoint.UriSchemeWmi;
            Type = typeof(WmiBinding);
        }

        /// <summary>
        /// The address parameters are ignored; every address of this scheme gets the same binding.
        /// </summary>
        protected override Binding Create(string parameters) => new WmiBinding();
    }

    public class EmaBindingFactory : BindingFactory
    {
        public EmaBindingFactory()
        {
            Scheme = LlEndpoint.UriSchemeEma;
            Type = typeof(EmaBinding);
        }

        protected override Binding Create(string parameters) => new EmaBinding();
    }
}
