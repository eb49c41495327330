// Stand-in for the Facebook SDK (Facebook.Unity): a local sign-in of the account FACEBOOK_USER=<id>:<first name> names.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Facebook.Unity {
public delegate void InitDelegate();
public delegate void HideUnityDelegate(bool isUnityShown);
public delegate void FacebookDelegate<T>(T result) where T : IResult;
public enum HttpMethod { GET, POST, DELETE }

public interface IResult {
    string Error { get; }
    bool Cancelled { get; }
    string RawResult { get; }
    IDictionary<string, object> ResultDictionary { get; }
}
public interface ILoginResult : IResult { AccessToken AccessToken { get; } }
public interface IGraphResult : IResult { }

class Result : ILoginResult, IGraphResult {
    public string Error { get; set; }
    public bool Cancelled { get; set; }
    public string RawResult { get; set; }
    public IDictionary<string, object> ResultDictionary { get; set; } = new Dictionary<string, object>();
    public AccessToken AccessToken { get; set; }
}

public class AccessToken {
    public static AccessToken CurrentAccessToken { get; internal set; }
    public string UserId { get; private set; }
    internal string mFirstName;
    internal AccessToken(string userId, string firstName) { UserId = userId; mFirstName = firstName; }
}

public static class FB {
    public static bool IsInitialized { get; private set; }
    public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

    public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null) {
        IsInitialized = true;
        onInitComplete?.Invoke();
    }

    public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) {
        // Permissions are ignored and no dialog opens: the account comes from FACEBOOK_USER, and
        // without an id before a colon the result is cancelled, unlike the real SDK's sign-in
        // prompt.
        string user = Environment.GetEnvironmentVariable("FACEBOOK_USER");
        int colon = user == null ? -1 : user.IndexOf(':');
        Result result = new Result();
        if (colon <= 0) {
            result.Cancelled = true;
            result.RawResult = "{\"cancelled\":true}";
        } else {
            AccessToken.CurrentAccessToken = new AccessToken(user.Substring(0, colon), user.Substring(colon + 1));
            result.AccessToken = AccessToken.CurrentAccessToken;
            result.RawResult = "{\"user_id\":\"" + result.AccessToken.UserId + "\"}";
            result.ResultDictionary["user_id"] = result.AccessToken.UserId;
        }
        callback?.Invoke(result);
    }

    public static void LogOut() {
        AccessToken.CurrentAccessToken = null;
    }

    public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null) {
        AccessToken token = AccessToken.CurrentAccessToken;
        Match id = Regex.Match(query ?? "", "[?&]id=([^&]*)");
        Result result = new Result();
        // Only a query naming the signed-in user's id is answered, with id and first_name; method
        // and formData are ignored, unlike a real Graph request.
        if (token != null && id.Success && id.Groups[1].Value == token.UserId) {
            result.ResultDictionary["id"] = token.UserId;
            result.ResultDictionary["first_name"] = token.mFirstName;
            result.RawResult = "{\"first_name\":\"" + token.mFirstName + "\",\"id\":\"" + token.UserId + "\"}";
        } else {
            result.Error = token == null ? "not signed in" : "unknown user";
        }
        callback?.Invoke(result);
    }
}
}
