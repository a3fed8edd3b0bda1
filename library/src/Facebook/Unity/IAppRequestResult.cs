/*
 * Result type adding a request ID and its recipients, To, to IResult.
 */
namespace Facebook.Unity
{
    using System.Collections.Generic;

    public interface IAppRequestResult : IResult
    {
        string RequestID
        {
            get;
        }

        IEnumerable<string> To
        {
            get;
        }
    }
}
