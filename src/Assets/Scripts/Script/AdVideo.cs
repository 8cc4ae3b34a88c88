/*
 * Shows IronSource rewarded videos under the "DefaultRewardedVideo" placement. Show stores a
 * callback that runs once when the video closes, and each close adds one to playCount. The
 * callback fires on close, not on the reward event, whose handler is empty. A failure to show
 * drops the pending callback without calling it. Unlike the interstitial, Show does not check
 * noAds.
 */
using System;
using UnityEngine;

// 広告画像全画面の動画を表示している
// https://resources.ironsrc.com/sdk/unity-sdk-v5/8516-2/
public class AdVideo : SingletonMono<AdVideo> {
	
    static Action callback;

    public static bool isLoaded {
        get { return IronSource.Agent.isRewardedVideoAvailable (); }
    }

    public static int playCount { get; private set; }

    public void Awake () {
        if (Instance != this) {
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject); 
    }

    // Use this for initialization
    void Start () {
        //Add AdInfo Rewarded Video Events
        IronSourceEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
        IronSourceEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
        IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += RewardedVideoAvailabilityChangedEvent;
        IronSourceEvents.onRewardedVideoAdStartedEvent += RewardedVideoAdStartedEvent;
        IronSourceEvents.onRewardedVideoAdEndedEvent += RewardedVideoAdEndedEvent;
        IronSourceEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
        IronSourceEvents.onRewardedVideoAdShowFailedEvent += RewardedVideoAdShowFailedEvent;
    }

    // Update is called once per frame
    void Update () {
		
    }

    void RewardedVideoAdOpenedEvent () {}
    void RewardedVideoAdClosedEvent () {
        if (callback != null) {
            callback ();
            callback = null;
        }

        // This counts every close, whether or not a reward event came first.
        playCount ++;
    }
    void RewardedVideoAvailabilityChangedEvent (bool available) {}
    void RewardedVideoAdStartedEvent () {}
    void RewardedVideoAdEndedEvent () {}
    void RewardedVideoAdRewardedEvent (IronSourcePlacement placement) {}
    /// <summary>
    /// On a failure to show, the caller's callback is dropped, so no close action runs.
    /// </summary>
    void RewardedVideoAdShowFailedEvent (IronSourceError error) { callback = null; }

    public static void Show (Action cb = null) {
        IronSource.Agent.showRewardedVideo ("DefaultRewardedVideo");
        // Passing null keeps any callback already pending instead of clearing it.
        if (cb != null) callback = cb;
    }

}
