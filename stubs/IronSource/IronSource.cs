// Plain stand-in for the ironSource ads SDK: no ad network here. Says on standard output what the user
// would see (`[ad] …`). A reward video is available after init; an interstitial is ready a frame after
// load; a shown ad raises its opened, rewarded and closed events on a later frame, and the next video is
// available a frame after that; a show with no ad ready or available fails on a later frame.
using System;
using UnityEngine;

public class IronSourceError
{
    public int code; public string description;
    public IronSourceError(int code, string description) { this.code = code; this.description = description; }
}

public class IronSourcePlacement
{
    public string placementName, rewardName;
    public int rewardAmount;
    public IronSourcePlacement(string placementName, string rewardName, int rewardAmount)
    { this.placementName = placementName; this.rewardName = rewardName; this.rewardAmount = rewardAmount; }
}

public static class IronSourceAdUnits
{
    public const string REWARDED_VIDEO = "rewardedvideo", INTERSTITIAL = "interstitial", BANNER = "banner";
}

public class IronSourceBannerSize
{
    public readonly string description;
    IronSourceBannerSize(string description) { this.description = description; }
    public static readonly IronSourceBannerSize BANNER = new IronSourceBannerSize("BANNER");
    public static readonly IronSourceBannerSize RECTANGLE_BANNER = new IronSourceBannerSize("RECTANGLE");
}

public enum IronSourceBannerPosition { TOP = 1, BOTTOM = 2 }

public static class IronSourceEvents
{
    public static event Action onBannerAdLoadedEvent, onBannerAdClickedEvent, onBannerAdScreenPresentedEvent,
        onBannerAdScreenDismissedEvent, onBannerAdLeftApplicationEvent;
    public static event Action<IronSourceError> onBannerAdLoadFailedEvent;
    public static event Action onInterstitialAdReadyEvent, onInterstitialAdShowSucceededEvent, onInterstitialAdClickedEvent,
        onInterstitialAdOpenedEvent, onInterstitialAdClosedEvent;
    public static event Action<IronSourceError> onInterstitialAdLoadFailedEvent, onInterstitialAdShowFailedEvent;
    public static event Action onRewardedVideoAdOpenedEvent, onRewardedVideoAdClosedEvent, onRewardedVideoAdStartedEvent, onRewardedVideoAdEndedEvent;
    public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
    public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;

    static IronSourceEvents() { PlayerLoop.onReset += Clear; }
    static void Clear()
    {
        onBannerAdLoadedEvent = onBannerAdClickedEvent = onBannerAdScreenPresentedEvent = onBannerAdScreenDismissedEvent = onBannerAdLeftApplicationEvent = null;
        onBannerAdLoadFailedEvent = onInterstitialAdLoadFailedEvent = onInterstitialAdShowFailedEvent = onRewardedVideoAdShowFailedEvent = null;
        onInterstitialAdReadyEvent = onInterstitialAdShowSucceededEvent = onInterstitialAdClickedEvent = onInterstitialAdOpenedEvent = onInterstitialAdClosedEvent = null;
        onRewardedVideoAdOpenedEvent = onRewardedVideoAdClosedEvent = onRewardedVideoAdStartedEvent = onRewardedVideoAdEndedEvent = null;
        onRewardedVideoAvailabilityChangedEvent = null;
        onRewardedVideoAdRewardedEvent = null;
    }

    internal static void BannerLoaded() => onBannerAdLoadedEvent?.Invoke();
    internal static void InterstitialReady() => onInterstitialAdReadyEvent?.Invoke();
    internal static void InterstitialShown()
    {
        onInterstitialAdOpenedEvent?.Invoke();
        onInterstitialAdShowSucceededEvent?.Invoke();
        onInterstitialAdClosedEvent?.Invoke();
    }
    internal static void InterstitialShowFailed() => onInterstitialAdShowFailedEvent?.Invoke(new IronSourceError(509, "No ads to show"));
    internal static void VideoShowFailed() => onRewardedVideoAdShowFailedEvent?.Invoke(new IronSourceError(509, "No ads to show"));
    internal static void VideoAvailable(bool available) => onRewardedVideoAvailabilityChangedEvent?.Invoke(available);
    internal static void VideoShown(string placement)
    {
        onRewardedVideoAdOpenedEvent?.Invoke();
        onRewardedVideoAdStartedEvent?.Invoke();
        onRewardedVideoAdEndedEvent?.Invoke();
        onRewardedVideoAdRewardedEvent?.Invoke(new IronSourcePlacement(placement, "reward", 1));
        onRewardedVideoAdClosedEvent?.Invoke();
    }
}

public class IronSource
{
    public static IronSource Agent { get; } = new IronSource();
    bool initialized, interstitialReady, videoShowing;

    IronSource() { PlayerLoop.onReset += () => initialized = interstitialReady = videoShowing = false; }

    /// <summary>
    /// The appKey is ignored in this stub, and a reward video turns available one frame after init
    /// without any loading; the ironSource SDK needs the key to start and loads its videos over the
    /// network.
    /// </summary>
    public void init(string appKey, params string[] adUnits)
    {
        initialized = true;
        Console.WriteLine($"[ad] ironSource started ({string.Join(", ", adUnits)})");
        PlayerLoop.Later(() => IronSourceEvents.VideoAvailable(true));
    }
    /// <summary>
    /// This body is empty in this stub, so pausing changes nothing here; the ironSource SDK uses
    /// this call to learn that the app was paused or resumed.
    /// </summary>
    public void onApplicationPause(bool isPaused) { }

    public void loadBanner(IronSourceBannerSize size, IronSourceBannerPosition position, string placementName)
    {
        Console.WriteLine($"[ad] banner {size.description} at the {position.ToString().ToLower()}");
        PlayerLoop.Later(IronSourceEvents.BannerLoaded);
    }
    public void destroyBanner() => Console.WriteLine("[ad] banner removed");

    public void loadInterstitial() => PlayerLoop.Later(() => { interstitialReady = true; IronSourceEvents.InterstitialReady(); });
    public bool isInterstitialReady() => interstitialReady;
    public void showInterstitial()
    {
        if (!interstitialReady) { PlayerLoop.Later(IronSourceEvents.InterstitialShowFailed); return; }
        interstitialReady = false;
        Console.WriteLine("[ad] interstitial shown");
        PlayerLoop.Later(IronSourceEvents.InterstitialShown);
    }

    public bool isRewardedVideoAvailable() => initialized && !videoShowing;
    public void showRewardedVideo(string placementName)
    {
        if (!isRewardedVideoAvailable()) { PlayerLoop.Later(IronSourceEvents.VideoShowFailed); return; }
        videoShowing = true;
        Console.WriteLine($"[ad] reward video shown ({placementName})");
        PlayerLoop.Later(() =>
        {
            IronSourceEvents.VideoShown(placementName);
            PlayerLoop.Later(() => { videoShowing = false; IronSourceEvents.VideoAvailable(true); });
        });
    }
}
