// Plain stand-in for Twitter Kit for Unity: no Twitter here. Sign-in gives a session; Compose prints
// the text the game made (`[twitter] …`) and answers success.
using System;

namespace TwitterKit.Unity
{
    public class TwitterSession
    {
        public string userName { get; }
        public TwitterSession(string userName) { this.userName = userName; }
    }

    public class ApiError
    {
        public int code;
        public string message;
    }

    public static class Twitter
    {
        public static TwitterSession Session { get; private set; }
        static Twitter() { UnityEngine.PlayerLoop.onReset += () => Session = null; }

        public static void Init() { }
        public static void LogIn(Action<TwitterSession> successCallback, Action<ApiError> failureCallback)
        {
            Session = new TwitterSession("player");
            successCallback?.Invoke(Session);
        }
        /// <summary>
        /// Compose ignores the session, image and hashtags and only ever calls success, unlike
        /// Twitter Kit, whose composer can fail or be cancelled.
        /// </summary>
        public static void Compose(TwitterSession session, string imageUri, string text, string[] hashtags,
            Action<string> successCallback, Action<ApiError> failureCallback, Action cancelCallback)
        {
            Console.WriteLine("[twitter] " + text.Replace("\n", " / "));
            successCallback?.Invoke(Guid.NewGuid().ToString("N"));
        }
    }
}

namespace TwitterKit.Internal
{
    public class TwitterInit : UnityEngine.MonoBehaviour { }
}
