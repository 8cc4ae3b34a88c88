/*
 * A modal dialog for buying one ball or flipper item. Show fills the name, cost and sprite from a
 * Data object, pops the panel in with a scale bounce, and starts an endless yoyo animation on the
 * image that matches the item type. OnClickPurchase unlocks and selects the item, plays confetti
 * and a hop-and-spin on the item background, and logs an analytics event. Only after the spin ends
 * does it hide the panel and pass the negated cost to the shop's ChangeCashPoint. OnClickClose
 * hides the dialog without charging anything.
 */
using System;
using DG.Tweening;
using KoganeUnityLib;
using UnityEngine;
using UnityEngine.UI;

public class ItemPurchaseUI : BaseUI
{
    public class Data
    {
        public int ItemNum;
        public int CostPoint;
        public string ItemName;
        public Sprite ItemSprite;
        public GameManager.Type Type;
    }

    public Image bg;
    public Image itemBg;
    public GameObject effectConfetti;
    public static ItemPurchaseUI Instance;
    [SerializeField] private Text textItem;
    [SerializeField] private Text textCostPoint;
    [SerializeField] private Image ball;
    [SerializeField] private Image flipper;
    private int itemNum;
    private int costPoint;
    private GameManager.Type Type;
    /// <summary>
    /// Resting anchored Y of the ball, captured on the first Ball show and kept from then on, so
    /// every later bounce's OnKill snaps back to the same spot; null until then.
    /// </summary>
    private float? initY = null;

    /// <summary>
    /// Returns ball when Type is Ball and flipper for any other value, so it follows whatever Type
    /// the latest Show set.
    /// </summary>
    private Image itemImage
    {
        get
        {
            if (Type == GameManager.Type.Ball)
            {
                return ball;
            }
            return flipper;
        }
    }

    // Use this for initialization
    private void Awake()
    {
        base.Hide();
        Instance = this;
        // Starts collapsed so the first Show grows the panel from nothing.
        bg.SetLocalScale(0f, 0f);
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void Show(Data data)
    {
        canvasGroup.alpha = 1f;
        canvasGroup.blocksRaycasts = true;
        // Stays false until the bounce finishes (up to 1.1 over 0.5s, then back to 1 over 0.3s),
        // so the buttons can't be pressed mid-animation.
        canvasGroup.interactable = false;
        Type = data.Type;

        GetComponent<Image>().DOFade(0.75f, 0.5f);
        bg.rectTransform.DOScale(1.1f, 0.5f)
            .SetEase(Ease.OutCubic)
            .OnComplete(() => { bg.rectTransform.DOScale(1f, 0.3f).SetEase(Ease.InCubic).OnComplete(() => { canvasGroup.interactable = true; }); });
        textItem.text = data.ItemName;
        itemImage.sprite = data.ItemSprite;
        itemNum = data.ItemNum;
        costPoint = data.CostPoint;
        textCostPoint.text = costPoint.ToString();

        ball.gameObject.SetActive(Type == GameManager.Type.Ball);
        flipper.gameObject.SetActive(Type == GameManager.Type.Flipper);

        // Kills any loop still running on the new type's image; its OnKill resets the ball to
        // initY or the flipper to zero Z, so the relative tween below starts from rest.
        itemImage.rectTransform.DOKill();
        switch (Type)
        {
            case GameManager.Type.Ball:
                if (initY == null)
                {
                    initY = ball.rectTransform.anchoredPosition.y;
                }

                // The move is relative, so with initY at 0 the ball swings between 0 and 90 every
                // 0.35s until it is killed.
                ball.rectTransform.DOLocalMoveY(90f, 0.35f)
                    .SetRelative()
                    .SetEase(Ease.OutCubic)
                    .SetLoops(-1, LoopType.Yoyo)
                    .OnKill(() =>
                    {
                        ball.rectTransform.anchoredPosition = new Vector2(ball.rectTransform.anchoredPosition.x, initY.Value);
                    });
                break;
            case GameManager.Type.Flipper:
                // Swings 50 degrees on Z and back, looping until it is killed.
                flipper.rectTransform.DOLocalRotate(new Vector3(0f, 0f, 50f), 0.35f)
                    .SetRelative()
                    .SetEase(Ease.OutQuint)
                    .SetLoops(-1, LoopType.Yoyo)
                    .OnKill(() => { flipper.SetEulerAngleZ(0f); });
                break;
        }
    }

    public void OnClickPurchase()
    {
        SoundManager.PlaySe(SoundManager.Se.BUTTON);
        // Blocks a second purchase click while the animations run.
        canvasGroup.interactable = false;

        SingletonMono<GameManager>.Instance.UnlockItem(Type, itemNum);
        ItemShopUI.Instance.SetSelectItem(Type, itemNum);

        GameObject effect = Instantiate(effectConfetti);
        Destroy(effect, 4f);

        // This local shadows the field: the item background hops 50 units above its current Y and
        // back over 0.8s while spinning 360 degrees on Y.
        var initY = itemBg.rectTransform.anchoredPosition.y;
        Vector3[] wayPoints = new Vector3[2]
        {
            new Vector3(0, initY + 50, 0),
            new Vector3(0, initY, 0)
        };

        itemBg.rectTransform.DOLocalPath(wayPoints, 0.8f, PathType.Linear, PathMode.Full3D, 10)
            .SetEase(Ease.InOutCubic);
        itemBg.rectTransform.DORotate(new Vector3(0, 360, 0), 0.8f, RotateMode.FastBeyond360)
            .SetEase(Ease.InOutCubic)
            .OnComplete(() =>
            {
                Hide(() =>
                {
                    // The cash changes only after both the spin and the hide animation have
                    // finished.
                    ItemShopUI.Instance.ChangeCashPoint(-costPoint, 0f);
                });
            });
        // AnalyticsEvent分析
        var eventName = "PuchaseItem";
        var cparams = new System.Collections.Generic.Dictionary<string, object>()
        {
            {"SceneName", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name},
            {"TotalCash", GameManager.cashPoint},
            {"RewardMovie", AdVideo.playCount},
            {"ItemType", Type.ToString()},
            {"ItemName", textItem.text},
        };

        UnityEngine.Analytics.Analytics.CustomEvent(eventName, cparams);
    }

    public void OnClickClose()
    {
        SoundManager.PlaySe(SoundManager.Se.BUTTON);
        Hide();
    }

    /// <summary>
    /// The panel pops to 1.1 in 0.15s and shrinks to zero in 0.3s, then base.Hide and cb run; the
    /// backdrop fade is delayed 0.15s so it ends together with the shrink at 0.45s.
    /// </summary>
    private void Hide(Action cb = null)
    {
        canvasGroup.interactable = false;
        bg.rectTransform.DOScale(1.1f, 0.15f).SetEase(Ease.OutCubic).OnComplete(() =>
        {
            bg.rectTransform.DOScale(0f, 0.3f).SetEase(Ease.InCubic).OnComplete(() =>
            {
                base.Hide();
                if (cb != null)
                {
                    cb();
                }
            });
        });
        GetComponent<Image>().DOFade(0f, 0.3f).SetDelay(0.15f);
    }
}
