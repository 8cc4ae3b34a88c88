/*
 * Shows and hides an IronSource banner at the bottom of the screen, in one of two sizes. The
 * static AdType records which size was last requested. Show loads a banner after an optional delay
 * unless ads are turned off. If a different size was already requested, it destroys that banner
 * first. A repeat request for the same size changes nothing. Hide destroys the banner after a
 * delay. The single surviving instance subscribes to the SDK banner events, and only the presented
 * and dismissed events change state, through isShow.
 */
using System;
using UnityEngine;
using KoganeUnityLib;

// 広告画像のバナーを表示する
// https://resources.ironsrc.com/sdk/unity-sdk-v5/8511-2/
public class AdBanner : SingletonMono<AdBanner> {
	
    static bool isShow;

    /// <summary>
    /// 広告のタイプ BANNER : バナー RECTANGLE : 300x250の矩形画像
    /// </summary>
    public enum Type {
        BANNER,
        RECTANGLE,
        NONE,
    }

    /// <summary>
    /// Show and Hide set this at once, before their delayed load or destroy runs, so a second Show
    /// of the same size during that delay does not queue another load.
    /// </summary>
    static Type AdType = Type.NONE;

    public void Awake () {
        // A later copy of this object destroys itself, so only the first instance lives on across
        // scene loads.
        if (Instance != this) {
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject); 
    }

    void Start () {
        //Add AdInfo Banner Events
        IronSourceEvents.onBannerAdLoadedEvent += BannerAdLoadedEvent;
        IronSourceEvents.onBannerAdLoadFailedEvent += BannerAdLoadFailedEvent;
        IronSourceEvents.onBannerAdClickedEvent += BannerAdClickedEvent;
        IronSourceEvents.onBannerAdScreenPresentedEvent += BannerAdScreenPresentedEvent;
        IronSourceEvents.onBannerAdScreenDismissedEvent += BannerAdScreenDismissedEvent;
        IronSourceEvents.onBannerAdLeftApplicationEvent += BannerAdLeftApplicationEvent;
    }

    void Update () {
		
    }

    //Banner AdInfo Events
    void BannerAdLoadedEvent () {}
    void BannerAdLoadFailedEvent (IronSourceError error) {}
    void BannerAdClickedEvent () {}
    void BannerAdScreenPresentedEvent () {
        isShow = true;
    }
    void BannerAdScreenDismissedEvent () {
        isShow = false;
    }
    void BannerAdLeftApplicationEvent () {}

    /// <summary>
    /// Both sizes use the same bottom position and the "DefaultBanner" placement; NONE matches no
    /// case and loads nothing.
    /// </summary>
    static void Load (Type type) {
        switch(type) {
        case Type.BANNER:
            IronSource.Agent.loadBanner (
                IronSourceBannerSize.BANNER, IronSourceBannerPosition.BOTTOM, "DefaultBanner"
            );
            break;
        case Type.RECTANGLE:
            IronSource.Agent.loadBanner (
                IronSourceBannerSize.RECTANGLE_BANNER, IronSourceBannerPosition.BOTTOM, "DefaultBanner"
            );
            break;
        }
    }

    public static void Show (Type type, float time = 0f) {
        // Returning here leaves AdType untouched, so turning ads off never records a banner as
        // requested.
        if (GameManager.noAds) return;

        if (AdType == Type.NONE) {
            CoroutineUtils.CallWaitForSeconds (time, ()=> {
                Load (type);
            });
        }
        else if (AdType != type) {
            // The old banner is destroyed at once, but the new size loads only after the delay.
            IronSource.Agent.destroyBanner ();
            CoroutineUtils.CallWaitForSeconds (time, ()=> {
                Load (type);
            });
        }
        AdType = type;
    }

    public static void Hide (float time = 0f) {
        // When nothing is requested this does nothing, so repeated Hide calls destroy the banner
        // only once.
        if (AdType != Type.NONE) {
            AdType = Type.NONE;
            CoroutineUtils.CallWaitForSeconds (time, ()=> {
                IronSource.Agent.destroyBanner ();
            });
        }
    }

}
