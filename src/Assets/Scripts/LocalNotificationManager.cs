/*
 * Schedules local reminder notifications while the app is in the background and clears them when
 * it returns. One persistent instance survives scene loads: Awake discards any other instance and
 * initializes the notification plugin. Pausing registers four notifications, each with a fixed or
 * computed delay and a message chosen by the current game language. Starting or resuming cancels
 * all pending notifications, so reminders exist only while the app is paused.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LocalNotificationManager : SingletonMono<LocalNotificationManager>
{
    const int time1 = 28800; //8:00
    const int time2 = 79200; //22:00
    const int time3 = 252000;

    /// <summary>
    /// Each message getter returns the text for GameManager.LanguageType and returns null for any
    /// language its switch does not list.
    /// </summary>
    static string message1
    {
        get
        {
            string mes = null;
            switch (GameManager.LanguageType)
            {
                case GameManager.Language.Japanese:
                    mes = "他にも変なボールたくさんあるから一度は試してみて！ｗ";
                    break;
                case GameManager.Language.Chinese:
                    mes = "还有很多奇怪有趣的球喔！要不要试着换一次看看呀！";
                    break;
                case GameManager.Language.Formosan:
                    mes = "還有很多奇怪有趣的球喔！要不要試著換一次看看呀！";
                    break;
                case GameManager.Language.English:
                    mes = "There’s many other unique balls so let’s try it out!";
                    break;
            }

            return mes;
        }
    }

    static string message2
    {
        get
        {
            string mes = null;
            switch (GameManager.LanguageType)
            {
                case GameManager.Language.Japanese:
                    mes = "無料でアイテムGETできるよー！";
                    break;
                case GameManager.Language.Chinese:
                    mes = "可以免费GET新Item唷～！";
                    break;
                case GameManager.Language.Formosan:
                    mes = "可以免費GET新Item唷～！";
                    break;
                case GameManager.Language.English:
                    mes = "You can receive items for free!";
                    break;
            }
            return mes;
        }
    }

    static string message3
    {
        get
        {
            string mes = null;
            switch (GameManager.LanguageType)
            {
                case GameManager.Language.Japanese:
                    mes = "今時間ある？本気で1位の人追い越してみてよ！？";
                    break;
                case GameManager.Language.Chinese:
                    mes = "现在有空吗？要不要认真玩一下，试着超越第一名看看呀！？";
                    break;
                case GameManager.Language.Formosan:
                    mes = "現在有空嗎？要不要認真玩一下，試著超越第一名看看呀！？";
                    break;
                case GameManager.Language.English:
                    mes = "Do you have time right now ? Let’s aim for 1st place!";
                    break;
            }

            return mes;
        }
    }

    static string message4
    {
        get
        {
            string mes = null;
            switch (GameManager.LanguageType)
            {
                case GameManager.Language.Japanese:
                    mes = "ランキングがリセットされました！今ならランクインチャンスです！";
                    break;
                case GameManager.Language.Chinese:
                    mes = "排名榜已被重置！现在是抢进榜的好时机！";
                    break;
                case GameManager.Language.Formosan:
                    mes = "排行榜已經被重設！現在是搶進榜的好時機！";
                    break;
                case GameManager.Language.English:
                    mes = "Ranking has been reset! Now it's a rank-in chance!";
                    break;
            }

            return mes;
        }
    }

    /// <summary>
    /// Seconds from now until seven days after Ranking.searchDateTime. The value goes negative once
    /// that point has passed, and the int cast drops any fractional second.
    /// </summary>
    int time4
    {
        get => (int)(Ranking.searchDateTime.AddDays(7d) - System.DateTime.Now).TotalSeconds;
    }

    public void Awake()
    {
        // Any instance other than the singleton removes itself and returns before
        // DontDestroyOnLoad or plugin initialization can run.
        if (this != Instance)
        {
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);

        UniLocalNotification.Initialize();
    }

    void Start()
    {
        // Clears notifications left over from an earlier session, because the app is now in the
        // foreground.
        UniLocalNotification.CancelAll();
    }

    void Update()
    {

    }

    void Register()
    {
        UniLocalNotification.Register(time1, message1, string.Empty);
        UniLocalNotification.Register(time2, message2, string.Empty);
        UniLocalNotification.Register(time3, message3, string.Empty);
        // time4 is evaluated at registration, so its delay reflects the moment of pausing.
        UniLocalNotification.Register(time4, message4, string.Empty);
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // Going to the background registers all four reminders, and coming back cancels them, so
        // each pause starts from an empty schedule.
        if (pauseStatus)
        {
            Register();
        }
        else
        {
            UniLocalNotification.CancelAll();
        }
    }

    void OnApplicationQuit()
    {

    }
}
