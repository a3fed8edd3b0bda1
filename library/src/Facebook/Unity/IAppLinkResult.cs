/*
 * Result type adding app link data to IResult: Url, TargetUrl, Ref and an Extras dictionary of
 * named values.
 */
namespace Facebook.Unity
{
    using System.Collections.Generic;

    public interface IAppLinkResult : IResult
    {
        string Url
        {
            get;
        }

        string TargetUrl
        {
            get;
        }

        string Ref
        {
            get;
        }

        IDictionary<string, object> Extras
        {
            get;
        }
    }
}
