namespace Elretra.Service.Contracts
{
    /// <summary>
    /// What a session asks of a service's callbacks: nothing, to get them, or to hold them back.
    /// Script clients send the number, so the values stay fixed.
    /// </summary>
    public enum CallbackState
    {
        None = 0,
        Enable = 1,
        Disable = 2,

        // Other names of the values above.
        Neither = None,
        All = Enable,
        Active = Enable
    }
}
