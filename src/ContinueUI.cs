/*
 * Runs a timed continue prompt: a circular gauge drains over ten seconds while a countdown text
 * follows, and the player can watch an ad video to continue or skip to the results. Show, allowed
 * once through canBeDisplayed, slides the parts in and builds moveTimer; its start launches the
 * countdown, a gauge pulse and a delayed skip button. Pausing moveTimer from either button stops
 * the countdown and pulse. Completion or Skip leads to ShowResult, which may play an interstitial
 * first. Hide slides the parts away and calls back after 0.5 seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using KoganeUnityLib;
using System;

public class ContinueUI : BaseUI
{
    public static ContinueUI Instance;

    public Image ui, bg;
    public Image circleGuage;
    public Text textWord, textTimer;
    public Button btnContinue, btnSkip;

    // ゲージ側UIの非表示（ボタンが連打される対策）
    private bool hide;

    // コンテニュー出来るか
    public bool canBeDisplayed { get; private set; } = true;

    // 制限時間
    private float _timer;
    private float timer
    {
        get { return _timer; }
        set
        {
            _timer = value;
            // Every assignment refreshes the text, which is why the countdown tween writes through
            // this property. N0 rounds to whole numbers, so 9.6 shows as 10.
            textTimer.text = _timer.ToString("N0");
        }
    }

    // コンテニューした回数
    public static int continueCount { get; private set; }

    // コンテニューを使用したかどうか
    // また、コンテニューを使用してリザルト遷移したときBGMの切り分けのため
    public bool usedContinue { get; private set; }

    // 制限時間
    private const float maxTimer = 10f;

    // 一定時間後にスキップボタンをつける
    private const float delaySkipTime = 2f;

    private Tween moveTimer;

    // 画面から消す用
    private const float moveY = 500f;

    // 下部黒画像（iPhoneXのみ）
    private const float offsetY = -180f;

	private void Awake()
	{
        base.Hide();
        Instance = this;

        // スマホXは下部に黒箱をつける
        if (!GameManager.iPhone4x)
        {
            // When GameManager.iPhone4x is false, the background's top edge is pulled down by 180.
            bg.rectTransform.offsetMax = new Vector2(0f, offsetY);
        }
	}

	private void Start()
    {
        textWord.SetLocalScale(0f, 0f);
        btnSkip.SetLocalScale(0f, 0f);

        var pos = circleGuage.rectTransform.anchoredPosition;
        // Parks the gauge 500 above its place. Show moves it down by 500 and Hide moves it up by
        // 500, so both moves must stay relative and equal.
        pos.y += moveY;
        circleGuage.rectTransform.anchoredPosition = pos;
    }
    

    private void Update()
    {

	}
    
    //--------------------------------------------------
    //
    //  表示・非表示
    //
    //--------------------------------------------------

    public override void Show()
    {
        // 表示状態かどうか
        if (!canBeDisplayed) return;

        canBeDisplayed = false;
        transform.SetAsLastSibling();

        // Static, so it counts every displayed prompt across instances.
        continueCount++;

        // CanvasGroup設定
        canvasGroup.alpha = 1f;
        canvasGroup.blocksRaycasts = true;
        // The buttons stay inactive until moveTimer's OnStart, after its one-second delay.
        canvasGroup.interactable = false;

        // バナーの表示（Continueのみ）
        AdBanner.Show(AdBanner.Type.RECTANGLE);

        // 表示時間
        ui.DOFade(0.5f, 0.5f);
        textWord.rectTransform.DOScale(1f, 0.5f).SetEase(Ease.OutBack);
        circleGuage.rectTransform.DOLocalMoveY(-moveY, 0.5f)
            .SetRelative()
            .SetEase(Ease.OutBack);

        // 時間経過用
        const float fillAmount = 1f;
        circleGuage.fillAmount = fillAmount;
        timer = maxTimer;
        Tween timerTween = null, gaugeTween = null;

        // タイマー停止処理
        Action stopTween = () =>
        {
            // ボタンを反応しないように
            canvasGroup.interactable = false;

            // 画面遷移などしたらとまる
            timerTween.Kill();
            gaugeTween.Kill();
        };

        // Example: after a 1-second delay (the fillAmount constant reused as the delay),
        // fillAmount falls linearly from 1 to 0 over 10 seconds, in step with the timer tween
        // started in OnStart.
        moveTimer = DOTween.To(() => circleGuage.fillAmount, (n) => circleGuage.fillAmount = n, 0f, maxTimer)
            .SetEase(Ease.Linear)
            .SetDelay(fillAmount)

            // 開始時にタイマーを動かす
            .OnStart(() =>
            {
                canvasGroup.interactable = true;
                timerTween = DOTween.To(() => timer, (n) => timer = n, 0f, maxTimer)
                    .SetEase(Ease.Linear);

                // ゲージを拡大縮小
                gaugeTween = circleGuage.transform.DOScale(1.1f, 0.5f)
                    .SetLoops(-1, LoopType.Yoyo);

                btnSkip.image.rectTransform.DOScale(1f, 0.5f)
                    .SetEase(Ease.OutBack)
                    .SetDelay(delaySkipTime);
            })
            .OnUpdate(() =>
            {
                // 動画の読み込み状態に合わせてボタンを切り替え
                btnContinue.interactable = !hide && AdVideo.isLoaded;
            })
            .OnPause(() =>
            {
                // Both buttons pause moveTimer, which lands here, so the countdown and pulse stop
                // before the video or results begin.
                stopTween();
            })
            .OnComplete(() =>
            {
                stopTween();
                ShowResult();
            });
    }

    private void ShowResult()
    {

        Action act = () =>
        {
            Hide(() =>
            {
                // 画面遷移
                ResultUI.Instance.Show();
            });
            ui.DOFade(1f, 0.5f);
            ResultUI.Instance.ui.DOFade(1f, 0.5f);
        };

        // With an interstitial loaded, the result transition waits for its callback; otherwise it
        // runs at once.
        if (AdInterstitial.isLoaded)
        {
            AdInterstitial.Show(()=>act());
        }
        else
        {
            act();
        }
    }

    private void Hide(Action cb = null)
    {
        hide = true;

        textWord.rectTransform.DOScale(0f, 0.5f);
        btnSkip.image.rectTransform.DOScale(0f, 0.5f);
        circleGuage.rectTransform.DOLocalMoveY(moveY, 0.5f)
            .SetRelative()
            .SetEase(Ease.InBack);

        // The callback runs once the 0.5-second slide-out has finished, and base.Hide follows it.
        DOVirtual.DelayedCall(0.5f, () =>
        {
            if (cb != null) cb.Invoke();
            base.Hide();
        });
    }

    //--------------------------------------------------
    //
    //  ボタン
    //
    //--------------------------------------------------

    public  void OnClickContinue()
    {
        SoundManager.PlaySe(SoundManager.Se.BUTTON);
        AdBanner.Hide();
        moveTimer.Pause();

        AdVideo.Show (()=> {
            Action  act = () =>
            {
                StageController.Instance.Continue();
                DangerArea.Instance.Hide();
                AdBanner.Show(AdBanner.Type.BANNER);
            };

            Hide(act);
            ui.DOFade(0f, 0.5f);
            // Set only inside the callback passed to AdVideo.Show, after Hide has been started.
            usedContinue = true;
        });
    }

    public void OnClickSkip()
    {
        SoundManager.PlaySe(SoundManager.Se.BUTTON);

        // スキップボタンを押した時はタイマーを実行されないように
        moveTimer.Pause();
        // Pausing first stops moveTimer, so its OnComplete cannot call ShowResult a second time.
        ShowResult();
    }
}
