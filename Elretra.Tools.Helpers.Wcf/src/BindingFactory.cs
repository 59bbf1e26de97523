using System;
using System.ServiceModel.Channels;

namespace Elretra.Tools.Helpers.Wcf
{
    /// <summary>
    /// Makes the binding for one address scheme; the parameters are the address's parameter
    /// segments.
    /// </summary>
    public abstract class BindingFactory
    {
        public string Scheme { get; protected set; }

        public Type Type { get; set; }

        public long MaxReceivedMessageSize { get; set; } = 64 * 1024 * 1024;

        protected abstract Binding Create(string parameters);

        public Binding CreateBinding(string parameters) => Create(parameters);

        public virtual LlUriProperties GetUriProperties() => new LlUriProperties(Scheme);

        /// <summary>
        /// Reads a parameter segment such as the "none" of "none/none" as an enum value.
        /// </summary>
        protected static T GetParameter<T>(string parameters, int index, T defaultValue) where T : struct
        {
            var segments = (parameters ?? string.Empty).Split('/');
            return index < segments.Length && Enum.TryParse(segments[index], true, out T value) ? value : defaultValue;
        }
    }
}
