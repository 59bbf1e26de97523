/*
 * Lists outcome codes returned by the loader's Load and Unload calls, with Success as zero.
 */
namespace Elretra.PcmoverLoad.Contracts
{
    public enum LoadResult
    {
        Success = 0,
        BadState = 1,
        LaunchError = 2,
        Timeout = 3,
        BadParameters = 4,
        CannotFindFile = 5,
        CannotLoadService = 6,
        InvalidService = 7,
        CannotCreateServiceHost = 8,
	    UnexpectedError = 9,

        // Other names of the values above.
        InvalidState = BadState,
        ErrorStarting = LaunchError,
        TimeOut = Timeout,
        Exception = UnexpectedError,
        UnknownError = UnexpectedError
    }
}
