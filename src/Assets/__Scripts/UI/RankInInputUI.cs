/*
 * Shows the rank-in panel after a score makes the ranking. Show stores the score, fills in the
 * rank and the saved user name, and runs staged tweens that end by making the panel interactable.
 * OnClickEnter checks the name, saves it, and sends the score and name through
 * Ranking.RankInUpdate. That call's callback fades the panel out and opens the weekly ranking. The
 * static canBeDisplayed flag is cleared by Show and set again on every scene load.
 */
using System;
using DG.Tweening;
using KoganeUnityLib;
using UiEffect;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class RankInInputUI : BaseUI
{
    public Image          ui;
    public Image          bg;
    public static RankInInputUI Instance;

    [SerializeField]
    //ランキングに代入する予定の変数
    private Text         textNum         = null;      //順位のインスタンス
    [SerializeField]
    private InputField  inputField      = null;       //ユーザーの名前入力フィールドのインスタンス

    public Button       btnShare;
    public Button       btnEnter;
    public GradientAlpha gradientAlpha;
    public GameObject confettiPrefab;
    /// <summary>
    /// Holds the score from Show so that OnClickEnter can submit it later.
    /// </summary>
    private int updateScore;
    /// <summary>
    /// Show clears this and OnSceneLoaded sets it back to true, so it allows one display per scene
    /// load.
    /// </summary>
    public static bool canBeDisplayed { get; private set; } = true;

    private string inputText
    {
        get { return inputField.text; }
    }

    private string errorLog
    {
        get
        {
            string result = null;

            // Any language without a case leaves result null, and that null becomes the popup
            // message.
            switch (GameManager.LanguageType)
            {
                case GameManager.Language.Japanese:
                           result = "文字を入力してください";
                    break;
                case GameManager.Language.Chinese:
                    result = "请输入文字内容";
                    break;
                case GameManager.Language.Formosan:
                    result = "請輸入文字內容";
                    break;
                case GameManager.Language.English:
                    result =                         "Please enter letters";
                    break;
            }

            return result;
        }
    }

    void Awake()
    {
        Instance = this;
        // Hides the panel and sets fades, gradient alphas and scales to zero, so that Show's
        // tweens start from nothing.
        Reset();
    }

    void Reset()
    {
        base.Hide();
        
        ui.DOFade(0,0);
        gradientAlpha.alphaTop = 0;
        gradientAlpha.alphaBottom = 0;
        gradientAlpha.alphaRight = 0;
        gradientAlpha.alphaLeft = 0;
        
        bg.transform.SetLocalScale(0);
        textNum.transform.SetLocalScale(0);
        btnShare.transform.SetLocalScale(0);
        btnEnter.transform.SetLocalScale(0);
    }

    //シーンが読み込まれたら再び表示できるようにする。
    void Start()
    {
        // Removing the handler before adding it keeps this static handler from being registered
        // twice when Start runs more than once.
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        canBeDisplayed = true;
    }

    // Update is called once per frame
    void Update()
    {
    }
    public void Show(int rankNum,int score)
    {
        canBeDisplayed = false;
        updateScore = score;
        canvasGroup.alpha = 1;
        canvasGroup.blocksRaycasts = true;
        // Input stays blocked until the enter button's tween completes, about 1.7 seconds in (a
        // 1.2 second delay plus 0.5 seconds of scaling).
        canvasGroup.interactable = false;
        
        AdBanner.Hide();

        textNum.text = rankNum.ToString();
        //PlayerPrefsに入力されている値を出力する。
        string wkUserName = DataSerializer.GetData<string>($"{GameManager.Save.UserName}"
            );

        inputField.text= wkUserName;    //PlayPrefsに入っている名前を表示する
        ui.DOFade(0.5f, 0.5f);
        bg.rectTransform.DOScale(1, 0.5f).SetEase(Ease.OutBack);
        // The top and right edges fade in from 0.5 to 0.75 seconds. When they finish, they start
        // the bottom and left fades, which end at 1.25 seconds.
        DOTween.To(() => gradientAlpha.alphaTop, n => gradientAlpha.alphaTop = n, 1, 0.25f).SetEase(Ease.Linear).SetDelay(0.5f)
            .OnComplete(() =>
        {
            DOTween.To(() => gradientAlpha.alphaBottom, n => gradientAlpha.alphaBottom = n, 1, 0.5f)
                .SetEase(Ease.Linear);
        });
        DOTween.To(() => gradientAlpha.alphaRight, n => gradientAlpha.alphaRight = n, 1, 0.25f).SetEase(Ease.Linear).SetDelay(0.5f)
            .OnComplete(() =>
            {
                DOTween.To(() => gradientAlpha.alphaLeft, n => gradientAlpha.alphaLeft = n, 1, 0.5f)
                    .SetEase(Ease.Linear);
            });
        textNum.rectTransform.DOScale(1, 0.5f).SetEase(Ease.OutBack).SetDelay(0.75f).OnComplete(()=>
        {
            // With -1 loops in yoyo mode, the rank number pulses between scale 1 and 1.2
            // indefinitely.
            textNum.rectTransform.DOScale(1.2f, 0.3f).SetLoops(-1,LoopType.Yoyo);
        });
        btnShare.transform.DOScale(1, 0.5f).SetEase(Ease.OutBack).SetDelay(1);
        btnEnter.transform.DOScale(1, 0.5f).SetEase(Ease.OutBack).SetDelay(1.2f).OnComplete(()=>
        {
            canvasGroup.interactable = true;
        });

        var confetti = Instantiate(confettiPrefab);
        // The spawned confetti object is destroyed 9 seconds after it appears.
        Destroy(confetti,9);
    }
    /// ユーザーネームが未入力または空白のみの場合は false
    private bool match {
     get
        {
            //入力テキストがnullだった。
        return !inputText.IsNullOrWhiteSpace();
        }
    }
    //入力完了ボタンを押した。
    public void OnClickEnter()
    {
        //入力されたテキストをPlayerPrefsに保存する
        if (!match)
        {
            // A name that is empty or only whitespace shows this error popup and returns before
            // anything is saved or submitted.
            var popup = new MNPopup("ERROR", errorLog);
            popup.AddAction("OK", () => {});
            popup.Show();

            return;
        }

        DataSerializer.SetData($"{GameManager.Save.UserName}", inputText, true);
        // Blocks a second press while the ranking update is pending.
        canvasGroup.interactable = false;

        //ユーザー名をランキングに登録してＵＩを非表示にする。
        Ranking.RankInUpdate(updateScore,inputText,
            () =>
            {
                // This runs only when Ranking invokes the callback. Once the background has
                // shrunk, the panel hides and the weekly ranking opens.
                ui.DOFade(0,0.5f);
                bg.transform.DOScale(0,0.5f).SetEase(Ease.InBack).OnComplete(() =>
                {
                    base.Hide();
                    RankingUI.Instance.Show(Ranking.Type.Week);
                });
            });
    }
    
    public void OnClickShare()
    {
        Share.ComposeTweet(Share.Type.RankIn);
    }
}
