namespace Elretra.Pcmover.ClientEngine
{
    /// <summary>
    /// The interfaces of one service connection; the control interface also answers queries.
    /// </summary>
    public class ServiceInterfaces<TControl, TQuery> where TControl : class, TQuery
    {
        public TControl ControlInterface { get; set; }

        public bool HasControlInterface => ControlInterface != null;
    }
}
