/*
 * Runs a full-screen IronSource interstitial. It starts loading in Start unless ads are turned
 * off, and reloads after every failed load and every close, so a fresh ad is usually waiting. Show
 * keeps the caller's callback and runs it once when the ad closes. A failure to show is handled as
 * a close, so the caller still gets its callback. When ads are turned off, Show calls the callback
 * at once.
 */
using System;
using UnityEngine;

// 広告画像全画面の動画を表示している
// https://resources.ironsrc.com/sdk/unity-sdk-v5/8512-2/
public class AdInterstitial : SingletonMono<AdInterstitial> {

    /// <summary>
    /// Show does not check this, so callers that need a ready ad must test it themselves.
    /// </summary>
    public static bool isLoaded {
        get { return IronSource.Agent.isInterstitialReady (); }
    }

    static Action callback;	

    public void Awake () {
        if (Instance != this) {
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject); 
    }

    // Use this for initialization
    void Start () {
        //Add AdInfo Interstitial Events
        IronSourceEvents.onInterstitialAdReadyEvent += InterstitialAdReadyEvent;
        IronSourceEvents.onInterstitialAdLoadFailedEvent += InterstitialAdLoadFailedEvent;
        IronSourceEvents.onInterstitialAdShowSucceededEvent += InterstitialAdShowSucceededEvent;
        IronSourceEvents.onInterstitialAdShowFailedEvent += InterstitialAdShowFailedEvent;
        IronSourceEvents.onInterstitialAdClickedEvent += InterstitialAdClickedEvent;
        IronSourceEvents.onInterstitialAdOpenedEvent += InterstitialAdOpenedEvent;
        IronSourceEvents.onInterstitialAdClosedEvent += InterstitialAdClosedEvent;

        if (GameManager.noAds) return; 
        
        Load ();
    }

    static void Load () {
        IronSource.Agent.loadInterstitial ();
    }

    // Update is called once per frame
    void Update () {
		
    }

    //Interstitial AdInfo Events
    void InterstitialAdLoadFailedEvent (IronSourceError error) {
        // Loading is retried straight away, so load requests repeat until one succeeds.
        Load ();
    }
    void InterstitialAdShowSucceededEvent () {}
    void InterstitialAdShowFailedEvent (IronSourceError error) { InterstitialAdClosedEvent (); }
    void InterstitialAdClickedEvent (){}
    /// <summary>
    /// The callback is cleared after it runs, so each Show triggers at most one call.
    /// </summary>
    void InterstitialAdClosedEvent (){
        if (callback != null) {
            callback ();
            callback = null;
        }
        
        Load ();
    }
    void InterstitialAdReadyEvent (){}

    void InterstitialAdOpenedEvent (){}

    public static void Show (Action cb = null) {
        if (!GameManager.noAds) {
            IronSource.Agent.showInterstitial ();
            // This replaces any callback still pending from an earlier Show, and the earlier one
            // is never called.
            callback = cb;
        }
        else{
            if (cb != null) cb ();
        }
    }

}
