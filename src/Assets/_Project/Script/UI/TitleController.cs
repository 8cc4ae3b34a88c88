/*
 * Runs the title screen. Start sets each button's visibility and sprite from game, sound and ad
 * state, applies the selected ball and flipper skins, and calls Show. Show plays a timed DOTween
 * entrance and turns input on only at its end. The ball then bounces in a loop through MoveBall,
 * which restarts itself from a tween callback. The Start, Shop and Ranking clicks call Hide, which
 * plays the exit animation and then, after a fixed one second, runs the callback that loads the
 * game scene or opens the other panel.
 */
using System;
using System.Collections;
using DG.Tweening;
using KoganeUnityLib;
using TapticPlugin;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TitleController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the latest instance, so it points at the title screen of the currently
    /// loaded scene.
    /// </summary>
    public static TitleController Instance;

    public Text textCashPoint;
    public Button btnStart;
    public Button btnSound;
    public Button btnRanking;
    public Button btnShop;
    public Button btnNoAds;
    public Button btnRakuten;
    public Button btnTaptic;
    public Button btnRestore;
    public Image topBtns;
    public Sprite[] soundImage;
    public Sprite[] tapticImage;
    public Image logo;
    public Image ball;
    public GameObject rightCorner;
    public GameObject leftCorner;
    /// <summary>
    /// Both badges are found in Awake as a child named "Badge". The shop badge is shrunk to zero in
    /// Show and grows back only when a skin is purchasable.
    /// </summary>
    public GameObject rakutenBadge { get; private set; }
    public GameObject shopBadge { get; private set; }
    [SerializeField] private CanvasGroup canvasGroup;
    /// <summary>
    /// Holds the newest MoveBall coroutine; each bounce replaces it, so Hide can stop whichever one
    /// is current.
    /// </summary>
    private Coroutine moveBall;

    /// <summary>
    /// These are the resting anchored positions for the entrance animation; Show tweens elements
    /// from wherever they start in the scene to these values.
    /// </summary>
    private Vector2 cashPos = new Vector2(105f, 520f);
    private Vector2 logoPos = new Vector2(0f, 145f);
    private Vector2 ballPos = new Vector2(54f, 326f);
    private Vector2 topBtnsPos = new Vector2(-305f, 550f);
    private Vector2 startPos = new Vector2(0f, -25f);
    private Vector2 soundPos = new Vector2(-140f, -165f);
    private Vector2 rankPos = new Vector2(0f, -225f);
    private Vector2 shopPos = new Vector2(140f, -165f);
    private Vector2 adsPos = new Vector2(210f, -35f);
    /// <summary>
    /// World positions of the corners, read in Awake before any tween moves them and used by Show
    /// as the place each corner settles.
    /// </summary>
    private Vector2 rightPos;
    private Vector2 leftPos;
    /// <summary>
    /// Static, so it survives scene reloads: the first Start waits 0.8 s before animating and then
    /// sets it to 0, so every later return to the title animates at once.
    /// </summary>
    private static float delayTime = 0.8f;

    private void Awake()
    {
        Instance = this;
        rightPos = rightCorner.transform.position;
        leftPos = leftCorner.transform.position;
        rakutenBadge = btnRakuten.transform.Find("Badge").gameObject;
        shopBadge = btnShop.transform.Find("Badge").gameObject;
    }

    private void Start()
    {
        Show(delayTime);
        delayTime = 0f;

        btnTaptic.SetActive(TapticManager.IsSupport());
        btnRestore.SetActive(false);
        btnNoAds.SetActive(!GameManager.noAds);
        // The two arrays run in opposite order: taptic index 0 means on, while sound index 0 means
        // not muted. OnClickTaptic and OnClickSound use the same mapping.
        btnTaptic.image.sprite = GameManager.taptic ? tapticImage[0] : tapticImage[1];
        btnSound.image.sprite = SoundManager.IsMute() ? soundImage[1] : soundImage[0];
        btnRakuten.SetActive(GameManager.LanguageType == GameManager.Language.Japanese);

        // The selected index goes straight into ChangeItem, so it must be a valid index into the
        // item lists.
        var ballNum = SingletonMono<GameManager>.Instance.selectItemNum(GameManager.Type.Ball);
        ChangeItem(GameManager.Type.Ball, ballNum);

        var flipperNum = SingletonMono<GameManager>.Instance.selectItemNum(GameManager.Type.Flipper);
        ChangeItem(GameManager.Type.Flipper, flipperNum);

        btnNoAds.interactable = GameManager.noAds ? false : true;
        AdBanner.Show(AdBanner.Type.BANNER);
        SoundManager.PlayBgm(SoundManager.Bgm.TITLE, true);
        Application.targetFrameRate = 60;
    }

    /// <summary>
    /// num indexes BallList or FlipperList directly, with no range check. The flipper case finds a
    /// child named "Flipper" under each corner and swaps its SpriteRenderer sprite. Any other Type
    /// does nothing.
    /// </summary>
    public void ChangeItem(GameManager.Type type, int num)
    {
        switch (type)
        {
            case GameManager.Type.Ball:
                ball.sprite = SingletonMono<GameManager>.Instance.itemParameter.BallList[num].Sprite;
                break;
            case GameManager.Type.Flipper:
                var rightFlipper = rightCorner.transform.Find("Flipper").gameObject;
                var leftFlipper = leftCorner.transform.Find("Flipper").gameObject;
                rightFlipper.GetComponent<SpriteRenderer>().sprite = SingletonMono<GameManager>.Instance.itemParameter.FlipperList[num].RightSprite;
                leftFlipper.GetComponent<SpriteRenderer>().sprite = SingletonMono<GameManager>.Instance.itemParameter.FlipperList[num].LeftSprite;
                break;
        }
    }

    public void Show(float waitTime = 0)
    {
        // Input stays off until the timer near the end of this method turns it back on at 2.2 s
        // plus waitTime.
        canvasGroup.interactable = false;
        shopBadge.transform.SetLocalScale(0, 0);
        // The "#,0" format groups thousands and drops decimals, so 12345 becomes "12,345", using
        // the current culture's separator.
        textCashPoint.text = GameManager.cashPoint.ToString("#,0");

        // Squash and stretch for the logo: it falls for 0.5 s, squashes to 0.6, stretches to 1.1
        // while rising 65 units, falls back while squashing to 0.8, then settles at 1. That is
        // about 1.25 s after waitTime.
        logo.rectTransform
            .DOAnchorPosY(logoPos.y, 0.5f)
            .SetDelay(waitTime)
            .SetEase(Ease.InCubic)
            .OnComplete(() =>
            {
                logo.rectTransform.DOScaleY(0.6f, 0.15f)
                    .SetEase(Ease.OutCubic)
                    .OnComplete(() =>
                    {
                        logo.rectTransform.DOScaleY(1.1f, 0.2f)
                            .SetEase(Ease.OutCubic);
                        logo.rectTransform.DOLocalMoveY(65f, 0.2f)
                            .SetRelative()
                            .SetEase(Ease.OutCubic)
                            .OnComplete(() =>
                            {
                                logo.rectTransform.DOAnchorPosY(logoPos.y, 0.2f)
                                    .SetEase(Ease.InCubic);
                                logo.rectTransform.DOScaleY(0.8f, 0.2f)
                                    .SetEase(Ease.InCubic)
                                    .OnComplete(() =>
                                    {
                                        logo.rectTransform.DOScaleY(1, 0.2f)
                                              .SetEase(Ease.OutCubic);
                                    });
                            });
                    });
            });

        Action<GameObject, Vector2> moveCorner = (obj, pos) =>
        {
            // Each corner starts 10 units below its rest y, rises 10 with an OutBack overshoot,
            // and then settles on the stored y.
            obj.SetPositionY(pos.y - 10);
            obj.transform.DOLocalMoveY(10, 0.5f)
                .SetRelative()
                .SetDelay(0.2f + waitTime)
                .SetEase(Ease.OutBack)
                .OnComplete(() =>
                {
                    obj.transform.DOMoveY(pos.y, 0.15f)
                        .SetEase(Ease.InCubic);
                });
        };
        moveCorner(rightCorner, rightPos);
        moveCorner(leftCorner, leftPos);

        // The button is placed 100 above its target and its pivot is moved to the bottom, so the
        // squash happens toward its base. anchorPosY subtracts half the height to make up for the
        // pivot change. For example, with a height of 120 and pos.y of -25, the bottom lands at
        // -85 and the centre at -25.
        Action<Button, Vector2, float> ShowAnimeButton = (btn, pos, delay) =>
        {
            var anchoredPos = btn.image.rectTransform.anchoredPosition;
            anchoredPos.x = pos.x;
            anchoredPos.y = pos.y + 100f;
            btn.image.rectTransform.anchoredPosition = anchoredPos;

            var pivot = btn.image.rectTransform.pivot;
            pivot.y = 0;
            btn.image.rectTransform.pivot = pivot;

            float anchorPosY = pos.y - btn.image.rectTransform.sizeDelta.y / 2f;
            btn.image.color = new Color(1, 1, 1, 0);
            btn.image.rectTransform.localScale = new Vector2(1, 1);
            btn.image.DOFade(1, 0.2f)
                .SetDelay(delay)
                .SetEase(Ease.InCubic);
            btn.image.rectTransform.DOAnchorPosY(anchorPosY, 0.2f)
                .SetDelay(delay)
                .SetEase(Ease.InCubic)
                .OnComplete(() =>
                {
                    btn.image.rectTransform.DOScaleY(0.65f, 0.15f)
                        .SetEase(Ease.OutCubic)
                        .OnComplete(() =>
                        {
                            btn.image.rectTransform.DOScale(1.1f, 0.1f);
                            btn.image.rectTransform.DOLocalMoveY(10f, 0.1f)
                                .SetRelative()
                                .SetEase(Ease.OutCubic)
                                .OnComplete(() =>
                                {
                                    btn.image.rectTransform.DOAnchorPosY(anchorPosY, 0.08f)
                                        .SetEase(Ease.InCubic);
                                    btn.image.rectTransform.DOScale(1, 0.08f)
                                        .OnComplete(() =>
                                        {
                                            // Putting the pivot back at 0.5 without moving the
                                            // button would drop it by half its height, so
                                            // anchoredPosition is raised by the same amount to
                                            // keep it in place.
                                            var pivot = btn.image.rectTransform.pivot;
                                            pivot.y = 0.5f;
                                            btn.image.rectTransform.pivot = pivot;

                                            var anchoredPos = btn.image.rectTransform.anchoredPosition;
                                            anchoredPos.y += btn.image.rectTransform.sizeDelta.y / 2f;
                                            btn.image.rectTransform.anchoredPosition = anchoredPos;

                                            // The badge pops in only after the shop button has
                                            // fully landed.
                                            if (btn == btnShop && GameManager.purchasableSkin)
                                            {
                                                shopBadge.transform.DOScale(1f, 0.25f);
                                            }
                                        });
                                });
                        });
                });
        };
        // Each button starts later than the one before: 0.4, 0.75, 0.9, 1.05 and 1.2 s after
        // waitTime.
        ShowAnimeButton(btnStart, startPos, 0.4f + waitTime);
        ShowAnimeButton(btnSound, soundPos, 0.75f + waitTime);
        ShowAnimeButton(btnRanking, rankPos, 0.9f + waitTime);
        ShowAnimeButton(btnShop, shopPos, 1.05f + waitTime);
        ShowAnimeButton(btnNoAds, adsPos, 1.2f + waitTime);

        topBtns.rectTransform
             .DOAnchorPos(topBtnsPos, 0.65f)
             .SetDelay(1.2f + waitTime)
             .SetEase(Ease.OutBack);

        textCashPoint.rectTransform
            .DOAnchorPos(cashPos, 0.65f)
            .SetDelay(1.2f + waitTime)
            .SetEase(Ease.OutCubic);

        // The ball drops in over 1 s starting at 1.2 s plus waitTime, and its bounce loop begins
        // only once it lands.
        CoroutineUtils.CallWaitForSeconds(1.2f + waitTime, () =>
        {
            ball.rectTransform.DOAnchorPosY(ballPos.y, 1f)
                .SetEase(Ease.InCubic)
                .OnComplete(() =>
                {
                    moveBall = StartCoroutine(MoveBall());
                });
        });

        // On the first launch waitTime is 0.8, so input turns on at 3.0 s. The start button's own
        // animation begins at the same moment.
        CoroutineUtils.CallWaitForSeconds(2.2f + waitTime, () =>
        {
            canvasGroup.interactable = true;
            btnStart.GetComponent<CommonBtn>().PlayAnime();
        });
    }

    /// <summary>
    /// Each bounce squashes briefly, rises 100 over 0.35 s and falls 100 over 0.35 s, about 0.75 s
    /// in all. The coroutine itself only yields once; the loop lives in the final OnComplete, which
    /// starts a new coroutine.
    /// </summary>
    private IEnumerator MoveBall()
    {
        ball.rectTransform.DOScaleY(0.8f, 0.05f)
                   .OnComplete(() =>
                   {
                       ball.rectTransform.DOScaleY(1.1f, 0.35f);

                       ball.rectTransform
                           .DOLocalMoveY(100f, 0.35f)
                           .SetRelative()
                           .SetEase(Ease.OutCubic)
                           .OnComplete(() =>
                           {
                               ball.rectTransform.DOScaleY(1f, 0.35f);
                               ball.rectTransform
                                   .DOLocalMoveY(-100f, 0.35f)
                                   .SetRelative()
                                   .SetEase(Ease.InCubic)
                                   .OnComplete(() =>
                                   {
                                       moveBall = StartCoroutine(MoveBall());
                                   });
                           });
                   });
        yield return null;
    }

    private void Hide(Action cb = null)
    {
        canvasGroup.interactable = false;
        btnStart.GetComponent<CommonBtn>().PauseAnime();

        Action<Button> hideButtons = (btn) =>
        {
            btn.image.rectTransform.DOScale(0, 0.35f)
           .SetEase(Ease.InBack);
        };
        hideButtons(btnStart);
        hideButtons(btnSound);
        hideButtons(btnRanking);
        hideButtons(btnShop);
        hideButtons(btnNoAds);

        topBtns.rectTransform.DOLocalMoveX(-500f, 0.65f)
            .SetRelative()
            .SetDelay(0.2f)
            .SetEase(Ease.InBack);

        logo.rectTransform.DOLocalMoveY(555f, 0.35f)
            .SetRelative()
            .SetDelay(0.2f)
            .SetEase(Ease.InCubic);

        // DOKill removes the pending bounce tweens, including the OnComplete that would restart
        // MoveBall, and the running coroutine is stopped too. The ball eases back to its rest y
        // during the 0.2 s delay before it flies up 650.
        ball.rectTransform.DOKill();
        if (moveBall != null) StopCoroutine(moveBall);
        ball.rectTransform.DOAnchorPosY(ballPos.y, 0.2f);
        ball.rectTransform
            .DOLocalMoveY(650f, 0.35f)
            .SetRelative()
            .SetDelay(0.2f)
            .SetEase(Ease.InCubic);

        CoroutineUtils.CallWaitForSeconds(1f, () =>
        {
            if (cb != null) cb();
        });
    }

    /// <summary>
    /// Each corner lifts 0.5 and then drops 10.5, ending 10 units below where it started.
    /// </summary>
    private void RemoveCorner(float time = 0)
    {
        Action<GameObject> removeAnime = (obj) =>
        {
            obj.transform.DOLocalMoveY(0.5f, 0.15f)
            .SetDelay(time)
            .SetRelative()
            .OnComplete(() =>
            {
                obj.transform.DOLocalMoveY(-10.5f, 0.5f)
                    .SetRelative()
                    .SetEase(Ease.InCubic);
            });
        };
        removeAnime(rightCorner);
        removeAnime(leftCorner);
    }

    /// <summary>
    /// Slides the cash text 500 to the right, timed to match the other exit tweens when given the
    /// same delay.
    /// </summary>
    private void RemoveTextCashPoint(float time = 0)
    {
        textCashPoint.rectTransform
            .DOLocalMoveX(500f, 0.65f)
            .SetDelay(time)
            .SetEase(Ease.InBack)
            .SetRelative();
    }

    private void Update()
    {
    }

    public void PurchasedNoAds()
    {
        // On later visits Start hides this button through GameManager.noAds.
        btnNoAds.SetActive(false);
        AdBanner.Hide();
    }

    public void OnClickStart()
    {
        Hide(() =>
        {
            // The scene is loaded by casting the enum value to a build index.
            SceneManager.LoadScene((int)GameManager.Scene.GAME);
        });
        SoundManager.PlaySe(SoundManager.Se.BUTTON);
    }

    public void OnClickShop()
    {
        Hide(() =>
        {
            ItemShopUI.Instance.Show(GameManager.Type.Ball);
        });

        // Unlike OnClickStart, this also slides the corners and cash text away, using the same 0.2
        // s delay as the logo and the top buttons in Hide.
        RemoveCorner(0.2f);
        RemoveTextCashPoint(0.2f);
        SoundManager.PlaySe(SoundManager.Se.BUTTON);
    }

    public void OnClickTaptic()
    {
        // The sprite is refreshed after the toggle, and the device vibrates only when taptic is
        // now on, as a confirmation.
        SingletonMono<GameManager>.Instance.ChangeTaptic();
        btnTaptic.image.sprite = GameManager.taptic ? tapticImage[0] : tapticImage[1];

        if (GameManager.taptic)
        {
            TapticManager.Impact(ImpactFeedback.Midium);
        }
        SoundManager.PlaySe(SoundManager.Se.BUTTON);
    }

    public void OnClickSound()
    {
        SoundManager.ChangeMute();
        btnSound.image.sprite = SoundManager.IsMute() ? soundImage[1] : soundImage[0];
        SoundManager.PlaySe(SoundManager.Se.BUTTON);
    }

    public void OnClickRanking()
    {
        Hide(() =>
        {
            RankingUI.Instance.Show(Ranking.Type.Week);
        });

        RemoveCorner(0.2f);
        RemoveTextCashPoint(0.2f);
        SoundManager.PlaySe(SoundManager.Se.BUTTON);
    }

    public void OnClickNoAds()
    {
        Purchaser.BuyProductID(Purchaser.Type.NoAds);
    }

    public void OnClickRestore()
    {
        Purchaser.RestorePurchases();
    }

    public void OnClickRakuten()
    {
        // The banner is hidden while the portal, or the video before it, is shown, and shown again
        // afterwards. If a video is loaded, the portal opens only from the video's callback.
        SoundManager.PlaySe(SoundManager.Se.BUTTON);
        AdBanner.Hide();

        if (AdVideo.isLoaded)
        {
            AdVideo.Show(() =>
            {
                RakutenManager.OpenPortal();
                AdBanner.Show(AdBanner.Type.BANNER);
            });
        }
        else
        {
            RakutenManager.OpenPortal();
            AdBanner.Show(AdBanner.Type.BANNER);
        }
    }
}
