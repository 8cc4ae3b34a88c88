/*
 * Keeps one persistent object that starts ironSource for banner, interstitial and rewarded ads and
 * forwards app pause state to it.
 */
using UnityEngine;

// ironSourceの初期設定を行っている
public class AdBase : SingletonMono<AdBase> {

    public void Awake () {
        // Duplicates destroy themselves before reaching init.
        if (Instance != this) {
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject); 

        IronSource.Agent.init ("YOUR_IRONSOURCE_APP_KEY" ,IronSourceAdUnits.BANNER, IronSourceAdUnits.INTERSTITIAL, IronSourceAdUnits.REWARDED_VIDEO);
    }

    // Use this for initialization
    void Start () {
		
    }
	
    // Update is called once per frame
    void Update () {
		
    }

    void OnApplicationPause (bool pause) {
        IronSource.Agent.onApplicationPause (pause);
    }

}
