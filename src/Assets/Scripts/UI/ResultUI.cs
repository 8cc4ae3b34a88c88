/*
 * Runs the end-of-round result screen. Awake records where each text and button was laid out, and
 * Start's Reset shifts them off those spots and fades them out so Show can animate them back in.
 * Show first hands off to a rank-entry screen or a review prompt when either applies. Otherwise,
 * on the first full showing it counts score and best up from zero and drops the buttons in; later
 * showings take a short path that undoes what Hide did. Hide runs a callback after its 0.5 s exit
 * tweens, and the click handlers use it to chain into other screens or scene loads.
 */
using DG.Tweening;
using KoganeUnityLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;

public class ResultUI : BaseUI
{
    [SerializeField]
    private Button btnRetry, btnHome, btnShop, btnShare, btnRank, btnRewardVideo;
    public Image ui, bg;
    /// <summary>
    /// Assigned in Awake and read elsewhere through ResultUI.Instance.
    /// </summary>
    public static ResultUI Instance;
    public Text textWord1, textWord2, textScore, textBest;
    public GameObject shopBadge { get; private set; }
    /// <summary>
    /// The setter also rewrites the label, so a DOTween driving this property updates the text each
    /// frame; "#,0" turns 12345 into "12,345".
    /// </summary>
    private int score
    {
        get
        {
            return _score;
        }

        set
        {
            _score = value;
            textScore.text = _score.ToString("#,0");
        }
    }
    private int bestScore
    {
        get
        {
            return _bestScore;
        }

        set
        {
            _bestScore = value;
            textBest.text = _bestScore.ToString("#,0");
        }
    }
    public Text textCashPoint;
    /// <summary>
    /// Reads and writes GameManager.cashPoint directly, so tweening this property changes the
    /// shared total as well as the label.
    /// </summary>
    private int cashPoint
    {
        get
        {
            return GameManager.cashPoint;
        }

        set
        {
            GameManager.cashPoint = value;
            textCashPoint.text = GameManager.cashPoint.ToString("#,0");
        }
    }

    /// <summary>
    /// Laid-out anchored positions, captured in Awake before Reset offsets the widgets; Show tweens
    /// back to these.
    /// </summary>
    private Vector2 word1Pos, word2Pos, scorePos, bestPos, retryPos, homePos, shopPos, sharePos, rankPos, rewardPos;
    /// <summary>
    /// The review prompt can appear only once GameManager.playCount reaches 4.
    /// </summary>
    private const int maxShowReviewPlayCount = 4;
    /// <summary>
    /// Set when the first full intro finishes; from then on Show takes the short scale-and-fade
    /// path.
    /// </summary>
    private bool showComplete;
    private int _score, _bestScore;
    /// <summary>
    /// Percent values passed to ProbabilityCalclator.DetectFromPercent when deciding on an
    /// interstitial.
    /// </summary>
    private const int showRewardRetryProbability = 20;
    private const int showRewardHomeProbability = 20;
    /// <summary>
    /// Applied to the background's top edge on every device except those flagged iPhone4x.
    /// </summary>
    private const float offsetY = -180f;

    void Awake()
    {
        Hide();
        Instance = this;
        if (!GameManager.iPhone4x)
            bg.rectTransform.offsetMax = new Vector2(0, offsetY);
        // The shop button needs a child named "Badge"; Find returns null otherwise and reading
        // .gameObject would throw.
        shopBadge = btnShop.transform.Find("Badge").gameObject;

        word1Pos = textWord1.rectTransform.anchoredPosition;
        word2Pos = textWord2.rectTransform.anchoredPosition;
        scorePos = textScore.rectTransform.anchoredPosition;
        bestPos = textBest.rectTransform.anchoredPosition;
        retryPos = btnRetry.image.rectTransform.anchoredPosition;
        homePos = btnHome.image.rectTransform.anchoredPosition;
        shopPos = btnShop.image.rectTransform.anchoredPosition;
        sharePos = btnShare.image.rectTransform.anchoredPosition;
        rankPos = btnRank.image.rectTransform.anchoredPosition;
        rewardPos = btnRewardVideo.image.rectTransform.anchoredPosition;
    }

    void Start()
    {
        Reset();
        // The label shows "+300", the same amount ChangeCashPoint adds.
        btnRewardVideo.transform.Find("Text").GetComponent<Text>().text = string.Format("+{0}", 300);
    }

    void Update()
    {

    }

    void LateUpdate()
    {
        // While the panel is not fully shown the reward button keeps its state; otherwise it is
        // clickable only when a video is loaded.
        if (canvasGroup.alpha < 1f)
            return;
        btnRewardVideo.interactable = AdVideo.isLoaded;
    }

    /// <summary>
    /// Runs once from Start, after Awake has captured positions. Texts drop 500 and buttons rise
    /// 100 or 125, and zero-length fades hide them instantly. The cash point text moves 500 right,
    /// which ChangeCashPoint later reverses.
    /// </summary>
    private void Reset()
    {
        Action<Text, float> moveText = (txt, y) =>
        {
            txt.DOFade(0, 0);
            Vector2 pos = txt.rectTransform.anchoredPosition;
            pos.y += y;
            txt.rectTransform.anchoredPosition = pos;
        };
        moveText(textWord1, -500);
        moveText(textWord2, -500);
        moveText(textScore, -500);
        moveText(textBest, -500);

        Action<Button, float> movePos = (btn, y) =>
        {
            // A bottom pivot makes anchoredPosition refer to the button's bottom edge, so the
            // squash in Show compresses it toward the floor.
            btn.image.rectTransform.pivot = new Vector2(0.5f, 0);
            btn.image.DOFade(0, 0);
            Vector2 pos = btn.image.rectTransform.anchoredPosition;
            pos.y += y;
            btn.image.rectTransform.anchoredPosition = pos;
        };
        movePos(btnRetry, 100);
        movePos(btnHome, 125);
        movePos(btnRank, 125);
        movePos(btnShare, 125);
        movePos(btnShop, 125);
        btnRewardVideo.SetLocalScale(0, 0);

        textCashPoint.rectTransform.anchoredPosition =
            new Vector2(textCashPoint.rectTransform.anchoredPosition.x + 500, textCashPoint.rectTransform.anchoredPosition.y);

        ui.DOFade(0, 0);
    }

    public override void Show()
    {
        canvasGroup.alpha = 1f;
        canvasGroup.blocksRaycasts = true;
        // Input stays off until the entrance tweens finish.
        canvasGroup.interactable = false;
        transform.SetAsLastSibling();

        ui.DOFade(1f, 0.5f);

        // A ranking entry takes priority, then the review prompt; only the final branch animates
        // the result widgets or shows the banner.
        if (Ranking.rankIn(StageController.score) && RankInInputUI.canBeDisplayed)
        {
            RankInInputUI.Instance.Show(Ranking.rankNum(StageController.score), StageController.score);
        }
        else if (GameManager.showReview && GameManager.playCount >= maxShowReviewPlayCount)
        {
            GameManager.Instance.ShowReviewUI();
        }
        else
        {
            AdBanner.Show(AdBanner.Type.RECTANGLE);
            if (showComplete)
            {
                // The badge is hidden when no skin can be bought; otherwise it keeps its current
                // scale.
                if (!GameManager.purchasableSkin) shopBadge.transform.SetLocalScale(0, 0);

                Action<Button> btnScaleUp = btn => btn.image.rectTransform.DOScale(1, 0.5f).SetEase(Ease.OutBack);
                btnScaleUp(btnRetry);
                btnScaleUp(btnHome);
                btnScaleUp(btnRank);
                btnScaleUp(btnShare);
                btnScaleUp(btnShop);
                btnScaleUp(btnRewardVideo);

                Action<Text, Vector2> textFadeToMovePos = (txt, pos) =>
                {
                    txt.rectTransform.DOAnchorPos(pos, 0.5f).SetEase(Ease.OutBack);
                    txt.DOFade(1, 0.5f).SetEase(Ease.OutCubic);
                };
                textFadeToMovePos(textWord1, word1Pos);
                textFadeToMovePos(textWord2, word2Pos);
                textFadeToMovePos(textBest, bestPos);
                textFadeToMovePos(textScore, scorePos);

                // Input returns once the 0.5 s tweens above have played out.
                CoroutineUtils.CallWaitForSeconds(0.5f, () =>
                {
                    canvasGroup.interactable = true;
                    btnRewardVideo.GetComponent<CommonBtn>().PlayAnime();
                });

                return;
            }

            // First full showing: hide the badge, which pops in later once the shop button
            // settles.
            shopBadge.transform.SetLocalScale(0, 0);

            DangerArea.Instance.Hide();
            RakutenManager.LogAction();
            // Zeroing first makes the OnComplete tweens below count up from 0 to the round and
            // best scores over 1 s.
            score = 0;
            bestScore = 0;
            // The timing is staggered: word1 and score start at 0.5 s, word2 and best at 0.7 s,
            // buttons between 1.0 and 1.5 s, and the reward button at 2.5 s. The reward button's
            // completion unlocks input.
            textWord1.rectTransform.DOAnchorPos(word1Pos, 0.5f).SetDelay(0.5f).SetEase(Ease.OutCubic)
                .OnStart(() => textWord1.DOFade(1, 0.5f));
            textScore.rectTransform.DOAnchorPos(scorePos, 0.5f).SetDelay(0.5f).SetEase(Ease.OutCubic)
                .OnStart(() => textScore.DOFade(1, 0.5f))
                .OnComplete(() => DOTween.To(() => score, n => score = n, StageController.score, 1f));
            textWord2.rectTransform.DOAnchorPos(word2Pos, 0.5f).SetDelay(0.7f).SetEase(Ease.OutCubic)
                .OnStart(() => textWord2.DOFade(1, 0.5f));
            textBest.rectTransform.DOAnchorPos(bestPos, 0.5f).SetDelay(0.7f).SetEase(Ease.OutCubic)
                .OnStart(() => textBest.DOFade(1, 0.5f))
                .OnComplete(() => DOTween.To(() => bestScore, n => bestScore = n, GameManager.bestScore, 1f));

            // Each button falls to _pos.y minus half its height, which puts its bottom edge where
            // a centred button at _pos would sit. For example, a height of 100 at y 0 lands its
            // bottom at -50. It then squashes to 0.4 high, overshoots to 1.1 and settles at 1
            // before the pivot returns to the centre and the position snaps to _pos. Its image
            // fades in after the drop.
            Action<Button, Vector2, float> effect = (btn, _pos, _delay) =>
            {
                var y = _pos.y - btn.image.rectTransform.sizeDelta.y / 2;
                btn.image.rectTransform.DOAnchorPosY(y, 0.35f).SetEase(Ease.InCubic).SetDelay(_delay)
                .OnStart(() =>
                {
                    btn.transform.DOScaleY(0.4f, 0.15f).SetEase(Ease.OutCubic)
                    .OnComplete(() =>
                    {
                        btn.transform.DOScale(1.1f, 0.15f).SetEase(Ease.InCubic)
                        .OnComplete(() =>
                        {
                            btn.transform.DOScale(1, 0.15f).SetEase(Ease.OutCubic)
                            .OnComplete(() =>
                            {
                                btn.image.rectTransform.pivot = new Vector2(0.5f, 0.5f);
                                btn.image.rectTransform.anchoredPosition = _pos;
                                if (btn == btnShop && GameManager.purchasableSkin)
                                {
                                    shopBadge.transform.DOScale(1, 0.25f);
                                }
                            });
                        });
                    });
                })
                .OnComplete(() => btn.image.DOFade(1, 0.75f).SetEase(Ease.OutCubic));
            };
            effect(btnRetry, retryPos, 1f);
            effect(btnRank, rankPos, 1.2f);
            effect(btnHome, homePos, 1.3f);
            effect(btnShop, shopPos, 1.4f);
            effect(btnShare, sharePos, 1.5f);

            btnRewardVideo.image.rectTransform.DOScale(1, 0.5f).SetEase(Ease.OutBack).SetDelay(2.5f)
                .OnComplete(() =>
                {
                    // Later Show calls rely on this flag to skip the long intro.
                    showComplete = true;
                    canvasGroup.interactable = true;
                    btnRewardVideo.GetComponent<CommonBtn>().PlayAnime();
                });
        }
    }
    /// <summary>
    /// The callback runs after 0.5 s, matching the exit tweens; null is allowed.
    /// </summary>
    public void Hide(Action cb = null)
    {
        canvasGroup.interactable = false;
        btnRewardVideo.GetComponent<CommonBtn>().PauseAnime();

        Action<Button> scaleDownBtn = btn => btn.image.rectTransform.DOScale(0, 0.5f).SetEase(Ease.InBack);
        scaleDownBtn(btnRetry);
        scaleDownBtn(btnHome);
        scaleDownBtn(btnRank);
        scaleDownBtn(btnShare);
        scaleDownBtn(btnShop);
        scaleDownBtn(btnRewardVideo);

        Action<Text> moveUpText = txt =>
        {
            // A relative move of -500, reversing the rise that Show performs.
            txt.rectTransform.DOLocalMoveY(-500f, 0.5f).SetRelative().SetEase(Ease.InBack);
            txt.DOFade(0, 0.5f).SetEase(Ease.InCubic);
        };
        moveUpText(textWord1);
        moveUpText(textWord2);
        moveUpText(textBest);
        moveUpText(textScore);

        CoroutineUtils.CallWaitForSeconds(0.5f, () =>
        {
            if (cb != null) cb();
        });
    }

    /// <summary>
    /// Hides the reward button and blocks input. The cash text slides in, a diamond effect plays,
    /// then the total counts up by 300. After that the total is saved, the text slides back out and
    /// input is restored.
    /// </summary>
    private void ChangeCashPoint()
    {
        btnRewardVideo.SetActive(false);
        canvasGroup.interactable = false;
        // Assigning the current value refreshes the label before counting starts.
        cashPoint = GameManager.cashPoint;
        var icon = textCashPoint.Find("Icon").GetComponent<Image>();
        Action act = () =>
        {
            // The target, the current total plus 300, is fixed when the tween is created; each
            // step writes through the property into GameManager.cashPoint.
            DOTween.To(() => cashPoint, n => cashPoint = n, GameManager.cashPoint + 300, 1)
                .OnComplete(() =>
                {
                    // Saved only after the count finishes, under the Save.CashPoint key formatted
                    // as a string.
                    DataSerializer.SetData(string.Format("{0}", GameManager.Save.CashPoint), GameManager.cashPoint);
                    SoundManager.PlaySe(SoundManager.Se.REWARD);
                    textCashPoint.rectTransform.DOLocalMoveX(500f, 0.5f).SetRelative().SetEase(Ease.InCubic)
                        .OnComplete(() =>
                        {
                            if (GameManager.purchasableSkin)
                            {
                                shopBadge.transform.DOScale(1, 0.25f);
                            }
                            canvasGroup.interactable = true;
                        });
                });
            // Four yoyo loops make the icon grow and shrink twice while the number counts.
            icon.rectTransform.DOScale(1.2f, 0.25f).SetLoops(4, LoopType.Yoyo);
        };
        // A relative move of -500 cancels the +500 offset applied in Reset.
        textCashPoint.rectTransform.DOLocalMoveX(-500f, 0.5f).SetRelative().SetEase(Ease.OutBack)
            .OnComplete(() =>
            {
                SingletonMono<EffectDiamond>.Instance.Show(50, () => act());
            });
    }

    public void OnClickHome()
    {
        SoundManager.PlaySe(SoundManager.Se.BUTTON);
        AdBanner.Hide();

        Action act = () =>
        {
            StageController.Instance.Hide();
            Hide(() =>
            {
                ui.DOFade(0, 0.5f).OnComplete(() => SceneManager.LoadScene((int)GameManager.Scene.MAIN));
            });
        };
        // An interstitial plays only if one is loaded, a continue was used this round and a 20
        // percent roll succeeds; the scene change then waits for the ad's callback.
        if (AdInterstitial.isLoaded && ContinueUI.Instance.usedContinue && ProbabilityCalclator.DetectFromPercent(showRewardHomeProbability))
        {
            AdInterstitial.Show(() => act());
        }
        else
        {
            act();
        }
    }

    public void OnClickRetry()
    {
        SoundManager.PlaySe(SoundManager.Se.BUTTON);
        AdBanner.Hide();

        // Both StageController.Retry and Hide run before the GAME scene reloads after the fade.
        Action act = () =>
        {
            StageController.Instance.Retry();
            Hide(() =>
            {
                ui.DOFade(0, 0.5f).OnComplete(() => SceneManager.LoadScene((int)GameManager.Scene.GAME));
            });
        };
        // Same gating as Home, with its own probability constant.
        if (AdInterstitial.isLoaded && ContinueUI.Instance.usedContinue && ProbabilityCalclator.DetectFromPercent(showRewardRetryProbability))
        {
            AdInterstitial.Show(() => act());
        }
        else
        {
            act();
        }
    }

    public void OnClickShop()
    {
        SoundManager.PlaySe(SoundManager.Se.BUTTON);
        // The shop opens only after the exit tweens finish.
        Hide(() => ItemShopUI.Instance.Show(GameManager.Type.Ball));
    }

    public void OnClickShare()
    {
        Share.ComposeTweet(Share.Type.Result);
    }

    public void OnClickRanking()
    {
        SoundManager.PlaySe(SoundManager.Se.BUTTON);
        Hide(() => RankingUI.Instance.Show(Ranking.Type.Week));
    }

    public void OnClickRewardVideo()
    {
        SoundManager.PlaySe(SoundManager.Se.BUTTON);
        AdBanner.Hide();
        // The reward is granted and the banner restored in the ad's completion callback.
        AdVideo.Show(() =>
        {
            ChangeCashPoint();
            AdBanner.Show(AdBanner.Type.RECTANGLE);
        });
    }
}
