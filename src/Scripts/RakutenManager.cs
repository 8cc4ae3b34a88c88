/*
 * Keeps one persistent manager for the reward SDK and shows the unclaimed-reward count on a
 * title-screen badge. SDK events update a static count. The badge is refreshed when that count
 * changes and after each scene load, but only while build index 0 is the active scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using KoganeUnityLib;

public class RakutenManager : SingletonMono<RakutenManager>
{
    static int unclaimedCount = 0;

    GameObject badge { get { return TitleController.Instance.rakutenBadge; } }
    UnityEngine.UI.Text badgeText { get { return badge.transform.Find("Text").GetComponent<UnityEngine.UI.Text>(); } }

    public void Awake()
    {
        // Any copy other than the singleton instance destroys its GameObject and stops, so only
        // one manager survives across scene loads.
        if (this != SingletonMono<RakutenManager>.Instance)
        {
            Destroy(this.gameObject);
            return;
        }

        // Ｄｏｎｔ　Ｄｅｓｔｏｒｙ　Ｏｎ　Ｌｏａｄ
        DontDestroyOnLoad(this.gameObject);

    }

    void Start()
    {
        // The SDK is started, and the badge hooked to scene loads, only when the language is
        // Japanese.
        if (GameManager.LanguageType != GameManager.Language.Japanese ) return;

        RakutenReward.GetInstance();

        ChangeBadge();
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) =>
        {
            ChangeBadge();
        };
    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnEnable()
    {
        RakutenRewardEventListener.NotifyStateChanged += NotifyStateChanged;
        RakutenRewardEventListener.NotifyUserInfoChanged += NotifyUserInfoChanged;
        RakutenRewardEventListener.NotifyAchievement += NotifyAchievement;

    }

    void OnDisable()
    {
        RakutenRewardEventListener.NotifyStateChanged -= NotifyStateChanged;
        RakutenRewardEventListener.NotifyUserInfoChanged -= NotifyUserInfoChanged;
        RakutenRewardEventListener.NotifyAchievement -= NotifyAchievement;

    }

    private void NotifyStateChanged(RakutenRewardStatus status)
    {
    }

    private void NotifyUserInfoChanged(IDictionary<string, object> userInfo)
    {
        // The count arrives as an object and is parsed through its string form.
        unclaimedCount = int.Parse(userInfo["unclaimedCount"].ToString());

        ChangeBadge();

    }

    private void NotifyAchievement(IAchievementData achievementData)
    {
    }

    void ChangeBadge()
    {
        // Acts only in build index 0, where the badge is read from TitleController; in other
        // scenes the count is kept for the next refresh.
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex != 0) return;

        badge.SetActive(unclaimedCount > 0);
        // A count of zero hides the badge and clears its text.
        badgeText.text = unclaimedCount > 0 ? unclaimedCount.ToString() : null;
    }

    static bool log;
    public static void LogAction()
    {
        // The static flag means the action is logged at most once per run, and never when the
        // language is not Japanese.
        if (GameManager.LanguageType != GameManager.Language.Japanese || log) return;
        log = true;

        RakutenReward.GetInstance().LogAction("YOUR_ACTION_CODE");

    }

    public static void OpenPortal()
    {
        CoroutineUtils.CallWaitForSeconds(0f, () =>
        {
            RakutenReward.GetInstance().OpenPortal();
        });

    }
}
