/*
 * Posts a score or rank message to Twitter through TwitterKit. Init must run before ComposeTweet;
 * it creates the helper object TwitterKit needs and starts the SDK, and later calls return early.
 * ComposeTweet logs in first when there is no session, then opens the compose dialog with text
 * from message. The optional callback fires only after a successful post.
 */
using UnityEngine;
using TwitterKit.Unity;


public class Share
{
    public enum Type
    {
        RankIn,
        Result
    }

    enum Result
    {
        Success,
        Failed,
        Cancel
    }

    static bool init;

    static string rankInMsg = "Try to beat me!\nPoppin' Ballz";

    static string resultMsg {
        // Reads the score at call time, so the text shows the latest result.
        get{ return string.Format ("I just scored {0}!\nPoppin' Ballz", StageController.score); }
    }

    const string hashTag = "#PoppinBallz";

    static string storeUrl {
        get{ return string.Format ("https://play.google.com/store/apps/details?id={0}", Application.identifier); }
    }

    static string message (Type type)
    {
        switch (type) {
        case Type.RankIn:
            // Each message is the body, a store link built from the app identifier, and the
            // hashtag, each on its own line.
            return string.Format ("{0}\n{1}\n{2}", rankInMsg, storeUrl, hashTag);
        default:
            return string.Format ("{0}\n{1}\n{2}", resultMsg, storeUrl, hashTag);
        }
    }

    public static void Init ()
    {
        if (init)
            return;
        init = true;

        var obj = new GameObject ();
        obj.name = "TwitterInit";
        obj.AddComponent<TwitterKit.Internal.TwitterInit> ();

        Twitter.Init ();
    }

    public static void ComposeTweet (Type type, System.Action cb = null)
    {
        System.Action<string> compose = msg => {
            Twitter.Compose (Twitter.Session, null, msg,
                null,
                (string tweetId) => {
                    ResultTweet (Result.Success, cb);
                },
                (ApiError error) => {
                    ResultTweet (Result.Failed, cb);
                },
                () => {
                    ResultTweet (Result.Cancel, cb);
                });
        };
        if (Twitter.Session != null) {
            compose.Invoke (message (type));
        } else {
            // A failed login is only logged, and both the compose step and the callback are
            // skipped.
            Twitter.LogIn ((TwitterSession _) => {
                compose.Invoke (message (type));
            }, (ApiError error) => {
                Debug.Log (error.message);
            });
        }
    }

    static void ResultTweet (Result result, System.Action cb)
    {
        // Cancel and failure end silently and leave cb uncalled.
        switch (result) {
        case Result.Success:
            if (cb != null)
                cb.Invoke ();
            break;
        case Result.Cancel:
            break;
        case Result.Failed:
            break;
        }
    }
}
