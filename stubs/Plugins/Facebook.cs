// Stand-in for the Facebook SDK for Unity (Facebook.Unity): a plain sign-in stand-in. FB.Init always
// succeeds; a login succeeds only when the host's part has set HostLoginToken (the token the user signs
// in with), otherwise the login is cancelled.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult
    {
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }

        public AccessToken(string tokenString)
        {
            TokenString = tokenString;
        }
    }

    internal class LoginResult : ILoginResult
    {
        public AccessToken AccessToken { get; set; }
    }

    public static class FB
    {
        /// <summary>The token of the account the user signs in with; null means the user cancels.</summary>
        public static string HostLoginToken;

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn { get; private set; }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            if (onInitComplete != null) onInitComplete();
        }

        public static void ActivateApp()
        {
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            var result = new LoginResult();
            if (string.IsNullOrEmpty(HostLoginToken))
            {
                IsLoggedIn = false;
                AccessToken.CurrentAccessToken = null;
            }
            else
            {
                IsLoggedIn = true;
                AccessToken.CurrentAccessToken = new AccessToken(HostLoginToken);
                result.AccessToken = AccessToken.CurrentAccessToken;
            }
            if (callback != null) callback(result);
        }
    }
}
