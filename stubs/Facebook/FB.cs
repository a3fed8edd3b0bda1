// Stand-in for the Facebook Unity SDK (a sign-in service, not rebuilt): the calls the project
// makes, answered by a plain in-memory stand-in. Every callback arrives on a later frame, never
// inside the call. Results hold plain Dictionary<string, object>, List<object>, strings and numbers.
namespace Facebook.Unity
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using UnityEngine;

    public delegate void InitDelegate();

    public enum OGActionType
    {
        SEND,
        ASKFOR
    }

    public interface IResult
    {
        string Error { get; }

        string RawResult { get; }

        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface IGraphResult : IResult { }

    public interface ILoginResult : IResult { }

    public interface IShareResult : IResult { }

    public interface IAppInviteResult : IResult { }

    public class AccessToken
    {
        internal AccessToken(string tokenString, string userId)
        {
            TokenString = tokenString;
            UserId = userId;
        }

        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }

        public string UserId { get; private set; }
    }

    internal class StandInResult : IGraphResult, ILoginResult, IShareResult, IAppInviteResult, IAppRequestResult
    {
        internal StandInResult(Dictionary<string, object> answer, string error = null)
        {
            Error = error;
            ResultDictionary = error == null ? answer : new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "message", error } } } };
            RawResult = MiniJSON.Json.Serialize(ResultDictionary);
        }

        public string Error { get; private set; }

        public string RawResult { get; private set; }

        public IDictionary<string, object> ResultDictionary { get; private set; }

        public string RequestID { get { return ResultDictionary.TryGetValue("request", out object r) ? Convert.ToString(r) : null; } }

        public IEnumerable<string> To { get { return ResultDictionary.TryGetValue("to", out object t) ? Convert.ToString(t).Split(',') : new string[0]; } }
    }

    public static class FB
    {
        /// <summary>The one user this stand-in signs in.</summary>
        private const string StandInUserId = "100000000000001";
        private const string StandInUserName = "Stand-in Player";

        private static readonly List<Dictionary<string, object>> sentRequests = new List<Dictionary<string, object>>();
        private static int nextId = 1;

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn { get; private set; }

        private static void Answer<T>(FacebookDelegate<T> callback, Dictionary<string, object> answer, string error = null) where T : IResult
        {
            StandInResult result = new StandInResult(answer, error);
            if (callback != null) EngineHost.Later(() => callback((T)(IResult)result));
        }

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            EngineHost.Later(() =>
            {
                IsInitialized = true;
                if (onInitComplete != null) onInitComplete();
            });
        }

        /// <summary>
        /// In this stub, sign-in always succeeds for the one fixed user, with a fresh random token
        /// and every requested permission granted, and no dialog appears; the SDK shows the
        /// Facebook login dialog and can answer with a cancel or an error.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            string token = "standin-" + Guid.NewGuid().ToString("N");
            EngineHost.Later(() =>
            {
                IsLoggedIn = true;
                AccessToken.CurrentAccessToken = new AccessToken(token, StandInUserId);
                StandInResult result = new StandInResult(new Dictionary<string, object> {
                    { "user_id", StandInUserId }, { "access_token", token },
                    { "granted_permissions", permissions == null ? new List<object>() : permissions.Cast<object>().ToList() } });
                if (callback != null) callback(result);
            });
        }

        public static void LogOut()
        {
            IsLoggedIn = false;
            AccessToken.CurrentAccessToken = null;
        }

        /// <summary>
        /// "&lt;id&gt;/apprequests" answers the requests sent to that user ("me" is the signed-in one),
        /// "&lt;id&gt;?method=delete" removes that request, other paths answer with what was posted.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            if (!IsLoggedIn)
            {
                Answer(callback, null, "An active access token must be used to query information about the current user.");
                return;
            }
            string path = Regex.Replace(query.TrimStart('/'), @"^v\d+\.\d+/", string.Empty);
            string[] parts = path.Split('?');
            string target = parts[0].TrimEnd('/');
            // The HttpMethod argument is never read here: only "method=delete" in the query
            // removes a request, so a call that passes HttpMethod.DELETE falls through to the echo
            // of the form data, whereas the Graph API treats such a call as a delete.
            if (parts.Length > 1 && parts[1].Contains("method=delete"))
            {
                int removed = sentRequests.RemoveAll(r => (string)r["id"] == target);
                if (removed == 0) Answer(callback, null, "(#100) Unknown request " + target);
                else Answer(callback, new Dictionary<string, object> { { "success", true } });
            }
            else if (target.EndsWith("/apprequests"))
            {
                string user = target.Substring(0, target.Length - "/apprequests".Length);
                if (user == "me") user = StandInUserId;
                List<object> data = sentRequests.Where(r => (string)((Dictionary<string, object>)r["to"])["id"] == user).Cast<object>().ToList();
                Answer(callback, new Dictionary<string, object> { { "data", data } });
            }
            else
            {
                Dictionary<string, object> posted = new Dictionary<string, object>();
                if (formData != null)
                    foreach (KeyValuePair<string, string> kv in formData) posted[kv.Key] = kv.Value;
                Answer(callback, posted);
            }
        }

        /// <summary>Answers "request" and "to" (the recipients, comma-joined), or a cancel when there are none.</summary>
        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null,
                                      int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            // The filters, excludeIds, maxRecipients and title arguments are ignored in this stub;
            // the SDK passes them to its request dialog.
            List<string> recipients = to == null ? new List<string>() : to.ToList();
            if (!IsLoggedIn)
            {
                Answer(callback, null, "The user is not logged in.");
                return;
            }
            // With no recipients, this stub answers with a cancel at once; the SDK opens its
            // friend selector so the user can pick recipients.
            if (recipients.Count == 0)
            {
                Answer(callback, new Dictionary<string, object> { { "cancelled", true } });
                return;
            }
            string requestId = (nextId++).ToString();
            foreach (string recipient in recipients)
            {
                sentRequests.Add(new Dictionary<string, object> {
                    { "id", requestId + "_" + recipient },
                    { "from", new Dictionary<string, object> { { "id", StandInUserId }, { "name", StandInUserName } } },
                    { "to", new Dictionary<string, object> { { "id", recipient }, { "name", recipient } } },
                    { "message", message },
                    { "data", data } });
            }
            Answer(callback, new Dictionary<string, object> { { "request", requestId }, { "to", string.Join(",", recipients) } });
        }

        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            // No share dialog opens here, and login is not checked; the call is only logged and
            // always answered with a made-up post id.
            Debug.Log("FB.ShareLink: " + contentURL + " " + contentTitle + " " + contentDescription);
            Answer(callback, new Dictionary<string, object> { { "postId", StandInUserId + "_" + (nextId++) } });
        }

        public static class Mobile
        {
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
            {
                Debug.Log("FB.Mobile.AppInvite: " + appLinkUrl);
                Answer(callback, new Dictionary<string, object> { { "didComplete", true } });
            }
        }
    }
}
