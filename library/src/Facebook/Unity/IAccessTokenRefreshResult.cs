/*
 * Result type that adds the refreshed AccessToken to IResult's members.
 */
namespace Facebook.Unity
{
    public interface IAccessTokenRefreshResult : IResult
    {
        AccessToken AccessToken 
        {
            get;
        }
    }
}
